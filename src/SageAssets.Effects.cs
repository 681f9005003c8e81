/*
 * Builds the Sage survivor's visual effects from the asset bundle and one Rasen Shuriken
 * projectile per charge level, then serves the variant matching a charge count. CreateEffects
 * loads prefabs, attaches spin components and sets effect lifetimes. CreateProjectiles reads
 * rasenShurikenOrbPrefab, so it has to run after CreateEffects. RasenShurikenProjectile picks from
 * the array CreateProjectiles fills.
 */
using NarutoSageMod.Modules;
using NarutoSageMod.Survivors.NarutoSage.Components;
using NarutoSageMod.Survivors.NarutoSage.SkillStates;
using R2API;
using RoR2;
using RoR2.Projectile;
using System.Reflection;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace NarutoSageMod.Survivors.NarutoSage
{
    public static partial class SageAssets
    {
        public static GameObject RasenShurikenProjectile(int poured)
        {
            // Returns null if CreateProjectiles never filled the array. Otherwise the charge is
            // clamped into range: with five entries, poured 7 picks index 4 and -1 picks index 0.
            return rasenShurikenProjectiles == null || rasenShurikenProjectiles.Length == 0
                ? null : rasenShurikenProjectiles[Mathf.Clamp(poured, 0, rasenShurikenProjectiles.Length - 1)];
        }

        private static void CreateEffects()
        {
            rasenganOrbPrefab = LoadBundlePrefab("SageRasenganOrb");
            // Components are added only when the bundle load succeeded; a missing prefab leaves
            // the field null.
            if (rasenganOrbPrefab) rasenganOrbPrefab.AddComponent<SwirlRings>();

            rasenShurikenOrbPrefab = LoadBundlePrefab("SageRasenShurikenOrb");
            if (rasenShurikenOrbPrefab)
            {
                // Only the child named Blades gets SpinAround, so the blades turn while the rest
                // of the orb stays still.
                Transform blades = rasenShurikenOrbPrefab.transform.Find("Blades");
                if (blades) blades.gameObject.AddComponent<SpinAround>();
            }

            entonShurikenPrefab = LoadBundlePrefab("SageEntonShuriken");
            if (entonShurikenPrefab)
            {
                Transform blades = entonShurikenPrefab.transform.Find("Blades");
                if (blades) blades.gameObject.AddComponent<SpinAround>();
            }

            entonSphereEffect = LoadScaledEffect("SageEntonSphere", SageSounds.rasenShurikenBurst, 1.6f);
            entonBlastEffect = LoadScaledEffect("SageEntonBlast", "", 2.2f);
            energyGatherPrefab = LoadBundlePrefab("SageEnergyGather");
            dashTrailPrefab = LoadBundlePrefab("SageDashTrail");
            rasenganBlastEffect = LoadScaledEffect("SageRasenganBlast", "", 2f);
            rasenShurikenBurstEffect = LoadScaledEffect("SageRasenShurikenBurst", SageSounds.rasenShurikenBurst, 2.5f);
            impactEffect = LoadScaledEffect("SageImpact", "", 2f);
            summonSmokeEffect = LoadScaledEffect("SageSummonSmoke", SageSounds.summonPuff, 2f);
            summonSealEffect = LoadScaledEffect("SageSummonSeal", "", 3.2f);

            frogCallEffect = Asset.LoadEffect(_assetBundle, "SageFrogCall", "", false);
            // Overrides the prefab's own DestroyOnTimer lifetime, so the effect lasts 1.3 seconds.
            if (frogCallEffect) frogCallEffect.GetComponent<DestroyOnTimer>().duration = 1.3f;
            kumiteWaveEffect = Asset.LoadEffect(_assetBundle, "SageKumiteWave", "", false);
            if (kumiteWaveEffect) kumiteWaveEffect.GetComponent<DestroyOnTimer>().duration = 1f;
            swingEffect = Asset.LoadEffect(_assetBundle, "SageSwingEffect", true);
        }

        private static void CreateProjectiles()
        {
            GameObject fireball = LoadVanillaAsset<GameObject>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_LemurianBruiser.LemurianBigFireball_prefab);
            // Both the vanilla fireball and the orb visual are needed. Returning early leaves the
            // array null, so RasenShurikenProjectile then returns null.
            if (!fireball || !rasenShurikenOrbPrefab) return;

            // Index equals charge level, 0 through 4.
            rasenShurikenProjectiles = new GameObject[SageStaticValues.maxCharges + 1];
            // The inclusive bound gives maxCharges + 1 entries, so charge 0 also has a projectile.
            for (int poured = 0; poured <= SageStaticValues.maxCharges; poured++)
                rasenShurikenProjectiles[poured] = CreateRasenShurikenProjectile(fireball, poured);
        }
    }
}
