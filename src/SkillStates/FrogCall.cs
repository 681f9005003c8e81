/*
 * Summons toads along the aim direction, then lets the player move freely until frogCallDuration
 * has passed, after which the authority returns to main. Only the authority reads the aim. The
 * direction is serialized to other copies, and Summon is called wherever the state enters.
 */
using EntityStates;
using NarutoSageMod.Survivors.NarutoSage.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.SkillStates
{
    /// <summary>
    /// Frog Call: summons toads toward the aim direction.
    /// </summary>
    public class FrogCall : BaseSkillState
    {
        private Vector3 direction;

        public override void OnEnter()
        {
            base.OnEnter();
            if (isAuthority)
                direction = GetAimRay().direction.normalized;

            StartAimMode(1f);
            // Called outside the authority check, so every copy that enters the state calls
            // Summon.
            FrogCallToads.Summon(characterBody, direction);
        }

        public override void FixedUpdate()
        {
            // Free to move during the summon, then back to main.
            base.FixedUpdate();
            if (isAuthority && characterMotor)
                characterMotor.moveDirection = inputBank ? inputBank.moveVector : Vector3.zero;
            if (isAuthority && fixedAge >= SageStaticValues.frogCallDuration)
                outer.SetNextStateToMain();
        }

        /// <summary>
        /// The priority is fixed, so only PrioritySkill or higher can interrupt the summon for its
        /// whole length.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(direction);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            direction = reader.ReadVector3();
        }
    }
}
