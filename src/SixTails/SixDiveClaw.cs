/*
 * Drives the body in a steep dive. On the authority, OnEnter fixes a direction that is mostly down
 * and partly forward, and FixedUpdate sets the velocity along it on every tick. Land ends the dive
 * when the body is grounded, touches a living hostile hurtbox, or passes diveClawMaxDuration. Land
 * fires the blast and calls LandVisuals, which sets landed. From then on the state only waits out
 * landDuration, or a requested cancel after minimumRecover, at the lowest interrupt priority.
 * Other copies never steer; they only switch to the landing clip once they see the body grounded.
 */
using EntityStates;
using NarutoSageMod.Forms;
using NarutoSageMod.Survivors.NarutoSage.Components;
using NarutoSageMod.Survivors.NarutoSage.SkillStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.SixTails
{
    // The beast's dive: a steep drive down and forward that ends on the ground, on touching an
    // enemy, or after a time limit, with a blast where it lands.
    public class SixDiveClaw : BaseSkillState, IFormState
    {
        private const float landDuration = 0.4f;
        private const float minimumRecover = 0.12f;
        private const float contactRadius = 1.8f;

        private Vector3 direction;
        private bool landed;
        private float landAge;

        public override void OnEnter()
        {
            base.OnEnter();
            if (this.isAuthority)
            {
                Vector3 forward = this.characterDirection ? this.characterDirection.forward : this.transform.forward;
                forward.y = 0f;
                // Flat forward (1,0,0) gives (0.4,-1,0), which normalizes to about (0.37,-0.93,0),
                // roughly 22° off vertical. A zero flat forward makes the dive straight down.
                this.direction = (forward.normalized * 0.4f + Vector3.down).normalized;
                SkillCancel.CancelCombo(this.gameObject);
            }

            this.PlayCrossfade("FullBody, Override", "SixAirClaw", "Roll.playbackRate", 0.5f, 0.05f);
            Util.PlaySound(SixTailsSounds.clawSlamSwing, this.gameObject);
            LaunchFlight.Begin(this.characterBody, true);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (this.landed)
            {
                // landAge advances on every copy, but only the authority acts on it.
                this.landAge += Time.fixedDeltaTime;
                if (this.isAuthority)
                {
                    // The dive ends 0.4 s after landing, or on a requested cancel from 0.12 s
                    // after landing.
                    if (this.landAge >= landDuration || (this.landAge >= minimumRecover && SkillCancel.Requested(this.skillLocator, this.inputBank, true)))
                    {
                        this.outer.SetNextStateToMain();
                    }
                }
                return;
            }

            bool grounded = this.characterMotor && this.characterMotor.isGrounded;

            if (!this.isAuthority)
            {
                // Other clients only show the landing.
                if (grounded && this.fixedAge > 0.1f) this.LandVisuals();
                return;
            }
            if (!this.characterMotor) return;

            // Velocity is overwritten every tick, so gravity and input never bend the path and the
            // speed stays constant.
            this.characterMotor.velocity = this.direction * SixTailsStaticValues.diveClawSpeed;
            // The 0.05 s grace keeps a dive started while grounded from landing on its very first
            // tick.
            if ((grounded && this.fixedAge > 0.05f) || this.TouchesEnemy() || this.fixedAge > SixTailsStaticValues.diveClawMaxDuration)
            {
                this.Land();
            }
        }

        private bool TouchesEnemy()
        {
            TeamIndex team = this.GetTeam();
            // A hurtbox counts only if its health component is alive, is not the body's own, and
            // passes the friendly-fire team check.
            foreach (Collider hit in Physics.OverlapSphere(this.characterBody.footPosition, contactRadius, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide))
            {
                HurtBox hurtBox = hit.GetComponent<HurtBox>();
                if (hurtBox && hurtBox.healthComponent && hurtBox.healthComponent.alive
                    && hurtBox.healthComponent != this.healthComponent
                    && FriendlyFireManager.ShouldDirectHitProceed(hurtBox.healthComponent, team))
                {
                    return true;
                }
            }
            return false;
        }

        private void Land()
        {
            Vector3 point = this.characterBody.footPosition;
            // Zeroing velocity stops the dive at the blast point, before the recovery starts.
            this.characterMotor.velocity = Vector3.zero;

            new BlastAttack
            {
                attacker = this.gameObject,
                inflictor = this.gameObject,
                teamIndex = this.GetTeam(),
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = point,
                radius = SixTailsStaticValues.diveClawRadius,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = SixTailsStaticValues.diveClawDamageCoefficient * this.damageStat,
                baseForce = 900f,
                bonusForce = Vector3.up * 500f,
                crit = this.RollCrit(),
                damageType = DamageTypeCombo.GenericPrimary,
                procCoefficient = 1f
            }.Fire();

            EffectManager.SpawnEffect(SixTailsContent.slamEffect, new EffectData { origin = point, scale = SixTailsStaticValues.diveClawRadius }, true);
            EffectManager.SimpleSoundEffect(SixTailsContent.slamSound.index, point, true);
            ShakeEmitter.CreateSimpleShakeEmitter(point, new Wave { amplitude = 2.5f, frequency = 25f, cycleOffset = 0f }, 0.3f, 25f, true);
            this.LandVisuals();
        }

        private void LandVisuals()
        {
            // Land and the non-authority path both reach here, and this guard makes the landing
            // clip play once.
            if (this.landed) return;
            this.landed = true;
            this.PlayCrossfade("FullBody, Override", "Land", "Roll.playbackRate", landDuration, 0.04f);
        }

        public override void OnExit()
        {
            // A dive interrupted in the air clears the override layer, so the dive clip does not
            // linger.
            if (!this.landed) this.PlayCrossfade("FullBody, Override", "BufferEmpty", 0.15f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // The dive can be interrupted only by PrioritySkill or higher until it lands, then by
            // anything.
            return this.landed ? InterruptPriority.Any : InterruptPriority.PrioritySkill;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // The direction is chosen on the authority and carried to other copies here. The write
            // order must match OnDeserialize.
            writer.Write(this.direction);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            this.direction = reader.ReadVector3();
        }
    }
}
