/*
 * Two summoned bond moves for the sage, each a state driven by the shared combo table, a map of
 * named times and sizes such as "gather", "slam", "blowRadius" and "apex". Each FixedUpdate
 * compares fixedAge with those named times and runs the matching step: animation, effects and
 * sound on every instance, while damage blasts fire only where isAuthority holds. OnEnter fills in
 * stand, and for the kumite the four hand spots, which the later steps read. Both states stop
 * early when combo is null, so nothing runs without a table.
 */
using RoR2;
using RoR2.Audio;
using RoR2.Projectile;
using KizunaMod;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using NarutoSageMod.Modules;
using NarutoSageMod.Survivors.NarutoSage.SkillStates;
using NarutoSageMod.Survivors.NarutoSage.Components;

namespace NarutoSageMod.Survivors.NarutoSage.Bonds
{
    // Summoned beside the partner: gather, send the wave across, then three blows and a slam.
    public class KuramaKumiteSage : SageKizunaPart
    {
        /// <summary>
        /// Length in seconds of each swing clip; swings start early by a share of it.
        /// </summary>
        private const float blowTime = 0.6f;

        /// <summary>
        /// Timing keys for the three blows and the slam, in the same order as clips, landShare and
        /// spots.
        /// </summary>
        private readonly string[] beats = new string[] { "blow1", "blow2", "blow3", "slam" };
        /// <summary>
        /// One flag per swing, including the slam, so each swing animation starts once.
        /// </summary>
        private readonly bool[] started = new bool[4];
        /// <summary>
        /// Only three flags, because the slam's damage comes from Slam at the "slam" time, not from
        /// Blow.
        /// </summary>
        private readonly bool[] landed = new bool[3];
        /// <summary>
        /// The four strike points are fixed once in OnEnter, so a moving target does not shift them
        /// mid-combo.
        /// </summary>
        private readonly Vector3[] spots = new Vector3[4];
        private static readonly string[] clips = new string[] { "Kumite1", "Kumite2", "Kumite3", "Kumite4" };
        /// <summary>
        /// Share of blowTime by which each swing starts before it lands; 0.17 × 0.6 puts the first
        /// swing 0.102 s early.
        /// </summary>
        private static readonly float[] landShare = new float[] { 0.17f, 0.35f, 0.2f, 0.2f };
        private const float launchForce = 2600f;

        private GameObject gather;
        private Vector3 stand;

        public override void OnEnter()
        {
            base.OnEnter();
            if (combo == null) return;

            SageKizunaPart.Smoke(characterBody.corePosition, 1.4f);
            // Kept as stand, the point he faces from and the base of the wave sent to the partner.
            stand = Appear(Frame(combo["sageSide"], -combo["sageStand"], 0f));
            SageKizunaPart.Smoke(stand + Vector3.up * 0.6f, 1f);
            Util.PlaySound(SageSounds.summonPuff, gameObject);

            for (int i = 0; i < 4; i++)
                spots[i] = KizunaCombos.KumiteHandSpot(combo, target, forward, i);
        }

        /// <summary>
        /// For blow i, the time is its beat plus landDelay; for the slam it is the slam time
        /// itself. With blow2 at 1.0 and landDelay 0.1, it lands at 1.1 and its swing starts 0.35 ×
        /// 0.6 = 0.21 s earlier, at 0.89.
        /// </summary>
        private float LandTime(int i)
        {
            return i < 3 ? combo[beats[i]] + combo["landDelay"] : combo["slam"];
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (combo == null) return;
            Hold();

            if (Passed("gather")) Gather();
            if (Passed("arms")) Flow();

            // Swing starts are checked before landings, so a swing and its blow that fall due in
            // the same tick still play in order.
            for (int i = 0; i < 4; i++)
                if (!started[i] && fixedAge >= LandTime(i) - landShare[i] * blowTime)
                {
                    started[i] = true;
                    Swing(i);
                }
            for (int i = 0; i < 3; i++)
                if (!landed[i] && fixedAge >= LandTime(i))
                {
                    landed[i] = true;
                    Blow(i);
                }

            if (Passed("hammer"))
            {
                // The Land clip is given 1.6 times the hammer-to-slam gap; with a 0.5 s gap it
                // runs over 0.8 s and is still playing when the slam fires.
                PlayCrossfade("FullBody, Override", "Land", "Roll.playbackRate",
                    (combo["slam"] - combo["hammer"]) * 1.6f, 0.08f);
                Face(target - stand);
            }
            if (Passed("slam")) Slam();
        }

