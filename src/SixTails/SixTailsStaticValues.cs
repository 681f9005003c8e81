/*
 * Holds the Six-Tails tuning constants read by its states, content and description text, so a
 * change here alters both behaviour and the shown numbers wherever the text reads it. Damage
 * coefficients are multiplied by the body's damage stat, and the bijuudama durations the states
 * read are in seconds.
 */
using RoR2;
using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage.SixTails
{
    public static class SixTailsStaticValues
    {
        /// <summary>
        /// The description presents enterThreshold and drainPerSecond as percentages of this gauge.
        /// </summary>
        public const float gaugeMax = 100f;
        public const float enterThreshold = 25f;
        public const float drainPerSecond = 5f;
        public const float formPower = 2.15f;

        // Fury.
        public const float furyPerHit = 0.5f;
        public const float leftoverSenjutsuPerPercent = 0.5f;
        public const float furyPerHealthPercent = 1f;
        public const float furyPerKill = 3f;
        public const float furyPerEliteKill = 10f;
        public const float furyPerBossKill = 25f;

        // The form.
        public const float armorBonus = 40f;
        /// <summary>
        /// Shown in the description as +30% speed.
        /// </summary>
        public const float moveSpeedBonus = 0.3f;
        public const float modelScale = 1.3f;

        public const float hitboxScaleBefore = 1.15f;
        public const float roarDuration = 0.5f;
        public const float roarBlastTime = 0.22f;
        public const float roarRadius = 10f;
        public const float roarDamageCoefficient = 3f;
        public const float roarForce = 2800f;
        public const float roarInvulnerability = 0.6f;
        public const float exitDuration = 0.35f;

        // Claws.
        public static readonly float[] clawDamageCoefficients = { 2.5f, 2.5f, 2.5f };
        /// <summary>
        /// Runs parallel to clawDamageCoefficients; the description reads only the first two
        /// entries of that array.
        /// </summary>
        public static readonly float[] clawDurations = { 0.5f, 0.5f, 0.65f };
        public const float clawSlamDamageCoefficient = 4f;
        public const float clawSlamRadius = 5f;
        public const float clawLungeRange = 7f;
        public const float clawLungeAngle = 30f;
        public const float clawLungeStop = 2.2f;
        public const float clawLungeMax = 3.5f;
        public const float airClawDamageCoefficient = 2.5f;
        public const float airClawDuration = 0.45f;
        public const float diveClawAimAngle = 35f; // Dive when looking down past this.
        public const float diveClawDamageCoefficient = 4f;
        public const float diveClawRadius = 5f;
        public const float diveClawSpeed = 40f;
        public const float diveClawMaxDuration = 2.5f;

        // Chakra cannon.
        public const float cannonCooldown = 4f;
        public const float cannonDuration = 0.6f;
        public const float cannonDamageCoefficient = 3f;
        public const float cannonRadius = 4f;
        /// <summary>
        /// Three shot times; the cannon description writes the count as a literal 3 rather than
        /// reading this length.
        /// </summary>
        public static readonly float[] cannonShotTimes = { 0.35f, 0.58f, 0.81f };
        public const float cannonAirDuration = 0.4f;
        public const float cannonAirShotTime = 0.44f;
        public const float cannonAirDamageCoefficient = 5f;
        public const float cannonAirRadius = 6f;
        public const float cannonSpeed = 110f;
        public const float cannonMoveSpeed = 0.4f;

        // Rampage.
        public const float rampageCooldown = 6f;
        public const float rampageDuration = 3f;
        public const float rampageSpeedCoefficient = 1.7f;
        public const float rampageTurnRate = 240f;
        public const float rampageDamageCoefficient = 3f;
        public const float rampageRehitInterval = 0.5f;
        public const float rampageForce = 1800f;
        public const float rampageRunGroundSpeed = 12.33f;
        public const float rampageRoarDamageCoefficient = 1f;
        public const float rampageRoarRadius = 12f;
        public const float rampageStompInterval = 0.25f;
        public const float rampageCrashDamageCoefficient = 4f;
        public const float rampageCrashRadius = 7f;
        public const float rampageCrashForce = 2200f;

        // Bijuudama.
        public const float bijuudamaCooldown = 10f;
        /// <summary>
        /// The orb grows from a quarter to full size over this many seconds, timed by
        /// SixBijuudamaCast.age.
        /// </summary>
        public const float bijuudamaFormDuration = 0.3f;
        public const float bijuudamaPourInterval = 0.4f;
        /// <summary>
        /// Shown as the pour limit in the description.
        /// </summary>
        public const int bijuudamaMaxPours = 3;
        public const float bijuudamaFuryPerPour = 10f;
        public const float bijuudamaFuryReserve = 2f;
        public const float bijuudamaDamageCoefficient = 15f;
        /// <summary>
        /// The description shows 1500% base with +500% per pour; the damage actually fired comes
        /// from SixTailsContent.BijuudamaDamageCoefficient.
        /// </summary>
        public const float bijuudamaDamagePerPour = 5f;
        public const float bijuudamaRadius = 12f;
        public const float bijuudamaRadiusPerPour = 3f;
        public const float bijuudamaSpeed = 45f;
        public const float bijuudamaFireDuration = 0.45f;
        /// <summary>
        /// The fire state divides bijuudamaFireDuration by attack speed before applying this
        /// fraction, so lower values release earlier in the throw.
        /// </summary>
        public const float bijuudamaReleasePercent = 0.3f;
        public const float bijuudamaOrbScale = 1.4f;
        public const float bijuudamaOrbScalePerPour = 0.6f;
        public const float bijuudamaMoveSpeed = 0.3f;
    }
}
