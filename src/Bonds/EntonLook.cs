/*
 * Swaps a formed orb's look for the enton shuriken prefab over a short time. Catch parents a tiny
 * copy of the prefab to the orb and silences the orb's own particles and lights. Spread is called
 * every frame with the time since the catch; it grows that copy and then hides the orb's meshes.
 */
using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage.Bonds
{
    internal static class EntonLook
    {
        public const float catchTime = 0.4f;
        const float spreadAt = 0.55f;
        const float overSize = 1.04f;

        public static GameObject Catch(GameObject orb)
        {
            // Returns null, changing nothing, when the orb or the prefab is missing.
            if (!orb || !SageAssets.entonShurikenPrefab) return null;

            GameObject black = Object.Instantiate(SageAssets.entonShurikenPrefab, orb.transform);
            black.transform.localPosition = Vector3.zero;
            black.transform.localRotation = Quaternion.identity;
            black.transform.localScale = Vector3.one * 0.05f;

            // The IsChildOf checks spare the new copy. Particles only stop emitting, so ones
            // already alive play out.
            foreach (ParticleSystem particles in orb.GetComponentsInChildren<ParticleSystem>(true))
                if (!particles.transform.IsChildOf(black.transform))
                    particles.Stop(false, ParticleSystemStopBehavior.StopEmitting);
            foreach (Light light in orb.GetComponentsInChildren<Light>(true))
                if (!light.transform.IsChildOf(black.transform))
                    light.enabled = false;
            return black;
        }

        public static void Spread(GameObject orb, GameObject black, float time)
        {
            if (!orb || !black) return;
            float t = Mathf.Clamp01(time / catchTime);
            // Uses an ease-out curve. At time 0.2, t is 0.5 and the eased value 0.75, giving a
            // scale of 0.05 + 0.75 × 0.99 ≈ 0.79. The scale settles at 1.04.
            black.transform.localScale = Vector3.one * Mathf.Lerp(0.05f, overSize, 1f - (1f - t) * (1f - t));
            // Meshes stay visible until t reaches 0.55, which is 0.22 s after the catch.
            if (t < spreadAt) return;
            foreach (MeshRenderer mesh in orb.GetComponentsInChildren<MeshRenderer>())
                if (!mesh.transform.IsChildOf(black.transform))
                    mesh.enabled = false;
        }
    }
}
