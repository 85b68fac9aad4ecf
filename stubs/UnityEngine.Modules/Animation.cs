// Stand-in for the engine's animation types: the Animator records the triggers it is given and plays nothing.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        // Settable here, since no clip assets are imported.
        public float length { get; set; }
    }

    public class RuntimeAnimatorController : Object
    {
        readonly AnimationClip[] clips;

        public RuntimeAnimatorController(params AnimationClip[] clips)
        {
            this.clips = clips ?? new AnimationClip[0];
        }

        public virtual AnimationClip[] animationClips
        {
            get { return clips.ToArray(); }
        }
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly Dictionary<string, AnimationClip> overrides = new Dictionary<string, AnimationClip>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public AnimatorOverrideController()
        {
        }

        public AnimatorOverrideController(RuntimeAnimatorController controller)
        {
            runtimeAnimatorController = controller;
        }

        AnimationClip[] Originals
        {
            get { return runtimeAnimatorController != null ? runtimeAnimatorController.animationClips : new AnimationClip[0]; }
        }

        // By the name of the controller's original clip: the override, else the original.
        public AnimationClip this[string name]
        {
            get
            {
                AnimationClip c;
                return overrides.TryGetValue(name, out c) && c != null ? c : Originals.FirstOrDefault(o => o != null && o.name == name);
            }
            set { overrides[name] = value; }
        }

        public override AnimationClip[] animationClips
        {
            get { return Originals.Select(o => o == null ? null : this[o.name]).ToArray(); }
        }
    }

    public class Animator : Behaviour
    {
        // Every trigger set, in order.
        public readonly List<string> triggers = new List<string>();
        public float speed = 1f;
        public RuntimeAnimatorController runtimeAnimatorController;

        public void SetTrigger(string name)
        {
            triggers.Add(name);
        }
    }
}
