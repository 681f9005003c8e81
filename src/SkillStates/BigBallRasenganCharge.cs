using EntityStates;
using KizunaMod;
using NarutoSageMod.Survivors.NarutoSage.Components;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.SkillStates
{
    // Forms the ball on the hand and, if held past the form time, pours more pips into it; releasing throws it.
    public class BigBallRasenganCharge : SageArtCharge
    {
        // How big the ball starts before it grows to its full scale; Pour grows it from here rather than resetting it.
        private const float startScale = 0.3f;

        // Arms brought together from the wings up in air.
        private const float airStartDuration = 0.45f;

        /// <summary>
        /// Form time is this divided by the cast's speed, so attack speed shortens it.
        /// </summary>
        protected override float formDuration => SageStaticValues.rasenganFormDuration;
        // A tap to charge briefly; a hold takes the full pose.
        protected override float tapDuration => SageStaticValues.rasenganTapDuration;

        /// <summary>
        /// Each pip is a fresh state; the airborne flag and wall direction carry over, since only
        /// the first gather reads them.
        /// </summary>
        protected override SageArtCharge Pour() => new BigBallRasenganCharge
        {
            poured = poured + 1,
            airborneCast = airborneCast,
            wallInto = wallInto
        };

        protected override EntityState Release() => new BigBallRasengan { poured = poured };

        protected override void Begin()
        {
            if (airborneCast)
            {
                PlayCrossfade("FullBody, Override", "RasenganAirStart", "Roll.playbackRate", airStartDuration, 0.05f);
            }
            else
            {
                PlayCrossfade("FullBody, Override", "RasenganForm", "Roll.playbackRate", formTime, 0.05f);
            }
            Util.PlaySound(SageSounds.rasenganForm, gameObject);

            Transform orbPoint = FindModelChild("RasenganPoint");
            if (orbPoint && SageAssets.rasenganOrbPrefab)
            {
                cast.orb = Object.Instantiate(SageAssets.rasenganOrbPrefab, orbPoint);
                cast.orb.transform.localPosition = Vector3.zero;
                cast.orb.transform.localRotation = Quaternion.identity;
                // 2.6 is the base ball size; the ball starts at startScale of it and Update then
                // grows it.
                cast.orb.transform.localScale = Vector3.one * SageStaticValues.rasenganOrbScale * startScale;
            }
        }

        protected override void SummonHelpers()
        {
            if (airborneCast)
            {
                // In the air there is no hold clip, so the helpers play only the air start.
                AddHelpers("RasenganAirStart", null, airStartDuration, SageAnimator.ClipLength("RasenganAirStart") / airStartDuration);
            }
            else
            {
                AddHelpers("RasenganForm", "RasenganCharge", formTime, SageAnimator.ClipLength("RasenganForm") / formTime);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Ground casts switch into the hold pose once, when the form time ends; air casts stay
            // in their air start.
            if (!cast.holding && !airborneCast && cast.age >= formTime)
            {
                cast.holding = true;
                PlayCrossfade("FullBody, Override", "RasenganCharge", 0.1f);
            }
        }

        // The ball grows toward the size the poured pips call for.
        public override void Update()
        {
            base.Update();
            if (!cast || !cast.orb)
            {
                return;
            }
            float full = BigBallRasengan.OrbScale(poured);
            float current = cast.orb.transform.localScale.x;
            // During the form the target eases from startScale of full size up to full, then stays
            // at full.
            float target = cast.age < formTime ? Mathf.Lerp(full * startScale, full, cast.age / formTime) : full;
            // Growth is capped at four full sizes per second, so a new pip swells the ball rather
            // than snapping it.
            cast.orb.transform.localScale = Vector3.one * Mathf.MoveTowards(current, target, full * 4f * Time.deltaTime);
        }

        public override void OnEnter()
        {
            base.OnEnter();
            // At four pips the full ball gets its own sound and shake.
            if (BigBallRasengan.Full(poured))
            {
                Util.PlaySound(SageSounds.rasenganForm, gameObject);
                ShakeEmitter.CreateSimpleShakeEmitter(characterBody.corePosition, new Wave { amplitude = 1.5f, frequency = 18f, cycleOffset = 0f }, 0.5f, 25f, true);
            }
            // The ball rides the same hold as everything else, so a pip gained mid-air does not slide the arms away from it.
            if (cast && cast.orb && !cast.orb.GetComponent<OrbHoldOut>())
            {
                OrbHoldOut hold = cast.orb.AddComponent<OrbHoldOut>();
                hold.palm = cast.orb.transform.parent;
                hold.facing = characterDirection;
            }
        }
    }

    // The held ball stays beside the hand while the arm comes forward to throw, instead of drifting off it.
    public class OrbHoldOut : MonoBehaviour
    {
        public Transform palm;
        public CharacterDirection facing;

        void LateUpdate()
        {
            if (palm && facing)
            {
                BigBallRasengan.HoldOut(gameObject, palm, facing.forward);
            }
        }
    }
}
