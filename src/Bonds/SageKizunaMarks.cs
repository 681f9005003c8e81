using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using RoR2;
using RoR2.Audio;
using KizunaMod;
using NarutoSageMod.Forms;
using NarutoSageMod.Modules;
using NarutoSageMod.Survivors.NarutoSage.SkillStates;
using NarutoSageMod.Survivors.NarutoSage.Components;

namespace NarutoSageMod.Survivors.NarutoSage.Bonds
{
    // Hooks Sage into the bond system: registers its parts and answers the partners' signals.
    internal static class SageKizuna
    {
        /// <summary>
        /// A distance in world units, compared squared below so no square root is needed.
        /// </summary>
        private const float cloneEnergyRange = 60f;
        private const float cloneEnergySeconds = 3f;

        private const float sealGatherRate = 2f;

        public static GameObject energyStreakEffect;

        private const float formulaPoints = 3f;
        private const float clonePoints = 1f;
        private const float orbPoints = 0.5f;
        private const float chibakuPoints = 3f;
        private const float artToldInterval = 2f;

        public static void Init(AssetBundle assetBundle)
        {
            // The gather effect is tuned before it is registered, so the registered prefab already
            // carries these settings.
            GameObject gather = Asset.LoadEffect(assetBundle, "KizunaChargeSage", true);
            if (gather)
            {
                gather.GetComponent<DestroyOnTimer>().duration = 1.2f;
                gather.GetComponent<EffectComponent>().positionAtReferencedTransform = false;
            }

            // A streak that flies from its start point to its origin. DoNotPool, so each flight starts fresh.
            energyStreakEffect = Asset.LoadEffect(assetBundle, "KizunaEnergyStreak", "", false);
            if (energyStreakEffect)
            {
                energyStreakEffect.GetComponent<DestroyOnTimer>().duration = 1.1f;
                // DoNotPool is set so each spawn gets a fresh EnergyStreak and reads its own start
                // point.
                energyStreakEffect.GetComponent<VFXAttributes>().DoNotPool = true;
                energyStreakEffect.AddComponent<EnergyStreak>();
            }

            Kizuna.RegisterCharacter("NarutoSageBody", FormController.Shown, gather);

            Kizuna.RegisterPart<EntonRasenShurikenSage>("EntonRasenShuriken", "NarutoSageBody");
            Kizuna.RegisterPart<RasenTarenganSage>("RasenTarengan", "NarutoSageBody");
            Kizuna.RegisterPart<GoemonSage>("Goemon", "NarutoSageBody");
            Kizuna.RegisterPart<HiraishinRasenShurikenSage>("HiraishinRasenShuriken", "NarutoSageBody");
            Content.AddEntityState(typeof(EntonRasenShurikenSage));
            Content.AddEntityState(typeof(RasenTarenganSage));
            Content.AddEntityState(typeof(GoemonSage));
            Content.AddEntityState(typeof(HiraishinRasenShurikenSage));
            Kizuna.RegisterPart<KuramaKumiteSage>("KuramaKumite", "NarutoSageBody");
            Kizuna.RegisterPart<SwapShurikenSage>("SwapShuriken", "NarutoSageBody");
            Content.AddEntityState(typeof(KuramaKumiteSage));
            Content.AddEntityState(typeof(SwapShurikenSage));

            SageValley.Register();

            Kizuna.RegisterCheck("NarutoSage.Meditating", body => body.HasBuff(SageBuffs.meditatingBuff));
            Kizuna.Share("NarutoSage.KumiteWave", SageAssets.kumiteWaveEffect);
            Kizuna.Share("NarutoSage.EnergyStreak", energyStreakEffect);

            // A partner's clone vanishing close by feeds natural energy and Senjutsu.
            Kizuna.On("NarutoShippuden.CloneGone", signal =>
            {
                if (!signal.source) return;
                foreach (CharacterBody partner in Kizuna.Partners(signal.source, "NarutoSageBody"))
                {
                    if ((partner.corePosition - signal.point).sqrMagnitude > cloneEnergyRange * cloneEnergyRange) continue;
                    NaturalEnergy.AddProgress(partner, cloneEnergySeconds);
                    Senjutsu.Add(partner, clonePoints);
                    if (energyStreakEffect)
                        EffectManager.SpawnEffect(energyStreakEffect, new EffectData
                        {
                            origin = partner.corePosition,
                            start = signal.point
                        }, true);
                }
            });

            // A partner's landed orb: small change.
            Kizuna.On("NarutoSixPaths.OrbLanded", signal => Points(signal, orbPoints));

            // A partner's capture counts for Sage too.
            Kizuna.On("SasukeRinnegan.ChibakuCaught", signal => Points(signal, chibakuPoints));

            // Throttle times are cleared at each stage start, so bodies from the last stage are
            // not kept as keys.
            Stage.onServerStageBegin += _ => lastArtTold.Clear();
        }

