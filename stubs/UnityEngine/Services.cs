// Stand-in for the engine's services (UnityEngine): PlayerPrefs kept in a file, Resources read from
// Resources/NAME.txt beside the program, Debug, Application, Screen, QualitySettings, Input, attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine {
    /// <summary>
    /// Kept in a plain file: the PLAYERPREFS_FILE environment variable names it, else playerprefs.txt
    /// beside the program. One entry a line: kind, key and value separated by tabs, escaped.
    /// </summary>
    public static class PlayerPrefs {
        static Dictionary<string, string> values;
        static string filePath;

        public static string FilePath {
            get { return filePath ?? Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? Path.Combine(AppContext.BaseDirectory, "playerprefs.txt"); }
            set { filePath = value; values = null; }
        }

        static Dictionary<string, string> Values {
            get {
                if (values != null) return values;
                values = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                    foreach (var line in File.ReadAllLines(FilePath)) {
                        int tab = line.IndexOf('\t');
                        if (tab > 0) values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
                    }
                return values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && int.TryParse(v, out int i) ? i : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetInt(string key, int value) { Set(key, value.ToString()); }
        public static void SetString(string key, string value) { Set(key, value ?? string.Empty); }

        /// <summary>
        /// Every set writes the whole file at once in this stub, while Unity keeps changes in
        /// memory until Save or a normal quit.
        /// </summary>
        static void Set(string key, string value) { Values[key] = value; Save(); }

        public static void Save() {
            var sb = new StringBuilder();
            foreach (var pair in Values) sb.Append(Escape(pair.Key)).Append('\t').Append(Escape(pair.Value)).Append('\n');
            string dir = Path.GetDirectoryName(Path.GetFullPath(FilePath));
            Directory.CreateDirectory(dir);
            File.WriteAllText(FilePath, sb.ToString());
        }

        /// <summary>Forgets what was read, so the next access reads the file again (a relaunch).</summary>
        internal static void Unload() { values = null; }

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        static string Unescape(string s) {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++) {
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i];
                sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return sb.ToString();
        }
    }

    public class TextAsset : Object {
        public string text { get; }
        public TextAsset(string text) { this.text = text; }
    }

    public static class Resources {
        public static string Folder = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object {
            string file = Path.Combine(Folder, path + ".txt");
            // Only a TextAsset from a .txt file loads in this stub, and any other type gives null,
            // while Unity loads many kinds of asset.
            if (typeof(T) == typeof(TextAsset) && File.Exists(file)) return (T)(Object)new TextAsset(File.ReadAllText(file)) { name = path };
            return null;
        }
        public static void UnloadUnusedAssets() { }
    }

    public static class Debug {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application {
        public static int targetFrameRate = -1;
        public static string identifier = "com.example.arena";
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static readonly List<string> OpenedUrls = new List<string>();

        public static void OpenURL(string url) {
            // The URL is only recorded and printed here, while Unity opens it in the system
            // browser.
            OpenedUrls.Add(url);
            Console.WriteLine("[open url] " + url);
        }
        public static void Quit() {
            Console.WriteLine("[application] quit");
            // Quitting here only raises a flag for the loop, while Unity closes the player.
            EngineLoop.QuitRequested = true;
        }
    }

    public static class Screen {
        public static int width = 1920;
        public static int height = 1080;
        /// <summary>
        /// This is always the whole screen here, while Unity gives a smaller area on devices with a
        /// notch or cutout.
        /// </summary>
        public static Rect safeArea => new Rect(0, 0, width, height);
    }

    public static class QualitySettings {
        public static int vSyncCount = 1;
    }

    public enum KeyCode { None, Escape, Space, Return, W, A, S, D, Mouse0, Mouse1 }

    /// <summary>The host presses a key; GetKeyDown sees it during the next frame.</summary>
    public static class Input {
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        public static void PressKey(KeyCode key) { pressed.Add(key); }
        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
        internal static void EndFrame() { pressed.Clear(); }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    public class PropertyAttribute : Attribute { }
    public sealed class TextAreaAttribute : PropertyAttribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute {
        public Type m_Type0;
        public RequireComponent(Type type) { m_Type0 = type; }
    }
}
