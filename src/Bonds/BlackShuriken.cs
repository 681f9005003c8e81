/*
 * Reacts to the "TeamUp.BlackShuriken" reaction. It removes tracked burst spheres near the
 * reaction point and replays a sphere effect there. Init tags the burst effect prefab with
 * SphereSeen, so spawned copies list themselves in SphereSeen.all, which OnBlack then scans.
 */
using System.Collections.Generic;
using KizunaMod;
using RoR2;
using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage.Bonds
{
    internal static class BlackShuriken
    {
        const float secondAt = 0.6f;
        /// <summary>
        /// Evaluates to 1.95, which is below the 2.2 checked in OnBlack, so with these values the
        /// spawn at 1.2 s does not run.
        /// </summary>
        static float BlackTime => 1.3f + 0.65f;

        public static void Init()
        {
            // Adds the tracker to the prefab only once, so copies spawned from it carry it.
            if (SageAssets.rasenShurikenBurstEffect && !SageAssets.rasenShurikenBurstEffect.GetComponent<SphereSeen>())
                SageAssets.rasenShurikenBurstEffect.AddComponent<SphereSeen>();
            KizunaReactions.On("TeamUp.BlackShuriken", OnBlack);
        }

        static void OnBlack(KizunaReactions.Reaction reaction)
        {
            Vector3 at = reaction.point;
            // A value of zero or less falls back to a radius of 8.
            float radius = reaction.value > 0f ? reaction.value : 8f;
            // Scans a snapshot of the registry. 6.25 is 2.5 squared, so spheres within 2.5 units
            // of the point are destroyed.
            foreach (SphereSeen shown in new List<SphereSeen>(SphereSeen.all))
                if (shown && (shown.transform.position - at).sqrMagnitude < 6.25f)
                    Object.Destroy(shown.gameObject);
            GameObject sphere = SageAssets.entonSphereEffect ? SageAssets.entonSphereEffect : SageAssets.rasenShurikenBurstEffect;
            if (sphere)
            {
                EffectManager.SpawnEffect(sphere, new EffectData { origin = at, scale = radius }, false);
                Kizuna.Later(secondAt, () => EffectManager.SpawnEffect(sphere, new EffectData { origin = at, scale = radius }, false));
                if (BlackTime > 2.2f)
                    Kizuna.Later(1.2f, () => EffectManager.SpawnEffect(sphere, new EffectData { origin = at, scale = radius }, false));
            }
            if (reaction.b)
                Util.PlaySound(SageSounds.amaterasu, reaction.b.gameObject);
        }
    }

    /// <summary>
    /// Static registry of enabled instances: each is added in OnEnable and removed in OnDisable.
    /// </summary>
    public class SphereSeen : MonoBehaviour
    {
        public static readonly List<SphereSeen> all = new List<SphereSeen>();
        void OnEnable() => all.Add(this);
        void OnDisable() => all.Remove(this);
    }
}
