// Stand-in for the Unity engine: 2D bodies, circle colliders, triggers and rays.
// Every collider acts as a trigger; no forces, gravity or collision response.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public float mass { get; set; } = 1f;
        public bool isKinematic { get; set; }
    }

    public abstract class Collider2D : Behaviour
    {
        // The body this collider moves with: its own or its nearest parent's.
        internal Rigidbody2D attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody2D body = t.GetComponent<Rigidbody2D>();
                    if (body != null)
                    {
                        return body;
                    }
                }
                return null;
            }
        }

        internal bool Works { get { return enabled && !destroyed && gameObject.Live; } }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
    }

    public static class LayerMask
    {
        /// <summary>
        /// Only these built-in names are known, so a project's own layer names add no bit; Unity
        /// looks those up too.
        /// </summary>
        static readonly string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        public static int GetMask(params string[] layerNames)
        {
            return layerNames.Select(n => Array.IndexOf(builtIn, n)).Where(i => i >= 0).Aggregate(0, (mask, i) => mask | 1 << i);
        }
    }

    public static class Physics2D
    {
        internal static readonly HashSet<(CircleCollider2D, CircleCollider2D)> contacts = new HashSet<(CircleCollider2D, CircleCollider2D)>();

        static List<CircleCollider2D> Colliders()
        {
            return Engine.objects.Where(o => o.Live).SelectMany(o => o.components.OfType<CircleCollider2D>()).Where(c => c.Works).ToList();
        }

        // Moves the bodies, then sends OnTriggerEnter2D / OnTriggerExit2D for the pairs that began or stopped overlapping.
        internal static void Step(float dt)
        {
            foreach (Rigidbody2D body in Engine.objects.Where(o => o.Live).SelectMany(o => o.components.OfType<Rigidbody2D>()).ToList())
            {
                body.transform.position += (Vector3)(body.velocity * dt);
            }
            List<CircleCollider2D> colliders = Colliders();
            var now = new HashSet<(CircleCollider2D, CircleCollider2D)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    CircleCollider2D a = colliders[i], b = colliders[j];
                    Rigidbody2D bodyA = a.attachedRigidbody, bodyB = b.attachedRigidbody;
                    bool touch = Vector3.Distance(a.transform.position, b.transform.position) < a.radius + b.radius;
                    if (touch && a.gameObject != b.gameObject && (bodyA != null || bodyB != null) && bodyA != bodyB)
                    {
                        now.Add((a, b));
                    }
                }
            }
            var exited = contacts.Where(p => !now.Contains(p)).ToList();
            var entered = now.Where(p => !contacts.Contains(p)).ToList();
            contacts.Clear();
            contacts.UnionWith(now);
            foreach (var (a, b) in exited)
            {
                Engine.SendToObject(a.gameObject, "OnTriggerExit2D", b);
                Engine.SendToObject(b.gameObject, "OnTriggerExit2D", a);
            }
            foreach (var (a, b) in entered)
            {
                Engine.SendToObject(a.gameObject, "OnTriggerEnter2D", b);
                Engine.SendToObject(b.gameObject, "OnTriggerEnter2D", a);
            }
        }

        // The nearest collider on a layer in the mask that the segment crosses; one the ray starts inside is passed over.
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            Vector2 dir = direction.normalized;
            var hit = new RaycastHit2D();
            float nearest = float.PositiveInfinity;
            if (dir == Vector2.zero)
            {
                return hit;
            }
            foreach (CircleCollider2D collider in Colliders().Where(c => (layerMask & 1 << c.gameObject.layer) != 0))
            {
                Vector2 m = origin - (Vector2)collider.transform.position;
                float c = m.sqrMagnitude - collider.radius * collider.radius, b = m.x * dir.x + m.y * dir.y;
                // Skipping c <= 0 drops a collider containing the origin, while Unity, with its
                // default queriesStartInColliders, reports it.
                if (c <= 0 || b * b - c < 0)
                {
                    continue;
                }
                float t = -b - (float)Math.Sqrt(b * b - c);
                if (t >= 0 && t <= distance && t < nearest)
                {
                    nearest = t;
                    hit.collider = collider;
                }
            }
            return hit;
        }
    }

    public class SpriteRenderer : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public int sortingOrder { get; set; }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> values = new Dictionary<string, bool>();

        /// <summary>
        /// A trigger stays set until ResetTrigger, since nothing here consumes it; in Unity a
        /// transition that uses it clears it.
        /// </summary>
        public void SetTrigger(string name) { values[name] = true; }
        public void ResetTrigger(string name) { values[name] = false; }
        public void SetBool(string name, bool value) { values[name] = value; }
        public bool GetBool(string name) { return values.TryGetValue(name, out bool value) && value; }
    }

    public class Canvas : Behaviour { }

    // An orthographic camera: screen pixels map to world units around its position.
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        /// <summary>
        /// Fixed size in this stub; Unity reports the real screen or target size.
        /// </summary>
        public int pixelWidth = 800, pixelHeight = 600;

        public static Camera main
        {
            get
            {
                GameObject tagged = GameObject.FindGameObjectWithTag("MainCamera");
                return tagged == null ? null : tagged.GetComponent<Camera>();
            }
        }

        float UnitsPerPixel { get { return 2 * orthographicSize / pixelHeight; } }

        public Vector3 ScreenToWorldPoint(Vector3 screen)
        {
            // screen.z and the camera's rotation are ignored, so the point keeps the camera's z;
            // Unity puts it screen.z units in front of the camera.
            return transform.position + new Vector3(screen.x - pixelWidth / 2f, screen.y - pixelHeight / 2f) * UnitsPerPixel;
        }

        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            Vector3 offset = (world - transform.position) / UnitsPerPixel;
            return new Vector3(offset.x + pixelWidth / 2f, offset.y + pixelHeight / 2f);
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text { get; set; } = "";
    }
}
