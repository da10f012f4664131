// Stand-in for the engine's UI packages (UnityEngine.Events, UnityEngine.UI, UnityEngine.EventSystems,
// UnityEngine.Video): graphics hold their colour and content, a button's onClick runs its listeners, an
// input field ends an edit with onEndEdit, and a video player advances its frame while playing.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {
    /// <summary>
    /// Imitates the UI types with plain fields: events call their listeners over a copy of the
    /// list, so one added during Invoke runs from the next call, and the video player derives its
    /// frame from elapsed clip time.
    /// </summary>
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void Invoke() { foreach (var l in listeners.ToArray()) EngineLoop.Guard(() => l()); }
    }

    public class UnityEvent<T0> {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void Invoke(T0 arg) { foreach (var l in listeners.ToArray()) EngineLoop.Guard(() => l(arg)); }
    }
}

namespace UnityEngine.UI {
    using UnityEngine.Events;

    public class Graphic : MonoBehaviour {
        Color graphicColor = Color.white;
        public virtual Color color { get { return graphicColor; } set { graphicColor = value; } }
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic {
        public string text = string.Empty;
        public Font font;
        public int fontSize = 14;
        public FontStyle fontStyle;
        public TextAnchor alignment;
    }

    public class Image : MaskableGraphic {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class RawImage : MaskableGraphic {
        public Texture texture;
    }

    public class Selectable : MonoBehaviour { }

    public class Button : Selectable {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class InputField : Selectable {
        public class SubmitEvent : UnityEvent<string> { }
        public string text = string.Empty;
        public SubmitEvent onEndEdit = new SubmitEvent();
    }

    public class ScrollRect : MonoBehaviour { }
}

namespace UnityEngine.EventSystems {
    public class EventSystem : MonoBehaviour {
        public int pixelDragThreshold = 10;
    }
}

namespace UnityEngine.Video {
    /// <summary>Plays a placeholder clip: the frame advances at the frame rate while playing and goes back
    /// to 0 at the end when looping.</summary>
    public class VideoPlayer : Behaviour {
        public bool isLooping;
        public float frameRate = 30f;
        public ulong frameCount = 150;
        public bool isPlaying { get; private set; }
        double clipTime;

        public long frame {
            get { return (long)(clipTime * frameRate); }
            set { clipTime = value / (double)frameRate; }
        }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; clipTime = 0; }

        void Update() {
            if (!isPlaying) return;
            clipTime += Time.deltaTime;
            if (frame < (long)frameCount) return;
            // A clip that does not loop stops playing, with its time moved back to the start of
            // the last frame, frameCount minus one.
            if (isLooping) clipTime = 0; else { isPlaying = false; clipTime = (frameCount - 1) / (double)frameRate; }
        }
    }
}
