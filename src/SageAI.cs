/*
 * Builds the AI master for the body and gives it five skill drivers, added in the order the AI
 * checks them. The first driver whose range and readiness hold is used, and the unbounded Chase
 * catches the rest.
 */
using NarutoSageMod.Modules;
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage
{
    /// <summary>The master that plays the Sage when no player does: the Rasen-Shuriken from afar, the Big Ball dash up close, the catapult, the kumite, and the chase.</summary>
    public static class SageAI
    {
        public static void Init(GameObject bodyPrefab, string masterName)
        {
            GameObject master = Prefabs.CreateBlankMasterPrefab(bodyPrefab, masterName);
            // At 30 units only this range fits, so when the skill is on cooldown the AI falls
            // through to Chase.
            Driver(master, "Rasen-Shuriken", SkillSlot.Special, 20f, 60f, AISkillDriver.MovementType.Stop);
            Driver(master, "Big Ball dash", SkillSlot.Secondary, 0f, 12f, AISkillDriver.MovementType.ChaseMoveTarget);
            Driver(master, "Clone Catapult", SkillSlot.Utility, 0f, 6f, AISkillDriver.MovementType.ChaseMoveTarget);
            Driver(master, "Frog Kumite", SkillSlot.Primary, 0f, 5f, AISkillDriver.MovementType.ChaseMoveTarget);
            Driver(master, "Chase", SkillSlot.None, 0f, float.PositiveInfinity, AISkillDriver.MovementType.ChaseMoveTarget);
        }

        static void Driver(GameObject master, string name, SkillSlot slot, float minDistance, float maxDistance, AISkillDriver.MovementType movement)
        {
            var driver = master.AddComponent<AISkillDriver>();
            driver.customName = name;
            driver.skillSlot = slot;
            // Only Chase, with no slot, runs without a ready skill.
            driver.requireSkillReady = slot != SkillSlot.None;
            driver.minDistance = minDistance;
            driver.maxDistance = maxDistance;
            driver.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            driver.movementType = movement;
            driver.aimType = AISkillDriver.AimType.AtMoveTarget;
        }
    }
}
