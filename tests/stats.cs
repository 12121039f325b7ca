/*
 * Checks each report type of the stats screen against rows seeded on the server. The constructor
 * gives each test a new owner and its rows and builds the stats scene; report sets the filters and
 * type, calls refresh and waits until the results are neither empty nor the progress text. The
 * default range runs from the start of the 10th to the end of the 12th, so Tartuffe on the 20th
 * and the journal row of the 13th fall outside.
 */
using System;
using System.Threading.Tasks;
using TMPro;
using UnityEngine.SceneManagement;
using Xunit;

public class stats
{
    stats2 st;

    // Three shows (two from the 10th to the 12th), three reservations (one refunded), three payment methods, three transactions.
    public stats()
    {
        fixture.newowner();
        int pp = fixture.post("rooms", "{\"name\":\"Petit Palais\",\"shortname\":\"PP1\"}");
        int gs = fixture.post("rooms", "{\"name\":\"Grande Salle\",\"shortname\":\"GS\"}");
        int anne = fixture.post("users", "{\"firstname\":\"Anne\",\"lastname\":\"Martin\"}");
        int paul = fixture.post("users", "{\"firstname\":\"Paul\",\"lastname\":\"Durand\"}");
        int marie = fixture.post("users", "{\"firstname\":\"Marie\",\"lastname\":\"Petit\"}");
        // Seats at the second rate (20%), the meal at the first (5.5%), plus rights of 10, fees of
        // 50 and an astpcnv of 3.5.
        int malade = fixture.post("shows", "{\"showname\":\"Le Malade imaginaire\",\"dt\":\"2026-12-12T20:30:00\",\"room\":" + pp + ",\"internalid\":\"MAL-01\",\"peoples\":\""
            + anne + ":2:150:Comédien:1;" + paul + ":6:80:Régisseur:1\",\"prices\":\"Salle:20:Plein:1;Salle:15:Réduit:1;Repas:12:Repas:0\",\"tva\":\"5.5;20\",\"capacity\":\"Salle:100\",\"dauteur\":10,\"frais\":50,\"astpcnv\":3.5}");
        int cyrano = fixture.post("shows", "{\"showname\":\"Cyrano\",\"dt\":\"2026-12-12T21:00:00\",\"room\":" + pp + ",\"peoples\":\""
            + marie + ":1:300:Comédien:1;" + paul + ":6:80:Régisseur:1\",\"prices\":\"Salle:20:Plein:1\",\"tva\":\"5.5;20\",\"capacity\":\"Salle:100\"}");
        fixture.post("shows", "{\"showname\":\"Tartuffe\",\"dt\":\"2026-12-20T20:00:00\",\"room\":" + gs + ",\"prices\":\"Salle:20:Plein:1\",\"tva\":\"20\",\"capacity\":\"Salle:100\"}");
        int cash = fixture.post("pms", "{\"title\":\"Espèces\"}");
        int card = fixture.post("pms", "{\"title\":\"Carte bancaire\"}");
        int cv = fixture.post("pms", "{\"title\":\"Chèque vacances\",\"fixedvalue\":10}");
        fixture.post("reserves", "{\"showid\":" + malade + ",\"date\":\"2026-12-10T14:00:00\",\"types\":\"2;1;1\",\"printed\":\"2;1;1\",\"tpayd\":\"47$" + cash + "$10/12/2026$1;20$" + cv + "$10/12/2026$1\"}");
        // Wholly refunded: it counts in no ticket total, yet its card payment shows in the money
        // report.
        fixture.post("reserves", "{\"showid\":" + malade + ",\"date\":\"2026-12-11T10:00:00\",\"types\":\"1;0;0\",\"printed\":\"1;0;0\",\"refunded\":\"1;0;0\",\"tpayd\":\"20$" + card + "$11/12/2026$1\"}");
        fixture.post("reserves", "{\"showid\":" + cyrano + ",\"date\":\"2026-12-11T11:00:00\",\"types\":\"3\",\"printed\":\"3\",\"tpayd\":\"55$" + cv + "$11/12/2026$1;5$" + cash + "$11/12/2026$1\"}");
        fixture.post("journaux", "{\"timestamp\":\"2026-12-10T14:00:00\",\"ht\":56.4,\"ttva\":5.5,\"tva\":3.1,\"ttc\":59.5,\"mp\":\"Espèces\",\"spectacle\":\"Le Malade imaginaire\",\"reason\":\"vente\"}");
        fixture.post("journaux", "{\"timestamp\":\"2026-12-11T11:00:00\",\"ttc\":60,\"mp\":\"Chèque vacances\",\"spectacle\":\"Cyrano\",\"reason\":\"vente\"}");
        fixture.post("journaux", "{\"timestamp\":\"2026-12-13T09:00:00\",\"ttc\":20,\"spectacle\":\"Tartuffe\",\"reason\":\"hors période\"}");
        fixture.scene(scenes.stats);
        st = fixture.find<stats2>("stats");
    }

