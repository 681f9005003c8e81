/*
 * Tuning numbers for the character, grouped by ability under short headings. Nearly all are const,
 * and the compiler copies a const's value into every expression that uses it, so a change takes
 * effect only once that code is rebuilt. The two duration arrays are static readonly instead, so
 * their elements are read, and could be written, at run time.
 */
using RoR2;
using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage
{
    public static partial class SageStaticValues
    {
        public const float modelScale = 1.17f;

        // natural energy
        /// <summary>
        /// Equal to maxCharges, 4.
        /// </summary>
        public const int chargedPour = 4;
        public const float senjutsuLifetime = 15f;    // charges evaporate after 15 s

        public const float senjutsuDamagePerPoint = 0.7f;

        // chakra relay
        public const float relayInterval = 12f;
        public const float cloneHastePerBlow = 0.25f;

        // relay clone placement
        public const float relayCloneSide = 1.6f;
        /// <summary>
        /// The relay clone's side offset of 1.6 is close to odamaCloneSide's 1.8, but the two are
        /// separate constants.
        /// </summary>
        public const float relayCloneShowTime = 0.35f;

        // meditation
        public const float meditationDelay = 0.5f;
        public const float meditationInterval = 1f;

        // kumite: reach and schedule
        public const float kumiteReachBonus = 0.5f;
        public const float kumiteEchoDelay = 0.3f;
        /// <summary>
        /// Finisher echoes get more reach, 8 against 6, and twice the damage coefficient, 1.0
        /// against 0.5, while sharing one proc coefficient.
        /// </summary>
        public const float kumiteEchoReach = 6f;
        public const float kumiteEchoFinisherReach = 8f;
        public const float kumiteEchoDamageCoefficient = 0.5f;
        public const float kumiteEchoFinisherDamageCoefficient = 1f;
        public const float kumiteEchoProcCoefficient = 0.5f;

        // Sage body
        public const float sageBodyThreshold = 0.15f; // 15 % health and below
        public const float sageBodyDamageTaken = 0.5f;
        public const float sageBodyCooldown = 10f;

        // movement: charging and climbing
        public const float climbSpeedCoefficient = 1.25f;
        public const float climbWallDistance = 0.6f;  // how close the wall must be
        public const float climbLedgeBoost = 9f;

        // kumite
        public static readonly float[] kumiteDurations = { 0.45f, 0.55f, 0.6f, 0.7f };
        /// <summary>
        /// Base kumite hits use 1.5, clone hits 0.8 and the finisher 3.2. The airborne version
        /// below repeats 1.5 as its own constant, so the two can drift apart.
        /// </summary>
        public const float kumiteDamageCoefficient = 1.5f;
        public const float kumiteCloneDamageCoefficient = 0.8f;
        public const float kumiteFinisherDamageCoefficient = 3.2f;
        public const float kumiteFinisherForce = 800f;
        /// <summary>
        /// The kill force is three times the ordinary finisher force, 2400 against 800.
        /// </summary>
        public const float kumiteFinisherKillForce = 2400f;
        public const float kumiteMoveSlow = 0.18f;
        public const float airKumiteDamageCoefficient = 1.5f;
        // airborne kumite
        public const float airKumiteFallSpeed = 2f;
        /// <summary>
        /// Two entries, 0.4 and 0.45, totalling 0.85. Like kumiteDurations, this is an array, so
        /// every element is writable at run time.
        /// </summary>
        public static readonly float[] airKumiteDurations = { 0.4f, 0.45f };
        public const float airKumiteHoldTime = 0.6f;

        // homing along the aim
        public const float airFollowRange = 10f;
        public const float airFollowAngle = 25f;
        public const float airFollowStop = 2f;
        public const float airFollowMax = 5f;
        public const float airFollowPercentTime = 0.3f;

        // the plunge
        public const float airDiveAimAngle = 35f;

        // dive kick
        public const float diveKickDamageCoefficient = 3f;
        public const float diveKickRadius = 5f;
        public const float diveKickSpeed = 38f;
        public const float diveKickMaxDuration = 2.5f;

        // Big Ball Rasengan
        public const float rasenganCooldown = 6f;
        public const float rasenganFormDuration = 0.35f;
        /// <summary>
        /// Each charged skill pairs a form duration with a much shorter tap duration: 0.35 and 0.08
        /// here, 0.5 and 0.1 for Rasenshuriken, and 0.45 and 0.1 for Odama.
        /// </summary>
        public const float rasenganTapDuration = 0.08f;
        public const float rasenganDamageCoefficient = 9f;
        public const float rasenganRadius = 6f;
        public const float rasenganDashDistance = 12f;
        public const float rasenganDashSpeed = 42f;
        public const float rasenganLaunchForce = 2200f;
        public const float rasenganDiveMinAngle = 25f;
        public const float rasenganDiveSpeed = 40f;
        public const float rasenganDiveMaxDuration = 2f;
        public const float rasenganOrbScale = 2.6f;

        // clone catapult
        public const float catapultCooldown = 7f;
        public const float catapultSpeed = 30f;
        public const float catapultMinPitch = 28f;
        public const float catapultThrowDelay = 0.18f;
        public const float catapultInvulnerability = 0.5f;
        /// <summary>
        /// The catapult stun radius of 6 equals rasenganRadius, but each is its own constant.
        /// </summary>
        public const float catapultStunRadius = 6f;
        public const float catapultStunDuration = 1f;
        public const float catapultCloneLifetime = 0.9f;

        // frog call
        public const float frogCallCooldown = 9f;
        /// <summary>
        /// The frog call reaches 25 within 30 degrees, and its 1.5 s stun is half of the 3 s slow.
        /// </summary>
        public const float frogCallRange = 25f;
        public const float frogCallAngle = 30f;
        public const float frogCallDamageCoefficient = 2f;
        public const float frogCallForce = 800f;
        public const float frogCallStunDuration = 1.5f;
        public const float frogCallSlowDuration = 3f;
        public const float frogCallDelay = 0.4f;          // croak > shockwave
        /// <summary>
        /// Three croaks spaced 1 s apart. SageSounds.frogCallLength, 2.2 s, is a separate constant
        /// that does not follow these values.
        /// </summary>
        public const int frogCallCroaks = 3;
        public const float frogCallCroakEvery = 1f;
        public const float frogCallToadsAhead = 2.3f;
        public const float frogCallToadsApart = 1.4f;
        public const float frogCallToadScale = 1.6f;
        public const float frogCallDuration = 0.12f;
        // Rasenshuriken
        public const float rasenShurikenCooldown = 12f;
        public const float rasenShurikenFormDuration = 0.5f;
        public const float rasenShurikenTapDuration = 0.1f;
        public const float rasenShurikenSpeed = 80f;
        /// <summary>
        /// Range and speed share the value 80.
        /// </summary>
        public const float rasenShurikenRange = 80f;
        public const float rasenShurikenRadius = 8f;
        public const float rasenShurikenSphereDuration = 1.5f;
        /// <summary>
        /// Ten ticks at 1.0 plus the final 5.0 add up to a coefficient of 15 if all of them land.
        /// </summary>
        public const int rasenShurikenTicks = 10;
        public const float rasenShurikenTickDamageCoefficient = 1f;
        public const float rasenShurikenFinalDamageCoefficient = 5f;
        public const float rasenShurikenTickProcCoefficient = 0.5f;
        public const float rasenShurikenFullPull = 3f;
        public const float rasenShurikenThrowDuration = 0.35f;
        public const float rasenShurikenReleasePercent = 0.55f;

        // Odama Rasengan
        public const float odamaCooldown = 12f;
        public const float odamaFormDuration = 0.45f;
        public const float odamaTapDuration = 0.1f;
        /// <summary>
        /// Four locks at one every 0.2 s come to 0.8 s of intervals.
        /// </summary>
        public const int odamaMaxLocks = 4;
        public const float odamaLockInterval = 0.2f;
        public const float odamaLockAngle = 10f;
        public const float odamaLockFalloff = 0.6f;
        public const float odamaRadius = 7f;
        public const float odamaHopFlight = 0.4f;
        public const float odamaRange = 60f;
        public const float odamaMinRange = 5f;
        public const float odamaSpread = 1.75f;
        public const float odamaStagger = 0.12f;
        /// <summary>
        /// Flight time spans 0.5 to 0.85 s, so min should stay no greater than max.
        /// </summary>
        public const float odamaFlightTimeMin = 0.5f;
        public const float odamaFlightTimeMax = 0.85f;
        public const float odamaRiseShare = 0.35f;
        public const float odamaCloneSide = 1.8f;
        public const float odamaCloneAhead = 0.4f;
        public const float odamaOrbScale = 4f;
        public const float odamaReleaseDuration = 0.2f;
        /// <summary>
        /// The Odama force of 1500 sits below rasenganLaunchForce, 2200, and above
        /// kumiteFinisherForce, 800.
        /// </summary>
        public const float odamaForce = 1500f;
    }
}
