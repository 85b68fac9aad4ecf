// Stand-in for the engine's 3D physics: trigger messages from oriented-box overlap (no dynamics, no queries).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        internal static readonly List<Collider> all = new List<Collider>();

        public bool enabled = true;
        public bool isTrigger;

        protected Collider()
        {
            all.Add(this);
            ModuleLoop.Hook();
        }

        // The eight world corners; corner i has bit 0 = +x, bit 1 = +y, bit 2 = +z.
        internal abstract Vector3[] WorldCorners();
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1, 1, 1);

        internal override Vector3[] WorldCorners()
        {
            var c = new Vector3[8];
            for (int i = 0; i < 8; i++)
            {
                var local = new Vector3(
                    center.x + size.x * ((i & 1) != 0 ? 0.5f : -0.5f),
                    center.y + size.y * ((i & 2) != 0 ? 0.5f : -0.5f),
                    center.z + size.z * ((i & 4) != 0 ? 0.5f : -0.5f));
                c[i] = transform.TransformPoint(local);
            }
            return c;
        }
    }

    public static class Physics
    {
        static HashSet<ModuleLoop.Pair> touching = new HashSet<ModuleLoop.Pair>();

        // Sends OnTriggerEnter/OnTriggerExit for every overlapping pair of which one is a trigger.
        internal static void StepTriggers()
        {
            // A disabled collider, or one whose object turns inactive, drops out of this list, so
            // its pairs end and get OnTriggerExit on the next step; Unity sends no exit message
            // when a collider inside a trigger is deactivated.
            var cols = ModuleLoop.Live(Collider.all).FindAll(c => c.enabled && c.gameObject.activeInHierarchy);
            var now = new HashSet<ModuleLoop.Pair>();
            for (int i = 0; i < cols.Count; i++)
            {
                for (int j = i + 1; j < cols.Count; j++)
                {
                    Collider a = cols[i], b = cols[j];
                    // Neither side needs a Rigidbody here, whereas Unity sends trigger messages
                    // only when at least one of the two colliders has an attached Rigidbody.
                    if (a.gameObject != b.gameObject && (a.isTrigger || b.isTrigger) && Overlap(a.WorldCorners(), b.WorldCorners()))
                    {
                        now.Add(new ModuleLoop.Pair(a, b));
                    }
                }
            }
            touching = ModuleLoop.SendChanges(touching, now, "OnTriggerEnter", "OnTriggerExit");
        }

        // Separating-axis test of two parallelepipeds: edges, face normals and edge crosses as axes.
        static bool Overlap(Vector3[] a, Vector3[] b)
        {
            var ea = new[] { a[1] - a[0], a[2] - a[0], a[4] - a[0] };
            var eb = new[] { b[1] - b[0], b[2] - b[0], b[4] - b[0] };
            var axes = new List<Vector3>(ea);
            axes.AddRange(eb);
            for (int i = 0; i < 3; i++)
            {
                axes.Add(Vector3.Cross(ea[i], ea[(i + 1) % 3]));
                axes.Add(Vector3.Cross(eb[i], eb[(i + 1) % 3]));
                for (int j = 0; j < 3; j++)
                {
                    axes.Add(Vector3.Cross(ea[i], eb[j]));
                }
            }
            foreach (var n in axes)
            {
                if (n.sqrMagnitude < 1e-12f)
                {
                    continue;
                }
                float minA, maxA, minB, maxB;
                Project(a, n, out minA, out maxA);
                Project(b, n, out minB, out maxB);
                if (maxA < minB || maxB < minA)
                {
                    return false;
                }
            }
            return true;
        }

        static void Project(Vector3[] pts, Vector3 axis, out float min, out float max)
        {
            min = float.MaxValue;
            max = float.MinValue;
            foreach (var p in pts)
            {
                float d = Vector3.Dot(p, axis);
                min = Math.Min(min, d);
                max = Math.Max(max, d);
            }
        }
    }
}
