using System;
using NarutoSageMod.Survivors.NarutoSage.Bonds;
using NarutoSageMod.Survivors.NarutoSage.SixTails;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.Components
{
    /// <summary>The Sage's four charges of natural energy.</summary>
    public partial class NaturalEnergy : MonoBehaviour
    {
        /// <summary>Spends charges off the natural supply.</summary>
        public static int Spend(CharacterBody body, int count)
        {
            // This only runs on the server. It never removes more than the body holds: with 2 held
            // and 3 asked, 2 are spent and 0 are left.
            if (!NetworkServer.active || !body) return 0;
            int have = body.GetBuffCount(SageBuffs.naturalEnergyBuff);
            int spent = Mathf.Min(have, count);
            if (spent > 0) body.SetBuffCount(SageBuffs.naturalEnergyBuff.buffIndex, have - spent);
            return spent;
        }

        CharacterBody body;
        CharacterMotor motor;
        InputBankTest inputs;
        EntityStateMachine bodyMachine;
        EntityStateMachine weaponMachine;

        float stillTime;
        float meditateTimer;
        bool filled;

        public static event Action<CharacterBody> onMeditationCharge;

        void Awake()
        {
            body = GetComponent<CharacterBody>();
            motor = GetComponent<CharacterMotor>();
            inputs = GetComponent<InputBankTest>();
        }

        void Start()
        {
            bodyMachine = EntityStateMachine.FindByCustomName(gameObject, "Body");
            weaponMachine = EntityStateMachine.FindByCustomName(gameObject, "Weapon");
        }

        // Holding still is the way to charge, so taking a hit or moving starts the count over.

        /// <summary>Taken: the count starts over.</summary>
        public void OnDamaged() { stillTime = 0f; meditateTimer = 0f; }

        /// <summary>
        /// Starting at -1 lets a blow at fixedTime 0 still count.
        /// </summary>
        float lastBlowTime = -1f;

        // Anything that moves the body - a pull, a wind, a conveyor - is not something you
        // can stand still against.
        const float maxStillSpeed = 1f;
        Vector3 lastPosition;

        bool KeepingStill()
        {
            var position = transform.position;
            var delta = position - lastPosition;
            // lastPosition is updated before any early return, so each call compares one step
            // against the one before it.
            lastPosition = position;

            delta.y = 0f;
            // Horizontal drift faster than 1 unit/s counts as moving even without input. Vertical
            // motion is ignored.
            if (delta.magnitude > maxStillSpeed * Time.fixedDeltaTime) return false;
            if (!motor || !motor.isGrounded || !inputs || inputs.moveVector.sqrMagnitude > 0.01f) return false;
            // only a cast - or an earlier one still settling - breaks the wait
            return (!bodyMachine || bodyMachine.IsInMainState())
                && (!weaponMachine || weaponMachine.IsInMainState());
        }

        void SetStacks(BuffDef buff, int stacks)
        {
            // The buff count is written only when it changes.
            if (body.GetBuffCount(buff) != stacks) body.SetBuffCount(buff.buffIndex, stacks);
        }

        GameObject gather;
    }
}
