/*
 * Holds the boss stunned after its song is cut. It plays a downed animation, and on the server it
 * clears the body's charges and marks the body down; SageBossSong reads that mark to raise the
 * rival's pace and boost incoming damage. After songDown seconds the authority returns the machine
 * to its main state, and exit clears the down mark.
 */
using EntityStates;
using RoR2;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.Boss
{
    public class BossSongBroken : BossState
    {
        private bool crouched;

        public override void OnEnter()
        {
            base.OnEnter();
            Play("BossDown", 0.8f, 0.05f, "Land");
            Say(SageVoiceLines.Hurt, true);
            Util.PlaySound(SageSounds.kumiteFinisherHit, base.gameObject);
            if (NetworkServer.active)
            {
                SageBoss.SetCharges(base.characterBody, 0);
                SageBossMechanics.SetDown(base.characterBody, on: true);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Hold();
            // Switches to the looping BossGather pose once, 0.8 s in.
            if (!crouched && fixedAge >= 0.8f)
            {
                crouched = true;
                Loop("BossGather", 0.15f);
            }
            if (isAuthority && fixedAge >= SageBossValues.songDown)
            {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            if (NetworkServer.active)
            {
                SageBossMechanics.SetDown(base.characterBody, on: false);
            }
            Release(0.25f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Death;
        }
    }
}
