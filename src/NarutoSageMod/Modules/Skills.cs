/*
 * Gives a body its skill slots and what fills them. Each slot is a GenericSkill with a new, empty
 * SkillFamily that is registered at once. Skill defs are built from SkillDefInfo and registered,
 * and variants are appended to a family in call order. The calls go in this order: clear the
 * inherited slots, create each slot, then add skills, since the AddXSkills helpers read the family
 * through the SkillLocator, and lastly unlockables, which pair with variants by index.
 * SlotSteppedSkillDef keeps combo step data per slot and per def.
 */
using System;
using System.Linq;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace NarutoSageMod.Modules
{
    /// <summary>Skill slots, families and defs on a body.</summary>
    internal static class Skills
    {
        /// <summary>
        /// Includes child objects, so every inherited slot goes; the SkillLocator's fields are
        /// refilled only by the SkillSlot overload below.
        /// </summary>
        internal static void ClearGenericSkills(GameObject targetPrefab)
        {
            foreach (GenericSkill obj in targetPrefab.GetComponentsInChildren<GenericSkill>()) UnityEngine.Object.DestroyImmediate(obj);
        }

        internal static GenericSkill CreateGenericSkillWithSkillFamily(GameObject targetPrefab, SkillSlot skillSlot, bool hidden = false)
        {
            SkillLocator skillLocator = targetPrefab.GetComponent<SkillLocator>();
            // The enum name becomes the family name, so SkillSlot.Primary on a prefab named
            // "XBody" makes "XBodyPrimaryFamily".
            GenericSkill skill = CreateGenericSkillWithSkillFamily(targetPrefab, skillSlot.ToString(), hidden);
            // Any other slot value, such as None, creates the skill but binds it to no
            // SkillLocator field.
            switch (skillSlot)
            {
                case SkillSlot.Primary: skillLocator.primary = skill; break;
                case SkillSlot.Secondary: skillLocator.secondary = skill; break;
                case SkillSlot.Utility: skillLocator.utility = skill; break;
                case SkillSlot.Special: skillLocator.special = skill; break;
            }
            return skill;
        }

        internal static GenericSkill CreateGenericSkillWithSkillFamily(GameObject targetPrefab, string familyName, bool hidden = false)
        {
            GenericSkill skill = targetPrefab.AddComponent<GenericSkill>();
            skill.skillName = familyName;
            skill.hideInCharacterSelect = hidden;
            SkillFamily newFamily = ScriptableObject.CreateInstance<SkillFamily>();
            newFamily.name = targetPrefab.name + familyName + "Family";
            // The family starts with no variants and is registered before any are added.
            newFamily.variants = new SkillFamily.Variant[0];
            skill.skillFamily = newFamily;
            Content.AddSkillFamily(newFamily);
            return skill;
        }

        internal static void AddSkillToFamily(SkillFamily skillFamily, SkillDef skillDef, UnlockableDef unlockableDef = null)
        {
            // Grows the array by one and writes the new variant last, so variants keep the order
            // of the calls; AddUnlockablesToFamily relies on that order.
            Array.Resize(ref skillFamily.variants, skillFamily.variants.Length + 1);
            skillFamily.variants[skillFamily.variants.Length - 1] = new SkillFamily.Variant
            {
                skillDef = skillDef,
                unlockableDef = unlockableDef,
                viewableNode = new ViewablesCatalog.Node(skillDef.skillNameToken, false, null)
            };
        }

        internal static void AddSkillsToFamily(SkillFamily skillFamily, params SkillDef[] skillDefs)
        {
            foreach (SkillDef skillDef in skillDefs) AddSkillToFamily(skillFamily, skillDef);
        }

        /// <summary>
        /// These need the slot created first, since they read the family through the SkillLocator
        /// field it sets.
        /// </summary>
        internal static void AddPrimarySkills(GameObject targetPrefab, params SkillDef[] skillDefs) => AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().primary.skillFamily, skillDefs);
        internal static void AddSecondarySkills(GameObject targetPrefab, params SkillDef[] skillDefs) => AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().secondary.skillFamily, skillDefs);
        internal static void AddUtilitySkills(GameObject targetPrefab, params SkillDef[] skillDefs) => AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().utility.skillFamily, skillDefs);
        internal static void AddSpecialSkills(GameObject targetPrefab, params SkillDef[] skillDefs) => AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().special.skillFamily, skillDefs);

        /// <summary>The i-th unlockable locks the family's i-th variant; null leaves it open.</summary>
        internal static void AddUnlockablesToFamily(SkillFamily skillFamily, params UnlockableDef[] unlockableDefs)
        {
            // Runs to the shorter length: with three variants and two unlockables, the first two
            // get them and the third keeps its own; extra unlockables are ignored.
            for (int i = 0; i < Math.Min(unlockableDefs.Length, skillFamily.variants.Length); i++)
                skillFamily.variants[i].unlockableDef = unlockableDefs[i];
        }

        internal static SkillDef CreateSkillDef(SkillDefInfo skillDefInfo) => CreateSkillDef<SkillDef>(skillDefInfo);

        internal static T CreateSkillDef<T>(SkillDefInfo skillDefInfo) where T : SkillDef
        {
            T skillDef = ScriptableObject.CreateInstance<T>();
            skillDef.skillName = skillDefInfo.skillName;
            // The asset name is set to the skill name too.
            skillDef.name = skillDefInfo.skillName;
            skillDef.skillNameToken = skillDefInfo.skillNameToken;
            skillDef.skillDescriptionToken = skillDefInfo.skillDescriptionToken;
            skillDef.icon = skillDefInfo.skillIcon;
            skillDef.activationState = skillDefInfo.activationState;
            skillDef.activationStateMachineName = skillDefInfo.activationStateMachineName;
            skillDef.interruptPriority = skillDefInfo.interruptPriority;
            skillDef.baseRechargeInterval = skillDefInfo.baseRechargeInterval;
            skillDef.baseMaxStock = skillDefInfo.baseMaxStock;
            skillDef.rechargeStock = skillDefInfo.rechargeStock;
            skillDef.requiredStock = skillDefInfo.requiredStock;
            skillDef.stockToConsume = skillDefInfo.stockToConsume;
            skillDef.resetCooldownTimerOnUse = skillDefInfo.resetCooldownTimerOnUse;
            skillDef.fullRestockOnAssign = skillDefInfo.fullRestockOnAssign;
            skillDef.dontAllowPastMaxStocks = skillDefInfo.dontAllowPastMaxStocks;
            skillDef.beginSkillCooldownOnSkillEnd = skillDefInfo.beginSkillCooldownOnSkillEnd;
            skillDef.mustKeyPress = skillDefInfo.mustKeyPress;
            skillDef.isCombatSkill = skillDefInfo.isCombatSkill;
            skillDef.canceledFromSprinting = skillDefInfo.canceledFromSprinting;
            skillDef.cancelSprintingOnActivation = skillDefInfo.cancelSprintingOnActivation;
            skillDef.forceSprintDuringState = skillDefInfo.forceSprintDuringState;
            // The same array object is stored, not a copy.
            skillDef.keywordTokens = skillDefInfo.keywordTokens;
            // Every def built here is registered with the content before it is returned.
            Content.AddSkillDef(skillDef);
            return skillDef;
        }
    }

    /// <summary>What a skill def is made of, with the game's usual defaults.</summary>
    internal class SkillDefInfo
    {
        public string skillName, skillNameToken, skillDescriptionToken;
        /// <summary>
        /// Starts empty rather than null.
        /// </summary>
        public string[] keywordTokens = new string[0];
        public Sprite skillIcon;
        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        public InterruptPriority interruptPriority;
        public float baseRechargeInterval;
        /// <summary>
        /// Holds, recharges, needs and spends one stock unless set otherwise.
        /// </summary>
        public int baseMaxStock = 1, rechargeStock = 1, requiredStock = 1, stockToConsume = 1;
        public bool resetCooldownTimerOnUse, fullRestockOnAssign = true, dontAllowPastMaxStocks, beginSkillCooldownOnSkillEnd, mustKeyPress;
        public bool isCombatSkill = true, canceledFromSprinting, cancelSprintingOnActivation = true, forceSprintDuringState;

        /// <summary>
        /// Keeps every field default above.
        /// </summary>
        public SkillDefInfo() { }

        /// <summary>A primary-style skill: no cooldown or stock, interruptible; an agile one does not stop the sprint.</summary>
        public SkillDefInfo(string skillName, string skillNameToken, string skillDescriptionToken, Sprite skillIcon,
            SerializableEntityStateType activationState, string activationStateMachineName, bool agile)
        {
            this.skillName = skillName;
            this.skillNameToken = skillNameToken;
            this.skillDescriptionToken = skillDescriptionToken;
            this.skillIcon = skillIcon;
            this.activationState = activationState;
            this.activationStateMachineName = activationStateMachineName;
            interruptPriority = InterruptPriority.Any;
            baseRechargeInterval = 0f;
            // Needing and spending no stock, with no recharge interval, lets the skill fire on
            // every press without waiting; max and recharge stock stay at 1.
            requiredStock = 0;
            stockToConsume = 0;
            // Non-agile skills stop the sprint and keep the empty keyword list; agile ones keep
            // sprinting and get the KEYWORD_AGILE token.
            cancelSprintingOnActivation = !agile;
            if (agile) keywordTokens = new[] { "KEYWORD_AGILE" };
        }
    }

    /// <summary>A stepped skill whose step is kept per slot: a form that swaps the slot's skill and gives it back leaves each combo where it was.</summary>
    public class SlotSteppedSkillDef : SteppedSkillDef
    {
        /// <summary>
        /// Keyed weakly on the slot, so an entry lasts only as long as its GenericSkill. The inner
        /// dictionary holds one InstanceData per def, so two stepped defs on one slot keep separate
        /// steps.
        /// </summary>
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<GenericSkill, System.Collections.Generic.Dictionary<SkillDef, InstanceData>> steps =
            new System.Runtime.CompilerServices.ConditionalWeakTable<GenericSkill, System.Collections.Generic.Dictionary<SkillDef, InstanceData>>();

        public override BaseSkillInstanceData OnAssigned(GenericSkill skillSlot)
        {
            // The first assignment to a slot makes its dictionary.
            var kept = steps.GetValue(skillSlot, _ => new System.Collections.Generic.Dictionary<SkillDef, InstanceData>());
            // A def assigned again to the same slot gets back the same InstanceData, step
            // included, instead of new data.
            if (!kept.TryGetValue(this, out var data)) kept[this] = data = new InstanceData();
            return data;
        }
    }
}
