// The host's side of the engine: passes a user's typed commands to the running scene, as taps, key
// presses, joystick drags and app pauses would, and prints what is on screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using CnControls;
using FyberPlugin;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Every command works on EngineLoop.Objects, and each one that acts runs one frame through Frame,
/// so its effects show before the next line is read.
/// </summary>
public static class Host {
    /// <summary>Runs one command line; false when the run should end.</summary>
    public static bool Execute(string line) {
        // Splits off the command word from the rest, so 'type Name hello world' gives 'type' and
        // 'Name hello world'; a blank line gives no words and is ignored.
        string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        string rest = words.Length > 1 ? words[1].Trim() : string.Empty;
        switch (words[0]) {
            case "wait":
                EngineLoop.Step(ParseFloat(rest));
                Console.WriteLine("> waited " + rest + " s");
                break;
            case "click": Click(rest); break;
            case "type": Type(rest); break;
            case "joy": Joy(rest); break;
            case "key":
                // Enum.TryParse ignores case, so 'key escape' presses KeyCode.Escape; a number is
                // also accepted as the enum's value.
                if (Enum.TryParse(rest, true, out KeyCode key)) { Input.PressKey(key); Console.WriteLine("> pressed " + key); Frame(); }
                else Console.WriteLine("> no key " + rest);
                break;
            case "call": Call(rest); break;
            case "ad":
                Console.WriteLine(Fyber.CloseAd() ? "> closed the ad" : "> no ad is playing");
                Frame();
                break;
            case "pause":
                Console.WriteLine("> app in background for " + rest + " s");
                EngineLoop.Pause(ParseFloat(rest));
                Frame();
                break;
            case "screen": Screen(); break;
            case "quit": return false;
            default: Console.WriteLine("> unknown command: " + words[0]); break;
        }
        // A command can make the game ask to quit, and that ends the run just as 'quit' does.
        return !EngineLoop.QuitRequested;
    }

    /// <summary>
    /// Runs one frame so that handlers, panel switches and started coroutines take effect before
    /// the next command; no frame runs once the game has asked to quit.
    /// </summary>
    static void Frame() { if (!EngineLoop.QuitRequested) EngineLoop.RunFrame(); }

