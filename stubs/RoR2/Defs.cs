// Stand-in for the game's definitions and catalogs (not the game's code): buffs, items, inventories, drop tables, unlockables, survivors, skins, effects and sounds, indexed from the content the mod hands in.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2.Audio
{
    public enum NetworkSoundEventIndex { Invalid = -1 }
}

namespace RoR2.ExpansionManagement
{
    public class ExpansionDef : ScriptableObject { public string nameToken; }
}

namespace RoR2
{
    using Audio;

    public class BuffDef : ScriptableObject
    {
        public Sprite iconSprite;
        public Color buffColor = Color.white;
        public bool canStack, isDebuff, isHidden;
        public BuffIndex buffIndex { get; set; } = BuffIndex.None;
    }

    public static class BuffCatalog
    {
        static readonly List<BuffDef> defs = new List<BuffDef>();
        public static int buffCount => defs.Count;
        public static void Register(IEnumerable<BuffDef> add)
        {
            foreach (var d in add) if (d && !defs.Contains(d)) { d.buffIndex = (BuffIndex)defs.Count; defs.Add(d); }
        }
        public static BuffDef GetBuffDef(BuffIndex i) => i >= 0 && (int)i < defs.Count ? defs[(int)i] : null;
        public static BuffDef FindBuffDef(string name) => defs.FirstOrDefault(d => d.name == name);
    }

    public enum ItemTag { Any, Damage, Healing, Utility, OnKillEffect, EquipmentRelated, SprintRelated, AIBlacklist, BrotherBlacklist, CannotCopy, CannotSteal, WorldUnique }
    public enum ItemTier { Tier1, Tier2, Tier3, Lunar, Boss, NoTier, AssignedAtRuntime = 10 }

    public class ItemTierDef : ScriptableObject { public ItemTier tier; }

    public class ItemDef : ScriptableObject
    {
        public string nameToken, pickupToken, descriptionToken, loreToken;
        public Sprite pickupIconSprite;
        public GameObject pickupModelPrefab;
        public bool canRemove = true, hidden;
        public ItemTag[] tags = new ItemTag[0];
        public ItemTierDef _itemTierDef;
        public ItemTier deprecatedTier = ItemTier.NoTier;
        public ItemTier tier { get => _itemTierDef ? _itemTierDef.tier : deprecatedTier; set => deprecatedTier = value; }
        public ExpansionManagement.ExpansionDef requiredExpansion;
        public ItemIndex itemIndex { get; set; } = ItemIndex.None;
    }

    public static class ItemCatalog
    {
        static readonly List<ItemDef> defs = new List<ItemDef>();
        public static void Register(IEnumerable<ItemDef> add)
        {
            foreach (var d in add) if (d && !defs.Contains(d)) { d.itemIndex = (ItemIndex)defs.Count; defs.Add(d); }
        }
        public static ItemDef FindItemDef(string name) => defs.FirstOrDefault(d => d.name == name);
    }

    public class Inventory : MonoBehaviour
    {
        readonly Dictionary<ItemDef, int> counts = new Dictionary<ItemDef, int>();
        public int GetItemCountEffective(ItemDef def) => def != null && counts.TryGetValue(def, out int n) ? n : 0;
        public void GiveItem(ItemDef def, int count = 1)
        {
            if (!def || count == 0) return;
            counts[def] = Math.Max(0, GetItemCountEffective(def) + count);
            World.Log($"[Item] {name}: {def.name} x{counts[def]}");
            var body = GetComponent<CharacterMaster>()?.GetBody();
            if (body) body.OnInventoryChanged();
        }
        public void RemoveItem(ItemDef def, int count = 1) => GiveItem(def, -Math.Min(count, GetItemCountEffective(def)));
    }

    public abstract class PickupDropTable : ScriptableObject
    {
        public bool canDropBeReplaced = true;
        public abstract UnityEngine.Object GenerateDrop(Xoroshiro128Plus rng);
    }

