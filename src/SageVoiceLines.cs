/*
 * Holds the sound bank name, its resource file name, and public arrays of Play_ event names, one
 * array per named sound. Each array lists the variants of that sound, numbered from 0. Grunt has
 * four, Finisher and Lobby three, Hurt and SixGrunt two, and most arrays only one. The
 * Six-prefixed arrays form their own set under the same naming pattern.
 */
namespace NarutoSageMod.Survivors.NarutoSage
{
    public static class SageVoiceLines
    {
        /// <summary>
        /// The resource string is the bank string followed by .bnk, but the two are written out
        /// separately, so renaming one does not change the other.
        /// </summary>
        public const string bank = "NarutoSage_Voices";
        public const string resource = "NarutoSage_Voices.bnk";

        /// <summary>
        /// The names follow Play_NarutoSage_, then the array's own name, then an index; Grunt runs
        /// from 0 to 3.
        /// </summary>
        public static readonly string[] Grunt = { "Play_NarutoSage_Grunt_0", "Play_NarutoSage_Grunt_1", "Play_NarutoSage_Grunt_2", "Play_NarutoSage_Grunt_3" };
        public static readonly string[] Finisher = { "Play_NarutoSage_Finisher_0", "Play_NarutoSage_Finisher_1", "Play_NarutoSage_Finisher_2" };

        /// <summary>
        /// Each of these arrays holds a single event at index 0.
        /// </summary>
        public static readonly string[] DiveKick = { "Play_NarutoSage_DiveKick_0" };
        public static readonly string[] Jutsu = { "Play_NarutoSage_Jutsu_0" };
        public static readonly string[] JutsuBig = { "Play_NarutoSage_JutsuBig_0" };
        public static readonly string[] RasenShuriken = { "Play_NarutoSage_RasenShuriken_0" };

        public static readonly string[] RasenShurikenQuick = { "Play_NarutoSage_RasenShurikenQuick_0" };
        public static readonly string[] Lobby = { "Play_NarutoSage_Lobby_0", "Play_NarutoSage_Lobby_1", "Play_NarutoSage_Lobby_2" };
        public static readonly string[] BelieveIt = { "Play_NarutoSage_BelieveIt_0" };
        public static readonly string[] Catapult = { "Play_NarutoSage_Catapult_0" };
        public static readonly string[] Meditate = { "Play_NarutoSage_Meditate_0" };
        public static readonly string[] EnergyFull = { "Play_NarutoSage_EnergyFull_0" };
        public static readonly string[] Awaken = { "Play_NarutoSage_Awaken_0" };
        public static readonly string[] AwakenEnd = { "Play_NarutoSage_AwakenEnd_0" };
        /// <summary>
        /// Hurt has variants 0 and 1, while Death has only 0.
        /// </summary>
        public static readonly string[] Hurt = { "Play_NarutoSage_Hurt_0", "Play_NarutoSage_Hurt_1" };
        public static readonly string[] Death = { "Play_NarutoSage_Death_0" };
        public static readonly string[] Intro = { "Play_NarutoSage_Intro_0" };

        /// <summary>
        /// SixGrunt has variants 0 and 1; the other Six arrays have one each.
        /// </summary>
        public static readonly string[] SixGrunt = { "Play_NarutoSage_SixGrunt_0", "Play_NarutoSage_SixGrunt_1" };
        public static readonly string[] SixShot = { "Play_NarutoSage_SixShot_0" };
        public static readonly string[] SixRoar = { "Play_NarutoSage_SixRoar_0" };
        public static readonly string[] SixCharge = { "Play_NarutoSage_SixCharge_0" };
        public static readonly string[] SixHurt = { "Play_NarutoSage_SixHurt_0" };
        public static readonly string[] SixDeath = { "Play_NarutoSage_SixDeath_0" };
    }
}
