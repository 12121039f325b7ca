/*
 * Drives a task list screen: it loads tasks and then users from the shared pcloud object, builds
 * the filter and worker dropdowns, and creates one row per task that passes the status toggles and
 * the creator and worker filters. Every request follows one pattern: subscribe a success and error
 * pair to cloud.OnSuccess and cloud.OnError, start the call, unsubscribe at once if the call
 * returns a negative value, and have each handler unsubscribe both. Network handlers only raise
 * pleasefill or pleasereload, and Update turns those into fill() or reload() on the next frame.
 * Adding, editing, deleting and status changes all end in a full reload on success.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

public class maintasks : MonoBehaviour
{
    public pcloud cloud;

    /// <summary>
    /// Counters raised by callbacks; Update resets each to zero and acts once, so several raises
    /// before a frame produce a single fill or reload.
    /// </summary>
    int pleasefill;
    int pleasereload;

    public GameObject taskmodel;
    public GameObject taskparent;

    /// <summary>
    /// Maps each ddworker option index to a user id; index 0 is the blank option and maps to -1.
    /// </summary>
    List<int> userids;

    /// <summary>
    /// Maps filter dropdown indices to user ids: index 0 holds -1 and index 1 holds -2, and fill
    /// handles both indices itself without reading these values; from index 2 on it holds the ids
    /// of the listed users.
    /// </summary>
    List<int> filteruserids;

    public TMP_Dropdown ddcreatedbyfilter;
    public TMP_Dropdown ddprocessedbyfilter;

    public UnityEngine.UI.Toggle notstartedtoggle;
    public UnityEngine.UI.Toggle runningtoggle;
    public UnityEngine.UI.Toggle donetoggle;

    public GameObject disableallexcepttaskproperties;
    public GameObject taskpropertiesgroup;
    bool addanewtask;

    public GameObject buttonvalidatetask;
    public GameObject buttondeletetask;

    public TMP_InputField iftasktitle;
    public TMP_InputField iftaskdesc;

    public TMP_Dropdown ddworker;

    /// <summary>
    /// Task being added; onaddtaskok appends it to cloud.p_tasks.
    /// </summary>
    pcloud.p_task newtask;
    /// <summary>
    /// Id of the task opened by onedittask, used by onvalidatetask and ondeletetask when
    /// addanewtask is false.
    /// </summary>
    int editedtaskid;

    /// <summary>
    /// True only while fill sets a row's status dropdown, so onstatuschange ignores that change
    /// instead of sending an update.
    /// </summary>
    bool freeze;

    /// <summary>
    /// Inverse of statusstrtoint: 1 gives "running", 2 gives "done", and 0 or any other number
    /// gives the empty string, the stored form of a not-started task.
    /// </summary>
    string statusinttostr(int id)
    {
        switch (id)
        {
            case 1:
                return "running";

            case 2:
                return "done";

            default:
                break;
        }
        return "";
    }

    /// <summary>
    /// Any string other than "running" or "done", including an empty one, counts as status 0 (not
    /// started).
    /// </summary>
    int statusstrtoint(string s)
    {
        switch (s)
        {
            case "running":
                return 1;

            case "done":
                return 2;

            default:
                break;
        }
        return 0;
    }

    /// <summary>
    /// Rebuilds the option lists from cloud.p_users, keeping each list index aligned with
    /// filteruserids or userids; only users passing checkstatus for ADMIN are listed, in p_users
    /// order.
    /// </summary>
    public void filldds()
    {
        int i;


        List<TMP_Dropdown.OptionData> menuOptions = new List<TMP_Dropdown.OptionData>();
        TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData("moi");
        menuOptions.Add(option);
        option = new TMP_Dropdown.OptionData("aucun filtre");
        menuOptions.Add(option);
        filteruserids = new List<int>();
        filteruserids.Add(-1);
        filteruserids.Add(-2);
        for (i = 0; i < cloud.p_users.Count; i++)
        {
            if (pcloud.checkstatus(cloud.p_users[i].status, new string[] { "ADMIN" }))
            {
                filteruserids.Add(cloud.p_users[i].id);
                option = new TMP_Dropdown.OptionData(cloud.p_users[i].firstname + " " + cloud.p_users[i].lastname);
                menuOptions.Add(option);
            }
        }
        // Both filter dropdowns get the same option list, so they share one index space with
        // filteruserids.
        ddprocessedbyfilter.options = menuOptions;
        ddcreatedbyfilter.options = menuOptions;

        // The worker list starts with a blank entry so that refreshtaskeditui can treat value 0 as
        // no worker chosen.
        option = new TMP_Dropdown.OptionData("");
        menuOptions = new List<TMP_Dropdown.OptionData>();
        menuOptions.Add(option);
        userids = new List<int>();
        userids.Add(-1);
        for (i = 0; i < cloud.p_users.Count; i++)
        {
            if (pcloud.checkstatus(cloud.p_users[i].status, new string[] { "ADMIN" }))
            {
                userids.Add(cloud.p_users[i].id);
                option = new TMP_Dropdown.OptionData(cloud.p_users[i].firstname + " " + cloud.p_users[i].lastname);
                menuOptions.Add(option);
            }
        }
        ddworker.options = menuOptions;
    }

    public void fill()
    {
        int i;
        // Removes the previous rows, walking backwards from the last child.
        for (i = taskparent.transform.childCount - 1; i >= 0; i--)
        {
            Destroy(taskparent.transform.GetChild(i).gameObject);
        }
        int line = 0;
        for (i = 0; i < cloud.p_tasks.Count; i++)
        {

            int currstatus = statusstrtoint(cloud.p_tasks[i].status);

            // Status filter: a task shows only if the toggle for its status is on.
            if (((currstatus == 0) && (notstartedtoggle.isOn)) || ((currstatus == 1) && (runningtoggle.isOn)) || ((currstatus == 2) && (donetoggle.isOn)))
            {
                // Index 0 of a filter means the current user: the task must have been created by,
                // or assigned to, login.loginid.
                if (((ddcreatedbyfilter.value != 0) || (cloud.p_tasks[i].creatorid == login.loginid)) && ((ddprocessedbyfilter.value != 0) || (cloud.p_tasks[i].workerid == login.loginid)))
                {
                    // Indices 0 and 1 skip this check; from 2 on, the id must match filteruserids.
                    // Example: created-by at 3 and processed-by at 1 keep tasks whose creatorid
                    // equals filteruserids[3], whatever their worker.
                    if (((ddcreatedbyfilter.value < 2) || (cloud.p_tasks[i].creatorid == filteruserids[ddcreatedbyfilter.value])) &&((ddprocessedbyfilter.value < 2) || (cloud.p_tasks[i].workerid == filteruserids[ddprocessedbyfilter.value])))
                    {

                        GameObject go = Instantiate(taskmodel, taskparent.transform);
                        go.SetActive(true);
                        go.transform.localPosition = new Vector3(191.5f, -50 - 100 * line, 0);

                        taskref tr = go.GetComponent<taskref>();

                        tr.taskid = cloud.p_tasks[i].id;
                        tr.title.text = cloud.p_tasks[i].title;
                        tr.desc.text = cloud.p_tasks[i].desc;
                        tr.infos.text = "Créé le " + cloud.p_tasks[i].dtcreation.ToString("dd-MM-yyyy HH:mm:ss");
                        // DateTime.MinValue marks a task that has never been started, so no start
                        // line is shown.
                        if (cloud.p_tasks[i].dtstarted != DateTime.MinValue)
                        {
                            tr.infos.text += "\r\nDémarré le " + cloud.p_tasks[i].dtstarted.ToString("dd-MM-yyyy HH:mm:ss");
                        }
                        // A negative position means the user is not in cloud.p_users, and that
                        // line of text is skipped.
                        int j = cloud.getuserposfromid(cloud.p_tasks[i].workerid);
                        if (j >= 0)
                        {
                            tr.infos.text += "\r\nTraité par " + cloud.p_users[j].firstname + " " + cloud.p_users[j].lastname;
                        }
                        j = cloud.getuserposfromid(cloud.p_tasks[i].creatorid);
                        if (j >= 0)
                        {
                            tr.infos.text += "\r\nCréé par " + cloud.p_users[j].firstname + " " + cloud.p_users[j].lastname;
                        }

                        int status = statusstrtoint(cloud.p_tasks[i].status);
                        freeze = true;
                        tr.status.value = status;
                        freeze = false;
                        // Background colour depends on status 0, 1 or 2; any other value keeps the
                        // model's colour.
                        switch (status) {
                            case 0:
                                tr.bkg.color = new Color32(87, 189, 197, 100);
                                break;
                            case 1:
                                tr.bkg.color = new Color32(197, 163, 87, 100);
                                break;
                            case 2:
                                tr.bkg.color = new Color32(87, 197, 125, 100);
                                break;
                            default:
                                break;
                        }
                        line++;
                    }
                }
            }
        }
        // Content height follows the number of rows shown, for example three rows give 300, so the
        // scroll area fits them.
        taskparent.GetComponent<RectTransform>().sizeDelta = new Vector2(taskparent.GetComponent<RectTransform>().sizeDelta.x, line * 100);
    }

    /// <summary>
    /// Second step of reload: stores the tasks, detaches itself, then requests the users so the
    /// dropdowns and row texts can use fresh names.
    /// </summary>
    public void gettasksok(string s)
    {
        cloud.parsetasks(s);
        cloud.OnSuccess -= gettasksok;
        cloud.OnError -= gettaskserr;
        //get users
        cloud.OnSuccess += getusersok;
        cloud.OnError += getuserserr;
        // A negative result means the request did not start, so the handlers are detached again
        // and cannot fire on a later, unrelated response.
        if (cloud.getusers(login.loginowner) < 0)
        {
            cloud.OnSuccess -= getusersok;
            cloud.OnError -= getuserserr;
        }
    }

    public void gettaskserr(string s)
    {
        cloud.OnSuccess -= gettasksok;
        cloud.OnError -= gettaskserr;
    }

    /// <summary>
    /// Final step of reload: the dropdowns are rebuilt from the new user list, and the rows are
    /// rebuilt on the next Update through pleasefill.
    /// </summary>
    public void getusersok(string s)
    {
        cloud.parseusers(s);
        cloud.OnSuccess -= getusersok;
        cloud.OnError -= getuserserr;
        filldds();
        pleasefill++;
    }
    public void getuserserr(string s)
    {
        cloud.OnSuccess -= getusersok;
        cloud.OnError -= getuserserr;
    }

    public void reload()
    {
        cloud.OnSuccess += gettasksok;
        cloud.OnError += gettaskserr;
        if (cloud.gettasks(login.loginowner, false) < 0)
        {
            cloud.OnSuccess -= gettasksok;
            cloud.OnError -= gettaskserr;
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        reload();
    }

    // Update is called once per frame
    void Update()
    {
        if (pleasefill > 0)
        {
            pleasefill = 0;
            fill();
        }
        if (pleasereload > 0) //set by add or update web callbacks
        {
            pleasereload = 0;
            reload();
        }
    }



    public void onback()
    {
        // Loads the scene at build index 1.
        SceneManager.LoadScene(1);
    }
    /// <summary>
    /// Opens the editor in add mode. The title and description fields keep whatever text they last
    /// held.
    /// </summary>
    public void onaddatask()
    {
        taskpropertiesgroup.SetActive(true);
        disableallexcepttaskproperties.SetActive(true);
        addanewtask = true;
        refreshtaskeditui();
    }
    public void refreshtaskeditui()
    {
        // Validate is offered only with a non-empty title and a worker other than the blank entry
        // at index 0.
        buttonvalidatetask.SetActive((iftasktitle.text.Length > 0) && (ddworker.value > 0));
        buttondeletetask.SetActive(!addanewtask);
    }
    public void onaddtaskok(string s)
    {
        cloud.OnSuccess -= onaddtaskok;
        cloud.OnError -= onaddtaskerror;
        taskpropertiesgroup.SetActive(false);
        disableallexcepttaskproperties.SetActive(false);
        // The task is appended to the local list, then a reload is requested.
        cloud.p_tasks.Add(newtask);
        pleasereload++;
    }
    public void onaddtaskerror(string s)
    {
        cloud.OnSuccess -= onaddtaskok;
        cloud.OnError -= onaddtaskerror;
    }
    public void onvalidatetask()
    {
        // Add mode sends newtask with an empty status (not started); if addtask returns a negative
        // value, the editor stays open.
        if (addanewtask)
        {
            newtask = new pcloud.p_task();
            newtask.desc = iftaskdesc.text;
            newtask.title = iftasktitle.text;
            newtask.creatorid = login.loginid;
            newtask.workerid = userids[ddworker.value];
            newtask.priority = 0;
            newtask.status = "";
            cloud.OnSuccess += onaddtaskok;
            cloud.OnError += onaddtaskerror;
            if (cloud.addtask(newtask, login.loginowner) < 0)
            {
                cloud.OnSuccess -= onaddtaskok;
                cloud.OnError -= onaddtaskerror;
                return; //stop here
            }
        }
        else
        {
            // Edit mode writes the fields into the cached task before sending it, and closes the
            // editor whether or not the update starts.
            int pos = cloud.gettaskposfromid(editedtaskid);
            if (pos >= 0)
            {
                cloud.OnSuccess += onupdatetaskok;
                cloud.OnError += onupdatetaskerr;
                cloud.p_tasks[pos].title = iftasktitle.text;
                cloud.p_tasks[pos].desc = iftaskdesc.text;
                cloud.p_tasks[pos].workerid = userids[ddworker.value];
                if (cloud.updatetask(cloud.p_tasks[pos], login.loginowner) < 0)
                {
                    cloud.OnSuccess -= onupdatetaskok;
                    cloud.OnError -= onupdatetaskerr;
                }
            }
            taskpropertiesgroup.SetActive(false);
            disableallexcepttaskproperties.SetActive(false);
        }
    }
    public void oncanceledittask()
    {
        taskpropertiesgroup.SetActive(false);
        disableallexcepttaskproperties.SetActive(false);
    }
    public void ondeletetask()
    {
        // Sends the edited task with an empty title through the same update path as an edit.
        int pos = cloud.gettaskposfromid(editedtaskid);
        if (pos >= 0)
        {
            cloud.OnSuccess += onupdatetaskok;
            cloud.OnError += onupdatetaskerr;
            cloud.p_tasks[pos].title = "";
            if (cloud.updatetask(cloud.p_tasks[pos], login.loginowner) < 0)
            {
                cloud.OnSuccess -= onupdatetaskok;
                cloud.OnError -= onupdatetaskerr;
            }
        }
        taskpropertiesgroup.SetActive(false);
        disableallexcepttaskproperties.SetActive(false);
    }
    public void onupdatetaskok(string s)
    {

        cloud.OnSuccess -= onupdatetaskok;
        cloud.OnError -= onupdatetaskerr;
        pleasereload++;
    }
    public void onupdatetaskerr(string s)
    {
        cloud.OnSuccess -= onupdatetaskok;
        cloud.OnError -= onupdatetaskerr;
    }
    public void onedittask(int taskid)
    {
        // Loads the task into the editor; if its worker id is not in userids, ddworker keeps its
        // current selection.
        int pos = cloud.gettaskposfromid(taskid);
        if (pos >= 0)
        {
            iftasktitle.text = cloud.p_tasks[pos].title;
            iftaskdesc.text = cloud.p_tasks[pos].desc;
            for (int i = 1; i < userids.Count; i++)
            {
                if (userids[i] == cloud.p_tasks[pos].workerid)
                {
                    ddworker.value = i;
                    break;
                }
            }
            taskpropertiesgroup.SetActive(true);
            disableallexcepttaskproperties.SetActive(true);
            editedtaskid = taskid;
            addanewtask = false;
            refreshtaskeditui();

        }
    }

    /// <summary>
    /// Receives a row's task id and the new dropdown index, and does nothing while fill is
    /// populating rows.
    /// </summary>
    public void onstatuschange(int taskid, int status)
    {
        if (freeze)
        {
            return;
        }
        int pos = cloud.gettaskposfromid(taskid);
        if (pos >= 0)
        {
            string s = statusinttostr(status);
            // The start time is stamped only when a not-started task (empty status) becomes
            // running; going from done back to running keeps the earlier dtstarted.
            if ((status == 1) && (cloud.p_tasks[pos].status == ""))
            {
                cloud.p_tasks[pos].dtstarted = DateTime.Now;
            }
            cloud.p_tasks[pos].status = s;
            cloud.OnSuccess += onupdatetaskok;
            cloud.OnError += onupdatetaskerr;
            if (cloud.updatetask(cloud.p_tasks[pos], login.loginowner) < 0)
            {
                cloud.OnSuccess -= onupdatetaskok;
                cloud.OnError -= onupdatetaskerr;
            }
        }
    }
}
