// Stand-in for the Unity engine (not rebuilt here): Application, Screen and their enums; paths under $HOME as Unity uses on Linux.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
    }

    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Application
    {
        const string companyName = "DefaultCompany";
        const string productName = "DiceRoller";

        static string Home { get { return Environment.GetEnvironmentVariable("HOME") ?? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile); } }

        /// <summary>
        /// In this stub this is fixed to LinuxPlayer, whereas Unity reports the platform the player
        /// actually runs on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static string dataPath { get { return Path.Combine(Home, ".local", "share", productName, "Data"); } }
        public static string persistentDataPath { get { return Path.Combine(Home, ".config", "unity3d", companyName, productName); } }

        /// <summary>
        /// This stub only logs the URL, whereas Unity opens it with the system's default handler.
        /// </summary>
        public static void OpenURL(string url) { EngineHost.Log("OpenURL: " + url); }

        /// <summary>
        /// This stub only logs and sets a flag on EngineHost, whereas Unity closes the running
        /// player.
        /// </summary>
        public static void Quit()
        {
            EngineHost.Log("Quit");
            EngineHost.quitRequested = true;
        }
    }

    public static class Screen
    {
        static int m_Width = 1920, m_Height = 1080;

        public static int width { get { return m_Width; } }
        public static int height { get { return m_Height; } }
        public static Rect safeArea { get { return new Rect(0f, 0f, m_Width, m_Height); } }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        static ScreenOrientation m_Orientation = ScreenOrientation.LandscapeLeft;
        // The device turns the screen; here a change is logged with the orientations it may turn to.
        public static ScreenOrientation orientation
        {
            get { return m_Orientation; }
            set
            {
                m_Orientation = value;
                EngineHost.Log("Screen orientation: " + value + " (may turn to:" + (autorotateToPortrait ? " Portrait" : "") + (autorotateToPortraitUpsideDown ? " PortraitUpsideDown" : "")
                    + (autorotateToLandscapeLeft ? " LandscapeLeft" : "") + (autorotateToLandscapeRight ? " LandscapeRight" : "") + ")");
            }
        }
        public static bool autorotateToPortrait { get; set; } = true;
        public static bool autorotateToPortraitUpsideDown { get; set; } = true;
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;


        internal static void Reset()
        {
            m_Width = 1920; m_Height = 1080; sleepTimeout = SleepTimeout.SystemSetting;
            m_Orientation = ScreenOrientation.LandscapeLeft;
            autorotateToPortrait = autorotateToPortraitUpsideDown = autorotateToLandscapeLeft = autorotateToLandscapeRight = true;
        }
    }
}
