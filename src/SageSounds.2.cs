using NarutoSageMod.Modules;
using R2API;
using RoR2;

namespace NarutoSageMod.Survivors.NarutoSage
{
    /// <summary>
    /// Each sound uses the mod's own effect when StormVoice.Sfx chooses it, and otherwise the base
    /// game event given as the second argument.
    /// </summary>
    public static class SageSounds
    {
        /// <summary>
        /// Base game loop events, so the flight loop does not depend on the mod's sound setting.
        /// </summary>
        public const string rasenShurikenFlightLoop = "Play_merc_R_slicingBlades_flight_loop";
        public const string rasenShurikenFlightLoopStop = "Stop_merc_R_slicingBlades_flight_loop";

        public const float frogCallLength = 2.2f;

        public static string summonPuff => StormVoice.Sfx(SageSfx.SummonPuff, "Play_bandit2_shift_exit");
        public static string kumiteSwing => StormVoice.Sfx(SageSfx.KumiteSwing, "Play_loader_m1_swing");
        public static string kumiteHit => StormVoice.Sfx(SageSfx.KumiteHit, "Play_loader_m1_impact");
        public static string kumiteFinisherHit => StormVoice.Sfx(SageSfx.KumiteFinisherHit, "Play_loader_m2_impact");
        public static string diveKickLand => StormVoice.Sfx(SageSfx.DiveKickLand, "Play_acrid_shift_land");
        public static string rasenganForm => StormVoice.Sfx(SageSfx.RasenganForm, "Play_mage_m2_charge");
        public static string rasenganDash => StormVoice.Sfx(SageSfx.RasenganDash, "Play_loader_shift_release");
        public static string rasenganBlast => StormVoice.Sfx(SageSfx.RasenganBlast, "Play_item_proc_vagrantNova_explode");
        public static string catapultLaunch => StormVoice.Sfx(SageSfx.CatapultLaunch, "Play_loader_shift_release");
        public static string rasenShurikenForm => StormVoice.Sfx(SageSfx.RasenShurikenForm, "Play_item_use_BFG_charge");
        public static string rasenShurikenThrow => StormVoice.Sfx(SageSfx.RasenShurikenThrow, "Play_merc_R_slicingBlades_throw");
        public static string rasenShurikenBurst => StormVoice.Sfx(SageSfx.RasenShurikenBurst, "Play_item_use_BFG_explode");
        public static string rasenShurikenTick => StormVoice.Sfx(SageSfx.RasenShurikenTick, "Play_item_use_BFG_zaps");
        private static readonly string[] gameChargeGained = { "Play_item_proc_crit_attack_speed1", "Play_item_proc_crit_attack_speed2", "Play_item_proc_crit_attack_speed3" };
        /// <summary>
        /// A null setting counts as enabled, so the mod's charge sounds play until the setting
        /// exists.
        /// </summary>
        public static string[] chargeGained => StormVoice.effects == null || StormVoice.effects.Value ? SageSfx.ChargeGained : gameChargeGained;
        public static string chargePoured => StormVoice.Sfx(SageSfx.ChargePoured, "Play_item_proc_crit_cooldown");
        public static string frogCall => StormVoice.Sfx(SageSfx.FrogCall, "Play_item_use_BFG_explode");

        /// <summary>
        /// Soundbanks that hold the base game fallback events above. An event whose bank is not
        /// loaded plays nothing.
        /// </summary>
        public static readonly string[] soundbanks = { "char_loader", "char_Merc", "char_Mage", "char_Croco", "char_bandit2", "Boss_FalseSon", "Boss_Brother" };
    }
}
