namespace NarutoSageMod.Survivors.NarutoSage
{
    /// <summary>
    /// Balance numbers shared by the character's skills, grouped by skill.
    /// </summary>
    public static class SageStaticValues
    {
        public const float modelScale = 1.17f;
        /// <summary>
        /// The per-charge bonuses below scale with charge count up to this cap. At four charges,
        /// Rasengan radius is 6 + 4 × 2.25 = 15 and damage is 9 + 4 × 4.5 = 27.
        /// </summary>
        public const int maxCharges = 4;
        public const float senjutsuLifetime = 15f;
        public const float senjutsuDamagePerPoint = 0.7f;
        public const float cloneGatherInterval = 8f;
        public const float cloneHastePerBlow = 0.25f;
        public const float meditationDelay = 0.5f;
        public const float meditationInterval = 1f;
        public const float kumiteReachBonus = 0.5f;
        public const float pourInterval = 0.4f;
        public const float chargingMoveSpeed = 0.4f;
        public const float climbSpeedCoefficient = 1.25f;
        public const float climbWallDistance = 0.6f;
        public const float climbLedgeBoost = 9f;

        /// <summary>
        /// One entry per hit of the ground combo, so the array length is the number of hits.
        /// </summary>
        public static readonly float[] kumiteDurations = { 0.45f, 0.55f, 0.6f, 0.7f };
        public const float kumiteDamageCoefficient = 1.5f;
        public const float kumiteCloneDamageCoefficient = 0.8f;
        public const float kumiteFinisherDamageCoefficient = 3.2f;
        public const float kumiteFinisherForce = 800f;
        public const float kumiteFinisherKillForce = 2400f;
        public const float kumiteMoveSlow = 0.18f;
        /// <summary>
        /// One entry per hit of the air combo.
        /// </summary>
        public static readonly float[] airKumiteDurations = { 0.4f, 0.45f };
        public const float airKumiteDamageCoefficient = 1.5f;
        public const float airKumiteFallSpeed = 2f;
        public const float airKumiteHoldTime = 0.6f;
        public const float airFollowRange = 10f;
        public const float airFollowAngle = 25f;
        public const float airFollowStop = 2f;
        public const float airFollowMax = 5f;
        public const float airFollowPercentTime = 0.3f;
        public const float airDiveAimAngle = 35f;
        public const float diveKickDamageCoefficient = 3f;
        public const float diveKickRadius = 5f;
        public const float diveKickSpeed = 38f;
        public const float diveKickMaxDuration = 2.5f;
        public const float rasenganCooldown = 6f;
        public const float rasenganFormDuration = 0.35f;
        public const float rasenganTapDuration = 0.08f;
        public const float rasenganDamageCoefficient = 9f;
        public const float rasenganRadius = 6f;
        public const float rasenganRadiusPerCharge = 2.25f;
        public const float rasenganDamagePerCharge = 4.5f;
        public const float rasenganDashDistance = 12f;
        public const float rasenganDashSpeed = 42f;
        public const float rasenganLaunchForce = 2200f;
        public const float rasenganDiveMinAngle = 25f;
        public const float rasenganDiveSpeed = 40f;
        public const float rasenganDiveMaxDuration = 2f;
        public const float rasenganOrbScale = 2.6f;
        /// <summary>
        /// With full charges, the Rasengan orb scale is 2.6 + 4 × 0.675 = 5.3.
        /// </summary>
        public const float rasenganOrbScalePerCharge = 0.675f;
        public const float catapultCooldown = 7f;
        public const float catapultSpeed = 30f;
        public const float catapultMinPitch = 28f;
        public const float catapultThrowDelay = 0.18f;
        public const float catapultInvulnerability = 0.5f;
        public const float catapultStunRadius = 6f;
        public const float catapultStunDuration = 1f;
        public const float catapultCloneLifetime = 0.9f;
        public const float frogCallCooldown = 9f;
        public const float frogCallRange = 25f;
        public const float frogCallAngle = 30f;
        public const float frogCallDamageCoefficient = 2f;
        public const float frogCallForce = 800f;
        public const float frogCallStunDuration = 1.5f;
        public const float frogCallSlowDuration = 3f;
        public const float frogCallDelay = 0.4f;
        public const float frogCallLinger = 1f;
        public const float frogCallToadsAhead = 2.3f;
        public const float frogCallToadsApart = 1.4f;
        public const float frogCallToadScale = 1.6f;
        public const float frogCallDuration = 0.12f;
        public const float rasenShurikenCooldown = 12f;
        public const float rasenShurikenFormDuration = 0.5f;
        public const float rasenShurikenTapDuration = 0.1f;
        public const float rasenShurikenSpeed = 80f;
        public const float rasenShurikenRange = 80f;
        public const float rasenShurikenRadius = 8f;
        public const float rasenShurikenSphereDuration = 1.5f;
        public const int rasenShurikenTicks = 10;
        public const float rasenShurikenTickDamageCoefficient = 1f;
        public const float rasenShurikenFinalDamageCoefficient = 5f;
        public const float rasenShurikenTickProcCoefficient = 0.5f;
        /// <summary>
        /// With full charges, the Rasen Shuriken radius is 8 + 4 × 1.875 = 15.5.
        /// </summary>
        public const float rasenShurikenRadiusPerCharge = 1.875f;
        public const float rasenShurikenDamagePerCharge = 0.35f;
        public const float rasenShurikenScalePerCharge = 0.2625f;
        public const float rasenShurikenFullPull = 3f;
        public const float rasenShurikenThrowDuration = 0.35f;
        public const float rasenShurikenReleasePercent = 0.55f;
        public const float odamaCooldown = 12f;
        public const float odamaFormDuration = 0.45f;
        public const float odamaTapDuration = 0.1f;
        public const float odamaDamageCoefficient = 8f;
        /// <summary>
        /// With full charges, Odama damage is 8 + 4 × 2.5 = 18 and radius is 7 + 4 × 1.5 = 13.
        /// </summary>
        public const float odamaDamagePerCharge = 2.5f;
        public const float odamaRadius = 7f;
        public const float odamaRadiusPerCharge = 1.5f;
        public const float odamaRange = 60f;
        public const float odamaMinRange = 5f;
        public const float odamaSpread = 1.75f;
        public const float odamaStagger = 0.12f;
        public const float odamaFlightTimeMin = 0.5f;
        public const float odamaFlightTimeMax = 0.85f;
        public const float odamaRiseShare = 0.35f;
        public const float odamaCloneSide = 1.8f;
        public const float odamaCloneAhead = 0.4f;
        public const float odamaOrbScale = 4f;
        public const float odamaOrbScalePerCharge = 0.5f;
        public const float odamaReleaseDuration = 0.2f;
        public const float odamaForce = 1500f;
    }
}
