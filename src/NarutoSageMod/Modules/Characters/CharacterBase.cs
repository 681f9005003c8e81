/*
 * Keeps one instance of each concrete character in a static property and builds its body.
 * Initialize sets the instance, loads the bundle named by assetBundleName and calls
 * InitializeCharacter. InitializeCharacter creates the body prefab from the bundle's model prefab,
 * sets up the character model and adds the body to Content. SurvivorBase adds a lobby display
 * prefab and a survivor def. Entity state machines, skills, skins and the master stay abstract for
 * each character to build.
 */
using RoR2;
using UnityEngine;

namespace NarutoSageMod.Modules.Characters
{
    /// <summary>A character of the mod: its bundle, body prefab and model, built once.</summary>
    public abstract class CharacterBase<T> where T : CharacterBase<T>, new()
    {
        /// <summary>
        /// Being static in a generic class, each character type T has its own instance.
        /// </summary>
        public static T instance { get; private set; }

        public abstract string assetBundleName { get; }
        public abstract string bodyName { get; }
        public abstract string modelPrefabName { get; }
        public abstract BodyInfo bodyInfo { get; }
        public abstract CustomRendererInfo[] customRendererInfos { get; }
        public abstract ItemDisplaysBase itemDisplays { get; }

        public abstract AssetBundle assetBundle { get; protected set; }
        public abstract GameObject bodyPrefab { get; protected set; }
        public abstract CharacterBody prefabCharacterBody { get; protected set; }
        public abstract GameObject characterModelObject { get; protected set; }
        public abstract CharacterModel prefabCharacterModel { get; protected set; }

        public virtual void Initialize()
        {
            // The instance is set before InitializeCharacter, so code run from there can read it.
            instance = this as T;
            assetBundle = Asset.LoadAssetBundle(assetBundleName);
            InitializeCharacter();
        }

        public virtual void InitializeCharacter()
        {
            bodyPrefab = Prefabs.CreateBodyPrefab(bodyName, assetBundle.LoadAsset<GameObject>(modelPrefabName), bodyInfo);
            prefabCharacterBody = bodyPrefab.GetComponent<CharacterBody>();
            prefabCharacterModel = Prefabs.SetupCharacterModel(bodyPrefab, customRendererInfos);
            characterModelObject = prefabCharacterModel.gameObject;
            // The body goes into Content's list and reaches the game with the content pack.
            Content.AddCharacterBodyPrefab(bodyPrefab);
        }

        public abstract void InitializeEntityStateMachines();
        public abstract void InitializeSkills();
        public abstract void InitializeSkins();
        public abstract void InitializeCharacterMaster();
    }

    /// <summary>A character the player can choose: its lobby display and survivor def besides the body.</summary>
    public abstract class SurvivorBase<T> : CharacterBase<T> where T : SurvivorBase<T>, new()
    {
        public abstract string masterName { get; }
        public abstract string displayPrefabName { get; }
        public abstract string survivorTokenPrefix { get; }
        public abstract UnlockableDef characterUnlockableDef { get; }
        public abstract GameObject displayPrefab { get; protected set; }

        public override void InitializeCharacter()
        {
            base.InitializeCharacter();
            // The display prefab uses the same renderer infos as the body.
            displayPrefab = Prefabs.CreateDisplayPrefab(assetBundle, displayPrefabName, bodyPrefab, customRendererInfos);
            // The survivor takes its color and lobby sort position from bodyInfo.
            Content.CreateSurvivor(bodyPrefab, displayPrefab, bodyInfo.bodyColor, survivorTokenPrefix, characterUnlockableDef, bodyInfo.sortPosition);
        }
    }

    /// <summary>Where items show on a character's model.</summary>
    public abstract class ItemDisplaysBase { }
}
