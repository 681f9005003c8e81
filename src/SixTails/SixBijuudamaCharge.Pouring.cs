/*
 * Charges the beast ball: the first entry starts the orb, animation and sounds, and each later
 * entry spends fury for one pour. While the orb forms, the body turns toward where it aims, moves
 * slowly and falls no faster than 3 units per second. Once the form time has passed, holding the
 * key pours again at fixed steps of the shared age, and releasing it or running out of pours moves
 * to the fire state.
 */
using EntityStates;
using NarutoSageMod.Forms;
using NarutoSageMod.Modules;
using NarutoSageMod.Survivors.NarutoSage.SkillStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.SixTails;

/// <summary>
/// Charge state for the beast ball. Each pour of fury re-enters this state with poured one higher,
/// so the orb and its age carry over through the shared SixBijuudamaCast component, not through
/// fields here.
/// </summary>
public partial class SixBijuudamaCharge : BaseSkillState, IFormState, ISixBijuudamaCast
{
    public override void OnEnter()
    {
        base.OnEnter();
        cast = SixBijuudamaCast.Get(gameObject);

        // Only the first entry starts the orb; pours reuse it.
        if (poured == 0)
        {
            if (base.isAuthority)
                SkillCancel.CancelCombo(base.gameObject);

            cast.Begin(FindModelChild("SixMouth"));
            PlayCrossfade("FullBody, Override", "SixBijuuForm", "Roll.playbackRate", 0.3f, 0.05f);
            Util.PlaySound(SixTailsSounds.bijuudamaCharge, base.gameObject);
            StormVoice.Say(base.gameObject, SageVoiceLines.SixCharge, 1f, true);
        }
        else
        {
            Util.PlaySound(SageSounds.chargePoured, base.gameObject);

            // Fury is spent on the server when the new pour state starts, after the authority has
            // checked that enough would remain.
            if (NetworkServer.active)
                FormGauge.Spend(base.characterBody, SixTailsStaticValues.bijuudamaFuryPerPour);
        }

        StartAimMode(2f, false);
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();
        StartAimMode(0.5f, false);

        if (characterDirection)
            characterDirection.moveVector = GetAimRay().direction;

        if (!holding && cast.age >= SixTailsStaticValues.bijuudamaFormDuration)
        {
            holding = true;
            PlayCrossfade("FullBody, Override", "SixBijuuHold", 0.1f);
        }

        if (!isAuthority)
            return;

        if (characterMotor)
        {
            characterMotor.moveDirection = inputBank ? inputBank.moveVector * SixTailsStaticValues.bijuudamaMoveSpeed : Vector3.zero;

            // Holds the fall speed to at most 3 units per second while charging in the air.
            if (!characterMotor.isGrounded)
            {
                Vector3 v = characterMotor.velocity;
                v.y = Mathf.Max(v.y, -3f);
                characterMotor.velocity = v;
            }
        }

        if (cast.age < SixTailsStaticValues.bijuudamaFormDuration)
            return;

        float fury = characterBody.GetBuffCount(SixTailsContent.furyBuff);
        // For example, with fury 10, a cost of 2 and a reserve of 5, a pour is allowed, since 8
        // stays at or above 5.
        bool canPour = poured < SixTailsStaticValues.bijuudamaMaxPours
            && fury - SixTailsStaticValues.bijuudamaFuryPerPour >= SixTailsStaticValues.bijuudamaFuryReserve;

        if (!IsKeyDownAuthority() || !canPour)
        {
            outer.SetNextState(new SixBijuudamaFire { poured = poured });
            return;
        }

        // Age is not reset between pours, so pour n comes at n times the interval; poured 0 pours
        // at one interval, poured 1 at two.
        if (cast.age >= (poured + 1) * SixTailsStaticValues.bijuudamaPourInterval)
        {
            SixBijuudamaCharge next = new SixBijuudamaCharge { poured = poured + 1 };
            // Carries the skill slot over so the next state's key-down check reads the same
            // button.
            next.activatorSkillSlot = activatorSkillSlot;
            outer.SetNextState(next);
        }
    }
}
