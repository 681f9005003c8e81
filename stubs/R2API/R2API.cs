// Stand-in for the R2API modding API (not its code): prefab clones, the stat hook, modded damage types and language strings.
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace R2API
{
    public static class PrefabAPI
    {
        /// <summary>A copy kept out of the world as a prefab: nothing in it wakes until it is instantiated.</summary>
        public static GameObject InstantiateClone(GameObject g, string nameToSet, bool registerNetwork = true)
        {
            // The registerNetwork argument is ignored in this stub, unlike R2API, where true also
            // registers the clone as a networked prefab.
            var copy = (GameObject)World.Clone(g, null, null, null, true);
            copy.name = nameToSet;
            return copy;
        }
    }

    public static class RecalculateStatsAPI
    {
        public class StatHookEventArgs
        {
            public float baseHealthAdd, healthMultAdd, baseRegenAdd, regenMultAdd, armorAdd, baseDamageAdd, damageMultAdd;
            public float baseMoveSpeedAdd, moveSpeedMultAdd, moveSpeedReductionMultAdd, attackSpeedMultAdd, critAdd;
        }
        public delegate void StatHookEventHandler(CharacterBody sender, StatHookEventArgs args);
        public static event StatHookEventHandler GetStatCoefficients;
        internal static void Raise(CharacterBody body, StatHookEventArgs args) => GetStatCoefficients?.Invoke(body, args);
    }

    public static class DamageAPI
    {
        public struct ModdedDamageType { internal int bit; }
        static int next;
        public static ModdedDamageType ReserveDamageType() => new ModdedDamageType { bit = next++ };
        static ulong Bit(ModdedDamageType t) => 1UL << t.bit;
        public static void AddModdedDamageType(this BlastAttack blast, ModdedDamageType t) => blast.damageType.modded |= Bit(t);
        public static bool HasModdedDamageType(this DamageInfo info, ModdedDamageType t) => info != null && (info.damageType.modded & Bit(t)) != 0;
    }

    public static class LanguageAPI
    {
        public static void Add(string key, string value) => RoR2.Language.SetString("en", key, value);
        public static void Add(string key, string value, string language) => RoR2.Language.SetString(language, key, value);
    }
}
