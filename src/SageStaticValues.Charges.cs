/*
 * Holds compile-time constants for a charge mechanic: a cap of four charges, timing intervals, a
 * movement speed, and per-charge radius, damage and scale steps for three attacks.
 */
namespace NarutoSageMod.Survivors.NarutoSage
{
    public static partial class SageStaticValues
    {
        /// <summary>
        /// Being const, these values are copied into any code that reads them when it compiles, so
        /// a change applies only after that code is rebuilt.
        /// </summary>
        public const int maxCharges = 4;
        public const float cloneGatherInterval = 8f;
        public const float pourInterval = 0.4f;
        public const float chargingMoveSpeed = 0.4f;
        public const float rasenganRadiusPerCharge = 2.25f;
        public const float rasenganDamagePerCharge = 4.5f;
        public const float rasenganOrbScalePerCharge = 0.675f;
        public const float frogCallLinger = 1f;
        public const float rasenShurikenRadiusPerCharge = 1.875f;
        public const float rasenShurikenDamagePerCharge = 0.35f;
        public const float rasenShurikenScalePerCharge = 0.2625f;
        public const float odamaDamageCoefficient = 8f;
        public const float odamaDamagePerCharge = 2.5f;
        public const float odamaRadiusPerCharge = 1.5f;
        public const float odamaOrbScalePerCharge = 0.5f;
    }
}
