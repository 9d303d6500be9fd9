/*
 * Stand-in for Unity's 2D physics (not Unity itself): dynamic bodies move by their velocity, with
 * no gravity; a dynamic circle that overlaps a box is pushed out of it and its velocity reflected
 * off the box's face, or, for a trigger box, the trigger message is sent once on entering.
 * Boxes are axis-aligned; bodies are not tested against each other otherwise.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }

    public enum ForceMode2D { Force, Impulse }

    public class Rigidbody2D : Component
    {
        public RigidbodyType2D bodyType = RigidbodyType2D.Dynamic;
        public Vector2 velocity;

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            // Unity divides the force by the body's mass in both modes; this stub ignores mass, so
            // every body behaves as if its mass were 1.
            velocity += force * (mode == ForceMode2D.Impulse ? 1 : Time.fixedDeltaTime);
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
    }

    /// <summary>
    /// Unity's Collision2D also gives contacts, relative velocity, the other collider and the
    /// rigidbody; this one holds only the object and collider met.
    /// </summary>
    public class Collision2D
    {
        public GameObject gameObject;
        public Collider2D collider;
    }

    public static class Physics2D
    {
        static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();
        static HashSet<(Collider2D, Collider2D)> inside = new HashSet<(Collider2D, Collider2D)>();

        internal static void Clear()
        {
            touching.Clear();
            inside.Clear();
        }

        internal static void Step(float dt)
        {
            var boxes = new List<BoxCollider2D>();
            var bodies = new List<Rigidbody2D>();
            foreach (GameObject go in Engine.SceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                Rigidbody2D rb = go.GetComponent<Rigidbody2D>();
                if (rb != null && rb.bodyType == RigidbodyType2D.Dynamic) bodies.Add(rb);
                else if (go.GetComponent<BoxCollider2D>() is BoxCollider2D box && box.enabled) boxes.Add(box);
            }

            var nowTouching = new HashSet<(Collider2D, Collider2D)>();
            var nowInside = new HashSet<(Collider2D, Collider2D)>();
            foreach (Rigidbody2D rb in bodies)
            {
                CircleCollider2D circle = rb.GetComponent<CircleCollider2D>();
                Transform t = rb.transform;
                if (circle == null || !circle.enabled)
                {
                    t.position += (Vector3)(rb.velocity * dt);
                    continue;
                }
                Vector3 scale = t.lossyScale;
                float r = circle.radius * Math.Max(Math.Abs(scale.x), Math.Abs(scale.y));
                int steps = Math.Max(1, (int)Math.Ceiling(rb.velocity.magnitude * dt / (r * 0.5f)));
                for (int i = 0; i < steps; i++)
                {
                    t.position += (Vector3)(rb.velocity * (dt / steps));
                    foreach (BoxCollider2D box in boxes)
                    {
                        if (!Engine.Live(box.gameObject)) continue;
                        if (Overlap(t, r, box, out Vector2 normal, out float depth))
                        {
                            if (box.isTrigger)
                            {
                                nowInside.Add((circle, box));
                                continue;
                            }
                            t.position += (Vector3)(normal * depth);
                            float along = Vector2.Dot(rb.velocity, normal);
                            // With Unity's default bounciness of zero the body would lose its
                            // speed into the face; this stub mirrors the velocity instead, a full
                            // bounce.
                            if (along < 0) rb.velocity -= normal * (2 * along);
                            nowTouching.Add((circle, box));
                        }
                    }
                }
            }

            HashSet<(Collider2D, Collider2D)> before = touching, beforeInside = inside;
            touching = nowTouching;
            inside = nowInside;
            // Unity also sends OnTriggerStay2D, OnTriggerExit2D and OnCollisionExit2D; this stub
            // sends none of them, only the enter messages and OnCollisionStay2D.
            foreach ((Collider2D c, Collider2D box) in nowInside)
            {
                if (beforeInside.Contains((c, box))) continue;
                SendBoth(c, box, "OnTriggerEnter2D", box, c);
            }
            foreach ((Collider2D c, Collider2D box) in nowTouching)
            {
                string message = before.Contains((c, box)) ? "OnCollisionStay2D" : "OnCollisionEnter2D";
                SendBoth(c, box, message,
                    new Collision2D { gameObject = box.gameObject, collider = box },
                    new Collision2D { gameObject = c.gameObject, collider = c });
            }
        }

        /// <summary>Sends the message to the scripts of both objects, each with what it met.</summary>
        static void SendBoth(Collider2D a, Collider2D b, string message, object toA, object toB)
        {
            foreach (Component c in a.gameObject.components.ToArray())
                if (c is MonoBehaviour) Engine.Send(c, message, toA);
            foreach (Component c in b.gameObject.components.ToArray())
                if (c is MonoBehaviour) Engine.Send(c, message, toB);
        }

        static bool Overlap(Transform circle, float r, BoxCollider2D box, out Vector2 normal, out float depth)
        {
            Vector3 scale = box.transform.lossyScale;
            float hx = box.size.x * Math.Abs(scale.x) / 2, hy = box.size.y * Math.Abs(scale.y) / 2;
            Vector3 c = circle.position, b = box.transform.position;
            float dx = c.x - b.x, dy = c.y - b.y;
            float ex = dx - Mathf.Clamp(dx, -hx, hx), ey = dy - Mathf.Clamp(dy, -hy, hy);
            float d2 = ex * ex + ey * ey;
            normal = Vector2.zero;
            depth = 0;
            if (d2 >= r * r) return false;
            if (d2 > 1e-12f)
            {
                float d = Mathf.Sqrt(d2);
                normal = new Vector2(ex / d, ey / d);
                depth = r - d;
            }
            else if (hx - Math.Abs(dx) < hy - Math.Abs(dy))
            {
                normal = new Vector2(dx < 0 ? -1 : 1, 0);
                depth = hx - Math.Abs(dx) + r;
            }
            else
            {
                normal = new Vector2(0, dy < 0 ? -1 : 1);
                depth = hy - Math.Abs(dy) + r;
            }
            return true;
        }
    }
}
