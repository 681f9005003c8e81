/*
 * Builds a survivor's prefabs in steps the caller chains. CreateBodyPrefab clones one of the
 * game's bodies and puts the bundle's model under it. SetupCharacterModel then reads that model
 * back through the ModelLocator to bind renderers and add the single hurtbox, and
 * CreateDisplayPrefab makes the lobby copy from the same renderer list. State machines are rebuilt
 * by ClearEntityStateMachines followed by the two add methods, which append to the arrays the
 * clear leaves empty. CreateBlankMasterPrefab gives the body an AI master with no drivers of its
 * own.
 */
using System;
using System.Linq;
using EntityStates;
using R2API;
using RoR2;
using UnityEngine;

namespace NarutoSageMod.Modules
{
    /// <summary>Builds the body, model, display and master prefabs from the game's and the bundle's objects.</summary>
    internal static class Prefabs
    {
        /// <summary>A copy of the game's body to clone, renamed, with the bundle's model in place of its own and the stats set.</summary>
        internal static GameObject CreateBodyPrefab(string bodyName, GameObject model, BodyInfo bodyInfo)
        {
            // The path is built from the clone name, so the default "Commando" loads
            // "Prefabs/CharacterBodies/CommandoBody".
            GameObject bodyToClone = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/" + bodyInfo.bodyNameToClone + "Body");
            if (!bodyToClone)
            {
                Log.Error(bodyInfo.bodyNameToClone + "Body is not a valid body, character creation failed");
                // A bad name gives null, and each later step that takes the body prefab needs a
                // real one.
                return null;
            }
            // The true flag registers the clone for networking, as a body needs; the display copy
            // below passes false.
            GameObject newBodyPrefab = PrefabAPI.InstantiateClone(bodyToClone, bodyName, true);

            ModelLocator modelLocator = newBodyPrefab.GetComponent<ModelLocator>();
            Transform modelBase = modelLocator.modelBaseTransform;
            // The cloned body's own model is removed at once, so only the bundle's model remains
            // under it.
            if (modelLocator.modelTransform) UnityEngine.Object.DestroyImmediate(modelLocator.modelTransform.gameObject);
            if (model)
            {
                // The copy goes under the model base if the clone has one, else straight under the
                // body's root.
                model = UnityEngine.Object.Instantiate(model, modelBase ? modelBase : newBodyPrefab.transform);
                // Unity names copies "name(Clone)"; stripping the suffix turns "mdlX(Clone)" back
                // into "mdlX".
                model.name = model.name.Replace("(Clone)", "");
                // SetupCharacterModel finds the model only through this field, so it needs a model
                // passed here.
                modelLocator.modelTransform = model.transform;
            }

            CharacterBody bodyComponent = newBodyPrefab.GetComponent<CharacterBody>();
            bodyComponent.baseNameToken = bodyInfo.bodyNameToken;
            bodyComponent.subtitleNameToken = bodyInfo.subtitleNameToken;
            bodyComponent.portraitIcon = bodyInfo.characterPortrait;
            bodyComponent.bodyColor = bodyInfo.bodyColor;
            // The level fields take the per-level growth values; the BodyInfo defaults give 100
            // base health with 30 growth.
            bodyComponent.baseMaxHealth = bodyInfo.maxHealth;
            bodyComponent.levelMaxHealth = bodyInfo.healthGrowth;
            bodyComponent.baseRegen = bodyInfo.healthRegen;
            bodyComponent.levelRegen = bodyInfo.regenGrowth;
            bodyComponent.baseArmor = bodyInfo.armor;
            bodyComponent.levelArmor = bodyInfo.armorGrowth;
            bodyComponent.baseDamage = bodyInfo.damage;
            bodyComponent.levelDamage = bodyInfo.damageGrowth;
            bodyComponent.baseAttackSpeed = bodyInfo.attackSpeed;
            bodyComponent.baseCrit = bodyInfo.crit;
            bodyComponent.baseMoveSpeed = bodyInfo.moveSpeed;
            bodyComponent.baseJumpPower = bodyInfo.jumpPower;
            bodyComponent.baseJumpCount = bodyInfo.jumpCount;
            // Stays null when BodyInfo sets no pod.
            bodyComponent.preferredPodPrefab = bodyInfo.podPrefab;
            return newBodyPrefab;
        }

