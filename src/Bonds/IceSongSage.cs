/*
 * Stages a timed two-toad summon. The sage appears beside the target, two toads land ahead of it
 * and croak, then they sing a run of damage ticks that ends in an upward-launching burst.
 * FixedUpdate fires each beat by comparing fixedAge with the named times in combo, while Update
 * only resizes the toads from age. Damage fires only on the authority; sounds, effects and shakes
 * run on every instance. OnEnter fixes stand and mouths for Toads and Wave to reuse, and OnExit
 * removes whichever toads were spawned.
 */
using System;
using KizunaMod;
using NarutoSageMod.Modules;
using RoR2;
using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage.Bonds
{
    public class IceSongSage : SageKizunaPart
    {
        const float swell = 1.25f; // the toads' ceiling inflation while a note is going
        /// <summary>
        /// Half-width of each swell in seconds: Update's window spans 2 × swellTime, so a swell
        /// lasts 0.6 s and peaks 0.15 s after its beat.
        /// </summary>
        const float swellTime = 0.3f;
        /// <summary>
        /// Spacing between Waves calls, and also the floor on the beat-gap divisors in Toads and
        /// Waves, so a zero or negative gap cannot divide by zero.
        /// </summary>
        const float waveInterval = 0.1f;
        const float launchForce = 2600f;

        /// <summary>
        /// Slot 0 is the toad on the negative side axis and slot 1 the positive one; a slot stays
        /// null when its prefab is missing, which Update and OnExit allow for.
        /// </summary>
        readonly GameObject[] toads = new GameObject[2];
        Vector3 stand;
        Vector3 mouths;
        /// <summary>
        /// Starts at 0, so the first Waves call lands on the first fixed step at or after the song
        /// beat.
        /// </summary>
        float nextWave;
        int ticksDone;

        public override void OnEnter()
        {
            base.OnEnter();
            if (combo == null) return;
            Smoke(characterBody.corePosition, 0.5f);
            stand = Appear(Frame(combo["sageSide"], -combo["standDistance"], 0));
            Util.PlaySound(SageSounds.summonPuff, gameObject);
            Vector3 ahead = Kizuna.Level(target - stand, forward);
            // The point the two toads flank, before ground snapping, raised 0.8; every croak's
            // sound, effect and shake comes from here.
            mouths = stand + ahead * combo["toadsAhead"] + Vector3.up * 0.8f;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (combo == null) return;
            Hold();
            Face(target - characterBody.footPosition);
            if (Passed("toads")) { Toads(); }
            if (Passed("croak")) { Croak(); }
            if (Passed("song")) { Song(); }
            // Runs only between song and implode, throttled to one call per waveInterval through
            // nextWave.
            if (fixedAge >= combo["song"] && fixedAge < combo["implode"] && fixedAge >= nextWave) { Waves(); }
            // Ticks sit at the midpoints of n equal slices of song..burst. With song 1, burst 3
            // and songTicks 4, step is 0.5 and ticks fire at 1.25, 1.75, 2.25 and 2.75. The while
            // loop lets one long step fire several overdue ticks, and Max keeps at least one tick.
            int n = Mathf.Max(1, Mathf.RoundToInt(combo["songTicks"]));
            float step = (combo["burst"] - combo["song"]) / n;
            while (ticksDone < n && fixedAge >= combo["song"] + step * (ticksDone + 0.5f)) { Tick(++ticksDone); }
            if (Passed("burst")) { Burst(); }
        }

        void Toads()
        {
            Vector3 ahead = Kizuna.Level(target - stand, forward);
            Vector3 side = Vector3.Cross(Vector3.up, ahead);
            GameObject[] prefabs = { SageAssets.fukasakuPrefab, SageAssets.shimaPrefab };
            for (int i = 0; i < toads.Length; i++)
            {
                Vector3 where = Kizuna.Ground(stand + ahead * combo["toadsAhead"]
                    + side * (i == 0 ? -combo["toadsApart"] : combo["toadsApart"]), 2f, 5f);
                if (prefabs[i] == null) continue;
                toads[i] = UnityEngine.Object.Instantiate(prefabs[i], where, Quaternion.LookRotation(ahead));
                toads[i].transform.localScale = Vector3.one * 1.6f;
                Animator animator = toads[i].GetComponentInChildren<Animator>();
                if (animator != null)
                {
                    // Speed is inversely proportional to the toads-to-croak gap; a 0.5 s gap gives
                    // 0.667 / 0.5 ≈ 1.33. Update(0) applies the first Land pose at once.
                    animator.speed = 0.667f / Mathf.Max(waveInterval, combo["croak"] - combo["toads"]);
                    animator.Play("Land", 0, 0f);
                    animator.Update(0f);
                }
                Smoke(where + Vector3.up * 2.4f, 0.5f);
            }
            Util.PlaySound(SageSounds.summonPuff, gameObject);
            PlayCrossfade("FullBody, Override", "ArmsCrossed", 0.15f);
            StormVoice.Say(gameObject, SageVoiceLines.Intro, 1f, true);
        }

        void Croak()
        {
            Wave(1.2f);
            // Effects above run everywhere; only the authority fires the stunning, zero-force
            // blast.
            if (!isAuthority) return;
            var damageType = DamageTypeCombo.GenericUtility;
            damageType.damageType |= DamageType.Stun1s;
            var bc = FinalBlast(damageType);
            bc.radius = combo["croakRadius"];
            bc.baseDamage = damageStat * combo["croakDamage"];
            bc.baseForce = 0;
            KizunaMarks.Mark(bc, KizunaMarks.longStun);
            KizunaMarks.Mark(bc, KizunaMarks.wind);
            bc.Fire();
        }

        void Song()
        {
            PlayCrossfade("FullBody, Override", "Land", "Roll.playbackRate",
                (combo["burst"] - combo["song"]) * 1.4f, 0.08f);
            StormVoice.Say(gameObject, SageVoiceLines.Finisher, 1f, true);
            Wave(2f);
        }

        void Wave(float shake)
        {
            // A temporary object at mouths gives the croak sound a position away from the sage,
            // and is destroyed after 2.2 s.
            GameObject host = new GameObject("SageIceSongCroak");
            host.transform.position = mouths;
            Util.PlaySound(SageSounds.frogCall, host);
            UnityEngine.Object.Destroy(host, 2.2f);
            if (SageAssets.frogCallEffect != null)
            {
                EffectManager.SpawnEffect(SageAssets.frogCallEffect, new EffectData {
                    origin = mouths, rotation = Util.QuaternionSafeLookRotation(target + Vector3.up - mouths)
                }, false);
            }
            ShakeEmitter.CreateSimpleShakeEmitter(mouths, new Wave { amplitude = shake, frequency = 30f }, 0.35f, 25f, true);
        }

        void Waves()
        {
            // Advanced before the asset check, so the throttle holds even when the effect is
            // missing.
            nextWave = fixedAge + waveInterval;
            if (SageAssets.kumiteWaveEffect == null) return;
            // Progress from song to implode, clamped to 0..1. Squaring it eases the waves in: at a
            // = 0.5 each sits a quarter of the way from its mirror toward one unit above target.
            float a = Mathf.Clamp01((fixedAge - combo["song"]) / Mathf.Max(waveInterval, combo["implode"] - combo["song"]));
            int n = KizunaCombos.HakuMirrorCount(combo);
            for (int i = 0; i < n; i++)
            {
                Vector3 from = KizunaCombos.HakuMirror(combo, target, forward, i);
                EffectManager.SpawnEffect(SageAssets.kumiteWaveEffect, new EffectData {
                    origin = Vector3.Lerp(from, target + Vector3.up, a * a) // quadratic ease in toward the target
                }, false);
            }
        }

        void Tick(int index)
        {
            // Indexes start at 1, so the sound plays on ticks 1, 3, 5 and so on.
            if (index % 2 == 1 && SageAssets.rasenShurikenTickSoundEvent != null)
            {
                EffectManager.SimpleSoundEffect(SageAssets.rasenShurikenTickSoundEvent.index, target, false);
            }
            if (!isAuthority) return;
            var bc = FinalBlast(DamageTypeCombo.GenericUtility);
            bc.radius = combo["mirrorRadius"] + 1f;
            bc.baseDamage = damageStat * combo["songDamage"];
            // A negative base force pulls hit bodies toward the blast centre rather than pushing
            // them away.
            bc.baseForce = -400f;
            bc.procCoefficient = 0.5f;
            KizunaMarks.Mark(bc, KizunaMarks.wind);
            bc.Fire();
        }

        void Burst()
        {
            if (isAuthority)
            {
                var damageType = DamageTypeCombo.GenericUtility;
                damageType.damageType |= DamageType.Stun1s;
                var bc = FinalBlast(damageType);
                bc.baseForce = 800;
                bc.bonusForce = Vector3.up * launchForce;
                KizunaMarks.Mark(bc, KizunaMarks.wind);
                bc.Fire();
            }
            if (SageAssets.impactEffect != null)
            {
                EffectManager.SpawnEffect(SageAssets.impactEffect, new EffectData { origin = target, scale = combo.radius * 0.6f }, false);
            }
            if (SageAssets.kumiteWaveEffect != null)
            {
                for (int i = 0; i < 6; i++)
                {
                    EffectManager.SpawnEffect(SageAssets.kumiteWaveEffect, new EffectData { origin = target + Vector3.up * (0.6f + 0.5f * i) }, false);
                }
            }
            if (SageAssets.rasenganBlastSoundEvent != null)
            {
                EffectManager.SimpleSoundEffect(SageAssets.rasenganBlastSoundEvent.index, target, false);
            }
            ShakeEmitter.CreateSimpleShakeEmitter(target, new Wave { amplitude = 5f, frequency = 25f }, 0.6f, combo.radius * 4f, true);
        }

        public override void Update()
        {
            base.Update();
            if (combo == null) return;
            float scale = 1f;
            foreach (string beat in new[] { "croak", "song" })
            {
                // t runs 0..2 from 0.15 s before the beat to 0.45 s after, and 1 - |1 - t| peaks
                // at t = 1. At the beat t = 0.5, which gives 1.125, a toad scale of 1.8. Max keeps
                // the larger of two overlapping swells.
                float t = (age - combo[beat] + 0.15f) / swellTime;
                if (t > 0 && t < 2) scale = Mathf.Max(scale, Mathf.Lerp(1f, swell, 1f - Mathf.Abs(1f - t)));
            }
            foreach (GameObject toad in toads)
            {
                if (toad != null) toad.transform.localScale = Vector3.one * 1.6f * scale;
            }
        }

        public override void OnExit()
        {
            for (int i = 0; i < toads.Length; i++)
            {
                if (toads[i] == null) continue;
                Smoke(toads[i].transform.position + Vector3.up * 0.6f, 0.6f);
                UnityEngine.Object.Destroy(toads[i]);
                toads[i] = null;
            }
            base.OnExit();
        }
    }
}
