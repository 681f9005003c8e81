/*
 * Stages a four-hit barrage. The sage appears beside the target and gathers energy, then throws
 * three blows at fixed spots and ends with a stunning slam that launches upward. Each swing starts
 * early by its landing share of blowTime so its impact meets the landing time, and each landing
 * plays effects everywhere and deals damage only on the authority. The started and landed flags
 * make each swing and blow happen once. The gather object made in Gather is removed by Flow, or by
 * OnExit if it is still alive.
 */
using System;
using KizunaMod;
using NarutoSageMod.Modules;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.Bonds
{
    public class KuramaKumiteSage : SageKizunaPart
    {
        const float blowTime = 0.6f; // s for each blow to travel and impact
        const float launchForce = 2600f;

        /// <summary>
        /// Beat keys per hit; index 3 is the slam.
        /// </summary>
        readonly string[] beats = { "blow1", "blow2", "blow3", "slam" };
        readonly bool[] started = new bool[4];
        /// <summary>
        /// Only three flags, because the slam's landing is handled by Slam on its own beat rather
        /// than by Blow.
        /// </summary>
        readonly bool[] landed = new bool[3];
        readonly Vector3[] spots = new Vector3[4];
        GameObject gather;
        Vector3 stand;

        public override void OnEnter()
        {
            base.OnEnter();
            if (combo == null) return;
            Smoke(characterBody.corePosition, 1.4f);
            stand = Appear(Frame(combo["sageSide"], -combo["sageStand"], 0));
            Smoke(stand + Vector3.up * 0.6f, 1f);
            Util.PlaySound(SageSounds.summonPuff, gameObject);
            // Computed once on entry, so every swing faces and every blow strikes these fixed
            // points.
            for (int i = 0; i < spots.Length; i++) spots[i] = KizunaCombos.KumiteHandSpot(combo, target, forward, i);
        }

        /// <summary>
        /// Blows land landDelay after their beat; blow1 at 1.0 with landDelay 0.2 lands at 1.2. The
        /// slam lands exactly on its beat.
        /// </summary>
        float LandTime(int k) => k < 3 ? combo[beats[k]] + combo["landDelay"] : combo["slam"];

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (combo == null) return;
            Hold();
            if (Passed("gather")) { Gather(); }
            if (Passed("arms")) { Flow(); }
            for (int k = 0; k < started.Length; k++)
            {
                // A swing starts landShare[k] × blowTime before landing; for the second blow that
                // is 0.35 × 0.6 = 0.21 s early.
                if (!started[k] && fixedAge >= LandTime(k) - landShare[k] * blowTime) { started[k] = true; Swing(k); }
            }
            for (int k = 0; k < landed.Length; k++)
            {
                if (!landed[k] && fixedAge >= LandTime(k)) { landed[k] = true; Blow(k); }
            }
            if (Passed("hammer")) {
                PlayCrossfade("FullBody, Override", "Land", "Roll.playbackRate",
                    (combo["slam"] - combo["hammer"]) * 1.6f, 0.08f);
                Face(target - stand);
            }
            if (Passed("slam")) { Slam(); }
        }

        void Gather()
        {
            PlayCrossfade("FullBody, Override", "Land", "Roll.playbackRate", 1.2f, 0.08f);
            Transform chest = FindModelChild("Chest");
            if (SageAssets.energyGatherPrefab != null)
            {
                // Parented to the chest, falling back to this object; its position is zeroed
                // locally while its rotation is set in world space.
                gather = UnityEngine.Object.Instantiate(SageAssets.energyGatherPrefab, chest != null ? chest : transform);
                gather.transform.localPosition = Vector3.zero;
                gather.transform.rotation = Quaternion.identity;
            }
            Transform head = FindModelChild("Head");
            if (SageAssets.kumiteWaveEffect != null)
            {
                EffectManager.SpawnEffect(SageAssets.kumiteWaveEffect, new EffectData { origin = head != null ? head.position : characterBody.corePosition }, false);
            }
            Util.PlaySound(SageSounds.chargePoured, gameObject);
            StormVoice.Say(gameObject, SageVoiceLines.Intro, 1f, true);
        }

        void Flow()
        {
            if (gather != null) UnityEngine.Object.Destroy(gather);
            gather = null;
            Vector3 top = PartnerCore(stand + Vector3.up * 6f);
            if (SageAssets.kumiteWaveEffect != null)
            {
                // Three waves at one, two and three thirds of the way from the core to top.
                for (int step = 1; step <= 3; step++)
                {
                    EffectManager.SpawnEffect(SageAssets.kumiteWaveEffect, new EffectData { origin = Vector3.Lerp(characterBody.corePosition, top, step / 3f) }, false);
                }
            }
            Util.PlaySound(SageSounds.rasenganForm, gameObject);
        }

        void Swing(int k)
        {
            Face(spots[k] - stand);
            PlayCrossfade("FullBody, Override", clips[k], "Roll.playbackRate", blowTime, 0.05f);
            Util.PlaySound(SageSounds.kumiteSwing, gameObject);
            // Only the slam swing gets the finisher line; the three blows get a grunt.
            if (k == 3)
            {
                StormVoice.Say(gameObject, SageVoiceLines.Finisher, 1f, true);
            }
            else
            {
                StormVoice.Say(gameObject, SageVoiceLines.Grunt, 0.5f, false);
            }
        }

        void Blow(int k)
        {
            Vector3 spot = spots[k];
            if (SageAssets.kumiteWaveEffect != null)
            {
                EffectManager.SpawnEffect(SageAssets.kumiteWaveEffect, new EffectData { origin = spot + Vector3.up }, false);
            }
            if (SageAssets.impactEffect != null)
            {
                EffectManager.SpawnEffect(SageAssets.impactEffect, new EffectData { origin = spot, scale = combo["blowRadius"] * 0.35f }, false);
            }
            if (SageAssets.kumiteHitSoundEvent != null)
            {
                EffectManager.SimpleSoundEffect(SageAssets.kumiteHitSoundEvent.index, spot, false);
            }
            // Damage is authority-only, with the blast moved to one unit above the spot.
            if (!isAuthority) return;
            var bc = FinalBlast(DamageTypeCombo.GenericPrimary);
            bc.position = spot + Vector3.up;
            bc.radius = combo["blowRadius"];
            bc.baseDamage = damageStat * combo["blowDamage"];
            bc.baseForce = 600;
            bc.Fire();
        }

        void Slam()
        {
            if (isAuthority)
            {
                var damageType = DamageTypeCombo.GenericPrimary;
                damageType.damageType |= DamageType.Stun1s;
                var bc = FinalBlast(damageType);
                bc.baseForce = 800;
                bc.bonusForce = Vector3.up * launchForce;
                bc.Fire();
            }
            if (SageAssets.kumiteWaveEffect != null)
            {
                EffectManager.SpawnEffect(SageAssets.kumiteWaveEffect, new EffectData { origin = target + Vector3.up }, false);
            }
            if (SageAssets.impactEffect != null)
            {
                EffectManager.SpawnEffect(SageAssets.impactEffect, new EffectData { origin = target, scale = combo.radius * 0.6f }, false);
            }
            if (SageAssets.kumiteFinisherHitSoundEvent != null)
            {
                EffectManager.SimpleSoundEffect(SageAssets.kumiteFinisherHitSoundEvent.index, target, false);
            }
        }

        /// <summary>
        /// Indexed by k: each swing's clip and the fraction of blowTime before its impact.
        /// </summary>
        static readonly string[] clips = { "Kumite1", "Kumite2", "Kumite3", "Kumite4" };
        static readonly float[] landShare = { 0.17f, 0.35f, 0.2f, 0.2f };

        public override void OnExit()
        {
            // Covers leaving before the arms beat, when Flow has not yet destroyed the gather
            // object.
            if (gather != null) UnityEngine.Object.Destroy(gather);
            gather = null;
            base.OnExit();
        }
    }
}
