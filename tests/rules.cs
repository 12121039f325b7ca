/*
 * Checks pcloud and reservelist helpers on rows parsed from JSON, with no request to the server.
 * Show 7 has Salle at 20 and Balcon at 15 at the second rate of its tva list (20%), and Repas at
 * 12 at the first (5.5%); only Salle and Balcon are seat categories.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class rules
{
    static pcloud show()
    {
        pcloud cloud = new GameObject("pcloud").AddComponent<pcloud>();
        cloud.parseshows("[{\"id\":7,\"showname\":\"Cyrano\",\"prices\":\"Salle:20:Plein:1;Balcon:15:Réduit:1;Repas:12:Repas:0\",\"tva\":\"5.5;20\",\"capacity\":\"Salle:100;Balcon:40\"}]");
        return cloud;
    }

    static string count(pcloud cloud, string printed, bool notprintedtoo, bool kept, bool refundedonly, bool onlyplace, out List<uint> nbs, out List<double> ht, out List<double> ttc, out List<uint> ntva)
    {
        nbs = new List<uint>(); ht = new List<double>(); ttc = new List<double>(); ntva = new List<uint>();
        // Sold counts 3, 2, 1 per price entry and refunded counts 1, 0, 0, so the kept tickets are
        // 2 Plein, 2 Réduit and 1 Repas.
        return reservelist.toplacestr(cloud, 7, "3;2;1", ref nbs, ref ht, ref ttc, ref ntva, printed, "1;0;0", notprintedtoo, kept, refundedonly, onlyplace);
    }

    [Fact]
    public void toplacestr_counts_kept_tickets_per_price_entry_and_per_category()
    {
        Assert.Equal("2 Plein, 2 Réduit, 1 Repas", count(show(), "", true, true, false, false, out var nbs, out var ht, out var ttc, out var ntva));
        // ntva counts per price entry, nbs per seat category; ttc is 2 × 20 = 40 and 2 × 15 = 30,
        // and ht takes 20% out: 40 / 1.2 and 30 / 1.2 = 25.
        Assert.Equal(new uint[] { 2, 2, 1 }, ntva);
        Assert.Equal(new uint[] { 2, 2 }, nbs);
        Assert.Equal(new double[] { 40, 30 }, ttc);
        Assert.Equal(40 / 1.2, ht[0], 6);
        Assert.Equal(25, ht[1], 6);
    }

    [Fact]
    public void toplacestr_onlyplace_refunded_and_printed()
    {
        pcloud cloud = show();
        // onlyplace drops the meal from the text and leaves its count at 0.
        Assert.Equal("2 Plein, 2 Réduit", count(cloud, "", true, true, false, true, out _, out _, out _, out var ntva));
        Assert.Equal(new uint[] { 2, 2, 0 }, ntva);
        Assert.Equal("1 Plein", count(cloud, "", true, false, true, false, out var nbs, out _, out _, out _));
        Assert.Equal(new uint[] { 1, 0 }, nbs);
        // Without notprintedtoo, counts come from the printed list 1, 1, 0.
        Assert.Equal("1 Plein, 1 Réduit", count(cloud, "1;1;0", false, true, false, false, out _, out _, out _, out _));
        Assert.Equal("", count(cloud, "", true, false, false, false, out _, out _, out _, out _));
        Assert.Equal("", reservelist.getcapacity(cloud, 8));
    }

    [Fact]
    public void checkstatus_finds_one_of_the_roles()
    {
        // Roles are split on semicolons; any one wanted role is enough, and an empty list matches
        // none.
        Assert.True(pcloud.checkstatus("CAISSE;ADMIN", new[] { "ADMIN" }));
        Assert.False(pcloud.checkstatus("CAISSE", new[] { "ADMIN" }));
        Assert.False(pcloud.checkstatus("", new[] { "ADMIN" }));
    }

    [Fact]
    public void parse_then_lookup_by_id()
    {
        pcloud cloud = show();
        cloud.parserooms("[{\"id\":3,\"name\":\"Petit Palais\",\"shortname\":\"PP1\"},{\"id\":5,\"name\":\"Grande Salle\",\"shortname\":\"GS\"}]");
        // Lookups give the position in the parsed list, or -1 and an empty short name for an
        // absent id.
        Assert.Equal(1, cloud.getroomposfromid(5));
        Assert.Equal(-1, cloud.getroomposfromid(4));
        Assert.Equal("PP1", cloud.getshortroomname(3));
        Assert.Equal("", cloud.getshortroomname(4));
        Assert.Equal(0, cloud.getshowposfromid(7));
    }
}
