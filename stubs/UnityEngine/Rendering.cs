// Stand-in for the engine's rendering side (UnityEngine): nothing is drawn. A renderer is visible when it
// is active, enabled and inside the main camera's view; textures hold pixels; fonts give placeholder
// glyph advances; OnGUI labels and buttons are recorded for the host; the Animator runs states that the
// scene sets up, with transitions on parameters and clip-end events.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public class Camera : Behaviour {
        public float orthographicSize = 5f;
        public float aspect => (float)Screen.width / Screen.height;

        public static Camera main {
            get {
                foreach (var go in EngineLoop.Objects)
                    if (go.CompareTag("MainCamera") && go.activeInHierarchy) {
                        var cam = go.GetComponent<Camera>();
                        if (cam != null && cam.enabledField) return cam;
                    }
                return null;
            }
        }

        internal bool Sees(Vector3 center, Vector3 extents) {
            Vector3 p = transform.position;
            float h = orthographicSize, w = orthographicSize * aspect;
            return center.x + extents.x >= p.x - w && center.x - extents.x <= p.x + w
                && center.y + extents.y >= p.y - h && center.y - extents.y <= p.y + h;
        }
    }

    public class Renderer : Component {
        public bool enabled = true;
        public int sortingOrder;
        public bool isVisible {
            get {
                if (!enabled || !gameObject.activeInHierarchy) return false;
                var cam = Camera.main;
                return cam != null && cam.Sees(transform.position, transform.lossyScale * 0.5f);
            }
        }
    }

    public class SpriteRenderer : Renderer {
        public Color color = Color.white;
        public Sprite sprite;
    }

    public class MeshRenderer : Renderer { }

    public class TextMesh : Component {
        public string text = string.Empty;
        public Color color = Color.white;
        public Font font;
        public int fontSize;
        public FontStyle fontStyle;
    }

    public struct CharacterInfo {
        public int index;
        public int advance;
    }

    /// <summary>Placeholder glyphs: every printable character advances 0.6 of the size (14 when 0).</summary>
    public class Font : Object {
        public Font() { }
        public Font(string name) { this.name = name; }
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size, FontStyle style) {
            info = new CharacterInfo { index = ch };
            if (char.IsControl(ch)) return false;
            info.advance = Math.Max(1, (int)Math.Round((size > 0 ? size : 14) * (style == FontStyle.Bold ? 0.65f : 0.6f)));
            return true;
        }
    }

    public class Sprite : Object {
        public Sprite() { }
        public Sprite(string name) { this.name = name; }
    }

    public class Texture : Object {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture {
        Color[] pixels;
        public Texture2D(int width, int height) {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }
        public Color[] GetPixels() => (Color[])pixels.Clone();
        public void SetPixels(Color[] colors) { Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length)); }
        public void Apply() { }
    }

    public static class ScreenCapture {
        /// <summary>The screen as a blank texture of the screen's size.</summary>
        public static Texture2D CaptureScreenshotAsTexture() {
            var tex = new Texture2D(Screen.width, Screen.height) { name = "Screenshot" };
            Console.WriteLine("[screen capture] " + Screen.width + "x" + Screen.height);
            return tex;
        }
    }

    public class ParticleSystem : Component {
        internal float simulationSpeed = 1f;
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public MainModule main => new MainModule(this);

        public struct MainModule {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public float simulationSpeed { get { return system.simulationSpeed; } set { system.simulationSpeed = value; } }
        }
    }

    public class GUIStyleState {
        public Color textColor = Color.black;
    }

    public class GUIStyle {
        public TextAnchor alignment;
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();
    }

    /// <summary>Labels drawn in the last OnGUI pass are kept for the host; a host click on a button's
    /// text makes that button return true in the next pass.</summary>
    public static class GUI {
        public static readonly List<string> Labels = new List<string>();
        public static readonly List<string> Buttons = new List<string>();
        static readonly List<string> drawingLabels = new List<string>(), drawingButtons = new List<string>();
        static readonly HashSet<string> clicked = new HashSet<string>();

        public static void Click(string text) { clicked.Add(text); }
        public static void Label(Rect position, string text) { drawingLabels.Add(text); }
        public static void Label(Rect position, string text, GUIStyle style) { drawingLabels.Add(text); }
        public static bool Button(Rect position, string text) {
            drawingButtons.Add(text);
            return clicked.Remove(text);
        }
        internal static void BeginFrame() { drawingLabels.Clear(); drawingButtons.Clear(); }
        internal static void EndFrame() {
            Labels.Clear(); Labels.AddRange(drawingLabels);
            Buttons.Clear(); Buttons.AddRange(drawingButtons);
            clicked.Clear();
        }
    }

    /// <summary>
    /// Runs the states that the scene gives it. A state lasts its placeholder length; at its end its clip
    /// event (a method name and a string) is sent to the object's behaviours and, if it has one, the state
    /// moves on to its next state. A transition fires when its parameter (a bool or a trigger) is set.
    /// </summary>
    public class Animator : Behaviour {
        class State { public string name, eventMethod, eventArgument, next; public float length; public bool loop; }
        class Transition { public string from, to, parameter; }

        readonly List<State> states = new List<State>();
        readonly List<Transition> transitions = new List<Transition>();
        readonly Dictionary<string, bool> parameters = new Dictionary<string, bool>();
        readonly HashSet<string> triggers = new HashSet<string>();
        State current;
        float stateTime;
        bool endReached;

        public void AddState(string name, float length, bool loop = false, string eventMethod = null, string eventArgument = null, string next = null) {
            states.Add(new State { name = name, length = length, loop = loop, eventMethod = eventMethod, eventArgument = eventArgument, next = next });
        }
        /// <summary>From a state (null for any other state) to another when the parameter is set.</summary>
        public void AddTransition(string from, string to, string parameter) {
            transitions.Add(new Transition { from = from, to = to, parameter = parameter });
        }

        public void Play(string stateName) {
            var s = states.Find(x => x.name == stateName);
            if (s == null) return;
            Enter(s);
        }
        public void SetTrigger(string name) { triggers.Add(name); }
        public void ResetTrigger(string name) { triggers.Remove(name); }
        public void SetBool(string name, bool value) { parameters[name] = value; }
        bool GetBool(string name) => parameters.TryGetValue(name, out bool v) && v;

        void Enter(State s) { current = s; stateTime = 0f; endReached = false; }

        void Update() {
            foreach (var t in transitions) {
                if (current != null && current.name == t.to) continue;
                if (t.from != null && (current == null || current.name != t.from)) continue;
                if (triggers.Remove(t.parameter) || GetBool(t.parameter)) {
                    var s = states.Find(x => x.name == t.to);
                    if (s != null) { Enter(s); break; }
                }
            }
            if (current == null) return;
            stateTime += Time.deltaTime;
            if (stateTime < current.length || endReached) return;
            if (current.loop) stateTime -= current.length; else endReached = true;
            State ended = current;
            if (ended.eventMethod != null) gameObject.SendMessage(ended.eventMethod, ended.eventArgument);
            if (ended.next != null && current == ended) Play(ended.next);
        }
    }
}
