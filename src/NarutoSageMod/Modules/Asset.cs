/*
 * Loads the mod's asset bundle from an AssetBundles folder beside the plugin's file, and
 * crosshairs from the game's legacy resources. It also turns bundle prefabs into effects that are
 * registered through Content. Materials moves materials onto the game's HGStandard shader and sets
 * its emission and culling properties. Load failures are logged: a missing effect returns null,
 * and a missing material returns a new material on that shader.
 */
using RoR2;
using UnityEngine;

namespace NarutoSageMod.Modules
{
    /// <summary>Loads the mod's bundle and makes effects and crosshairs out of prefabs.</summary>
    internal static class Asset
    {
        internal static AssetBundle LoadAssetBundle(string bundleName)
        {
            // GetDirectoryName can return null, and the "" then makes the bundle path relative.
            string folder = System.IO.Path.GetDirectoryName(NarutoSagePlugin.instance.Info.Location) ?? "";
            AssetBundle bundle = AssetBundle.LoadFromFile(System.IO.Path.Combine(folder, "AssetBundles", bundleName));
            if (!bundle) Log.Error("failed to load assetbundle " + bundleName);
            return bundle;
        }

        internal static GameObject LoadCrosshair(string crosshairName) =>
            LegacyResourcesAPI.Load<GameObject>("Prefabs/Crosshair/" + crosshairName + "Crosshair");

        /// <summary>
        /// The shorter overloads default to no sound and no parenting.
        /// </summary>
        internal static GameObject LoadEffect(AssetBundle assetBundle, string resourceName) => LoadEffect(assetBundle, resourceName, "", false);

        internal static GameObject LoadEffect(AssetBundle assetBundle, string resourceName, bool parentToTransform) => LoadEffect(assetBundle, resourceName, "", parentToTransform);

        internal static GameObject LoadEffect(AssetBundle assetBundle, string resourceName, string soundName) => LoadEffect(assetBundle, resourceName, soundName, false);

        /// <summary>An effect from the bundle, with the components the game needs to spawn it, registered.</summary>
        internal static GameObject LoadEffect(AssetBundle assetBundle, string resourceName, string soundName, bool parentToTransform)
        {
            GameObject newEffect = assetBundle.LoadAsset<GameObject>(resourceName);
            if (!newEffect)
            {
                Log.ErrorAssetBundle(resourceName, assetBundle.name);
                return null;
            }
            // The spawned effect destroys itself after 12 seconds.
            newEffect.AddComponent<DestroyOnTimer>().duration = 12;
            newEffect.AddComponent<UnityEngine.Networking.NetworkIdentity>();
            newEffect.AddComponent<VFXAttributes>().vfxPriority = VFXAttributes.VFXPriority.Always;
            var effect = newEffect.AddComponent<EffectComponent>();
            effect.applyScale = false;
            effect.parentToReferencedTransform = parentToTransform;
            // The effect always spawns at the referenced transform, and stays attached to it only
            // when parentToTransform is true.
            effect.positionAtReferencedTransform = true;
            effect.soundName = soundName;
            // The effect def joins Content's list, which the content pack hands to the game.
            Content.CreateAndAddEffectDef(newEffect);
            return newEffect;
        }

        /// <summary>Every renderer under the object takes the game's standard shader.</summary>
        internal static void ConvertAllRenderersToHopooShader(GameObject objectToConvert)
        {
            if (!objectToConvert) return;
            // The true argument includes renderers on inactive children.
            foreach (Renderer renderer in objectToConvert.GetComponentsInChildren<Renderer>(true))
                if (renderer && renderer.sharedMaterial) renderer.sharedMaterial = Materials.ConvertDefaultShaderToHopoo(renderer.sharedMaterial);
        }
    }

    /// <summary>The mod's materials, on the game's standard shader.</summary>
    internal static class Materials
    {
        internal static readonly Shader hotpoo = LegacyResourcesAPI.Load<Shader>("Shaders/Deferred/HGStandard");

        internal static Material LoadMaterial(AssetBundle assetBundle, string materialName)
        {
            Material material = assetBundle.LoadAsset<Material>(materialName);
            if (!material)
            {
                Log.ErrorAssetBundle(materialName, assetBundle.name);
                return new Material(hotpoo);
            }
            return ConvertDefaultShaderToHopoo(material);
        }

        internal static Material ConvertDefaultShaderToHopoo(Material material)
        {
            // The shader is changed on the given material itself, not on a copy, and the same
            // instance is returned.
            if (material.shader == hotpoo) return material;
            material.shader = hotpoo;
            return material;
        }

        internal static void SetEmission(Material material, float strength, Color color)
        {
            material.EnableKeyword("_EMISSION");
            material.SetColor("_EmColor", color);
            material.SetFloat("_EmPower", strength);
        }

        /// <summary>
        /// The values follow Unity's CullMode: 2 culls back faces and 0 culls nothing.
        /// </summary>
        internal static void SetCull(Material material, bool cull) => material.SetFloat("_Cull", cull ? 2f : 0f);
    }
}
