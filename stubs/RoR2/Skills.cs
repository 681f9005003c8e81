// Stand-in for the game's skills and input bank (not the game's code): skill defs, families, stock and cooldown, overrides, stepped skills, fired from the input bank.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using UnityEngine;

namespace RoR2
{
    public enum SkillSlot { None = -1, Primary, Secondary, Utility, Special }

    public interface ISkillState { GenericSkill activatorSkillSlot { get; set; } }

    public class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down, wasDown, hasPressBeenClaimed;
            public bool justPressed => down && !wasDown;
            public void PushState(bool newState) { hasPressBeenClaimed &= newState; wasDown = down; down = newState; }
        }
        public Vector3 moveVector;
        Vector3 _aim = Vector3.forward;
        public Vector3 aimDirection { get => _aim; set => _aim = value.sqrMagnitude > 0 ? value.normalized : Vector3.forward; }
        public Vector3 aimOrigin
        {
            get { var b = GetComponent<CharacterBody>(); return b ? b.aimOrigin : transform.position; }
        }
        public ButtonState skill1, skill2, skill3, skill4, jump, sprint;
        public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);
    }

    public class SkillLocator : MonoBehaviour
    {
        [Serializable]
        public struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken, skillDescriptionToken;
            public Sprite icon;
        }
        public GenericSkill primary, secondary, utility, special;
        public PassiveSkill passiveSkill;
        public GenericSkill GetSkill(SkillSlot s) => s == SkillSlot.Primary ? primary : s == SkillSlot.Secondary ? secondary : s == SkillSlot.Utility ? utility : s == SkillSlot.Special ? special : null;
        public SkillSlot FindSkillSlot(GenericSkill skill)
        {
            if (!skill) return SkillSlot.None;
            if (skill == primary) return SkillSlot.Primary;
            if (skill == secondary) return SkillSlot.Secondary;
            if (skill == utility) return SkillSlot.Utility;
            if (skill == special) return SkillSlot.Special;
            return SkillSlot.None;
        }
    }

    public class GenericSkill : MonoBehaviour
    {
        public enum SkillOverridePriority { Contextual }
        public string skillName;
        public bool hideInCharacterSelect;
        [SerializeField] Skills.SkillFamily _skillFamily;
        public Skills.SkillFamily skillFamily { get => _skillFamily; set => _skillFamily = value; }
        public Skills.SkillDef baseSkill { get; private set; }
        public Skills.SkillDef skillDef { get; private set; }
        public Skills.SkillDef.BaseSkillInstanceData skillInstanceData;
        readonly List<(object source, Skills.SkillDef def, SkillOverridePriority p)> overrides = new List<(object, Skills.SkillDef, SkillOverridePriority)>();
        public int stock;
        public float rechargeStopwatch;
        public CharacterBody characterBody => GetComponent<CharacterBody>();

        public int maxStock => skillDef ? skillDef.baseMaxStock : 1;
        public int rechargeStock => skillDef ? skillDef.rechargeStock : 1;
        public float baseRechargeInterval => skillDef ? skillDef.baseRechargeInterval : 0f;
        public float finalRechargeInterval => Mathf.Max(0.5f, baseRechargeInterval * cooldownScale - flatCooldownReduction);
        public float cooldownScale = 1f, flatCooldownReduction;
        public float cooldownRemaining => stock >= maxStock ? 0f : finalRechargeInterval - rechargeStopwatch;
        public bool mustKeyPress => skillDef && skillDef.mustKeyPress;
        public bool isCombatSkill => skillDef && skillDef.isCombatSkill;
        public string skillNameToken => skillDef ? skillDef.skillNameToken : null;
        public Sprite icon => skillDef ? skillDef.icon : null;

        void Awake()
        {
            // The variant index comes from choose, which picks the first variant unless something
            // replaces it, rather than from the player's loadout as in the game.
            var loadout = _skillFamily ? _skillFamily.variants.ElementAtOrDefault(Host_LoadoutChoice(this)).skillDef : null;
            SetBase(loadout ?? (_skillFamily ? _skillFamily.defaultSkillDef : null));
        }
        internal static Func<GenericSkill, int> choose = s => 0;
        static int Host_LoadoutChoice(GenericSkill s) => choose(s);

        void SetBase(Skills.SkillDef def)
        {
            baseSkill = def;
            Apply();
            stock = maxStock;
        }
        void Apply()
        {
            var next = overrides.Count > 0 ? overrides.OrderBy(o => o.p).Last().def : baseSkill;
            if (next == skillDef) return;
            skillDef?.OnUnassigned(this);
            skillDef = next;
            skillInstanceData = skillDef ? skillDef.OnAssigned(this) : null;
            if (skillDef && skillDef.fullRestockOnAssign) { stock = maxStock; rechargeStopwatch = 0; }
            else stock = Math.Min(stock, maxStock);
        }

        public void SetSkillOverride(object source, Skills.SkillDef def, SkillOverridePriority priority)
        {
            if (overrides.Any(o => o.source == source && o.def == def && o.p == priority)) return;
            overrides.Add((source, def, priority));
            Apply();
        }
        public void UnsetSkillOverride(object source, Skills.SkillDef def, SkillOverridePriority priority)
        {
            overrides.RemoveAll(o => o.source == source && o.def == def && o.p == priority);
            Apply();
        }

        public bool IsReady() => skillDef && skillDef.IsReady(this);
        public bool CanExecute() => skillDef && skillDef.CanExecute(this);
        public bool ExecuteIfReady()
        {
            if (!CanExecute()) return false;
            skillDef.OnExecute(this);
            return true;
        }
        public void DeductStock(int n) { stock = Math.Max(0, stock - n); }
        public void RunRecharge(float dt)
        {
            if (stock >= maxStock) { rechargeStopwatch = 0; return; }
            rechargeStopwatch += dt;
            if (rechargeStopwatch >= finalRechargeInterval)
            {
                rechargeStopwatch -= finalRechargeInterval;
                stock = Math.Min(maxStock, stock + rechargeStock);
            }
        }
        void FixedUpdate()
        {
            if (skillDef) skillDef.OnFixedUpdate(this, Time.fixedDeltaTime);
        }
        internal void OnExecuted() { var b = characterBody; if (b) b.OnSkillActivated(this); }
    }

    public static class ViewablesCatalog
    {
        /// <summary>
        /// The constructor keeps none of its arguments, so no name or parent is recorded, unlike
        /// the game's node.
        /// </summary>
        public class Node { public Node(string name, bool isFolder, Node parent = null) { } }
    }
}

