// Stand-in for the Unity engine (not rebuilt here): Debug writes to standard error and to EngineHost.Logged.

namespace UnityEngine
{
    public static class Debug
    {
        static string Text(object message) { return message == null ? "Null" : message.ToString(); }

        public static void Log(object message) { EngineHost.Log(Text(message)); }
        public static void LogError(object message) { EngineHost.Log("Error: " + Text(message)); }
    }
}
