// Stand-in for Unity's Animator, AnimatorClipInfo, AnimationClip and legacy Animation (UnityEngine).
// No curves are sampled: the Animator remembers its parameters and the state last played or triggered,
// and reports that state as its current clip.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public AnimationClip(string name) { this.name = name; }
    }

    public struct AnimatorClipInfo
    {
        private readonly AnimationClip animationClip;
        public AnimatorClipInfo(AnimationClip clip) { animationClip = clip; }
        public AnimationClip clip { get { return animationClip; } }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        private readonly Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
        private string state = "Entry";

        public float speed = 1f;

        /// <summary>
        /// Jumping to a state named after the trigger is this stub's own shortcut; Unity only sets
        /// the parameter for transitions.
        /// </summary>
        public void SetTrigger(string name) { parameters[name] = true; EnterState(name); }
        public void SetBool(string name, bool value) { parameters[name] = value; }
        public bool GetBool(string name) { object v; return parameters.TryGetValue(name, out v) && v is bool && (bool)v; }

        public void SetLayerWeight(int layerIndex, float weight) { }

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) { EnterState(stateName); }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            AnimationClip clip;
            if (!clips.TryGetValue(state, out clip)) clips[state] = clip = new AnimationClip(state);
            return new[] { new AnimatorClipInfo(clip) };
        }

        // A stable 32-bit FNV-1a hash of the name, standing in for Unity's name hash.
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char ch in name) { h ^= ch; h *= 16777619; }
                return (int)h;
            }
        }

        private void EnterState(string name) { state = name; }
    }

    public class Animation : Behaviour
    {
        public AnimationClip clip;

        public bool Play()
        {
            return clip != null;
        }

        public bool Play(string animation) { return true; }
    }
}
