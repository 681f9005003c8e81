/*
 * Collects in static lists what the mod creates, with Add and CreateAndAdd helpers that build the
 * game's definition objects. ContentPacks registers with the content manager. When the game loads
 * static content, ContentPacks copies each list into its pack and then hands that pack over.
 * Because the lists are copied at that moment, anything added later does not reach the pack.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Skills;
using UnityEngine;

namespace NarutoSageMod.Modules
{
    /// <summary>Everything the mod creates for the game, kept until the content pack hands it over.</summary>
    internal static class Content
    {
        internal static readonly List<GameObject> bodyPrefabs = new List<GameObject>(), masterPrefabs = new List<GameObject>(), projectilePrefabs = new List<GameObject>();
        internal static readonly List<SurvivorDef> survivorDefs = new List<SurvivorDef>();
        internal static readonly List<UnlockableDef> unlockableDefs = new List<UnlockableDef>();
        internal static readonly List<SkillFamily> skillFamilies = new List<SkillFamily>();
        internal static readonly List<SkillDef> skillDefs = new List<SkillDef>();
        internal static readonly List<Type> entityStates = new List<Type>();
        internal static readonly List<BuffDef> buffDefs = new List<BuffDef>();
        internal static readonly List<EffectDef> effectDefs = new List<EffectDef>();
        internal static readonly List<NetworkSoundEventDef> networkSoundEventDefs = new List<NetworkSoundEventDef>();
        internal static readonly List<ItemDef> itemDefs = new List<ItemDef>();

        internal static void AddCharacterBodyPrefab(GameObject bprefab) => bodyPrefabs.Add(bprefab);
        internal static void AddMasterPrefab(GameObject prefab) => masterPrefabs.Add(prefab);
        internal static void AddProjectilePrefab(GameObject prefab) => projectilePrefabs.Add(prefab);
        internal static void AddSurvivorDef(SurvivorDef survivorDef) => survivorDefs.Add(survivorDef);
        internal static void AddUnlockableDef(UnlockableDef unlockableDef) => unlockableDefs.Add(unlockableDef);
        internal static void AddSkillDef(SkillDef skillDef) => skillDefs.Add(skillDef);
        internal static void AddSkillFamily(SkillFamily skillFamily) => skillFamilies.Add(skillFamily);
        internal static void AddBuffDef(BuffDef buffDef) => buffDefs.Add(buffDef);
        internal static void AddEffectDef(EffectDef effectDef) => effectDefs.Add(effectDef);
        internal static void AddItemDef(ItemDef itemDef) => itemDefs.Add(itemDef);
        internal static void AddEntityState(Type entityState)
        {
            // Only entity states are de-duplicated; the other Add helpers keep repeats.
            if (!entityStates.Contains(entityState)) entityStates.Add(entityState);
        }

        internal static void CreateSurvivor(GameObject bodyPrefab, GameObject displayPrefab, Color charColor, string tokenPrefix, UnlockableDef unlockableDef, float sortPosition)
        {
            SurvivorDef survivorDef = ScriptableObject.CreateInstance<SurvivorDef>();
            survivorDef.bodyPrefab = bodyPrefab;
            survivorDef.displayPrefab = displayPrefab;
            survivorDef.primaryColor = charColor;
            // Every "Body" in the prefab name is removed, so "NarutoSageBody" becomes
            // "NarutoSage".
            survivorDef.cachedName = bodyPrefab.name.Replace("Body", "");
            // Tokens are the prefix plus a fixed suffix; a prefix "X_" gives "X_NAME" and
            // "X_DESCRIPTION".
            survivorDef.displayNameToken = tokenPrefix + "NAME";
            survivorDef.descriptionToken = tokenPrefix + "DESCRIPTION";
            survivorDef.outroFlavorToken = tokenPrefix + "OUTRO_FLAVOR";
            survivorDef.mainEndingEscapeFailureFlavorToken = tokenPrefix + "OUTRO_FAILURE";
            survivorDef.desiredSortPosition = sortPosition;
            survivorDef.unlockableDef = unlockableDef;
            AddSurvivorDef(survivorDef);
        }

        internal static UnlockableDef CreateAndAddUnlockableDef(string identifier, string nameToken, Sprite achievementIcon)
        {
            UnlockableDef unlockableDef = ScriptableObject.CreateInstance<UnlockableDef>();
            unlockableDef.cachedName = identifier;
            unlockableDef.nameToken = nameToken;
            unlockableDef.achievementIcon = achievementIcon;
            AddUnlockableDef(unlockableDef);
            return unlockableDef;
        }

        internal static BuffDef CreateAndAddBuff(string buffName, Sprite buffIcon, Color buffColor, bool canStack = true, bool isDebuff = false)
        {
            BuffDef buffDef = ScriptableObject.CreateInstance<BuffDef>();
            buffDef.name = buffName;
            buffDef.buffColor = buffColor;
            buffDef.canStack = canStack;
            buffDef.isDebuff = isDebuff;
            buffDef.iconSprite = buffIcon;
            AddBuffDef(buffDef);
            return buffDef;
        }

        internal static EffectDef CreateAndAddEffectDef(GameObject effectPrefab)
        {
            EffectDef effectDef = new EffectDef(effectPrefab);
            AddEffectDef(effectDef);
            return effectDef;
        }

        internal static NetworkSounds CreateAndAddNetworkSounds(string eventName)
        {
            NetworkSounds networkSoundEventDef = ScriptableObject.CreateInstance<NetworkSounds>();
            networkSoundEventDef.name = eventName;
            networkSoundEventDef.eventName = eventName;
            // Network sounds go straight into their list, since no Add helper exists for them.
            networkSoundEventDefs.Add(networkSoundEventDef);
            return networkSoundEventDef;
        }
    }

    /// <summary>Hands the mod's content to the game when it loads its content.</summary>
    internal class ContentPacks : IContentPackProvider
    {
        internal ContentPack contentPack = new ContentPack();
        public string identifier => NarutoSagePlugin.MODUID;

        /// <summary>
        /// The provider must be registered before the game collects providers, or the pack is never
        /// asked for.
        /// </summary>
        public void Initialize() => ContentManager.collectContentPackProviders += add => add(this);

        public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
        {
            contentPack.identifier = identifier;
            contentPack.bodyPrefabs.Add(Content.bodyPrefabs.ToArray());
            contentPack.masterPrefabs.Add(Content.masterPrefabs.ToArray());
            contentPack.projectilePrefabs.Add(Content.projectilePrefabs.ToArray());
            contentPack.survivorDefs.Add(Content.survivorDefs.ToArray());
            contentPack.unlockableDefs.Add(Content.unlockableDefs.ToArray());
            contentPack.skillDefs.Add(Content.skillDefs.ToArray());
            contentPack.skillFamilies.Add(Content.skillFamilies.ToArray());
            contentPack.entityStateTypes.Add(Content.entityStates.ToArray());
            contentPack.buffDefs.Add(Content.buffDefs.ToArray());
            contentPack.effectDefs.Add(Content.effectDefs.ToArray());
            contentPack.networkSoundEventDefs.Add(Content.networkSoundEventDefs.ToArray());
            contentPack.itemDefs.Add(Content.itemDefs.ToArray());
            // All the work is done synchronously in one step, so progress goes straight to
            // complete.
            args.progress = 1f;
            yield break;
        }

        public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
        {
            // The pack filled in LoadStaticContentAsync is handed to the game.
            args.output = contentPack;
            yield break;
        }

        public IEnumerator FinalizeAsync(FinalizeAsyncArgs args)
        {
            // There is nothing left to finalize.
            yield break;
        }
    }

    /// <summary>A network sound event of the mod's.</summary>
    public class NetworkSounds : NetworkSoundEventDef { }
}
