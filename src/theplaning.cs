/*
 * Builds a month calendar grid from rows of day cells, each summarising the shows and calendar
 * entries that cloud holds for that date, and lists the full detail and conflict warnings for a
 * selected day. refresh drives the grid: for every day it calls getshortinfos for the text and
 * getcheck for per-entry error flags. ondayselect pairs getlonginfos with getcheck the same way,
 * and all three gather and sort entries identically, so entry k lines up across their outputs.
 * Navigation methods move current and redraw. Editing and adding go through MP's event panel, or
 * set static ids and load scene 2 additively.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;





public class theplaning : MonoBehaviour
{
    /*Variables privées*/
    DateTime current = DateTime.Now;
    /// <summary>
    /// French month names, indexed by Month-1 for the header text.
    /// </summary>
    string[] month = {
        "Janvier","Février","Mars",
        "Avril","Mai","Juin","Juillet",
        "Août","Septembre","Octobre",
        "Novembre","Décembre"
    };

    /*Variables publiques*/
    public static int editshowid = -1;

    /// <summary>
    /// Id of the show to copy when adding one from the dropdown, where -1 means none; it is set
    /// together with pleasesetdt.
    /// </summary>
    public static int cloneshowid = -1;
    public GameObject arrange;
    public Text curdaytxt;
    public GameObject parent;
    public GameObject rowmodel;
    public GameObject daymodel;
    public Text monthtxt;
    public Text yeartxt;
    public GameObject messparent;
    public GameObject messmodel;

    /// <summary>
    /// Row objects of the grid now on screen; refresh destroys them and starts a new list.
    /// </summary>
    List<GameObject> rows;
    public pcloud cloud;
    /// <summary>
    /// Frame countdown: Update decrements it and redraws on the frame it reaches zero, so setting 3
    /// redraws three frames later, and 0 means idle.
    /// </summary>
    public static int pleaserefresh = 0;
    /// <summary>
    /// Date to apply to the cloned show; MinValue means none.
    /// </summary>
    public static DateTime pleasesetdt = DateTime.MinValue;
    public GameObject addshow;
    public TMP_Dropdown showlist;
    public TMP_InputField shownamefilter;
    /// <summary>
    /// Day chosen in onaddshow, kept until onaddshowbutton uses it.
    /// </summary>
    public DateTime _dt;
    /// <summary>
    /// Maps each dropdown option index to its index in cloud.p_shows, since the name filter leaves
    /// gaps.
    /// </summary>
    private List<int> showlistids;
    public GameObject eventproperties;
    public mainplanning MP;
    public TMP_InputField eventcalendardt;
    
    void Start()
    {
        refresh();
    }

    void Update()
    {
        if (pleaserefresh > 0)
        {
            pleaserefresh--;
            if (pleaserefresh == 0)
                refresh();
        }

        // Swaps a horizontal layout on arrange for a vertical one over two frames. Destroy only
        // takes effect at the end of the frame, so the vertical group is added on a later Update,
        // once the horizontal one is gone.
        HorizontalLayoutGroup hz =
            arrange.GetComponent<HorizontalLayoutGroup>();
        VerticalLayoutGroup vl =
            arrange.GetComponent<VerticalLayoutGroup>();
        if (hz)
        {
            Destroy(hz);
            return;
        }
        if (vl == null)
        {
            vl = arrange.AddComponent<VerticalLayoutGroup>();
            vl.childControlHeight = true;
            vl.childControlWidth = true;
            return;
        }
    }

    /// <summary>
    /// Appends a day cell to the last row, first adding rows until row posy exists. refresh raises
    /// posy one step at a time, so the last row is row posy. An empty daynum makes a padding cell
    /// that carries MinValue.
    /// </summary>
    void addcell(DateTime dt, int posy, string daynum, string infos="")
    {
        while (rows.Count<=posy)
            addrow();
        GameObject goo = GameObject.Instantiate(daymodel, rows[rows.Count-1].transform);
        goo.GetComponent<refday>().daynum.text = daynum;
        goo.GetComponent<refday>().infos.text = infos;
        goo.GetComponent<refday>().dt = dt;
        goo.GetComponent<refday>().infos.gameObject.SetActive(true);
        goo.GetComponent<refday>().tp = this;
        // The flags follow any "PP" or "PR" in the text, which getshortinfos places there through
        // room names.
        if (infos.Length>0)
        {
            goo.GetComponent<refday>().flag1.SetActive(infos.IndexOf("PP") >= 0);
            goo.GetComponent<refday>().flag2.SetActive(infos.IndexOf("PR") >= 0);
        }
        else
        {
            goo.GetComponent<refday>().flag1.SetActive(false);
            goo.GetComponent<refday>().flag2.SetActive(false);
        }
        // Only real days switch on the add buttons; padding cells keep the prefab's state.
        if (daynum.Length>0)
        {
            goo.GetComponent<refday>().addbutton.SetActive(true);
            goo.GetComponent<refday>().addeventbutton.SetActive(true);
        }
            
        goo.GetComponent<refday>().dt = dt;
        goo.SetActive(true);
        // Padding cells keep the prefab colour; days with entries turn dark grey and empty days a
        // lighter grey.
        if (daynum.Length!=0)
        {
            if (infos.Length>0)
            {
                goo.GetComponent<Image>().color = new Color(0.1f,0.1f,0.1f);
                return;
            }
            goo.GetComponent<Image>().color = new Color(0.4f,0.4f,0.4f);
        }
    }

    public void ondayselect(DateTime dt)
    {
        CultureInfo ci = new CultureInfo("fr-FR");
        curdaytxt.text = dt.ToString("D", ci);
        int i;
        for (i = messparent.transform.childCount-1; i>=0; i--)
        {
            Destroy(messparent.transform.GetChild(i).gameObject);
        }
        // MinValue is the date padding cells carry; for it the panel is only cleared.
        if (dt!=DateTime.MinValue)
        {
            List<int> errors = null;
            List<int> goids = null;
            string infos = getlonginfos(dt);
            string checks = getcheck(dt, out errors, out goids);
            string[] g = infos.Split('\u0001');
            string[] h = checks.Split('\n');
            // A day with no entries still splits into one empty string while goids stays empty, so
            // 1 > 0 stops here and no message is made.
            if (goids.Count<g.Length)
                return;
            for (i = 0; i<g.Length; i++)
            {
                GameObject goo = GameObject.Instantiate(messmodel, messparent.transform);
                goo.SetActive(true);
                TMP_Text tt = goo.GetComponent<messref>().messtxt;
                goo.GetComponent<messref>().pos = i;
                goo.GetComponent<messref>().showid = goids[i];
                tt.text = g[i] + "\n" + h[i];
            }
        }
    }

    void addrow()
    {
        GameObject goo = GameObject.Instantiate(rowmodel, parent.transform);
        rows.Add(goo);
        goo.SetActive(true);
    }


    /// <summary>
    /// Moves to the first of the next month, wrapping December to January of the next year.
    /// </summary>
    public void onnextm()
    {
        if (current.Month == 12)
        {
            current = new DateTime(current.Year+1, 1, 1);
        }
        else
        {
            current = new DateTime(current.Year, current.Month+1, 1);
        }
        refresh();
    }

    /// <summary>
    /// Moves to the first of the previous month, wrapping January to December of the year before.
    /// </summary>
    public void onprevtm()
    {
        if (current.Month == 1)
        {
            current = new DateTime(current.Year-1, 12, 1);
        }
        else
        {
            current = new DateTime(current.Year, current.Month-1, 1);
        }
        refresh();
    }

    /// <summary>
    /// Keeps day 1, so a year step from a February never lands on 29 February of a non-leap year.
    /// </summary>
    public void onnexty()
    {
        current = new DateTime(current.Year+1, current.Month, 1);
        refresh();
    }

    public void onprevty()
    {
        current = new DateTime(current.Year-1, current.Month, 1);
        refresh();
    }

    /// <summary>
    /// Clears the day panel and the grid, then rebuilds the month: blanks up to the first weekday,
    /// one cell per day, and blanks to fill the last week.
    /// </summary>
    public void refresh()
    {
        curdaytxt.text = "";
        int i;
        for (i = messparent.transform.childCount-1; i>=0; i--)
        {
            Destroy(messparent.transform.GetChild(i).gameObject);
        }
        if (rows!=null)
        {
            for (i = 0; i<rows.Count; i++)
            {
                Destroy(rows[i]);
            }
        }
        rows = new List<GameObject>();


        monthtxt.text = month[current.Month-1];
        yeartxt.text = current.Year.ToString();

        DateTime dt = new DateTime(current.Year, current.Month, 1);
        // DayOfWeek counts Sunday as 0. Shifting by one makes Monday column 0 and wraps Sunday to
        // column 6, so a month that starts on a Sunday gets six leading blanks.
        int posx = (int)dt.DayOfWeek;
        posx--;
        if (posx==-1)
            posx = 6;

        int posy = 0;
        int n = 0;
        addrow();
        for (n = 0; n<posx; n++)
        {
            addcell(DateTime.MinValue, posy, "","");
        }
        while (dt.Month==current.Month)
        {
            List<int> errors = null;
            string infos = getshortinfos(dt);
            List<int> goids = null;
            string checks = getcheck(dt, out errors, out goids);
            // Line k of the short text and errors[k] describe the same entry, because both methods
            // gather and sort alike. Red (0x2) takes precedence over orange (0x1).
            string[] g = infos.Split('\n');
            for (int k=0; k<errors.Count; k++)
            {
                if (g.Length>k)
                {
                    if ((errors[k]&2)!=0)
                        g[k] = "<color=red>" + g[k] + "</color>";
                    else if ((errors[k]&1)!=0)
                        g[k] = "<color=orange>" + g[k] + "</color>";
                }
            }
            infos = string.Join("\n",g);
            addcell(dt, posy, dt.Day.ToString(), infos);
            // Steps one day; the loop ends once the date passes into the next month.
            dt += new TimeSpan(1,0,0,0,0);
            posx++;
            if (posx==7)
            {
                posy++;
                posx = 0;
            }
        }
        // Pads the last week up to seven cells.
        for (int k = posx; k<7; k++)
        {
            addcell(DateTime.MinValue, posy, "","");
        }
    }

    /// <summary>
    /// Builds the grid text for one day, one line per entry. Show lines give room, HH:mm and
    /// initials. Calendar lines, in green, give time and duration or "Jour entier", then the first
    /// ten characters of the description.
    /// </summary>
    public string getshortinfos(DateTime dt)
    {
        string ret = "";
        int n;
        List<int> ids = new List<int>();
        List<int> types = new List<int>();
        // Shows are gathered before calendar entries, tagged type 0 and 1, and each id indexes the
        // matching cloud list.
        for (n = 0; n<cloud.p_shows.Count; n++)
        {
            DateTime dtt = cloud.p_shows[n].dt;
            if (dtt.Year==dt.Year && dtt.Month==dt.Month && dtt.Day==dt.Day)
            {
                ids.Add(n);
                types.Add(0);
            }
        }
        for (n = 0; n<cloud.p_calendars.Count; n++)
        {
            DateTime dtt = cloud.p_calendars[n].dt;
            if (dtt.Year==dt.Year && dtt.Month==dt.Month && dtt.Day==dt.Day)
            {
                ids.Add(n);
                types.Add(1);
            }
        }
        // Bubble sort by hour and minute. After any swap the goto restarts the pass, and a pass
        // with no swap breaks out. Only strictly later times swap, so equal times keep their order
        // and a show stays ahead of a calendar entry at the same time. Example: 21:00 then 20:30
        // swaps once, and the next pass finds nothing.
        for (;;)
        {
            for (n = 0; n<ids.Count-1; n++)
            {
                DateTime dt1;
                if (types[n]==0)
                    dt1 = cloud.p_shows[ids[n]].dt;
                else
                    dt1 = cloud.p_calendars[ids[n]].dt;
                DateTime dt2;
                if (types[n+1]==0)
                    dt2 = cloud.p_shows[ids[n+1]].dt;
                else
                    dt2 = cloud.p_calendars[ids[n+1]].dt;
                if (dt1.Hour>dt2.Hour || (dt1.Hour==dt2.Hour && dt1.Minute>dt2.Minute))
                {
                    int gg = ids[n];
                    ids[n] = ids[n+1];
                    ids[n+1] = gg;
                    gg = types[n];
                    types[n] = types[n+1];
                    types[n+1] = gg;
                    goto suivant;
                }
            }
            break;
            suivant:;
        }

        for (n = 0; n<ids.Count; n++)
        {
            if (ret.Length>0)
                ret += "\n";
            if (types[n]==0)
            {
                string roomname = cloud.getshortroomname(cloud.p_shows[ids[n]].room);
                // Room names starting with PP or PR get their own colour; addcell later looks for
                // these letters to set its flags.
                if (roomname.Length>=2 && roomname.Substring(0,2)=="PP")
                {
                    ret += "<color=#7C00FA>" + roomname + "</color>";
                }
                else
                if (roomname.Length>2 && roomname.Substring(0,2)=="PR")
                {
                    ret += "<color=#FF00B4>" + roomname + "</color>";
                }
                else
                    ret += roomname;
                ret += " ";
                ret += cloud.p_shows[ids[n]].dt.Hour.ToString("D2") + ":" +cloud.p_shows[ids[n]].dt.Minute.ToString("D2");
                ret += " ";
                ret += mininame(cloud.p_shows[ids[n]].showname);
            }
            else
            {
                ret += "<color=green>";
                // A duration of 0 marks an all-day entry.
                if (cloud.p_calendars[ids[n]].duration==0)
                    ret += "Jour entier";
                else
                {
                    ret += cloud.p_calendars[ids[n]].dt.Hour.ToString("D2") + ":" +cloud.p_calendars[ids[n]].dt.Minute.ToString("D2");
                    ret += " (" + cloud.p_calendars[ids[n]].duration.ToString() + " min)";
                }
                ret += " ";
                string desc = cloud.p_calendars[ids[n]].desc;
                if (desc.Length > 10)
                    desc = desc.Substring(0, 10);
                ret += desc;
                ret += "</color>";
            }
        }
        return ret;
    }

    public string getlonginfos(DateTime dt)
    {
        string ret = "";
        int n;
        List<int> ids = new List<int>();
        List<int> types = new List<int>();
        for (n = 0; n<cloud.p_shows.Count; n++)
        {
            DateTime dtt = cloud.p_shows[n].dt;
            if (dtt.Year==dt.Year && dtt.Month==dt.Month && dtt.Day==dt.Day)
            {
                ids.Add(n);
                types.Add(0);
            }
        }
        for (n = 0; n<cloud.p_calendars.Count; n++)
        {
            DateTime dtt = cloud.p_calendars[n].dt;
            if (dtt.Year==dt.Year && dtt.Month==dt.Month && dtt.Day==dt.Day)
            {
                ids.Add(n);
                types.Add(1);
            }
        }
        for (;;)
        {
            for (n = 0; n<ids.Count-1; n++)
            {
                DateTime dt1;
                if (types[n]==0)
                    dt1 = cloud.p_shows[ids[n]].dt;
                else
                    dt1 = cloud.p_calendars[ids[n]].dt;
                DateTime dt2;
                if (types[n+1]==0)
                    dt2 = cloud.p_shows[ids[n+1]].dt;
                else
                    dt2 = cloud.p_calendars[ids[n+1]].dt;
                if (dt1.Hour>dt2.Hour || (dt1.Hour==dt2.Hour && dt1.Minute>dt2.Minute))
                {
                    int gg = ids[n];
                    ids[n] = ids[n+1];
                    ids[n+1] = gg;
                    gg = types[n];
                    types[n] = types[n+1];
                    types[n+1] = gg;
                    goto suivant;
                }
            }
            break;
            suivant:;
        }

        for (n = 0; n<ids.Count; n++)
        {
            if (ret.Length>0)
                ret += "\u0001";
            if (types[n]==0)
            {
                ret += cloud.getshortroomname(cloud.p_shows[ids[n]].room);
                ret += " ";
                ret += cloud.p_shows[ids[n]].dt.Hour.ToString("D2") + ":" +cloud.p_shows[ids[n]].dt.Minute.ToString("D2");
                ret += " ";
                ret += cloud.p_shows[ids[n]].showname;
                ret += " (" + cloud.p_shows[ids[n]].duree.ToString() + "min)";
                string peoples = cloud.p_shows[ids[n]].peoples;
                // peoples holds entries separated by ';', each made of ':' fields: field 0 is a
                // user id and field 3 a role. Entries with fewer than four fields, or with any
                // other role, add nothing.
                if (peoples.Length>0)
                {
                    string[] glist = peoples.Split(';');
                    foreach (string s in glist)
                    {
                        string[] hh = s.Split(':');
                        if (hh.Length>=4)
                        {
                            int i = -1;
                            // On a failed parse TryParse sets i to 0, replacing the -1.
                            Int32.TryParse(hh[0], out i);
                            int j = cloud.getuserposfromid(i);
                            if (j>=0)
                            {
                                if (hh[3]=="Comédien")
                                {
                                    ret += "  <size=12>" + cloud.p_users[j].firstname + " " + cloud.p_users[j].lastname + "</size>";
                                }
                                if (hh[3]=="Régisseur")
                                {
                                    ret += "  <size=12>" + cloud.p_users[j].firstname + " " + cloud.p_users[j].lastname + " (régisseur)</size>";
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                if (cloud.p_calendars[ids[n]].duration==0)
                    ret += "Jour entier";
                else
                {
                    ret += cloud.p_calendars[ids[n]].dt.Hour.ToString("D2") + ":" +cloud.p_calendars[ids[n]].dt.Minute.ToString("D2");
                    ret += " (" + cloud.p_calendars[ids[n]].duration.ToString() + " min)";
                }
                ret += " : ";
                ret += cloud.p_calendars[ids[n]].desc;
            }
        }
        return ret;
    }

    /// <summary>
    /// Returns up to four uppercase initials of the space-separated words, skipping empty words
    /// from repeated spaces. Example: "le petit prince" gives "LPP".
    /// </summary>
    private string mininame(string name)
    {
        string ret = "";
        string[] groups = name.Split(' ');
        for (int n = 0; n<groups.Length; n++)
        {
            if (groups[n].Length>0)
            {
                ret += groups[n].ToUpper()[0];
                if (ret.Length>3)
                    break;
            }
        }
        return ret;
    }

    /// <summary>
    /// Returns one line per entry of the day in the shared sort order: warnings on show lines and
    /// an empty line for calendar entries. errors gets a bitmask per entry (0x2 conflict, 0x1
    /// unconfirmed), and showids gets show ids or negated calendar ids.
    /// </summary>
    private string getcheck(DateTime dt, out List<int> errors, out List<int> showids)
    {
        string ret = "";
        int n;
        List<int> ids = new List<int>();
        List<int> types = new List<int>();
        errors = new List<int>();
        showids = new List<int>();
        for (n = 0; n<cloud.p_shows.Count; n++)
        {
            DateTime dtt = cloud.p_shows[n].dt;
            if (dtt.Year==dt.Year && dtt.Month==dt.Month && dtt.Day==dt.Day)
            {
                ids.Add(n);
                types.Add(0);
                errors.Add(0);
            }
        }
        for (n = 0; n<cloud.p_calendars.Count; n++)
        {
            DateTime dtt = cloud.p_calendars[n].dt;
            if (dtt.Year==dt.Year && dtt.Month==dt.Month && dtt.Day==dt.Day)
            {
                ids.Add(n);
                types.Add(1);
                errors.Add(0);
            }
        }
        for (;;)
        {
            for (n = 0; n<ids.Count-1; n++)
            {
                DateTime dt1;
                if (types[n]==0)
                    dt1 = cloud.p_shows[ids[n]].dt;
                else
                    dt1 = cloud.p_calendars[ids[n]].dt;
                DateTime dt2;
                if (types[n+1]==0)
                    dt2 = cloud.p_shows[ids[n+1]].dt;
                else
                    dt2 = cloud.p_calendars[ids[n+1]].dt;
                if (dt1.Hour>dt2.Hour || (dt1.Hour==dt2.Hour && dt1.Minute>dt2.Minute))
                {
                    int gg = ids[n];
                    ids[n] = ids[n+1];
                    ids[n+1] = gg;
                    gg = types[n];
                    types[n] = types[n+1];
                    types[n+1] = gg;
                    goto suivant;
                }
            }
            break;
            suivant:;
        }

        for (n = 0; n<ids.Count; n++)
        {
            if (types[n]==0)
            {
                showids.Add(cloud.p_shows[ids[n]].id);
                // The newline goes before every entry but the first, so line k of the result
                // matches entry k.
                if (n>0)
                    ret += "\n";
                int m;
                DateTime dta;
                dta = cloud.p_shows[ids[n]].dt;
                // Two shows in the same room overlap when either starts inside the other's span,
                // where a duration of 0 counts as 90 minutes. Example: 20:00 for 90 min and 21:00
                // overlap, since 21:00 is before 21:30.
                for (m = 0; m<ids.Count; m++)
                {
                    if (types[m]!=0) continue; //calendar event
                    if (m!=n)
                    {
                        if (cloud.p_shows[ids[n]].room==cloud.p_shows[ids[m]].room)
                        {
                            DateTime dtb = cloud.p_shows[ids[m]].dt;
                            int dura = cloud.p_shows[ids[m]].duree;
                            if (dura==0)
                                dura = 90;
                            int durb = cloud.p_shows[ids[n]].duree;
                            if (durb==0)
                                durb = 90;
                            if ((dta>=dtb && dta<dtb+new TimeSpan(0, dura, 0)) ||
                                (dtb>=dta && dtb<dta+new TimeSpan(0, durb, 0)))
                            {
                                errors[n] |= 0x2;
                                ret += "  <color=red>Chevauchement avec " + cloud.p_shows[ids[m]].showname + "</color>";
                            }

                        }
                    }
                }

                string peoples = cloud.p_shows[ids[n]].peoples;
                string[] glist = null;
                if (peoples.Length>0)
                {
                    glist = peoples.Split(';');
                    for (int l = 0; l<glist.Length; l++)
                    {
                        {
                            string[] hh = glist[l].Split(':');
                            if (hh.Length>=5)
                            {
                                int i = -1;
                                Int32.TryParse(hh[0], out i);
                                int j = cloud.getuserposfromid(i);
                                if (j>=0)
                                {
                                    // A field 4 of "0" marks a crew member who has not confirmed;
                                    // only actors and stage managers are flagged.
                                    if (hh[4]=="0" && (hh[3]=="Comédien" || hh[3]=="Régisseur"))
                                    {
                                        errors[n] |= 0x1;
                                        ret += "  <color=orange>" + cloud.p_users[j].firstname + " " + cloud.p_users[j].lastname + " (Non confirmé)</color>";
                                    }
                                }
                            }
                        }
                    }
                }

                // Flags a crew member of this show who also appears in another show that day at a
                // different postal address; times are not compared. A room with no match counts as
                // an empty address. Members are matched on the raw text of field 0.
                if (glist!=null)
                {
                    for (m = 0; m<ids.Count; m++)
                    {
                        if (types[m]!=0) continue; //calendar event
                        if (m!=n)
                        {
                            {
                                int posa = cloud.getroomposfromid(cloud.p_shows[ids[n]].room);
                                int posb = cloud.getroomposfromid(cloud.p_shows[ids[m]].room);
                                string addrssa = posa>=0 ? cloud.p_rooms[posa].postaladdress : "";
                                string addrssb = posb>=0 ? cloud.p_rooms[posb].postaladdress : "";
                                if (addrssa!=addrssb)
                                {
                                    string peoples2 = cloud.p_shows[ids[m]].peoples;
                                    if (peoples2.Length>0)
                                    {
                                        string[] glist2 = peoples2.Split(';');
                                        for (int l = 0; l<glist.Length; l++)
                                        {
                                            string[] hh = glist[l].Split(':');
                                            for (int l2 = 0; l2<glist2.Length; l2++)
                                            {
                                                string[] hh2 = glist2[l2].Split(':');
                                                // Only this show's entry needs four fields, since
                                                // its role is read; the other entry only supplies
                                                // field 0.
                                                if (hh[0]==hh2[0] && hh.Length>=4)
                                                {
                                                    int i = -1;
                                                    Int32.TryParse(hh[0], out i);
                                                    int j = cloud.getuserposfromid(i);
                                                    if (hh[3]=="Comédien" || hh[3]=="Régisseur")
                                                    {
                                                        if (j>=0)
                                                        {
                                                            errors[n] |= 0x2;
                                                            ret += "  <color=red>" + cloud.p_users[j].firstname + " " + cloud.p_users[j].lastname + " (équipier à deux endroits différents)</color>";
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                if (n>0)
                    ret += "\n";
                // Calendar ids are stored negated so that onedit can tell them apart from show
                // ids.
                showids.Add(-cloud.p_calendars[ids[n]].id);
            } 
        }
        return ret;
    }

    /// <summary>
    /// A negative id loads that calendar entry into MP's event panel for editing. Any other id is
    /// stored in editshowid, and scene 2 is loaded on top of this one.
    /// </summary>
    public void onedit (int showid)
    {
        if (showid<0)
        {
            int n2 = cloud.getcalendarposfromid(-showid);
            if (n2<0) return;
            MP.cureditcalandaritem = -showid;
            MP.addnewcalendarevent = false;
            MP.desc.text = cloud.p_calendars[n2].desc;
            MP.duration.text = cloud.p_calendars[n2].duration.ToString();
            // All-day entries show only the date; timed ones show date and time.
            if (cloud.p_calendars[n2].duration==0)
            {
                MP.alldaylong.isOn = true;
                MP.datetime.text = cloud.p_calendars[n2].dt.ToString("dd-MM-yyyy");
            }
            else
            {
                MP.alldaylong.isOn = false;
                MP.datetime.text = cloud.p_calendars[n2].dt.ToString("dd-MM-yyyy HH:mm:ss");
            }
            MP.refreshcalendareventuis();
            eventproperties.SetActive(true);
        }
        else
        {
            theplaning.editshowid = showid;
            SceneManager.LoadScene(2, LoadSceneMode.Additive);
        }
        
    }

    /// <summary>
    /// Refills the show dropdown with every show whose name contains the filter text. The match is
    /// case-sensitive, and an empty filter keeps all shows. Each option shows the name, the French
    /// date and the room short name, and the selection resets to the first option.
    /// </summary>
    public void refreshshowlist()
    {
        this.showlistids = new List<int>();
        int n;
        List<TMP_Dropdown.OptionData> options =
            new List<TMP_Dropdown.OptionData>();
        for (n=0; n<cloud.p_shows.Count; n++)
        {
            if (shownamefilter.text.Length>0)
            {
                if (cloud.p_shows[n].showname.IndexOf(shownamefilter.text) < 0)
                    continue;
            }
            showlistids.Add(n);
            string room = "";
            int i = cloud.getroomposfromid(cloud.p_shows[n].room);
            if (i>=0)
            {
                room = " " + cloud.p_rooms[i].shortname;
            }
            TMP_Dropdown.OptionData o = 
                new TMP_Dropdown.OptionData(cloud.p_shows[n].showname + " " +
                    cloud.p_shows[n].dt.ToString(new CultureInfo("FR-fr")) + room);
            options.Add(o);
        }
        showlist.options = options;
        showlist.value = 0;
    }

    /// <summary>
    /// Opens the event panel for a new entry on that day, defaulting to noon and 60 minutes.
    /// </summary>
    public void onaddevent(DateTime dt)
    {
        dt += new TimeSpan(12, 0, 0);
        eventcalendardt.text = dt.ToString(new CultureInfo("fr-FR"));
        MP.addnewcalendarevent = true;
        MP.desc.text = "";
        MP.duration.text = "60";
        MP.alldaylong.isOn = false;
        MP.refreshcalendareventuis();
        eventproperties.SetActive(true);
    }

    /// <summary>
    /// Remembers the day for onaddshowbutton and opens the show picker with a fresh list.
    /// </summary>
    public void onaddshow(DateTime dt)
    {
        _dt = dt;
        refreshshowlist();
        addshow.SetActive(true);
    }

    /// <summary>
    /// Checks both the dropdown index and the stored p_shows index, as either list may have changed
    /// since the dropdown was filled. On success the show id and chosen day go into the statics and
    /// scene 2 loads additively. The dialog closes either way.
    /// </summary>
    public void onaddshowbutton()
    {
        int n = this.showlist.value;
        if (n>=0 && n<this.showlistids.Count)
        {
            if (showlistids[n]>=0 && showlistids[n]<cloud.p_shows.Count)
            {
                int showid = cloud.p_shows[showlistids[n]].id;
                cloneshowid = showid;
                pleasesetdt = this._dt;
                SceneManager.LoadScene(2, LoadSceneMode.Additive);
            }
        }
        addshow.SetActive(false);
    }

    public void onaddshowcancel()
    {
        addshow.SetActive(false);
    }
}
