// Stands in for the Unity engine: Application, Screen and SystemInfo as an Android phone has them.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor,
        OSXPlayer,
        WindowsEditor,
        IPhonePlayer,
        Android
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaLocalAreaNetwork
    }

    public static class Application
    {
        public static RuntimePlatform platform
        {
            get { return RuntimePlatform.Android; }
        }

        /// <summary>The package name; the game's own Android plugins live under it.</summary>
        public static string bundleIdentifier
        {
            get { return "com.unity3d.birdmatch"; }
        }

        /// <summary>Where saved data goes: the folder named by GAME_DATA_DIR, else save/ under the working folder.</summary>
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                return string.IsNullOrEmpty(dir) ? Path.Combine(Directory.GetCurrentDirectory(), "save") : dir;
            }
        }

        /// <summary>The program's folder, which holds the shipped data.</summary>
        public static string dataPath
        {
            get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); }
        }

        public static string streamingAssetsPath
        {
            get { return dataPath + "/StreamingAssets"; }
        }

        /// <summary>The phone is on a local network (the game's server stand-in runs in the process).</summary>
        public static NetworkReachability internetReachability
        {
            get { return NetworkReachability.ReachableViaLocalAreaNetwork; }
        }

        public static bool runInBackground { get; set; }

        /// <summary>No browser here: the address is logged.</summary>
        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL " + url);
        }

        /// <summary>The host runs until its input ends: the request to stop is logged.</summary>
        public static void Quit()
        {
            Debug.Log("Application.Quit");
        }
    }

    public static class Screen
    {
        public static int width
        {
            get { return 720; }
        }

        public static int height
        {
            get { return 1280; }
        }
    }

    /// <summary>A mid-range phone: 2 GB of memory, OpenGL ES 3.0 shaders.</summary>
    public static class SystemInfo
    {
        public static int systemMemorySize
        {
            get { return 2048; }
        }

        public static int graphicsShaderLevel
        {
            get { return 35; }
        }
    }
}
