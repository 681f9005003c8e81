namespace NarutoSageMod.Survivors.NarutoSage
{
    /// <summary>
    /// Lists the sound event names for the hero's voice lines, grouped by moment. Arrays with more
    /// than one entry give interchangeable variants of the same line.
    /// </summary>
    public static class SageVoiceLines
    {
        /// <summary>
        /// The bank name and its file name must agree with each other and with the packaged sound
        /// bank. The event names below play only if they exist in that bank.
        /// </summary>
        public const string bank = "NarutoSage_Voices";
        public const string resource = "NarutoSage_Voices.bnk";

        /// <summary>
        /// Entries are numbered from 0 with no gaps. A new variant takes the next index, and its
        /// event must also be added to the bank.
        /// </summary>
        public static readonly string[] Grunt = { "Play_NarutoSage_Grunt_0", "Play_NarutoSage_Grunt_1", "Play_NarutoSage_Grunt_2", "Play_NarutoSage_Grunt_3" };
        public static readonly string[] Finisher = { "Play_NarutoSage_Finisher_0", "Play_NarutoSage_Finisher_1", "Play_NarutoSage_Finisher_2" };
        public static readonly string[] DiveKick = { "Play_NarutoSage_DiveKick_0" };
        public static readonly string[] Jutsu = { "Play_NarutoSage_Jutsu_0" };
        public static readonly string[] JutsuBig = { "Play_NarutoSage_JutsuBig_0" };
        public static readonly string[] RasenShuriken = { "Play_NarutoSage_RasenShuriken_0" };
        public static readonly string[] RasenShurikenQuick = { "Play_NarutoSage_RasenShurikenQuick_0" };
        public static readonly string[] Lobby = { "Play_NarutoSage_Lobby_0", "Play_NarutoSage_Lobby_1" };
        public static readonly string[] BelieveIt = { "Play_NarutoSage_BelieveIt_0" };
        public static readonly string[] Catapult = { "Play_NarutoSage_Catapult_0" };
        public static readonly string[] Meditate = { "Play_NarutoSage_Meditate_0" };
        public static readonly string[] EnergyFull = { "Play_NarutoSage_EnergyFull_0" };
        public static readonly string[] Awaken = { "Play_NarutoSage_Awaken_0" };
        public static readonly string[] AwakenEnd = { "Play_NarutoSage_AwakenEnd_0" };
        public static readonly string[] Hurt = { "Play_NarutoSage_Hurt_0", "Play_NarutoSage_Hurt_1" };
        public static readonly string[] Death = { "Play_NarutoSage_Death_0" };
        public static readonly string[] Intro = { "Play_NarutoSage_Intro_0" };

        /// <summary>
        /// These are the lines used while the Six-Tails form is active. They follow the same naming
        /// and numbering as the other entries.
        /// </summary>
        public static readonly string[] SixGrunt = { "Play_NarutoSage_SixGrunt_0", "Play_NarutoSage_SixGrunt_1" };
        public static readonly string[] SixShot = { "Play_NarutoSage_SixShot_0" };
        public static readonly string[] SixRoar = { "Play_NarutoSage_SixRoar_0" };
        public static readonly string[] SixCharge = { "Play_NarutoSage_SixCharge_0" };
        public static readonly string[] SixHurt = { "Play_NarutoSage_SixHurt_0" };
        public static readonly string[] SixDeath = { "Play_NarutoSage_SixDeath_0" };
    }
}
