/*
 * Creates the two skill unlockables and their achievement texts, and defines the two achievements
 * that grant them. Each achievement turns server tracking on in OnBodyRequirementMet and off in
 * OnBodyRequirementBroken. Six Paths filters every character death through SageArtKill and grants
 * once six kills from one skill slot fall within two seconds of the chain's first kill. Myoboku
 * counts NaturalEnergy meditation charges in a static per-user tally, which is cleared when a
 * charge arrives in a different run.
 */
using NarutoSageMod.Modules;
using NarutoSageMod.Survivors.NarutoSage;
using NarutoSageMod.Survivors.NarutoSage.Components;
using NarutoSageMod.Survivors.NarutoSage.SkillStates;
using R2API;
using RoR2;
using RoR2.Achievements;
using RoR2.Audio;
using RoR2.ExpansionManagement;
using RoR2.Networking;
using RoR2.Projectile;
using RoR2.Skills;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Networking;
using static NarutoSageMod.Modules.Skills;

namespace NarutoSageMod.Survivors.NarutoSage
{
    internal static class SageSkillUnlocks
    {
        public static UnlockableDef odama, frogCall;

        public static void Init(Sprite odamaIcon, Sprite frogCallIcon)
        {
            // Each takes its achievement's unlockableIdentifier, since the achievement names its
            // reward by that string.
            odama = Content.CreateAndAddUnlockableDef(SageSixPathsAchievement.unlockableIdentifier, "QUANENIA_NARUTOSAGE_SPECIAL_ODAMA_NAME", odamaIcon);
            // The unlockable's identifier must equal the second string in the achievement's
            // RegisterAchievement attribute. Both read the same constant, so they change together.
            frogCall = Content.CreateAndAddUnlockableDef(SageMyobokuAchievement.unlockableIdentifier, "QUANENIA_NARUTOSAGE_UTILITY_FROGCALL_NAME", frogCallIcon);

            // Shared by both: the token names the achievement, not the skill.
            Texts(SageSixPathsAchievement.identifier, "Sage Naruto: The Six Paths",
                $"As Sage Naruto, kill {SageSixPathsAchievement.requirement} enemies with a single Sage Art.",
                "Naruto (Modo Sabio): Los Seis Caminos",
                $"Con Naruto (Modo Sabio), mata a {SageSixPathsAchievement.requirement} enemigos con una sola Arte Sabio.");
            // The requirement constants are interpolated, so a new count appears in all four
            // texts; for example, 20 gives "gather 20 charges".
            Texts(SageMyobokuAchievement.identifier, "Sage Naruto: Training on Mount Myoboku",
                $"As Sage Naruto, gather {SageMyobokuAchievement.requirement} charges of natural energy by meditating in a single run.",
                "Naruto (Modo Sabio): Entrenamiento en Myōboku",
                $"Con Naruto (Modo Sabio), reúne {SageMyobokuAchievement.requirement} cargas de energía natural meditando en una sola partida.");
        }

        private static readonly string[] spanish = { "es-419", "es-ES" };

        private static void Texts(string identifier, string name, string description, string spanishName, string spanishDescription)
        {
            // ToUpperInvariant keeps the token the same under any user culture. For example,
            // QuaneniaNarutoSageSixPaths gives ACHIEVEMENT_QUANENIANARUTOSAGESIXPATHS_NAME and
            // _DESCRIPTION.
            string token = "ACHIEVEMENT_" + identifier.ToUpperInvariant();
            // The calls without a culture argument carry the English strings; the loop then adds
            // the Spanish ones under each code in spanish.
            Modules.Language.Add(token + "_NAME", name);
            Modules.Language.Add(token + "_DESCRIPTION", description);
            foreach (string culture in spanish)
            {
                Modules.Language.Add(token + "_NAME", spanishName, culture);
                Modules.Language.Add(token + "_DESCRIPTION", spanishDescription, culture);
            }
        }

