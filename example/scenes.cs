// The screens' scenes, wired as the Unity editor would; the player and the tests build them here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class scenes
{
    /// <summary>
    /// Creates a named object that starts inactive when active is false and sits under parent's
    /// transform when a parent is given; templates and hidden panels use active false.
    /// </summary>
    static GameObject go(string name, GameObject parent = null, bool active = true)
    {
        GameObject g = new GameObject(name);
        g.SetActive(active);
        if (parent != null)
            g.transform.SetParent(parent.transform);
        return g;
    }
    /// <summary>
    /// Each component goes on its own new object called name, so find and print reach it by that
    /// name.
    /// </summary>
    static T add<T>(string name, GameObject parent, bool active = true) where T : Component, new()
    {
        return go(name, parent, active).AddComponent<T>();
    }
    static TMP_Text text(string name, GameObject parent, string t = "")
    {
        TMP_Text x = add<TMP_Text>(name, parent);
        x.text = t;
        return x;
    }
    /// <summary>
    /// When target is given, each change of the text calls target's method named method; without a
    /// target the field has no listener.
    /// </summary>
    static TMP_InputField input(string name, GameObject parent, UnityEngine.Object target = null, string method = null)
    {
        TMP_InputField x = add<TMP_InputField>(name, parent);
        if (target != null)
            x.onValueChanged.AddPersistentListener(target, method);
        return x;
    }
    /// <summary>
    /// Options keep the given order, so value is an index into them: for the task status, 0 is "à
    /// faire" and 2 is "terminée". Listeners are wired as in input.
    /// </summary>
    static TMP_Dropdown dropdown(string name, GameObject parent, UnityEngine.Object target, string method, params string[] options)
    {
        TMP_Dropdown x = add<TMP_Dropdown>(name, parent);
        x.options = options.Select(o => new TMP_Dropdown.OptionData(o)).ToList();
        if (target != null)
            x.onValueChanged.AddPersistentListener(target, method);
        return x;
    }
    /// <summary>
    /// The named scene is created before any object; the Canvas is a root object carrying the
    /// CanvasScaler that planning hands to mainplanning.
    /// </summary>
    static GameObject canvas(string scene, out Canvas cv)
    {
        SceneManager.CreateScene(scene);
        GameObject c = go("Canvas");
        cv = c.AddComponent<Canvas>();
        c.AddComponent<CanvasScaler>();
        return c;
    }

    /// <summary>
    /// An unknown name throws, and Main calls this outside its try, so the program stops.
    /// </summary>
    public static GameObject build(string scene)
    {
        switch (scene)
        {
            case "planning": return planning();
            case "tasks": return tasks();
            case "stats": return stats();
            case "mainstats": return mainstatsscene();
            case "printandpay": return printandpayscene();
        }
        throw new ArgumentException("scènes : planning, tasks, stats, mainstats, printandpay");
    }

    public static GameObject planning()
    {
        GameObject c = canvas("planning", out Canvas cv);
        // One pcloud, on a root object outside the canvas, is shared by the planning and
        // mainplanning components.
        pcloud cloud = add<pcloud>("pcloud", null);
        theplaning plan = add<theplaning>("planning", c);
        mainplanning mp = add<mainplanning>("mainplanning", c);
        thezoom tz = add<thezoom>("zoom", c);
        go("zoomin", tz.gameObject);
        go("zoomout", tz.gameObject);
        // The zoom's cache starts hidden; thecanvas holds the single Canvas of this scene.
        tz.cache = go("cache", tz.gameObject, false);
        tz.thecanvas = new Canvas[] { cv };

        mp.cloud = cloud;
        mp.plan = plan;
        mp.cs = c.GetComponent<CanvasScaler>();
        mp.tz = tz;
        GameObject panel = mp.calendareventpanel = go("eventpanel", c, false);
        mp.alldaylong = add<Toggle>("alldaylong", panel);
        mp.alldaylong.onValueChanged.AddPersistentListener(mp, "ontogglealldaylong");
        // Editing desc or datetime calls mainplanning.refreshcalendareventuis; duration gets no
        // listener, and durationif is just duration's object.
        mp.desc = input("desc", panel, mp, "refreshcalendareventuis");
        mp.dateandtimetext = text("dateandtimetext", panel, "Date et heure").gameObject;
        mp.datetext = text("datetext", panel, "Date").gameObject;
        mp.datetime = input("datetime", panel, mp, "refreshcalendareventuis");
        mp.durationtext = text("durationtext", panel, "Durée (min)").gameObject;
        mp.duration = input("duration", panel);
        mp.durationif = mp.duration.gameObject;
        mp.removecalandareventbutton = go("remove", panel);
        mp.validatebutton = go("validate", panel);
        // The date picker is a hidden object of the canvas; its dtpicker writes into the dttxt
        // text built inside it.
        mp.datetimepicker = go("datetimepicker", c, false);
        mp.datetimepicker.AddComponent<dtpicker>().dttxt = text("dttxt", mp.datetimepicker);

        plan.cloud = cloud;
        plan.MP = mp;
        // The planning shares the hidden event panel and its datetime field with mainplanning, so
        // both components act on the same objects.
        plan.eventproperties = panel;
        plan.eventcalendardt = mp.datetime;
        plan.monthtxt = add<Text>("month", plan.gameObject);
        plan.yeartxt = add<Text>("year", plan.gameObject);
        plan.arrange = go("arrange", plan.gameObject);
        plan.arrange.AddComponent<HorizontalLayoutGroup>();
        plan.parent = go("calendar", plan.arrange);
        plan.curdaytxt = add<Text>("curday", plan.gameObject);
        plan.messparent = go("messages", plan.gameObject);
        // rowmodel, daymodel and messmodel are hidden templates. Children of daymodel and
        // messmodel are not active in the hierarchy either, so find reaches them only through its
        // inactive fallback, as in "daymodel/daynum".
        plan.rowmodel = go("rowmodel", plan.gameObject, false);
        plan.daymodel = go("daymodel", plan.gameObject, false);
        plan.daymodel.AddComponent<Image>();
        refday rd = plan.daymodel.AddComponent<refday>();
        rd.daynum = text("daynum", plan.daymodel);
        rd.infos = text("infos", plan.daymodel);
        rd.flag1 = go("flag1", plan.daymodel, false);
        rd.flag2 = go("flag2", plan.daymodel, false);
        rd.addbutton = go("addbutton", plan.daymodel, false);
        rd.addeventbutton = go("addeventbutton", plan.daymodel, false);
        plan.messmodel = go("messmodel", plan.gameObject, false);
        messref mr = plan.messmodel.AddComponent<messref>();
        mr.plan = plan;
        mr.messtxt = text("messtxt", plan.messmodel);
        plan.addshow = go("addshow", c, false);
        // showlist starts with no options and no listener; typing in shownamefilter calls
        // plan.refreshshowlist.
        plan.showlist = dropdown("showlist", plan.addshow, null, null);
        plan.shownamefilter = input("shownamefilter", plan.addshow, plan, "refreshshowlist");
        return c;
    }

    public static GameObject tasks()
    {
        GameObject c = canvas("tasks", out Canvas cv);
        pcloud cloud = add<pcloud>("pcloud", null);
        maintasks mt = add<maintasks>("tasks", c);
        mt.cloud = cloud;
        // Both filter dropdowns start without options and call maintasks.fill when changed.
        mt.ddcreatedbyfilter = dropdown("createdby", mt.gameObject, mt, "fill");
        mt.ddprocessedbyfilter = dropdown("processedby", mt.gameObject, mt, "fill");
        mt.notstartedtoggle = add<Toggle>("notstarted", mt.gameObject);
        mt.runningtoggle = add<Toggle>("running", mt.gameObject);
        mt.donetoggle = add<Toggle>("done", mt.gameObject);
        foreach (Toggle t in new Toggle[] { mt.notstartedtoggle, mt.runningtoggle, mt.donetoggle })
        {
            // Each toggle is switched on before fill is hooked to it, so building the scene cannot
            // reach fill through these assignments.
            t.isOn = true;
            t.onValueChanged.AddPersistentListener(mt, "fill");
        }
        mt.taskparent = go("tasklist", mt.gameObject);
        // taskmodel is a hidden row template; its status dropdown calls the row's own
        // onstatuschange, which passes the task id and option index on to maintasks.
        mt.taskmodel = go("taskmodel", mt.gameObject, false);
        taskref tr = mt.taskmodel.AddComponent<taskref>();
        tr.bkg = mt.taskmodel.AddComponent<Image>();
        tr.mt = mt;
        tr.title = text("title", mt.taskmodel);
        tr.desc = text("desc", mt.taskmodel);
        tr.infos = text("infos", mt.taskmodel);
        tr.status = dropdown("status", mt.taskmodel, tr, "onstatuschange", "à faire", "en cours", "terminée");
        mt.disableallexcepttaskproperties = go("disableall", c, false);
        mt.taskpropertiesgroup = go("taskproperties", c, false);
        // title and desc exist both in the template and in taskproperties, as validate does, so a
        // path such as taskproperties/title selects the editable field.
        mt.iftasktitle = input("title", mt.taskpropertiesgroup, mt, "refreshtaskeditui");
        mt.iftaskdesc = input("desc", mt.taskpropertiesgroup);
        mt.ddworker = dropdown("worker", mt.taskpropertiesgroup, mt, "refreshtaskeditui");
        mt.buttonvalidatetask = go("validate", mt.taskpropertiesgroup);
        mt.buttondeletetask = go("delete", mt.taskpropertiesgroup);
        return c;
    }

    public static GameObject stats()
    {
        GameObject c = canvas("stats", out Canvas cv);
        stats2 st = add<stats2>("stats", c);
        st.cloud = add<pcloud>("pcloud", null);
        // results is a TMP field, while the four filters are legacy InputFields, so set reaches
        // them through different branches.
        st.results = input("results", st.gameObject);
        st.startdatefilter = add<InputField>("startdate", st.gameObject);
        st.enddatefilter = add<InputField>("enddate", st.gameObject);
        st.showfilter = add<InputField>("showfilter", st.gameObject);
        st.roomfilter = add<InputField>("roomfilter", st.gameObject);
        // The options are the stattypes names in declaration order, so value equals the enum's
        // number: 0 is transactions, 8 is staffhours.
        st.type = dropdown("type", st.gameObject, null, null, Enum.GetNames(typeof(stattypes)));
        st.suivicaisse = go("suivicaisse", st.gameObject);
        st.validatecaisse = go("validatecaisse", st.gameObject);

        Dropdown dd = add<Dropdown>("dropdown", c);
        dd.options = new List<Dropdown.OptionData> { new Dropdown.OptionData("Jour"), new Dropdown.OptionData("Semaine"), new Dropdown.OptionData("Mois") };
        // The label starts on Jour, option 0; the Template below starts hidden and carries
        // overddd.
        add<Text>("Label", dd.gameObject).text = "Jour";
        add<Image>("Arrow", dd.gameObject);
        add<Image>("Caption Image", dd.gameObject);
        dd.template = go("Template", dd.gameObject, false);
        dd.template.AddComponent<overddd>();
        GameObject content = go("Content", go("Viewport", dd.template));
        ((RectTransform)content.transform).sizeDelta = new Vector2(160, 90);
        return c;
    }

    public static GameObject mainstatsscene()
    {
        GameObject c = canvas("mainstats", out Canvas cv);
        mainstats ms = add<mainstats>("mainstats", c);
        // Two fixed show rows: pos 0 and 1 equal their indexes in ms.items, which openshow and
        // oneditstat index by pos; showid is pos + 1, and the hours are 20:30 and 21:30.
        for (int i = 0; i < 2; i++)
        {
            oneshowitemref it = add<oneshowitemref>("show" + (i + 1), ms.gameObject);
            it.pos = i;
            it.showid = i + 1;
            it.ms = ms;
            it.showname = text("showname", it.gameObject, "Spectacle " + (i + 1));
            it.hour = text("hour", it.gameObject, (20 + i) + ":30");
            it.room = text("room", it.gameObject, "PP1");
            it.places = text("places", it.gameObject, "0");
            it.repas = text("repas", it.gameObject, "0");
            it.boissons = text("boissons", it.gameObject, "0");
            it.amount = text("amount", it.gameObject, "0.00");
            it.averageamount = text("averageamount", it.gameObject, "0.00");
            // The status icons start hidden; oneditstat flips them.
            it.status = go("status", it.gameObject, false);
            it.statimgs = new Image[] { add<Image>("scan", it.status), add<Image>("dirty", it.status) };
            ms.items.Add(it);
        }
        // A single day line with its total texts and an empty content object.
        onelineref l = add<onelineref>("line", ms.gameObject);
        l.date = text("date", l.gameObject);
        l.dayamount = text("dayamount", l.gameObject);
        l.content = go("content", l.gameObject);
        l.dayplaces = text("dayplaces", l.gameObject);
        l.dayrepas = text("dayrepas", l.gameObject);
        l.dayboisson = text("dayboisson", l.gameObject);
        return c;
    }

    public static GameObject printandpayscene()
    {
        GameObject c = canvas("printandpay", out Canvas cv);
        printandpay pap = add<printandpay>("printandpay", c);
        // Total shared among the payment rows: with pm1 at 20 and pm3 empty, onall(1) writes 30
        // into pm2's amount.
        pap.total = 50;
        string[] titles = { "Espèces", "Carte bancaire", "Chèque vacances" };
        for (int i = 0; i < 3; i++)
        {
            paymethodref pm = add<paymethodref>("pm" + (i + 1), pap.gameObject);
            // pos and ypos equal the row index, which is the value onall compares ypos with.
            pm.pos = pm.ypos = i;
            pm.pap = pap;
            // Only the third row has a fixed value, 10, and only its plus button starts active.
            pm.fixedvalue = i == 2 ? 10 : 0;
            pm.title = text("title", pm.gameObject, titles[i]);
            pm.amount = input("amount", pm.gameObject);
            pm.background = pm.gameObject.AddComponent<Image>();
            pm.eurotxt = text("euro", pm.gameObject, "€");
            pm.plusbutton = go("plus", pm.gameObject, pm.fixedvalue > 0);
            pap.pms.Add(pm);
        }
        return c;
    }

    // Runs frames, 60 a second.
    public static void wait(double seconds)
    {
        // Frames run while i < seconds × 60: 0.5 gives 30 frames, 0.01 gives 1, and zero or less
        // gives none. The 16 ms sleep after each frame lets real time pass along with the frames.
        for (int i = 0; i < seconds * 60; i++)
        {
            Loop.RunFrame();
            Thread.Sleep(16);
        }
    }
}
