/*
 * Reads a show's capacity, price and VAT lists from cloud to turn one reservation's ';'-separated
 * ticket counts into text and per-category totals.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

public class reservelist
{
    //the show's seat categories with their seats, "Salle:100;Balcon:40", "" when unknown
    public static string getcapacity(pcloud cloud, int showid)
    {
        int pos = cloud.getshowposfromid(showid);
        if (pos < 0)
            return "";
        return cloud.p_shows[pos].capacity;
    }

    /// <summary>
    /// A missing or non-numeric entry counts as 0.
    /// </summary>
    static int count(string[] l, int i)
    {
        int n = 0;
        if (i < l.Length)
            int.TryParse(l[i], out n);
        return n;
    }

    //counts the tickets of a reservation per price entry (ntva) and per seat category (nbs, HT and TTC amounts)
    public static string toplacestr(pcloud cloud, int showid, string types, ref List<uint> nbs, ref List<double> totalamounts, ref List<double> totalttvas, ref List<uint> ntva, string printed, string refunded, bool notprintedtoo, bool kept, bool refundedonly, bool onlyplace)
    {
        string ret = "";
        int pos = cloud.getshowposfromid(showid);
        if (pos < 0)
            return ret;
        List<string> cats = new List<string>();
        foreach (string c in getcapacity(cloud, showid).Split(';'))
        {
            cats.Add(c.Split(':')[0]);
            nbs.Add(0); totalamounts.Add(0); totalttvas.Add(0);
        }
        string[] prices = cloud.p_shows[pos].prices.Split(';');
        string[] tvas = cloud.p_shows[pos].tva.Split(';');
        string[] t = types.Split(';');
        string[] p = printed.Split(';');
        string[] r = refunded.Split(';');
        // Take capacity "Salle:100", prices "Salle:20:Plein:0;Salle:10:Réduit:0", tva "5.5", types
        // "2;1", refunded "0;1", printed "2;1", with only kept set. Entry 0 gives n 2 and adds 2
        // seats, 40 TTC and 40/1.055 ≈ 37.91 HT to Salle. Entry 1 gives 1 − 1 = 0, and the result
        // is "2 Plein".
        for (int i = 0; i < prices.Length; i++)
        {
            string[] pr = prices[i].Split(':');
            int n = (kept ? count(t, i) - count(r, i) : 0) + (refundedonly ? count(r, i) : 0);
            // Unless notprintedtoo is set, no more than the printed count is kept.
            if (!notprintedtoo && n > count(p, i))
                n = count(p, i);
            int cat = cats.IndexOf(pr[0]);
            if (n < 0 || pr.Length < 4 || (onlyplace && cat < 0))
                n = 0;
            // One ntva entry per price entry, zeros included, so its indexes follow prices.
            ntva.Add((uint)n);
            if (n == 0)
                continue;
            double price = 0, rate = 0;
            double.TryParse(pr[1].Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out price);
            int itva = count(pr, 3);
            if (itva < tvas.Length)
                double.TryParse(tvas[itva].Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out rate);
            // An entry whose category is not in capacity still appears in the text but adds to no
            // total.
            if (cat >= 0)
            {
                nbs[cat] += (uint)n;
                totalttvas[cat] += n * price;
                totalamounts[cat] += n * price / (1.0 + rate / 100);
            }
            if (ret.Length > 0)
                ret += ", ";
            ret += n + " " + pr[2];
        }
        return ret;
    }
}