    public class Xoroshiro128Plus
    {
        readonly System.Random r;
        /// <summary>
        /// Casts the seed to int and draws from System.Random, so the sequences differ from the
        /// xoroshiro128+ generator that the game's class implements.
        /// </summary>
        public Xoroshiro128Plus(ulong seed) { r = new System.Random((int)seed); }
        public float nextNormalizedFloat => (float)r.NextDouble();
    }

    public class ExplicitPickupDropTable : PickupDropTable
    {
        [Serializable]
        public struct PickupDefEntry { public UnityEngine.Object pickupDef; public float pickupWeight; }
        public PickupDefEntry[] pickupEntries = new PickupDefEntry[0];
        public override UnityEngine.Object GenerateDrop(Xoroshiro128Plus rng)
        {
            float total = pickupEntries.Sum(e => e.pickupWeight), roll = rng.nextNormalizedFloat * total;
            foreach (var e in pickupEntries) { if (roll < e.pickupWeight) return e.pickupDef; roll -= e.pickupWeight; }
            return pickupEntries.Length > 0 ? pickupEntries[pickupEntries.Length - 1].pickupDef : null;
        }
    }

    public class UnlockableDef : ScriptableObject
    {
        public string cachedName, nameToken;
        public Sprite achievementIcon;
        public bool hidden;
    }

    public static class UnlockableCatalog
    {
        static readonly Dictionary<string, UnlockableDef> defs = new Dictionary<string, UnlockableDef>();
        public static void Register(IEnumerable<UnlockableDef> add) { foreach (var d in add) if (d) defs[d.cachedName] = d; }
        public static UnlockableDef GetUnlockableDef(string name) => name != null && defs.TryGetValue(name, out var d) ? d : null;
    }

    public class SurvivorDef : ScriptableObject
    {
        public string cachedName, displayNameToken, descriptionToken, outroFlavorToken, mainEndingEscapeFailureFlavorToken;
        public GameObject bodyPrefab, displayPrefab;
        public Color primaryColor;
        public float desiredSortPosition;
        public UnlockableDef unlockableDef;
        public bool hidden;
    }

