/*
 * Stages a vanishing strike run. The sage appears, senses and marks the target, then vanishes. It
 * then repeatedly reappears to strike and vanish again, and finally drops in for a launching last
 * hit. Three counters walk the same strike times at fixed offsets (appear 0.16 s early, hit on
 * time, hide 0.12 s after), and each acts only on even strike indexes. While loops let one slow
 * fixed step catch up on several due strikes. Damage fires only on the authority; effects and
 * sounds run everywhere.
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
    public class MistKumiteSage : SageKizunaPart
    {
        /// <summary>
        /// Lead time of Show before each strike; Show also divides it by the clip's landing share
        /// to get the playback value.
        /// </summary>
        const float showBefore = 0.16f;
        const float hideAfter = 0.12f;
        const float finisherShare = 0.2f;
        /// <summary>
        /// Playback value shared by the finisher swing and the Drop clip.
        /// </summary>
        const float finisherTime = 0.6f;
        const float launchForce = 2400f;

        GameObject gather;
        /// <summary>
        /// Each counter holds how many strike indexes its loop has passed, odd ones included, even
        /// though those do nothing here.
        /// </summary>
        int shown;
        int struck;
        int gone;
        /// <summary>
        /// Set when the finisher swing starts, so it plays once.
        /// </summary>
        bool finishing;

        public override void OnEnter()
        {
            base.OnEnter();
            if (combo == null) return;
            Smoke(characterBody.corePosition, 1.2f);
            Smoke(Appear(Frame(combo["sageSide"], -combo["standDistance"], 0)) + Vector3.up * 0.6f, 1f);
            Util.PlaySound(SageSounds.summonPuff, gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (combo == null) return;
            Hold();
            if (Passed("sense")) { Sense(); }
            if (Passed("mark")) { Mark(); }
            if (Passed("vanish")) { Vanish(); }
            int n = KizunaCombos.MistStrikeCount(combo);
            // With n = 4, the sage shows, strikes and hides for strikes 0 and 2; strikes 1 and 3
            // only advance the counters.
            while (shown < n && fixedAge >= KizunaCombos.MistStrikeTime(combo, shown) - showBefore) { if (shown % 2 == 0) Show(shown); shown++; }
            while (struck < n && fixedAge >= KizunaCombos.MistStrikeTime(combo, struck)) { if (struck % 2 == 0) Strike(struck); struck++; }
            while (gone < n && fixedAge >= KizunaCombos.MistStrikeTime(combo, gone) + hideAfter) { if (gone % 2 == 0) Vanish(); gone++; }
            if (Passed("drop")) { Drop(); }
            // The finisher swing starts 0.12 s before the last beat, so the clip is already
            // underway when Last hits.
            if (!finishing && fixedAge >= combo["last"] - 0.12f)
            {
                finishing = true;
                PlayCrossfade("FullBody, Override", "Kumite4", "Roll.playbackRate", finisherTime, 0.04f);
                Util.PlaySound(SageSounds.kumiteSwing, gameObject);
                StormVoice.Say(gameObject, SageVoiceLines.Finisher, 1f, true);
            }
            if (Passed("last")) { Last(); }
        }

        void Sense()
        {
            PlayCrossfade("FullBody, Override", "Land", "Roll.playbackRate", 1.2f, 0.08f);
            Transform chest = FindModelChild("Chest");
            if (SageAssets.energyGatherPrefab != null)
            {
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

        void Mark()
        {
            if (gather != null) UnityEngine.Object.Destroy(gather);
            gather = null;
            if (SageAssets.kumiteWaveEffect != null)
            {
                for (int i = 0; i < 3; i++)
                {
                    EffectManager.SpawnEffect(SageAssets.kumiteWaveEffect, new EffectData {
                        origin = target + Vector3.up * (0.6f + 0.7f * i)
                    }, false);
                }
            }
            Util.PlaySound(SageSounds.rasenganForm, gameObject);
        }

        void Vanish()
        {
            Smoke(characterBody.corePosition, 0.9f);
            SetHidden(true);
        }

        void Show(int k)
        {
            // Even k values 0, 2, 4 and 6 give c = 0, 1, 2 and 0, cycling through the three clips.
            int c = (k / 2) % clips.Length;
            Vector3 where = Appear(KizunaCombos.MistStrikeSpot(combo, target, forward, k));
            Face(target - where);
            SetHidden(false);
            Smoke(where + Vector3.up * 0.6f, 0.8f);
            // Lead time over landing share, clamped to 0.35..0.9: 0.46 for Kumite2, 0.8 for
            // Kumite3, and 0.94 clamped to 0.9 for Kumite1.
            PlayCrossfade("FullBody, Override", clips[c], "Roll.playbackRate",
                Mathf.Clamp(showBefore / landShare[c], 0.35f, 0.9f), 0.03f);
            Util.PlaySound(SageSounds.kumiteSwing, gameObject);
        }

        void Strike(int k)
        {
            // Every strike hits one unit above target, whatever spot Show chose for the sage.
            Vector3 spot = target + Vector3.up;
            if (SageAssets.kumiteWaveEffect != null)
            {
                EffectManager.SpawnEffect(SageAssets.kumiteWaveEffect, new EffectData { origin = spot }, false);
            }
            if (SageAssets.impactEffect != null)
            {
                EffectManager.SpawnEffect(SageAssets.impactEffect, new EffectData { origin = target, scale = 1.4f }, false);
            }
            if (SageAssets.kumiteHitSoundEvent != null)
            {
                EffectManager.SimpleSoundEffect(SageAssets.kumiteHitSoundEvent.index, spot, false);
            }
            if (!isAuthority) return;
            var bc = FinalBlast(DamageTypeCombo.GenericPrimary);
            bc.position = spot;
            bc.radius = combo["strikeReach"];
            bc.baseDamage = damageStat * combo["strikeDamage"];
            bc.baseForce = 300;
            bc.procCoefficient = 0.6f;
            bc.Fire();
        }

        void Drop()
        {
            // Reappears at the sageLast frame spot and clears any hiding left by earlier Vanish
            // calls.
            Vector3 where = Appear(Frame(0, -combo["sageLast"], 0));
            Face(target - where);
            SetHidden(false);
            Smoke(where + Vector3.up * 0.6f, 1f);
            PlayCrossfade("FullBody, Override", "Land", "Roll.playbackRate", finisherTime, 0.05f);
        }

        void Last()
        {
            // The authority-only finisher stuns, carries the longStun mark, and adds launchForce
            // upward on top of the 800 radial force.
            if (isAuthority)
            {
                var damageType = DamageTypeCombo.GenericPrimary;
                damageType.damageType |= DamageType.Stun1s;
                var bc = FinalBlast(damageType);
                bc.baseForce = 800;
                bc.bonusForce = Vector3.up * launchForce;
                KizunaMarks.Mark(bc, KizunaMarks.longStun);
                bc.Fire();
            }
            if (SageAssets.kumiteWaveEffect != null)
            {
                // Five waves stacked 0.5 apart, from 0.6 to 2.6 above target.
                for (int i = 0; i < 5; i++)
                {
                    EffectManager.SpawnEffect(SageAssets.kumiteWaveEffect, new EffectData { origin = target + Vector3.up * (0.6f + 0.5f * i) }, false);
                }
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
        /// Strike clips and their landing shares, indexed by c in Show.
        /// </summary>
        static readonly string[] clips = { "Kumite2", "Kumite3", "Kumite1" };
        static readonly float[] landShare = { 0.35f, 0.2f, 0.17f };

        public override void OnExit()
        {
            // Removes the gather object if the state ends before the mark beat.
            if (gather != null) UnityEngine.Object.Destroy(gather);
            gather = null;
            base.OnExit();
        }
    }
}