        /// <summary>The model's CharacterModel, its renderers bound to the given materials, and its hurtbox.</summary>
        internal static CharacterModel SetupCharacterModel(GameObject bodyPrefab, CustomRendererInfo[] customInfos)
        {
            ModelLocator modelLocator = bodyPrefab.GetComponent<ModelLocator>();
            GameObject model = modelLocator.modelTransform.gameObject;
            // An existing CharacterModel, ChildLocator or Animator on the model is kept; only
            // missing ones are added.
            CharacterModel characterModel = model.GetComponent<CharacterModel>() ?? model.AddComponent<CharacterModel>();
            characterModel.body = bodyPrefab.GetComponent<CharacterBody>();
            ChildLocator childLocator = model.GetComponent<ChildLocator>() ?? model.AddComponent<ChildLocator>();
            if (!model.GetComponent<Animator>()) model.AddComponent<Animator>();
            // Yields one RendererInfo per entry, in the order given, so indexes here match indexes
            // in customInfos. A missing child still yields an entry, with a null renderer and a
            // logged error.
            characterModel.baseRendererInfos = customInfos.Select(info =>
            {
                Transform child = childLocator.FindChild(info.childName);
                // A child found without a Renderer gets a SkinnedMeshRenderer added.
                Renderer renderer = child ? child.GetComponent<Renderer>() ?? child.gameObject.AddComponent<SkinnedMeshRenderer>() : null;
                if (!renderer) Log.Error("no renderer " + info.childName + " on " + model.name);
                // A null material leaves the renderer's own material in place, while
                // defaultMaterial is recorded as null.
                if (renderer && info.material) renderer.sharedMaterial = info.material;
                return new CharacterModel.RendererInfo { renderer = renderer, defaultMaterial = info.material };
            }).ToArray();
            SetupHurtBoxes(bodyPrefab, model, childLocator);
            return characterModel;
        }

        static void SetupHurtBoxes(GameObject bodyPrefab, GameObject model, ChildLocator childLocator)
        {
            // The group is added even when the hurtbox child is missing, and then stays empty.
            HurtBoxGroup hurtBoxGroup = model.AddComponent<HurtBoxGroup>();
            Transform main = childLocator.FindChild("MainHurtbox");
            if (!main) { Log.Error("no MainHurtbox on " + model.name); return; }
            // The child must be named exactly "MainHurtbox" in the ChildLocator.
            main.gameObject.layer = LayerIndex.entityPrecise.intVal;
            var collider = main.GetComponent<CapsuleCollider>() ?? main.gameObject.AddComponent<CapsuleCollider>();
            // An existing capsule is reused, but its size is overwritten to 0.6 radius and 2 units
            // height.
            collider.radius = 0.6f;
            collider.height = 2f;
            HurtBox hurtBox = main.gameObject.AddComponent<HurtBox>();
            hurtBox.healthComponent = bodyPrefab.GetComponent<HealthComponent>();
            // Marked bullseye, matching the bullseyeCount of 1 set below.
            hurtBox.isBullseye = true;
            hurtBox.damageModifier = HurtBox.DamageModifier.Normal;
            hurtBox.hurtBoxGroup = hurtBoxGroup;
            // Index 0 matches its place in the one-element hurtBoxes array.
            hurtBox.indexInGroup = 0;
            hurtBoxGroup.hurtBoxes = new[] { hurtBox };
            hurtBoxGroup.mainHurtBox = hurtBox;
            hurtBoxGroup.bullseyeCount = 1;
        }

        /// <summary>The lobby model: a copy of the bundle's display model with its own CharacterModel.</summary>
        internal static GameObject CreateDisplayPrefab(AssetBundle assetBundle, string displayModelName, GameObject prefab, CustomRendererInfo[] customInfos)
        {
            GameObject display = assetBundle.LoadAsset<GameObject>(displayModelName);
            // A missing asset is logged with the bundle's name and gives null.
            if (!display)
            {
                Log.ErrorAssetBundle(displayModelName, assetBundle.name);
                return null;
            }
            // Named after the body, so a body "XBody" gets "XBodyDisplay"; false keeps this lobby
            // copy off the network.
            GameObject newDisplay = PrefabAPI.InstantiateClone(display, prefab.name + "Display", false);
            CharacterModel characterModel = newDisplay.GetComponent<CharacterModel>() ?? newDisplay.AddComponent<CharacterModel>();
            ChildLocator childLocator = newDisplay.GetComponent<ChildLocator>() ?? newDisplay.AddComponent<ChildLocator>();
            // Unlike SetupCharacterModel, no renderer is added and no material is assigned; a
            // missing child gives a null renderer without a log.
            characterModel.baseRendererInfos = customInfos.Select(info =>
            {
                Transform child = childLocator.FindChild(info.childName);
                return new CharacterModel.RendererInfo { renderer = child ? child.GetComponent<Renderer>() : null, defaultMaterial = info.material };
            }).ToArray();
            return newDisplay;
        }

        /// <summary>Each body hitbox transform gets a HitBox; the group of that name is put on the model.</summary>
        internal static void SetupHitBoxGroup(GameObject modelPrefab, string hitBoxGroupName, params Transform[] hitBoxTransforms)
        {
            HitBoxGroup hitBoxGroup = modelPrefab.AddComponent<HitBoxGroup>();
            // One HitBox is added to each transform, kept in the order passed.
            hitBoxGroup.hitBoxes = hitBoxTransforms.Select(t => t.gameObject.AddComponent<HitBox>()).ToArray();
            hitBoxGroup.groupName = hitBoxGroupName;
        }

