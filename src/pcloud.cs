/*
 * Talks to an HTTP service that holds the app's tables, one request at a time, and keeps the rows
 * it is given in typed lists. get, add and update build a URL from url, table and owner and pass
 * the request to send, which refuses while running is set and otherwise starts the wait coroutine.
 * Advanced frame by frame, that coroutine reports failure through OnError, or calls the request's
 * own callback and then OnSuccess with the body. Lists change only when a caller passes a body to
 * a parse method; the id lookups and sorts then work on them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

public class pcloud : MonoBehaviour
{
    public string url;
    public delegate void _OnSuccess(string s);
    public delegate void _OnError(string s);
    public event _OnSuccess OnSuccess;
    public event _OnError OnError;
    /// <summary>
    /// Set by send and cleared when the answer arrives, whether it succeeded or not.
    /// </summary>
    bool running;

    /// <summary>
    /// Row shapes for Json.NET, which maps JSON names onto these fields.
    /// </summary>
    public class p_show
    {
        public int id;
        public string showname;
        public DateTime dt;
        public int room;
        public int duree;
        public string peoples;
        /// <summary>
        /// prices, tva and capacity are ';'-separated lists that reservelist reads: a price entry
        /// is category:price:label:index into tva, a capacity entry is category:seats.
        /// </summary>
        public string prices;
        public string tva;
        public string capacity;
        public string internalid;
        public double dauteur;
        public double frais;
        public double astpcnv;
    }
    public class p_room
    {
        public int id;
        public string name;
        public string shortname;
        public string postaladdress;
    }
    public class p_user
    {
        public int id;
        public string firstname;
        public string lastname;
        public string status;
    }
    public class p_calendar
    {
        public int id;
        public string cat;
        public string desc;
        public DateTime dt;
        public int duration;
    }
    public class p_task
    {
        public int id;
        public string title;
        public string desc;
        public int creatorid;
        public int workerid;
        public int priority;
        public string status;
        public DateTime dtcreation;
        public DateTime dtstarted;
    }
    public class p_reserve
    {
        public int id;
        public int showid;
        public DateTime date;
        public string types;
        public string printed;
        public string refunded;
        public string tpayd;
    }
    public class p_pm
    {
        public int id;
        public string title;
        public double fixedvalue;
    }
    public class p_journal
    {
        public int id;
        public DateTime timestamp;
        public double ht;
        public double ttva;
        public double tva;
        public double ttc;
        public string mp;
        public string spectacle;
        public string reason;
    }
    public class p_sc
    {
        public int id;
        public DateTime dt;
        public double amount;
    }

    public List<p_show> p_shows = new List<p_show>();
    public List<p_room> p_rooms = new List<p_room>();
    public List<p_user> p_users = new List<p_user>();
    public List<p_calendar> p_calendars = new List<p_calendar>();
    public List<p_task> p_tasks = new List<p_task>();
    public List<p_reserve> p_reserves = new List<p_reserve>();
    public List<p_pm> p_pms = new List<p_pm>();
    public List<p_journal> p_journaux = new List<p_journal>();
    public List<p_sc> p_scs = new List<p_sc>();

    //sends the request, 0 when sent, -1 while another one is still running
    int send(UnityWebRequest req, Action<string> onanswer = null)
    {
        // Nothing is queued: -1 leaves it to the caller to try again later.
        if (running)
            return -1;
        running = true;
        // The answer arrives in later frames, never within this call.
        StartCoroutine(wait(req, onanswer));
        return 0;
    }
    IEnumerator wait(UnityWebRequest req, Action<string> onanswer)
    {
        yield return req.SendWebRequest();
        // Cleared before any handler runs, so a handler may send the next request.
        running = false;
        if (req.result != UnityWebRequest.Result.Success)
        {
            // A failed request calls neither onanswer nor OnSuccess.
            if (OnError != null)
                OnError(req.error + " " + req.downloadHandler.text);
            yield break;
        }
        // onanswer runs first, so the id set by an add is already in place when OnSuccess handlers
        // run.
        if (onanswer != null)
            onanswer(req.downloadHandler.text);
        if (OnSuccess != null)
            OnSuccess(req.downloadHandler.text);
    }
    int get(string table, int owner, string where)
    {
        // With url U, table tasks and owner 3 this gives U/tasks?owner=3; gettasks with all false
        // then adds &where=title%3C%3E%27%27, the filter escaped for a query string.
        string u = url + "/" + table + "?owner=" + owner;
        if (where.Length > 0)
            u += "&where=" + Uri.EscapeDataString(where);
        return send(UnityWebRequest.Get(u));
    }
    int add(string table, object o, int owner, Action<string> onid)
    {
        // The row is sent as a JSON body, and the answer's body is passed to onid.
        return send(UnityWebRequest.Post(url + "/" + table + "?owner=" + owner, JsonConvert.SerializeObject(o), "application/json"), onid);
    }
    int update(string table, object o, int owner)
    {
        return send(UnityWebRequest.Post(url + "/" + table + "/update?owner=" + owner, JsonConvert.SerializeObject(o), "application/json"));
    }

    /// <summary>
    /// all is ignored here and for rooms, transactions and reserves; calendars and tasks send a
    /// where filter only when all is false.
    /// </summary>
    public int getshows(int owner, bool all) { return get("shows", owner, ""); }
    public int getrooms(int owner, bool all) { return get("rooms", owner, ""); }
    public int getusers(int owner) { return get("users", owner, ""); }
    public int getcalendar(int owner, bool all) { return get("calendars", owner, all ? "" : "\"desc\"<>''"); }
    public int gettasks(int owner, bool all) { return get("tasks", owner, all ? "" : "title<>''"); }
    public int getsc(int owner) { return get("sc", owner, ""); }
    public int getpms(int owner) { return get("pms", owner, ""); }
    public int gettransactions(int owner, bool all) { return get("journaux", owner, ""); }
    public int getreserves2(string where, int owner, bool all) { return get("reserves", owner, where); }
    /// <summary>
    /// The id is set from the answer's body once it arrives; a body that is not an integer makes
    /// int.Parse throw inside the coroutine.
    /// </summary>
    public int addcalendar(p_calendar c, int owner) { return add("calendars", c, owner, s => c.id = int.Parse(s)); }
    public int updatecalendar(p_calendar c, int owner) { return update("calendars", c, owner); }
    public int addtask(p_task t, int owner)
    {
        // The creation time is the local clock at the moment of sending.
        t.dtcreation = DateTime.Now;
        return add("tasks", t, owner, s => t.id = int.Parse(s));
    }
    public int updatetask(p_task t, int owner) { return update("tasks", t, owner); }

    /// <summary>
    /// Each parse replaces its whole list with the body's rows.
    /// </summary>
    public void parseshows(string s) { p_shows = JsonConvert.DeserializeObject<List<p_show>>(s); }
    public void parserooms(string s) { p_rooms = JsonConvert.DeserializeObject<List<p_room>>(s); }
    public void parseusers(string s) { p_users = JsonConvert.DeserializeObject<List<p_user>>(s); }
    public void parsecalendars(string s) { p_calendars = JsonConvert.DeserializeObject<List<p_calendar>>(s); }
    public void parsetasks(string s) { p_tasks = JsonConvert.DeserializeObject<List<p_task>>(s); }
    public void parsereserves(string s) { p_reserves = JsonConvert.DeserializeObject<List<p_reserve>>(s); }
    public void parsepms(string s) { p_pms = JsonConvert.DeserializeObject<List<p_pm>>(s); }
    public void parsejournaux(string s) { p_journaux = JsonConvert.DeserializeObject<List<p_journal>>(s); }
    public void parsesc(string s) { p_scs = JsonConvert.DeserializeObject<List<p_sc>>(s); }

    /// <summary>
    /// Sorting in place changes the positions that the posfromid lookups return.
    /// </summary>
    public void sortshowbydate() { p_shows.Sort((a, b) => a.dt.CompareTo(b.dt)); }
    public void sortcalendarbydate() { p_calendars.Sort((a, b) => a.dt.CompareTo(b.dt)); }

    /// <summary>
    /// Positions are list indexes, -1 when no row has the id.
    /// </summary>
    public int getshowposfromid(int id) { return p_shows.FindIndex(x => x.id == id); }
    public int getroomposfromid(int id) { return p_rooms.FindIndex(x => x.id == id); }
    public int getuserposfromid(int id) { return p_users.FindIndex(x => x.id == id); }
    public int getcalendarposfromid(int id) { return p_calendars.FindIndex(x => x.id == id); }
    public int gettaskposfromid(int id) { return p_tasks.FindIndex(x => x.id == id); }
    public int getreserveposfromid(int id) { return p_reserves.FindIndex(x => x.id == id); }

    /// <summary>
    /// An unknown room gives an empty name.
    /// </summary>
    public string getshortroomname(int roomid)
    {
        int pos = getroomposfromid(roomid);
        if (pos < 0)
            return "";
        return p_rooms[pos].shortname;
    }

    //true when one of the user's roles (status, ';'-separated) is in roles
    public static bool checkstatus(string status, string[] roles)
    {
        // Roles match whole and case-sensitively: status "a;b" with roles {"b"} gives true, with
        // {"B"} false.
        foreach (string s in status.Split(';'))
        {
            if (Array.IndexOf(roles, s) >= 0)
                return true;
        }
        return false;
    }
}
