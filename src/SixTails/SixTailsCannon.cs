/*
 * Fires the mouth cannon. OnEnter decides ground or air mode on the authority; that choice is
 * serialized, and the state's duration is scaled by attack speed. FixedUpdate fires at fractions
 * of that duration: the cannonShotTimes marks on the ground, or the single cannonAirShotTime in
 * the air. Every copy plays each shot's flash and sound, but only the authority spawns the
 * projectile. It starts from a point that SafeLaunchPoint pulls back from walls and is aimed by
 * SixLaunch.Aim. Throughout the state the body faces the aim, moves at cannonMoveSpeed from input,
 * and falls at no more than 3 units per second.
 */
using EntityStates;
using NarutoSageMod.Forms;
using NarutoSageMod.Modules;
using NarutoSageMod.Survivors.NarutoSage.SkillStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.SixTails
{
    // The beast's cannon: shots out of the mouth on the clip's marks while grounded, one heavier
    // bolt in the air.
    public class SixTailsCannon : BaseSkillState, IFormState
    {
        private const float aimDistance = 1000f;

        // Radius of the probe that keeps the bolt from launching through a wall.
        private const float clearance = 0.4f;
        private bool air;
        private float duration;
        private int fired;

        public override void OnEnter()
        {
            base.OnEnter();
            if (this.isAuthority)
            {
                // The mode is fixed once on entry; landing or leaving the ground mid-state does
                // not switch it.
                this.air = !this.isGrounded;
                SkillCancel.CancelCombo(this.gameObject);
            }
            // For example, a 1.2 s base at attack speed 1.5 lasts 0.8 s. The shot marks scale with
            // it.
            this.duration = (this.air ? SixTailsStaticValues.cannonAirDuration : SixTailsStaticValues.cannonDuration) / this.attackSpeedStat;
            this.PlayCrossfade("FullBody, Override", this.air ? "SixAirCannon" : "SixCannon", "Roll.playbackRate", this.duration, 0.05f);
            // Aim mode is first set to outlast the state by 0.5 s, then refreshed every tick in
            // FixedUpdate.
            this.StartAimMode(this.duration + 0.5f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            this.StartAimMode(0.5f);
            if (this.characterDirection)
            {
                this.characterDirection.moveVector = this.GetAimRay().direction;
            }

            if (this.isAuthority && this.characterMotor)
            {
                this.characterMotor.moveDirection = this.inputBank ? this.inputBank.moveVector * SixTailsStaticValues.cannonMoveSpeed : Vector3.zero;
                if (!this.characterMotor.isGrounded)
                {
                    // Held light but not held up.
                    Vector3 velocity = this.characterMotor.velocity;
                    velocity.y = Mathf.Max(velocity.y, -3f);
                    this.characterMotor.velocity = velocity;
                }
            }

            float[] shots = this.air ? new[] { SixTailsStaticValues.cannonAirShotTime } : SixTailsStaticValues.cannonShotTimes;
            // A loop rather than a single check, so marks crossed within one tick all fire. fired
            // also ensures each mark fires only once.
            while (this.fired < shots.Length && this.fixedAge >= this.duration * shots[this.fired])
            {
                this.fired++;
                this.Fire();
            }

            // The state ends at duration even if a mark set beyond 1 never fires.
            if (this.isAuthority && this.fixedAge >= this.duration) this.outer.SetNextStateToMain();
        }

        private void Fire()
        {
            EffectManager.SimpleMuzzleFlash(SixTailsContent.muzzleEffect, this.gameObject, "SixMouth", false);
            Util.PlaySound(SixTailsSounds.cannonShot, this.gameObject);
            // fired has already been incremented before Fire runs, so 1 means the first shot, and
            // only that one speaks.
            if (this.fired == 1) StormVoice.Say(this.gameObject, SageVoiceLines.SixShot, 1f, true);

            GameObject projectile = this.air ? SixTailsContent.cannonAirProjectile : SixTailsContent.cannonProjectile;
            // The flash, sound and voice above run on every copy. The projectile is spawned only
            // by the authority, and only if its prefab exists.
            if (!this.isAuthority || !projectile) return;

            Transform muzzle = this.FindModelChild("SixMouth");
            Vector3 mouth = muzzle ? muzzle.position : this.GetAimRay().origin;
            Vector3 muzzleCenter = this.SafeLaunchPoint(mouth);
            // The launch point is passed by ref, so SixLaunch.Aim may move it before the
            // projectile is placed there.
            Quaternion rotation = SixLaunch.Aim(this.gameObject, this.characterBody, this.GetAimRay(), ref muzzleCenter, this.air ? 0.45f : 0.35f, SixTailsCannon.aimDistance);
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = projectile,
                position = muzzleCenter,
                rotation = rotation,
                owner = this.gameObject,
                damage = (this.air ? SixTailsStaticValues.cannonAirDamageCoefficient : SixTailsStaticValues.cannonDamageCoefficient) * this.damageStat,
                force = 600f,
                crit = this.RollCrit()
            });
        }

        // The first solid between the body's core and the mouth, so the bolt never starts inside a wall.
        private Vector3 SafeLaunchPoint(Vector3 mouth)
        {
            Vector3 core = this.characterBody.corePosition;
            Vector3 toMouth = mouth - core;
            // The squared-length check avoids normalizing a zero vector when the mouth sits at the
            // core. With the mouth 2 units out and a wall hit after 1.2, the bolt starts 1.2 units
            // from the core. That is the sphere's centre at contact, 0.4 units off the wall.
            if (toMouth.sqrMagnitude > 0.0001f && Physics.SphereCast(core, SixTailsCannon.clearance, toMouth.normalized, out RaycastHit hit, toMouth.magnitude, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                return core + toMouth.normalized * hit.distance;
            }
            return mouth;
        }

        public override void OnExit()
        {
            // Clears the slow walk set every tick, so it does not carry past the state.
            if (this.isAuthority && this.characterMotor) this.characterMotor.moveDirection = Vector3.zero;
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(this.air);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            this.air = reader.ReadBoolean();
        }
    }
}
