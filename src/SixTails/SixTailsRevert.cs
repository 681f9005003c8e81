/*
 * Leaves the beast form. On entry it hides the form at once on every copy, has the server end it
 * through FormController.ServerExit, and plays the exit clip, sound and voice line. The authority
 * returns to main after exitDuration, or earlier on a requested cancel once 0.15 s have passed.
 * The interrupt priority drops from PrioritySkill to Any at the same 0.15 s mark.
 */
using EntityStates;
using NarutoSageMod.Forms;
using NarutoSageMod.Modules;
using NarutoSageMod.Survivors.NarutoSage.SkillStates;
using RoR2;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.SixTails
{
    // Leave the beast form. Lockout: 0.35s clear, or an early exit on a requested cancel after a
    // 0.15s floor.
    public class SixTailsRevert : BaseState
    {
        private const float minimumAge = 0.15f;

        public override void OnEnter()
        {
            base.OnEnter();
            FormController.ShowNow(this.gameObject, false);
            // Ending the form runs only on the server; the visual hide above runs on every copy.
            if (NetworkServer.active) FormController.ServerExit(this.characterBody);
            this.PlayCrossfade("FullBody, Override", "SixExit", "Roll.playbackRate", 0.525f, 0.05f);
            Util.PlaySound(SixTailsSounds.transformEnd, this.gameObject);
            StormVoice.Say(this.gameObject, SageVoiceLines.AwakenEnd, 1f, true);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!this.isAuthority) return;
            if (this.fixedAge >= SixTailsStaticValues.exitDuration || (this.fixedAge >= minimumAge && SkillCancel.Requested(this.skillLocator, this.inputBank, true)))
            {
                this.outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            // The clip is cut short with BufferEmpty only when the state ends before exitDuration.
            if (this.fixedAge < SixTailsStaticValues.exitDuration) this.PlayCrossfade("FullBody, Override", "BufferEmpty", 0.15f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return this.fixedAge < minimumAge ? InterruptPriority.PrioritySkill : InterruptPriority.Any;
        }
    }
}
