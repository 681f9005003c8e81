using NarutoSageMod.Modules;
using UnityTransform = UnityEngine.Transform;
using R2API;
using RoR2;
using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage
{
    /// <summary>
    /// Builds the two skins and decides which named child objects each skin shows.
    /// </summary>
    public static class SageSkins
    {
        public const string Body = "NarutoSageBody";
        public const string Mantle = "NarutoSageMantle";
        public const string Eyes = "NarutoSageEyes";
        public const string PonchoBody = "NarutoSageSkinBody";
        public const string Poncho = "NarutoSageSkinPoncho";
        public const string PonchoLining = "NarutoSageSkinPonchoLining";

        /// <summary>
        /// The names every Dress call resets. A part that is not listed here is never switched on
        /// or off.
        /// </summary>
        public static readonly string[] all = { Body, Mantle, Eyes, PonchoBody, Poncho, PonchoLining };
        /// <summary>
        /// Indexed by skin index: 0 is the default and 1 is the poncho. Eyes appear in both skins.
        /// </summary>
        private static readonly string[][] worn =
        {
            new[] { Body, Mantle, Eyes },
            new[] { PonchoBody, Poncho, PonchoLining, Eyes }
        };

        public static SkinDef[] skins;

        public static string[] Worn(CharacterBody body)
        {
            return Worn(body ? (int)body.skinIndex : 0);
        }

        /// <summary>
        /// An out-of-range index falls back to the default outfit instead of throwing.
        /// </summary>
        public static string[] Worn(int skin)
        {
            if (skin < 0 || skin >= worn.Length)
            {
                return worn[0];
            }
            return worn[skin];
        }

        public static void Init(CharacterModel model, GameObject display, Sprite defaultIcon)
        {
            ChildLocator children = model.GetComponent<ChildLocator>();
            // FindChild must find each name, or the gameObject access throws during setup.
            GameObject[] Parts(params string[] names)
            {
                return System.Array.ConvertAll(names, name => children.FindChild(name).gameObject);
            }
            SkinDef standard = Skins.CreateSkinDef("DEFAULT_SKIN", defaultIcon,
                model.baseRendererInfos, model.gameObject,
                Parts(Body, Mantle), Parts(PonchoBody, Poncho, PonchoLining), null);

            string poncho = "QUANENIA_NARUTOSAGE_SKIN_PONCHO_NAME";
            Sprite ponchoIcon = Skins.CreateSkinIcon(
                new Color(0.75f, 0.15f, 0.15f), new Color(0.98f, 0.82f, 0.2f),
                new Color(0.25f, 0.55f, 0.95f), new Color(1f, 0.55f, 0.15f));
            SkinDef ponchoSkin = Skins.CreateSkinDef(poncho, ponchoIcon,
                model.baseRendererInfos, model.gameObject,
                Parts(PonchoBody, Poncho, PonchoLining), Parts(Body, Mantle),
                SageMastery.Unlockable(poncho, ponchoIcon));

            skins = new[] { standard, ponchoSkin };
            // The display model gets the same skin array so the character select screen matches
            // the in-game skins.
            model.gameObject.AddComponent<ModelSkinController>().skins = skins;
            ModelSkinController displaySkins = display.GetComponent<ModelSkinController>();
            if (!displaySkins)
            {
                displaySkins = display.AddComponent<ModelSkinController>();
            }
            displaySkins.skins = skins;
        }

        /// <summary>
        /// Applies a skin's visible parts to a copied model. It does nothing if the copy has no
        /// ChildLocator, and skips names the copy lacks.
        /// </summary>
        public static void Dress(GameObject copy, int skin)
        {
            ChildLocator children = copy ? copy.GetComponent<ChildLocator>() : null;
            if (!children)
            {
                return;
            }
            string[] parts = Worn(skin);
            foreach (string name in all)
            {
                UnityTransform part = children.FindChild(name);
                if (part)
                {
                    part.gameObject.SetActive(System.Array.IndexOf(parts, name) >= 0);
                }
            }
        }

        /// <summary>
        /// Returns 0, the default skin, when there is no model or body.
        /// </summary>
        public static int SkinOf(UnityTransform model)
        {
            CharacterModel characterModel = model ? model.GetComponent<CharacterModel>() : null;
            return (characterModel && characterModel.body) ? (int)characterModel.body.skinIndex : 0;
        }
    }
}
