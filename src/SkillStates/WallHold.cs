using RoR2;
using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage.SkillStates
{
    // Sticking to a wall takes two parts: a one-time grab that switches
    // gravity off, then a per-frame hold that keeps the body against the
    // surface.
    internal static class WallHold
    {
        // The one-time part of a grab; fails without a motor or a direction.
        public static bool Grab(CharacterMotor motor, Vector3 into)
        {
            // An almost zero direction grants nothing, so a failed grab needs no Release.
            if (!motor || into.sqrMagnitude < 0.01f) return false;

            SetGravity(motor, false);
            return true;
        }

        // The per-frame part: pressed lightly into the wall.
        public static void Hold(CharacterMotor motor, Vector3 into)
        {
            // A walking state still skips its own input handling once a
            // cast claims the motor, so the resting direction is cleared
            // here rather than leaking over as ground-speed scaling.
            motor.moveDirection = Vector3.zero;
            // Each frame replaces the whole velocity, so no movement other than the push into the
            // wall is kept while holding.
            motor.velocity = into * SageMain.stickSpeed;
        }

        // Gives the gravity back on release.
        public static void Release(CharacterMotor motor)
        {
            if (motor) SetGravity(motor, true);
        }

        /// <summary>
        /// Unlike the state's own version this does not track whether it is already granted, so
        /// every Grab that returns true needs exactly one Release.
        /// </summary>
        private static void SetGravity(CharacterMotor motor, bool on)
        {
            var gravity = motor.gravityParameters;
            gravity.channeledAntiGravityGranterCount += on ? -1 : 1;
            motor.gravityParameters = gravity;
        }
    }
}
