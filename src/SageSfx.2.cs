namespace NarutoSageMod.Survivors.NarutoSage
{
    /// <summary>
    /// Wwise sound bank name and play events for the character.
    /// </summary>
    public static class SageSfx
    {
        public const string bank = "NarutoSage_Sfx";
        /// <summary>
        /// This becomes "NarutoSage_Sfx.bnk", the resource name the bank is loaded from.
        /// </summary>
        public const string resource = bank + ".bnk";

        /// <summary>
        /// Each array lists variant events for one sound, numbered from 0. Callers picking a
        /// variant must keep their index within the array's length, so adding or removing events
        /// changes the valid range.
        /// </summary>
        public static readonly string[] KumiteSwing = { "Play_NarutoSageSfx_KumiteSwing_0", "Play_NarutoSageSfx_KumiteSwing_1", "Play_NarutoSageSfx_KumiteSwing_2", "Play_NarutoSageSfx_KumiteSwing_3" };
        public static readonly string[] KumiteHit = { "Play_NarutoSageSfx_KumiteHit_0", "Play_NarutoSageSfx_KumiteHit_1", "Play_NarutoSageSfx_KumiteHit_2", "Play_NarutoSageSfx_KumiteHit_3" };
        public static readonly string[] KumiteFinisherHit = { "Play_NarutoSageSfx_KumiteFinisherHit_0", "Play_NarutoSageSfx_KumiteFinisherHit_1", "Play_NarutoSageSfx_KumiteFinisherHit_2", "Play_NarutoSageSfx_KumiteFinisherHit_3" };
        public static readonly string[] DiveKickLand = { "Play_NarutoSageSfx_DiveKickLand_0", "Play_NarutoSageSfx_DiveKickLand_1" };
        public static readonly string[] RasenganForm = { "Play_NarutoSageSfx_RasenganForm_0" };
        public static readonly string[] RasenganDash = { "Play_NarutoSageSfx_RasenganDash_0", "Play_NarutoSageSfx_RasenganDash_1" };
        public static readonly string[] RasenganBlast = { "Play_NarutoSageSfx_RasenganBlast_0", "Play_NarutoSageSfx_RasenganBlast_1" };
        public static readonly string[] CatapultLaunch = { "Play_NarutoSageSfx_CatapultLaunch_0", "Play_NarutoSageSfx_CatapultLaunch_1" };
        public static readonly string[] SummonPuff = { "Play_NarutoSageSfx_SummonPuff_0" };
        public static readonly string[] RasenShurikenForm = { "Play_NarutoSageSfx_RasenShurikenForm_0" };
        public static readonly string[] RasenShurikenThrow = { "Play_NarutoSageSfx_RasenShurikenThrow_0", "Play_NarutoSageSfx_RasenShurikenThrow_1", "Play_NarutoSageSfx_RasenShurikenThrow_2" };
        public static readonly string[] RasenShurikenBurst = { "Play_NarutoSageSfx_RasenShurikenBurst_0", "Play_NarutoSageSfx_RasenShurikenBurst_1", "Play_NarutoSageSfx_RasenShurikenBurst_2" };
        public static readonly string[] RasenShurikenTick = { "Play_NarutoSageSfx_RasenShurikenTick_0" };
        public static readonly string[] ChargeGained = { "Play_NarutoSageSfx_ChargeGained_0" };
        public static readonly string[] FrogCall = { "Play_NarutoSageSfx_FrogCall_0" };
        public static readonly string[] ChargePoured = { "Play_NarutoSageSfx_ChargePoured_0", "Play_NarutoSageSfx_ChargePoured_1" };
        public static readonly string[] SixTransform = { "Play_NarutoSageSfx_SixTransform_0" };
        public static readonly string[] SixRevert = { "Play_NarutoSageSfx_SixRevert_0" };
        public static readonly string[] SixRoar = { "Play_NarutoSageSfx_SixRoar_0" };
        public static readonly string[] SixClawSwing = { "Play_NarutoSageSfx_SixClawSwing_0", "Play_NarutoSageSfx_SixClawSwing_1", "Play_NarutoSageSfx_SixClawSwing_2" };
        public static readonly string[] SixSlamSwing = { "Play_NarutoSageSfx_SixSlamSwing_0", "Play_NarutoSageSfx_SixSlamSwing_1" };
        public static readonly string[] SixClawHit = { "Play_NarutoSageSfx_SixClawHit_0" };
        public static readonly string[] SixSlam = { "Play_NarutoSageSfx_SixSlam_0" };
        public static readonly string[] SixCannonShot = { "Play_NarutoSageSfx_SixCannonShot_0" };
        public static readonly string[] SixCannonExplode = { "Play_NarutoSageSfx_SixCannonExplode_0" };
        public static readonly string[] SixBijuudamaCharge = { "Play_NarutoSageSfx_SixBijuudamaCharge_0" };
        public static readonly string[] SixBijuudamaFire = { "Play_NarutoSageSfx_SixBijuudamaFire_0" };
        public static readonly string[] SixBijuudamaBlast = { "Play_NarutoSageSfx_SixBijuudamaBlast_0" };
    }
}
