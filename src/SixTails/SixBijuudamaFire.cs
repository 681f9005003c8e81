/*
 * Releases the charged bijuudama as an entity state. OnEnter scales the state length by attack
 * speed, and FixedUpdate holds the body still and slows its fall, fires once at the release
 * fraction and returns to main at the end. Fire runs on every instance so the orb and loop sound
 * are cleared everywhere, but only the authority launches the projectile. The launch point is
 * where the orb was, kept on the body's side of walls and passed through SixLaunch.Aim. poured is
 * serialized so every instance uses the same level.
 */
using EntityStates;
using NarutoSageMod.Forms;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.SixTails
{
    // The Tailed Beast Ball, released: the orb is cleared and the projectile
    // for the charged level is launched from where the orb was.
    public class SixBijuudamaFire : BaseSkillState, IFormState, ISixBijuudamaCast
    {
        /// <summary>
        /// Farthest point along the aim ray that SixLaunch tests for a target.
        /// </summary>
        const float aimDistance = 1000f;

        public int poured;

        float duration;
        bool fired;
        SixBijuudamaCast cast;

        public override void OnEnter()
        {
            base.OnEnter();
            cast = SixBijuudamaCast.Get(gameObject);
            // At attack speed 1 this is 0.45 s with release at 0.135 s; at attack speed 1.5 it is
            // 0.3 s, released at 0.09 s.
            duration = SixTailsStaticValues.bijuudamaFireDuration / attackSpeedStat;
            PlayCrossfade("FullBody, Override", "SixBijuuFire", "Roll.playbackRate", duration, 0.05f);
            StartAimMode(duration + 1f, false);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (characterDirection)
            {
                characterDirection.moveVector = GetAimRay().direction;
            }
            if (isAuthority && characterMotor)
            {
                characterMotor.moveDirection = Vector3.zero;
                if (!characterMotor.isGrounded)
                {
                    Vector3 velocity = characterMotor.velocity;
                    // Caps falling speed at 3 units a second while airborne; upward speed is kept.
                    velocity.y = Mathf.Max(velocity.y, -3f);
                    characterMotor.velocity = velocity;
                }
            }
            // fired limits this to a single shot per state.
            if (!fired && fixedAge >= duration * SixTailsStaticValues.bijuudamaReleasePercent)
            {
                Fire();
            }
            // Only the authority ends the state.
            if (isAuthority && fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        void Fire()
        {
            fired = true;
            Transform mouth = FindModelChild("SixMouth");
            Vector3 position;
            // The start point prefers the live orb, then the mouth child, then the aim origin.
            if (cast && cast.orb)
            {
                position = cast.orb.transform.position;
            }
            else if (mouth)
            {
                position = mouth.position;
            }
            else
            {
                position = GetAimRay().origin;
            }
            if (cast)
            {
                // Clearing happens before the authority check, so every instance removes its orb.
                cast.Clear();
            }
            Util.PlaySound(SixTailsSounds.bijuudamaFire, gameObject);
            Util.PlaySound(SixTailsSounds.bijuudamaLoopStop, gameObject);
            GameObject prefab = SixTailsContent.BijuudamaProjectile(poured);
            if (!isAuthority || !prefab)
            {
                return;
            }
            // Keep the start point on this side of any wall between the body and the orb.
            Vector3 core = characterBody.corePosition;
            Vector3 toOrb = position - core;
            // For example, with a wall 1 unit out and the orb 2 units out, the start moves to 1
            // unit out. The test is skipped when the two points coincide.
            if (toOrb.sqrMagnitude > 0.0001f && Physics.SphereCast(core, 0.5f, toOrb.normalized, out RaycastHit hit, toOrb.magnitude, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                position = core + toOrb.normalized * hit.distance;
            }
            // Aim takes position by ref and may lift it off the floor before it is used below.
            Quaternion rotation = SixLaunch.Aim(gameObject, characterBody, GetAimRay(), ref position, 0.6f, aimDistance);
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = prefab,
                position = position,
                rotation = rotation,
                owner = gameObject,
                damage = SixTailsContent.BijuudamaDamageCoefficient(poured) * damageStat,
                force = 3000f,
                crit = RollCrit()
            });
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Until the ball is out, only PrioritySkill or higher can interrupt; after that,
            // anything can.
            if (!fired)
            {
                return InterruptPriority.PrioritySkill;
            }
            return InterruptPriority.Any;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(poured);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            poured = reader.ReadInt32();
        }
    }
}
