/*
 * Plays one step of a three-step grounded claw string, chosen by swingIndex. OnEnter reads that
 * step's damage, duration and hit window from parallel tables and sets them before the base
 * OnEnter runs. On the server it then slows the body for the committed part of the swing.
 * FixedUpdate, on the authority, applies a flat lunge over the first quarter of the swing. On the
 * third step only, it fires one ground blast at the moment the hit window opens.
 * ModifyOverlapAttack replaces the second rake's force with a straight upward launch.
 */
using EntityStates;
using NarutoSageMod.Forms;
using NarutoSageMod.Modules;
using NarutoSageMod.Modules.BaseStates;
using NarutoSageMod.Survivors.NarutoSage.SkillStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.SixTails
{
    // The beast's claws: two quick rakes, the second one launching upward, then an overhead slam
    // that adds a ground blast in front of the feet.
    public class SixClaws : BaseMeleeAttack, IFormState
    {
        /// <summary>
        /// These tables are indexed by step and run parallel to
        /// SixTailsStaticValues.clawDamageCoefficients and clawDurations. Every one of them needs
        /// at least three entries, because step can reach 2.
        /// </summary>
        private static readonly string[] states = { "SixClaw1", "SixClaw2", "SixClaw3" };
        /// <summary>
        /// Hit windows are fractions of duration. The slam's window opens at 45% and closes at 66%,
        /// later than the rakes.
        /// </summary>
        private static readonly float[] hitStarts = { 0.28f, 0.28f, 0.45f };
        private static readonly float[] hitEnds = { 0.50f, 0.50f, 0.66f };

        private const float lungePercent = 0.25f;

        /// <summary>
        /// Out-of-range indexes are clamped, so a swingIndex of 5 plays the slam and -1 plays the
        /// first rake.
        /// </summary>
        private int step => Mathf.Clamp(this.swingIndex, 0, 2);
        private bool slam => this.step == 2;

        private Vector3 lunge;
        /// <summary>
        /// The slam's start condition stays true on every tick after the window opens, so this flag
        /// keeps the blast to one per state.
        /// </summary>
        private bool slammed;

        public override void OnEnter()
        {
            if (this.isAuthority)
            {
                this.lunge = AirFollow.Lunge(this.characterBody, this.GetAimRay(), this.GetTeam(), SixTailsStaticValues.clawLungeRange, SixTailsStaticValues.clawLungeAngle, SixTailsStaticValues.clawLungeStop, SixTailsStaticValues.clawLungeMax);
                // Zeroing y keeps the grounded lunge horizontal, so it never drives the body up or
                // into the floor.
                this.lunge.y = 0f;
            }

            this.hitboxGroupName = "SixClawGroup";
            this.damageType = DamageTypeCombo.GenericPrimary;
            this.damageCoefficient = SixTailsStaticValues.clawDamageCoefficients[this.step];
            this.procCoefficient = 1f;
            // The slam gets no push from its claw hitbox. Its knockback comes from the blast in
            // Slam.
            this.pushForce = this.slam ? 0f : 500f;
            this.bonusForce = Vector3.zero;
            this.baseDuration = SixTailsStaticValues.clawDurations[this.step];
            this.attackStartPercentTime = hitStarts[this.step];
            this.attackEndPercentTime = hitEnds[this.step];
            this.earlyExitPercentTime = this.slam ? 0.8f : 0.62f;
            this.hitStopDuration = this.slam ? 0.08f : 0.05f;
            this.attackRecoil = this.slam ? 1f : 0.5f;
            this.hitHopVelocity = 4f;
            this.swingSoundString = this.slam ? SixTailsSounds.clawSlamSwing : SixTailsSounds.clawSwing;
            StormVoice.Say(this.gameObject, SageVoiceLines.SixGrunt, this.slam ? 1f : 0.5f, this.slam);
            this.hitSoundString = "";
            this.muzzleString = "SwingCenter";
            this.swingEffectPrefab = SixTailsContent.swingEffect;
            this.hitEffectPrefab = SixTailsContent.clawHitEffect;
            this.impactSound = SixTailsContent.clawHitSound.index;
            this.playbackRateParam = "Roll.playbackRate";

            base.OnEnter();

            // Slowed through the committed part of the swing.
            if (NetworkServer.active)
            {
                // Buffs are added only on the server. For example, a 0.6 s rake is slowed for 0.6
                // × 0.62 = 0.372 s.
                this.characterBody.AddTimedBuff(SageBuffs.slowedBuff, this.duration * this.earlyExitPercentTime);
            }
        }

        protected override void PlayAttackAnimation()
        {
            this.PlayCrossfade("FullBody, Override", states[this.step], "Roll.playbackRate", this.duration, 0.06f);
        }

        protected override void ModifyOverlapAttack(OverlapAttack attack)
        {
            base.ModifyOverlapAttack(attack);
            // The second rake launches its victims upward.
            if (this.step == 1) attack.forceVector = Vector3.up * 1800f;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!this.isAuthority || !this.characterMotor || this.inHitPause) return;

            // For example, a 0.8 s swing lunges for 0.8 × 0.25 = 0.2 s, with each tick adding its
            // share of the vector.
            float lungeTime = this.duration * lungePercent;
            if (this.lunge != Vector3.zero && this.stopwatch < lungeTime)
            {
                this.characterMotor.rootMotion += this.lunge * (Time.fixedDeltaTime / lungeTime);
            }

            // This runs only on the authority. The blast therefore fires from the owning side, at
            // duration × 0.45, the same moment the slam's hitbox window opens.
            if (this.slam && !this.slammed && this.stopwatch >= this.duration * attackStartPercentTime)
            {
                this.Slam();
            }
        }

        private void Slam()
        {
            this.slammed = true;
            Vector3 forward = this.characterDirection ? this.characterDirection.forward : this.transform.forward;
            // The blast is centred 1.5 units ahead of the feet, along the way the body faces.
            Vector3 point = this.characterBody.footPosition + forward * 1.5f;

            new BlastAttack
            {
                attacker = this.gameObject,
                inflictor = this.gameObject,
                teamIndex = this.GetTeam(),
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = point,
                radius = SixTailsStaticValues.clawSlamRadius,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = SixTailsStaticValues.clawSlamDamageCoefficient * this.damageStat,
                baseForce = 1200f,
                bonusForce = Vector3.up * 600f,
                crit = this.RollCrit(),
                damageType = DamageTypeCombo.GenericPrimary,
                procCoefficient = 1f
            }.Fire();

            // The effect is scaled by clawSlamRadius, so its size follows the blast radius.
            EffectManager.SpawnEffect(SixTailsContent.slamEffect, new EffectData { origin = point, scale = SixTailsStaticValues.clawSlamRadius }, true);
            EffectManager.SimpleSoundEffect(SixTailsContent.slamSound.index, point, true);
            ShakeEmitter.CreateSimpleShakeEmitter(point, new Wave { amplitude = 2.5f, frequency = 25f, cycleOffset = 0f }, 0.3f, 20f, true);
        }
    }
}
