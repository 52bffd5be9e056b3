// Stand-in for the Unity engine (not rebuilt here): Resources returns what the start registered; SceneManager loads registered scene builders.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        static List<KeyValuePair<string, Object>> entries = new List<KeyValuePair<string, Object>>();

        public static void Register(string path, Object obj) { entries.Add(new KeyValuePair<string, Object>(path, obj)); }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            List<T> list = new List<T>();
            foreach (KeyValuePair<string, Object> e in entries)
                if (e.Key == path && e.Value is T t) list.Add(t);
            return list.ToArray();
        }

        internal static void Clear() { entries.Clear(); }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) { EngineHost.pendingScene = sceneName; }
    }
}
