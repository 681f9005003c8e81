/*
 * Runs three claw swings in a chain. Next moves on to the following swing, turns toward the
 * target, sets the swing's length and hit time, and picks a hop target. FixedUpdate moves his feet
 * along a small arc toward that target, strikes once at the hit time, and then either starts the
 * next swing or enters recovery after the last one. Only the first swing includes the wind-up. The
 * third also slams the ground in front and starts a boil there.
 */
using EntityStates;
using NarutoSageMod.Modules;
using NarutoSageMod.Survivors.NarutoSage.SixTails;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.Boss
{
    // Three swings with the Six Tails body.
    //
    // With every swing he hops forward, up to six units toward wherever you are.
    //
    // His third swing comes straight down: the ground in front of him is blasted
    // and starts boiling.
    public class BossClaws : BossState
    {
        public override void OnEnter()
        {
            base.OnEnter();
            // The first call moves blow from -1 to 0.
            Next();
        }

        private void Next()
        {
            blow++;
            blowStart = fixedAge;
            struck = false;

            CharacterBody victim = TargetBody;
            // The first swing may turn him fully around. Later swings turn at most 40 degrees.
            if (victim) Turn(victim.footPosition, blow == 0 ? 180f : 40f);

            duration = (blow == 0 ? SageBossValues.clawWindup : 0f) + SageBossValues.clawDurations[blow];
            // The hit lands at the share clawHits[blow] of the swing. On the first swing the
            // wind-up is added to both values.
            hitAt = (blow == 0 ? SageBossValues.clawWindup : 0f) + SageBossValues.clawDurations[blow] * SageBossValues.clawHits[blow];
            Play(states[blow], duration, 0.06f);
            Util.PlaySound(blow == 2 ? SixTailsSounds.clawSlamSwing : SixTailsSounds.clawSwing, gameObject);
            // He grunts with every swing.
            StormVoice.Say(gameObject, SageVoiceLines.SixGrunt, 0.4f);

            hopFrom = characterBody.footPosition;
            hopTo = hopFrom;
            if (victim)
            {
                Vector3 flat = BossStrike.Flat(victim.footPosition - hopFrom);
                // Space left once both radii and a 2-unit margin are taken away. For example, 10
                // units apart with radii 2 and 1 leaves 5. The hop is then capped at clawHop.
                float gap = Mathf.Max(0f, flat.magnitude - (characterBody.radius + victim.radius + 2f));
                // The hop follows his facing after the turn, not the exact line to the target.
                hopTo = BossVfx.Ground(hopFrom + Forward * Mathf.Min(SageBossValues.clawHop, gap), 3f, 6f);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            float f = fixedAge - blowStart;

            if (recovering)
            {
                Hold();
                if (isAuthority && f >= SageBossValues.clawRecover) outer.SetNextStateToMain();
                return;
            }

            // The hop is done by 80% of the time to the hit. The 0.05 floor avoids dividing by
            // zero when the hit comes at once.
            float ease = Mathf.Clamp01(f / Mathf.Max(0.05f, hitAt * 0.8f));
            // The sine adds a rise that peaks 1.5 units up halfway through the hop.
            if (hopTo != hopFrom) PlaceFeet(Vector3.Lerp(hopFrom, hopTo, ease) + Vector3.up * 1.5f * Mathf.Sin(ease * Mathf.PI));
            else Hold();

            // The struck flag makes each swing hit only once.
            if (!struck && f >= hitAt)
            {
                struck = true;
                Strike();
            }

            if (f >= duration)
            {
                if (blow < states.Length - 1) Next();
                else
                {
                    recovering = true;
                    // Resets the clock so recovery time is counted from the end of the last swing.
                    blowStart = fixedAge;
                }
            }
        }

        private void Strike()
        {
            if (!NetworkServer.active) return;

            // The sector starts 1.5 units behind his core, so bodies pressed against him still
            // fall inside it.
            Vector3 apex = characterBody.corePosition - Forward * 1.5f;
            Vector3 way = Forward;
            // Only the second swing (blow 1) throws bodies upward. The others push them along his
            // facing.
            bool lift = blow == 1;

            int caught = BossStrike.Hit(characterBody,
                body => BossStrike.InSector(apex, way, 10.5f, SageBossValues.clawHalfAngle, body, 6f),
                SageBossValues.clawDamage,
                body => lift ? Vector3.up * SageBossValues.clawLift + way * 400f : way * SageBossValues.clawForce,
                DamageTypeCombo.GenericPrimary, 1f, null, SixTailsContent.clawHitEffect);

            if (caught > 0 && SixTailsContent.clawHitSound)
                EffectManager.SimpleSoundEffect(SixTailsContent.clawHitSound.index, characterBody.corePosition, true);

            if (blow == 2)
            {
                // The slam point is 4 units ahead, put on the ground.
                Vector3 spot = BossVfx.Ground(characterBody.footPosition + way * 4f, 3f, 6f);
                BossStrike.Blast(characterBody, spot, SageBossValues.slamRadius, SageBossValues.slamDamage, 1600f, 900f, DamageTypeCombo.GenericPrimary, 1f);
                if (SixTailsContent.slamEffect)
                    EffectManager.SpawnEffect(SixTailsContent.slamEffect, new EffectData { origin = spot, scale = SageBossValues.slamRadius }, true);

                if (SixTailsContent.slamSound)
                    EffectManager.SimpleSoundEffect(SixTailsContent.slamSound.index, spot, true);
                
                BossStrike.Shake(spot, 2.5f, 0.4f, 50f);
                BossStrike.BoilRun.Begin(characterBody, spot);
            }
        }

        public override void OnExit()
        {
            Release(0.15f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;

        private static readonly string[] states = { "SixClaw1", "SixClaw2", "SixClaw3" };
        private int blow = -1;
        private float blowStart, duration, hitAt;
        private bool struck, recovering;
        private Vector3 hopFrom, hopTo;
    }
}
