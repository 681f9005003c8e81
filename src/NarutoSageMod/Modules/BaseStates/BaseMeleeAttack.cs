/*
 * Runs one melee swing as an entity state. OnEnter scales the duration by attack speed, plays the
 * animation and builds an OverlapAttack from the fields, which subclasses may adjust in
 * ModifyOverlapAttack. FixedUpdate advances a stopwatch that stands still during hit-stop, and
 * fires the attack on each tick between the start and end fractions of the duration. On the
 * authority, the state returns to the main state once the duration is reached. A hit on the
 * authority plays the hit sound, hops once while airborne and starts hit-stop. The swing index
 * travels with the state's network data and picks the Slash animation.
 */
using EntityStates;
using RoR2;
using RoR2.Audio;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Modules.BaseStates
{
    /// <summary>
    /// A swing: a hitbox group's overlap attack fired every tick of its window, hit-stop on a hit, and the
    /// main state at the end. The fields are set before OnEnter.
    /// </summary>
    public abstract class BaseMeleeAttack : BaseSkillState
    {
        public int swingIndex;

        protected string hitboxGroupName = "SwordGroup";
        protected DamageTypeCombo damageType = DamageTypeCombo.GenericPrimary;
        protected float damageCoefficient = 3.5f, procCoefficient = 1f, pushForce = 300f;
        protected Vector3 bonusForce = Vector3.zero;
        protected float baseDuration = 1f;
        protected float attackStartPercentTime = 0.2f, attackEndPercentTime = 0.4f, earlyExitPercentTime = 0.4f;
        protected float hitStopDuration = 0.012f, attackRecoil = 0.75f, hitHopVelocity = 4f;
        protected string swingSoundString = "", hitSoundString = "", muzzleString = "SwingCenter", playbackRateParam = "Slash.playbackRate";
        protected GameObject swingEffectPrefab, hitEffectPrefab;
        protected NetworkSoundEventIndex impactSound = NetworkSoundEventIndex.Invalid;

        public float duration;
        protected Animator animator;
        protected float stopwatch;
        protected bool inHitPause;
        bool hasFired, hasHopped;
        float hitPauseTimer;
        OverlapAttack attack;

        public override void OnEnter()
        {
            base.OnEnter();
            // A baseDuration of 1 at attack speed 2 gives a 0.5 second swing.
            duration = baseDuration / attackSpeedStat;
            animator = GetModelAnimator();
            // Aim mode lasts half a second past the swing.
            StartAimMode(0.5f + duration, false);
            PlayAttackAnimation();
            attack = new OverlapAttack
            {
                damageType = damageType, attacker = gameObject, inflictor = gameObject, teamIndex = GetTeam(),
                damage = damageCoefficient * damageStat, procCoefficient = procCoefficient, hitEffectPrefab = hitEffectPrefab,
                forceVector = bonusForce, pushAwayForce = pushForce, hitBoxGroup = FindHitBoxGroup(hitboxGroupName),
                isCrit = RollCrit(), impactSound = impactSound,
            };
            ModifyOverlapAttack(attack);
        }

        protected virtual void ModifyOverlapAttack(OverlapAttack overlapAttack) { }

        /// <summary>
        /// Swing index 0 plays "Slash1" and index 1 plays "Slash2".
        /// </summary>
        protected virtual void PlayAttackAnimation() => PlayCrossfade("Gesture, Override", "Slash" + (1 + swingIndex), playbackRateParam, duration, 0.05f);

        protected virtual void PlaySwingEffect()
        {
            if (swingEffectPrefab) EffectManager.SimpleMuzzleFlash(swingEffectPrefab, gameObject, muzzleString, false);
        }

        protected virtual void OnHitEnemyAuthority()
        {
            Util.PlaySound(hitSoundString, gameObject);
            if (!hasHopped)
            {
                if (characterMotor && !characterMotor.isGrounded && hitHopVelocity > 0f) SmallHop(characterMotor, hitHopVelocity);
                hasHopped = true;
            }
            if (!inHitPause && hitStopDuration > 0f)
            {
                // Hit-stop shrinks with attack speed: 0.012 at speed 2 gives 0.006 seconds.
                hitPauseTimer = hitStopDuration / attackSpeedStat;
                inHitPause = true;
            }
        }

        void EnterAttack()
        {
            hasFired = true;
            Util.PlaySound(swingSoundString, gameObject);
            PlaySwingEffect();
        }

        void FireAttack()
        {
            // Only the authority fires, and the hit reaction runs only when Fire reports that it
            // hit something.
            if (isAuthority && attack.Fire()) OnHitEnemyAuthority();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            hitPauseTimer -= Time.fixedDeltaTime;
            if (hitPauseTimer <= 0f && inHitPause) inHitPause = false;
            if (!inHitPause) stopwatch += Time.fixedDeltaTime;
            else if (characterMotor) characterMotor.velocity = Vector3.zero;

            bool fireStarted = stopwatch >= duration * attackStartPercentTime;
            bool fireEnded = stopwatch >= duration * attackEndPercentTime;
            // Fires on every tick inside the window. When the first tick already lands past the
            // end fraction, it still fires once. With a 0.5 second duration and the default
            // fractions, the window runs from 0.1 to 0.2 seconds.
            if (fireStarted && !fireEnded || fireStarted && fireEnded && !hasFired)
            {
                if (!hasFired) EnterAttack();
                FireAttack();
            }
            // Only the authority moves on to the main state.
            if (stopwatch >= duration && isAuthority) outer.SetNextStateToMain();
        }

        /// <summary>
        /// Before the early-exit fraction only a Skill-level interrupt ends the swing, and after it
        /// any interrupt does; with a 0.5 second duration that switch comes at 0.2 seconds.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() =>
            stopwatch >= duration * earlyExitPercentTime ? InterruptPriority.Any : InterruptPriority.Skill;

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(swingIndex);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            swingIndex = reader.ReadInt32();
        }
    }
}