        private void Gather()
        {
            PlayCrossfade("FullBody, Override", "Land", "Roll.playbackRate", 1.2f, 0.08f);

            Transform chest = FindModelChild("Chest");
            if (SageAssets.energyGatherPrefab)
            {
                // Parented to the chest when the model has one, otherwise to the state's
                // transform, so the glow follows him.
                gather = Object.Instantiate(SageAssets.energyGatherPrefab, chest ? chest : transform);
                // A zero local position puts it on that bone; the world rotation is reset so it
                // does not tilt with the bone.
                gather.transform.localPosition = Vector3.zero;
                gather.transform.rotation = Quaternion.identity;
            }
            Transform head = FindModelChild("Head");
            if (SageAssets.kumiteWaveEffect)
                EffectManager.SpawnEffect(SageAssets.kumiteWaveEffect, new EffectData
                {
                    origin = head ? head.position : characterBody.corePosition
                }, false);
            Util.PlaySound(SageSounds.chargePoured, gameObject);
            StormVoice.Say(gameObject, SageVoiceLines.Intro, 1f, true);
        }

        /// <summary>
        /// Removes the chest glow, then sends the wave from his core up to the partner.
        /// </summary>
        private void Flow()
        {
            if (gather) Object.Destroy(gather);
            gather = null;
            // The partner's core, with a fallback six units above the stand point.
            Vector3 top = PartnerCore(stand + Vector3.up * 6f);
            if (SageAssets.kumiteWaveEffect)
                for (int i = 1; i <= 3; i++)
                    EffectManager.SpawnEffect(SageAssets.kumiteWaveEffect, new EffectData
                    {
                        origin = Vector3.Lerp(characterBody.corePosition, top, i / 3f)
                    }, false);
            Util.PlaySound(SageSounds.rasenganForm, gameObject);
        }

        // Each swing starts a share of its length ahead of its blow, so the cut lands on the beat.
        private void Swing(int i)
        {
            Face(spots[i] - stand);
            PlayCrossfade("FullBody, Override", clips[i], "Roll.playbackRate", blowTime, 0.05f);
            Util.PlaySound(SageSounds.kumiteSwing, gameObject);
            if (i == 3) StormVoice.Say(gameObject, SageVoiceLines.Finisher, 1f, true);
            else StormVoice.Say(gameObject, SageVoiceLines.Grunt, 0.5f, false);
        }

        private void Blow(int i)
        {
            Vector3 point = spots[i];
            if (SageAssets.kumiteWaveEffect)
                EffectManager.SpawnEffect(SageAssets.kumiteWaveEffect, new EffectData
                {
                    origin = point + Vector3.up
                }, false);
            if (SageAssets.impactEffect)
                EffectManager.SpawnEffect(SageAssets.impactEffect, new EffectData
                {
                    origin = point,
                    scale = combo["blowRadius"] * 0.35f
                }, false);
            if (SageAssets.kumiteHitSoundEvent)
                EffectManager.SimpleSoundEffect(SageAssets.kumiteHitSoundEvent.index, point, false);
            // Effects and sound above run on every instance; only the authority fires the blast,
            // so damage is dealt once.
            if (!isAuthority) return;

            BlastAttack blast = FinalBlast(DamageTypeCombo.GenericPrimary);
            blast.position = point + Vector3.up;
            blast.radius = combo["blowRadius"];
            blast.baseDamage = damageStat * combo["blowDamage"];
            blast.baseForce = 600f;
            blast.Fire();
        }

        // The slam stuns and throws the enemies straight up.
        private void Slam()
        {
            if (isAuthority)
            {
                DamageTypeCombo kind = DamageTypeCombo.GenericPrimary;
                kind.damageType |= DamageType.Stun1s;
                BlastAttack blast = FinalBlast(kind);
                blast.baseForce = 800f;
                // The upward bonus force adds to the base force, throwing enemies straight up.
                blast.bonusForce = Vector3.up * launchForce;
                blast.Fire();
            }

            if (SageAssets.kumiteWaveEffect)
                EffectManager.SpawnEffect(SageAssets.kumiteWaveEffect, new EffectData
                {
                    origin = target + Vector3.up
                }, false);
            if (SageAssets.impactEffect)
                EffectManager.SpawnEffect(SageAssets.impactEffect, new EffectData
                {
                    origin = target,
                    scale = combo.radius * 0.6f
                }, false);
            if (SageAssets.kumiteFinisherHitSoundEvent)
                EffectManager.SimpleSoundEffect(SageAssets.kumiteFinisherHitSoundEvent.index, target, false);
        }

