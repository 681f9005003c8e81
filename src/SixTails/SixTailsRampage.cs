/*
 * Runs the beast's charge. On the authority, OnEnter picks a flat run direction through a series
 * of fallbacks, builds one OverlapAttack to reuse every tick, and fires the roar blast. Every copy
 * plays the roar effects, the run clip timed to the speed, and a fading trail on the chest.
 * FixedUpdate, on the authority, turns the heading toward the stick, sets velocity directly,
 * allows a jump, and fires the overlap attack, resetting its hit list at intervals. It then ends
 * the charge by cancel or crash. Stomps play on every copy, and other copies turn the body along
 * its seen movement in Update. OnExit cuts horizontal speed and stops the trail.
 */
using EntityStates;
using NarutoSageMod.Forms;
using NarutoSageMod.Modules;
using NarutoSageMod.Survivors.NarutoSage.Components;
using NarutoSageMod.Survivors.NarutoSage.SkillStates;
using RoR2;
using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage.SixTails
{
    // The beast's charge: a roar on entry, then a run steered by the stick with claws hitting
    // everything in reach. Pressing the utility again, or running out the time, ends it in a crash.
    public class SixTailsRampage : BaseSkillState, IFormState
    {
        private const float minimumAge = 0.2f;
        private const float skid = 0.3f;
        /// <summary>
        /// The first stomp comes after one full interval, and each stomp then moves the next one a
        /// further interval on.
        /// </summary>
        private float nextStomp = SixTailsStaticValues.rampageStompInterval;
        private const float strideLength = 0.5f;
        private Vector3 direction;
        private OverlapAttack attack;
        private float rehitTimer;
        private FadingTrail trail;
        private Vector3 lastPosition;

        public override void OnEnter()
        {
            base.OnEnter();
            if (this.isAuthority)
            {
                SkillCancel.CancelCombo(this.gameObject);
                // Fallbacks run in order: stick, then aim, then facing, then world forward. Each
                // is flattened, so looking straight down yields zero and moves on to the next.
                this.direction = Level(this.inputBank ? this.inputBank.moveVector : Vector3.zero);
                if (this.direction == Vector3.zero) this.direction = Level(this.GetAimRay().direction);
                if (this.direction == Vector3.zero) this.direction = Level(this.characterDirection ? this.characterDirection.forward : this.transform.forward);
                if (this.direction == Vector3.zero) this.direction = Vector3.forward;

                this.attack = new OverlapAttack
                {
                    attacker = this.gameObject,
                    inflictor = this.gameObject,
                    teamIndex = this.GetTeam(),
                    damage = SixTailsStaticValues.rampageDamageCoefficient * this.damageStat,
                    procCoefficient = 1f,
                    hitEffectPrefab = SixTailsContent.clawHitEffect,
                    forceVector = Vector3.up * 600f,
                    pushAwayForce = SixTailsStaticValues.rampageForce,
                    hitBoxGroup = this.FindHitBoxGroup("SixChargeGroup"),
                    isCrit = this.RollCrit()
                };

                this.attack.impactSound = SixTailsContent.clawHitSound.index;
                // Each claw hit also stuns for one second.
                this.attack.damageType = DamageTypeCombo.GenericUtility | DamageType.Stun1s;
                this.Roar();
            }

            Util.PlaySound(SixTailsSounds.roar, this.gameObject);
            if (SixTailsContent.roarEffect)
            {
                EffectManager.SpawnEffect(SixTailsContent.roarEffect, new EffectData { origin = this.characterBody.footPosition, scale = 6f }, false);
            }
            ShakeEmitter.CreateSimpleShakeEmitter(this.characterBody.corePosition, new Wave { amplitude = 2.5f, frequency = 25f, cycleOffset = 0f }, 0.35f, 30f, true);

            this.lastPosition = this.transform.position;
            // Faster running shortens the clip's loop. With a ground speed of 20 and a Speed() of
            // 40, 20 × 0.5 / 40 = 0.25 s. Max(1, …) avoids dividing by zero or near zero, and the
            // result is clamped to 0.15–0.5.
            float strides = SixTailsStaticValues.rampageRunGroundSpeed * strideLength / Mathf.Max(1f, Speed());
            this.PlayCrossfade("FullBody, Override", "SixRampage", "Roll.playbackRate", Mathf.Clamp(strides, 0.15f, 0.5f), 0.1f);
            Util.PlaySound(SixTailsSounds.rampageStart, this.gameObject);
            StormVoice.Say(this.gameObject, SageVoiceLines.SixRoar, 1f, true);

            Transform chest = this.FindModelChild("Chest");
            if (chest && SixTailsContent.rampageTrailPrefab)
            {
                // The trail is parented to the chest so it follows the body. Its emission is set
                // to 0 in OnExit.
                GameObject trailObject = Object.Instantiate(SixTailsContent.rampageTrailPrefab, chest);
                trailObject.transform.localPosition = Vector3.zero;
                this.trail = trailObject.AddComponent<FadingTrail>();
                this.trail.emitFor = 3f;
            }
        }

        private static Vector3 Level(Vector3 vector)
        {
            vector.y = 0f;
            // Vectors under 0.01 units long count as no direction and return zero, which the
            // fallbacks in OnEnter rely on.
            return vector.sqrMagnitude > 0.0001f ? vector.normalized : Vector3.zero;
        }

        // Hit everything close by on entry, slowing it.
        private void Roar()
        {
            // The roar deals no knockback and half the usual proc coefficient, and it slows
            // whatever it hits.
            new BlastAttack
            {
                attacker = this.gameObject,
                inflictor = this.gameObject,
                teamIndex = this.GetTeam(),
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = this.characterBody.corePosition,
                radius = SixTailsStaticValues.rampageRoarRadius,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = SixTailsStaticValues.rampageRoarDamageCoefficient * this.damageStat,
                baseForce = 0f,
                crit = this.RollCrit(),
                damageType = DamageTypeCombo.GenericUtility | DamageType.SlowOnHit,
                procCoefficient = 0.5f
            }.Fire();
        }

        // Crash: everything close again, thrown away.
        private void Crash()
        {
            Vector3 point = this.characterBody.footPosition;
            new BlastAttack
            {
                attacker = this.gameObject,
                inflictor = this.gameObject,
                teamIndex = this.GetTeam(),
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = point,
                radius = SixTailsStaticValues.rampageCrashRadius,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = SixTailsStaticValues.rampageCrashDamageCoefficient * this.damageStat,
                baseForce = SixTailsStaticValues.rampageCrashForce,
                bonusForce = Vector3.up * 700f,
                crit = this.RollCrit(),
                damageType = DamageTypeCombo.GenericUtility,
                procCoefficient = 1f
            }.Fire();
            EffectManager.SpawnEffect(SixTailsContent.slamEffect, new EffectData { origin = point, scale = SixTailsStaticValues.rampageCrashRadius }, true);
            EffectManager.SimpleSoundEffect(SixTailsContent.slamSound.index, point, true);
            ShakeEmitter.CreateSimpleShakeEmitter(point, new Wave { amplitude = 3f, frequency = 25f, cycleOffset = 0f }, 0.35f, 25f, true);
        }

        private void Stomp()
        {
            // Stomps show only while grounded, so a jump skips them.
            if (!this.characterMotor || !this.characterMotor.isGrounded) return;

            Vector3 point = this.characterBody.footPosition;
            if (SixTailsContent.slamEffect)
            {
                // The effect is not sent over the network. That is why every copy calls Stomp from
                // its own FixedUpdate.
                EffectManager.SpawnEffect(SixTailsContent.slamEffect, new EffectData { origin = point, scale = 1.6f }, false);
            }
            ShakeEmitter.CreateSimpleShakeEmitter(point, new Wave { amplitude = 1.2f, frequency = 20f, cycleOffset = 0f }, 0.15f, 18f, true);
        }

        public override void Update()
        {
            base.Update();
            // The authority sets facing in FixedUpdate instead.
            if (this.isAuthority) return;

            // Other clients face the body along its observed movement.
            Vector3 delta = this.transform.position - this.lastPosition;
            this.lastPosition = this.transform.position;
            delta.y = 0f;
            // The threshold of 0.0004 means at least 0.02 units of flat movement per frame, so
            // standing jitter does not spin the body.
            if (delta.sqrMagnitude > 0.0004f && this.characterDirection)
            {
                this.characterDirection.forward = delta.normalized;
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // This runs on every copy, each timed by its own fixedAge.
            if (this.fixedAge >= nextStomp)
            {
                nextStomp += SixTailsStaticValues.rampageStompInterval;
                this.Stomp();
            }

            if (!this.isAuthority || !this.characterMotor) return;

            Vector3 stick = Level(this.inputBank ? this.inputBank.moveVector : Vector3.zero);
            if (stick != Vector3.zero)
            {
                // The heading turns by at most rampageTurnRate degrees per second. At 180°/s and
                // 50 ticks per second, that is 3.6° a tick. With no stick input, the current
                // heading is kept.
                this.direction = Vector3.RotateTowards(this.direction, stick, SixTailsStaticValues.rampageTurnRate * Mathf.Deg2Rad * Time.fixedDeltaTime, 0f).normalized;
            }

            if (this.characterDirection)
            {
                this.characterDirection.forward = this.direction;
            }

            // Zeroing moveDirection keeps the motor's own steering from fighting the velocity set
            // below.
            this.characterMotor.moveDirection = Vector3.zero;
            // Horizontal speed is fully set each tick, while the current vertical speed is kept so
            // gravity and jumps still act.
            Vector3 velocity = this.direction * this.Speed() + Vector3.up * this.characterMotor.velocity.y;
            if (this.inputBank && this.inputBank.jump.justPressed && this.characterMotor.isGrounded)
            {
                // ForceUnground stops the motor from snapping back to the ground before the jump
                // takes effect.
                this.characterMotor.Motor.ForceUnground(0.1f);
                velocity.y = this.characterBody.jumpPower;
            }
            this.characterMotor.velocity = velocity;

            // The timer starts at 0, so the first tick clears the hit list. Using += keeps a
            // steady cadence, so with a 0.25 s interval each target can be hit again every 0.25 s.
            this.rehitTimer -= Time.fixedDeltaTime;
            if (this.rehitTimer <= 0f)
            {
                this.rehitTimer += SixTailsStaticValues.rampageRehitInterval;
                this.attack.ResetIgnoredHealthComponents();
            }
            this.attack.Fire(null);

            // Both the cancel and the early crash wait for minimumAge. Only timing out can crash
            // earlier.
            bool cancel = this.fixedAge >= minimumAge && this.inputBank && SkillCancel.Requested(this.skillLocator, this.inputBank, false);
            bool crash = this.fixedAge >= SixTailsStaticValues.rampageDuration || (this.fixedAge >= minimumAge && this.inputBank && this.inputBank.skill3.justPressed);

            // The crash only when the charge was not handed off to a cancel.
            if (crash && !cancel) this.Crash();
            // When a cancel is requested, the state ends without a crash even if the crash
            // condition also holds.
            if (crash || cancel) this.outer.SetNextStateToMain();
        }

        private float Speed()
        {
            // For example, moveSpeed 7 × sprint 1.45 × coefficient 2 gives about 20.3 units per
            // second.
            return this.characterBody.moveSpeed * this.characterBody.sprintingSpeedMultiplier * SixTailsStaticValues.rampageSpeedCoefficient;
        }

        public override void OnExit()
        {
            if (this.isAuthority && this.characterMotor)
            {
                this.characterMotor.moveDirection = Vector3.zero;
                Vector3 velocity = this.characterMotor.velocity;
                // skid keeps 30% of horizontal speed, so 30 becomes 9, while vertical speed is
                // untouched.
                this.characterMotor.velocity = new Vector3(velocity.x * skid, velocity.y, velocity.z * skid);
            }
            if (this.trail) this.trail.emitFor = 0f;
            this.PlayCrossfade("FullBody, Override", "BufferEmpty", 0.15f);
            Util.PlaySound(SixTailsSounds.rampageLoopStop, this.gameObject);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // The charge can be interrupted only by PrioritySkill or higher.
            return InterruptPriority.PrioritySkill;
        }
    }
}
