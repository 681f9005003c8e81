using NarutoSageMod.Modules;
using NarutoSageMod.Modules.Achievements;
using RoR2;
using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage
{
    /// <summary>
    /// The achievement is worth 10 points. The identifier and unlockable strings must match the
    /// constants below.
    /// </summary>
    [RegisterAchievement(identifier, unlockableIdentifier, null, 10u, null)]
    public class SageMastery : BaseMasteryAchievement
    {
        public const string identifier = "QuaneniaNarutoSageClearGameMonsoon";
        public const string unlockableIdentifier = "Skins.Quanenia.NarutoSage.Mastery";

        public override string RequiredCharacterBody => "NarutoSageBody";

        /// <summary>
        /// The required coefficient of 3 is the Monsoon difficulty that the description text names.
        /// </summary>
        public override float RequiredDifficultyCoefficient => 3;

        private static UnlockableDef unlockable;

        /// <summary>
        /// The unlockable is cached, so repeat calls return the same definition without registering
        /// it or its text again.
        /// </summary>
        public static UnlockableDef Unlockable(string skinNameToken, Sprite icon)
        {
            if (unlockable) return unlockable;

            unlockable = Content.CreateAndAddUnlockbleDef(unlockableIdentifier, skinNameToken, icon);

            // Produces "ACHIEVEMENT_" plus the identifier in upper case. Both text keys hang off
            // this token.
            string achievementToken = "ACHIEVEMENT_" + identifier.ToUpperInvariant();
            Modules.Language.Add(achievementToken + "_NAME", "Sage Naruto: Mastery");
            Modules.Language.Add(achievementToken + "_DESCRIPTION", "As Sage Naruto, beat the game or obliterate on Monsoon.");

            // The same Spanish text is registered for both the Latin American and Spain locales.
            foreach (string lang in new[] { "es-419", "es-ES" })
            {
                Modules.Language.Add(achievementToken + "_NAME", "Naruto (Modo Sabio): Maestr\u00eda", lang);
                Modules.Language.Add(achievementToken + "_DESCRIPTION",
                    "Con Naruto (Modo Sabio), completa el juego o destrúyete en Monz\u00f3n.", lang);
            }

            return unlockable;
        }
    }
}
