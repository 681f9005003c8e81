using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using RoR2;
using RoR2.Audio;
using KizunaMod;
using NarutoSageMod.Forms;
using NarutoSageMod.Modules;
using NarutoSageMod.Survivors.NarutoSage.SkillStates;
using NarutoSageMod.Survivors.NarutoSage.Components;

namespace NarutoSageMod.Survivors.NarutoSage.Bonds
{
    // Sage's gather rate; the rest of SageKizuna is in SageKizuna.cs.
    internal static partial class SageKizuna
    {
        private const float sealGatherRate = 2f;

        // Gathering is faster while a partnered Sasuke is transformed.
        public static float GatherRate(CharacterBody sage)
        {
            foreach (CharacterBody body in Kizuna.Partners(sage, "SasukeShippudenBody"))
                if (Kizuna.Transformed(body)) return sealGatherRate;
            return 1f;
        }
    }
}
