using NarutoSageMod.Modules;
using R2API;
using RoR2;
using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage
{
    /// <summary>
    /// Buff definitions for the character. Several are hidden and only track internal state.
    /// </summary>
    public static class SageBuffs
    {
        public static BuffDef naturalEnergyBuff;
        public static BuffDef energyProgressBuff;
        public static BuffDef meditatingBuff;
        public static BuffDef slowedBuff;
        public static BuffDef senjutsuBuff;

        public static void Init(AssetBundle assetBundle)
        {
            // One shared orange tint for every buff.
            Color color = new Color(1f, 0.55f, 0.15f);

            // Created with no icon, and hidden so it never shows in the buff bar.
            senjutsuBuff = Content.CreateAndAddBuff("NarutoSageSenjutsu", null, color, true, false);
            senjutsuBuff.isHidden = true;

            // The only visible buff. Its icon comes from the bundle and is null if the sprite is
            // missing.
            naturalEnergyBuff = Content.CreateAndAddBuff("NarutoSageNaturalEnergy",
                assetBundle.LoadAsset<Sprite>("texNarutoSagePassiveIcon"), color, true, false);
            energyProgressBuff = Content.CreateAndAddBuff("NarutoSageEnergyProgress", null, color, true, false);
            energyProgressBuff.isHidden = true;
            meditatingBuff = Content.CreateAndAddBuff("NarutoSageMeditating", null, color, false, false);
            meditatingBuff.isHidden = true;
            slowedBuff = Content.CreateAndAddBuff("NarutoSageSlowed", null, color, false, false);
            slowedBuff.isHidden = true;
        }
    }
}
