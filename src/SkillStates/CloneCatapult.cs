/*
 * Runs the Clone Catapult launch within a single entry. The authority picks an aim direction,
 * raises it to a minimum pitch if needed, and cancels the combo. Every copy then plays the
 * animation, spawns two clone visuals and calls Throw. Throw plays sound, voice and a chest trail
 * everywhere, sets velocity only on the authority, and on the server grants brief invincibility
 * and stuns nearby enemies. The state returns to main 0.12 s after entry. The direction is sent to
 * other copies, so FixedUpdate turns the character the same way on each of them.
 */
using EntityStates;
using KinematicCharacterController;
using NarutoSageMod.Modules;
using NarutoSageMod.Survivors.NarutoSage.Components;
using RoR2;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.SkillStates
{
    /// <summary>
    /// Clone Catapult: two clones hurl Sage along his aim line.
    /// </summary>
    public class CloneCatapult : BaseSkillState
    {
        /// <summary>
        /// Throw runs in OnEnter, so this is the whole length of the state. The flight goes on
        /// after the state ends.
        /// </summary>
        private const float afterThrow = 0.12f;
        /// <summary>
        /// The trail keeps emitting for 0.6 s, longer than the state itself lasts.
        /// </summary>
        private const float trailFor = 0.6f;

        private Vector3 direction;
        private bool thrown;

        public override void OnEnter()
        {
            base.OnEnter();
            if (isAuthority)
            {
                direction = GetAimRay().direction.normalized;
                // Keep the launch off the floor: an aim below the launch arc is raised to it,
                // so looking down still fires him ahead.
                float minRise = Mathf.Sin(SageStaticValues.catapultMinPitch * Mathf.Deg2Rad);
                if (direction.y < minRise)
                {
                    Vector3 flat = direction;
                    flat.y = 0f;
                    // A straight-down aim has no horizontal part, so the character's facing is
                    // used instead.
                    if (flat.sqrMagnitude < 0.001f)
                        flat = characterDirection ? characterDirection.forward : transform.forward;
                    // The fallback forward may be tilted, so its vertical part is cleared again
                    // before normalizing.
                    flat.y = 0f;
                    direction = (flat.normalized * Mathf.Cos(SageStaticValues.catapultMinPitch * Mathf.Deg2Rad)
                                 + Vector3.up * minRise).normalized;
                }
                SkillCancel.CancelCombo(gameObject);
            }
            float clipLength = SageAnimator.ClipLength("CloneCatapult");
            PlayCrossfade("FullBody, Override", "CloneCatapult", "Roll.playbackRate", clipLength, 0.05f);
            var myAnim = GetModelAnimator();
            // Restarts the same state on the override layer 0.18 s into the clip, skipping its
            // opening.
            if (myAnim) myAnim.CrossFadeInFixedTime("CloneCatapult", 0.05f,
                                                    myAnim.GetLayerIndex("FullBody, Override"), 0.18f);

            var modelT = GetModelTransform();
            float launchTime = 0.48f;
            SageClone.Spawn(modelT, "CloneCatapultClone1", launchTime, 1f, false, 0f);
            SageClone.Spawn(modelT, "CloneCatapultClone2", launchTime, 1f, false, 0f);

            StartAimMode(1f);
            Throw();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Face the launch direction.
            if (characterDirection)
            {
                Vector3 flat = direction; flat.y = 0f;
                if (flat.sqrMagnitude > 0.01f) characterDirection.forward = flat.normalized;
            }
            if (isAuthority && fixedAge >= afterThrow)
                outer.SetNextStateToMain();
        }

        private void Throw()
        {
            thrown = true;
            Util.PlaySound(SageSounds.catapultLaunch, gameObject);
            Modules.StormVoice.Say(gameObject, SageVoiceLines.Catapult, 0.7f, false);
            LaunchFlight.Begin(characterBody, false);     // forgiving landing — recover instead of belly flop
            if (isAuthority && characterMotor)
            {
                // Ungrounding for 0.1 s stops the motor from snapping back to the ground before
                // the new velocity takes effect.
                characterMotor.Motor.ForceUnground(0.1f);
                // The launch adds to Sage's momentum, but only along his dash direction —
                // riding forward does not carry Sage backwards.
                float along = Mathf.Max(0f, Vector3.Dot(characterMotor.velocity, direction));
                float boosted = Mathf.Min(SageStaticValues.catapultSpeed + along, 48f);
                characterMotor.velocity = direction * boosted;
            }
            var chest = FindModelChild("Chest");
            if (chest && SageAssets.dashTrailPrefab)
            {
                // The trail is parented to the chest so it follows the flight.
                var fx = Object.Instantiate(SageAssets.dashTrailPrefab, chest);
                fx.transform.localPosition = Vector3.zero;
                fx.AddComponent<FadingTrail>().emitFor = trailFor;
            }
            // Buffs and stuns are server-side, so only the server applies them.
            if (NetworkServer.active)
            {
                characterBody.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, SageStaticValues.catapultInvulnerability);
                StunAround(characterBody.footPosition);
            }
        }

        /// <summary>Stuns living enemies around the launch point.</summary>
        private void StunAround(Vector3 center)
        {
            const float radius = SageStaticValues.catapultStunRadius;
            TeamIndex team = GetTeam();
            var done = new HashSet<HealthComponent>();
            foreach (var hit in Physics.OverlapSphere(center, radius, LayerIndex.entityPrecise.mask,
                                                      QueryTriggerInteraction.Collide))
            {
                var hurt = hit.GetComponent<HurtBox>();
                var hc = hurt ? hurt.healthComponent : null;
                if (!hc || !hc.alive || hc == healthComponent || !done.Add(hc)) continue;
                if (!FriendlyFireManager.ShouldDirectHitProceed(hc, team)) continue;
                var setStateOnHurt = hc.GetComponent<SetStateOnHurt>();
                if (setStateOnHurt && setStateOnHurt.canBeStunned) setStateOnHurt.SetStun(SageStaticValues.catapultStunDuration);
            }
        }

        public override void OnExit()
        {
            if (!thrown)
                PlayCrossfade("FullBody, Override", "BufferEmpty", 0.15f);
            base.OnExit();
        }

        /// <summary>
        /// Once thrown, any state can interrupt the catapult.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() =>
            thrown ? InterruptPriority.Any : InterruptPriority.PrioritySkill;

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // Sends the authority's chosen direction, which other copies need for the facing in
            // FixedUpdate.
            writer.Write(direction);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            direction = reader.ReadVector3();
        }
    }
}
