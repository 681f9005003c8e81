using EntityStates;
using NarutoSageMod.Forms;
using NarutoSageMod.Survivors.NarutoSage.SkillStates;
using UnityEngine;
using UnityEngine.Networking;
using RoR2;

namespace NarutoSageMod.Survivors.NarutoSage.SixTails
{
    // Bijūdama charging state. Each pour re-enters this state with one more
    // level; the orb and its age live on SixBijuudamaCast, so the orb keeps
    // its scale between pours. Letting go, or reaching the last pour, moves
    // on to SixBijuudamaFire.
    public class SixBijuudamaCharge : BaseSkillState, IFormState, ISixBijuudamaCast
    {
        // The size levels (orb scale formula in SixTailsContent).
        public int poured;

        /// <summary>
        /// The component lives on the body, so every re-entry of this state gets the same orb and
        /// the same age.
        /// </summary>
        SixBijuudamaCast cast;
        bool holding;

        public override void OnEnter()
        {
            base.OnEnter();
            cast = SixBijuudamaCast.Get(gameObject);
            // Only the first entry has poured == 0. Later entries are the same press moving up a
            // level, so they must not restart the orb.
            if (poured == 0)
            {
                // The first level only; later levels are the same press continuing.
                if (isAuthority)
                {
                    SkillCancel.CancelCombo(gameObject);
                }
                // Begin clears any earlier orb and resets age to zero. Only this first entry
                // restarts the timing.
                cast.Begin(FindModelChild("SixMouth"));
                PlayCrossfade("FullBody, Override", "SixBijuuForm", "Roll.playbackRate", 0.3f, 0.05f);
                Util.PlaySound(SixTailsSounds.bijuudamaCharge, gameObject);
                Modules.StormVoice.Say(gameObject, SageVoiceLines.SixCharge, 1f, true);
            }
            else
            {
                Util.PlaySound(SageSounds.chargePoured, gameObject);
            }
            StartAimMode(2f, false);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            StartAimMode(0.5f, false);
            if (characterDirection)
            {
                characterDirection.moveVector = GetAimRay().direction;
            }
            // The holding flag makes the hold animation cross-fade play once per state entry, not
            // every tick.
            if (!holding && cast.age >= SixTailsStaticValues.bijuudamaFormDuration)
            {
                // The form is done: hold.
                holding = true;
                PlayCrossfade("FullBody, Override", "SixBijuuHold", 0.1f);
            }
            // Everything below is input and movement, so it runs on the authority only. Other
            // peers only animate, turn and scale the orb.
            if (!isAuthority)
            {
                return;
            }
            if (characterMotor)
            {
                characterMotor.moveDirection = inputBank ? inputBank.moveVector * SixTailsStaticValues.bijuudamaMoveSpeed : Vector3.zero;
                if (!characterMotor.isGrounded)
                {
                    Vector3 velocity = characterMotor.velocity;
                    // Caps falling speed at 3 units per second while charging. Upward velocity is
                    // left as it is.
                    velocity.y = Mathf.Max(velocity.y, -3f);
                    characterMotor.velocity = velocity;
                }
            }
            // Nothing is decided until the form is done, so even a tap shows the whole form, which
            // lasts 0.3 s.
            if (cast.age < SixTailsStaticValues.bijuudamaFormDuration)
            {
                return;
            }
            bool canPourMore = poured < SixTailsStaticValues.bijuudamaMaxPours;
            // At bijuudamaMaxPours (3) the ball fires even if the key is still down.
            if (!IsKeyDownAuthority() || !canPourMore)
            {
                outer.SetNextState(new SixBijuudamaFire { poured = poured });
                return;
            }
            // cast.age counts from Begin, not from this entry, so the thresholds are absolute:
            // level 1 at 0.4 s, level 2 at 0.8 s and level 3 at 1.2 s.
            if (cast.age >= (poured + 1) * SixTailsStaticValues.bijuudamaPourInterval)
            {
                SixBijuudamaCharge next = new SixBijuudamaCharge { poured = poured + 1 };
                // Carrying the slot over lets the next state's key check read the same skill's
                // button.
                next.activatorSkillSlot = activatorSkillSlot;
                outer.SetNextState(next);
            }
        }

        public override void Update()
        {
            base.Update();
            if (!cast || !cast.orb)
            {
                return;
            }
            float targetScale = SixTailsContent.BijuudamaOrbScale(poured);
            // The orb grows out of the mouth over the form, then holds its
            // size from pour to pour.
            float forming = cast.age < SixTailsStaticValues.bijuudamaFormDuration
                ? Mathf.Lerp(targetScale * 0.25f, targetScale, cast.age / SixTailsStaticValues.bijuudamaFormDuration)
                : targetScale;
            // Smooth toward the target scale.
            float scale = cast.orb.transform.localScale.x;
            // The size moves at most four target scales per second, so growing from zero to the
            // target takes at most 0.25 s.
            cast.orb.transform.localScale = Vector3.one * Mathf.MoveTowards(scale, forming, targetScale * 4f * Time.deltaTime);
        }

        public override void OnExit()
        {
            // Stops the slowed charge movement carrying into whatever state comes next.
            if (isAuthority && characterMotor)
            {
                characterMotor.moveDirection = Vector3.zero;
            }
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // The level goes over the network so every peer scales the orb to the same size.
            writer.Write(poured);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            poured = reader.ReadInt32();
        }
    }
}