        // Gathering is faster while a partnered Sasuke is transformed.
        public static float GatherRate(CharacterBody sage)
        {
            foreach (CharacterBody body in Kizuna.Partners(sage, "SasukeShippudenBody"))
                if (Kizuna.Transformed(body)) return sealGatherRate;
            return 1f;
        }

        public static void OnHit(DamageReport report)
        {
            DamageInfo info = report.damageInfo;
            CharacterBody body = report.attackerBody;
            // Only the server handles this, and void deaths are skipped.
            if (!NetworkServer.active || !report.victimBody || (info.damageType.damageType & DamageType.VoidDeath) != 0)
                return;

            // A wind-marked hit on an enemy counts as a landed art.
            if (KizunaMarks.Has(info, KizunaMarks.wind) && report.attackerTeamIndex != report.victimTeamIndex)
                ArtLanded(body, (info.damageType.damageSource & DamageSource.Special) != 0);

            // With Minato as a partner, a hit that claims his formula gives Senjutsu and a charge.
            if (Kizuna.Partners(body, "MinatoBody").Count == 0
                || !Kizuna.Check("Minato.FormulaClaim", report.victimBody)) return;

            Senjutsu.Add(body, formulaPoints);
            NaturalEnergy.AddCharge(body);

            if (energyStreakEffect)
                EffectManager.SpawnEffect(energyStreakEffect, new EffectData
                {
                    origin = body.corePosition,
                    start = report.victimBody.corePosition
                }, true);
        }

        /// <summary>
        /// The key is each Sage together with whether the hit was from a special, so both kinds
        /// have their own timer.
        /// </summary>
        private static readonly Dictionary<(CharacterBody sage, bool special), float> lastArtTold
            = new Dictionary<(CharacterBody, bool), float>();

        // At most one art told per interval, for each Sage and kind of hit.
        private static void ArtLanded(CharacterBody sage, bool special)
        {
            if (lastArtTold.TryGetValue((sage, special), out float at)
                && Time.fixedTime - at < artToldInterval) return;
            lastArtTold[(sage, special)] = Time.fixedTime;
            Kizuna.Raise("NarutoSage.ArtHit", sage, sage.corePosition);
        }

        // Gives the points to each partnered Sage.
        private static void Points(Kizuna.Signal signal, float points)
        {
            if (!signal.source) return;
            foreach (CharacterBody body in Kizuna.Partners(signal.source, "NarutoSageBody"))
                Senjutsu.Add(body, points);
        }

        // A Kurama Kumite hit on a living enemy is told to the partners.
        public static void KumiteLanded(DamageReport report)
        {
            if (!NetworkServer.active || !report.victim || !report.victim.alive
                || report.attackerTeamIndex == report.victimTeamIndex) return;
            Kizuna.Raise("NarutoSage.KumiteHit", new Kizuna.Signal
            {
                source = report.attackerBody,
                other = report.victimBody,
                point = report.victimBody.corePosition
            });
        }

        // Tells the partners that Sage gained energy.
        public static void EnergyGained(CharacterBody sage)
        {
            if (NetworkServer.active && sage)
                Kizuna.Raise("NarutoSage.EnergyGained", sage, sage.corePosition);
        }
    }

    // Flies the effect from its start point to its origin on a low arc, then stops emitting.
    public class EnergyStreak : MonoBehaviour
    {
        public const float flightTime = 0.5f;
        private const float arcHeight = 1.5f;

        private Vector3 from;
        private Vector3 to;
        private float age;
        private bool landed;

        void Start()
        {
            EffectComponent effect = GetComponent<EffectComponent>();
            to = transform.position;
            // The effect flies from its start point in effectData to the spawn position. Without
            // data it starts and ends in place.
            from = effect && effect.effectData != null ? effect.effectData.start : to;
            transform.position = from;

            TrailRenderer trail = GetComponent<TrailRenderer>();
            // The trail is cleared after the jump to the start, so no streak is drawn from the
            // spawn point.
            if (trail) trail.Clear();
        }

        void Update()
        {
            if (landed) return;

            age += Time.deltaTime;
            float p = Mathf.Clamp01(age / flightTime);
            // The parabola 4p(1 - p) is 0 at both ends and peaks at p = 0.5, reaching arcHeight
            // (1.5) there.
            transform.position = Vector3.Lerp(from, to, p)
                + Vector3.up * (arcHeight * 4f * p * (1f - p));

            if (p < 1f) return;

            // Emitters stop but the object stays, so particles fade out until DestroyOnTimer
            // removes it.
            landed = true;
            foreach (ParticleSystem particle in GetComponentsInChildren<ParticleSystem>())
                particle.Stop();
            TrailRenderer trail = GetComponent<TrailRenderer>();
            if (trail) trail.emitting = false;
        }
    }
}
