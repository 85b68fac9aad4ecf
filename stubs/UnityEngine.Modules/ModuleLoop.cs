// Stand-in for the engine's per-frame module steps (audio time, 2D/3D trigger checks), run from EngineLoop.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class ModuleLoop
    {
        // Subscribes idempotently, so a loop reset that drops handlers is healed by the next new component.
        internal static void Hook()
        {
            EngineLoop.OnBeforeUpdate -= Before;
            EngineLoop.OnBeforeUpdate += Before;
            EngineLoop.OnAfterUpdate -= After;
            EngineLoop.OnAfterUpdate += After;
        }

        static void Before()
        {
            AudioSource.Step(Time.unscaledDeltaTime);
        }

        static void After()
        {
            Physics2D.StepTriggers();
            Physics.StepTriggers();
        }

        // An unordered pair of colliders, compared by reference.
        internal struct Pair : IEquatable<Pair>
        {
            internal readonly Component a, b;

            internal Pair(Component a, Component b)
            {
                this.a = a;
                this.b = b;
            }

            public bool Equals(Pair o)
            {
                return ((object)a == o.a && (object)b == o.b) || ((object)a == o.b && (object)b == o.a);
            }

            public override int GetHashCode()
            {
                return RuntimeHelpers.GetHashCode(a) ^ RuntimeHelpers.GetHashCode(b);
            }
        }

        // Sends the enter message for new pairs and the exit message for ended ones, to both sides while both exist.
        internal static HashSet<Pair> SendChanges(HashSet<Pair> old, HashSet<Pair> now, string enter, string exit)
        {
            foreach (var p in now)
            {
                if (!old.Contains(p))
                {
                    Send(p, enter);
                }
            }
            foreach (var p in old)
            {
                if (!now.Contains(p))
                {
                    Send(p, exit);
                }
            }
            return now;
        }

        static void Send(Pair p, string message)
        {
            if (p.a != null && p.b != null)
            {
                p.a.gameObject.SendMessage(message, p.b);
            }
            if (p.a != null && p.b != null)
            {
                p.b.gameObject.SendMessage(message, p.a);
            }
        }

        // Live members of a registry: destroyed ones are dropped.
        internal static List<T> Live<T>(List<T> all) where T : Object
        {
            all.RemoveAll(x => x == null);
            return new List<T>(all);
        }
    }
}
