// Stand-in for the engine's 2D physics (UnityEngine): bodies move by velocity with drag and forces,
// colliders are boxes placed through the transform chain, and a new overlap sends the enter messages.
// A static solid collider (no Rigidbody2D, not a trigger) keeps bodies' solid colliders out of it.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    /// <summary>
    /// No gravity acts on a body here. In Unity a dynamic body falls under gravity by default, with
    /// a gravity scale of 1.
    /// </summary>
    public class Rigidbody2D : Component {
        public Vector2 velocity;
        public float drag;
        public float mass = 1f;
        public bool isKinematic;
        public bool simulated = true;
        internal Vector2 force;
        internal Vector2? moveTo;

        public Vector2 position { get { return transform.position; } set { transform.position = new Vector3(value.x, value.y, transform.position.z); } }
        public void AddForce(Vector2 f) { force += f; }
        public void MovePosition(Vector2 p) { moveTo = p; }
    }

    public class Collision2D {
        public Collider2D collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
    }

    public abstract class Collider2D : Behaviour {
        public bool isTrigger;
        internal int physicsId;
        public Vector2 offset;
        public Vector2 size = new Vector2(1, 1);

        public Rigidbody2D attachedRigidbody {
            get {
                for (Transform t = transform; t != null; t = t.parent) {
                    var rb = t.GetComponent<Rigidbody2D>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        /// <summary>The axis-aligned world box around the collider, turned and scaled by its transform.</summary>
        internal void WorldBox(out float minX, out float minY, out float maxX, out float maxY) {
            minX = minY = float.MaxValue; maxX = maxY = float.MinValue;
            for (int i = 0; i < 4; i++) {
                var corner = new Vector3(offset.x + size.x * ((i & 1) == 0 ? -0.5f : 0.5f), offset.y + size.y * ((i & 2) == 0 ? -0.5f : 0.5f), 0);
                Vector3 w = transform.TransformPoint(corner);
                minX = Math.Min(minX, w.x); maxX = Math.Max(maxX, w.x);
                minY = Math.Min(minY, w.y); maxY = Math.Max(maxY, w.y);
            }
        }
    }

    public class BoxCollider2D : Collider2D { }

    /// <summary>
    /// Handled as the same box as BoxCollider2D, without Unity's rounded ends.
    /// </summary>
    public class CapsuleCollider2D : Collider2D { }

    public static class Physics2D {
        internal static readonly List<Collider2D> colliders = new List<Collider2D>();
        internal static readonly List<Rigidbody2D> bodies = new List<Rigidbody2D>();
        static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();
        static int nextId;

        /// <summary>Ids follow creation, so pairs and their messages keep one order from run to run.</summary>
        internal static void Register(Collider2D c) { c.physicsId = ++nextId; colliders.Add(c); }

        internal static void Forget(GameObject go) { touching.RemoveWhere(p => p.Item1.gameObject == go || p.Item2.gameObject == go); }
        internal static void Forget(Collider2D c) { touching.RemoveWhere(p => ReferenceEquals(p.Item1, c) || ReferenceEquals(p.Item2, c)); }

        struct Box { public Collider2D c; public Rigidbody2D rb; public float x0, y0, x1, y1; }

        internal static void Simulate(float dt) {
            foreach (var rb in bodies.ToArray()) {
                if (rb.destroyed || !rb.simulated || !rb.gameObject.activeInHierarchy) continue;
                if (rb.moveTo.HasValue) {
                    rb.position = rb.moveTo.Value;
                    rb.moveTo = null;
                    continue;
                }
                if (!rb.isKinematic) {
                    rb.velocity += rb.force / rb.mass * dt;
                    rb.velocity *= 1f / (1f + dt * rb.drag);
                }
                rb.force = Vector2.zero;
                if (rb.velocity != Vector2.zero) rb.position = rb.position + rb.velocity * dt;
            }

            var boxes = new List<Box>();
            foreach (var c in colliders) {
                if (c.destroyed || !c.enabledField || !c.gameObject.activeInHierarchy) continue;
                var rb = c.attachedRigidbody;
                if (rb != null && !rb.simulated) continue;
                var b = new Box { c = c, rb = rb };
                c.WorldBox(out b.x0, out b.y0, out b.x1, out b.y1);
                boxes.Add(b);
            }
            boxes.Sort((a, b) => a.x0.CompareTo(b.x0));

            var now = new HashSet<(Collider2D, Collider2D)>();
            var entered = new List<(Collider2D, Collider2D)>();
            for (int i = 0; i < boxes.Count; i++) {
                for (int j = i + 1; j < boxes.Count && boxes[j].x0 <= boxes[i].x1; j++) {
                    Box a = boxes[i], b = boxes[j];
                    if (a.y0 > b.y1 || b.y0 > a.y1) continue;
                    if (a.rb == null && b.rb == null) continue;
                    if (a.rb != null && ReferenceEquals(a.rb, b.rb)) continue;
                    // Only a body meeting a static solid collider is pushed apart. Two bodies'
                    // solid colliders can overlap here, while Unity keeps them apart.
                    if (!a.c.isTrigger && !b.c.isTrigger && (a.rb == null) != (b.rb == null)) PushOut(a.rb != null ? a : b, a.rb != null ? b : a);
                    var key = a.c.physicsId < b.c.physicsId ? (a.c, b.c) : (b.c, a.c);
                    now.Add(key);
                    if (!touching.Contains(key)) entered.Add(key);
                }
            }
            touching = now;
            // Only enter messages are sent. The stay and exit messages that Unity also sends never
            // occur here.
            foreach (var (a, b) in entered) {
                if (a.destroyed || b.destroyed || !a.enabledField || !b.enabledField) continue;
                if (a.isTrigger || b.isTrigger) {
                    Deliver(a, "OnTriggerEnter2D", b);
                    Deliver(b, "OnTriggerEnter2D", a);
                } else {
                    Deliver(a, "OnCollisionEnter2D", new Collision2D { collider = b });
                    Deliver(b, "OnCollisionEnter2D", new Collision2D { collider = a });
                }
            }
        }

        /// <summary>A body's solid collider does not move into a static solid one: it goes back out the shortest way
        /// and its velocity into that collider is dropped. A kinematic body is not pushed.</summary>
        static void PushOut(Box m, Box s) {
            if (m.rb.isKinematic) return;
            float left = m.x1 - s.x0, right = s.x1 - m.x0, down = m.y1 - s.y0, up = s.y1 - m.y0;
            float dx = left < right ? -left : right, dy = down < up ? -down : up;
            if (Math.Abs(dx) <= Math.Abs(dy)) {
                m.rb.position += new Vector2(dx, 0);
                if (m.rb.velocity.x * dx < 0) m.rb.velocity.x = 0;
            } else {
                m.rb.position += new Vector2(0, dy);
                if (m.rb.velocity.y * dy < 0) m.rb.velocity.y = 0;
            }
        }

        /// <summary>The message goes to the collider's own object and, if it differs, to its body's object.</summary>
        static void Deliver(Collider2D self, string message, object arg) {
            if (!self.gameObject.activeInHierarchy) return;
            SendTo(self.gameObject, message, arg);
            var rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject) SendTo(rb.gameObject, message, arg);
        }

        static void SendTo(GameObject go, string message, object arg) {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb && mb.enabledField && mb.awoken && !mb.destroyed) EngineLoop.Send(mb, message, arg);
        }
    }
}