        /// <summary>
        /// Removes every state machine the clone inherited and empties each reference to them in
        /// the network, death and hurt components, so none points at a destroyed machine. Call it
        /// before the add methods, which append to these arrays.
        /// </summary>
        internal static void ClearEntityStateMachines(GameObject bodyPrefab)
        {
            foreach (EntityStateMachine machine in bodyPrefab.GetComponents<EntityStateMachine>()) UnityEngine.Object.DestroyImmediate(machine);
            NetworkStateMachine networkMachine = bodyPrefab.GetComponent<NetworkStateMachine>();
            if (networkMachine) networkMachine.stateMachines = new EntityStateMachine[0];
            CharacterDeathBehavior death = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            if (death) { death.deathStateMachine = null; death.idleStateMachine = new EntityStateMachine[0]; }
            SetStateOnHurt onHurt = bodyPrefab.GetComponent<SetStateOnHurt>();
            if (onHurt) { onHurt.targetStateMachine = null; onHurt.idleStateMachine = new EntityStateMachine[0]; }
        }

        /// <summary>The body's main machine: where death and stuns go.</summary>
        internal static void AddMainEntityStateMachine(GameObject bodyPrefab, string machineName, Type mainStateType, Type initialStateType)
        {
            // Death goes to this machine and stuns target it; a null main state type would also
            // put it in the idle lists through AddEntityStateMachine.
            EntityStateMachine machine = AddEntityStateMachine(bodyPrefab, machineName, mainStateType, initialStateType);
            CharacterDeathBehavior death = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            if (death) death.deathStateMachine = machine;
            SetStateOnHurt onHurt = bodyPrefab.GetComponent<SetStateOnHurt>();
            if (onHurt) onHurt.targetStateMachine = machine;
        }

        /// <summary>A machine that idles by default, stopped on death and stuns.</summary>
        internal static EntityStateMachine AddEntityStateMachine(GameObject bodyPrefab, string machineName, Type mainStateType = null, Type initialStateType = null)
        {
            EntityStateMachine machine = bodyPrefab.AddComponent<EntityStateMachine>();
            machine.customName = machineName;
            // A null type becomes Idle, for both the main and the starting state.
            machine.mainStateType = new SerializableEntityStateType(mainStateType ?? typeof(Idle));
            machine.initialStateType = new SerializableEntityStateType(initialStateType ?? typeof(Idle));
            NetworkStateMachine networkMachine = bodyPrefab.GetComponent<NetworkStateMachine>();
            // Each new machine is appended to the network list, so several calls accumulate.
            if (networkMachine) networkMachine.stateMachines = networkMachine.stateMachines.Append(machine).ToArray();
            // Only machines added without a main state type join the death and stun idle lists;
            // the main machine is wired separately by AddMainEntityStateMachine.
            if (mainStateType == null)
            {
                CharacterDeathBehavior death = bodyPrefab.GetComponent<CharacterDeathBehavior>();
                if (death) death.idleStateMachine = death.idleStateMachine.Append(machine).ToArray();
                SetStateOnHurt onHurt = bodyPrefab.GetComponent<SetStateOnHurt>();
                if (onHurt) onHurt.idleStateMachine = onHurt.idleStateMachine.Append(machine).ToArray();
            }
            return machine;
        }

        /// <summary>A copy of the game's monster master for this body, with its BaseAI and no skill drivers, registered.</summary>
        internal static GameObject CreateBlankMasterPrefab(GameObject bodyPrefab, string masterName)
        {
            // Clones the game's Commando monster master, registered for networking, then points it
            // at this body.
            GameObject masterObject = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterMasters/CommandoMonsterMaster"), masterName, true);
            masterObject.GetComponent<CharacterMaster>().bodyPrefab = bodyPrefab;
            // The inherited AI skill drivers are removed, so only drivers added afterwards decide
            // what the master does.
            foreach (RoR2.CharacterAI.AISkillDriver driver in masterObject.GetComponents<RoR2.CharacterAI.AISkillDriver>())
                UnityEngine.Object.DestroyImmediate(driver);
            Content.AddMasterPrefab(masterObject);
            return masterObject;
        }
    }

    /// <summary>The stats and looks of a body, copied onto its prefab.</summary>
    public class BodyInfo
    {
        public string bodyName = "", bodyNameToken = "", subtitleNameToken = "";
        /// <summary>
        /// This is the game body CreateBodyPrefab copies; "Commando" resolves to CommandoBody.
        /// </summary>
        public string bodyNameToClone = "Commando";
        public Color bodyColor = Color.white;
        public Texture characterPortrait;
        public float sortPosition = 100f;
        public GameObject crosshair, podPrefab;
        /// <summary>
        /// Armor and armorGrowth default to 0.
        /// </summary>
        public float maxHealth = 100f, healthRegen = 1f, armor;
        public int jumpCount = 1;
        public float damage = 12f, attackSpeed = 1f, crit = 1f, moveSpeed = 7f, jumpPower = 15f;
        /// <summary>
        /// CreateBodyPrefab copies these into the body's level fields.
        /// </summary>
        public float healthGrowth = 30f, regenGrowth = 0.2f, armorGrowth, damageGrowth = 2.4f;
    }

    /// <summary>A model's renderer, by its child name, and the material it wears.</summary>
    public class CustomRendererInfo
    {
        /// <summary>
        /// Must match a name in the model's ChildLocator, or the renderer entry ends up null.
        /// </summary>
        public string childName;
        public Material material;
    }
}
