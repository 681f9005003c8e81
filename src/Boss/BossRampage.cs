/*
 * Runs a charge attack. OnEnter samples the ground in ten steps from his feet to a point past the
 * target and builds a path that ends where the ground is missing or changes height too much.
 * FixedUpdate has three phases: the roar, the run and the crash. During the run the server places
 * him along the path at distance equal to elapsed time times speed, and hits nearby bodies once
 * each through struck. At the path's end he crashes: 0.55 s later the server blasts the ground,
 * and the authority then hands over to BossRest.
 */
using EntityStates;
using NarutoSageMod.Survivors.NarutoSage.SixTails;
using RoR2;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.Boss
{
    // A roar, then a charge through the target along the ground, ending in a slam.
    public class BossRampage : BossState
    {
        private readonly List<Vector3> path = new List<Vector3>();
        /// <summary>
        /// Passed to every Hit call during the run, as one set for the whole charge.
        /// </summary>
        private readonly HashSet<HealthComponent> struck = new HashSet<HealthComponent>();
        /// <summary>
        /// The horizontal length of the path, summed over its legs in OnEnter.
        /// </summary>
        private float length;
        private bool running, crashed;
        private float runStart, crashAt;

        public override void OnEnter()
        {
            base.OnEnter();
            CharacterBody victim = TargetBody;
            if (victim) Face(victim.footPosition);

            Play("SixRoar", SageBossValues.rampageWarning, 0.08f);
            Say(SageVoiceLines.SixCharge);
            Util.PlaySound(SixTailsSounds.roar, gameObject);

            Vector3 from = characterBody.footPosition;
            Vector3 target = victim ? victim.footPosition : from + Forward * 20f;
            Vector3 ahead = BossStrike.Flat(target - from);
            // If the target stands almost on top of him, the charge runs along his facing instead.
            ahead = ahead.sqrMagnitude > 1f ? ahead.normalized : Forward;
            // The run carries rampagePast units beyond the target.
            Vector3 end = target + ahead * SageBossValues.rampagePast;

            // The path follows the ground and stops where it is missing or drops or rises too far.
            path.Add(from);
            for (int i = 1; i <= 10; i++)
            {
                // Each ray starts 6 units above the sample and reaches 8 units below it. The first
                // sample without ground ends the path, so the path never crosses a gap.
                if (!Physics.Raycast(Vector3.Lerp(from, end, i / 10f) + Vector3.up * 6f, Vector3.down, out RaycastHit hit, 14f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) break;
                // Height is checked against the starting height, not the previous point, so a
                // slope stops the path once it has climbed or dropped 4 units in total.
                if (Mathf.Abs(hit.point.y - from.y) > 4f) break;
                path.Add(hit.point);
            }

            for (int i = 1; i < path.Count; i++) length += BossStrike.Flat(path[i] - path[i - 1]).magnitude;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (!running)
            {
                Hold();
                if (fixedAge >= SageBossValues.rampageWarning)
                {
                    running = true;
                    runStart = fixedAge;
                    Loop("SixRampage", 0.08f);
                }
                return;
            }

            if (crashed)
            {
                Hold();
                // Setting crashAt to -1 makes the slam run only once. The time of the crash is
                // always positive, so the positive check lets it through the first time.
                if (NetworkServer.active && fixedAge >= crashAt + 0.55f && crashAt > 0f)
                {
                    crashAt = -1f;
                    Crash();
                }
                // Uses the planned run time, not the moment of the crash. For example, a length of
                // 40 at speed 20 exits 3.2 s after the run started.
                if (isAuthority && fixedAge >= runStart + length / SageBossValues.rampageSpeed + 1.2f)
                    outer.SetNextState(new BossRest { duration = SageBossValues.crashDaze });
                return;
            }

            float distance = (fixedAge - runStart) * SageBossValues.rampageSpeed;

            if (NetworkServer.active && path.Count > 1)
            {
                Vector3 heading;
                Vector3 place = Along(distance, out heading);
                PlaceFeet(place);
                Face(place + heading);

                Vector3 core = characterBody.corePosition;
                // The reach is 3 units plus the body's radius plus 1.
                BossStrike.Hit(characterBody, body => (body.corePosition - core).sqrMagnitude < (3f + body.radius + 1f) * (3f + body.radius + 1f),
                    SageBossValues.rampageDamage, body => Vector3.Cross(Vector3.up, heading) * (Vector3.Dot(body.corePosition - core, Vector3.Cross(Vector3.up, heading)) >= 0f ? 1f : -1f) * SageBossValues.rampageForce + Vector3.up * 600f,
                    DamageTypeCombo.GenericUtility, 1f, struck, null);

                // A shake every six units he covers.
                if (Mathf.FloorToInt(distance / 6f) != Mathf.FloorToInt((distance - SageBossValues.rampageSpeed * Time.fixedDeltaTime) / 6f))
                    BossStrike.Shake(place, 1.5f, 0.25f, 30f);
            }

            // Runs on every copy. With no usable path it crashes straight away.
            if (distance >= length || path.Count < 2)
            {
                crashed = true;
                crashAt = fixedAge;
                Play("SixBossCrash", 1.2f, 0.05f, "SixClaw3");
            }
        }

        /// <summary>
        /// Walks the legs, subtracting each leg's length, until the distance falls inside one. The
        /// last leg clamps there. For example, with legs 5 and 5, a distance of 7 lands 0.4 of the
        /// way along the second leg.
        /// </summary>
        private Vector3 Along(float distance, out Vector3 heading)
        {
            heading = Forward;
            for (int i = 1; i < path.Count; i++)
            {
                Vector3 leg = path[i] - path[i - 1];
                float size = BossStrike.Flat(leg).magnitude;
                if (distance <= size || i == path.Count - 1)
                {
                    heading = BossStrike.Flat(leg).normalized;
                    // The distance is horizontal, but the blend uses the full points, so his
                    // height follows the ground.
                    return Vector3.Lerp(path[i - 1], path[i], Mathf.Clamp01(distance / Mathf.Max(0.01f, size)));
                }
                distance -= size;
            }

            return path[path.Count - 1];
        }

        private void Crash()
        {
            Vector3 spot = BossVfx.Ground(characterBody.footPosition + Forward * 4f, 3f, 6f);
            BossStrike.Blast(characterBody, spot, SageBossValues.crashRadius, SageBossValues.crashDamage, SageBossValues.crashForce, 900f, DamageTypeCombo.GenericUtility, 1f);

            if (SixTailsContent.slamEffect)
                EffectManager.SpawnEffect(SixTailsContent.slamEffect, new EffectData { origin = spot, scale = SageBossValues.crashRadius }, true);
            if (SixTailsContent.slamSound)
                EffectManager.SimpleSoundEffect(SixTailsContent.slamSound.index, spot, true);

            BossStrike.Shake(spot, 3.5f, 0.5f, 70f);
            BossStrike.BoilRun.Begin(characterBody, spot);
        }

        public override void OnExit()
        {
            Release(0.2f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}
