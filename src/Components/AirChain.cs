/*
 * Holds per-body airborne attack state: a hit count, a spent flag and the physics time of the last
 * strike. All three are cleared on any FixedUpdate in which the body's CharacterMotor reports
 * grounded, and Get lets callers use the component without setting it up first.
 */
using RoR2;
using RoR2.Skills;
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using NarutoSageMod.Survivors.NarutoSage.SkillStates;

namespace NarutoSageMod.Survivors.NarutoSage.Components
{
    public class AirChain : MonoBehaviour
    {
        public int hits;
        public bool spent;

        private float struck = float.NegativeInfinity;
        private CharacterMotor motor;

        public static AirChain Get(GameObject body)
        {
            AirChain c = body.GetComponent<AirChain>();
            return c ? c : body.AddComponent<AirChain>();
        }

        public void Struck()
        {
            struck = Time.fixedTime;
        }

        public bool Striking(float seconds)
        {
            // Before any strike, struck is negative infinity, so this is false.
            return Time.fixedTime - struck <= seconds;
        }

        public static bool LookingDown(Vector3 aim, float degrees)
        {
            // An aim whose squared length is not above 0.0001 never counts as looking down. With
            // 30 degrees, the normalized y must be at most -0.5.
            return aim.sqrMagnitude > 1e-4f && aim.normalized.y <= -Mathf.Sin(degrees * (float)Math.PI / 180f);
        }

        private void Awake()
        {
            motor = GetComponent<CharacterMotor>();
        }

        private void FixedUpdate()
        {
            if (motor && motor.isGrounded)
            {
                hits = 0;
                spent = false;
                struck = float.NegativeInfinity;
            }
        }
    }
}
