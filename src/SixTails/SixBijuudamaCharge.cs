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
    public partial class SixBijuudamaCharge : BaseSkillState, IFormState, ISixBijuudamaCast
    {
        // The size levels (orb scale formula in SixTailsContent).
        public int poured;

        /// <summary>
        /// The component lives on the body, so every re-entry of this state gets the same orb and
        /// the same age.
        /// </summary>
        SixBijuudamaCast cast;
        bool holding;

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
