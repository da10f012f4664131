// Stand-in for the engine's player loop (UnityEngine): object registry, lifecycle messages, coroutines
// and the frame order Start, physics, Update, coroutines, packages, LateUpdate, OnGUI, end of frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
    public static class EngineLoop {
        /// <summary>
        /// Each frame here lasts exactly 1/60 s of unscaled time (see Time.Advance), while in Unity
        /// the frame time follows the real frame rate and varies.
        /// </summary>
        public const int FramesPerSecond = 60;

        /// <summary>Raised once a frame after Update and coroutines, before LateUpdate.</summary>
        public static event Action PackagesUpdate;
        /// <summary>Raised by Reset before the objects are destroyed, so static stand-ins can clear.</summary>
        public static event Action Resetting;

        public static bool QuitRequested { get; internal set; }
        /// <summary>Every exception a script threw; the engine logs them and goes on.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly List<Behaviour> pendingStart = new List<Behaviour>();
        static readonly List<Coroutine> endOfFrame = new List<Coroutine>();
        static int loadDepth, nextIndex;

        /// <summary>While a scene is being built, Awake and OnEnable wait until EndScene.</summary>
        public static void BeginScene() { loadDepth++; }
        public static void EndScene() {
            if (--loadDepth > 0) return;
            foreach (var go in objects.ToArray())
                if (go.activeInHierarchy) foreach (var c in go.components.ToArray()) Wake(c as Behaviour);
        }

        public static void Step(float seconds) {
            int frames = (int)Math.Round(seconds * FramesPerSecond);
            for (int i = 0; i < frames && !QuitRequested; i++) RunFrame();
        }

        public static void RunFrame() {
            Time.Advance(1f / FramesPerSecond);
            for (int pass = 0; pass < 8 && pendingStart.Count > 0; pass++) {
                foreach (var b in pendingStart.ToArray()) {
                    if (b.destroyed) { pendingStart.Remove(b); continue; }
                    if (!b.enabledField || !b.gameObject.activeInHierarchy) continue;
                    pendingStart.Remove(b);
                    b.started = true;
                    Send(b, "Start");
                }
            }
            // Physics steps once a frame by that frame's deltaTime, and no FixedUpdate message is
            // sent, unlike Unity, which runs FixedUpdate and the physics step on a fixed timestep,
            // zero or more times a frame.
            Physics2D.Simulate(Time.deltaTime);
            Each("Update");
            ResumeCoroutines(false);
            Guard(() => PackagesUpdate?.Invoke());
            Each("LateUpdate");
            GUI.BeginFrame();
            // OnGUI is sent once a frame here, while Unity calls it once per GUI event, so several
            // times in a frame (layout, repaint and any input events).
            Each("OnGUI");
            GUI.EndFrame();
            ResumeCoroutines(true);
            Input.EndFrame();
        }

        /// <summary>The host sends the app to the background for that long, then brings it back.</summary>
        public static void Pause(float seconds) {
            // Only OnApplicationPause is sent around the background period, while Unity also sends
            // OnApplicationFocus when the app loses and regains focus.
            Broadcast("OnApplicationPause", true);
            Time.AddRealtime(seconds);
            Broadcast("OnApplicationPause", false);
        }

        /// <summary>Destroys every object and resets time, for a fresh scene in the same process.</summary>
        public static void Reset() {
            Guard(() => Resetting?.Invoke());
            foreach (var go in objects.ToArray()) if (go.transform.parentTransform == null) DestroyObject(go);
            objects.Clear(); behaviours.Clear(); pendingStart.Clear(); endOfFrame.Clear();
            Exceptions.Clear();
            Application.OpenedUrls.Clear();
            AndroidJavaObject.Toasts.Clear();
            Social.Scores.Clear();
            QuitRequested = false;
            loadDepth = 0;
            Time.Reset();
            Input.EndFrame();
            PlayerPrefs.Unload();
        }

        public static IEnumerable<GameObject> Objects => objects.ToArray();

        internal static void Created(GameObject go) { go.creationIndex = nextIndex++; objects.Add(go); }

        internal static void ComponentAdded(Component c) {
            FillSerializedFields(c);
            if (c is Collider2D col) Physics2D.Register(col);
            if (c is Rigidbody2D rb) Physics2D.bodies.Add(rb);
            if (c is Behaviour b) {
                behaviours.Add(b);
                if (loadDepth == 0 && c.gameObject.activeInHierarchy) Wake(b);
            }
        }

        internal static void Instantiated(GameObject root) {
            var all = new List<GameObject>();
            Collect(root, all);
            foreach (var go in all) {
                Created(go);
                foreach (var c in go.components) {
                    if (c is Collider2D col) Physics2D.Register(col);
                    if (c is Rigidbody2D rb) Physics2D.bodies.Add(rb);
                    if (c is Behaviour b) behaviours.Add(b);
                }
            }
            if (loadDepth == 0 && root.activeInHierarchy) ActivationChanged(root, true);
        }

        static void Collect(GameObject go, List<GameObject> into) {
            into.Add(go);
            foreach (var child in go.transform.children) Collect(child.gameObject, into);
        }

        /// <summary>A serialized list, array or string left null is made empty, as the serializer does.</summary>
        static void FillSerializedFields(Component c) {
            foreach (var f in Object.AllFields(c.GetType())) {
                if (f.IsStatic || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute))) continue;
                if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                if (f.GetValue(c) != null) continue;
                Type t = f.FieldType;
                if (t == typeof(string)) f.SetValue(c, string.Empty);
                else if (t.IsArray) f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(t));
            }
        }

        static void Wake(Behaviour b) {
            if (b == null || b.destroyed) return;
            if (!b.awoken) {
                b.awoken = true;
                Send(b, "Awake");
                if (HasMessage(b.GetType(), "Start")) pendingStart.Add(b); else b.started = true;
            }
            if (b.enabledField && !b.enabledCalled && !b.destroyed && b.gameObject.activeInHierarchy) {
                b.enabledCalled = true;
                Send(b, "OnEnable");
            }
        }

        static void Sleep(Behaviour b) {
            if (b.enabledCalled) {
                b.enabledCalled = false;
                Send(b, "OnDisable");
            }
        }

        internal static void ActivationChanged(GameObject go, bool nowActive) {
            if (loadDepth > 0) return;
            var all = new List<GameObject>();
            Collect(go, all);
            foreach (var g in all) {
                if (g.activeInHierarchy != nowActive) continue;
                foreach (var c in g.components.ToArray()) {
                    if (!(c is Behaviour b)) continue;
                    if (nowActive) Wake(b);
                    else {
                        Sleep(b);
                        if (b is MonoBehaviour mb) mb.StopAllCoroutines();
                    }
                }
                if (!nowActive) Physics2D.Forget(g);
            }
        }

        internal static void EnabledChanged(Behaviour b) {
            if (loadDepth > 0 || !b.gameObject.activeInHierarchy) return;
            if (b.enabledField) Wake(b); else Sleep(b);
        }

        internal static void DestroyObject(Object obj) {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject go) {
                foreach (var child in go.transform.children.ToArray()) DestroyObject(child.gameObject);
                foreach (var c in go.components.ToArray()) DestroyObject(c);
                go.transform.parentTransform?.children.Remove(go.transform);
                go.destroyed = true;
                objects.Remove(go);
            } else if (obj is Component c) {
                if (c is Behaviour b) {
                    if (b.gameObject.activeInHierarchy) Sleep(b);
                    if (b is MonoBehaviour mb) mb.StopAllCoroutines();
                    if (b.awoken) Send(b, "OnDestroy");
                    behaviours.Remove(b);
                    pendingStart.Remove(b);
                }
                if (c is Collider2D col) { Physics2D.Forget(col); Physics2D.colliders.Remove(col); }
                if (c is Rigidbody2D rb) Physics2D.bodies.Remove(rb);
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            } else {
                obj.destroyed = true;
            }
        }

        // ---- messages ----
        static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo FindMessage(Type type, string name) {
            if (messageCache.TryGetValue((type, name), out var m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name) { m = mi; break; }
            return messageCache[(type, name)] = m;
        }

        static bool HasMessage(Type t, string name) => FindMessage(t, name) != null;

        internal static void Send(Behaviour b, string message, object arg = null) {
            var m = FindMessage(b.GetType(), message);
            if (m == null) return;
            Guard(() => {
                object r = m.Invoke(b, m.GetParameters().Length == 0 ? null : new[] { arg });
                if (r is IEnumerator e && b is MonoBehaviour mb) mb.StartCoroutine(e);
            });
        }

        static void Each(string message) {
            foreach (var b in behaviours.ToArray()) {
                if (b.destroyed || !b.started || !b.enabledField || !b.gameObject.activeInHierarchy) continue;
                if (FindMessage(b.GetType(), message) != null) Send(b, message);
            }
        }

        static void Broadcast(string message, object arg) {
            foreach (var b in behaviours.ToArray())
                if (!b.destroyed && b.awoken && b.gameObject.activeInHierarchy) Send(b, message, arg);
        }

        /// <summary>Runs a script call; an exception is logged and kept, and the frame goes on.</summary>
        public static void Guard(Action action) {
            try {
                action();
            } catch (Exception e) {
                if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                Exceptions.Add(e);
                Console.Error.WriteLine("Exception: " + e);
            }
        }

        // ---- coroutines ----
        static void ResumeCoroutines(bool endOfFramePass) {
            if (endOfFramePass) {
                var due = endOfFrame.ToArray();
                endOfFrame.Clear();
                foreach (var co in due) if (!co.done) { co.wait = null; co.waitKind = WaitKind.None; Advance(co); }
                return;
            }
            foreach (var b in behaviours.ToArray()) {
                if (!(b is MonoBehaviour mb) || mb.coroutines.Count == 0) continue;
                foreach (var co in mb.coroutines.ToArray()) {
                    if (co.done || co.waitKind == WaitKind.EndOfFrame || co.startedFrame == Time.frameCount) continue;
                    if (IsReady(co)) Advance(co);
                }
            }
        }

        static bool IsReady(Coroutine co) {
            switch (co.waitKind) {
                case WaitKind.Seconds: return Time.timeAsDouble + 1e-6 >= co.until;
                case WaitKind.Custom: return !((CustomYieldInstruction)co.wait).keepWaiting;
                case WaitKind.Coroutine: return ((Coroutine)co.wait).done;
                default: return true;
            }
        }

        internal static void Advance(Coroutine co) {
            while (!co.done) {
                IEnumerator top = co.stack.Peek();
                bool more = false;
                Guard(() => more = top.MoveNext());
                if (co.done) return;
                if (!more) {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { co.Finish(); return; }
                    continue;
                }
                object y = top.Current;
                co.wait = y;
                co.startedFrame = -1;
                switch (y) {
                    case null: co.waitKind = WaitKind.Frame; co.startedFrame = Time.frameCount; return;
                    case WaitForSeconds w: co.waitKind = WaitKind.Seconds; co.until = Time.timeAsDouble + w.seconds; return;
                    case WaitForEndOfFrame _: co.waitKind = WaitKind.EndOfFrame; endOfFrame.Add(co); return;
                    case CustomYieldInstruction c:
                        co.waitKind = WaitKind.Custom;
                        if (c.keepWaiting) return;
                        continue;
                    case Coroutine nested:
                        co.waitKind = WaitKind.Coroutine;
                        if (!nested.done) return;
                        continue;
                    case IEnumerator inner: co.stack.Push(inner); continue;
                    default: co.waitKind = WaitKind.Frame; co.startedFrame = Time.frameCount; return;
                }
            }
        }
    }

    internal enum WaitKind { None, Frame, Seconds, EndOfFrame, Custom, Coroutine }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal object wait;
        internal WaitKind waitKind;
        internal double until;
        internal int startedFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }
        internal void Finish() { done = true; owner.coroutines.Remove(this); }
    }

    public sealed class WaitForSeconds : YieldInstruction {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction {
        readonly double until;
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartupAsDouble + time; }
        public override bool keepWaiting => Time.realtimeSinceStartupAsDouble + 1e-6 < until;
    }

    public sealed class WaitUntil : CustomYieldInstruction {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    /// <summary>Game time advances 1/60 s a frame; real time also advances while the app is paused.</summary>
    public static class Time {
        static double gameTime, unscaled, realtime;
        public static float timeScale = 1f;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static double timeAsDouble => gameTime;
        public static float unscaledTime => (float)unscaled;
        public static float realtimeSinceStartup => (float)realtime;
        public static double realtimeSinceStartupAsDouble => realtime;
        public static int frameCount { get; private set; }

        internal static void Advance(float dt) {
            frameCount++;
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            gameTime += deltaTime;
            unscaled += dt;
            realtime += dt;
        }
        internal static void AddRealtime(float seconds) { realtime += seconds; }
        internal static void Reset() { gameTime = 0; unscaled = 0; realtime = 0; frameCount = 0; deltaTime = 0; unscaledDeltaTime = 0; timeScale = 1f; }
    }
}
