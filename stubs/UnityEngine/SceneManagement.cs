// Stand-in for Unity (UnityEngine.SceneManagement): scenes are lists of root objects; LoadScene reports the request.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public class Scene
    {
        public string name;
        internal List<GameObject> roots = new List<GameObject>();
        public GameObject[] GetRootGameObjects() { return roots.ToArray(); }
        // Every object of the scene, in hierarchy order.
        public IEnumerable<GameObject> allobjects()
        {
            return roots.ToArray().SelectMany(r => r.transform.allbelow()).Select(t => t.gameObject);
        }
    }

    public static class SceneManager
    {
        static Scene active = new Scene { name = "" };
        public static string lastload = "";

        public static Scene GetActiveScene() { return active; }
        // Makes a new empty scene and makes it the active one.
        public static Scene CreateScene(string name)
        {
            active = new Scene { name = name };
            return active;
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            lastload = sceneBuildIndex + (mode == LoadSceneMode.Additive ? " Additive" : "");
            Console.WriteLine("LoadScene " + lastload);
        }
    }
}
