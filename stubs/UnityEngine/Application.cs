// Stand-in for the Unity engine: Screen, Application, PlayerPrefs (kept in a file) and Debug (the console).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public struct Resolution
    {
        public int width, height, refreshRate;
    }

    public static class Screen
    {
        // The player keeps its window's size and mode across starts in the player's prefs, under Unity's keys.
        private const string WidthKey = "Screenmanager Resolution Width", HeightKey = "Screenmanager Resolution Height", FullKey = "Screenmanager Is Fullscreen mode";
        public static int width = PlayerPrefs.GetInt(WidthKey, 1280);
        public static int height = PlayerPrefs.GetInt(HeightKey, 800);
        public static float dpi = 96;
        private static bool _fullScreen = PlayerPrefs.GetInt(FullKey, 0) != 0;
        public static bool fullScreen { get { return _fullScreen; } set { _fullScreen = value; PlayerPrefs.SetInt(FullKey, value ? 1 : 0); PlayerPrefs.Save(); } }
        public static bool showCursor = true;
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
        /// <summary>The display's modes, the largest last (the display is 1280x800).</summary>
        public static Resolution[] resolutions { get { return new[] { new Resolution { width = 1024, height = 768, refreshRate = 60 }, new Resolution { width = 1280, height = 800, refreshRate = 60 } }; } }
        public static void SetResolution(int w, int h, bool full)
        {
            width = w;
            height = h;
            PlayerPrefs.SetInt(WidthKey, w);
            PlayerPrefs.SetInt(HeightKey, h);
            fullScreen = full;
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4, WindowsWebPlayer = 5,
        WindowsEditor = 7, IPhonePlayer = 8, XBOX360 = 10, PS3 = 9, Android = 11, LinuxPlayer = 13, FlashPlayer = 15,
        MetroPlayerX86 = 18, MetroPlayerX64 = 19, MetroPlayerARM = 20, WP8Player = 21
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, Unknown, Hungarian = Hugarian
    }

    public static class Application
    {
        public static RuntimePlatform platform = RuntimePlatform.WindowsPlayer;
        public static SystemLanguage systemLanguage = SystemLanguage.English;
        public static string loadedLevelName { get; internal set; }
        /// <summary>
        /// Always true here; in Unity this is false in the editor outside play mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        public static string dataPath { get { return Resources.Root; } }
        public static string persistentDataPath
        {
            get
            {
                // Uses GAME_DATA_DIR, else a player-data folder under the current folder, created
                // if missing, in place of Unity's per-product folder.
                string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Directory.GetCurrentDirectory(), "player-data");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>Set once the program asked to quit (and did not cancel it).</summary>
        public static bool quitRequested { get; private set; }
        private static bool _cancelled;

        /// <summary>
        /// Unlike a Unity player, which exits after OnApplicationQuit, this only sends that message
        /// to each object and records the outcome in quitRequested; the process keeps running.
        /// </summary>
        public static void Quit()
        {
            _cancelled = false;
            foreach (GameObject go in GameObject.All()) go.SendMessage("OnApplicationQuit");
            quitRequested = !_cancelled;
        }
        public static void CancelQuit() { _cancelled = true; }
        /// <summary>
        /// Only logs the address, whereas Unity opens it in the browser.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL " + url); }
        /// <summary>The web page that the player runs in (a stand-in's), if any: it gets each ExternalCall.</summary>
        public static Action<string, object[]> webPage;
        public static void ExternalCall(string function, params object[] args)
        {
            if (webPage != null) { webPage(function, args); return; }
            Debug.Log("Application.ExternalCall " + function + "(" + string.Join(", ", args.Select(a => Convert.ToString(a))) + ")");
        }
        public static void LoadLevel(string name) { PlayerLoop.LoadLevel(name); }
        /// <summary>
        /// Loads the level at once and returns an operation that is already done, whereas Unity
        /// loads over later frames with isDone false until then.
        /// </summary>
        public static AsyncOperation LoadLevelAsync(string name)
        {
            PlayerLoop.LoadLevel(name);
            return new AsyncOperation { isDone = true };
        }
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return Environment.MachineName; } }
        public static string deviceUniqueIdentifier { get { return Environment.MachineName + "-" + Environment.UserName; } }
        public static string graphicsDeviceName { get { return "none"; } }
        public static string graphicsDeviceVersion { get { return "none"; } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, string> _values;
        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        private static Dictionary<string, string> Values
        {
            get
            {
                if (_values != null) return _values;
                _values = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                {
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab > 0) _values[Uri.UnescapeDataString(line.Substring(0, tab))] = Uri.UnescapeDataString(line.Substring(tab + 1));
                    }
                }
                return _values;
            }
        }

        /// <summary>Forgets what was read, so that the next call reads the file again (a new start of the player).</summary>
        public static void Reload() { _values = null; }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string def) { string v; return Values.TryGetValue(key, out v) ? v : def; }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int def) { int i; return int.TryParse(GetString(key, null), out i) ? i : def; }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float def)
        {
            float f;
            return float.TryParse(GetString(key, null), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out f) ? f : def;
        }
        public static void SetString(string key, string value) { Values[key] = value ?? ""; }
        public static void SetInt(string key, int value) { Values[key] = value.ToString(); }
        public static void SetFloat(string key, float value) { Values[key] = value.ToString(System.Globalization.CultureInfo.InvariantCulture); }
        /// <summary>
        /// Nothing reaches the file until this is called, whereas Unity also writes the prefs when
        /// the application quits.
        /// </summary>
        public static void Save()
        {
            File.WriteAllLines(FilePath, Values.Select(kv => Uri.EscapeDataString(kv.Key) + "\t" + Uri.EscapeDataString(kv.Value)));
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogException(Exception e) { Console.WriteLine("Exception: " + e); }
    }
}
