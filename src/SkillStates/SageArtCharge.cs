/*
 * Runs one charge of a technique as a chain of states that share a SageCast. The first state, with
 * poured at 0, starts the cast's timer and calls Begin. Each pour replaces the current state with
 * a fresh one from Pour that carries poured + 1, and on the server it spends one pip of natural
 * energy. The timer lives in the cast, so age keeps counting across the chain. Each fixed step
 * checks, in order, for a tap release, the one-time helper summon, movement while charging, and
 * then release or the next pour.
 */
using EntityStates;
using NarutoSageMod.Survivors.NarutoSage.Components;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.SkillStates
{
    // One press, one throw per technique; held past the form time, each further step pours another pip of natural
    // energy into it. The cast's timer, its helpers and its orb live in SageCast.
    public abstract class SageArtCharge : BaseSkillState, ISageCast
    {
        private const float remoteSummonDelay = 0.1f;
        protected SageCast cast;
        protected Transform model;
        protected abstract float formDuration { get; }
        protected virtual float tapDuration => formDuration;
        /// <summary>
        /// All thresholds shrink with the cast's speed, e.g. a 0.6 s form at speed 1.5 takes 0.4 s.
        /// </summary>
        protected float formTime => formDuration / cast.speed;
        private float tapTime => tapDuration / cast.speed;
        private float pourTime => SageStaticValues.pourInterval / cast.speed;
        public int poured;
        // Read off the body once, at the first gather; Pour carries it across the rest.
        public bool airborneCast;
        public Vector3 wallInto;
        bool holdingWall;

        protected virtual bool freeBody => false;

        protected abstract SageArtCharge Pour();
        protected abstract EntityState Release();
        protected abstract void Begin();
        protected abstract void SummonHelpers();

        /// <summary>
        /// Only poured and airborneCast travel with the state, and the reads below must stay in the
        /// same order as these writes.
        /// </summary>
        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(poured);
            writer.Write(airborneCast);
        }
        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            poured = reader.ReadInt32();
            airborneCast = reader.ReadBoolean();
        }

        public override void OnEnter()
        {
            base.OnEnter();
            // Free-body techniques keep a separate cast under another key, so they can run without
            // touching the body's cast.
            cast = SageCast.Get(gameObject, freeBody ? "Weapon" : "Body");
            model = GetModelTransform();
            // Only the first state of a chain sets up the cast; pour states reuse the one already
            // running.
            if (poured == 0)
            {
                if (isAuthority && !freeBody)
                {
                    airborneCast = !isGrounded;
                    wallInto = cast.wallInto;
                    // The stored wall direction is used up, so a later cast does not cling to the
                    // same wall.
                    cast.wallInto = Vector3.zero;
                    SkillCancel.CancelCombo(gameObject);
                }
                cast.Begin(attackSpeedStat);
                // Snapshot of the pips on hand when the gather began, which caps how many can be
                // poured.
                cast.chargesAtStart = characterBody.GetBuffCount(SageBuffs.naturalEnergyBuff);
                Begin();
            }
            else
            {
                Util.PlaySound(SageSounds.chargePoured, gameObject);
                if (NetworkServer.active)
                {
                    // Each pour state that is entered costs one pip, taken only where the server
                    // runs.
                    NaturalEnergy.Spend(characterBody, 1);
                }
            }
            if (freeBody)
            {
                return;
            }
            // The wall hold lasts as long as this state does.
            if (isAuthority)
            {
                holdingWall = WallHold.Grab(characterMotor, wallInto);
            }
            StartAimMode(2f, false);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!freeBody)
            {
                StartAimMode(0.5f, false);
                if (characterDirection)
                {
                    characterDirection.moveVector = GetAimRay().direction;
                }
            }
            float age = cast.age;
            // Letting go after the tap time but before the form is done throws at once; only the
            // first state checks this, because pour states begin past formTime.
            if (isAuthority && poured == 0 && age >= tapTime && age < formTime && !IsKeyDownAuthority())
            {
                outer.SetNextState(Release());
                return;
            }
            if (!cast.helpersSummoned)
            {
                // A remote copy waits a little longer, allowing for the state replicating late.
                if (age >= tapTime + (isAuthority ? 0f : remoteSummonDelay))
                {
                    cast.helpersSummoned = true;
                    SummonHelpers();
                }
            }
            if (!isAuthority)
            {
                return;
            }
            if (!freeBody)
            {
                if (holdingWall)
                {
                    WallHold.Hold(characterMotor, wallInto);
                }
                else if (characterMotor)
                {
                    characterMotor.moveDirection = inputBank ? inputBank.moveVector * SageStaticValues.chargingMoveSpeed : Vector3.zero;
                    // A throw begun mid-air has its falling speed capped rather than killed, so the cast still drifts down.
                    if (!characterMotor.isGrounded)
                    {
                        Vector3 velocity = characterMotor.velocity;
                        velocity.y = Mathf.Max(velocity.y, -3f);
                        characterMotor.velocity = velocity;
                    }
                }
            }
            if (age < formTime)
            {
                return;
            }
            // Pips still pourable: the lesser of the starting count and the pips held now plus
            // those already poured, minus those poured. Example: 3 at the start, 2 poured and 1
            // held gives min(3, 3) - 2 = 1 more.
            int energy = Mathf.Min(cast.chargesAtStart, characterBody.GetBuffCount(SageBuffs.naturalEnergyBuff) + poured) - poured;
            if (!IsKeyDownAuthority() || poured >= SageStaticValues.maxCharges || energy <= 0)
            {
                outer.SetNextState(Release());
                return;
            }
            // Pours are spaced pourTime apart on the shared timer: with pourTime 0.5 s and
            // formTime 0.8 s, the first pour comes at 0.8 s and the second at 1 s.
            if (age >= (poured + 1) * pourTime)
            {
                SageArtCharge next = Pour();
                // The new state keeps the skill slot that started the chain.
                next.activatorSkillSlot = activatorSkillSlot;
                outer.SetNextState(next);
            }
        }

        /// <summary>
        /// Clears the charging move direction and lets go of any wall however the state ends,
        /// including when a pour replaces it.
        /// </summary>
        public override void OnExit()
        {
            if (characterMotor && isAuthority && !freeBody)
            {
                characterMotor.moveDirection = Vector3.zero;
            }
            if (holdingWall)
            {
                WallHold.Release(characterMotor);
            }
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;

        // Helpers join at the point of the animation the cast has reached, so caster and copies stay in step.
        protected void AddHelpers(string state, string holdState, float duration, float speed)
        {
            float age = cast.age;
            foreach (string body in new[] { "Clone1", "Clone2" })
            {
                SageClone clone;
                // A hold state exists and the form is already over, so the helper starts straight
                // in the hold.
                if (holdState != null && age >= duration)
                {
                    clone = SageClone.Spawn(model, holdState + body, 0f, speed, true, 0f);
                }
                else
                {
                    // Otherwise the helper starts at the share of the form already played, e.g. at
                    // 0.3 s of a 0.6 s form it starts halfway, with the hold queued for the
                    // remaining 0.3 s.
                    clone = SageClone.Spawn(model, state + body, 0f, speed, true, Mathf.Clamp01(age / duration));
                    if (clone && holdState != null)
                    {
                        clone.PlayAfter(holdState + body, duration - age);
                    }
                }
                if (clone)
                {
                    cast.helpers.Add(clone);
                }
            }
        }
    }
}
