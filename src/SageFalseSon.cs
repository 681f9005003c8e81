using EntityStates.FalseSonBoss;
using NarutoSageMod.Modules;
using NarutoSageMod.Modules.Achievements;
using RoR2;
using RoR2.Achievements;
using System;
using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage
{
    /// <summary>
    /// identifier also builds the language tokens in Unlockable. Renaming it means the text must be
    /// re-registered under the new token.
    /// </summary>
    [RegisterAchievement(identifier, unlockableIdentifier, null, 5, typeof(SageFalseSonServerAchievement))]
    public class SageFalseSon : BaseAchievement
    {
        public const string identifier = "QuaneniaNarutoSageClearMeridianEvent";
        public const string unlockableIdentifier = "Skins.Quanenia.NarutoSage.FalseSon";

        private static UnlockableDef unlockable;

        public override BodyIndex LookUpRequiredBodyIndex()
        {
            return BodyCatalog.FindBodyIndex("NarutoSageBody");
        }

        /// <summary>
        /// Server tracking is on only while the player is on the required body, so the False Son
        /// listener exists only then.
        /// </summary>
        public override void OnBodyRequirementMet()
        {
            base.OnBodyRequirementMet();

            base.SetServerTracked(true);
        }

        /// <summary>
        /// Tracking is dropped before the base teardown, which reverses the order used in
        /// OnBodyRequirementMet.
        /// </summary>
        public override void OnBodyRequirementBroken()
        {
            base.SetServerTracked(false);

            base.OnBodyRequirementBroken();
        }

        /// <summary>
        /// An Achievement that requires the user to defeat the False Son. Add the return of this function to a skin's unlockables list to reward the skin for getting the achievement.
        /// </summary>
        public static UnlockableDef Unlockable(string skinNameToken, Sprite icon)
        {
            // The def is cached. Later calls return it unchanged and ignore their skinNameToken
            // and icon, and the language strings are added only once.
            if (unlockable) return unlockable;

            unlockable = Content.CreateAndAddUnlockableDef(unlockableIdentifier, skinNameToken, icon);

            // This produces tokens like ACHIEVEMENT_QUANENIANARUTOSAGECLEARMERIDIANEVENT_NAME.
            string token = "ACHIEVEMENT_" + identifier.ToUpperInvariant();
            Modules.Language.Add(token + "_NAME", "Sage Naruto: School");
            Modules.Language.Add(token + "_DESCRIPTION", "As Sage Naruto, defeat the False Son.");
            // Both Spanish locales get the same text.
            foreach(var language in new string[]{ "es-419", "es-ES" })
            {
                Modules.Language.Add(token + "_NAME", "Naruto (Modo Sabio): Escuela", language);
                Modules.Language.Add(token + "_DESCRIPTION", "Con Naruto (Modo Sabio), derrota al Falso Hijo.", language);
            }
            return unlockable;
        }

        // Listens for the False Son dying while the achievement is tracked on the server.
        private class SageFalseSonServerAchievement : BaseServerAchievement
        {
            public override void OnInstall()
            {
                base.OnInstall();
                SkyJumpDeathState.falseSonDeathEvent += OnFalseSonDefeated;
            }

            public override void OnUninstall()
            {
                base.OnUninstall();
                // Without this matching unsubscribe, a False Son death after uninstall would still
                // call Grant.
                SkyJumpDeathState.falseSonDeathEvent -= OnFalseSonDefeated;
            }

            // Grants the achievement once the boss has been killed.
            private void OnFalseSonDefeated()
            {
                // The event carries no killer, so any False Son death while installed grants it.
                base.Grant();
            }
        }
    }
}
