// Stand-in for the engine's 2D physics: exact point queries on boxes and trigger messages from box overlap (no dynamics).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        internal static readonly List<Collider2D> all = new List<Collider2D>();

        public bool isTrigger;
        public Vector2 offset;

        protected Collider2D()
        {
            all.Add(this);
            ModuleLoop.Hook();
        }

        // Rigidbody2D on the collider's own object (the engine also looks in the parents).
        public Rigidbody2D attachedRigidbody
        {
            get { return gameObject.GetComponent<Rigidbody2D>(); }
        }

        // World corners (x, y) in order around the shape.
        internal abstract Vector2[] WorldCorners();

        internal bool OverlapPoint(Vector2 p)
        {
            var c = WorldCorners();
            float area = 0;
            int pos = 0, neg = 0;
            for (int i = 0; i < c.Length; i++)
            {
                Vector2 a = c[i], b = c[(i + 1) % c.Length];
                area += a.x * b.y - b.x * a.y;
                float cross = (b.x - a.x) * (p.y - a.y) - (b.y - a.y) * (p.x - a.x);
                if (cross > 0) pos++;
                if (cross < 0) neg++;
            }
            return area != 0 && (pos == 0 || neg == 0);
        }

        internal bool Overlaps(Collider2D other)
        {
            Vector2[] a = WorldCorners(), b = other.WorldCorners();
            return !Separated(a, b, a) && !Separated(a, b, b);
        }

        static bool Separated(Vector2[] a, Vector2[] b, Vector2[] edges)
        {
            for (int i = 0; i < edges.Length; i++)
            {
                Vector2 e = edges[(i + 1) % edges.Length] - edges[i];
                var n = new Vector2(-e.y, e.x);
                if (n.x == 0 && n.y == 0)
                {
                    continue;
                }
                float minA, maxA, minB, maxB;
                Project(a, n, out minA, out maxA);
                Project(b, n, out minB, out maxB);
                if (maxA < minB || maxB < minA)
                {
                    return true;
                }
            }
            return false;
        }

        static void Project(Vector2[] pts, Vector2 axis, out float min, out float max)
        {
            min = float.MaxValue;
            max = float.MinValue;
            foreach (var p in pts)
            {
                float d = p.x * axis.x + p.y * axis.y;
                min = Math.Min(min, d);
                max = Math.Max(max, d);
            }
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);

        internal override Vector2[] WorldCorners()
        {
            float hx = size.x * 0.5f, hy = size.y * 0.5f;
            var t = transform;
            return new Vector2[]
            {
                t.TransformPoint(new Vector3(offset.x - hx, offset.y - hy, 0)),
                t.TransformPoint(new Vector3(offset.x + hx, offset.y - hy, 0)),
                t.TransformPoint(new Vector3(offset.x + hx, offset.y + hy, 0)),
                t.TransformPoint(new Vector3(offset.x - hx, offset.y + hy, 0)),
            };
        }
    }

    public class Rigidbody2D : Component
    {
        // Held only: nothing in the game moves a body by velocity.
        public Vector2 velocity;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point;

        public Transform transform
        {
            // This is always the collider's own transform, whereas Unity's RaycastHit2D gives the
            // attached Rigidbody2D's transform when there is one, which can be a parent's.
            get { return collider != null ? collider.transform : null; }
        }

        public static implicit operator bool(RaycastHit2D hit)
        {
            return hit.collider != null;
        }
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = -5;
        static HashSet<ModuleLoop.Pair> touching = new HashSet<ModuleLoop.Pair>();

        // Point-exact: the ray is tested at its origin only (the game casts with a zero direction).
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            foreach (var c in ModuleLoop.Live(Collider2D.all))
            {
                if (c.isActiveAndEnabled && (layerMask & (1 << c.gameObject.layer)) != 0 && c.OverlapPoint(origin))
                {
                    return new RaycastHit2D { collider = c, point = origin };
                }
            }
            return new RaycastHit2D();
        }

        // Sends OnTriggerEnter2D/OnTriggerExit2D for pairs where one side has a Rigidbody2D and one is a trigger.
        internal static void StepTriggers()
        {
            var cols = ModuleLoop.Live(Collider2D.all).FindAll(c => c.isActiveAndEnabled);
            var now = new HashSet<ModuleLoop.Pair>();
            foreach (var a in cols)
            {
                if (a.attachedRigidbody == null)
                {
                    continue;
                }
                foreach (var b in cols)
                {
                    var pair = new ModuleLoop.Pair(a, b);
                    if (b.gameObject != a.gameObject && (a.isTrigger || b.isTrigger) && !now.Contains(pair) && a.Overlaps(b))
                    {
                        now.Add(pair);
                    }
                }
            }
            touching = ModuleLoop.SendChanges(touching, now, "OnTriggerEnter2D", "OnTriggerExit2D");
        }
    }
}