    public class SkinDef : ScriptableObject
    {
        [Serializable] public struct GameObjectActivation { public GameObject gameObject; public bool shouldActivate; }
        public string nameToken;
        public Sprite icon;
        public GameObject rootObject;
        public CharacterModel.RendererInfo[] rendererInfos = new CharacterModel.RendererInfo[0];
        public GameObjectActivation[] gameObjectActivations = new GameObjectActivation[0];
        public UnlockableDef unlockableDef;
        /// <summary>
        /// Applies only the game-object activations, matching targets by name among the model's
        /// children, inactive ones included. rendererInfos are never applied here, whereas the
        /// game's skin also sets the renderers' materials.
        /// </summary>
        public void Apply(GameObject modelObject)
        {
            foreach (var a in gameObjectActivations)
            {
                if (!a.gameObject) continue;
                var target = modelObject.transform.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == a.gameObject.name);
                if (target) target.gameObject.SetActive(a.shouldActivate);
            }
        }
    }

    public class EffectDef
    {
        public GameObject prefab;
        public EffectIndex index = EffectIndex.Invalid;
        public EffectDef(GameObject effectPrefab) { prefab = effectPrefab; }
    }

    public enum EffectIndex { Invalid = -1 }

    public static class EffectCatalog
    {
        static readonly List<EffectDef> defs = new List<EffectDef>();
        public static void Register(IEnumerable<EffectDef> add)
        {
            foreach (var d in add) if (d != null && d.prefab && !defs.Contains(d)) { d.index = (EffectIndex)defs.Count; defs.Add(d); }
        }
        public static EffectIndex FindEffectIndexFromPrefab(GameObject prefab) =>
            defs.FirstOrDefault(d => d.prefab == prefab)?.index ?? EffectIndex.Invalid;
    }

    public class NetworkSoundEventDef : ScriptableObject
    {
        public string eventName;
        public NetworkSoundEventIndex index { get; set; } = NetworkSoundEventIndex.Invalid;
    }

    public static class NetworkSoundEventCatalog
    {
        static readonly List<NetworkSoundEventDef> defs = new List<NetworkSoundEventDef>();
        public static void Register(IEnumerable<NetworkSoundEventDef> add)
        {
            foreach (var d in add) if (d && !defs.Contains(d)) { d.index = (NetworkSoundEventIndex)defs.Count; defs.Add(d); }
        }
        public static string GetEventNameFromNetworkIndex(NetworkSoundEventIndex i) => i >= 0 && (int)i < defs.Count ? defs[(int)i].eventName : null;
    }

    public static class BodyCatalog
    {
        static readonly List<GameObject> bodies = new List<GameObject>();
        public static void Register(IEnumerable<GameObject> add)
        {
            foreach (var b in add)
            {
                if (!b || bodies.Contains(b)) continue;
                var body = b.GetComponent<CharacterBody>();
                if (body) body.bodyIndex = (BodyIndex)bodies.Count;
                bodies.Add(b);
            }
        }
        public static BodyIndex FindBodyIndex(string bodyName)
        {
            int i = bodies.FindIndex(b => b.name == bodyName);
            return i < 0 ? BodyIndex.None : (BodyIndex)i;
        }
        public static BodyIndex FindBodyIndex(GameObject bodyObject)
        {
            var b = bodyObject ? bodyObject.GetComponent<CharacterBody>() : null;
            return b ? b.bodyIndex : BodyIndex.None;
        }
        public static GameObject FindBodyPrefab(string bodyName) => bodies.FirstOrDefault(b => b.name == bodyName);
        public static GameObject GetBodyPrefab(BodyIndex i) => i >= 0 && (int)i < bodies.Count ? bodies[(int)i] : null;
        public static string GetBodyName(BodyIndex i) => GetBodyPrefab(i)?.name;
        internal static void Clear() => bodies.Clear();
    }

    public static class MasterCatalog
    {
        static readonly List<GameObject> masters = new List<GameObject>();
        public static void Register(IEnumerable<GameObject> add) { foreach (var m in add) if (m && !masters.Contains(m)) masters.Add(m); }
        public static GameObject FindMasterPrefab(string name) => masters.FirstOrDefault(m => m.name == name);
        /// <summary>The AI master that spawns this body, as the game finds it.</summary>
        public static GameObject FindAiMaster(GameObject bodyPrefab) =>
            masters.FirstOrDefault(m => m.GetComponent<CharacterMaster>().bodyPrefab == bodyPrefab && m.GetComponent<CharacterAI.BaseAI>());
    }

    public static class SurvivorCatalog
    {
        static readonly List<SurvivorDef> defs = new List<SurvivorDef>();
        public static IReadOnlyList<SurvivorDef> allSurvivorDefs => defs;
        public static void Register(IEnumerable<SurvivorDef> add) { foreach (var d in add) if (d && !defs.Contains(d)) defs.Add(d); }
    }

    public class Language
    {
        internal static readonly Dictionary<string, Dictionary<string, string>> strings = new Dictionary<string, Dictionary<string, string>>
        {
            // The game's own text that the mod's tokens use.
            ["en"] = new Dictionary<string, string> { ["DEFAULT_SKIN"] = "Default" },
        };
        public static string currentLanguageName = "en";
        public static void SetString(string language, string token, string text)
        {
            if (!strings.TryGetValue(language, out var d)) strings[language] = d = new Dictionary<string, string>();
            d[token] = text;
        }
        public static string GetString(string token) => GetString(token, currentLanguageName);
        public static string GetString(string token, string language)
        {
            if (token == null) return null;
            if (strings.TryGetValue(language, out var d) && d.TryGetValue(token, out var s)) return s;
            if (language != "en" && strings.TryGetValue("en", out var en) && en.TryGetValue(token, out var e)) return e;
            return token;
        }
    }
}