    /// <summary>
    /// Invariant culture, so '0.5' parses the same under any locale.
    /// </summary>
    static float ParseFloat(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>
    /// Joins names from the root down, e.g. 'Canvas/MenuPanel/PlayButton'.
    /// </summary>
    public static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

    static bool Matches(Component c, string name) {
        string path = PathOf(c.transform);
        // A name matches the full path or a tail of whole names, so 'PlayButton' and
        // 'MenuPanel/PlayButton' match 'Canvas/MenuPanel/PlayButton' but 'ayButton' does not.
        return path == name || path.EndsWith("/" + name);
    }

    static Panel PanelOf(Transform t) {
        // Finds the nearest Panel on the object or one of its ancestors, or null when there is
        // none.
        for (; t != null; t = t.parent) { var p = t.GetComponent<Panel>(); if (p != null) return p; }
        return null;
    }

    /// <summary>Active components of a type, those of the panel on top first.</summary>
    static List<T> OnScreen<T>(string name) where T : Component {
        var found = new List<T>();
        foreach (var go in EngineLoop.Objects) {
            if (!go.activeInHierarchy) continue;
            var c = go.GetComponent<T>();
            if (c != null && Matches(c, name)) found.Add(c);
        }
        var top = UIManager.Instance != null ? UIManager.Instance.GetPanel(UIManager.Instance.GetTopPanelOrPopupType()) : null;
        // OrderBy is stable, so matches under the top panel come first and each group keeps the
        // order of EngineLoop.Objects; with no top panel, matches under no panel come first.
        return found.OrderBy(c => PanelOf(c.transform) == top ? 0 : 1).ToList();
    }

    static bool Covered(Component c) {
        var top = UIManager.Instance.GetPanel(UIManager.Instance.GetTopPanelOrPopupType());
        var own = PanelOf(c.transform);
        // Only a popup on top covers anything; a component under another panel is covered, while a
        // component under no panel never is.
        return top != null && top.isCurrentlyPopup && own != null && own != top;
    }

    static void Click(string name) {
        // Only the first enabled match is tried, so if it is covered the tap stops there and no
        // other match is tried.
        var button = OnScreen<Button>(name).FirstOrDefault(b => b.enabled);
        if (button != null) {
            if (Covered(button)) { Console.WriteLine("> " + name + " is covered by a popup"); return; }
            Console.WriteLine("> tapped " + PathOf(button.transform));
            button.onClick.Invoke();
            Frame();
        } else if (GUI.Buttons.Contains(name)) {
            GUI.Click(name);
            Console.WriteLine("> tapped the on-screen button " + name);
            Frame();
        } else {
            Console.WriteLine("> no button " + name + " on screen");
        }
    }

    static void Type(string rest) {
        string[] parts = rest.Split(' ', 2);
        var field = OnScreen<InputField>(parts[0]).FirstOrDefault();
        if (field == null) { Console.WriteLine("> no field " + parts[0] + " on screen"); return; }
        // 'type Name' with no text empties the field.
        field.text = parts.Length > 1 ? parts[1] : string.Empty;
        Console.WriteLine("> typed '" + field.text + "' into " + PathOf(field.transform));
        // onEndEdit is raised by hand, as when a user finishes editing, so listeners read the new
        // text.
        field.onEndEdit.Invoke(field.text);
        Frame();
    }

    static void Joy(string rest) {
        string[] parts = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // An empty name matches only a path that ends in '/', so this finds a stick only on an
        // object with an empty name; otherwise FirstActive takes the first active stick.
        var stick = OnScreen<SimpleJoystick>(string.Empty).FirstOrDefault() ?? FirstActive<SimpleJoystick>();
        if (stick == null || parts.Length < 2) { Console.WriteLine("> no joystick on screen"); return; }
        // The stick is only held at that position; no frame runs here, so the position acts during
        // the next command that runs frames.
        stick.SetPosition(ParseFloat(parts[0]), ParseFloat(parts[1]));
        Console.WriteLine("> joystick held at " + parts[0] + ", " + parts[1]);
    }

    static T FirstActive<T>() where T : Component {
        foreach (var go in EngineLoop.Objects) {
            if (!go.activeInHierarchy) continue;
            var c = go.GetComponent<T>();
            if (c != null) return c;
        }
        return null;
    }

    /// <summary>call Type.Method [args]: a public call with no button, on the first active component.</summary>
    static void Call(string rest) {
        string[] parts = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string[] target = parts.Length > 0 ? parts[0].Split('.') : new string[0];
        // The target must be exactly 'Type.Method', and the type is looked up in the assembly that
        // holds GameManager, so a namespaced type name has more dots and is rejected.
        Type type = target.Length == 2 ? typeof(GameManager).Assembly.GetType(target[0]) : null;
        if (type == null) { Console.WriteLine("> no component type " + (parts.Length > 0 ? parts[0] : "")); return; }
        Component component = null;
        foreach (var go in EngineLoop.Objects)
            if (go.activeInHierarchy && (component = go.GetComponent(type)) != null) break;
        if (component == null) { Console.WriteLine("> no active " + type.Name); return; }
        string[] args = parts.Skip(1).ToArray();
        // Methods are picked by name and argument count only; among overloads with the same count,
        // the first one that GetMethods returns is used.
        var method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public).FirstOrDefault(m => m.Name == target[1] && m.GetParameters().Length == args.Length);
        if (method == null) { Console.WriteLine("> " + type.Name + " has no public " + target[1] + " taking " + args.Length + " arguments"); return; }
        // Each word is converted to its parameter's type in the invariant culture, so 'call
        // Type.Method 2.5' passes 2.5f to a float parameter.
        var values = method.GetParameters().Select((p, i) => Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
        Console.WriteLine("> called " + type.Name + "." + method.Name + " on " + PathOf(component.transform));
        object result = null;
        EngineLoop.Guard(() => result = method.Invoke(component, values));
        // Invoking an iterator method only builds the IEnumerator without running its body, so the
        // result is started as a coroutine on the component.
        if (result is System.Collections.IEnumerator routine && component is MonoBehaviour mb) mb.StartCoroutine(routine);
        Frame();
    }

    /// <summary>The current panel, then every active text, input field, visible text mesh and OnGUI label.</summary>
    public static void Screen() {
        Console.WriteLine("panel: " + UIManager.Instance.GetTopPanelOrPopupType());
        foreach (var go in EngineLoop.Objects) {
            if (!go.activeInHierarchy) continue;
            string where = go.transform.parent != null ? go.transform.parent.name + "/" + go.name : go.name;
            var text = go.GetComponent<Text>();
            // Empty texts are skipped, but fields are listed even when empty; a text mesh is
            // listed only when its renderer is visible to a camera.
            if (text != null && text.text.Length > 0) Console.WriteLine("  text " + where + ": " + text.text);
            var field = go.GetComponent<InputField>();
            if (field != null) Console.WriteLine("  field " + where + ": " + field.text);
            var mesh = go.GetComponent<TextMesh>();
            var renderer = go.GetComponent<MeshRenderer>();
            if (mesh != null && mesh.text.Length > 0 && renderer != null && renderer.isVisible) Console.WriteLine("  world " + where + ": " + mesh.text);
        }
        foreach (var label in GUI.Labels) Console.WriteLine("  gui label: " + label);
        foreach (var button in GUI.Buttons) Console.WriteLine("  gui button: " + button);
    }
}
