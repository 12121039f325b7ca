using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class cloud
{
    /// <summary>
    /// A new scene per call keeps objects from earlier tests out of the active scene; a null url
    /// means the fixture's server.
    /// </summary>
    static pcloud make(string url = null)
    {
        SceneManager.CreateScene("cloud");
        pcloud c = new GameObject("pcloud").AddComponent<pcloud>();
        c.url = url ?? fixture.url;
        return c;
    }

    // Sends a request and runs frames until its answer; an error comes back as "error: …".
    static string call(pcloud c, Func<int> send)
    {
        string answer = null;
        pcloud._OnSuccess ok = s => answer = s;
        pcloud._OnError err = s => answer = "error: " + s;
        c.OnSuccess += ok;
        c.OnError += err;
        Assert.Equal(0, send());
        fixture.until(() => answer != null);
        // The handlers are unhooked once an answer is in, so a later call on the same pcloud does
        // not also write into this call's answer.
        c.OnSuccess -= ok;
        c.OnError -= err;
        return answer;
    }

    [Fact]
    public void get_returns_the_owners_rows_that_match_where()
    {
        fixture.newowner();
        int a = fixture.post("reserves", "{\"showid\":1,\"types\":\"1\"}");
        fixture.post("reserves", "{\"showid\":2,\"types\":\"2\"}");
        int c3 = fixture.post("reserves", "{\"showid\":3,\"types\":\"3\"}");
        int owner = login.loginowner;
        // The second owner also has a row with showid 1; it must not come back, since the server
        // filters every read by owner.
        fixture.newowner();
        fixture.post("reserves", "{\"showid\":1,\"types\":\"4\"}");
        pcloud c = make();
        c.parsereserves(call(c, () => c.getreserves2("showid IN (1,3)", owner, true)));
        Assert.Equal(new[] { a, c3 }, c.p_reserves.ConvertAll(r => r.id));
        // An unclosed IN list is invalid SQL, so the server answers 400 and pcloud reports it
        // through OnError.
        Assert.StartsWith("error: HTTP/1.1 400", call(c, () => c.getreserves2("showid IN (", owner, true)));
    }

    [Fact]
    public void deleted_calendar_events_and_tasks_are_left_out()
    {
        int owner = fixture.newowner();
        fixture.post("calendars", "{\"desc\":\"Répétition\",\"dt\":\"2026-12-12T10:00:00\",\"duration\":60}");
        fixture.post("calendars", "{\"desc\":\"\",\"dt\":\"2026-12-13T10:00:00\"}");
        fixture.post("tasks", "{\"title\":\"\",\"desc\":\"effacée\"}");
        fixture.post("tasks", "{\"title\":\"Affiches\"}");
        pcloud c = make();
        // An empty desc marks a deleted event and an empty title a deleted task; with false they
        // are left out.
        c.parsecalendars(call(c, () => c.getcalendar(owner, false)));
        c.parsetasks(call(c, () => c.gettasks(owner, false)));
        Assert.Equal("Répétition", Assert.Single(c.p_calendars).desc);
        Assert.Equal(new DateTime(2026, 12, 12, 10, 0, 0), c.p_calendars[0].dt);
        Assert.Equal("Affiches", Assert.Single(c.p_tasks).title);
        // With true the deleted task is returned as well.
        c.parsetasks(call(c, () => c.gettasks(owner, true)));
        Assert.Equal(2, c.p_tasks.Count);
    }

    [Fact]
    public void add_then_update_a_task()
    {
        int owner = fixture.newowner();
        pcloud c = make();
        pcloud.p_task t = new pcloud.p_task { title = "Affiches", desc = "A3", status = "", creatorid = 1, workerid = 2 };
        call(c, () => c.addtask(t, owner));
        Assert.True(t.id > 0);
        Assert.True(DateTime.Now - t.dtcreation < TimeSpan.FromMinutes(1));
        t.status = "running";
        call(c, () => c.updatetask(t, owner));
        c.parsetasks(call(c, () => c.gettasks(owner, false)));
        pcloud.p_task back = c.p_tasks[c.gettaskposfromid(t.id)];
        Assert.Equal("running", back.status);
        Assert.Equal(2, back.workerid);
        // The value read back goes through ToLocalTime before it is compared with the local
        // creation time set by addtask.
        Assert.Equal(t.dtcreation, back.dtcreation.ToLocalTime());
    }

    [Fact]
    public void one_request_at_a_time_and_errors_when_no_server_answers()
    {
        pcloud c = make();
        Assert.Equal(0, c.getusers(fixture.newowner()));
        // getusers is still running, so getrooms on the same pcloud is refused with -1 until the
        // first answer is in.
        Assert.Equal(-1, c.getrooms(login.loginowner, false));
        fixture.until(() => c.getrooms(login.loginowner, false) == 0);
        // Nothing listens on loopback port 1, so the request fails to connect and comes back
        // through OnError.
        pcloud dead = make("http://127.0.0.1:1");
        Assert.StartsWith("error: Cannot connect", call(dead, () => dead.getshows(1, false)));
    }
}
