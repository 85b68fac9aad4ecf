// Stand-in for UnityEngine's MonoBehaviour, coroutines and player loop: messages found by name, frames driven by the host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// There is no FixedUpdate entry, so the physics-step callback that Unity sends to
        /// behaviours has no slot in this loop.
        /// </summary>
        internal enum Messages { Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy }
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, MethodInfo[]> tables = new Dictionary<Type, MethodInfo[]>();
        static readonly Dictionary<string, MethodInfo> named = new Dictionary<string, MethodInfo>();
        internal bool awoken, started, enableCalled;

        static MethodInfo Find(Type type, string name, bool withArg)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Flags))
                {
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= (withArg ? 1 : 0)) return m;
                }
            }
            return null;
        }

        MethodInfo Method(Messages m)
        {
            Type type = GetType();
            if (!tables.TryGetValue(type, out MethodInfo[] table))
            {
                table = new MethodInfo[7];
                for (int i = 0; i < 7; i++) table[i] = Find(type, ((Messages)i).ToString(), false);
                tables[type] = table;
            }
            return table[(int)m];
        }

        object Invoke(MethodInfo m, object arg)
        {
            try
            {
                return m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (ArgumentException e)
            {
                Debug.LogException(e);
            }
            return null;
        }

        internal object Call(Messages msg)
        {
            MethodInfo m = Method(msg);
            return m == null ? null : Invoke(m, null);
        }

        internal void CallMessage(string name, object arg)
        {
            MethodInfo m = FindNamed(name);
            if (m != null) Invoke(m, arg);
        }

        MethodInfo FindNamed(string name)
        {
            string key = GetType().AssemblyQualifiedName + "|" + name;
            if (!named.TryGetValue(key, out MethodInfo m)) named[key] = m = Find(GetType(), name, true);
            return m;
        }

        internal void ActiveChanged(bool now)
        {
            if (now)
            {
                if (!awoken)
                {
                    awoken = true;
                    Call(Messages.Awake);
                    if (destroyed || !gameObject.activeInHierarchy) return;
                }
                if (m_enabled) SetEnabledState(true);
            }
            else
            {
                SetEnabledState(false);
                StopAllCoroutines();
            }
        }

        internal void SetEnabledState(bool on)
        {
            if (on == enableCalled) return;
            enableCalled = on;
            Call(on ? Messages.OnEnable : Messages.OnDisable);
        }

        internal void RunStart()
        {
            started = true;
            if (Call(Messages.Start) is IEnumerator e) StartCoroutine(e);
        }

        public Coroutine StartCoroutine(IEnumerator routine) => Begin(routine, null);

        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            MethodInfo m = FindNamed(methodName);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return Begin(Invoke(m, value) as IEnumerator, methodName);
        }

        Coroutine Begin(IEnumerator routine, string method)
        {
            if (routine == null) return null;
            if (destroyed || !gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine, method);
            EngineLoop.running.Add(c);
            c.Step();
            return c;
        }

        public void StopCoroutine(string methodName) => Stop(c => c.method == methodName);
        public void StopCoroutine(IEnumerator routine) => Stop(c => c.root == routine);

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.done = true;
        }

        public void StopAllCoroutines() => Stop(c => true);

        void Stop(Predicate<Coroutine> match)
        {
            foreach (Coroutine c in EngineLoop.running)
            {
                if (c.owner == (object)this && match(c)) c.done = true;
            }
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    // Yielded like a nested routine: waits while keepWaiting is true, checked once per frame.
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < until;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal readonly string method;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        List<Coroutine> waiters;
        object wait;
        float until;
        int frame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator root, string method)
        {
            this.owner = owner;
            this.root = root;
            this.method = method;
            stack.Push(root);
        }

        internal bool Ready(bool endOfFrame)
        {
            if (done) return false;
            if (wait is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame || frame == Time.frameCount) return false;
            if (wait is WaitForSeconds) return Time.time >= until;
            if (wait is Coroutine c) return c.done;
            if (wait is AsyncOperation op) return op.isDone;
            // A null or any other unrecognized yield resumes on the next frame, since this loop
            // has no fixed-step phase in which Unity would resume a WaitForFixedUpdate.
            return true;
        }

        internal void Step()
        {
            frame = Time.frameCount;
            wait = null;
            while (!done)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    stack.Clear();
                    more = false;
                }
                if (done) return;
                if (!more)
                {
                    if (stack.Count > 0) stack.Pop();
                    if (stack.Count == 0)
                    {
                        done = true;
                        ResumeWaiters();
                    }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                if (y is WaitForSeconds w) until = Time.time + w.seconds;
                if (y is Coroutine c && !c.done) (c.waiters = c.waiters ?? new List<Coroutine>()).Add(this);
                wait = y;
                return;
            }
        }

        // A routine waiting on this one goes on in the same frame, as in the engine.
        void ResumeWaiters()
        {
            if (waiters == null) return;
            foreach (Coroutine c in waiters)
            {
                if (!c.done && c.wait == this) c.Step();
            }
        }
    }

    public static class EngineLoop
    {
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> running = new List<Coroutine>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<KeyValuePair<float, Object>> timedDestroys = new List<KeyValuePair<float, Object>>();
        public static event Action OnBeforeUpdate, OnAfterUpdate;

        internal static void Forget(MonoBehaviour mb)
        {
            mb.StopAllCoroutines();
            behaviours.Remove(mb);
        }

        static void Raise(Action a)
        {
            if (a == null) return;
            foreach (Action h in a.GetInvocationList())
            {
                try
                {
                    h();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (c.Ready(endOfFrame)) c.Step();
            }
            running.RemoveAll(c => c.done);
        }

        /// <summary>
        /// The host calls this once per frame, and it runs the whole frame in one pass; Unity's
        /// player loop also runs FixedUpdate physics steps and renders the frame, and neither
        /// happens here.
        /// </summary>
        public static void Frame(float unscaledDeltaSeconds)
        {
            Time.Advance(unscaledDeltaSeconds);
            Input.NewFrame();
            foreach (var d in timedDestroys.ToArray())
            {
                if (Time.time < d.Key) continue;
                timedDestroys.Remove(d);
                Object.Destroy(d.Value);
            }
            SceneManagement.SceneManager.Tick();
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (!mb.started && mb.awoken && !mb.destroyed && mb.isActiveAndEnabled) mb.RunStart();
            }
            Raise(OnBeforeUpdate);
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) mb.Call(MonoBehaviour.Messages.Update);
            }
            RunCoroutines(false);
            Raise(OnAfterUpdate);
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) mb.Call(MonoBehaviour.Messages.LateUpdate);
            }
            // End-of-frame routines run right after LateUpdate because no rendering step exists
            // here, while Unity resumes them only after the frame has been rendered.
            RunCoroutines(true);
            FlushDestroys();
        }

        static void FlushDestroys()
        {
            while (destroyQueue.Count > 0)
            {
                Object[] list = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object o in list) Object.DestroyImmediate(o);
            }
        }

        public static void Reset()
        {
            foreach (GameObject go in GameObject.all.ToArray())
            {
                if (go.transform.parent == null) Object.DestroyImmediate(go);
            }
            foreach (GameObject go in GameObject.all.ToArray()) Object.DestroyImmediate(go);
            destroyQueue.Clear();
            timedDestroys.Clear();
            running.Clear();
            behaviours.Clear();
            Time.Reset();
            Input.Reset();
            SceneManagement.SceneManager.Reset();
        }
    }
}
