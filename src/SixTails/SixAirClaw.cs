/*
 * Runs one aerial melee swing on top of BaseMeleeAttack. On the authority, OnEnter gets a lunge
 * offset from AirFollow.Lunge and the body's AirChain, then fills in the swing's timing, damage
 * and effect settings before calling the base OnEnter. FixedUpdate spreads the lunge over the
 * first 30% of the swing as root motion and stops any fall while it runs. After the lunge, the
 * body is held up only while the chain reports it is striking. Each hit the authority lands is
 * reported to that shared chain through Struck.
 */
using EntityStates;
using NarutoSageMod.Forms;
using NarutoSageMod.Modules;
using NarutoSageMod.Modules.BaseStates;
using NarutoSageMod.Survivors.NarutoSage.Components;
using NarutoSageMod.Survivors.NarutoSage.SkillStates;
using RoR2;
using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage.SixTails
{
    // The aerial combo's step. Each one lunges and rakes, and holds the body up while it strikes.
    public class SixAirClaw : BaseMeleeAttack, IFormState
    {
        private Vector3 lunge;
        private AirChain chain;

        public override void OnEnter()
        {
            // Only the authority sets the lunge and the chain, so they stay zero and null on other
            // copies. The movement code in FixedUpdate and the hit hook both run only on the
            // authority anyway.
            if (this.isAuthority)
            {
                this.lunge = AirFollow.Lunge(this.characterBody, this.GetAimRay(), this.GetTeam(), 10f, 25f, 2f, 5f);
                this.chain = AirChain.Get(this.gameObject);
            }

            this.hitboxGroupName = "SixClawGroup";
            this.damageType = DamageTypeCombo.GenericPrimary;
            this.damageCoefficient = SixTailsStaticValues.airClawDamageCoefficient;
            this.procCoefficient = 1f;
            this.pushForce = 300f;
            this.bonusForce = Vector3.zero;
            this.baseDuration = SixTailsStaticValues.airClawDuration;
            this.attackStartPercentTime = 0.25f;
            this.attackEndPercentTime = 0.5f;
            this.earlyExitPercentTime = 0.65f;
            this.hitStopDuration = 0.05f;
            this.attackRecoil = 0.5f;
            this.hitHopVelocity = 6f;
            this.swingSoundString = SixTailsSounds.clawSwing;
            StormVoice.Say(this.gameObject, SageVoiceLines.SixGrunt, 0.4f, false);
            this.hitSoundString = "";
            this.muzzleString = "SwingCenter";
            this.swingEffectPrefab = SixTailsContent.swingEffect;
            this.hitEffectPrefab = SixTailsContent.clawHitEffect;
            this.impactSound = SixTailsContent.clawHitSound.index;
            this.playbackRateParam = "Roll.playbackRate";

            base.OnEnter();
        }

        protected override void PlayAttackAnimation()
        {
            this.PlayCrossfade("FullBody, Override", "SixAirClaw", "Roll.playbackRate", this.duration, 0.06f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // A grounded swing gets no lunge and no hang at all. No lunge progress is added while
            // in hit pause.
            if (!this.isAuthority || !this.characterMotor || this.characterMotor.isGrounded || this.inHitPause) return;

            // With a 0.5 s swing, lungeTime is 0.15 s. Each tick adds lunge × fixedDeltaTime /
            // 0.15, and these ticks together add up to the whole lunge vector.
            float lungeTime = this.duration * 0.3f;
            // A zero lunge, such as when AirFollow.Lunge returned zero, skips straight to the
            // chain check.
            bool lunging = this.lunge != Vector3.zero && this.stopwatch < lungeTime;
            if (lunging)
            {
                this.characterMotor.rootMotion += this.lunge * (Time.fixedDeltaTime / lungeTime);
            }
            else if (!this.chain || !this.chain.Striking(0.6f))
            {
                // Hang only while the chain is still striking.
                return;
            }

            Vector3 velocity = this.characterMotor.velocity;
            // No falling while lunging; a slow sink while the chain strikes.
            velocity.y = Mathf.Max(velocity.y, lunging ? 0f : -2f);
            this.characterMotor.velocity = velocity;
        }

        protected override void OnHitEnemyAuthority()
        {
            base.OnHitEnemyAuthority();
            // The null check covers a chain that AirChain.Get did not supply.
            if (this.chain) this.chain.Struck();
        }
    }
}