namespace RoR2.Skills
{
    public class SkillFamily : ScriptableObject
    {
        [Serializable]
        public struct Variant
        {
            public SkillDef skillDef;
            public UnlockableDef unlockableDef;
            public ViewablesCatalog.Node viewableNode;
        }
        public Variant[] variants = new Variant[0];
        public uint defaultVariantIndex;
        public SkillDef defaultSkillDef => variants.Length > defaultVariantIndex ? variants[defaultVariantIndex].skillDef : null;
    }

    public class SkillDef : ScriptableObject
    {
        public class BaseSkillInstanceData { }
        public string skillName, skillNameToken, skillDescriptionToken;
        public string[] keywordTokens = new string[0];
        public Sprite icon;
        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        public InterruptPriority interruptPriority = InterruptPriority.Any;
        public float baseRechargeInterval = 1f;
        public int baseMaxStock = 1, rechargeStock = 1, requiredStock = 1, stockToConsume = 1;
        /// <summary>
        /// No code in this file reads dontAllowPastMaxStocks, beginSkillCooldownOnSkillEnd,
        /// canceledFromSprinting or forceSprintDuringState, so they change nothing here. The game's
        /// skills act on them.
        /// </summary>
        public bool resetCooldownTimerOnUse, fullRestockOnAssign = true, dontAllowPastMaxStocks, beginSkillCooldownOnSkillEnd;
        public bool isCombatSkill = true, canceledFromSprinting, cancelSprintingOnActivation = true, forceSprintDuringState, mustKeyPress;

        public virtual BaseSkillInstanceData OnAssigned(GenericSkill skillSlot) => null;
        public virtual void OnUnassigned(GenericSkill skillSlot) { }
        public virtual bool IsReady(GenericSkill skillSlot) => skillSlot.stock >= requiredStock;
        public virtual bool CanExecute(GenericSkill skillSlot)
        {
            if (!IsReady(skillSlot)) return false;
            var machine = EntityStateMachine.FindByCustomName(skillSlot.gameObject, activationStateMachineName);
            return machine && machine.CanInterruptState(interruptPriority);
        }
        protected virtual EntityState InstantiateNextState(GenericSkill skillSlot)
        {
            var s = activationState.Instantiate();
            if (s is ISkillState ss) ss.activatorSkillSlot = skillSlot;
            return s;
        }
        public virtual void OnExecute(GenericSkill skillSlot)
        {
            var machine = EntityStateMachine.FindByCustomName(skillSlot.gameObject, activationStateMachineName);
            if (!machine || !machine.SetInterruptState(InstantiateNextState(skillSlot), interruptPriority)) return;
            if (cancelSprintingOnActivation && skillSlot.characterBody) skillSlot.characterBody.isSprinting = false;
            skillSlot.DeductStock(stockToConsume);
            if (resetCooldownTimerOnUse) skillSlot.rechargeStopwatch = 0f;
            skillSlot.OnExecuted();
        }
        public virtual void OnFixedUpdate(GenericSkill skillSlot, float deltaTime) => skillSlot.RunRecharge(deltaTime);
    }

    public class SteppedSkillDef : SkillDef
    {
        public interface IStepSetter { void SetStep(int i); }
        public class InstanceData : BaseSkillInstanceData { public int step; public float timeSinceLastExecute; }
        public int stepCount = 2;
        public float stepGraceDuration = 0.1f;
        public override BaseSkillInstanceData OnAssigned(GenericSkill skillSlot) => new InstanceData();
        protected override EntityState InstantiateNextState(GenericSkill skillSlot)
        {
            var s = base.InstantiateNextState(skillSlot);
            if (s is IStepSetter setter && skillSlot.skillInstanceData is InstanceData d) setter.SetStep(d.step);
            return s;
        }
        public override void OnExecute(GenericSkill skillSlot)
        {
            base.OnExecute(skillSlot);
            if (skillSlot.skillInstanceData is InstanceData d)
            {
                d.step = (d.step + 1) % Math.Max(1, stepCount);
                d.timeSinceLastExecute = 0f;
            }
        }
        public override void OnFixedUpdate(GenericSkill skillSlot, float deltaTime)
        {
            base.OnFixedUpdate(skillSlot, deltaTime);
            if (!(skillSlot.skillInstanceData is InstanceData d)) return;
            var machine = EntityStateMachine.FindByCustomName(skillSlot.gameObject, activationStateMachineName);
            if (machine && machine.state != null && machine.state.GetType() == activationState.stateType) return;
            d.timeSinceLastExecute += deltaTime;
            if (d.timeSinceLastExecute > stepGraceDuration) d.step = 0;
        }
    }
}
