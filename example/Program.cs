// The player: builds one screen's scene, runs its frames and takes a user's actions, one a line, from standard input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class player
{
    public static void Main(string[] args)
    {
        // Needs scene, server URL, owner and user id; with fewer, the usage goes to standard error
        // and the process exits with code 2.
        if (args.Length < 4)
        {
            Console.Error.WriteLine("usage: <scene> <server url> <owner> <user id>");
            Environment.Exit(2);
        }
        GameObject root = scenes.build(args[0]);
        login.loginowner = int.Parse(args[2]);
        login.loginid = int.Parse(args[3]);
        // Each pcloud in the freshly built scene gets the URL before the first frame runs any
        // Start.
        foreach (GameObject g in SceneManager.GetActiveScene().allobjects())
            if (g.GetComponent<pcloud>() != null)
                g.GetComponent<pcloud>().url = args[1];
        Loop.RunFrame();
        string line;
        // One action per line, then one frame, even after a failed action, so listeners and
        // coroutines advance; end of input ends the program.
        while ((line = Console.ReadLine()) != null)
        {
            try
            {
                act(line.Trim());
            }
            catch (Exception e)
            {
                // Exceptions from methods called through reflection in press arrive wrapped, so
                // the inner message is shown when there is one.
                Console.WriteLine("! " + (e.InnerException ?? e).Message);
            }
            Loop.RunFrame();
        }
    }

    /// <summary>
    /// Forms: wait S, print, value Type.field, object.method [arg], object value. The last dot of
    /// the first word splits object from method: "a.b.onadd 30" calls onadd(30) on object a.b.
    /// </summary>
    public static void act(string line)
    {
        if (line.Length == 0)
            return;
        string head = line.Split(' ')[0];
        string rest = line.Substring(head.Length).Trim();
        if (head == "wait")
            scenes.wait(double.Parse(rest, CultureInfo.InvariantCulture));
        else if (head == "print")
            print();
        else if (head == "value")
        {
            int dot = rest.LastIndexOf('.');
            // The type is looked up by name in pcloud's assembly and the field is read as static:
            // "login.loginid" prints the user id given as argument.
            Type t = typeof(pcloud).Assembly.GetType(rest.Substring(0, dot));
            Console.WriteLine(rest + " = " + t.GetField(rest.Substring(dot + 1)).GetValue(null));
        }
        else if (head.Contains('.'))
            press(find(head.Substring(0, head.LastIndexOf('.'))), head.Substring(head.LastIndexOf('.') + 1), rest);
        else
            set(find(head), rest);
    }

    // A name, name#k (k-th of that name in hierarchy order) or a path a/b.
    public static GameObject find(string path)
    {
        IEnumerable<GameObject> among = SceneManager.GetActiveScene().allobjects();
        GameObject g = null;
        // The first part is sought among all the scene's objects, each later part among the direct
        // children of the previous match.
        foreach (string part in path.Split('/'))
        {
            string[] nk = part.Split('#');
            int k = nk.Length > 1 ? int.Parse(nk[1]) : 1;
            // Active objects win, and inactive ones count only when none of that name is active,
            // so k, 1-based, matches print's numbering for a bare name; a k past the count throws.
            List<GameObject> l = among.Where(x => x.name == nk[0] && x.activeInHierarchy).ToList();
            if (l.Count == 0)
                l = among.Where(x => x.name == nk[0]).ToList();
            if (l.Count < k)
                throw new ArgumentException("pas d'objet " + part);
            g = l[k - 1];
            // Lazy and bound to g, but the next part reads it before g is reassigned, so it lists
            // this match's children.
            among = Enumerable.Range(0, g.transform.childCount).Select(i => g.transform.GetChild(i).gameObject);
        }
        return g;
    }

    static void set(GameObject g, string value)
    {
        // The first matching type in this order takes the value; a toggle takes true or false, a
        // dropdown its option index.
        if (g.GetComponent<TMP_InputField>() != null) g.GetComponent<TMP_InputField>().text = value;
        else if (g.GetComponent<InputField>() != null) g.GetComponent<InputField>().text = value;
        else if (g.GetComponent<Toggle>() != null) g.GetComponent<Toggle>().isOn = bool.Parse(value);
        else if (g.GetComponent<TMP_Dropdown>() != null) g.GetComponent<TMP_Dropdown>().value = int.Parse(value);
        else if (g.GetComponent<Dropdown>() != null) g.GetComponent<Dropdown>().value = int.Parse(value);
        else throw new ArgumentException(g.name + " ne prend pas de valeur");
    }

    static void press(GameObject g, string method, string arg)
    {
        foreach (Component c in g.GetComponents<Component>())
        {
            // The first component, in GetComponents order, that has a public method of that name
            // is called; the method must take one parameter when arg is given and none otherwise.
            MethodInfo m = c.GetType().GetMethods().FirstOrDefault(x => x.Name == method && x.GetParameters().Length == (arg.Length > 0 ? 1 : 0));
            if (m == null)
                continue;
            // arg is parsed when the parameter is an int and is passed as text otherwise.
            object[] a = arg.Length == 0 ? null : new object[] { m.GetParameters()[0].ParameterType == typeof(int) ? int.Parse(arg) : arg };
            m.Invoke(c, a);
            return;
        }
        throw new ArgumentException(g.name + " n'a pas de " + method);
    }

    public static void print()
    {
        List<GameObject> act = SceneManager.GetActiveScene().allobjects().Where(x => x.activeInHierarchy).ToList();
        foreach (GameObject g in act)
        {
            int depth = 0;
            for (Transform t = g.transform.parent; t != null; t = t.parent) depth++;
            string indent = new string(' ', depth * 2);
            // #k is shown only when several active objects share the name; k is the object's
            // 1-based rank among them.
            List<GameObject> same = act.Where(x => x.name == g.name).ToList();
            string s = indent + g.name + (same.Count > 1 ? "#" + (same.IndexOf(g) + 1) : "");
            foreach (Component c in g.GetComponents<Component>())
            {
                if (c is Text tx) s += " \"" + tx.text + "\"";
                if (c is TMP_Text tt) s += " \"" + tt.text + "\"";
                if (c is InputField i) s += " [" + i.text + "]";
                if (c is TMP_InputField ti) s += " [" + ti.text + "]";
                if (c is Toggle to) s += " isOn=" + to.isOn;
                if (c is Dropdown d) s += " value=" + d.value + " (" + string.Join(" | ", d.options.Select(o => o.text)) + ")";
                if (c is TMP_Dropdown td) s += " value=" + td.value + " (" + string.Join(" | ", td.options.Select(o => o.text)) + ")";
                if (c is Image im) s += " " + im.color;
            }
            // Later lines of multi-line texts are indented four spaces past the object; carriage
            // returns are dropped.
            Console.WriteLine(s.Replace("\r", "").Replace("\n", "\n" + indent + "    "));
        }
    }
}
