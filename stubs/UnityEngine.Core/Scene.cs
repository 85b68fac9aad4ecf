// Stand-in for UnityEngine.SceneManagement and AsyncOperation: scenes are builder callbacks the host registers by name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; protected internal set; }
        public float progress { get; protected internal set; }
        public bool allowSceneActivation { get; set; } = true;
        /// <summary>
        /// Stored but never read in this stub, so queued loads activate strictly in request order;
        /// in Unity the priority value orders queued async operations.
        /// </summary>
        public int priority { get; set; }
        /// <summary>
        /// A handler added after Finish has run is never called in this stub, while Unity calls a
        /// handler added to an already completed operation right away.
        /// </summary>
        public event Action<AsyncOperation> completed;

        protected internal void Finish()
        {
            progress = 1f;
            isDone = true;
            completed?.Invoke(this);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        internal int handle;
        public string name { get; internal set; }
        public bool IsValid() => handle != 0;
        public bool isLoaded { get { int h = handle; return h != 0 && SceneManager.loaded.Any(s => s.handle == h); } }
        public override string ToString() => name;
    }

    public static class SceneManager
    {
        class Pending
        {
            public string name;
            public LoadSceneMode mode;
            public AsyncOperation op;
            public bool sync;
        }

        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<Pending> pending = new List<Pending>();
        internal static readonly List<Scene> loaded = new List<Scene>();
        static Scene active;
        static int nextHandle = 1;

        public static int sceneCount => loaded.Count;
        public static void Register(string name, Action build) => builders[name] = build;
        public static Scene GetActiveScene() => active;
        public static Scene GetSceneByName(string name) => loaded.FirstOrDefault(s => s.name == name);

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            active = scene;
            return true;
        }

        // Loads during the next frame, as the engine does.
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Queue(sceneName, mode, true);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Queue(sceneName, mode, false);

        static AsyncOperation Queue(string name, LoadSceneMode mode, bool sync)
        {
            if (!builders.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered");
                return null;
            }
            var p = new Pending { name = name, mode = mode, op = new AsyncOperation(), sync = sync };
            pending.Add(p);
            return p.op;
        }

        internal static void Tick()
        {
            foreach (Pending p in pending.ToArray())
            {
                if (!p.sync && p.op.progress < 0.9f)
                {
                    p.op.progress = Math.Min(0.9f, p.op.progress + 0.45f);
                    return;
                }
                if (!p.op.allowSceneActivation) return;
                pending.Remove(p);
                Activate(p);
            }
        }

        static void Activate(Pending p)
        {
            if (p.mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in GameObject.all.ToArray())
                {
                    if (go.transform.parent == null && !go.dontDestroy) Object.DestroyImmediate(go);
                }
                loaded.Clear();
            }
            var scene = new Scene { handle = nextHandle++, name = p.name };
            loaded.Add(scene);
            if (p.mode == LoadSceneMode.Single || !active.IsValid()) active = scene;
            try
            {
                builders[p.name]();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            p.op.Finish();
        }

        internal static void Reset()
        {
            pending.Clear();
            loaded.Clear();
            active = default(Scene);
        }
    }
}
