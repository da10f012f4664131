// Stand-in for the engine's platform bridges (UnityEngine): the Android Java bridge, enough for a toast
// whose text is printed when it is shown, and the platform leaderboard (Social), which keeps the best
// score a board and prints what the device would show.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public class AndroidJavaObject {
        protected readonly string className;
        readonly object[] args;
        public static readonly List<string> Toasts = new List<string>();

        public AndroidJavaObject(string className, params object[] args) { this.className = className; this.args = args; }

        /// <summary>
        /// Nothing runs in Java: the result is a new proxy named after the call.
        /// </summary>
        public T Call<T>(string method, params object[] callArgs) => (T)(object)new AndroidJavaObject(className + "." + method, callArgs);
        /// <summary>
        /// Every call other than a toast's show does nothing, while the real bridge runs the Java
        /// method.
        /// </summary>
        public void Call(string method, params object[] callArgs) {
            if (method == "show" && className.EndsWith("makeText") && args.Length > 1 && args[1] is AndroidJavaObject text) {
                string s = text.args.Length > 0 ? Convert.ToString(text.args[0]) : string.Empty;
                Toasts.Add(s);
                Console.WriteLine("[toast] " + s);
            }
        }
        public T GetStatic<T>(string field) => typeof(T) == typeof(int) ? default : (T)(object)new AndroidJavaObject(className + "." + field);
        public T CallStatic<T>(string method, params object[] callArgs) => (T)(object)new AndroidJavaObject(className + "." + method, callArgs);
    }

    public class AndroidJavaClass : AndroidJavaObject {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public interface ILocalUser {
        bool authenticated { get; }
        string userName { get; }
        void Authenticate(Action<bool> callback);
    }

    public static class Social {
        class LocalUser : ILocalUser {
            public bool authenticated { get; private set; }
            public string userName => "Player";
            public void Authenticate(Action<bool> callback) {
                authenticated = true;
                Console.WriteLine("[leaderboard] signed in");
                callback?.Invoke(true);
            }
        }

        public static readonly ILocalUser localUser = new LocalUser();
        public static readonly Dictionary<string, long> Scores = new Dictionary<string, long>();

        public static void ReportScore(long score, string board, Action<bool> callback) {
            if (!localUser.authenticated) { callback?.Invoke(false); return; }
            if (!Scores.TryGetValue(board, out long best) || score > best) Scores[board] = score;
            Console.WriteLine("[leaderboard] " + board + " <- " + score);
            callback?.Invoke(true);
        }

        public static void ShowLeaderboardUI() {
            Console.WriteLine("[leaderboard] showing " + Scores.Count + " boards");
            foreach (var pair in Scores) Console.WriteLine("[leaderboard] " + pair.Key + ": " + pair.Value);
        }
    }
}
