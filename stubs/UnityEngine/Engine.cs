// Stand-in for Unity (UnityEngine): the frame, and the small value types and services that the scripts use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Loop
    {
        // One frame: Start for each active component not yet started, Update on every active one, then the coroutines.
        public static void RunFrame()
        {
            List<MonoBehaviour> all = SceneManager.GetActiveScene().allobjects()
                .Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(m => m.enabled).ToList();
            foreach (MonoBehaviour m in all)
                if (!m.started && m) { m.started = true; m.call("Start"); }
            foreach (MonoBehaviour m in all)
                if (m) m.call("Update");
            foreach (MonoBehaviour m in all)
                foreach (IEnumerator c in m.coroutines.ToArray())
                {
                    object y = c.Current;
                    bool ready = y is WaitUntil w ? w.predicate() : !(y is AsyncOperation op) || op.isDone;
                    if (ready && m && !c.MoveNext()) m.coroutines.Remove(c);
                }
        }
    }

    public class YieldInstruction { }
    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Every operation counts as done at once in this stub, unlike Unity, where isDone turns
        /// true only when the operation finishes.
        /// </summary>
        public virtual bool isDone { get { return true; } }
    }
    public class WaitUntil : YieldInstruction
    {
        internal Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "RGBA({0:0.000}, {1:0.000}, {2:0.000}, {3:0.000})", r, g, b, a); }
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static implicit operator Color(Color32 c) { return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f); }
    }

    public static class Mathf
    {
        public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
        public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
    }

    public class Canvas : Behaviour { }

    public enum TouchPhase { Began, Moved }
    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }
    public static class Input
    {
        /// <summary>
        /// There are no touches unless code assigns this array, unlike Unity, where touches reflect
        /// the device.
        /// </summary>
        public static Touch[] touches = new Touch[0];
        public static int touchCount { get { return touches.Length; } }
    }

    public enum ScreenOrientation { Portrait = 1, LandscapeLeft = 3, LandscapeRight = 4 }
    public static class Screen
    {
        /// <summary>
        /// A settable field fixed at LandscapeLeft here; Unity reports the device's orientation.
        /// </summary>
        public static ScreenOrientation orientation = ScreenOrientation.LandscapeLeft;
    }

    // Values kept in a file (one key=value a line), so that they last from one run to the next.
    public static class PlayerPrefs
    {
        /// <summary>
        /// Values go to a key=value text file at this path, unlike Unity, which keeps PlayerPrefs
        /// in a platform store.
        /// </summary>
        public static string path = "playerprefs.txt";
        static Dictionary<string, string> read()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            if (File.Exists(path))
                foreach (string l in File.ReadAllLines(path))
                    if (l.Contains('=')) d[l.Substring(0, l.LastIndexOf('='))] = l.Substring(l.LastIndexOf('=') + 1);
            return d;
        }
        public static float GetFloat(string key, float defaultValue)
        {
            return read().TryGetValue(key, out string v) ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        }
        public static void SetFloat(string key, float value)
        {
            Dictionary<string, string> d = read();
            d[key] = value.ToString(CultureInfo.InvariantCulture);
            File.WriteAllLines(path, d.Select(kv => kv.Key + "=" + kv.Value));
        }
    }

    public static class Debug
    {
        public static void LogError(object message) { Console.Error.WriteLine(message); }
    }
}
