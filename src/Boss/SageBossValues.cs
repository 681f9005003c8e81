/*
 * Holds fixed tuning numbers in one static class with no logic: body stats, movement and targeting
 * distances, and timing, radius, damage and force values grouped by name prefix, plus a list of
 * positions. Scalars are const, so their values are copied into reading code at compile time. The
 * arrays and the Vector3 list cannot be const in C#, so they are static readonly instead.
 */
using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage.Boss
{
    public static class SageBossValues
    {
        /// <summary>
        /// A single scale value. The other sizes here are separate constants and are not derived
        /// from it.
        /// </summary>
        public const float scale = 2.5f;

        public const float maxHealth = 3300f;
        public const float levelHealth = 990f;
        public const float armor = 25f;
        public const float damage = 18f;
        public const float levelDamage = 3.6f;
        public const float moveSpeed = 12f;
        /// <summary>
        /// The six-prefixed values sit beside the base armor, damage and move speed but are
        /// separate numbers; nothing in this class combines them.
        /// </summary>
        public const float sixArmor = 15f;
        public const float sixDamage = 0.2f;
        public const float sixMoveSpeed = 0.25f;
        public const float mass = 3000f;
        /// <summary>
        /// An integer count. Three times each of rasenShurikenRadiusPerCharge,
        /// rasenShurikenPullPerCharge, odamaDamagePerCharge and odamaRadiusPerCharge comes to 7, 2,
        /// 1 and 5.
        /// </summary>
        public const int maxCharges = 3;
        public const float sageBodyShare = 0.04f;
        public const float sageBodyCut = 0.5f;

        public const float hopMinDistance = 100f;
        public const float hopFarFromTarget = 60f;
        public const float hopRing = 45f;
        public const float hopWindup = 0.8f;
        public const float hopHidden = 0.5f;
        public const float hopArrive = 0.4f;
        /// <summary>
        /// Two values in falling order: two thirds, then one third.
        /// </summary>
        public static readonly float[] hopBelow = new[] { 0.66f, 0.33f };

        /// <summary>
        /// huntClose is below huntLeash, leaving a 7-unit band between them.
        /// </summary>
        public const float huntClose = 28f;
        public const float huntLeash = 35f;
        /// <summary>
        /// These are min and max pairs, and each min is below its max: 3.5 to 5, 9 to 12 and 7 to
        /// 10.
        /// </summary>
        public const float nearGapMin = 3.5f;
        public const float nearGapMax = 5f;
        public const float arrivalArt = 2f;
        public const float artSpeed = 70f;
        public const float artLongest = 3f;
        public const float gapMin1 = 9f;
        public const float gapMax1 = 12f;
        public const float gapMin2 = 7f;
        public const float gapMax2 = 10f;
        public const float damageMemory = 10f;
        public const float targetHold = 4f;
        public const float targetSwitchShare = 0.6f;

        public const float basicReach = 12f;
        /// <summary>
        /// comboDurations, comboHits and comboDamages each have four entries. Each hit value is
        /// below the duration at the same index, and the fourth damage is double the first three.
        /// </summary>
        public static readonly float[] comboDurations = new[] { 0.8f, 1f, 1.05f, 1.15f };
        public static readonly float[] comboHits = new[] { 0.3f, 0.38f, 0.42f, 0.45f };
        public static readonly float[] comboDamages = new[] { 1.5f, 1.5f, 1.5f, 3f };
        public const float basicRest1 = 1.6f;
        public const float basicRest2 = 1.3f;
        public const float patternRest = 1.5f;

        public const float levelHeight = 6f;
        public const float leapDistance = 30f;
        public const float stuckTime = 3f;
        public const float chaseDelay1 = 1.2f;
        public const float chaseDelay2 = 0.8f;
        public const float leapCooldown = 4f;
        public const float airSettle = 3f;
        /// <summary>
        /// The same 0.66 as the first hopBelow entry, kept as its own constant.
        /// </summary>
        public const float diveBelow = 0.66f;

        public const float bijuuFirst = 0.5f;
        public const float bijuuSecond = 0.2f;
        public const float phaseTwoBreath = 2.5f;

        /// <summary>
        /// Seven fixed positions. The first pair and the third pair differ only in the sign of x.
        /// </summary>
        public static readonly Vector3[] stations =
        {
            new Vector3(-160f, 14f, 10f), new Vector3(160f, 14f, 10f),
            new Vector3(-125f, 13f, 80f), new Vector3(170f, 15f, 85f),
            new Vector3(-165f, 20f, -65f), new Vector3(165f, 20f, -65f),
            new Vector3(-28f, 22f, -245f),
        };

        /// <summary>
        /// The entrance marks rise in order: 0.45, 0.95, 2.3 and 2.9, then the end at 3.8. 2.9 plus
        /// the 0.55 leap time is 3.45, which is still before the end.
        /// </summary>
        public const float entranceToadsLand = 0.45f;
        public const float entranceSummon = 0.95f;
        public const float entranceSage = 2.3f;
        public const float entranceLeap = 2.9f;
        public const float entranceLeapTime = 0.55f;
        public const float entranceEnd = 3.8f;
        public const float entranceToadScale = 2.6f;
        public const float entranceGamakichiScale = 3f;
        public const float entranceSealRadius = 14f;
        public const float entranceRadius = 8f;
        public const float entranceDamage = 1.5f;
        public const float entranceForce = 2500f;

        public const float comboWindup = 0.9f;
        public const float comboTurn = 30f;
        public const float comboRecover = 0.9f;
        public const float comboRadius = 9f;
        public const float comboHalfAngle = 65f;
        /// <summary>
        /// comboLastForce, 3600, is six times this base force.
        /// </summary>
        public const float comboForce = 600f;
        public const float comboLastForce = 3600f;
        public const float comboLastLift = 700f;
        public const float echoDelay = 0.3f;
        public const float echoAhead = 4f;
        public const float echoRadius = 5f;
        public const float echoDamage = 0.6f;

        /// <summary>
        /// leapMinTime 0.9 and leapMaxTime 2.6 bound a range of times.
        /// </summary>
        public const float leapMinTime = 0.9f;
        public const float leapMaxTime = 2.6f;
        public const float leapSpeed = 30f;
        public const float leapRecover = 1f;
        public const float leapDamage = 3f;
        public const float leapRadius = 7f;
        public const float leapForce = 1800f;

        public const float giantCooldown = 16f;
        public const float giantMinDistance = 8f;
        public const float giantMaxDistance = 40f;
        public const float giantForm = 1.6f;
        public const float giantSpeed = 32f;
        public const float giantMaxRun = 55f;
        public const float giantDamage = 5f;
        /// <summary>
        /// Each base giant value has its own per-charge step: damage 5 with 1, radius 6 with 3, and
        /// ball 1.6 with 0.9.
        /// </summary>
        public const float giantDamagePerCharge = 1f;
        public const float giantRadius = 6f;
        public const float giantRadiusPerCharge = 3f;
        public const float giantBall = 1.6f;
        public const float giantBallPerCharge = 0.9f;
        public const float giantForce = 3000f;
        public const float giantLift = 1400f;
        public const float giantRest = 1.8f;

        public const float rasenShurikenCooldown = 16f;
        public const float rasenShurikenForm = 1.5f;
        public const float rasenShurikenFlight = 0.9f;
        public const float rasenShurikenRadius = 8f;
        /// <summary>
        /// 49f / 21f and 14f / 21f are evaluated at compile time to about 2.33 and 0.67.
        /// </summary>
        public const float rasenShurikenRadiusPerCharge = 49f / 21f;
        public const float rasenShurikenDuration = 1.4f;
        /// <summary>
        /// An integer count, unlike the float values around it.
        /// </summary>
        public const int rasenShurikenCuts = 8;
        public const float rasenShurikenCutDamage = 0.4f;
        public const float rasenShurikenBlastDamage = 4f;
        public const float rasenShurikenPull = 4f;
        public const float rasenShurikenPullPerCharge = 14f / 21f;
        public const float rasenShurikenBlastForce = 2600f;
        public const float rasenShurikenRest = 1.2f;

        public const float odamaCooldown = 22f;
        public const float odamaForm = 1.6f;
        public const float odamaFlight = 1.4f;
        public const float odamaRise = 0.45f;
        public const float odamaSpread = 5f;
        public const float odamaStagger = 0.12f;
        public const float odamaDamage = 3f;
        /// <summary>
        /// 1f / 3f and 5f / 3f become about 0.333 and 1.667; as floats they are not exact thirds.
        /// </summary>
        public const float odamaDamagePerCharge = 1f / 3f;
        public const float odamaRadius = 7f;
        public const float odamaRadiusPerCharge = 5f / 3f;
        public const float odamaOrb = 1.4f;
        public const float odamaOrbPerCharge = 0.5f;
        public const float odamaForce = 2400f;

        public const float frogCooldown = 20f;
        public const float frogRange = 25f;
        public const float frogHalfAngle = 30f;
        public const float frogWarning = 1.2f;
        public const float frogDamage = 2.5f;
        public const float frogStun = 1f;
        public const float frogForce = 1200f;
        public const float frogToadScale = 2.6f;
        public const float frogLinger = 1f;

        public const float diveCooldown = 24f;
        public const float diveHeight = 34f;
        /// <summary>
        /// Rise, hang and fall add up to 2.1. diveFallLongest, 2, is a separate value.
        /// </summary>
        public const float diveRise = 0.9f;
        public const float diveHang = 0.6f;
        public const float diveFall = 0.6f;
        public const float diveFallLongest = 2f;
        public const float diveSpeed = 110f;
        public const float diveLock = 0.8f;
        public const float diveDamage = 3.5f;
        public const float diveRadius = 9f;
        public const float diveForce = 2600f;
        public const float diveRest = 1.6f;

        public const float meditateCharge = 3.5f;
        public const float meditateBreak = 0.06f;
        public const float meditateDown = 2.5f;
        public const float meditateForced = 8f;

        public const float awakenKneel = 2.6f;
        public const float awakenRise = 1.6f;
        public const float awakenRadius = 15f;
        public const float awakenDamage = 3f;
        public const float awakenForce = 3200f;
        public const float awakenSummon = 1f;

        public const float streamBack = 50f;
        public const float streamPlayersBack = 42f;
        public const float streamSpread = 7f;
        public const float streamBeastBack = 80f;
        public const float streamToadScale = 2.2f;

        public const float awakenBoundSpeed = 70f;
        public const float awakenBoundShortest = 1.2f;
        public const float awakenBoundLongest = 3.2f;
        public const float awakenBoundHeight = 24f;
        public const float awakenLanded = 1.2f;

        public const float clawWindup = 0.8f;
        public const float clawDamage = 2.5f;
        public const float clawRadius = 9f;
        public const float clawHalfAngle = 70f;
        public const float clawForce = 1000f;
        public const float clawLift = 1600f;
        public const float clawHop = 6f;
        public const float slamRadius = 6f;
        public const float slamDamage = 4f;
        public const float clawRecover = 0.7f;
        /// <summary>
        /// clawDurations and clawHits have three entries each, and each hit time is below the
        /// duration at the same index.
        /// </summary>
        public static readonly float[] clawDurations = new[] { 0.8f, 0.85f, 1f };
        public static readonly float[] clawHits = new[] { 0.35f, 0.35f, 0.45f };

        public const float armsCooldown = 15f;
        public const float armsWarning = 1.2f;
        public const float armsTime = 0.55f;
        public const float armsRadius = 32f;
        public const float armsDamage = 3f;
        public const float armsForce = 2600f;
        public const float armThickness = 2.4f;

        public const float rampageCooldown = 14f;
        public const float rampageWarning = 1.2f;
        public const float rampageSpeed = 28f;
        public const float rampagePast = 18f;
        public const float rampageWidth = 6f;
        public const float rampageDamage = 3f;
        public const float rampageForce = 1800f;
        public const float crashDamage = 4f;
        public const float crashRadius = 7f;
        public const float crashForce = 2600f;
        public const float crashDaze = 1.5f;

        public const float cannonCooldown = 12f;
        public const float cannonMinDistance = 12f;
        /// <summary>
        /// An integer shot count, set beside a 0.35 gap and a 0.55 flight time.
        /// </summary>
        public const int cannonShots = 3;
        public const float cannonWarning = 1f;
        public const float cannonGap = 0.35f;
        public const float cannonFlight = 0.55f;
        public const float cannonRadius = 5f;
        public const float cannonDamage = 3f;
        public const float cannonForce = 1400f;

        public const float bijuuCharge = 5f;
        public const float bijuuStart = 8f;
        public const float bijuuEnd = 22f;
        public const float bijuuStep = 0.02f;
        public const float bijuuShrink = 3f;
        public const float bijuuSmallest = 4f;
        /// <summary>
        /// An integer count among the float bijuu values.
        /// </summary>
        public const int bijuuInterrupt = 4;
        public const float bijuuBroken = 3.5f;
        public const float bijuuDamage = 8f;
        public const float bijuuForce = 4000f;
        public const float bijuuRest = 2f;

        /// <summary>
        /// boilStart 2 to boilEnd 7 spans 5, equal to boilGrow.
        /// </summary>
        public const float boilStart = 2f;
        public const float boilEnd = 7f;
        public const float boilGrow = 5f;
        public const float boilLife = 14f;
        public const float boilTick = 0.5f;
        public const float boilDamage = 0.35f;
        /// <summary>
        /// An integer cap, the only int in the boil group.
        /// </summary>
        public const int boilMost = 6;

        public const float songCooldown = 22f;
        public const float songLand = 0.6f;
        public const float songTime = 5f;
        public const float songRadius = 50f;
        public const float songBonus = 0.5f;
        public const float songBreak = 0.05f;
        public const float songDown = 2.5f;
        public const float songTrap = 2.5f;
        /// <summary>
        /// downTaken 0.5 matches songBonus and heartBonus but is its own constant.
        /// </summary>
        public const float downTaken = 0.5f;
        public const float songToadScale = 2.2f;
        public const float shoulderUp = 0.35f;
        public const float shoulderOut = 0.15f;
        public const float toadRadius = 0.75f;
        public const float toadCenter = 0.6f;
        public const float heartBonus = 0.5f;
        public const float heartRadius = 1.1f;
        public const float heartAhead = 1.2f;
        public const float heartUp = 0.2f;
        public const float cageRadius = 1.7f;
        public const float windowPace = 2.5f;

        /// <summary>
        /// Four separate death times, 4.1 in total; nothing in this class sums them.
        /// </summary>
        public const float deathDown = 0.9f;
        public const float deathEnd = 0.8f;
        public const float deathKneel = 1.8f;
        public const float deathLeave = 0.6f;
    }
}
