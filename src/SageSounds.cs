using EntityStates;
using KinematicCharacterController;
using NarutoSageMod.Modules;
using NarutoSageMod.Survivors.NarutoSage.Components;
using R2API;
using RoR2;
using RoR2.Audio;
using RoR2.Networking;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace NarutoSageMod.Survivors.NarutoSage
{
    /// <summary>
    /// Event names each move plays. The getters choose between the mod's pool and a game sound
    /// through StormVoice.
    /// </summary>
    public static class SageSounds
    {
        // the Rasenshuriken's flight loop, the game's own blade sound
        public const string rasenShurikenFlightLoop = "Play_merc_R_slicingBlades_flight_loop";

        // stops the flight loop
        public const string rasenShurikenFlightLoopStop = "Stop_merc_R_slicingBlades_flight_loop";

        public const float frogCallLength = 2.2f; //the frogcall sound is 2.2 seconds long

        // Every sound read through the getters below is drawn from the active
        // sound board, if it has one -- the canned sound is only what is played
        // without one.
        public static string summonPuff => StormVoice.Sfx(SageSfx.SummonPuff, "Play_bandit2_shift_exit");
        /// <summary>
        /// These are properties, so every read calls StormVoice.Sfx again and picks up the current
        /// setting. Storing the result keeps whatever was chosen at that moment.
        /// </summary>
        public static string kumiteSwing => StormVoice.Sfx(SageSfx.KumiteSwing, "Play_loader_m1_swing");
        public static string kumiteHit => StormVoice.Sfx(SageSfx.KumiteHit, "Play_loader_m1_impact");
        public static string kumiteFinisherHit => StormVoice.Sfx(SageSfx.KumiteFinisherHit, "Play_loader_m2_impact");
        public static string diveKickLand => StormVoice.Sfx(SageSfx.DiveKickLand, "Play_acrid_shift_land");
        public static string rasenganForm => StormVoice.Sfx(SageSfx.RasenganForm, "Play_mage_m2_charge");
        /// <summary>
        /// rasenganDash and catapultLaunch share one game fallback, as do rasenShurikenBurst and
        /// frogCall.
        /// </summary>
        public static string rasenganDash => StormVoice.Sfx(SageSfx.RasenganDash, "Play_loader_shift_release");
        public static string rasenganBlast => StormVoice.Sfx(SageSfx.RasenganBlast, "Play_item_proc_vagrantNova_explode");
        public static string catapultLaunch => StormVoice.Sfx(SageSfx.CatapultLaunch, "Play_loader_shift_release");
        public static string rasenShurikenForm => StormVoice.Sfx(SageSfx.RasenShurikenForm, "Play_item_use_BFG_charge");
        public static string rasenShurikenThrow => StormVoice.Sfx(SageSfx.RasenShurikenThrow, "Play_merc_R_slicingBlades_throw");
        public static string rasenShurikenBurst => StormVoice.Sfx(SageSfx.RasenShurikenBurst, "Play_item_use_BFG_explode");
        public static string rasenShurikenTick => StormVoice.Sfx(SageSfx.RasenShurikenTick, "Play_item_use_BFG_zaps");
        /// <summary>
        /// Only an effects setting that exists and is off swaps in the game chimes; a null setting
        /// keeps the mod's pool. Either way the whole array is returned, never a single name. The
        /// game list holds three chimes; a fourth charge replays the third.
        /// </summary>
        public static string[] chargeGained => StormVoice.effects != null && !StormVoice.effects.Value
            ? gameChargeGained
            : SageSfx.ChargeGained;
        public static string chargePoured => StormVoice.Sfx(SageSfx.ChargePoured, "Play_item_proc_crit_cooldown");
        public static string frogCall => StormVoice.Sfx(SageSfx.FrogCall, "Play_item_use_BFG_explode");

        // With effects off, a charge is met with the game's own three
        // tiers of chime.
        private static readonly string[] gameChargeGained =
        {
            "Play_item_proc_crit_attack_speed1",
            "Play_item_proc_crit_attack_speed2",
            "Play_item_proc_crit_attack_speed3",
        };

        public static string amaterasu => StormVoice.Sfx(SageSfx.Amaterasu, "Play_item_proc_igniteOnKill");

        // the game's sound banks the fallback sounds come from
        public static readonly string[] soundbanks =
        {
            "char_loader",      // LOADER
            "char_Merc",        // MERCENARY
            "char_Mage",        // ARTIFICER
            "char_Croco",       // ACRID
            "char_bandit2",     // BANDIT
            "Boss_FalseSon",    // FALSE SON
            "Boss_Brother",     // MITHRIX
        };
    }
}
