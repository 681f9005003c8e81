using System.Collections.Generic;
using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage
{
    /// <summary>The Sage's and his clones' animator: clip lengths by state, and states the controller may lack.</summary>
    public static class SageAnimator
    {
        /// <summary>The length a clip is taken to have when the controller holds no clip of that name.</summary>
        public const float defaultClipLength = 1f;
        static readonly Dictionary<string, float> lengths = new Dictionary<string, float>();

        /// <summary>Reads the clip lengths of the model's controller.</summary>
        public static void Init(GameObject model)
        {
            var animator = model ? model.GetComponentInChildren<Animator>() : null;
            if (!animator || !animator.runtimeAnimatorController) return;
            foreach (var clip in animator.runtimeAnimatorController.animationClips)
                if (clip) lengths[clip.name] = clip.length;
        }

        /// <summary>The length in seconds of the clip behind that state.</summary>
        public static float ClipLength(string state) => state != null && lengths.TryGetValue(state, out float length) ? length : defaultClipLength;

        /// <summary>The state if the animator has it on that layer, else the fallback.</summary>
        public static string Resolve(Animator animator, string layer, string state, string fallback)
        {
            if (!animator) return fallback;
            int layerIndex = animator.GetLayerIndex(layer);
            return layerIndex >= 0 && animator.HasState(layerIndex, Animator.StringToHash(state)) ? state : fallback;
        }
    }
}
