/*
 * Implements the charge and the release of the giant Rasengan. Each pour replaces the charge state
 * with a new OdamaRasenganCharge whose poured count is one higher, keeping the airborne and wall
 * flags. Release passes the final count to OdamaRasenganRelease. During the charge, Update grows
 * the orb on every helper clone toward the size for the current pour count. The release picks a
 * target only on the authority and sends poured and target with the state, so every instance
 * launches the same shot.
 */
using EntityStates;
using NarutoSageMod.Modules;
using NarutoSageMod.Modules.BaseStates;
using NarutoSageMod.Survivors.NarutoSage.Components;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.SkillStates
{
    // The giant Rasengan's charge: each pour grows the ball a size further.
    public class OdamaRasenganCharge : SageArtCharge
    {
        // The ball's opening size, grown to full over the form beat.
        const float startScale = 0.25f;

        protected override float formDuration => SageStaticValues.odamaFormDuration;
        protected override float tapDuration => SageStaticValues.odamaTapDuration;
        protected override bool freeBody => true;

        /// <summary>
        /// A fresh state is built for each pour, so poured, airborneCast and wallInto must be
        /// copied across explicitly or they would reset.
        /// </summary>
        protected override SageArtCharge Pour() => new OdamaRasenganCharge
        {
            poured = poured + 1,
            airborneCast = airborneCast,
            wallInto = wallInto
        };

        protected override EntityState Release() => new OdamaRasenganRelease { poured = poured };

        protected override void Begin() { }

        protected override void SummonHelpers()
        {
            OdamaRasengan.Summon(cast, model, formTime, startScale);
            // The forming sound plays on the first helper clone if it exists, and on the caster
            // otherwise.
            Util.PlaySound(SageSounds.rasenganForm,
                cast.helpers.Count > 0 && cast.helpers[0] ? cast.helpers[0].gameObject : gameObject);
        }

        public override void Update()
        {
            base.Update();
            if (!cast) return;
            float tierTarget = OdamaRasengan.OrbScale(poured);
            // During formTime the size moves linearly from a quarter of the tier size to the full
            // tier size. With a tier size T, halfway through formTime it is lerp(0.25T, T, 0.5) =
            // 0.625T; after formTime it stays at T.
            float size = cast.age < formTime
                ? Mathf.Lerp(tierTarget * startScale, tierTarget, cast.age / formTime)
                : tierTarget;
            foreach (SageClone clone in cast.helpers)
            {
                if (clone && clone.GetComponentInChildren<OdamaOrb>() is OdamaOrb orb)
                    orb.Grow(size, tierTarget * 4f * Time.deltaTime);
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            // The shake runs on entering a pour that has reached Full. Requiring poured > 0 means
            // the very first charge state never shakes.
            if (poured > 0 && OdamaRasengan.Full(poured))
            {
                ShakeEmitter.CreateSimpleShakeEmitter(
                    cast.helpers.Count > 0 && cast.helpers[0] ? cast.helpers[0].transform.position : base.characterBody.corePosition,
                    new Wave { amplitude = 1.5f, frequency = 18f, cycleOffset = 0f }, 0.5f, 25f, true);
            }
        }
    }

    // The release launches the giant ball at the aimed target.
    public class OdamaRasenganRelease : BaseSkillState, ISageCast
    {
        public int poured;
        private Vector3 target;
        private SageCast cast;

        public override void OnEnter()
        {
            base.OnEnter();
            cast = SageCast.Get(base.gameObject, "Weapon");
            // Only the authority computes the target. Other instances receive it through
            // OnDeserialize before Launch uses it.
            if (isAuthority) target = OdamaRasengan.Target(characterBody, GetAimRay());
            StormVoice.Say(gameObject, SageVoiceLines.JutsuBig, 1f, true);
            Util.PlaySound(SageSounds.rasenganDash, gameObject);
            OdamaRasengan.Launch(characterBody, isAuthority, cast, GetModelTransform(), target, poured);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Only the authority ends the state, after odamaReleaseDuration.
            if (isAuthority && fixedAge >= SageStaticValues.odamaReleaseDuration) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;

        /// <summary>
        /// Fields are written as poured and then target, and OnDeserialize must read them back in
        /// that same order.
        /// </summary>
        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(poured);
            writer.Write(target);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            poured = reader.ReadInt32();
            target = reader.ReadVector3();
        }
    }
}