    /// <summary>
    /// Results are cleared first so the wait sees only the new report; carriage returns are dropped
    /// before comparing.
    /// </summary>
    string report(stattypes type, string show = "", string start = "10/12/2026 00:00:00", string end = "12/12/2026 23:59:59")
    {
        st.startdatefilter.text = start;
        st.enddatefilter.text = end;
        st.showfilter.text = show;
        st.type.value = (int)type;
        st.results.text = "";
        st.refresh();
        fixture.until(() => st.results.text != "" && st.results.text != "En cours...");
        return st.results.text.Replace("\r", "");
    }

    [Fact]
    public void transactions_between_the_two_dates()
    {
        string r = report(stattypes.transactions);
        Assert.Contains("\nid=", r);
        Assert.Contains(" date&heure=10/12/2026 14:00:00 ht=56.4 %tva=5.5 tva=3.1 ttc=59.5 paiement=Espèces spectacle=Le Malade imaginaire raison=vente", r);
        Assert.Contains(" date&heure=11/12/2026 11:00:00 ht=0 %tva=0 tva=0 ttc=60 paiement=Chèque vacances spectacle=Cyrano", r);
        // Missing amounts print as 0.
        Assert.DoesNotContain("Tartuffe", r);
    }

    [Fact]
    public void journal_amount_and_places_per_day()
    {
        string r = report(stattypes.journal);
        // The 10th holds 40 + 15 + 12 = 67 for 3 places, the meal being no place; the 11th only
        // Cyrano's 3 × 20 = 60, the refunded reservation being left out.
        Assert.Contains(new DateTime(2026, 12, 10).ToString("D") + " Montant TTC=67, Nb places=3", r);
        Assert.Contains(new DateTime(2026, 12, 11).ToString("D") + " Montant TTC=60, Nb places=3", r);
        Assert.Contains(new DateTime(2026, 12, 12).ToString("D") + " Montant TTC=0, Nb places=0", r);
        Assert.EndsWith("Total:  Montant TTC=127, Nb places=6</color>", r);
    }

    // A concert with two seat categories at 0% VAT, sold on the 11th.
    [Fact]
    public void journal_without_dates_runs_from_the_first_sale_to_today_counting_every_category_at_any_rate()
    {
        // Salle 20 plus two Balcon at 10 gives 40 for 3 places at 0%, so the 11th becomes 100 with
        // 6 places.
        int concert = fixture.post("shows", "{\"showname\":\"Concert\",\"dt\":\"2026-12-13T18:00:00\",\"room\":0,\"prices\":\"Salle:20:Plein:0;Balcon:10:Plein:0\",\"tva\":\"0\",\"capacity\":\"Salle:100;Balcon:40\"}");
        fixture.post("reserves", "{\"showid\":" + concert + ",\"date\":\"2026-12-11T15:00:00\",\"types\":\"1;2\",\"printed\":\"1;2\"}");
        string r = null;
        // With no dates the days run from the first sale to today; a 30 second limit on another
        // thread turns a loop with no end into a failure.
        Assert.True(Task.Run(() => r = report(stattypes.journal, "", "", "")).Wait(30000), "the days have no end");
        Assert.StartsWith("En cours...\n<color=black>" + new DateTime(2026, 12, 10).ToString("D") + " Montant TTC=67, Nb places=3", r);
        Assert.Contains(new DateTime(2026, 12, 11).ToString("D") + " Montant TTC=100, Nb places=6", r);
        Assert.Contains(DateTime.Today.ToString("D") + " Montant TTC=", r);
        Assert.DoesNotContain(DateTime.Today.AddDays(1).ToString("D"), r);
        Assert.EndsWith("Total:  Montant TTC=167, Nb places=9</color>", r);
    }

