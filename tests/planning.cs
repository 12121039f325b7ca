/*
 * Checks the month planning against rows seeded on the server. xUnit builds a new instance per
 * test, so the constructor gives each test a fresh owner, rooms, members, shows and events, builds
 * the planning scene and waits for the 12th to fill. Tests read cells and the day list through
 * cell and messages, press the scene's handlers and wait with fixture.until for any reload. Scene
 * loads are checked through the stub's SceneManager.lastload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class planning
{
    /// <summary>
    /// Read once, so built dates and the shown month agree; day keeps this year and month, and the
    /// days used, up to 24, exist in every month.
    /// </summary>
    static readonly DateTime now = DateTime.Now;
    static DateTime day(int d, int h = 0, int m = 0) { return new DateTime(now.Year, now.Month, d, h, m, 0); }
    int malade, cyrano;
    theplaning plan;
    mainplanning mp;

    // Two rooms at different addresses, three members, shows on the 12th and 14th, events on the 12th and 24th.
    public planning()
    {
        fixture.newowner();
        int pp = fixture.post("rooms", "{\"name\":\"Petit Palais\",\"shortname\":\"PP1\",\"postaladdress\":\"1 rue A\"}");
        int pr = fixture.post("rooms", "{\"name\":\"Palais Royal\",\"shortname\":\"PR2\",\"postaladdress\":\"2 rue B\"}");
        int anne = fixture.post("users", "{\"firstname\":\"Anne\",\"lastname\":\"Martin\"}");
        int paul = fixture.post("users", "{\"firstname\":\"Paul\",\"lastname\":\"Durand\"}");
        int marie = fixture.post("users", "{\"firstname\":\"Marie\",\"lastname\":\"Petit\"}");
        // Le Malade imaginaire (20:30, 90 min) and Cyrano (21:00) share PP1 and overlap; anne also
        // plays Tartuffe at PR2, another address, that evening; paul's entry ends in 0, shown as
        // not confirmed.
        malade = show("Le Malade imaginaire", day(12, 20, 30), pp, 90, anne + ":2:150:Comédien:1;" + paul + ":2:150:Régisseur:0");
        cyrano = show("Cyrano", day(12, 21), pp, 60, marie + ":2:150:Comédien:1");
        show("Tartuffe", day(12, 20), pr, 90, anne + ":2:150:Comédien:1");
        // Phèdre is alone on the 14th with only paul's unconfirmed entry, so that day gets orange
        // rather than red.
        show("Phèdre", day(14, 20), pr, 90, paul + ":2:150:Régisseur:0");
        fixture.post("calendars", "{\"cat\":\"\",\"desc\":\"Répétition générale\",\"dt\":\"" + day(12, 10).ToString("s") + "\",\"duration\":120}");
        // A zero duration at midnight prints as a whole-day event.
        fixture.post("calendars", "{\"cat\":\"\",\"desc\":\"Fermeture\",\"dt\":\"" + day(24).ToString("s") + "\",\"duration\":0}");
        fixture.scene(scenes.planning);
        plan = fixture.find<theplaning>("planning");
        mp = fixture.find<mainplanning>("mainplanning");
        fixture.until(() => cell(12).infos.text.Length > 0);
    }

    static int show(string name, DateTime dt, int room, int duree, string peoples)
    {
        return fixture.post("shows", "{\"showname\":\"" + name + "\",\"dt\":\"" + dt.ToString("s") + "\",\"room\":" + room + ",\"duree\":" + duree + ",\"peoples\":\"" + peoples + "\"}");
    }

    static refday cell(int d)
    {
        // Only active cells count; First throws when no active cell shows that day number.
        return SceneManager.GetActiveScene().allobjects().Select(g => g.GetComponent<refday>()).First(r => r != null && r.gameObject.activeInHierarchy && r.daynum.text == d.ToString());
    }

    static List<string> messages()
    {
        return SceneManager.GetActiveScene().allobjects().Where(g => g.activeInHierarchy && g.GetComponent<messref>() != null).Select(g => g.GetComponent<messref>().messtxt.text).ToList();
    }

    void editevent(int d)
    {
        cell(d).onclick();
        // Edits the first row with a negative showid, which in these tests is an event row rather
        // than a show row.
        SceneManager.GetActiveScene().allobjects().First(g => g.activeInHierarchy && g.GetComponent<messref>() != null && g.GetComponent<messref>().showid < 0).GetComponent<messref>().edit();
    }

    [Fact]
    public void month_lists_each_days_shows_and_events_by_hour_with_their_checks()
    {
        Assert.Equal(now.Year.ToString(), plan.yeartxt.text);
        // Lines run by hour: the event in green, then each show as its room short name in its own
        // colour, time and title initials, red here since each fails a check.
        Assert.Equal("<color=green>10:00 (120 min) Répétition</color>\n<color=red><color=#FF00B4>PR2</color> 20:00 T</color>\n"
            + "<color=red><color=#7C00FA>PP1</color> 20:30 LMI</color>\n<color=red><color=#7C00FA>PP1</color> 21:00 C</color>", cell(12).infos.text);
        Assert.True(cell(12).flag1.activeSelf && cell(12).flag2.activeSelf);
        Assert.Equal("<color=orange><color=#FF00B4>PR2</color> 20:00 P</color>", cell(14).infos.text);
        Assert.False(cell(14).flag1.activeSelf);
        Assert.Equal("<color=green>Jour entier Fermeture</color>", cell(24).infos.text);
        // Red component of the background: 0.1 on the 24th, which has only an event, 0.4 on the
        // empty 13th.
        Assert.Equal(0.1f, cell(24).GetComponent<Image>().color.r);
        Assert.Equal(0.4f, cell(13).GetComponent<Image>().color.r);
        for (int r = 0; r < plan.parent.transform.childCount; r++)
            Assert.Equal(7, plan.parent.transform.GetChild(r).childCount);
    }

    [Fact]
    public void months_and_years_move_across_the_new_year()
    {
        string month = new System.Globalization.CultureInfo("fr-FR").DateTimeFormat.GetMonthName(now.Month);
        // The French month name with its first letter raised, as in Décembre.
        Assert.Equal(char.ToUpper(month[0]) + month.Substring(1), plan.monthtxt.text);
        while (plan.monthtxt.text != "Décembre")
            plan.onnextm();
        int year = int.Parse(plan.yeartxt.text);
        // Past December comes January of the next year; onprevtm returns, onnexty keeps the month,
        // and two onprevty end a year before the start.
        plan.onnextm();
        Assert.Equal(("Janvier", (year + 1).ToString()), (plan.monthtxt.text, plan.yeartxt.text));
        Assert.Equal("1", cell(1).daynum.text);
        plan.onprevtm();
        Assert.Equal(("Décembre", year.ToString()), (plan.monthtxt.text, plan.yeartxt.text));
        plan.onnexty();
        Assert.Equal(("Décembre", (year + 1).ToString()), (plan.monthtxt.text, plan.yeartxt.text));
        plan.onprevty();
        plan.onprevty();
        Assert.Equal((year - 1).ToString(), plan.yeartxt.text);
    }

    [Fact]
    public void a_days_list_gives_each_show_and_event_with_its_checks()
    {
        cell(12).onclick();
        List<string> m = messages();
        // The event row, then shows by hour: Tartuffe 20:00, Le Malade imaginaire 20:30, Cyrano
        // 21:00.
        Assert.Equal(4, m.Count);
        Assert.Equal("10:00 (120 min) : Répétition générale\n", m[0]);
        Assert.Equal("PR2 20:00 Tartuffe (90min)  <size=12>Anne Martin</size>\n  <color=red>Anne Martin (équipier à deux endroits différents)</color>", m[1]);
        // The 20:30 row carries the overlap with Cyrano, paul's missing confirmation and anne's
        // two places; the 21:00 row ends with the overlap the other way.
        Assert.Contains("<size=12>Paul Durand (régisseur)</size>\n  <color=red>Chevauchement avec Cyrano</color>  <color=orange>Paul Durand (Non confirmé)</color>  <color=red>Anne Martin (équipier", m[2]);
        Assert.EndsWith("\n  <color=red>Chevauchement avec Le Malade imaginaire</color>", m[3]);
        Assert.Equal(day(12).ToString("D", new System.Globalization.CultureInfo("fr-FR")), plan.curdaytxt.text);
    }

    // On the 16th: a crew entry without its confirmation, entries ending with a separator, and a room not in the list.
    [Fact]
    public void short_crew_entries_and_an_unknown_room_leave_the_checks_whole()
    {
        int jean = fixture.post("users", "{\"firstname\":\"Jean\",\"lastname\":\"Roy\"}");
        // Room 0 matches no room, so the row starts with an empty short name and a space, with no
        // checks.
        show("Andromaque", day(16, 10), 0, 90, "");
        // jean's entry ends with a separator here and lacks its last field in Bérénice; jean is
        // still found in both, at TR and TN with different addresses, so both rows get the
        // two-places check though the times do not overlap.
        show("Britannicus", day(16, 15), fixture.post("rooms", "{\"shortname\":\"TR\",\"postaladdress\":\"3 rue C\"}"), 90, jean + ":2:150:Comédien:1;");
        show("Bérénice", day(16, 20), fixture.post("rooms", "{\"shortname\":\"TN\",\"postaladdress\":\"4 rue D\"}"), 90, jean + ":2:150:Régisseur;");
        // Rows added after loading need a refresh before the 16th fills.
        mainplanning.pleaserefresh = 1;
        fixture.until(() => cell(16).infos.text.Length > 0);
        cell(16).onclick();
        List<string> m = messages();
        Assert.Equal(3, m.Count);
        Assert.Equal(" 10:00 Andromaque (90min)\n", m[0]);
        Assert.EndsWith("\n  <color=red>Jean Roy (équipier à deux endroits différents)</color>", m[1]);
        Assert.Equal("TN 20:00 Bérénice (90min)  <size=12>Jean Roy (régisseur)</size>\n  <color=red>Jean Roy (équipier à deux endroits différents)</color>", m[2]);
    }

    [Fact]
    public void add_a_calendar_event_from_a_day()
    {
        cell(15).onaddevent();
        Assert.True(mp.calendareventpanel.activeSelf);
        // A new event starts at noon on the chosen day; validate stays hidden until description
        // and duration are set, and delete is hidden for an unsaved event.
        Assert.Equal(day(15, 12).ToString(new System.Globalization.CultureInfo("fr-FR")), mp.datetime.text);
        Assert.False(mp.validatebutton.activeSelf);
        Assert.False(mp.removecalandareventbutton.activeSelf);
        mp.desc.text = "Réunion";
        mp.duration.text = "45";
        Assert.True(mp.validatebutton.activeSelf);
        mp.onvalidatecalendarevent();
        fixture.until(() => cell(15).infos.text.Length > 0);
        Assert.Equal("<color=green>12:00 (45 min) Réunion</color>", cell(15).infos.text);
        Assert.False(mp.calendareventpanel.activeSelf);
    }

    [Fact]
    public void edit_an_event_from_the_days_list()
    {
        editevent(12);
        Assert.Equal("Répétition générale", mp.desc.text);
        Assert.True(mp.removecalandareventbutton.activeSelf);
        mp.desc.text = "Répétition en costumes";
        mp.onvalidatecalendarevent();
        // Waits for the server to hold the new text, then for the reloaded cell.
        fixture.until(() => fixture.get("calendars").Contains("Répétition en costumes"));
        fixture.until(() => cell(12).infos.text.StartsWith("<color=green>10:00 (120 min) Répétitio"));
    }

    [Fact]
    public void delete_an_event()
    {
        editevent(24);
        mp.ondeletecalendarevent();
        fixture.until(() => cell(24).infos.text == "");
        // Deleting blanks the description and keeps the row; an empty description is what keeps an
        // event out of the planning.
        Assert.Contains("\"desc\":\"\"", fixture.get("calendars"));
    }

    [Fact]
    public void all_day_toggle_and_date_picker()
    {
        editevent(12);
        // The all-day toggle rewrites the field as a date only and hides the duration; clearing it
        // appends midnight, so 10:00 is not restored.
        Assert.Equal(day(12, 10).ToString("dd-MM-yyyy HH:mm:ss"), mp.datetime.text);
        mp.alldaylong.isOn = true;
        Assert.Equal(day(12).ToString("dd/MM/yyyy"), mp.datetime.text);
        Assert.False(mp.durationif.activeSelf);
        mp.alldaylong.isOn = false;
        Assert.Equal(day(12).ToString("dd/MM/yyyy") + " 00:00:00", mp.datetime.text);
        dtpicker p = mp.datetimepicker.GetComponent<dtpicker>();
        mp.opendatetimepicker();
        // The picker starts from the field and onadd counts minutes: 90 gives 01:30:00.
        Assert.Equal(day(12).ToString("dd/MM/yyyy") + " 00:00:00", p.dttxt.text);
        p.onadd(90);
        Assert.Equal(day(12).ToString("dd/MM/yyyy") + " 01:30:00", p.dttxt.text);
        p.oncancel();
        Assert.False(mp.datetimepicker.activeSelf);
        // Cancel leaves the field unchanged; reopened, the picker starts from the field again, so
        // 60 then ok writes 01:00:00.
        Assert.Equal(day(12).ToString("dd/MM/yyyy") + " 00:00:00", mp.datetime.text);
        mp.opendatetimepicker();
        p.onadd(60);
        p.onok();
        Assert.Equal(day(12).ToString("dd/MM/yyyy") + " 01:00:00", mp.datetime.text);
    }

    [Fact]
    public void add_a_show_from_a_day()
    {
        cell(15).onadd();
        Assert.True(plan.addshow.activeSelf);
        // All four shows are offered; the filter Cyr keeps only Cyrano, with its French date and
        // room.
        Assert.Equal(4, plan.showlist.options.Count);
        plan.shownamefilter.text = "Cyr";
        Assert.Equal("Cyrano " + day(12, 21).ToString(new System.Globalization.CultureInfo("fr-FR")) + " PP1", Assert.Single(plan.showlist.options).text);
        plan.onaddshowbutton();
        // Adding stores the show to clone and the chosen day at midnight in static fields, then
        // loads scene 2 on top.
        Assert.Equal((cyrano, day(15), "2 Additive"), (theplaning.cloneshowid, theplaning.pleasesetdt, SceneManager.lastload));
        Assert.False(plan.addshow.activeSelf);
    }

    [Fact]
    public void open_a_show_from_the_days_list_and_go_back()
    {
        cell(12).onclick();
        // Row 2 of the 12th's list is the 20:30 show.
        SceneManager.GetActiveScene().allobjects().First(g => g.activeInHierarchy && g.GetComponent<messref>() != null && g.GetComponent<messref>().pos == 2).GetComponent<messref>().edit();
        Assert.Equal((malade, "2 Additive"), (theplaning.editshowid, SceneManager.lastload));
        mp.onback();
        Assert.Equal("1", SceneManager.lastload);
    }

    [Fact]
    public void zoom_buttons_and_pinch_are_kept_and_the_layout_follows_the_orientation()
    {
        CanvasScaler cs = mp.cs;
        thezoom tz = fixture.find<thezoom>("zoom");
        Vector2 start = cs.referenceResolution;
        tz.zoomout();
        tz.zoomout();
        tz.zoomin();
        Loop.RunFrame();
        // Two zoomout and one zoomin leave the reference width 100 above the start.
        Assert.Equal(start.x + 100, cs.referenceResolution.x);
        // Touches 64, then 80, then 100 apart: the pinch divides the resolution by 100 / 64 =
        // 1.5625 and ends when both lift.
        Input.touches = new[] { new Touch { position = new Vector2(0, 0) }, new Touch { position = new Vector2(64, 0) } };
        Loop.RunFrame();
        Input.touches = new[] { new Touch { position = new Vector2(0, 0), phase = TouchPhase.Moved }, new Touch { position = new Vector2(80, 0), phase = TouchPhase.Moved } };
        Loop.RunFrame();
        Input.touches = new[] { new Touch { position = new Vector2(0, 0), phase = TouchPhase.Moved }, new Touch { position = new Vector2(100, 0), phase = TouchPhase.Moved } };
        Loop.RunFrame();
        Input.touches = new Touch[0];
        Loop.RunFrame();
        Assert.Equal((start.x + 100) / 1.5625f, cs.referenceResolution.x);
        Assert.False(tz.transform.GetChild(0).gameObject.activeSelf);
        // Building the scene again keeps the zoomed width and height, the height also having been
        // raised by 100 before the pinch.
        fixture.scene(scenes.planning);
        Assert.Equal(((start.x + 100) / 1.5625f, (start.y + 100) / 1.5625f), (fixture.find<CanvasScaler>("Canvas").referenceResolution.x, fixture.find<CanvasScaler>("Canvas").referenceResolution.y));
        // A frame in portrait sets the height to 600 and keeps the width; the switch back to
        // landscape gets no frame before the check.
        Screen.orientation = ScreenOrientation.Portrait;
        Loop.RunFrame();
        Screen.orientation = ScreenOrientation.LandscapeLeft;
        Assert.Equal(((start.x + 100) / 1.5625f, 600f), (fixture.find<CanvasScaler>("Canvas").referenceResolution.x, fixture.find<CanvasScaler>("Canvas").referenceResolution.y));
    }
}
