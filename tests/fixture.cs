using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The server stand-in, started once on a free loopback port over a new database; each test has an owner of its own.
public static class fixture
{
    public static readonly string url;
    static readonly HttpClient http = new HttpClient();
    static int lastowner = 100;

    static fixture()
    {
        // The invariant culture keeps numbers and dates in the expected strings the same on every
        // machine.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // Port 0 lets the system pick a free port; the listener is stopped so the server can bind
        // that port.
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        url = "http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        string dir = Directory.CreateTempSubdirectory("enterprise").FullName;
        // Each run gets a new temporary folder, so prefs saved by earlier runs are never read.
        PlayerPrefs.path = Path.Combine(dir, "playerprefs.txt");
        WebApplication app = server.build(new[] { "--urls", url, "--db", Path.Combine(dir, "test.db") });
        app.StartAsync().Wait();
    }

    public static int newowner()
    {
        // Owners start at 101, and every test sees only its own rows.
        login.loginowner = Interlocked.Increment(ref lastowner);
        login.loginid = 1;
        return login.loginowner;
    }

    // Adds a row as the README's curl does; answers its id.
    public static int post(string table, string json, string update = "")
    {
        HttpResponseMessage r = http.PostAsync(url + "/" + table + update + "?owner=" + login.loginowner, new StringContent(json, Encoding.UTF8, "application/json")).Result;
        // The body is the row's id; an error answer such as "unknown table" makes int.Parse throw
        // here.
        return int.Parse(r.Content.ReadAsStringAsync().Result);
    }

    public static string get(string table)
    {
        return http.GetStringAsync(url + "/" + table + "?owner=" + login.loginowner).Result;
    }

    // Builds the scene, points its pcloud at the server and runs its first frame.
    public static GameObject scene(Func<GameObject> build)
    {
        GameObject c = build();
        // Each pcloud is pointed at the server before the first frame, so the requests of that
        // frame go there.
        foreach (GameObject g in SceneManager.GetActiveScene().allobjects())
            if (g.GetComponent<pcloud>() != null)
                g.GetComponent<pcloud>().url = url;
        Loop.RunFrame();
        return c;
    }

    public static T find<T>(string path)
    {
        return player.find(path).GetComponent<T>();
    }

    // Runs frames until cond holds; fails after a few seconds.
    public static void until(Func<bool> cond, double seconds = 6)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (!cond())
        {
            // The check comes before the frame, so a condition that never holds fails once the
            // time is up instead of looping forever.
            Assert.True(DateTime.Now < end, "timed out");
            Loop.RunFrame();
            Thread.Sleep(5);
        }
    }
}
