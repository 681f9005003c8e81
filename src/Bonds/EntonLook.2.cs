using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage.Bonds
{
    // Swaps an orb's look for the Entonshuriken effect: the effect grows inside the orb over
    // the catch time, and once it is past spreadAt the orb's own meshes are hidden.
    internal static class EntonLook
    {
        const float spreadAt = 0.55f;   // of the catch: the orb's meshes show until then
        const float overSize = 1.04f;

        public const float catchTime = 0.4f;

        // The effect's starting scale.
        const float orbStart = 0.05f;

        // Parents an Entonshuriken effect to the orb and stops the orb's own particles and lights.
        public static GameObject Catch(GameObject orb)
        {
            if (!orb || !SageAssets.entonShurikenPrefab) return null;

            var swallow = Object.Instantiate(SageAssets.entonShurikenPrefab, orb.transform);
            swallow.transform.localPosition = Vector3.zero;
            swallow.transform.localRotation = Quaternion.identity;
            swallow.transform.localScale = Vector3.one * orbStart;

            // The new effect's own particles and lights are spared; only the orb's are stopped.
            foreach (var particle in orb.GetComponentsInChildren<ParticleSystem>(true))
                if (!particle.transform.IsChildOf(swallow.transform))
                    particle.Stop(withChildren: false, ParticleSystemStopBehavior.StopEmitting);
            foreach (var light in orb.GetComponentsInChildren<Light>(true))
                if (!light.transform.IsChildOf(swallow.transform))
                    light.enabled = false;
            return swallow;
        }

        // Grows the effect on an ease-out curve; past spreadAt, hides the orb's other mesh renderers.
        public static void Spread(GameObject orb, GameObject black, float time)
        {
            if (!orb || !black) return;

            float p = Mathf.Clamp01(time / catchTime);
            // Ease-out: at half the catch time p = 0.5 and the scale is already 75% of the way to
            // 1.04.
            black.transform.localScale = Vector3.one * Mathf.Lerp(orbStart, overSize, 1f - (1f - p) * (1f - p));
            // Before 55% of the catch the orb's meshes stay visible around the still small effect.
            if (p < spreadAt) return;

            // Disabled renderers are skipped by this lookup, so the hide repeats each call only
            // for ones still on.
            foreach (var renderer in orb.GetComponentsInChildren<MeshRenderer>())
                if (!renderer.transform.IsChildOf(black.transform)) renderer.enabled = false;
        }
    }
}
