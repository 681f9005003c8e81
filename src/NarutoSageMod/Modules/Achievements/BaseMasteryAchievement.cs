/*
 * Grants the achievement at a client's game over when the run ended in a win or in the
 * obliteration ending, on a difficulty whose scaling value is at least the required coefficient.
 * The game-over handler is subscribed only while the body requirement holds and is removed when
 * the requirement breaks.
 */
using RoR2;
using RoR2.Achievements;

namespace NarutoSageMod.Modules.Achievements
{
    /// <summary>Won or obliterated, on the required body, at the required difficulty or harder.</summary>
    public abstract class BaseMasteryAchievement : BaseAchievement
    {
        public abstract string RequiredCharacterBody { get; }
        public abstract float RequiredDifficultyCoefficient { get; }

        public override BodyIndex LookUpRequiredBodyIndex() => BodyCatalog.FindBodyIndex(RequiredCharacterBody);

        public override void OnBodyRequirementMet()
        {
            base.OnBodyRequirementMet();
            Run.onClientGameOverGlobal += OnClientGameOverGlobal;
        }

        public override void OnBodyRequirementBroken()
        {
            Run.onClientGameOverGlobal -= OnClientGameOverGlobal;
            base.OnBodyRequirementBroken();
        }

        void OnClientGameOverGlobal(Run run, RunReport runReport)
        {
            // A report with no ending grants nothing.
            if (!runReport.gameEnding) return;
            bool cleared = runReport.gameEnding.isWin || runReport.gameEnding.cachedName == "ObliterationEnding";
            DifficultyDef difficulty = DifficultyCatalog.GetDifficultyDef(runReport.difficulty);
            if (cleared && difficulty != null && difficulty.scalingValue >= RequiredDifficultyCoefficient) Grant();
        }
    }
}