        public override void OnExit()
        {
            // Clears the glow if the state ends between gathering and the arms step, when Flow
            // would have removed it.
            if (gather) Object.Destroy(gather);
            gather = null;
            base.OnExit();
        }
    }

    // Summoned beside the partner: form the orb with two clones, catapult up to the apex,
    // grow it there, then dive onto the target.
    public class RasenTarenganSage : SageKizunaPart
    {
        /// <summary>
        /// Charge count passed to the orb's size function, so the orb matches a three-charge ball.
        /// </summary>
        private const int poured = 3;
        private const float formTime = 0.4f;
        /// <summary>
        /// At the apex the orb grows to 1.35 times its full formed size.
        /// </summary>
        private const float apexGrowth = 1.35f;
        /// <summary>
        /// Pause after the leap before the arc starts, while the clones throw him.
        /// </summary>
        private const float throwDelay = 0.18f;
        private const float apexSide = 0.9f;
        private const float landSide = 0.8f;
        /// <summary>
        /// Arc height factor passed to KizunaPart.Arc for the climb.
        /// </summary>
        private const float leapArc = 2f;
        private const float launchForce = 3000f;

        private Vector3 stand;
        private Vector3 leapFrom;
        private bool leaping;
        private bool formedHold;

        public override void OnEnter()
        {
            base.OnEnter();
            if (combo == null) return;

            SageKizunaPart.Smoke(characterBody.corePosition, 1.4f);
            // The stand point comes from the combo's standSide and standDistance, with the
            // distance negated.
            stand = Appear(Frame(combo["standSide"], -combo["standDistance"], 0f));
            SageKizunaPart.Smoke(stand + Vector3.up * 0.6f, 1.6f);
            Util.PlaySound(SageSounds.summonPuff, gameObject);
            PlayCrossfade("FullBody, Override", "ArmsCrossed", 0.1f);
        }

        /// <summary>
        /// Recomputed on every read from the combo's apexHeight, so the climb, hold and dive all
        /// aim at the same point.
        /// </summary>
        private Vector3 Apex { get { return Frame(apexSide, 0f, combo["apexHeight"]); } }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (combo == null) return;

            if (Passed("sage")) SageFlare();
            if (Passed("form")) Form();
            if (Passed("leap")) Leap();
            if (Passed("apex")) AtApex();
            if (Passed("dive"))
            {
                PlayCrossfade("FullBody, Override", "RasenganAirFall", 0.05f);
                DismissHelpers();
                Util.PlaySound(SageSounds.rasenganDash, gameObject);
            }
            if (Passed("impact")) Impact();

            // After the throw delay he arcs up to the apex, holds there, then dives to the landing spot.
            float arcStart = combo["leap"] + throwDelay;
            // The leaping flag keeps the arc from running before Leap has captured leapFrom.
            if (leaping && fixedAge >= arcStart && fixedAge < combo["apex"])
                Track(KizunaPart.Arc(leapFrom, Apex, (fixedAge - arcStart) / (combo["apex"] - arcStart), leapArc), 150f);
            else if (fixedAge >= combo["apex"] && fixedAge < combo["dive"]) Track(Apex, 150f);
            else if (fixedAge >= combo["dive"] && fixedAge < combo["impact"])
                Track(Vector3.Lerp(Apex, Frame(landSide, 0f, 0f),
                    (fixedAge - combo["dive"]) / (combo["impact"] - combo["dive"])), 150f);
            else Hold();
            Face(forward);
        }

        // The sage flare at the head, and streaks from him out to the clone spots.
        private void SageFlare()
        {
            Transform head = FindModelChild("Head");
            if (SageAssets.kumiteWaveEffect)
                EffectManager.SpawnEffect(SageAssets.kumiteWaveEffect, new EffectData
                {
                    origin = head ? head.position : characterBody.corePosition
                }, false);
            Util.PlaySound(SageSounds.rasenganForm, gameObject);
            Util.PlaySound(SageSounds.chargePoured, gameObject);

            if (!SageKizuna.energyStreakEffect) return;
            // Streaks start a little above his core.
            Vector3 origin = characterBody.corePosition + Vector3.up * 0.4f;
            // One streak for each of the eight clone spots, each running from just above his core
            // to one unit above its spot.
            for (int i = 0; i < 8; i++)
            {
                Vector3 landing = KizunaCombos.TarenganCloneSpot(combo, target, forward, i) + Vector3.up;
                EffectManager.SpawnEffect(SageKizuna.energyStreakEffect, new EffectData
                {
                    origin = landing,
                    start = origin
                }, false);
            }
        }

