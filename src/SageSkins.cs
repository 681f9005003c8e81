using NarutoSageMod.Modules;
using RoR2;
using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage
{
    /// <summary>
    /// Builds the three skins and shows the matching meshes on copies of the model. The rows of
    /// worn must follow the order of skins, because skinIndex indexes both.
    /// </summary>
    public static class SageSkins
    {
        // Naruto's child locator names
        public const string Body = "NarutoSageBody";
        public const string Mantle = "NarutoSageMantle";
        public const string Eyes = "NarutoSageEyes";
        public const string PonchoBody = "NarutoSageSkinBody";
        public const string Poncho = "NarutoSageSkinPoncho";
        public const string PonchoLining = "NarutoSageSkinPonchoLining";
        public const string School = "NarutoSageSkinSchool";

        /// <summary>
        /// A missing body reads as skin 0.
        /// </summary>
        public static string[] Worn(CharacterBody body)
        {
            return Worn(body ? (int)body.skinIndex : 0);
        }
        /// <summary>
        /// Any index outside worn, such as -1 or 3, falls back to the default row.
        /// </summary>
        public static string[] Worn(int skin)
        {
            return skin >= 0 && skin < worn.Length ? worn[skin] : worn[0];
        }

        public static SkinDef[] skins;

        // Three skins: the default, the poncho and the school outfit.
        public static void Init(CharacterModel model, GameObject display, Sprite defaultIcon)
        {
            // Every name passed to ChildObjects must resolve through this ChildLocator, because a
            // missing child fails on .gameObject.
            ChildLocator children = model.GetComponent<ChildLocator>();
            GameObject[] ChildObjects(params string[] names) => System.Array.ConvertAll(names,
                (string name) => children.FindChild(name).gameObject);

            // Each skin's first list matches its row in worn minus Eyes, which appears in no hide
            // list.
            SkinDef defaultSkin = Skins.CreateSkinDef("DEFAULT_SKIN",
                defaultIcon,
                model.baseRendererInfos,
                model.gameObject,
                ChildObjects(Body, Mantle),
                ChildObjects(PonchoBody, Poncho, PonchoLining, School),
                null);

            // the poncho, unlocked through SageMastery
            const string ponchoToken = "QUANENIA_NARUTOSAGE_SKIN_PONCHO_NAME";
            Sprite ponchoIcon = Skins.CreateSkinIcon(
                new Color(0.75f, 0.15f, 0.15f), new Color(0.98f, 0.82f, 0.2f),
                new Color(0.25f, 0.55f, 0.95f), new Color(1f, 0.55f, 0.15f));
            SkinDef ponchoSkin = Skins.CreateSkinDef(ponchoToken,
                ponchoIcon,
                model.baseRendererInfos,
                model.gameObject,
                ChildObjects(PonchoBody, Poncho, PonchoLining),
                ChildObjects(Body, Mantle, School),
                SageMastery.Unlockable(ponchoToken, ponchoIcon));

            // the school outfit, unlocked through SageFalseSon
            const string schoolToken = "QUANENIA_NARUTOSAGE_SKIN_SCHOOL_NAME";
            Sprite schoolIcon = Skins.CreateSkinIcon(
                new Color(0.98f, 0.9f, 0.3f), new Color(0.25f, 0.29f, 0.35f),
                new Color(0.95f, 0.95f, 0.98f), new Color(0.8f, 0.6f, 0.15f));
            SkinDef schoolSkin = Skins.CreateSkinDef(schoolToken,
                schoolIcon,
                model.baseRendererInfos,
                model.gameObject,
                ChildObjects(School),
                ChildObjects(Body, Mantle, PonchoBody, Poncho, PonchoLining),
                SageFalseSon.Unlockable(schoolToken, schoolIcon));

            // This order is the skin index: 0 default, 1 poncho, 2 school, the same order as the
            // rows of worn.
            skins = new[] { defaultSkin, ponchoSkin, schoolSkin };
            model.gameObject.AddComponent<ModelSkinController>().skins = skins;
            // the select-screen display gets the same skins, with a controller of its own
            ModelSkinController displaySkinController = display.GetComponent<ModelSkinController>();
            if (!displaySkinController)
                displaySkinController = display.AddComponent<ModelSkinController>();
            displaySkinController.skins = skins;
        }

        /// <summary>
        /// The skin index of the body a model belongs to, 0 when there is none.
        /// </summary>
        public static int SkinOf(Transform model)
        {
            CharacterModel character = model ? model.GetComponent<CharacterModel>() : null;
            // The result is 0 for a null model, a model without a CharacterModel, or a
            // CharacterModel with no body.
            return character && character.body ? (int)character.body.skinIndex : 0;
        }

        /// <summary>Every mesh a skin can show, so a fresh copy can be dressed from scratch.</summary>
        public static readonly string[] all =
        {
            Body, Mantle, Eyes, PonchoBody, Poncho, PonchoLining, School,
        };

        // the meshes worn in each skin, the eyes in all of them
        private static readonly string[][] worn =
        {
            new[] { Body, Mantle, Eyes },
            new[] { PonchoBody, Poncho, PonchoLining, Eyes },
            new[] { School, Eyes },
        };

        public static void Dress(GameObject copy, int skin)
        {
            // A copy without a ChildLocator is left untouched.
            ChildLocator children = copy ? copy.GetComponent<ChildLocator>() : null;
            if (!children)
                return;
            string[] shown = Worn(skin);
            // Every name in all is switched on or off explicitly, so the copy's earlier state
            // never carries over. Names the copy lacks are skipped. A mesh added to worn must also
            // be added to all, or it is never touched.
            foreach (string name in all)
            {
                Transform child = children.FindChild(name);
                if (child)
                    child.gameObject.SetActive(System.Array.IndexOf(shown, name) >= 0);
            }
        }
    }
}
