/*
 * Runs the task board scene end to end. The constructor seeds a new owner with three users and
 * four tasks through fixture.post, logs in as Anne, opens the tasks scene and waits for cards.
 * Each test then drives the maintasks controller or a card directly. It checks either the visible
 * cards through cards and titles, or the stored records through fixture.get. The ids kept in
 * fields let assertions match the exact JSON held by the store.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class tasks
{
    maintasks mt;
    /// <summary>
    /// Ids returned by post. affiches is the task Anne both made and works on, the only card shown
    /// under the default filters.
    /// </summary>
    int anne, marie, affiches;

    // Anne (ADMIN, the user), Paul, Marie (ADMIN); tasks of each status, made by and given to each of them.
    public tasks()
    {
        fixture.newowner();
        anne = fixture.post("users", "{\"firstname\":\"Anne\",\"lastname\":\"Martin\",\"status\":\"ADMIN\"}");
        fixture.post("users", "{\"firstname\":\"Paul\",\"lastname\":\"Durand\",\"status\":\"CAISSE\"}");
        marie = fixture.post("users", "{\"firstname\":\"Marie\",\"lastname\":\"Petit\",\"status\":\"CAISSE;ADMIN\"}");
        login.loginid = anne;
        affiches = task("Imprimer les affiches", anne, anne, "", "");
        task("Réserver le traiteur", anne, marie, "running", "2026-12-03T10:00:00");
        task("Accorder le piano", marie, anne, "done", "");
        task("Ranger", marie, marie, "", "");
        fixture.scene(scenes.tasks);
        mt = fixture.find<maintasks>("tasks");
        // The board fills after the scene loads; waiting here keeps every test from starting on an
        // empty board.
        fixture.until(() => cards().Length > 0);
    }

    int task(string title, int creator, int worker, string status, string started)
    {
        // The JSON is built by concatenation, so titles must not contain quotes. dtstarted is sent
        // only when started is non-empty, so the caterer task gets a start date and the piano task
        // gets none.
        return fixture.post("tasks", "{\"title\":\"" + title + "\",\"desc\":\"d\",\"creatorid\":" + creator + ",\"workerid\":" + worker + ",\"status\":\"" + status
            + "\",\"dtcreation\":\"2026-12-02T09:00:00\"" + (started.Length > 0 ? ",\"dtstarted\":\"" + started + "\"" : "") + "}");
    }

    static taskref[] cards()
    {
        // Only active objects count, so cards hidden by a filter drop out.
        return SceneManager.GetActiveScene().allobjects().Where(g => g.activeInHierarchy).Select(g => g.GetComponent<taskref>()).Where(t => t != null).ToArray();
    }

    static string titles()
    {
        return string.Join(",", cards().Select(c => c.title.text));
    }

    [Fact]
    public void board_shows_the_cards_and_the_filters_narrow_it()
    {
        Assert.Equal(new[] { "moi", "aucun filtre", "Anne Martin", "Marie Petit" }, mt.ddcreatedbyfilter.options.Select(o => o.text));
        // With both filters on their first option, the caterer task is excluded because it goes to
        // Marie, and the piano task because Marie made it.
        Assert.Equal("Imprimer les affiches", titles());
        // Index 1 lifts the worker filter, adding Anne's task given to Marie.
        mt.ddprocessedbyfilter.value = 1;
        Assert.Equal("Imprimer les affiches,Réserver le traiteur", titles());
        taskref t = cards()[1];
        Assert.Equal("Créé le 02-12-2026 09:00:00\r\nDémarré le 03-12-2026 10:00:00\r\nTraité par Marie Petit\r\nCréé par Anne Martin", t.infos.text);
        // This tint marks running tasks; status value 1 is running.
        Assert.Equal(((Color)new Color32(197, 163, 87, 100)).ToString(), t.bkg.color.ToString());
        Assert.Equal(1, t.status.value);
        // Index 3 is Marie Petit in the list checked above.
        mt.ddcreatedbyfilter.value = 3;
        Assert.Equal("Accorder le piano,Ranger", titles());
        // Index 2 is Anne Martin, leaving Marie's task given to Anne.
        mt.ddprocessedbyfilter.value = 2;
        Assert.Equal("Accorder le piano", titles());
        // That task is done, so hiding done tasks empties the board.
        mt.donetoggle.isOn = false;
        Assert.Equal("", titles());
        mt.ddcreatedbyfilter.value = 1;
        mt.ddprocessedbyfilter.value = 1;
        // Done is still hidden and not-started is now hidden too, so only the running task
        // remains.
        mt.notstartedtoggle.isOn = false;
        Assert.Equal("Réserver le traiteur", titles());
    }

    [Fact]
    public void add_a_task()
    {
        mt.onaddatask();
        Assert.True(mt.taskpropertiesgroup.activeSelf);
        Assert.False(mt.buttondeletetask.activeSelf);
        mt.iftasktitle.text = "Vérifier les micros";
        // Validate stays hidden while no worker is chosen, even with a title set.
        Assert.False(mt.buttonvalidatetask.activeSelf);
        mt.ddworker.value = 1;
        Assert.True(mt.buttonvalidatetask.activeSelf);
        mt.iftaskdesc.text = "Avant la générale";
        mt.onvalidatetask();
        fixture.until(() => titles().Contains("Vérifier les micros"));
        taskref t = cards().Last();
        Assert.Equal("Avant la générale", t.desc.text);
        // The creation date comes from the clock at save time, so only the day is compared.
        Assert.StartsWith("Créé le " + DateTime.Now.ToString("dd-MM-yyyy"), t.infos.text);
        Assert.EndsWith("Traité par Anne Martin\r\nCréé par Anne Martin", t.infos.text);
    }

    [Fact]
    public void edit_a_task_from_its_card()
    {
        cards()[0].onedit();
        // Worker index 1 is Anne; index 2 below is stored as Marie's id.
        Assert.Equal(("Imprimer les affiches", 1), (mt.iftasktitle.text, mt.ddworker.value));
        Assert.True(mt.buttondeletetask.activeSelf);
        mt.iftasktitle.text = "Imprimer 300 affiches";
        mt.ddworker.value = 2;
        mt.onvalidatetask();
        Assert.False(mt.taskpropertiesgroup.activeSelf);
        // The save reaches the store later, so the test polls the raw records.
        fixture.until(() => fixture.get("tasks").Contains("\"title\":\"Imprimer 300 affiches\",\"desc\":\"d\",\"creatorid\":" + anne + ",\"workerid\":" + marie));
    }

    [Fact]
    public void delete_a_task()
    {
        mt.ddprocessedbyfilter.value = 1;
        // With the worker filter lifted, card 0 is the posters task.
        cards()[0].onedit();
        mt.ondeletetask();
        fixture.until(() => titles() == "Réserver le traiteur");
    }

    [Fact]
    public void status_change_is_kept_and_a_refill_sends_nothing_back()
    {
        taskref t = cards()[0];
        t.status.value = 1;
        // The change rebuilds the board, so the test waits for a new card object carrying today's
        // start date.
        fixture.until(() => cards().Length > 0 && cards()[0] != t && cards()[0].infos.text.Contains("Démarré le " + DateTime.Now.ToString("dd-MM-yyyy")));
        Assert.Equal(1, cards()[0].status.value);
        Assert.Equal(((Color)new Color32(197, 163, 87, 100)).ToString(), cards()[0].bkg.color.ToString());
        Assert.Equal(0, mt.cloud.getusers(login.loginowner));
        // The stored record keeps its title, creator and worker and now reads running.
        Assert.Contains("\"id\":" + affiches + ",\"owner\":" + login.loginowner + ",\"title\":\"Imprimer les affiches\",\"desc\":\"d\",\"creatorid\":" + anne + ",\"workerid\":" + anne + ",\"priority\":0,\"status\":\"running\"", fixture.get("tasks"));
    }

    [Fact]
    public void back_asks_for_the_menu()
    {
        mt.onback();
        // The test expects onback to have loaded scene "1".
        Assert.Equal("1", SceneManager.lastload);
    }
}
