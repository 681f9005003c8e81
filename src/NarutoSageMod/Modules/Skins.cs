/*
 * Makes skin defs from a model's renderer list and part toggles, and draws plain four-colour icons
 * for them.
 */
using System.Linq;
using RoR2;
using UnityEngine;

namespace NarutoSageMod.Modules
{
    /// <summary>Skin defs and their icons.</summary>
    internal static class Skins
    {
        /// <summary>A skin that shows some of the model's parts and hides others.</summary>
        internal static SkinDef CreateSkinDef(string skinName, Sprite skinIcon, CharacterModel.RendererInfo[] defaultRendererInfos, GameObject root,
            GameObject[] show, GameObject[] hide, UnlockableDef unlockableDef)
        {
            SkinDef skinDef = ScriptableObject.CreateInstance<SkinDef>();
            skinDef.name = skinName;
            skinDef.nameToken = skinName;
            skinDef.icon = skinIcon;
            skinDef.rootObject = root;
            // The skin gets a new array, so later assignments into the caller's array do not reach
            // it.
            skinDef.rendererInfos = defaultRendererInfos.ToArray();
            // A null show or hide list counts as empty. Shown parts come first, then hidden ones,
            // and a part in both lists gets both entries.
            skinDef.gameObjectActivations = (show ?? new GameObject[0]).Select(g => new SkinDef.GameObjectActivation { gameObject = g, shouldActivate = true })
                .Concat((hide ?? new GameObject[0]).Select(g => new SkinDef.GameObjectActivation { gameObject = g, shouldActivate = false })).ToArray();
            skinDef.unlockableDef = unlockableDef;
            return skinDef;
        }

        /// <summary>A square icon cut into four triangles, one colour each: top, right, bottom, left.</summary>
        internal static Sprite CreateSkinIcon(Color top, Color right, Color bottom, Color left)
        {
            const int size = 128;
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            var pixels = new Color[size * size];
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    // Rows count up from the bottom, so y > x and y > 127 - x is the top triangle:
                    // (64, 120) is top and (120, 64) is right. Pixels on a diagonal fall to
                    // whichever side the strict tests leave them.
                    bool aboveMain = y > x, aboveAnti = y > size - 1 - x;
                    pixels[y * size + x] = aboveMain && aboveAnti ? top : !aboveMain && aboveAnti ? right : !aboveMain ? bottom : left;
                }
            tex.SetPixels(pixels);
            // Apply uploads the pixels before the sprite is made, with its pivot at the centre.
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
        }
    }
}
