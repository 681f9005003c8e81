using UnityEngine;
using RoR2;
using NarutoSageMod.Modules;

namespace NarutoSageMod.Survivors.NarutoSage
{
    /// <summary>
    /// Holds the mod's buffs. Every one is hidden, so none of them shows an icon. All fields stay
    /// null until Init runs.
    /// </summary>
    public static class SageBuffs
    {
        public static BuffDef naturalEnergyBuff;
        public static BuffDef energyProgressBuff;
        public static BuffDef relayProgressBuff;
        public static BuffDef relayBuff;
        public static BuffDef meditatingBuff;
        public static BuffDef slowedBuff;
        // Hidden stackable key buff for Senjutsu
        public static BuffDef senjutsuBuff;

        public static void Init(AssetBundle assetBundle)
        {
            Color senjutsuColor = new Color(1f, 0.55f, 0.15f);

            // The Senjutsu key is created first and left hidden, so it never shows a buff icon.
            senjutsuBuff = Content.CreateAndAddBuff("NarutoSageSenjutsu",
                null,
                senjutsuColor,
                true,
                false);
            senjutsuBuff.isHidden = true;

            // Although hidden, this buff still loads its icon from the bundle and shares the
            // orange Senjutsu color.
            naturalEnergyBuff = Content.CreateAndAddBuff("NarutoSageNaturalEnergy",
                assetBundle.LoadAsset<Sprite>("texNarutoSagePassiveIcon"),
                senjutsuColor,
                true,
                false);
            // The charge is shown elsewhere, so the buff icon is hidden.
            naturalEnergyBuff.isHidden = true;

            // Tracks how far the passive has gathered, in stacks. Hidden.
            energyProgressBuff = Content.CreateAndAddBuff("NarutoSageEnergyProgress",
                null,
                senjutsuColor,
                true,
                false);
            energyProgressBuff.isHidden = true;

            // Tracks relay progress, in stacks. Hidden.
            relayProgressBuff = Content.CreateAndAddBuff("NarutoSageRelayProgress",
                null,
                senjutsuColor,
                true,
                false);
            relayProgressBuff.isHidden = true;

            // Marks an active relay. Hidden.
            relayBuff = Content.CreateAndAddBuff("NarutoSageRelay",
                null,
                senjutsuColor,
                false,
                false);
            relayBuff.isHidden = true;

            // Marks meditating. Hidden.
            meditatingBuff = Content.CreateAndAddBuff("NarutoSageMeditating",
                null,
                senjutsuColor,
                false,
                false);
            meditatingBuff.isHidden = true;

            // Marks a slowed target. Hidden, so it takes no slot beside the real debuffs.
            slowedBuff = Content.CreateAndAddBuff("NarutoSageSlowed",
                null,
                senjutsuColor,
                false,
                false);
            slowedBuff.isHidden = true;
        }
    }
}
