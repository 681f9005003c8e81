using System.Collections.Generic;
using NarutoSageMod.Modules;
using NarutoSageMod.Survivors.NarutoSage.Components;
using NarutoSageMod.Survivors.NarutoSage.SixTails;
using R2API;
using RoR2;
using RoR2.Achievements;
using RoR2.Skills;
using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage
{
    /// <summary>
    /// Registers the two skill unlockables and the achievement texts that describe how to earn
    /// them.
    /// </summary>
    internal static class SageSkillUnlocks
    {
        public static UnlockableDef odama;
        public static UnlockableDef frogCall;

        public static void Init(Sprite odamaIcon, Sprite frogCallIcon)
        {
            // The identifier strings must match the unlockableIdentifier constants on the
            // achievement classes, or the achievement grants an unlock that does not exist.
            odama = Content.CreateAndAddUnlockbleDef("Skills.Quanenia.NarutoSage.Odama",
                "QUANENIA_NARUTOSAGE_SPECIAL_ODAMA_NAME", odamaIcon);
            frogCall = Content.CreateAndAddUnlockbleDef("Skills.Quanenia.NarutoSage.FrogCall",
                "QUANENIA_NARUTOSAGE_UTILITY_FROGCALL_NAME", frogCallIcon);

            // The first argument must equal the achievement's identifier constant, because it
            // builds the ACHIEVEMENT_<ID>_NAME and _DESCRIPTION keys the game looks up.
            Texts("QuaneniaNarutoSageSixPaths", "Sage Naruto: The Six Paths",
                string.Format("As Sage Naruto, kill {0} enemies with a single Sage Art.", SageSixPathsAchievement.requirement),
                "Naruto (Modo Sabio): Los Seis Caminos",
                string.Format("Con Naruto (Modo Sabio), mata a {0} enemigos con una sola Arte Sabio.", SageSixPathsAchievement.requirement));
            Texts("QuaneniaNarutoSageMyoboku", "Sage Naruto: Training on Mount Myoboku",
                string.Format("As Sage Naruto, gather {0} charges of natural energy by meditating in a single run.", SageMyobokuAchievement.requirement),
                "Naruto (Modo Sabio): Entrenamiento en Myōboku",
                string.Format("Con Naruto (Modo Sabio), reúne {0} cargas de energía natural meditando en una sola partida.", SageMyobokuAchievement.requirement));
        }

        /// <summary>
        /// Adds English text under the default language and the same Spanish text under both Latin
        /// American and European Spanish.
        /// </summary>
        private static void Texts(string identifier, string name, string description, string spanishName, string spanishDescription)
        {
            // ToUpperInvariant keeps the key the same on any system culture, for example
            // "QuaneniaNarutoSageSixPaths" becomes "ACHIEVEMENT_QUANENIANARUTOSAGESIXPATHS".
            string key = "ACHIEVEMENT_" + identifier.ToUpperInvariant();
            Modules.Language.Add(key + "_NAME", name);
            Modules.Language.Add(key + "_DESCRIPTION", description);
            foreach (string language in new[] { "es-419", "es-ES" })
            {
                Modules.Language.Add(key + "_NAME", spanishName, language);
                Modules.Language.Add(key + "_DESCRIPTION", spanishDescription, language);
            }
        }

        /// <summary>
        /// Returns true only when this user's own Sage body, not transformed, kills a
        /// non-masterless victim with a special or secondary skill; source names which one.
        /// </summary>
        public static bool SageArtKill(DamageReport report, NetworkUser user, out DamageSource source)
        {
            source = DamageSource.NoneSpecified;
            // Masterless victims are excluded so that kills without a master do not count toward
            // the achievement.
            if (report == null || !user || !report.attackerMaster || report.attackerMaster != user.master || !report.attackerBody || !report.victimBody || (report.victimBody.bodyFlags & CharacterBody.BodyFlags.Masterless) != 0 || report.damageInfo == null)
            {
                return false;
            }

            // Kills made while transformed by the Six Tails form do not count, even though the
            // body index still matches.
            if (report.attackerBody.bodyIndex != BodyCatalog.FindBodyIndex("NarutoSageBody") || SixTailsContent.IsTransformed(report.attackerBody))
            {
                return false;
            }

            // Special is checked before Secondary, so damage flagged as both is counted as
            // Special.
            DamageSource damageSource = report.damageInfo.damageType.damageSource;
            if ((damageSource & DamageSource.Special) != DamageSource.NoneSpecified)
            {
                source = DamageSource.Special;
            }
            else if ((damageSource & DamageSource.Secondary) != DamageSource.NoneSpecified)
            {
                source = DamageSource.Secondary;
            }
            return source != DamageSource.NoneSpecified;
        }
    }

    /// <summary>
    /// The server tracker runs only while the local user plays the required body.
    /// </summary>
    [RegisterAchievement(identifier, unlockableIdentifier, null, 3, typeof(ServerAchievement))]
    public class SageSixPathsAchievement : BaseAchievement
    {
        public const string identifier = "QuaneniaNarutoSageSixPaths";
        public const string unlockableIdentifier = "Skills.Quanenia.NarutoSage.Odama";
        public const int requirement = 6;
        /// <summary>
        /// Seconds allowed between the first kill of a streak and the last one that still counts.
        /// </summary>
        private const float window = 2f;

        public override BodyIndex LookUpRequiredBodyIndex()
        {
            return BodyCatalog.FindBodyIndex("NarutoSageBody");
        }

        public override void OnBodyRequirementMet()
        {
            base.OnBodyRequirementMet();
            // Tracking is switched on after the base call and off before it, so the server tracker
            // only exists while the body requirement holds.
            SetServerTracked(true);
        }

        public override void OnBodyRequirementBroken()
        {
            SetServerTracked(false);
            base.OnBodyRequirementBroken();
        }

        private class ServerAchievement : BaseServerAchievement
        {
            /// <summary>
            /// Negative infinity makes the first qualifying kill always start a new streak.
            /// </summary>
            private float firstKill = float.NegativeInfinity;
            private DamageSource source;
            private int kills;

            public override void OnInstall()
            {
                base.OnInstall();
                GlobalEventManager.onCharacterDeathGlobal += OnCharacterDeath;
            }

            public override void OnUninstall()
            {
                GlobalEventManager.onCharacterDeathGlobal -= OnCharacterDeath;
                base.OnUninstall();
            }

            private void OnCharacterDeath(DamageReport report)
            {
                if (!SageSkillUnlocks.SageArtKill(report, base.networkUser, out DamageSource killSource))
                {
                    return;
                }

                // A kill from the other skill, or one more than two seconds after the streak
                // began, restarts the count at this kill. The window is measured from the first
                // kill, not the latest. For example, kills at 0.0 s and 2.1 s count as two
                // separate streaks.
                if (killSource != source || Time.fixedTime - firstKill > window)
                {
                    source = killSource;
                    firstKill = Time.fixedTime;
                    kills = 0;
                }
                // Six kills with the same skill within the window grant the achievement. Later
                // kills keep calling Grant.
                if (++kills >= requirement)
                {
                    Grant();
                }
            }
        }
    }

    [RegisterAchievement(identifier, unlockableIdentifier, null, 3, typeof(ServerAchievement))]
    public class SageMyobokuAchievement : BaseAchievement
    {
        public const string identifier = "QuaneniaNarutoSageMyoboku";
        public const string unlockableIdentifier = "Skills.Quanenia.NarutoSage.FrogCall";
        public const int requirement = 20;

        public override BodyIndex LookUpRequiredBodyIndex()
        {
            return BodyCatalog.FindBodyIndex("NarutoSageBody");
        }

        public override void OnBodyRequirementMet()
        {
            base.OnBodyRequirementMet();
            SetServerTracked(true);
        }

        public override void OnBodyRequirementBroken()
        {
            SetServerTracked(false);
            base.OnBodyRequirementBroken();
        }

        private class ServerAchievement : BaseServerAchievement
        {
            /// <summary>
            /// Static, so counts survive reinstalls within a run, such as respawns or body changes.
            /// They are keyed per user because every user's tracker shares this table.
            /// </summary>
            private static readonly Dictionary<NetworkUser, int> counts = new Dictionary<NetworkUser, int>();
            private static Run countedRun;

            public override void OnInstall()
            {
                base.OnInstall();
                NaturalEnergy.onMeditationCharge += OnMeditationCharge;
            }

            public override void OnUninstall()
            {
                NaturalEnergy.onMeditationCharge -= OnMeditationCharge;
                base.OnUninstall();
            }

            private void OnMeditationCharge(CharacterBody body)
            {
                if (!body || !base.networkUser || body.master != base.networkUser.master)
                {
                    return;
                }
                // A new Run instance clears every user's count, so charges only add up within a
                // single run.
                if (countedRun != Run.instance)
                {
                    countedRun = Run.instance;
                    counts.Clear();
                }
                // A missing user leaves count at 0, so the first charge stores 1.
                counts.TryGetValue(base.networkUser, out int count);
                counts[base.networkUser] = ++count;
                // Grant keeps being called for every charge after the twentieth.
                if (count >= requirement)
                {
                    Grant();
                }
            }
        }
    }
}
