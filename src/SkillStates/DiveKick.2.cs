using EntityStates;
using NarutoSageMod.Modules;
using NarutoSageMod.Survivors.NarutoSage.Components;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.SkillStates
{
    // The dive: a short stall, then a drop down and forward with a Rasengan in each palm,
    // blasting the spot where it lands.
    public class DiveKick : BaseSkillState
    {
        private const float startDuration = 0.22f;
        private const float landDuration = 0.45f;
        private const float minimumRecover = 0.15f;
        private const float contactRadius = 1.8f;
        private const float orbScale = 1.1f;
        private const float orbStartScale = 0.3f;
        private readonly GameObject[] orbs = new GameObject[2];
        private static readonly string[] palms = { "RasenganPointL", "RasenganPoint" };
        private Vector3 direction;
        private bool diving;
        private bool landed;
        private float landAge;

        public override void OnEnter()
        {
            base.OnEnter();
            if (isAuthority)
            {
                Vector3 forward = characterDirection ? characterDirection.forward : transform.forward;
                forward.y = 0f;
                // Down plus a 0.45 share of flat forward, normalized, so the dive always goes
                // mostly down.
                direction = (forward.normalized * 0.45f + Vector3.down).normalized;
                SkillCancel.CancelCombo(base.gameObject);
            }
            PlayCrossfade("FullBody, Override", "DiveKickStart", "Roll.playbackRate", startDuration, 0.05f);
            NarutoSageMod.Modules.StormVoice.Say(base.gameObject, SageVoiceLines.DiveKick, 1f, true);
            // Ratio of clip length to stall time, the rate handed to the clone so its pose keeps
            // pace with the stall.
            float timeToPose = SageAnimator.ClipLength("DiveKickStart") / startDuration;
            SageClone.Spawn(GetModelTransform(), "DiveKickStartClone", 0.55f, timeToPose, false);
            RoR2.Util.PlaySound(SageSounds.kumiteSwing, base.gameObject);
            RoR2.Util.PlaySound(SageSounds.rasenganForm, base.gameObject);
            for (int i = 0; i < palms.Length; i++)
            {
                Transform palm = FindModelChild(palms[i]);
                if (palm && SageAssets.rasenganOrbPrefab)
                {
                    // Balls are parented to the palms so they follow the hands, and start at 30%
                    // of full size.
                    orbs[i] = Object.Instantiate(SageAssets.rasenganOrbPrefab, palm);
                    orbs[i].transform.localPosition = Vector3.zero;
                    orbs[i].transform.localRotation = Quaternion.identity;
                    orbs[i].transform.localScale = Vector3.one * orbScale * orbStartScale;
                }
            }
            LaunchFlight.Begin(base.characterBody, true);
            StartAimMode(1f);
        }

        // The balls grow from their start size to full over the dive.
        public override void Update()
        {
            base.Update();
            for (int i = 0; i < orbs.Length; i++)
            {
                if (!orbs[i]) continue;
                float current = orbs[i].transform.localScale.x;
                // Grows 4.4 units per second; from 0.33 to 1.1 takes about 0.18 s.
                orbs[i].transform.localScale = Vector3.one *
                    Mathf.MoveTowards(current, orbScale, 4.4f * Time.deltaTime);
            }
        }

        private void ClearOrbs()
        {
            for (int i = 0; i < orbs.Length; i++)
            {
                if (orbs[i]) Destroy(orbs[i]);
                orbs[i] = null;
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (landed)
            {
                landAge += Time.fixedDeltaTime;
                // After landing the recovery ends at 0.45 s, or from 0.15 s if another skill is
                // asked for.
                if (isAuthority && (landAge >= landDuration ||
                    (landAge >= minimumRecover && SkillCancel.Requested(skillLocator, inputBank, true))))
                {
                    outer.SetNextStateToMain();
                }
                return;
            }
            if (!diving && fixedAge >= startDuration)
            {
                diving = true;
                PlayCrossfade("FullBody, Override", "DiveKickFall", 0.05f);
            }
            bool grounded = characterMotor && characterMotor.isGrounded;
            // Non-authority copies only mirror the landing visuals; the blast and movement happen
            // on the authority.
            if (!isAuthority)
            {
                if (diving && grounded) LandVisuals();
                return;
            }
            if (!characterMotor) return;
            if (!diving)
            {
                // The antigrav posture: stall and rise while the pose holds.
                characterMotor.velocity = Vector3.up * 1.5f;
                return;
            }
            characterMotor.velocity = direction * 38f;
            // Ground contact counts only after 0.27 s so the stall start isn't a landing; a 2.5 s
            // cap always ends the dive.
            bool lands = (grounded && fixedAge > 0.27f) || TouchesEnemy() || fixedAge > 2.5f;
            if (lands) Land();
        }

        private bool TouchesEnemy()
        {
            TeamIndex team = base.GetTeam();
            foreach (Collider hit in Physics.OverlapSphere(
                characterBody.footPosition, contactRadius, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide))
            {
                HurtBox box = hit.GetComponent<HurtBox>();
                if (box && box.healthComponent && box.healthComponent.alive
                    && box.healthComponent != base.healthComponent
                    && FriendlyFireManager.ShouldDirectHitProceed(box.healthComponent, team))
                {
                    return true;
                }
            }
            return false;
        }

        private void Land()
        {
            Vector3 spot = characterBody.footPosition;
            characterMotor.velocity = Vector3.zero;
            new BlastAttack
            {
                attacker = base.gameObject,
                inflictor = base.gameObject,
                teamIndex = base.GetTeam(),
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = spot,
                radius = 5f,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = 3f * base.damageStat,
                baseForce = 800f,
                bonusForce = Vector3.up * 400f,
                crit = base.RollCrit(),
                damageType = DamageTypeCombo.GenericPrimary,
                procCoefficient = 1f
            }.Fire();
            EffectManager.SpawnEffect(SageAssets.rasenganBlastEffect, new EffectData
            {
                origin = spot,
                scale = 5f
            }, true);
            EffectManager.SimpleSoundEffect(SageAssets.rasenganBlastSoundEvent.index, spot, true);
            EffectManager.SimpleSoundEffect(SageAssets.diveKickLandSoundEvent.index, spot, true);
            ShakeEmitter.CreateSimpleShakeEmitter(spot, new Wave
            {
                amplitude = 2.5f,
                frequency = 25f,
                cycleOffset = 0f
            }, 0.3f, 25f, true);
            LandVisuals();
        }

        private void LandVisuals()
        {
            // Guarded so authority landing and the non-authority mirror each run the landing pose
            // only once.
            if (landed) return;
            landed = true;
            ClearOrbs();
            PlayCrossfade("FullBody, Override", "DiveKickLand", "Roll.playbackRate", 0.9f, 0.04f);
        }

        public override void OnExit()
        {
            ClearOrbs();
            if (!landed) PlayCrossfade("FullBody, Override", "BufferEmpty", 0.15f);
            base.OnExit();
        }

        /// <summary>
        /// Locked against ordinary skills mid-dive, but anything may cancel once landed.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => landed ? InterruptPriority.Any : InterruptPriority.PrioritySkill;

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // The direction is computed only on the authority, so it must be sent for remote
            // copies to match.
            writer.Write(direction);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            direction = reader.ReadVector3();
        }
    }
}
