/*
 * Entry point the plugin loader runs. Awake stores the instance, logger and config for the
 * modules, builds the survivor, then the gift, items and boss from it, and the content packs last.
 */
using BepInEx;
using NarutoSageMod.Modules;
using NarutoSageMod.Survivors.NarutoSage;
using NarutoSageMod.Survivors.NarutoSage.Bonds;
using NarutoSageMod.Survivors.NarutoSage.Boss;
using NarutoSageMod.Survivors.NarutoSage.Items;

[assembly: HG.Reflection.SearchableAttribute.OptIn]

namespace NarutoSageMod
{
    [BepInPlugin(MODUID, MODNAME, MODVERSION)]
    public class NarutoSagePlugin : BaseUnityPlugin
    {
        public const string MODUID = "com.Quanenia.NarutoSageMod";
        public const string MODNAME = "NarutoSageMod";
        public const string MODVERSION = "1.0.0";

        public static NarutoSagePlugin instance;

        void Awake()
        {
            instance = this;
            Log.Init(Logger);
            Modules.Config.MyConfig = Config;

            new NarutoSageSurvivor().Initialize();
            // The lines below take the bundle and body prefab from this instance, so it comes
            // after Initialize.
            var sage = NarutoSageSurvivor.instance;
            SageGift.Init();
            SageItems.Init(sage.assetBundle);
            SageBoss.Init(sage.bodyPrefab, sage.assetBundle);

            new ContentPacks().Initialize();
        }
    }
}
