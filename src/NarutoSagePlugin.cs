using BepInEx;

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
        }
    }
}
