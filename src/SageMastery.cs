using System;
using RoR2;
using UnityEngine;
using NarutoSageMod.Modules;
using NarutoSageMod.Modules.Achievements;

namespace NarutoSageMod.Survivors.NarutoSage
{
    /// <summary>
    /// No server achievement type is given, so completion is left entirely to
    /// BaseMasteryAchievement.
    /// </summary>
    [RegisterAchievement(identifier, unlockableIdentifier, null, 10, null)]
    public class SageMastery : BaseMasteryAchievement
    {
        public const string identifier = "QuaneniaNarutoSageClearGameMonsoon";
        public const string unlockableIdentifier = "Skins.Quanenia.NarutoSage.Mastery";

        /// <summary>
        /// This must match the body name used in SageFalseSon's LookUpRequiredBodyIndex.
        /// </summary>
        public override string RequiredCharacterBody => "NarutoSageBody";

        //difficulty measured in multiples of the difficulty scaling on "Monsoon" (aka 3 difficultyCoefficient)
        public override float RequiredDifficultyCoefficient => 3;

        private static UnlockableDef unlockable;

        /// <summary>
        /// An Achievement that requires the user to beat the game or obliterate on Monsoon.
        /// Add the return of this function to a skin's unlockables list to reward the skin for getting the achievement.
        /// </summary>
        public static UnlockableDef Unlockable(string skinNameToken, Sprite icon)
        {
            // The def is cached. Repeat calls return the first def and add no language text again.
            if (unlockable) return unlockable;

            unlockable = Content.CreateAndAddUnlockableDef(unlockableIdentifier, skinNameToken, icon);

            string token = "ACHIEVEMENT_" + identifier.ToUpperInvariant();
            Modules.Language.Add(token + "_NAME", "Sage Naruto: Mastery");
            Modules.Language.Add(token + "_DESCRIPTION", "As Sage Naruto, beat the game or obliterate on Monsoon.");
            foreach(var language in new string[]{ "es-419", "es-ES" })
            {
                Modules.Language.Add(token + "_NAME", "Naruto (Modo Sabio): Maestría", language);
                Modules.Language.Add(token + "_DESCRIPTION", "Con Naruto (Modo Sabio), completa el juego o destrúyete en Monzón.", language);
            }
            return unlockable;
        }
    }
}
