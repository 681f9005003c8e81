/*
 * Picks and runs the primary attack depending on whether the character is on the ground or in the
 * air. SagePrimary only dispatches: on the authority it immediately hands off to FrogKumite on the
 * ground, to a DiveKick on the Body state machine when aiming down in the air, or to an
 * alternating AirKumite. The dive is allowed only while the shared AirChain is not spent, and
 * AirChain also counts the air hits that decide which strike comes next. Both melee states set
 * their BaseMeleeAttack fields before calling base.OnEnter, then add their own root motion or air
 * movement in FixedUpdate. AirFollow supplies the lunge vector for the air strike.
 */
using EntityStates;
using NarutoSageMod.Modules;
using NarutoSageMod.Modules.BaseStates;
using NarutoSageMod.Survivors.NarutoSage.Components;
using RoR2;
using RoR2.Skills;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.SkillStates
{
    // Z. The ground combo on the ground; in the air, alternating strikes, or a dive kick
    // when aiming down.
    public class SagePrimary : BaseSkillState, SteppedSkillDef.IStepSetter
    {
        /// <summary>
        /// The combo step is set through SetStep by the stepped skill definition and is serialized
        /// with the state.
        /// </summary>
        public int step;

        public void SetStep(int i)
        {
            step = i;
        }

        public override void OnEnter()
        {
            base.OnEnter();
            // Only the authority chooses the follow-up state; on other instances this state does
            // nothing.
            if (!isAuthority) return;
            if (isGrounded)
            {
                outer.SetNextState(new FrogKumite { swingIndex = step });
                return;
            }
            AirChain chain = AirChain.Get(gameObject);
            // Setting spent to true allows a single dive until something clears the flag again.
            if (!chain.spent && AirChain.LookingDown(GetAimRay().direction, SageStaticValues.airDiveAimAngle))
            {
                chain.spent = true;
                EntityStateMachine bodyMachine = EntityStateMachine.FindByCustomName(gameObject, "Body");
                if (bodyMachine)
                {
                    // The dive kick is queued on the Body machine as an interrupt, while this
                    // machine goes back to main, so the weapon slot is not held up during the
                    // dive.
                    bodyMachine.SetInterruptState(new DiveKick(), InterruptPriority.Skill);
                }
                outer.SetNextStateToMain();
                return;
            }
            // hits % 2 makes the air strikes alternate: hits 0, 1, 2 give strikes 0, 1, 0.
            outer.SetNextState(new AirKumite { hit = chain.hits % 2 });
            chain.hits++;
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(step);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            step = reader.ReadInt32();
        }
    }

    // The ground combo: three strikes and a launching finisher.
    public class FrogKumite : BaseMeleeAttack
    {
        /// <summary>
        /// The entries of these arrays line up by step: 0 to 2 are the strikes and 3 is the
        /// finisher.
        /// </summary>
        private static readonly string[] states = { "Kumite1", "Kumite2", "Kumite3", "Kumite4" };
        private static readonly string[] takes = { "cmb00", "cmb01", "cmb02", "cmb03" };
        // The mid-swing after-images of strikes 2 and 3.
        private static readonly string[] cloneStates = { null, "Kumite2Clone", "Kumite3Clone", null };
        /// <summary>
        /// The hit window start and end are fractions of the duration. For step 1, hits land from
        /// 0.28 to 0.5 of it.
        /// </summary>
        private static readonly float[] hitStarts = { 0.1f, 0.28f, 0.14f, 0.15f };
        private static readonly float[] hitEnds = { 0.35f, 0.5f, 0.45f, 0.4f };

        /// <summary>
        /// The step is clamped, so any swingIndex above 3 plays the finisher and a negative value
        /// plays the first strike.
        /// </summary>
        private int step => Mathf.Clamp(swingIndex, 0, 3);
        private bool finisher => step == 3;

        private float clipRate;
        private float rootTime;
        private OverlapAttack cloneAttack;
        private bool cloneStruck;

        public override void OnEnter()
        {
            // Only the first strike uses the narrow hitbox group.
            hitboxGroupName = step == 0 ? "KumiteGroup" : "KumiteWideGroup";
            damageType = DamageTypeCombo.GenericPrimary;
            damageCoefficient = finisher ? SageStaticValues.kumiteFinisherDamageCoefficient : SageStaticValues.kumiteDamageCoefficient;
            procCoefficient = 1f;
            // The finisher has no push force because its knockback is set in ModifyOverlapAttack.
            pushForce = finisher ? 0f : 300f;
            bonusForce = Vector3.zero;
            baseDuration = SageStaticValues.kumiteDurations[step];
            attackStartPercentTime = hitStarts[step];
            attackEndPercentTime = hitEnds[step];
            earlyExitPercentTime = finisher ? 0.8f : 0.65f;
            hitStopDuration = finisher ? 0.08f : 0.04f;
            attackRecoil = finisher ? 1f : 0.4f;
            hitHopVelocity = 4f;
            swingSoundString = SageSounds.kumiteSwing;
            hitSoundString = "";
            muzzleString = "SwingCenter";
            swingEffectPrefab = null;
            hitEffectPrefab = SageAssets.kumiteWaveEffect;
            impactSound = (finisher ? SageAssets.kumiteFinisherHitSoundEvent : SageAssets.kumiteHitSoundEvent).index;
            playbackRateParam = "Roll.playbackRate";
            base.OnEnter();
            // clipRate converts elapsed state time into time within the clip. A 1.2 s clip played
            // over a 0.6 s duration gives 2, so after 0.3 s the clip is at 0.6 s. duration is read
            // after base.OnEnter.
            clipRate = SageAnimator.ClipLength(states[step]) / duration;
            if (finisher)
            {
                StormVoice.Say(base.gameObject, SageVoiceLines.Finisher, 0.6f, true);
            }
            else
            {
                StormVoice.Say(base.gameObject, SageVoiceLines.Grunt, 0.3f, false);
            }
            if (NetworkServer.active)
            {
                // The slow buff is applied on the server and lasts only until the early-exit
                // point. For example, a 0.5 s duration at 0.65 gives 0.325 s.
                base.characterBody.AddTimedBuff(SageBuffs.slowedBuff, this.duration * this.earlyExitPercentTime);
            }
            // Strikes 2 and 3 spawn an after-image clone that swings too.
            string clone = cloneStates[step];
            if (clone != null)
            {
                SageClone.Spawn(base.GetModelTransform(), clone,
                    SageAnimator.ClipLength(clone) / clipRate, clipRate, false);
                // The clone's attack is built only on the authority, and its crit is rolled once
                // here. FixedUpdate fires it once.
                if (base.isAuthority)
                {
                    cloneAttack = new OverlapAttack
                    {
                        damageType = damageType,
                        attacker = base.gameObject,
                        inflictor = base.gameObject,
                        teamIndex = base.GetTeam(),
                        damage = SageStaticValues.kumiteCloneDamageCoefficient * base.damageStat,
                        procCoefficient = 1f,
                        hitEffectPrefab = hitEffectPrefab,
                        pushAwayForce = 300f,
                        hitBoxGroup = base.FindHitBoxGroup("KumiteWideGroup"),
                        isCrit = base.RollCrit(),
                        impactSound = SageAssets.kumiteHitSoundEvent.index
                    };
                }
            }
        }

        protected override void PlayAttackAnimation()
        {
            string next = SageAnimator.Resolve(this.animator, "FullBody, Override", states[this.step], "BufferEmpty");
            this.PlayCrossfade("FullBody, Override", next, "Roll.playbackRate", this.duration, 0.06f);
        }

        // The finisher launches the target forward and up.
        protected override void ModifyOverlapAttack(OverlapAttack attack)
        {
            base.ModifyOverlapAttack(attack);
            if (finisher)
            {
                Vector3 aim = characterDirection ? characterDirection.forward : transform.forward;
                // The finisher's knockback tilts the facing upward before normalizing. A facing of
                // (0,0,1) becomes (0,0.35,1), which is about (0,0.33,0.94), roughly 19° above
                // horizontal, scaled by kumiteFinisherForce.
                attack.forceVector = (aim + Vector3.up * 0.35f).normalized * SageStaticValues.kumiteFinisherForce;
            }
        }

        protected override void OnHitEnemyAuthority()
        {
            base.OnHitEnemyAuthority();
            if (finisher)
            {
                ShakeEmitter.CreateSimpleShakeEmitter(base.characterBody.corePosition, new Wave
                {
                    amplitude = 2f,
                    frequency = 25f,
                    cycleOffset = 0f
                }, 0.25f, 20f, true);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Root motion pauses during hit pause, so the character does not slide while frozen on
            // impact.
            if (!isAuthority || !characterMotor || inHitPause) return;
            float position = stopwatch * clipRate;
            Vector3 direction = characterDirection ? characterDirection.forward : transform.forward;
            // Only the root-motion delta between the last sampled clip time and the current one is
            // added. Storing rootTime afterwards prevents the same motion from being applied
            // twice.
            characterMotor.rootMotion += StormRootMotion.Delta(takes[step], rootTime, position, direction);
            rootTime = position;
            // The clone strikes once the original's hit window closes.
            if (cloneAttack != null && !cloneStruck && stopwatch >= duration * attackEndPercentTime)
            {
                // cloneStruck keeps the clone's attack to a single Fire.
                cloneStruck = true;
                cloneAttack.Fire();
            }
        }
    }

    // The two alternating air strikes.
    public class AirKumite : BaseMeleeAttack
    {
        private static readonly string[] states = { "AirKumite1", "AirKumite2" };
        private static readonly float[] hitStarts = { 0.15f, 0.35f };
        private static readonly float[] hitEnds = { 0.4f, 0.6f };
        public int hit;
        // The drift toward a foe under the aim.
        private Vector3 lunge;
        private AirChain chain;

        public override void OnEnter()
        {
            // hit is clamped so it can safely index the two-entry arrays.
            hit = Mathf.Clamp(hit, 0, 1);
            if (isAuthority)
            {
                // The lunge is computed once on entry and only on the authority. The chain is also
                // fetched only on the authority, so elsewhere it stays null and the null checks
                // below skip it.
                lunge = AirFollow.Lunge(base.characterBody, base.GetAimRay(), base.GetTeam(), SageStaticValues.airFollowRange, SageStaticValues.airFollowAngle, SageStaticValues.airFollowStop, SageStaticValues.airFollowMax);
                chain = AirChain.Get(base.gameObject);
            }
            hitboxGroupName = "KumiteWideGroup";
            damageType = DamageTypeCombo.GenericPrimary;
            damageCoefficient = SageStaticValues.airKumiteDamageCoefficient;
            procCoefficient = 1f;
            pushForce = 250f;
            bonusForce = Vector3.zero;
            baseDuration = SageStaticValues.airKumiteDurations[hit];
            attackStartPercentTime = hitStarts[hit];
            attackEndPercentTime = hitEnds[hit];
            earlyExitPercentTime = 0.65f;
            hitStopDuration = 0.04f;
            attackRecoil = 0.4f;
            hitHopVelocity = 6f;
            swingSoundString = SageSounds.kumiteSwing;
            hitSoundString = "";
            muzzleString = "SwingCenter";
            swingEffectPrefab = null;
            hitEffectPrefab = SageAssets.kumiteWaveEffect;
            impactSound = SageAssets.kumiteHitSoundEvent.index;
            playbackRateParam = "Roll.playbackRate";
            base.OnEnter();
            StormVoice.Say(base.gameObject, SageVoiceLines.Grunt, 0.25f, false);
        }

        protected override void PlayAttackAnimation()
        {
            string next = SageAnimator.Resolve(this.animator, "FullBody, Override", states[this.hit], "BufferEmpty");
            this.PlayCrossfade("FullBody, Override", next, "Roll.playbackRate", this.duration, 0.06f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Air movement stops once the character lands.
            if (!isAuthority || !base.characterMotor || base.characterMotor.isGrounded || inHitPause) return;
            // Over the first leap seconds, the lunge is added in equal per-tick shares that sum to
            // about the whole lunge. With leap 0.2 and a 0.02 tick, that is ten tenths.
            float leap = duration * SageStaticValues.airFollowPercentTime;
            bool drift = lunge != Vector3.zero && stopwatch < leap;
            // Drift toward the target early on; otherwise hold altitude only while the
            // chain is striking.
            if (drift)
            {
                characterMotor.rootMotion += lunge * (Time.fixedDeltaTime / leap);
            }
            else if (!chain || !chain.Striking(SageStaticValues.airKumiteHoldTime))
            {
                return;
            }
            Vector3 velocity = characterMotor.velocity;
            // While drifting, vertical speed cannot go below zero, so the character does not fall.
            // While the chain holds the strike, falling is capped at airKumiteFallSpeed. Upward
            // speed is never reduced.
            velocity.y = Mathf.Max(velocity.y, drift ? 0f : -SageStaticValues.airKumiteFallSpeed);
            characterMotor.velocity = velocity;
        }

        // A foe under the blades chains the next strike.
        protected override void OnHitEnemyAuthority()
        {
            base.OnHitEnemyAuthority();
            // The chain is told of a hit only on the authority, where it was fetched.
            if (chain) chain.Struck();
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // Writes the alternating strike index so other instances play the same strike.
            writer.Write(hit);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            hit = reader.ReadInt32();
        }
    }

    // The offset toward the foe nearest the aim, stopping short of it and capped in length.
    internal static class AirFollow
    {
        /// <summary>
        /// The search is sorted by angle, so the target is the foe closest to the aim line, not the
        /// nearest one. No result, or a target at the body's own position, returns zero and means
        /// no drift.
        /// </summary>
        public static Vector3 Lunge(CharacterBody body, Ray aim, TeamIndex team, float range, float angle, float stop, float max)
        {
            if (!body) return Vector3.zero;
            BullseyeSearch search = new BullseyeSearch
            {
                teamMaskFilter = TeamMask.GetEnemyTeams(team),
                filterByLoS = true,
                searchOrigin = aim.origin,
                searchDirection = aim.direction,
                sortMode = BullseyeSearch.SortMode.Angle,
                maxDistanceFilter = range,
                maxAngleFilter = angle
            };
            search.RefreshCandidates();
            search.FilterOutGameObject(body.gameObject);
            HurtBox target = search.GetResults().FirstOrDefault();
            if (!target) return Vector3.zero;
            Vector3 offset = target.transform.position - body.corePosition;
            float distance = offset.magnitude;
            if (distance < 0.01f) return Vector3.zero;
            // The distance is reduced by stop and clamped between 0 and max. A foe 10 away with
            // stop 2 and max 5 gives a move of 5; a foe 1.5 away gives 0.
            return (offset / distance) * Mathf.Clamp(distance - stop, 0f, max);
        }
    }
}
