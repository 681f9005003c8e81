/*
 * Runs his meditation. Two toads appear flanking him and an aura attaches to his chest. On the
 * server he gains a charge at each meditateCharge interval, up to maxCharges. Damage is tracked
 * through the brain's hurtTotal: a snapshot is taken at entry, and if the damage since then
 * reaches a share of full health his charges are zeroed and he moves to BossMeditateBroken.
 * Otherwise the authority ends the state after duration, which is synced to other copies.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.Boss
{
    // Two toads appear beside him and he sits down to gather charges:
    // one every three and a half seconds, three at most.
    // Taking enough damage meanwhile breaks his concentration and empties his charges.
    public class BossMeditate : BossState
    {
        /// <summary>
        /// Public so the caller can set it before entering. The serialize pair syncs it.
        /// </summary>
        public float duration = SageBossValues.meditateForced;

        private GameObject aura;
        private readonly GameObject[] toads = new GameObject[2];
        /// <summary>
        /// The brain's running damage total at entry. Only damage taken after that point counts
        /// toward the break.
        /// </summary>
        private float hurtAtStart;
        /// <summary>
        /// gained is advanced on the server only. heard is advanced on every copy and drives the
        /// charge sounds.
        /// </summary>
        private int gained;
        private int heard;

        public override void OnEnter()
        {
            base.OnEnter();

            Play("Meditate", 0.3f, 0.1f);

            Util.PlaySound(SageSounds.frogCall, gameObject);

            // The sideways axis. The toads stand 4.5 units to either side and 1.5 units ahead.
            Vector3 axis = Vector3.Cross(Vector3.up, Forward);
            GameObject[] toadKinds = { SageAssets.fukasakuPrefab, SageAssets.shimaPrefab };
            for (int i = 0; i < toads.Length; i++)
            {
                Vector3 spot = BossVfx.Ground(
                    characterBody.footPosition + axis * (i == 0 ? -4.5f : 4.5f) + Forward * 1.5f, 3f, 8f);
                toads[i] = Toad(toadKinds[i], spot, Forward, 2.08f);
                Puff(spot + Vector3.up * 1.5f, 1f);
            }

            Transform gathering = Child("Chest");
            if (SageAssets.energyGatherPrefab && gathering)
            {
                aura = Object.Instantiate(SageAssets.energyGatherPrefab, gathering);
                aura.transform.localPosition = Vector3.zero;
            }

            if (NetworkServer.active)
            {
                SageBossBrain brain = GetComponent<SageBossBrain>();
                hurtAtStart = brain ? brain.hurtTotal : 0f;
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Hold();

            // Only the tick that passes 0.3 s starts the loop. A wider window would restart it
            // tick after tick.
            if (fixedAge >= 0.3f && fixedAge - Time.fixedDeltaTime < 0.3f) Loop("MeditateLoop", 0.1f);

            // One sound for each charge gained.
            if (heard < SageBossValues.maxCharges && fixedAge >= (heard + 1) * SageBossValues.meditateCharge)
                Util.PlaySound(SageSounds.chargeGained[Mathf.Min(heard++, SageSounds.chargeGained.Length - 1)], gameObject);

            if (NetworkServer.active)
            {
                SageBossBrain brain = GetComponent<SageBossBrain>();

                // Catches up on all thresholds passed. For example, with a 3.5 s interval at
                // fixedAge 7.1, both 3.5 and 7.0 are passed, so gained becomes 2.
                while (gained < SageBossValues.maxCharges && fixedAge >= (gained + 1) * SageBossValues.meditateCharge)
                {
                    gained++;
                    if (brain) brain.Gain(1);
                }

                // Losing six percent of his health meanwhile costs all charges.
                if (brain && brain.hurtTotal - hurtAtStart >= characterBody.healthComponent.fullHealth * SageBossValues.meditateBreak)
                {
                    SageBoss.SetCharges(characterBody, 0);
                    Log.Info("the Sage rival's meditation is broken");
                    // Returns at once so the normal exit further down does not also run on this
                    // tick.
                    outer.SetNextState(new BossMeditateBroken());
                    return;
                }
            }

            if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(duration);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            duration = reader.ReadSingle();
        }

        public override void OnExit()
        {
            // Each toad leaves with a puff of smoke, whether the state ended normally or was
            // broken.
            foreach (GameObject toad in toads)
                if (toad)
                {
                    Puff(toad.transform.position + Vector3.up, 1f);
                    Object.Destroy(toad);
                }

            if (aura) Object.Destroy(aura);
            Release();
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }

    // Knocked out of his meditation: he goes down, then crouches for a while before moving on.
    public class BossMeditateBroken : BossState
    {
        /// <summary>
        /// Makes sure the crouch loop starts only once.
        /// </summary>
        private bool crouched;

        public override void OnEnter()
        {
            base.OnEnter();
            Play("BossDown", 0.8f, 0.05f, "Land");
            Say(SageVoiceLines.Hurt, true);
            Util.PlaySound(SageSounds.kumiteFinisherHit, gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Hold();

            if (!crouched && fixedAge >= 0.8f)
            {
                crouched = true;
                Loop("BossGather", 0.15f);
            }

            if (isAuthority && fixedAge >= SageBossValues.meditateDown) outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            Release(0.25f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}
