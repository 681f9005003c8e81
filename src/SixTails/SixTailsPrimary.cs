/*
 * Chooses the beast form's primary attack and hands off to it at once, on the authority only.
 * Grounded, it becomes SixClaws, using the step set by the stepped skill through SetStep.
 * Airborne, it checks the body's AirChain. If the chain is unspent and the aim points down past
 * diveClawAimAngle, it marks the chain spent, gives SixDiveClaw to the "Body" machine as an
 * interrupt, and returns its own machine to main. Otherwise it becomes SixAirClaw and adds one to
 * the chain's hits.
 */
using EntityStates;
using NarutoSageMod.Forms;
using NarutoSageMod.Survivors.NarutoSage.Components;
using NarutoSageMod.Survivors.NarutoSage.SkillStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.SixTails
{
    // One primary for the beast form. Grounded it runs the claw string at the current step.
    // Airborne it is the air claw, or the dive when looking down with the air chain unspent.
    public class SixTailsPrimary : BaseSkillState, SteppedSkillDef.IStepSetter, IFormState
    {
        public int step;

        public void SetStep(int i)
        {
            this.step = i;
        }

        public override void OnEnter()
        {
            base.OnEnter();
            // Other copies do nothing here and follow the state changes sent from the authority.
            if (!this.isAuthority) return;

            if (this.isGrounded)
            {
                this.outer.SetNextState(new SixClaws { swingIndex = this.step });
                return;
            }

            AirChain chain = AirChain.Get(this.gameObject);
            if (!chain.spent)
            {
                Ray aim = this.GetAimRay();
                if (AirChain.LookingDown(aim.direction, SixTailsStaticValues.diveClawAimAngle))
                {
                    // The chain is marked spent first, so a second downward press in the same
                    // chain gets the air claw instead.
                    chain.spent = true;
                    // The dive runs on the Body machine rather than this one. If no such machine
                    // is found, the chain stays spent and no dive starts.
                    EntityStateMachine bodyMachine = EntityStateMachine.FindByCustomName(this.gameObject, "Body");
                    if (bodyMachine) bodyMachine.SetInterruptState(new SixDiveClaw(), InterruptPriority.Skill);
                    this.outer.SetNextStateToMain();
                    return;
                }
            }
            this.outer.SetNextState(new SixAirClaw());
            // hits counts the air claws started, not hits landed.
            chain.hits++;
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // The step is written here and read back in OnDeserialize, in the same order.
            writer.Write(this.step);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            this.step = reader.ReadInt32();
        }
    }
}
