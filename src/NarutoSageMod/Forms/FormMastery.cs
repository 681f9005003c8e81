using System.Collections.Generic;
using KizunaMod;
using RoR2;

namespace NarutoSageMod.Forms
{
    /// <summary>A player's mastery of the form in this run: levels the rivals grant, each filling the gauge faster.</summary>
    public static class FormMastery
    {
        /// <summary>Each level adds this share to every fury gain.</summary>
        public const float fillPerLevel = 0.1f;
        static readonly Dictionary<CharacterMaster, int> levels = new Dictionary<CharacterMaster, int>();

        public static void Init() => levels.Clear();

        public static void AddHooks() => Run.onRunStartGlobal += run => levels.Clear();

        public static void AddLevels(CharacterBody body, int count)
        {
            if (!body || !body.master || count <= 0) return;
            levels.TryGetValue(body.master, out int n);
            levels[body.master] = n + count;
        }

        public static float FillScale(CharacterBody body) =>
            body && body.master && levels.TryGetValue(body.master, out int n) ? 1f + fillPerLevel * n : 1f;
    }
}
