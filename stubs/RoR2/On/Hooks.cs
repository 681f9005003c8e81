// Stand-in for the game's generated On.* hooks (not the game's code): each hooked game method runs through its hook chain, the latest hook outermost.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace On
{
    internal static class Chain
    {
        // Folds the hooks around the game's own method, first added innermost.
        internal static TOrig Fold<TOrig, THook>(List<THook> hooks, TOrig core, Func<THook, TOrig, TOrig> wrap)
        {
            var orig = core;
            foreach (var h in hooks.ToArray()) orig = wrap(h, orig);
            return orig;
        }
    }
}

namespace On.RoR2
{
    using global::RoR2;

    public static class HealthComponent
    {
        public delegate void orig_TakeDamageProcess(global::RoR2.HealthComponent self, DamageInfo damageInfo);
        public delegate void hook_TakeDamageProcess(orig_TakeDamageProcess orig, global::RoR2.HealthComponent self, DamageInfo damageInfo);
        public delegate void orig_TakeDamageForce_Vector3_bool_bool(global::RoR2.HealthComponent self, Vector3 force, bool alwaysApply, bool disableAirControlUntilCollision);
        public delegate void hook_TakeDamageForce_Vector3_bool_bool(orig_TakeDamageForce_Vector3_bool_bool orig, global::RoR2.HealthComponent self, Vector3 force, bool alwaysApply, bool disableAirControlUntilCollision);
        public delegate void orig_TakeDamageForce_DamageInfo_bool_bool(global::RoR2.HealthComponent self, DamageInfo damageInfo, bool alwaysApply, bool disableAirControlUntilCollision);
        public delegate void hook_TakeDamageForce_DamageInfo_bool_bool(orig_TakeDamageForce_DamageInfo_bool_bool orig, global::RoR2.HealthComponent self, DamageInfo damageInfo, bool alwaysApply, bool disableAirControlUntilCollision);

        static readonly List<hook_TakeDamageProcess> process = new List<hook_TakeDamageProcess>();
        static readonly List<hook_TakeDamageForce_Vector3_bool_bool> forceVector = new List<hook_TakeDamageForce_Vector3_bool_bool>();
        static readonly List<hook_TakeDamageForce_DamageInfo_bool_bool> forceInfo = new List<hook_TakeDamageForce_DamageInfo_bool_bool>();

        public static event hook_TakeDamageProcess TakeDamageProcess { add => process.Add(value); remove => process.Remove(value); }
        public static event hook_TakeDamageForce_Vector3_bool_bool TakeDamageForce_Vector3_bool_bool { add => forceVector.Add(value); remove => forceVector.Remove(value); }
        public static event hook_TakeDamageForce_DamageInfo_bool_bool TakeDamageForce_DamageInfo_bool_bool { add => forceInfo.Add(value); remove => forceInfo.Remove(value); }

        /// <summary>
        /// Hooks run only when code calls one of these Invoke methods and passes the game's method
        /// in as core. In the game, the hooked method itself is detoured, so every call to it runs
        /// the chain.
        /// </summary>
        internal static void Invoke_TakeDamageProcess(global::RoR2.HealthComponent self, DamageInfo info, orig_TakeDamageProcess core) =>
            On.Chain.Fold(process, core, (h, o) => (s, d) => h(o, s, d))(self, info);
        internal static void Invoke_TakeDamageForce(global::RoR2.HealthComponent self, Vector3 force, bool a, bool d, orig_TakeDamageForce_Vector3_bool_bool core) =>
            On.Chain.Fold(forceVector, core, (h, o) => (s, f, x, y) => h(o, s, f, x, y))(self, force, a, d);
        internal static void Invoke_TakeDamageForce(global::RoR2.HealthComponent self, DamageInfo info, bool a, bool d, orig_TakeDamageForce_DamageInfo_bool_bool core) =>
            On.Chain.Fold(forceInfo, core, (h, o) => (s, i, x, y) => h(o, s, i, x, y))(self, info, a, d);
    }
}

namespace On.RoR2.UI
{
    public static class HUD
    {
        public delegate void orig_Awake(global::RoR2.UI.HUD self);
        public delegate void hook_Awake(orig_Awake orig, global::RoR2.UI.HUD self);
        static readonly List<hook_Awake> awake = new List<hook_Awake>();
        public static event hook_Awake Awake { add => awake.Add(value); remove => awake.Remove(value); }
        internal static void Invoke_Awake(global::RoR2.UI.HUD self, orig_Awake core) => On.Chain.Fold(awake, core, (h, o) => s => h(o, s))(self);
    }
}