        private void Form()
        {
            PlayCrossfade("FullBody, Override", "RasenganForm", "Roll.playbackRate", formTime, 0.08f);
            Util.PlaySound(SageSounds.rasenganForm, gameObject);
            // The orb starts at 30% of this size and is given formTime + 0.3 = 0.7 s.
            float full = BigBallRasengan.OrbScale(poured);
            FormOrb(SageAssets.rasenganOrbPrefab, "RasenganPoint", full * 0.3f, full, formTime + 0.3f);
            // Two clones form it with him, then hold the charge.
            SummonHelpers("RasenganForm", "RasenganCharge", formTime);
        }

        public override void Update()
        {
            base.Update();
            // Once the form has played, hold the charge until the leap.
            if (combo != null && !formedHold && fixedAge >= combo["form"] + formTime && fixedAge < combo["leap"])
            {
                // Set first, so the crossfade is not restarted on every frame.
                formedHold = true;
                PlayCrossfade("FullBody, Override", "RasenganCharge", 0.1f);
            }
        }

        private void Leap()
        {
            leaping = true;
            // The arc starts from his feet at this moment.
            leapFrom = characterBody.footPosition;
            DismissHelpers();
            PlayCrossfade("FullBody, Override", "CloneCatapult", "Roll.playbackRate",
                SageAnimator.ClipLength("CloneCatapult"), 0.05f);
            // Two clones play the catapult with him.
            Transform model = GetModelTransform();
            // Both clones are given throwDelay + formTime = 0.58 s.
            SageClone.Spawn(model, "CloneCatapultClone1", throwDelay + formTime, 1f, false, 0f);
            SageClone.Spawn(model, "CloneCatapultClone2", throwDelay + formTime, 1f, false, 0f);
            Util.PlaySound(SageSounds.catapultLaunch, gameObject);
        }

        // At the apex two clones play the air start with him while the orb grows.
        private void AtApex()
        {
            // The air-start clip, the clones and the orb's growth are all stretched over the
            // apex-to-dive gap.
            PlayCrossfade("FullBody, Override", "RasenganAirStart", "Roll.playbackRate",
                combo["dive"] - combo["apex"], 0.05f);
            SummonHelpers("RasenganAirStart", null, combo["dive"] - combo["apex"]);
            // The orb is grown only if it still exists.
            if (orb) GrowOrb(BigBallRasengan.OrbScale(poured) * apexGrowth, combo["dive"] - combo["apex"]);
            Util.PlaySound(SageSounds.rasenShurikenForm, gameObject);
        }

        private void Impact()
        {
            PlayCrossfade("FullBody, Override", "RasenganAirLand", "Roll.playbackRate", 1f, 0.04f);
            // The orb is removed before the blast, so it does not float on after the landing.
            ClearOrb();

            if (isAuthority)
            {
                DamageTypeCombo kind = DamageTypeCombo.GenericSecondary;
                kind.damageType |= DamageType.Stun1s;
                BlastAttack blast = FinalBlast(kind);
                blast.baseForce = 800f;
                blast.bonusForce = Vector3.up * launchForce;
                // Marked with wind so the hit counts as a landed art.
                KizunaMarks.Mark(blast, KizunaMarks.wind);
                blast.Fire();
            }

            if (SageAssets.rasenganBlastEffect)
                EffectManager.SpawnEffect(SageAssets.rasenganBlastEffect, new EffectData
                {
                    origin = target + Vector3.up, scale = combo.radius * 0.75f
                }, false);
            if (SageAssets.impactEffect)
                EffectManager.SpawnEffect(SageAssets.impactEffect, new EffectData
                {
                    origin = target, scale = combo.radius * 0.6f
                }, false);
            if (SageAssets.rasenganBlastSoundEvent)
                EffectManager.SimpleSoundEffect(SageAssets.rasenganBlastSoundEvent.index, target, false);
            // Amplitude 5 and frequency 25 for 0.6 s, felt out to four times the combo radius.
            ShakeEmitter.CreateSimpleShakeEmitter(target, new Wave
            {
                amplitude = 5f, frequency = 25f, cycleOffset = 0f
            }, 0.6f, combo.radius * 4f, true);
        }
    }
}