    [Fact]
    public void facturation_per_show_and_totals()
    {
        string r = report(stattypes.facturation);
        Assert.StartsWith("2 spectacle(s)\n\n<color=black>1 Le Malade imaginaire PP1 12/12/2026 20:30:00</color>\n<color=red>\nRemarque : des remboursements existent", r);
        // Salle holds 2 × 20 + 15 = 55 for 3 seats, average 18.33; 55 / 1.2 = 45.83 HT and 9.17
        // VAT, the meal 12 / 1.055 = 11.37 and 0.63; totals add the unrounded parts, 57.21 and
        // 9.79.
        Assert.Contains("<color=#008000ff>\n2 Ticket(s) Salle 20€ Tva 20%\n1 Ticket(s) Salle 15€ Tva 20%\n1 Ticket(s) Repas 12€ Tva 5.5%</color>"
            + "<color=purple>\n3 Salle 55.00€ Moyenne prix:18.33€</color><color=#808000ff>\nTva à 20.00% HT:45.83 TVA:9.17€ TTC:55.00€\n"
            + "Tva à 5.50% HT:11.37 TVA:0.63€ TTC:12.00€</color>\nTotaux HT:57.21€ TTC:67.00€ TVA:9.79€\n", r);
        Assert.Contains("<color=black>2 Cyrano PP1 12/12/2026 21:00:00</color>\n<color=#008000ff>\n3 Ticket(s) Salle 20€ Tva 20%", r);
        Assert.Contains("Totaux HT:50.00€ TTC:60.00€ TVA:10.00€", r);
        // 6 seats over 2 shows average 3; 57.21 + 50 = 107.21 HT, and 107.21 / 6 = 17.87 per seat.
        Assert.Contains("Moyenne nombre de places par spectacle: 3</color>\n<color=black>Total global HT: 107.21€</color>\n<color=black>Moyenne prix des places HT: 17.87€", r);
        Assert.Contains("Total global TTC: 127.00€", r);
        Assert.EndsWith("Total global TVA : 19.79€</color>\nTotal global tva à 20.00% 19.17€\nTotal global tva à 5.50% 0.63€\nFait!", r);
        // A recital with two seat categories at 0% VAT, in a room that is not in the list.
        int recital = fixture.post("shows", "{\"showname\":\"Récital\",\"dt\":\"2026-12-11T20:00:00\",\"room\":0,\"prices\":\"Salle:20:Plein:0;Balcon:10:Plein:0\",\"tva\":\"0\",\"capacity\":\"Salle:100;Balcon:40\"}");
        fixture.post("reserves", "{\"showid\":" + recital + ",\"date\":\"2026-12-11T15:00:00\",\"types\":\"1;2\",\"printed\":\"1;2\"}");
        // Room 0 prints as an empty name between two spaces; 40 HT over 3 seats averages 13.33.
        r = report(stattypes.facturation, "Récital");
        Assert.Contains("<color=black>1 Récital  11/12/2026 20:00:00</color>", r);
        Assert.Contains("Tva à 0.00% HT:40.00 TVA:0.00€ TTC:40.00€</color>\nTotaux HT:40.00€ TTC:40.00€ TVA:0.00€", r);
        Assert.Contains("Moyenne nombre de places par spectacle: 3</color>\n<color=black>Total global HT: 40.00€</color>\n<color=black>Moyenne prix des places HT: 13.33€", r);
        // PP keeps both PP1 shows and drops the recital, whose room is not in the list.
        st.roomfilter.text = "PP";
        Assert.StartsWith("2 spectacle(s)", report(stattypes.facturation));
    }