        /// <summary>
        /// Whether a kill belongs to the player's Sage Naruto and was dealt by a Sage Art,
        /// a Secondary or Special skill. Masterless victims and kills made while
        /// transformed do not count.
        /// </summary>
        public static bool SageArtKill(DamageReport report, NetworkUser user, out DamageSource source)
        {
            // Set before any check so that every false return leaves source at default, which is
            // zero.
            source = default;
            // The attacker's master has to be the same object as this user's master, so kills
            // credited to any other master are rejected. The Unity bool checks also reject
            // destroyed objects.
            if (report == null || !user || !report.attackerMaster || report.attackerMaster != user.master
                || !report.attackerBody || !report.victimBody
                || (report.victimBody.bodyFlags & CharacterBody.BodyFlags.Masterless) != 0
                || report.damageInfo == null)
                return false;
            // The body index is looked up by name on every call. A body that SixTailsContent
            // reports as transformed is rejected even when its index matches.
            if (report.attackerBody.bodyIndex != BodyCatalog.FindBodyIndex("NarutoSageBody")
                || SixTails.SixTailsContent.IsTransformed(report.attackerBody))
                return false;
            // A Sage Art is a Special or Secondary skill.
            DamageSource type = report.damageInfo.damageType.damageSource;
            // Special is tested first, so a source carrying both bits counts as Special; for
            // example, Special|Secondary gives source = Special.
            if ((type & DamageSource.Special) != 0)
                source = DamageSource.Special;
            else if ((type & DamageSource.Secondary) != 0)
                source = DamageSource.Secondary;
            else
                return false;
            return true;
        }
    }

    // SIX PATHS
    //
    // "As Sage Naruto, kill 6 enemies with a single Sage Art." The kills must come from the same
    // skill slot within a short window counted from the first kill.
    [RegisterAchievement(SageSixPathsAchievement.identifier, SageSixPathsAchievement.unlockableIdentifier, null, 3, typeof(SageSixPathsAchievement.ServerAchievement))]
    public class SageSixPathsAchievement : BaseAchievement
    {
        public const string identifier = "QuaneniaNarutoSageSixPaths";
        public const string unlockableIdentifier = "Skills.Quanenia.NarutoSage.Odama";

        /// <summary>
        /// Read both by the kill counter and by the text built in SageSkillUnlocks.Init.
        /// </summary>
        public const int requirement = 6;

        // seconds from the first kill of a chain
        private const float window = 2f;

        public override BodyIndex LookUpRequiredBodyIndex()
        {
            return BodyCatalog.FindBodyIndex("NarutoSageBody");
        }
        /// <summary>
        /// The base call runs first and tracking is turned on after it. On break the order is
        /// reversed: tracking goes off before the base call.
        /// </summary>
        public override void OnBodyRequirementMet()
        {
            base.OnBodyRequirementMet();
            base.SetServerTracked(true);
        }
        public override void OnBodyRequirementBroken()
        {
            base.SetServerTracked(false);
            base.OnBodyRequirementBroken();
        }

        private class ServerAchievement : BaseServerAchievement
        {
            /// <summary>
            /// Negative infinity makes the first qualifying kill always start a new chain, because
            /// Time.fixedTime minus it is infinite and exceeds the window.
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
                if (!SageSkillUnlocks.SageArtKill(report, base.networkUser, out DamageSource next))
                    return;
                // The window runs from the first kill, not the last. Kills at 10.0, 11.5 and 12.1
                // s reset on the third, since 2.1 exceeds 2, leaving kills at 1. A kill from the
                // other slot also resets the chain.
                if (next != source || Time.fixedTime - firstKill > SageSixPathsAchievement.window)
                {
                    source = next;
                    firstKill = Time.fixedTime;
                    kills = 0;
                }
                // Incrementing before the test makes the sixth kill grant, and a kill that reset
                // the chain counts as the first.
                if (++kills >= SageSixPathsAchievement.requirement)
                    Grant();
            }
        }
    }

    // Twenty charges of natural energy gathered by meditating, counted across the whole run.
    [RegisterAchievement(SageMyobokuAchievement.identifier, SageMyobokuAchievement.unlockableIdentifier, null, 3, typeof(SageMyobokuAchievement.ServerAchievement))]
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
            base.SetServerTracked(true);
        }
        public override void OnBodyRequirementBroken()
        {
            base.SetServerTracked(false);
            base.OnBodyRequirementBroken();
        }

        private class ServerAchievement : BaseServerAchievement
        {
            // per player, per run
            private static readonly Dictionary<NetworkUser, int> counts = new Dictionary<NetworkUser, int>();
            /// <summary>
            /// Static, like counts, so all ServerAchievement instances share it. A charge from any
            /// user in a new run clears every user's tally.
            /// </summary>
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
                // Only charges from the body whose master is this user's master count.
                if (!body || !base.networkUser || body.master != base.networkUser.master)
                    return;
                // Run.instance is compared by reference, so tallies from an earlier run are
                // cleared before the first charge of the next run is added.
                if (countedRun != Run.instance)
                {
                    countedRun = Run.instance;
                    counts.Clear();
                }
                // TryGetValue leaves n at 0 for a user not yet in the dictionary, so the first
                // charge stores 1. At 19, the next charge stores 20 and grants.
                counts.TryGetValue(base.networkUser, out int n);
                counts[base.networkUser] = ++n;
                if (n >= SageMyobokuAchievement.requirement)
                    Grant();
            }
        }
    }
}
