// Stand-in for the Unity engine (UnityEngine): time, input, player prefs, resources, application,
// screen, system info, debug log, random numbers, layers, and the attributes and enums the scripts name.
// The host sets what a device would (keys held, screen size, network reachability, resources).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class Time
    {
        internal static double t, fixedT, realT;
        internal static float dt;
        internal static bool inFixed;

        public static float time { get { return (float)t; } }
        public static float deltaTime { get { return inFixed ? fixedDeltaTime : dt; } }
        public static float fixedTime { get { return (float)fixedT; } }
        public static float fixedDeltaTime { get; set; }
        public static float maximumDeltaTime { get; set; }
        public static float timeScale { get; set; }
        public static float realtimeSinceStartup { get { return (float)realT; } }
        public static int frameCount { get; internal set; }

        static Time() { Reset(); }
        internal static void Reset()
        {
            t = fixedT = realT = 0;
            dt = 0;
            frameCount = 0;
            fixedDeltaTime = 0.02f;
            maximumDeltaTime = 1f / 3f;
            timeScale = 1f;
        }
    }

    public enum KeyCode
    {
        None, Escape, Space, Return, UpArrow, DownArrow, LeftArrow, RightArrow,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }

        // Host: a key goes down (seen by GetKeyDown in the next frame) or up.
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && held.Add(key)) down.Add(key);
            if (!pressed) held.Remove(key);
        }
        internal static void EndFrame() { down.Clear(); }
        internal static void Reset() { held.Clear(); EndFrame(); }
    }

    // Kept in memory for the life of the process.
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();

        public static bool HasKey(string key) { return prefs.ContainsKey(key); }
        public static void DeleteKey(string key) { prefs.Remove(key); }
        public static void DeleteAll() { prefs.Clear(); }
        public static int GetInt(string key, int defaultValue = 0) { object v; return prefs.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
        public static void SetInt(string key, int value) { prefs[key] = value; }
        public static float GetFloat(string key, float defaultValue = 0f) { object v; return prefs.TryGetValue(key, out v) && v is float ? (float)v : defaultValue; }
        public static void SetFloat(string key, float value) { prefs[key] = value; }
    }

    // An in-memory table of named assets that the host fills.
    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static void Add(string path, Object asset) { assets[path] = asset; }
        public static Object Load(string path) { Object o; return assets.TryGetValue(path, out o) ? o : null; }
        public static T Load<T>(string path) where T : Object { return Load(path) as T; }
    }

    public enum RuntimePlatform
    {
        OSXEditor, OSXPlayer, WindowsPlayer, OSXWebPlayer, WindowsWebPlayer, WindowsEditor,
        IPhonePlayer, Android, LinuxPlayer,
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        /// <summary>
        /// Always LinuxPlayer and never the editor here, unlike Unity, which reports the platform
        /// the player runs on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static bool isEditor { get { return false; } }
        // This machine is offline; a test may say otherwise.
        public static NetworkReachability internetReachability { get; set; }
        public static int targetFrameRate { get; set; }
        /// <summary>
        /// Always "Main", unlike Unity, which gives the name of the level last loaded.
        /// </summary>
        public static string loadedLevelName { get { return "Main"; } }

        static Application() { targetFrameRate = -1; }

        /// <summary>
        /// This method and Quit below only write a log line, unlike Unity, which opens the link or
        /// closes the player; the tests read these log lines.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
        public static void Quit() { Debug.Log("Application.Quit"); }
        /// <summary>
        /// Writes no file and only logs the size the shot would have: superSize 2 on 1280x720 gives
        /// 2560x1440, and 0 or less counts as 1.
        /// </summary>
        public static void CaptureScreenshot(string filename, int superSize = 0)
        {
            int m = Math.Max(1, superSize);
            Debug.Log(string.Format("CaptureScreenshot: {0} {1}x{2}", filename, Screen.width * m, Screen.height * m));
        }
    }

    public static class Screen
    {
        public static int width { get; set; }
        public static int height { get; set; }
        static Screen() { width = 1280; height = 720; }
    }

    public static class SystemInfo
    {
        static string Read(string path, string fallback)
        {
            try { return File.Exists(path) ? File.ReadAllText(path).Trim() : fallback; }
            catch (IOException) { return fallback; }
        }
        public static string deviceModel { get { return Read("/sys/class/dmi/id/product_name", Environment.MachineName); } }
        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
        public static string graphicsDeviceName { get { return "Null Device"; } }
        public static string graphicsDeviceVendor { get { return "None"; } }
        public static string graphicsDeviceVersion { get { return "NULL 1.0 [1.0]"; } }
        public static int graphicsMemorySize { get { return 0; } }
        public static int graphicsPixelFillrate { get { return -1; } }
        public static int graphicsShaderLevel { get { return 0; } }
        public static int maxTextureSize { get { return 0; } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static string processorType { get { return RuntimeInformation.ProcessArchitecture.ToString(); } }
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
    }

    public static class Random
    {
        /// <summary>
        /// Starts from a fixed seed, so every run draws the same numbers until seed is set, unlike
        /// Unity, which seeds itself at startup.
        /// </summary>
        static System.Random rng = new System.Random(0);
        public static int seed { set { rng = new System.Random(value); } }
        public static int Range(int min, int max) { return max <= min ? min : rng.Next(min, max); }
        public static float Range(float min, float max) { return min + (float)rng.NextDouble() * (max - min); }
    }

    public static class LayerMask
    {
        static readonly string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        /// <summary>
        /// Knows only the names in this list, and any other gives -1, unlike Unity, which also
        /// knows layers the project defines.
        /// </summary>
        public static int NameToLayer(string layerName) { return Array.IndexOf(builtIn, layerName); }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
    public enum LightShadows { None, Hard, Soft }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
}
