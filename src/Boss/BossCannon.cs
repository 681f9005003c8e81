/*
 * Fires a volley of cannon shots at spots around the target. On entry the server picks one landing
 * spot per shot. FixedUpdate counts shots on every copy for the sound, but only the server fires
 * them. Each Fire call launches a flying visual and schedules the blast for when it lands. The
 * spots list is empty on clients, so clients never reach Fire.
 */
using EntityStates;
using NarutoSageMod.Survivors.NarutoSage.SixTails;
using RoR2;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.Boss
{
    // Three great spheres, lobbed at spots around where the target stood
    // when he raised his head.
    public class BossCannon : BossState
    {
        /// <summary>
        /// Filled on the server only, in OnEnter.
        /// </summary>
        private readonly List<Vector3> spots = new List<Vector3>();
        /// <summary>
        /// Advanced on every copy so the shot sounds play everywhere. Fire itself runs only on the
        /// server.
        /// </summary>
        private int fired;

        public override void OnEnter()
        {
            base.OnEnter();
            CharacterBody victim = TargetBody;
            if (victim) Face(victim.footPosition);

            Play("SixCannon", 2f, 0.06f);
            Say(SageVoiceLines.SixShot);

            if (!NetworkServer.active) return;
            // Without a target, the first shot lands 20 units ahead of him.
            Vector3 first = victim ? BossVfx.Ground(victim.footPosition, 2f, 40f) : characterBody.footPosition + Forward * 20f;
            for (int i = 0; i < SageBossValues.cannonShots; i++)
                spots.Add(i == 0 ? first : BossVfx.Ground(first + Random.insideUnitSphere.normalized * Random.Range(2f, 5f), 4f, 10f));
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Hold();

            // One shot every 0.35 seconds, starting after a second.
            while (fired < SageBossValues.cannonShots && fixedAge >= SageBossValues.cannonWarning + fired * SageBossValues.cannonGap)
            {
                Util.PlaySound(SixTailsSounds.cannonShot, gameObject);
                
                // The count check keeps the index inside the list even if shots and spots ever
                // disagree.
                if (NetworkServer.active && fired < spots.Count) Fire(fired);
                fired++;
            }

            if (isAuthority && fixedAge >= 2.55f) outer.SetNextStateToMain();
        }

        private void Fire(int index)
        {
            Transform mouth = Child("SixMouth");
            // Without a mouth point, the shot leaves 3 units ahead of his core.
            Vector3 from = mouth ? mouth.position : characterBody.corePosition + Forward * 3f;
            Vector3 spot = spots[index];
            BossVfx.Fly(BossVfx.Look.Cannon, from, spot, SageBossValues.cannonFlight, 1.6f, 3f);

            if (SixTailsContent.muzzleEffect)
                EffectManager.SpawnEffect(SixTailsContent.muzzleEffect, new EffectData { origin = from, scale = 2f }, true);

            // Captured now because the blast runs later, after the flight time.
            CharacterBody self = characterBody;
            BossStrike.After(SageBossValues.cannonFlight, () =>
            {
                // The body may be gone by the time the shot lands. In that case the blast is
                // dropped.
                if (!self) return;
                BossStrike.Blast(self, spot, SageBossValues.cannonRadius, SageBossValues.cannonDamage, SageBossValues.cannonForce, 600f, DamageTypeCombo.GenericSecondary, 1f);
                if (SixTailsContent.cannonBlastEffect)
                    EffectManager.SpawnEffect(SixTailsContent.cannonBlastEffect, new EffectData { origin = spot, scale = SageBossValues.cannonRadius }, true);
                BossStrike.Shake(spot, 1.5f, 0.3f, 40f);
            });
        }

        public override void OnExit()
        {
            Release(0.2f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}
