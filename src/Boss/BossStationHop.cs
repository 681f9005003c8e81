/*
 * Moves him to a new spot. On the server he becomes invincible from entry. At hopWindup his model
 * is hidden with a puff. At 1.3 s he is placed at destination and shown again, facing the target.
 * The authority exits hopArrive seconds later. Hiding and showing adjust the model's invisibility
 * count in pairs, and OnExit undoes both the hiding and the buff if the state ends midway.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.Boss
{
    // Leaving the camp: the figure vanishes in a puff of smoke, reaches the new spot
    // half a second later and appears there again in another puff, facing the target.
    public class BossStationHop : BossState
    {
        /// <summary>
        /// Set by the caller before entering and synced by the serialize pair.
        /// </summary>
        public Vector3 destination;

        private CharacterModel characterModel;
        private bool hidden;
        private bool arrived;
        /// <summary>
        /// Records that this copy added the buff, so only the copy that added it removes it.
        /// </summary>
        private bool invincible;

        public override void OnEnter()
        {
            base.OnEnter();

            CharacterBody victim = TargetBody;
            if (victim) Face(victim.footPosition);

            Loop("ArmsCrossed", 0.12f);
            Say(SageVoiceLines.Meditate, false);

            Transform model = GetModelTransform();
            characterModel = model ? model.GetComponent<CharacterModel>() : null;

            // While nobody can see it, nothing can reach it either.
            if (NetworkServer.active)
            {
                characterBody.AddBuff(RoR2Content.Buffs.HiddenInvincibility);
                invincible = true;
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Hold();

            // The arrived check keeps him from vanishing again after he has reappeared.
            if (!hidden && !arrived && fixedAge >= SageBossValues.hopWindup) Leave();
            if (hidden && fixedAge >= 1.3f) Arrive();
            if (arrived && isAuthority && fixedAge >= 1.3f + SageBossValues.hopArrive) outer.SetNextStateToMain();
        }

        private void Leave()
        {
            hidden = true;
            if (characterModel) characterModel.invisibilityCount++;

            Puff(characterBody.corePosition, 4f);
            Util.PlaySound(SageSounds.summonPuff, gameObject);
        }

        private void Arrive()
        {
            hidden = false;
            arrived = true;
            if (characterModel) characterModel.invisibilityCount--;

            PlaceFeet(destination);
            CharacterBody victim = TargetBody;
            if (victim) Face(victim.footPosition);

            Puff(destination + Vector3.up * 3f, 4f);
            Util.PlaySound(SageSounds.summonPuff, gameObject);
            if (NetworkServer.active) BossStrike.Shake(destination, 1.5f, 0.30f, 40f);
        }

        public override void OnExit()
        {
            // If the state is interrupted while he is hidden, this restores the count that Leave
            // raised.
            if (hidden && characterModel) characterModel.invisibilityCount--;
            if (invincible && characterBody.HasBuff(RoR2Content.Buffs.HiddenInvincibility))
                characterBody.RemoveBuff(RoR2Content.Buffs.HiddenInvincibility);
            Release(0.2f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(destination);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            destination = reader.ReadVector3();
        }
    }
}
