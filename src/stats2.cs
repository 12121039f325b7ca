/*
 * Builds text reports in the results field from show, room, user, reservation, payment-method and
 * journal data held by a pcloud object. A call to refresh only sets a request flag and a time;
 * Update starts the dorefresh coroutine once that request is more than a second old and no refresh
 * is already running. dorefresh loads the shared lists one after another. For each list it
 * subscribes a matching success/error handler pair to the cloud events, starts the request, and
 * waits until the handler sets a status field to 1 or -1. The dropdown value then picks one report
 * branch: transactions, a per-day journal, per-staff fees or hours, per-payment-method totals, or
 * billing figures computed by showstatforthesereservesposs. Every exit path of dorefresh clears
 * inrefresh, and the next refresh cannot start until it is cleared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class stats2 : MonoBehaviour
{
    public TMP_InputField results;
    public InputField showfilter;
    public InputField roomfilter;
    public InputField startdatefilter;
    public InputField enddatefilter;
    public TMP_Dropdown type;
    /// <summary>
    /// Refresh request set by refresh() and consumed by Update.
    /// </summary>
    bool pleaserefresh=false;
    /// <summary>
    /// Environment.TickCount at the latest refresh() call. Update measures the one-second delay
    /// from this value.
    /// </summary>
    int pleaserefreshtime;
    /// <summary>
    /// True while the dorefresh coroutine runs. It keeps Update from starting a second coroutine on
    /// top of the first.
    /// </summary>
    bool inrefresh;
    public pcloud cloud;
    /// <summary>
    /// Status fields for the loads: 0 means waiting, 1 means the success handler ran, -1 means the
    /// error handler ran. dorefresh resets each one to 0 just before its request and then polls it.
    /// </summary>
    int getshowok;
    int getresok;
    int getroomsok;
    int getpeoplesok;
    int getscok;
    int getgpmok;
    int gettok;
    /// <summary>
    /// Both objects are hidden at the start of every refresh.
    /// </summary>
    public GameObject suivicaisse;
    public GameObject validatecaisse;
    /// <summary>
    /// Each call pushes the request time forward. Several calls within a second therefore lead to a
    /// single refresh, one second after the last call.
    /// </summary>
    public void refresh()
    {
        pleaserefresh = true;
        pleaserefreshtime = Environment.TickCount;
    }
    /// <summary>
    /// Only runs the default setup when the start filter is assigned. The end filter is then used
    /// without its own check.
    /// </summary>
    void Start()
    {
        if(startdatefilter != null)
        {
            // Fills the filters with today from 00:00:00 to 23:59:59 in French date format, the
            // same culture that dorefresh uses to parse them back.
            DateTime now = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day,0,0,0);
            startdatefilter.text = now.ToString(new CultureInfo("fr-FR"));
            now = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);
            enddatefilter.text = now.ToString(new CultureInfo("fr-FR"));
            refresh();
        }
    }
    /// <summary>
    /// Shows loaded. The handler pair is removed before parsing so a later request on the shared
    /// cloud events does not reach it. The show list is then sorted by date before the status is
    /// set.
    /// </summary>
    public void ongsok(string s)
    {
        cloud.OnSuccess -= ongsok;
        cloud.OnError -= ongserr;
        cloud.parseshows(s);
        cloud.sortshowbydate();
        getshowok = 1;
    }
    /// <summary>
    /// Error handlers log the message, remove the same handler pair as their success partner, and
    /// set the status to -1. This ends the matching wait in dorefresh with an error message.
    /// </summary>
    public void ongserr(string s)
    {
        Debug.LogError("ongserr:" + s);
        cloud.OnSuccess -= ongsok;
        cloud.OnError -= ongserr;
        getshowok = -1;
    }
    public void ongrok(string s)
    {
        cloud.OnSuccess -= ongrok;
        cloud.OnError -= ongrerr;
        cloud.parsereserves(s);
        getresok = 1;
    }
    public void ongrerr(string s)
    {
        Debug.LogError("ongrerr: " + s);
        cloud.OnSuccess -= ongrok;
        cloud.OnError -= ongrerr;
        getresok = -1;
    }
    public void ongrook(string s)
    {
        cloud.OnSuccess -= ongrook;
        cloud.OnError -= ongroerr;
        cloud.parserooms(s);
        getroomsok = 1;
    }
    public void ongroerr(string s)
    {
        Debug.LogError("ongroerr:" + s);
        cloud.OnSuccess -= ongrook;
        cloud.OnError -= ongroerr;
        getroomsok = -1;
    }
    public void ongscok(string s)
    {
        cloud.OnSuccess -= ongscok;
        cloud.OnError -= ongscerr;
        cloud.parsesc(s);
        getscok = 1;
    }
    public void ongscerr(string s)
    {
        Debug.LogError("ongscerr:" + s);
        cloud.OnSuccess -= ongscok;
        cloud.OnError -= ongscerr;
        getscok = -1;
    }
    /// <summary>
    /// Unlike most handlers, this one and ongpok parse before they remove their handlers. The
    /// status is still set last, so dorefresh only continues after parsing.
    /// </summary>
    public void ongpmok(string s)
    {
        cloud.parsepms(s);
        cloud.OnSuccess -= ongpmok;
        cloud.OnError -= ongpmerr;
        getgpmok = 1;
    }
    public void ongpmerr(string s)
    {
        Debug.LogError("ongpmerr:" + s);
        cloud.OnSuccess -= ongpmok;
        cloud.OnError -= ongpmerr;
        getgpmok = -1;
    }
    public void ongpok(string s)
    {
        cloud.parseusers(s);
        cloud.OnSuccess -= ongpok;
        cloud.OnError -= ongperr;
        getpeoplesok = 1;
    }
    public void ongperr(string s)
    {
        Debug.LogError("ongperr:" + s);
        cloud.OnSuccess -= ongpok;
        cloud.OnError -= ongperr;
        getpeoplesok = -1;
    }
    public void ongtook(string s)
    {
        cloud.OnSuccess -= ongtook;
        cloud.OnError -= ongtoerr;
        cloud.parsejournaux(s);
        gettok = 1;
    }
    public void ongtoerr(string s)
    {
        Debug.LogError("ongtoerr:" + s);
        cloud.OnSuccess -= ongtook;
        cloud.OnError -= ongtoerr;
        gettok = -1;
    }
    
    /// <summary>
    /// Returns s cut or right-padded with spaces to exactly length characters, which keeps the
    /// staff-hours columns aligned. Example: "Salle" with length 7 gives "Salle  ", and a
    /// 35-character show name with length 30 keeps its first 30 characters.
    /// </summary>
    string paded(string s,int length)
    {
        if (s.Length > length)
        {
            return s.Substring(0, length);
        }
        while (s.Length < length)
        {
            s += " ";
        }
        return s;
    }
    /// <summary>
    /// Runs one full report. It loads the shared lists in a fixed order, each load gated on the
    /// previous one succeeding, and then branches on type.value. Any failed shared load writes an
    /// error line, clears inrefresh and stops.
    /// </summary>
    IEnumerator dorefresh()
    {
        suivicaisse.SetActive(false);
        validatecaisse.SetActive(false);
        // An empty or unparseable filter leaves the bound at DateTime.MinValue or MaxValue, so
        // that side of the range is open.
        DateTime startdate = DateTime.MinValue;
        if (startdatefilter.text.Length > 0)
        {
            try
            {
                startdate = DateTime.Parse(startdatefilter.text, new CultureInfo("fr-FR"));
            }catch(Exception) { }
        }
        DateTime enddate = DateTime.MaxValue;
        if (enddatefilter.text.Length > 0)
        {
            try
            {
                enddate = DateTime.Parse(enddatefilter.text, new CultureInfo("fr-FR"));
            }catch(Exception) { }
        }

        // Replaces the previous report with a progress line. Most report branches append to it,
        // while moneyperpm and the facturation types overwrite it.
        results.text = "En cours...";
        // The handlers are subscribed before the request starts, so a response that arrives in the
        // same frame still finds them.
        cloud.OnSuccess += this.ongscok;
        cloud.OnError += this.ongscerr;
        getscok = 0;
        // The request call is repeated every frame until it returns a non-negative value. The next
        // wait then polls the status field that the handler sets.
        yield return new WaitUntil(() => {
            return cloud.getsc(login.loginowner) >= 0;
        });
        yield return new WaitUntil(() => {
            return getscok != 0;
        });
        if (getscok < 0)
        {
            this.results.text = "Erreur à la récupération de la liste de suivi caisse";
            Debug.LogError("Erreur à la récupération de la liste de suivi caisse");
            // Clearing inrefresh here lets a later refresh() start again after this failure.
            inrefresh = false;
            yield break;
        }
        cloud.OnSuccess += this.ongrook;
        cloud.OnError += this.ongroerr;
        getroomsok = 0;
        yield return new WaitUntil(() => {
            return cloud.getrooms(login.loginowner, true) >= 0;
        });
        yield return new WaitUntil(() => {
            return getroomsok != 0;
        });
        if (getroomsok < 0)
        {
            this.results.text = "Erreur à la récupération de la liste des salles";
            Debug.LogError("Erreur à la récupération de la liste des salles");
            inrefresh = false;
            yield break;
        }
        this.cloud.OnSuccess += ongpok;
        this.cloud.OnError += ongperr;
        getpeoplesok = 0;
        yield return new WaitUntil(() => {
            return cloud.getusers(login.loginowner) >= 0;
        });
        yield return new WaitUntil(() => {
            return getpeoplesok != 0;
        });
        if (getpeoplesok < 0)
        {
            this.results.text = "Erreur à la récupération de la liste des équipiers";
            Debug.LogError("Erreur à la récupération de la liste des équipiers");
            inrefresh = false;
            yield break;
        }
        cloud.OnSuccess += this.ongsok;
        cloud.OnError += this.ongserr;
        getshowok = 0;
        yield return new WaitUntil(() => {
            return cloud.getshows(login.loginowner, true) >= 0;
        });
        yield return new WaitUntil(() => {
            return getshowok != 0;
        });
        if (getshowok < 0)
        {
            results.text = "Erreur à la récupération de la liste des spectacles";
            Debug.LogError("Erreur à la récupération de la liste des spectacles");
            inrefresh = false;
            yield break;
        }
        // The transactions report ignores the show and room filters. It lists each journal entry
        // whose timestamp lies within the date range, start and end included.
        if (type.value==(int)stattypes.transactions)
        {
            this.cloud.OnSuccess += ongtook;
            this.cloud.OnError += ongtoerr;
            gettok = 0;
            yield return new WaitUntil(() => {
                return cloud.gettransactions(login.loginowner, true) >= 0;
            });
            yield return new WaitUntil(() => {
                return gettok != 0;
            });
            if (gettok < 0)
            {
                this.results.text = "<color=#ff0000ff>Erreur à la récupération de la liste des transactions</color>";
                Debug.LogError("Erreur à la récupération de la liste des transactions");
                results.text += "\n<color=#ff0000ff>Terminé avec erreur</color>";
            }
            else
            {
                // One line per entry is appended. Nothing is written when no entry falls within
                // the range.
                for (int jpos = 0; jpos < cloud.p_journaux.Count; jpos++)
                {
                    if (cloud.p_journaux[jpos].timestamp >= startdate && cloud.p_journaux[jpos].timestamp <= enddate)
                    {
                        results.text += "\nid=" + cloud.p_journaux[jpos].id + " date&heure=" + cloud.p_journaux[jpos].timestamp.ToString(new CultureInfo("fr-FR")) + " ht=" + cloud.p_journaux[jpos].ht + " %tva=" + cloud.p_journaux[jpos].ttva + " tva=" + cloud.p_journaux[jpos].tva + " ttc=" + cloud.p_journaux[jpos].ttc + " paiement=" + cloud.p_journaux[jpos].mp + " spectacle=" + cloud.p_journaux[jpos].spectacle + " raison=" + cloud.p_journaux[jpos].reason;
                    }
                }
            }
            inrefresh = false;
            yield break;
        }
        // filteredshowids, showids and showposs are filled together by the show filter below. They
        // hold the same shows as ids, as a query fragment, and as positions in cloud.p_shows.
        List<int> filteredshowids = new List<int>();
        // Example: shows 12 and 40 pass the filter, giving "showid IN (12,40" here and the closing
        // parenthesis once the loop ends.
        string showids = "";//id=xxx or id=yyy...
        List<int> showposs = new List<int>();
        double bigtotalafacturer=0;
        double bigtotalht = 0;
        double bigtotalttc = 0;
        double bigtotaltva = 0;
        int bigtotalnbplaces=0;
        // Parallel lists: a TVA rate at index i in _bigtotalttva, and the TVA amount summed for
        // that rate across all shows at the same index in _bigtotaltva.
        List<double> _bigtotalttva = new List<double>();
        List<double> _bigtotaltva = new List<double>();
        // The journal report keeps shows by name and room only, not by date. It then walks day by
        // day through the reservation dates and prints TTC and place counts for each day.
        if (type.value == (int)stattypes.journal)
        {
            // With no end filter the day walk stops at the end of today.
            if (enddate == DateTime.MaxValue) enddate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);
            // Day window [00:00:00, 23:59:59] of the start date. The loop below moves it forward
            // by 24 hours per step.
            DateTime startcountdate = new DateTime(startdate.Year,startdate.Month,startdate.Day,0,0,0);
            DateTime endcountdate = new DateTime(startdate.Year, startdate.Month, startdate.Day, 23, 59, 59);
            // Name and room filters match case-insensitively anywhere in the show name or short
            // room name. An empty filter matches every show.
            for (int j = 0; j < cloud.p_shows.Count; j++)
            {
                if (showfilter.text.Length == 0 || cloud.p_shows[j].showname.IndexOf(showfilter.text, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    if (roomfilter.text.Length == 0 || cloud.getshortroomname(cloud.p_shows[j].room).IndexOf(roomfilter.text, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        filteredshowids.Add(cloud.p_shows[j].id);
                        showposs.Add(cloud.getshowposfromid(cloud.p_shows[j].id));
                        if (showids.Length==0)
                        {
                            showids = "showid IN (";
                        }
                        else
                        {
                            showids += ",";
                        }
                        showids += cloud.p_shows[j].id.ToString();
                    }
                }
            }
            // The closing parenthesis is never added when no show matched, because the method
            // returns here first.
            if (filteredshowids.Count == 0)
            {
                results.text += "\nAucun résultat!";
                inrefresh = false;
                yield break;
            }
            showids += ")";
            this.cloud.OnSuccess += ongrok;
            this.cloud.OnError += ongrerr;
            getresok = 0;
            yield return new WaitUntil(() => {
                return this.cloud.getreserves2(showids, login.loginowner, true) >= 0;
            });
            yield return new WaitUntil(() => {
                return getresok != 0;
            });
            if (getresok < 0)
            {
                Debug.LogError("Erreur à la récupération de la liste des réservations");
            }
            else
            {
                int bigtotaln=0;
                double bigtotalmttc=0;
                // With no start filter the walk begins on the earliest reservation date. The
                // search starts from the end date, so reservations after it cannot move the start
                // later.
                if (startdate == DateTime.MinValue)
                {
                    startcountdate = enddate.Date;
                    for (int jres = 0; jres < cloud.p_reserves.Count; jres++) if (cloud.p_reserves[jres].date < startcountdate) startcountdate = cloud.p_reserves[jres].date.Date;
                    endcountdate = startcountdate + new TimeSpan(23, 59, 59);
                }
                // Keeps the longest capacity list among the selected shows, so the per-category
                // totals built from it have a slot for every category index of any show.
                string[] catands = new string[0];
                for (int c = 0; c < showposs.Count; c++)
                {
                    string[] showcatands = reservelist.getcapacity(cloud, cloud.p_shows[showposs[c]].id).Split(';');
                    if (showcatands.Length > catands.Length) catands = showcatands;
                }
                // Example: start 01/03 and end 03/03 23:59:59 give three day lines. The walk stops
                // when startcountdate reaches 04/03 00:00, which is not before the end.
                while(startcountdate<enddate)
                {
                    int countthisday = 0;
                    double totalmttcthisday = 0;
                    List<int> reservesposthisday = new List<int>();
                    List<uint> totalnbs = new List<uint>();
                    List<double> totalamounts = new List<double>();
                    for (int c = 0; c < catands.Length; c++)
                    {
                        totalamounts.Add(0.0); totalnbs.Add(0);
                    }
                    // Picks the reservations whose date lies inside the current day window. The
                    // per-category lists above start at zero each day.
                    for (int jres = 0;jres<cloud.p_reserves.Count;jres++)
                    {
                        if (cloud.p_reserves[jres].date >= startcountdate && cloud.p_reserves[jres].date <= endcountdate)
                        {
                            reservesposthisday.Add(cloud.getreserveposfromid(cloud.p_reserves[jres].id));
                        }
                    }
                    double totalht = 0; double afacturerpartage50 = 0; double totalttc = 0; double totaltva = 0; List<double> _ttva = new List<double>(); List<double> tva = new List<double>();
                    // The report text returned by the call is discarded. Only the TTC total and
                    // the place counts in totalnbs are used, so a day with no reservations prints
                    // zero for both.
                    if (reservesposthisday.Count > 0)
                    showstatforthesereservesposs(ref _ttva, ref tva, out totaltva, out totalttc, out afacturerpartage50, out totalht, reservesposthisday, ref totalnbs, ref totalamounts, catands);
                    totalmttcthisday += totalttc;
                    for (int c = 0; c < totalnbs.Count; c++) countthisday += (int)totalnbs[c];
                    bigtotalmttc += totalmttcthisday;
                    bigtotaln += countthisday;
                    // The "D" format uses the current culture's long date pattern, not the fr-FR
                    // culture used for the filters.
                    results.text +="\n<color=black>"+ startcountdate.ToString("D");
                    results.text += " Montant TTC=" + totalmttcthisday.ToString() + ", Nb places=" + countthisday.ToString();
                    results.text += "</color>";
                    // The window moves by a fixed 24 hours, so it always starts at midnight if it
                    // started there.
                    startcountdate += new TimeSpan(24, 0, 0);
                    endcountdate += new TimeSpan(24, 0, 0);
                }
                results.text += "\n<color=blue>Total: ";
                results.text += " Montant TTC=" + bigtotalmttc.ToString() + ", Nb places=" + bigtotaln.ToString();
                results.text += "</color>";
            }
            inrefresh = false;
            yield break;
        }


        // Shared show filter for the remaining report types. Some of them also require the show
        // date to lie within the filter range.
        for (int j = 0; j < cloud.p_shows.Count; j++)
        {
            // ok starts true for types that do not use the date range. For the listed types it
            // only becomes true when the show date lies within [startdate, enddate].
            bool ok = !(type.value == (int)stattypes.allmanager || type.value == (int)stattypes.facturation || type.value == (int)stattypes.moneyperpm
                || type.value == (int)stattypes.aicachet || type.value == (int)stattypes.facturationshowmanagerstandard || type.value == (int)stattypes.facturation2 || type.value == (int)stattypes.staffhours);
            if(!ok)
            { if ((cloud.p_shows[j].dt>=startdate) && (cloud.p_shows[j].dt<=enddate)) ok = true; }
            if (ok)
            {
                if (showfilter.text.Length == 0 || cloud.p_shows[j].showname.IndexOf(showfilter.text, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    if (roomfilter.text.Length == 0 || cloud.getshortroomname(cloud.p_shows[j].room).IndexOf(roomfilter.text, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        filteredshowids.Add(cloud.p_shows[j].id);
                        showposs.Add(cloud.getshowposfromid(cloud.p_shows[j].id));
                        if (showids.Length == 0)
                        {
                            showids = "showid IN (";
                        }
                        else
                        {
                            showids += ",";
                        }
                        showids += cloud.p_shows[j].id.ToString();
                    }
                }
            }
        }
        // The allmanager type passes through the show filter but always ends with "Aucun
        // résultat!".
        if (type.value == (int)stattypes.allmanager || filteredshowids.Count == 0)
        {
            results.text += "\nAucun résultat!";
            inrefresh = false;
            yield break;
        }
        showids += ")";
        this.cloud.OnSuccess += ongrok;
        this.cloud.OnError += ongrerr;
        getresok = 0;
        yield return new WaitUntil(() => {
            return this.cloud.getreserves2(showids, login.loginowner, true) >= 0;
        });
        yield return new WaitUntil(() => {
            return getresok != 0;
        });
        if (getresok < 0)
        {
            Debug.LogError("Erreur à la récupération de la liste des réservations");
        }
        else
        {
            // Both types read each show's peoples field. It holds ';'-separated entries whose
            // ':'-separated parts give a user id at index 0, a category id at index 1 and an
            // amount at index 2, and an entry needs at least 5 parts to count.
            if (type.value == (int)stattypes.aicachet || type.value == (int)stattypes.staffhours)
            {
                // Distinct user ids, in order of first appearance, among entries whose category is
                // 0, 1, 2, 4, 5, 6 or 7 and whose user is in cloud.p_users. Each user then gets a
                // numbered section.
                List<int> usrlist = new List<int>();
                for (int jshp = 0; jshp < showposs.Count; jshp++)
                {
                    int jshow = showposs[jshp];
                    if (cloud.p_shows[jshow].peoples.Length > 0)
                    {
                        string[] peoplearray = cloud.p_shows[jshow].peoples.Split(';');
                        foreach (string personstr in peoplearray)
                        {
                            string[] pd = personstr.Split(':');
                            int puserid;//0=service
                            if (pd.Length >= 5 && int.TryParse(pd[0], out puserid))
                            {
                                int puserpos = cloud.getuserposfromid(puserid);
                                if (puserpos >= 0 && puserpos < cloud.p_users.Count)
                                {
                                    int pcatid;//0=service
                                    if (int.TryParse(pd[1], out pcatid))
                                    {
                                        // Entries with category 3 or any other id are skipped, so
                                        // a user listed only under such categories gets no
                                        // section.
                                        if (pcatid == 0 || pcatid == 1 || pcatid == 2 || pcatid == 4 || pcatid == 5 || pcatid == 6 || pcatid == 7)
                                        {
                                            if (!usrlist.Contains(puserid))
                                            {
                                                usrlist.Add(puserid);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // For each user, walks the shows again in showposs order and prints that user's
                // entries. Hours and cachets are summed per user.
                for (int j = 0; j < usrlist.Count; j++)
                {
                    double totalhours = 0.0;
                    double totalcachets = 0.0;
                    // The date of the last category-6 entry that was counted, so that category 6
                    // gives hours once per calendar day. Reset for each user.
                    int lastday = -1;
                    int lastmonth = -1;
                    int lastyear = -1;
                    int usrpos = cloud.getuserposfromid(usrlist[j]);
                    if (type.value == (int)stattypes.staffhours)
                    {
                        results.text += "\n\n" + (j + 1) + " " + cloud.p_users[usrpos].firstname + " " + cloud.p_users[usrpos].lastname;
                    }
                    else
                    {
                        results.text += "\n\n<color=black>" + (j + 1) + " " + cloud.p_users[usrpos].firstname + " " + cloud.p_users[usrpos].lastname + "</color>";
                    }
                    for (int jshp = 0; jshp < showposs.Count; jshp++)
                    {
                        int jshow = showposs[jshp];
                        if (cloud.p_shows[jshow].peoples.Length > 0)
                        {
                            string[] peoplearray = cloud.p_shows[jshow].peoples.Split(';');
                            foreach (string personstr in peoplearray)
                            {
                                string[] pd = personstr.Split(':');
                                int puserid;//0=service
                                if (pd.Length >= 5 && int.TryParse(pd[0], out puserid) && puserid == usrlist[j])
                                {
                                    // aicachet prints the show, then one line per category: a
                                    // percentage for 0 and 5, a fixed amount for 1, a cachet for
                                    // 2, 6 and 7, and a grouped cachet for 4. All use the amount
                                    // field.
                                    if (type.value == (int)stattypes.aicachet)
                                    {
                                        results.text += "\n<color=blue>" + cloud.p_shows[jshow].showname + " " + cloud.p_shows[jshow].dt.ToString(new CultureInfo("FR-fr")) + "</color>";
                                        int puserpos = cloud.getuserposfromid(puserid);
                                        if (puserpos >= 0 && puserpos < cloud.p_users.Count)
                                        {
                                            int pcatid;//0=service
                                            if (int.TryParse(pd[1], out pcatid))
                                            {
                                                if (pcatid == 0) { results.text += "\n<color=purple>%(" + pd[2] + ")</color>"; }
                                                if (pcatid == 1) { results.text += "\n<color=purple>Forfait " + pd[2] + "€</color>"; }
                                                if (pcatid == 2) { results.text += "\n<color=purple>Cachet " + pd[2] + "€</color>"; }
                                                if(pcatid==4) { results.text += "\n<color=purple>Groupé avec cachet précédent " + pd[2] + "€</color>"; }
                                                if (pcatid == 5) { results.text += "\n<color=purple>%(" + pd[2] + ")</color>"; }
                                                if (pcatid == 6) { results.text += "\n<color=purple>Cachet " + pd[2] + "€</color>"; }
                                                if (pcatid == 7) { results.text += "\n<color=purple>Cachet " + pd[2] + "€</color>"; }
                                            }
                                        }
                                    }
                                    // staffhours prints fixed-width columns: show name, internal
                                    // id, room name (empty if the room id is not found), date, and
                                    // an hours or type column.
                                    if (type.value == (int)stattypes.staffhours)
                                    {
                                        results.text += "\n" + paded(cloud.p_shows[jshow].showname, 30);
                                        results.text += " " + paded(cloud.p_shows[jshow].internalid, 20);
                                        string roomname = "";
                                        int roompos = cloud.getroomposfromid(cloud.p_shows[jshow].room);
                                        if (roompos >= 0)
                                        {
                                            roomname = cloud.p_rooms[roompos].name;
                                        }
                                        results.text += " " + paded(roomname, 20);
                                        results.text += " " + paded(cloud.p_shows[jshow].dt.ToString(new CultureInfo("FR-fr")), 30);
                                        int puserpos = cloud.getuserposfromid(puserid);
                                        double hours = 0;
                                        double cachets = 0;
                                        if (puserpos >= 0 && puserpos < cloud.p_users.Count)
                                        {
                                            int pcatid;//0=service
                                            if (int.TryParse(pd[1], out pcatid))
                                            {
                                                // Category 2 counts 6 hours and half a cachet, and
                                                // category 7 counts 3 hours. Category 6 counts 4
                                                // hours only for the first such entry of a calendar
                                                // day. Example: two category-6 shows on the same day
                                                // next to each other give 4 H and then an empty
                                                // column, for a total of 4.
                                                if (pcatid == 2)
                                                {
                                                    hours = 6;
                                                    cachets = 0.5;
                                                }
                                                else if (pcatid == 6)
                                                {
                                                    DateTime showdt = cloud.p_shows[jshow].dt;
                                                    // Only the last counted date is kept. Same-day
                                                    // category-6 entries are merged only when no
                                                    // category-6 entry from another day comes between
                                                    // them in show order.
                                                    if (lastday != showdt.Day || lastmonth != showdt.Month || lastyear != showdt.Year)
                                                    {
                                                        lastday = showdt.Day;
                                                        lastmonth = showdt.Month;
                                                        lastyear = showdt.Year;
                                                        hours = 4;
                                                    }
                                                }
                                                else if (pcatid == 7)
                                                {
                                                    hours = 3;
                                                }
                                            }
                                            // This test runs even if the category text was not a
                                            // number. TryParse then leaves pcatid at 0, and the
                                            // row shows "%".
                                            if (pcatid == 2 || pcatid == 6 || pcatid == 7)
                                            {
                                                results.text += " " + paded(hours == 0 ? "" : hours.ToString("0.00 H"), 7);
                                                totalhours += hours;
                                                totalcachets += cachets;
                                            }
                                            else if (pcatid == 0)
                                            {
                                                results.text += " " + paded("%", 7);
                                            }
                                            else if (pcatid == 1)
                                            {
                                                results.text += " " + paded("forfait", 7);
                                            }
                                            else if (pcatid == 5)
                                            {
                                                results.text += " " + paded("% d100%", 7);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The totals lines are left out when they would be zero, for example for a
                    // user with only percentage or package entries.
                    if (totalhours > 0)
                    {
                        results.text += "\nHeures totales: " + totalhours.ToString("0.00");
                    }
                    if (totalcachets > 0)
                    {
                        results.text += "\nTotal cachets: " + totalcachets.ToString("0.0");
                    }
                }
            }
            // Payment-method report: sums every reservation's paid parts per payment method, for
            // each show and for all shows together.
            if (type.value == (int)stattypes.moneyperpm)
            {
                getgpmok = 0;
                yield return new WaitUntil(() => {
                    return cloud.getpms(login.loginowner) >= 0;
                });
                cloud.OnSuccess += ongpmok;
                cloud.OnError += ongpmerr;
                yield return new WaitUntil(() => {
                    return getgpmok != 0;
                });
                if (getgpmok < 0)
                {
                    Debug.LogError("Erreur à la récupération de la liste des méthodes de paiement");
                }
                else
                {
                    double _bigtotalpms = 0;
                    double[] bigpms = new double[cloud.p_pms.Count];
                    // Overwrites the whole results text, including the progress line, with the
                    // show count.
                    results.text = showposs.Count.ToString()+" spectacle(s)\n";
                    for (int j = 0; j < showposs.Count; j++)
                    {
                        results.text += "\n\n<color=black>" + (j + 1) + " " + fullshowname(showposs[j]) + "</color>";
                        int k;
                        List<int> reserveposs = new List<int>();
                        List<uint> totalnbs = new List<uint>();
                        List<double> totalamounts = new List<double>();
                        string capaandcats = reservelist.getcapacity(cloud, cloud.p_shows[showposs[j]].id);
                        string[] catands = capaandcats.Split(';');
                        // A show whose capacity string is empty gets its heading but no figures.
                        if (capaandcats.Length > 0)
                        {
                            for (int c = 0; c < catands.Length; c++)
                            {
                                totalamounts.Add(0.0); totalnbs.Add(0);
                            }
                            for (k = 0; k < cloud.p_reserves.Count; k++)
                            {
                                if (cloud.p_shows[showposs[j]].id == cloud.p_reserves[k].showid)
                                {
                                    reserveposs.Add(cloud.getreserveposfromid(cloud.p_reserves[k].id));
                                }
                            }
                            double total = 0; double[] totalmppms = new double[cloud.p_pms.Count];
                            for (int i = 0; i < reserveposs.Count; i++)
                            {
                                // tpayd holds ';'-separated parts. Each part is split on '$', with
                                // the amount at index 0 (a comma is accepted as the decimal mark)
                                // and the payment-method id at index 1. Parts with fewer than 4
                                // fields are skipped.
                                string[] parts = cloud.p_reserves[reserveposs[i]].tpayd.Split(';');
                                foreach (string p in parts)
                                {
                                    string[] sparts = p.Split('$');
                                    if (sparts.Length >= 4)
                                    {
                                        double adepenser;
                                        double.TryParse(sparts[0].Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out adepenser);
                                        int mpid = -1;
                                        int.TryParse(sparts[1], out mpid);
                                        // Linear search for the position of the method id in
                                        // cloud.p_pms. Reaching Count means the id is unknown, so
                                        // the amount is logged and left out of every total.
                                        int pmpos = 0;
                                        while (pmpos < cloud.p_pms.Count)
                                        {
                                            if (mpid == cloud.p_pms[pmpos].id)
                                            {
                                                break;
                                            }
                                            pmpos++;
                                        }
                                        if (pmpos == cloud.p_pms.Count)
                                        {
                                            Debug.LogError("Identifiant de méthode de paiement introuvable");
                                        }
                                        else
                                        {
                                            totalmppms[pmpos] += adepenser;
                                            total += adepenser;
                                            bigpms[pmpos] += adepenser;
                                            _bigtotalpms += adepenser;
                                        }
                                    }
                                }
                            }
                            for(int i=0;i<cloud.p_pms.Count;i++)
                            {
                                if (totalmppms[i] != 0)
                                {
                                    // A method with fixedvalue 0 prints a plain amount. Otherwise
                                    // the total must be a whole number of fixedvalue units.
                                    // Example: fixedvalue 10 and a total of 30 print
                                    // "3x10.00=30.00€", while 25 gives 2.5 units and is flagged in
                                    // red as an abnormal amount.
                                    if (cloud.p_pms[i].fixedvalue == 0)
                                    {
                                        results.text += "\r\n" + cloud.p_pms[i].title + " " + totalmppms[i].ToString("0.00€");
                                    }
                                    else if ((int)(totalmppms[i] / cloud.p_pms[i].fixedvalue) == totalmppms[i] / cloud.p_pms[i].fixedvalue)
                                    {
                                        results.text += "\r\n" + cloud.p_pms[i].title + " " + ((int)(totalmppms[i] / cloud.p_pms[i].fixedvalue)).ToString() + "x" + cloud.p_pms[i].fixedvalue.ToString("0.00") + "=" + totalmppms[i].ToString("0.00€");
                                    }
                                    else
                                    {
                                        results.text += "\n\n<color=red>montant anormal pour ce moyen de paiement";
                                        results.text += "\r\n" + cloud.p_pms[i].title + " " + totalmppms[i].ToString("0.00€") + "</color>";
                                    }
                                }
                            }
                            results.text += "\n\r*** Total: " + total.ToString("0.00€");
                        }
                    }
                    // The grand totals by payment method are printed only when more than one show
                    // was selected, using the same fixed-value check as the per-show lines.
                    if (showposs.Count > 1)
                    {
                        results.text += "\n\nTotaux pour l'ensemble des spectacles sélectionnés";
                        for (int i = 0; i < cloud.p_pms.Count; i++)
                        {
                            if (bigpms[i] != 0)
                            {
                                if (cloud.p_pms[i].fixedvalue == 0)
                                {
                                    results.text += "\r\n" + cloud.p_pms[i].title + " " + bigpms[i].ToString("0.00€");
                                }
                                else if ((int)(bigpms[i] / cloud.p_pms[i].fixedvalue) == bigpms[i] / cloud.p_pms[i].fixedvalue)
                                {
                                    results.text += "\r\n" + cloud.p_pms[i].title + " " + ((int)(bigpms[i] / cloud.p_pms[i].fixedvalue)).ToString() + "x" + cloud.p_pms[i].fixedvalue.ToString("0.00") + "=" + bigpms[i].ToString("0.00€");
                                }
                                else
                                {
                                    results.text += "\n\n<color=red>montant anormal pour ce moyen de paiement";
                                    results.text += "\r\n" + cloud.p_pms[i].title + " " + bigpms[i].ToString("0.00€") + "</color>";
                                }
                            }
                        }
                        results.text += "\n\r*** Total: " + _bigtotalpms.ToString("0.00€");
                    }
                }
            }
            // Billing report: one block per show from showstatforthesereservesposs, with running
            // grand totals of TVA by rate, HT, TTC, amount to bill and places.
            if (type.value == (int)stattypes.facturation || type.value == (int)stattypes.facturationshowmanagerstandard || type.value == (int)stattypes.facturation2)
            {
                results.text = showposs.Count.ToString() + " spectacle(s)\n";
                for (int j = 0; j < showposs.Count; j++)
                {
                    results.text += "\n<color=black>" + (j + 1) + " " + fullshowname(showposs[j]) + "</color>\n";
                    int k;
                    List<int> reserveposs = new List<int>();
                    List<uint> totalnbs = new List<uint>();
                    List<double> totalamounts = new List<double>();
                    
                    // The category count comes from this show's own capacity list, split on ';'. A
                    // show with an empty capacity string adds nothing to the totals.
                    string capaandcats = reservelist.getcapacity(cloud, cloud.p_shows[showposs[j]].id);
                    string[] catands = capaandcats.Split(';');
                    if (capaandcats.Length > 0)
                    {
                        for (int c = 0; c < catands.Length; c++)
                        {
                            totalamounts.Add(0.0); totalnbs.Add(0);
                        }
                        for (k = 0; k < cloud.p_reserves.Count; k++)
                        {
                            if (cloud.p_shows[showposs[j]].id == cloud.p_reserves[k].showid)
                            {
                                reserveposs.Add(cloud.getreserveposfromid(cloud.p_reserves[k].id));
                            }
                        }
                        List<double> _ttva = new List<double>();
                        List<double> tva = new List<double>();
                        // The two facturationshowmanagerstandard and facturation2 types set
                        // onlyplace to true, which adds the author-rights, astp/cnv and 50% share
                        // lines to each block. The other type gets only the TVA and category
                        // figures.
                        results.text += showstatforthesereservesposs(ref _ttva,ref tva,out double c_totaltva,out double c_totalttc,out double afacturerpartage50, out double _totalht, reserveposs, ref totalnbs, ref totalamounts, catands,false,cloud.p_shows[showposs[j]].dauteur,0,(type.value == (int)stattypes.facturationshowmanagerstandard || type.value == (int)stattypes.facturation2),cloud.p_shows[showposs[j]].frais,cloud.p_shows[showposs[j]].astpcnv);
                        // Merges this show's per-rate TVA into the grand totals by exact rate
                        // value. A rate not seen before gets a new slot in both parallel lists.
                        for(int jtva=0;jtva<_ttva.Count;jtva++)
                        {
                            int pos = _bigtotalttva.IndexOf(_ttva[jtva]);
                            if(pos<0)
                            {
                                _bigtotalttva.Add(_ttva[jtva]);
                                _bigtotaltva.Add(tva[jtva]);
                            }
                            else
                            {
                                _bigtotaltva[pos] += tva[jtva];
                            }
                        }
                        bigtotaltva += c_totaltva;
                        bigtotalafacturer += afacturerpartage50;
                        bigtotalht += _totalht;
                        bigtotalttc += c_totalttc;
                        for (int c = 0; c < totalnbs.Count; c++) bigtotalnbplaces += (int)totalnbs[c];
                    }
                }
            }
            // The amount to bill is only non-zero when the onlyplace figures were computed, so
            // other report types leave this line out.
            if(bigtotalafacturer>0)
            {
                results.text += "\n<color=black>Total global à facturer HT: " + bigtotalafacturer.ToString("0.00") + "€</color>";
            }
            // The facturationshowmanagerstandard type ends with the amount to bill and skips the
            // averages and global totals.
            if (type.value!=(int)stattypes.facturationshowmanagerstandard)
            {
                if (bigtotalht > 0 && showposs.Count>0)
                {
                    // Integer division, so the average is rounded down. Example: 25 places over 2
                    // shows prints 12.
                    results.text +="\n<color=black>Moyenne nombre de places par spectacle: " + (bigtotalnbplaces/showposs.Count)+ "</color>";
                }
                if (bigtotalht > 0)
                {
                    results.text += "\n<color=black>Total global HT: " + bigtotalht.ToString("0.00") + "€</color>";
                    // Average place price equals the global HT divided by the total place count.
                    // Per-show averages divide by the number of selected shows.
                    results.text += "\n<color=black>Moyenne prix des places HT: " + (bigtotalht/bigtotalnbplaces).ToString("0.00") + "€</color>";
                    results.text += "\n<color=black>Moyenne ca HT par spectacle: " + (bigtotalht / showposs.Count).ToString("0.00") + "€</color>";
                }
                if (bigtotalttc > 0)
                {
                    results.text += "\n<color=black>Total global TTC: " + bigtotalttc.ToString("0.00") + "€</color>";
                    results.text += "\n<color=black>Moyenne prix des places TTC: " + (bigtotalttc / bigtotalnbplaces).ToString("0.00") + "€</color>";
                    results.text += "\n<color=black>Moyenne ca TTC par spectacle: " + (bigtotalttc / showposs.Count).ToString("0.00") + "€</color>";
                }
                if (bigtotaltva > 0)
                {
                    results.text += "\n<color=black>Total global TVA : " + bigtotaltva.ToString("0.00") + "€</color>";
                }
                if(_bigtotalttva.Count>0)
                {
                    for(int jtva=0;jtva<_bigtotalttva.Count;jtva++)
                    {
                        results.text += "\nTotal global tva à " + _bigtotalttva[jtva].ToString("0.00")+"% " + _bigtotaltva[jtva].ToString("0.00") + "€";
                    }
                }
            }
            results.text += "\nFait!";
        }
        inrefresh = false;
    }
    /// <summary>
    /// Computes ticket, category and TVA figures for a set of reservation positions. It returns
    /// them as report text and through the out and ref parameters, and it adds to the caller's
    /// totalnbs, totalamounts, _ttva and tva. totalnbs and totalamounts must already have a slot
    /// for every category index that toplacestr fills. nortf turns off the colour tags, and
    /// onlyplace adds the rights, astp/cnv and 50% share section.
    /// </summary>
    public string showstatforthesereservesposs(ref List<double> _ttva,ref List<double> tva, out double totaltva, out double totalttc, out double afacturerpartage50,out double totalht, List<int> reserveposs, ref List<uint> totalnbs, ref List<double> totalamounts,  string[] catandcaps,bool nortf=false,double droits=0,double prcdu=0,bool onlyplace=false,double frais=0,double astpcnv=0)
    {
        string totaltxt = "";
        List<string> tvars = new List<string>();
        List<double> tvapers = new List<double>();
        List<uint> ntvas = new List<uint>();
        List<double> ttvas = new List<double>();
        bool hascancel = false;
        // Tickets are grouped by the (category name, price, TVA rate) triple in four parallel
        // lists: tvars, tvapers, ttvas and the ticket count ntvas.
        for (int k = 0; k < reserveposs.Count; k++)
        {
            List<uint> nbs = new List<uint>();
            List<double> _totalamounts = new List<double>();
            List<double> totalttvas = new List<double>();
            List<uint> ntva = new List<uint>();
            int pos = reserveposs[k];
            // Positions at or beyond the reservation count are skipped.
            if (pos < cloud.p_reserves.Count)
            {
                // The show's prices list holds ';'-separated entries, each split on ':' with the
                // category name at index 0, the price at index 1 and an index into the show's tva
                // list at index 3.
                string[] allprices = cloud.p_shows[cloud.getshowposfromid(cloud.p_reserves[pos].showid)].prices.Split(';');
                string[] alltvas = cloud.p_shows[cloud.getshowposfromid(cloud.p_reserves[pos].showid)].tva.Split(';');

                // This call fills the per-category place counts (nbs), the per-category amounts
                // (totalttvas) and the per-price ticket counts (ntva) for one reservation.
                reservelist.toplacestr(cloud, cloud.p_reserves[pos].showid, cloud.p_reserves[pos].types, ref nbs, ref _totalamounts, ref totalttvas, ref ntva, cloud.p_reserves[pos].printed, cloud.p_reserves[pos].refunded, true, true,false,onlyplace);
                List<uint> nbscancel = new List<uint>();
                List<double> _totalamountscancel = new List<double>();
                List<double> totalttvascancel = new List<double>();
                List<uint> ntvacancel = new List<uint>();
                // Same reservation with a different flag combination. A non-empty returned text
                // marks that refunds exist, which adds the refund note to the report.
                string cancelstr = reservelist.toplacestr(cloud, cloud.p_reserves[pos].showid, cloud.p_reserves[pos].types, ref nbscancel, ref _totalamountscancel, ref totalttvascancel, ref ntvacancel, cloud.p_reserves[pos].printed, cloud.p_reserves[pos].refunded, true, false, true, onlyplace);
                // Adds this reservation's per-category counts and amounts into the caller's
                // running lists, index by index.
                for (int i = 0; i < nbs.Count; i++)
                {
                    totalamounts[i] += totalttvas[i];
                    totalnbs[i] += nbs[i];
                }
                if (cancelstr.Length > 0)
                {
                    hascancel = true;
                }
                for (int i = 0; i < ntva.Count; i++)
                {
                    if (ntva[i] > 0)
                    {
                        // Each price index with tickets is resolved to its name, price and TVA
                        // rate. Entries whose price, TVA index or rate cannot be parsed are left
                        // out of the TVA grouping.
                        string catcap = allprices[i].Split(':')[0];
                        if (double.TryParse(allprices[i].Split(':')[1].Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out double price))
                        {
                            if (int.TryParse(allprices[i].Split(':')[3], out int tva0))
                            {
                                if (tva0 >= 0 && tva0 < alltvas.Length)
                                {
                                    if (double.TryParse(alltvas[tva0].Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out double tvarate))
                                    {
                                        // Searches for an existing triple with the same name,
                                        // price and rate. If none is found, jpl ends equal to
                                        // Count, and the new triple is appended at that position
                                        // before its count is added.
                                        int jpl = 0;
                                        for (; jpl < tvars.Count; jpl++)
                                        {
                                            if (tvars[jpl] == catcap && tvapers[jpl] == price && ttvas[jpl] == tvarate)
                                            {
                                                break;
                                            }
                                        }
                                        if (jpl == tvars.Count)
                                        {
                                            tvars.Add(catcap);
                                            tvapers.Add(price);
                                            ntvas.Add(0);
                                            ttvas.Add(tvarate);
                                        }
                                        ntvas[jpl] += ntva[i];
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        if (hascancel)
        {
            if (!nortf)
            {
                totaltxt += "<color=red>";
            }
            totaltxt += "\r\nRemarque : des remboursements existent, les tickets remboursés ne sont pas comptabilisés dans les informations ci-dessous";
            if (!nortf)
            {
                totaltxt += "</color>";
            }
        }
        if (!nortf)
        {
            totaltxt += "<color=#008000ff>";
        }
        // Parallel lists, one slot per distinct TVA rate: the rate, the TTC total and the TVA
        // amount.
        List<double> tvasperdistinct = new List<double>();
        List<double> totalttvaperdistinct = new List<double>();
        List<double> totaltvaperdistinct = new List<double>();

        // Collects the distinct rates in order of first appearance among the triples.
        for (int j = 0; j < tvars.Count; j++)
        {
            if (!tvasperdistinct.Contains(ttvas[j]))
            {
                tvasperdistinct.Add(ttvas[j]);
                totaltvaperdistinct.Add(0);
                totalttvaperdistinct.Add(0);
            }
        }
        // Prints one line per triple, and adds price × count to the TTC total of its rate.
        for (int j = 0; j < tvars.Count; j++)
        {
            if (ntvas[j] > 0)
            {
                totaltxt += "\n" + ntvas[j].ToString() + " Ticket(s) " + tvars[j] + " " + tvapers[j].ToString() + "€ Tva " + ttvas[j].ToString() + "%";
                for (int tpos = 0; tpos < tvasperdistinct.Count; tpos++)
                {
                    if (tvasperdistinct[tpos] == ttvas[j])
                    {
                        totalttvaperdistinct[tpos] += tvapers[j] * ntvas[j];
                    }
                }
            }
        }
        // TVA is taken from TTC: HT = TTC / (1 + rate/100). Example: 10 tickets at 12€ with a 5.5%
        // rate give TTC 120, HT 113.74 and TVA 6.26.
        for (int tpos = 0; tpos < tvasperdistinct.Count; tpos++)
        {
            double tvaprix = totalttvaperdistinct[tpos] / (1.0 + tvasperdistinct[tpos] / 100);
            totaltvaperdistinct[tpos] = totalttvaperdistinct[tpos] - tvaprix;
        }
        if (!nortf)
        {
            totaltxt += "</color>";
            totaltxt += "<color=purple>";
        }
        // One line per category with places: count, name from the capacity list, amount and
        // average price. The capacity list must cover every index that has a count.
        for (int i = 0; i < totalnbs.Count; i++)
        {
            if (totalnbs[i] > 0)
            {
                string[] c = catandcaps[i].Split(':');
                totaltxt += "\n" + totalnbs[i].ToString() + " " + c[0] + " " + totalamounts[i].ToString("0.00") + "€ Moyenne prix:" + (totalamounts[i] / totalnbs[i]).ToString("0.00") + "€";
            }
        }
        if (!nortf)
        {
            totaltxt += "</color>";
            totaltxt += "<color=#808000ff>";
        }
        // Sums only rates with a positive TTC, and merges each rate's TVA into the caller's
        // _ttva/tva lists by exact rate value.
        totalttc = 0;
        double totalntva = 0; double totaltva0 = 0;
        for (int tpos = 0; tpos < tvasperdistinct.Count; tpos++)
        {
            if (totalttvaperdistinct[tpos] > 0)
            {
                totalttc += totalttvaperdistinct[tpos];
                double tvaprix = totalttvaperdistinct[tpos] / (1.0 + tvasperdistinct[tpos] / 100);
                totalntva += tvaprix;
                totaltva0 += totaltvaperdistinct[tpos];
                totaltxt += "\nTva à " + tvasperdistinct[tpos].ToString("0.00") + "% HT:" + tvaprix.ToString("0.00") + " TVA:" + totaltvaperdistinct[tpos].ToString("0.00") + "€ TTC:" + totalttvaperdistinct[tpos].ToString("0.00") + "€";
                int j = 0;
                for (; j < _ttva.Count; j++)
                {
                    if (_ttva[j] == tvasperdistinct[tpos])
                    {
                        break;
                    }
                }
                if (j == _ttva.Count)
                {
                    _ttva.Add(0);
                    tva.Add(0);
                }
                _ttva[j] = tvasperdistinct[tpos];
                tva[j] += totaltvaperdistinct[tpos];
            }
        }
        if (!nortf)
        {
            totaltxt += "</color>";
        }
        // totalht and totaltva cover only reservations whose prices resolved in the TVA grouping
        // above. totalamounts comes from toplacestr instead.
        totalht = totalntva;
        totaltxt += "\nTotaux HT:" + totalntva.ToString("0.00") + "€ TTC:" + totalttc.ToString("0.00") + "€ TVA:" + totaltva0.ToString("0.00") + "€";
        totaltva = totaltva0;
        double astpcnvap = 0;
        double droitsap = 0;
        double totalht_astpcnv = 0;
        double totalht_droits = 0;
        afacturerpartage50 = 0;
        // Billing share. astpcnv is a percentage taken from HT and droits a percentage taken from
        // TTC. Both are subtracted from HT, the rest is halved, and frais is added. Example: HT
        // 1000, TTC 1100, astpcnv 3.5, droits 10 give 35 and 110, 855 after deductions, 427.50
        // after halving, and 477.50 with frais 50.
        if (onlyplace)
        {
            totalht_astpcnv = totalht;
            totalht_droits = totalht;
            if(astpcnv>0)
            {
                astpcnvap = totalht_astpcnv * astpcnv / 100;
                totaltxt += "\nAstp Cnv " + astpcnv.ToString() + "% calculé sur total HT: " + astpcnvap.ToString("0.00") + "€";
                // The single-deduction line is printed only when the other deduction is zero. With
                // both present, the combined line below is printed instead.
                if(droits==0)
                totaltxt += "\nTotaux HT-astpcnv: " + (totalht_astpcnv - astpcnvap).ToString("0.00") + "€";
                totalht_droits = totalht_astpcnv - astpcnvap;
            }
            if (droits > 0)
            {
                droitsap = totalttc * droits / 100;
                totaltxt += "\nDroits d'auteur " + droits.ToString() + "% calculé sur total TTC: " + droitsap.ToString("0.00") + "€";
                if (astpcnv == 0)
                 totaltxt += "\nTotaux HT-droits d'auteurs: " + (totalht_astpcnv - droitsap).ToString("0.00") + "€";
                totalht_droits = totalht_astpcnv - droitsap;
            }
            if (astpcnv > 0 && droits > 0)
            {
                totalht_droits = totalht_astpcnv - (droitsap + astpcnvap);
                totaltxt += "\nTotaux HT-(droits d'auteurs+astpcnv): " + (totalht_astpcnv - droitsap-astpcnvap).ToString("0.00") + "€";
            }
            // With no deductions the share is simply half of HT.
            totalht_droits = totalht_droits / 2;
            afacturerpartage50 = totalht_droits;
            if(frais>0)
            {
                totaltxt += "\nPour info, si partage (50%): " + totalht_droits.ToString("0.00") + "€ +" + frais.ToString("0.00") + "€ (frais) = " + (totalht_droits+frais).ToString("0.00") + "€";
                afacturerpartage50 = totalht_droits + frais;
            }
            else
            {
                totaltxt += "\nPour info, si partage (50%): " + totalht_droits.ToString("0.00") + "€";
                afacturerpartage50 = totalht_droits;
            }
            
        }
        totaltxt += "\n";
        return totaltxt;
    }
    /// <summary>
    /// Show label: name, short room name and date in French format.
    /// </summary>
    string fullshowname(int pos)
    {
        return cloud.p_shows[pos].showname + " " + cloud.getshortroomname(cloud.p_shows[pos].room) + " " + cloud.p_shows[pos].dt.ToString(new CultureInfo("fr-FR"));
    }
    string getroominfos(pcloud.p_room R)
    {
        return R.shortname;
    }
    /// <summary>
    /// Starts a refresh only when one was requested more than 1000 ms ago and none is running.
    /// Clearing the request flag here means calls made during the run queue exactly one more
    /// refresh.
    /// </summary>
    void Update()
    {
        if(pleaserefresh && inrefresh==false && Environment.TickCount-pleaserefreshtime>1000)
        {
            pleaserefresh = false;
            inrefresh = true;
            StartCoroutine(dorefresh());
        }
    }
    /// <summary>
    /// Loads the login scene by its build index, taken from GameScenes.
    /// </summary>
    public void onback()
    {
        SceneManager.LoadScene((int)GameScenes.login);
    }
}