    [Fact]
    public void facturation2_and_standard_count_seats_with_rights_and_the_shared_half()
    {
        // Without the meal: 3.5% of 45.83 HT is 1.60 and 10% of 55 TTC is 5.50, leaving 38.73;
        // half, 19.36, plus 50 of fees gives 69.36.
        string share = "Totaux HT:45.83€ TTC:55.00€ TVA:9.17€\nAstp Cnv 3.5% calculé sur total HT: 1.60€\nDroits d'auteur 10% calculé sur total TTC: 5.50€\n"
            + "Totaux HT-(droits d'auteurs+astpcnv): 38.73€\nPour info, si partage (50%): 19.36€ +50.00€ (frais) = 69.36€\n";
        string r = report(stattypes.facturation2);
        Assert.DoesNotContain("Repas", r);
        Assert.Contains(share, r);
        // Cyrano has no rights or fees, so its half is 25; to bill 69.36 + 25 = 94.36, global HT
        // 45.83 + 50 = 95.83.
        Assert.Contains("TVA:10.00€\nPour info, si partage (50%): 25.00€\n", r);
        Assert.Contains("Total global à facturer HT: 94.36€</color>\n<color=black>Moyenne nombre de places", r);
        Assert.Contains("Total global HT: 95.83€", r);
        r = report(stattypes.facturationshowmanagerstandard);
        Assert.Contains(share, r);
        Assert.EndsWith("Total global à facturer HT: 94.36€</color>\nFait!", r);
    }

    [Fact]
    public void money_per_payment_method()
    {
        string r = report(stattypes.moneyperpm);
        // Payments per show: cash 47, card 20 from the refunded reservation, vouchers 20 shown as
        // 2 × 10 of fixed value, 87 in all.
        Assert.Contains("Le Malade imaginaire PP1 12/12/2026 20:30:00</color>\nEspèces 47.00€\nCarte bancaire 20.00€\nChèque vacances 2x10.00=20.00€\n*** Total: 87.00€", r);
        // 55 in vouchers is no whole number of 10 and is flagged, as is the overall 75.
        Assert.Contains("Cyrano PP1 12/12/2026 21:00:00</color>\nEspèces 5.00€\n\n<color=red>montant anormal pour ce moyen de paiement\nChèque vacances 55.00€</color>\n*** Total: 60.00€", r);
        Assert.EndsWith("Totaux pour l'ensemble des spectacles sélectionnés\nEspèces 52.00€\nCarte bancaire 20.00€\n\n<color=red>montant anormal pour ce moyen de paiement\n"
            + "Chèque vacances 75.00€</color>\n*** Total: 147.00€\nFait!", r);
    }

    [Fact]
    public void fees_per_team_member()
    {
        // Each member by running number with their shows; marie's entry prints as Forfait, the
        // others as Cachet. The progress text is cut off first.
        Assert.Equal("\n\n<color=black>1 Anne Martin</color>\n<color=blue>Le Malade imaginaire 12/12/2026 20:30:00</color>\n<color=purple>Cachet 150€</color>"
            + "\n\n<color=black>2 Paul Durand</color>\n<color=blue>Le Malade imaginaire 12/12/2026 20:30:00</color>\n<color=purple>Cachet 80€</color>"
            + "\n<color=blue>Cyrano 12/12/2026 21:00:00</color>\n<color=purple>Cachet 80€</color>"
            + "\n\n<color=black>3 Marie Petit</color>\n<color=blue>Cyrano 12/12/2026 21:00:00</color>\n<color=purple>Forfait 300€</color>\nFait!", report(stattypes.aicachet).Substring("En cours...".Length));
    }

    [Fact]
    public void staff_hours_per_team_member()
    {
        string r = report(stattypes.staffhours);
        // Fixed-width columns of show, internal id, room, date and hours; paul has no hours on
        // Cyrano and marie's entry prints forfait.
        Assert.Contains("\n1 Anne Martin\nLe Malade imaginaire           MAL-01               Petit Palais         12/12/2026 20:30:00            6.00 H \nHeures totales: 6.00\nTotal cachets: 0.5\n", r);
        Assert.Contains("\n2 Paul Durand\nLe Malade imaginaire           MAL-01               Petit Palais         12/12/2026 20:30:00            4.00 H \n"
            + "Cyrano                                              Petit Palais         12/12/2026 21:00:00                   \nHeures totales: 4.00\n\n3 Marie Petit\n"
            + "Cyrano                                              Petit Palais         12/12/2026 21:00:00            forfait\nFait!", r);
    }

    [Fact]
    public void no_result_server_error_and_back()
    {
        Assert.EndsWith("\nAucun résultat!", report(stattypes.facturation, "zzz"));
        // Nothing listens on port 1, so the screen's error text replaces the report.
        st.cloud.url = "http://127.0.0.1:1";
        Assert.Equal("Erreur à la récupération de la liste de suivi caisse", report(stattypes.facturation));
        st.onback();
        Assert.Equal("0", SceneManager.lastload);
    }
}
