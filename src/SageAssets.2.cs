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
    /// <summary>
    /// Static holder for the character's prefabs, effects and network sound events. Every field
    /// stays null until Init runs and also if its asset fails to load, so readers must check before
    /// use.
    /// </summary>
    public static class SageAssets
    {
        public static GameObject rasenganOrbPrefab;
        public static GameObject rasenShurikenOrbPrefab;
        public static GameObject energyGatherPrefab;
        public static GameObject dashTrailPrefab;
        public static GameObject clonePrefab;
        public static GameObject fukasakuPrefab;
        public static GameObject shimaPrefab;
        public static GameObject gamakichiPrefab;
        public static GameObject rasenganBlastEffect;
        public static GameObject rasenShurikenBurstEffect;
        public static GameObject swingEffect;
        public static GameObject kumiteWaveEffect;
        public static GameObject impactEffect;
        public static GameObject summonSealEffect;
        public static GameObject summonSmokeEffect;
        public static GameObject frogCallEffect;
        public static GameObject entonShurikenPrefab;
        public static GameObject entonSphereEffect;
        public static GameObject entonBlastEffect;
        public static GameObject[] rasenShurikenProjectiles;

        public static NetworkSounds kumiteHitSoundEvent;
        public static NetworkSounds kumiteFinisherHitSoundEvent;
        public static NetworkSounds rasenganBlastSoundEvent;
        public static NetworkSounds rasenShurikenTickSoundEvent;
        public static NetworkSounds diveKickLandSoundEvent;

        private static AssetBundle _assetBundle;

        /// <summary>
        /// Returns the projectile for a charge level. Out-of-range levels are clamped: with 5
        /// entries, poured 7 gives index 4 and poured -1 gives index 0. Returns null if
        /// CreateProjectiles never built the array.
        /// </summary>
        public static GameObject RasenShurikenProjectile(int poured)
        {
            return rasenShurikenProjectiles == null || rasenShurikenProjectiles.Length == 0
                ? null : rasenShurikenProjectiles[Mathf.Clamp(poured, 0, rasenShurikenProjectiles.Length - 1)];
        }

        /// <summary>
        /// The bundle is stored first because every loader below reads _assetBundle. CreateEffects
        /// must run before CreateProjectiles because the projectile ghosts clone
        /// rasenShurikenOrbPrefab, and projectiles are skipped when it is null.
        /// </summary>
        public static void Init(AssetBundle assetBundle)
        {
            _assetBundle = assetBundle;

            // Network sound events are registered with the content pack here, once per Init call.
            kumiteHitSoundEvent = Content.CreateAndAddNetworkSounds(SageSounds.kumiteHit);
            kumiteFinisherHitSoundEvent = Content.CreateAndAddNetworkSounds(SageSounds.kumiteFinisherHit);
            rasenganBlastSoundEvent = Content.CreateAndAddNetworkSounds(SageSounds.rasenganBlast);
            rasenShurikenTickSoundEvent = Content.CreateAndAddNetworkSounds(SageSounds.rasenShurikenTick);
            diveKickLandSoundEvent = Content.CreateAndAddNetworkSounds(SageSounds.diveKickLand);

            CreateEffects();
            CreateClone();
            fukasakuPrefab = CreateSummon("SageFukasaku");
            shimaPrefab = CreateSummon("SageShima");
            gamakichiPrefab = CreateSummon("SageGamakichi");
            CreateProjectiles();
        }

        private static void CreateEffects()
        {
            rasenganOrbPrefab = LoadBundlePrefab("SageRasenganOrb");
            // A failed load leaves the prefab null, so each component is only added after the null
            // check.
            if (rasenganOrbPrefab) rasenganOrbPrefab.AddComponent<SwirlRings>();

            rasenShurikenOrbPrefab = LoadBundlePrefab("SageRasenShurikenOrb");
            if (rasenShurikenOrbPrefab)
            {
                // The spinner goes on the "Blades" child only, so a prefab without that child
                // loads but doesn't spin.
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
            // An empty sound name here and below means the effect plays no sound of its own.
            entonBlastEffect = LoadScaledEffect("SageEntonBlast", "", 2.2f);
            energyGatherPrefab = LoadBundlePrefab("SageEnergyGather");
            dashTrailPrefab = LoadBundlePrefab("SageDashTrail");
            rasenganBlastEffect = LoadScaledEffect("SageRasenganBlast", "", 2f);
            rasenShurikenBurstEffect = LoadScaledEffect("SageRasenShurikenBurst", SageSounds.rasenShurikenBurst, 2.5f);
            impactEffect = LoadScaledEffect("SageImpact", "", 2f);
            summonSmokeEffect = LoadScaledEffect("SageSummonSmoke", SageSounds.summonPuff, 2f);
            summonSealEffect = LoadScaledEffect("SageSummonSeal", "", 3.2f);

            // These effects skip LoadScaledEffect, so they keep applyScale and pooling as loaded
            // and only get their lifetime changed.
            frogCallEffect = Asset.LoadEffect(_assetBundle, "SageFrogCall", "", false);
            if (frogCallEffect) frogCallEffect.GetComponent<DestroyOnTimer>().duration = 1.3f;
            kumiteWaveEffect = Asset.LoadEffect(_assetBundle, "SageKumiteWave", "", false);
            if (kumiteWaveEffect) kumiteWaveEffect.GetComponent<DestroyOnTimer>().duration = 1f;
            swingEffect = Asset.LoadEffect(_assetBundle, "SageSwingEffect", true);
        }

        /// <summary>
        /// Logs the missing name and bundle but still returns null, so callers must null-check.
        /// </summary>
        private static GameObject LoadBundlePrefab(string name)
        {
            GameObject prefab = _assetBundle.LoadAsset<GameObject>(name);
            if (!prefab) Log.ErrorAssetBundle(name, _assetBundle.name);
            return prefab;
        }

        /// <summary>
        /// Loads an effect that scales with the spawn data and lives for lifetime seconds. Pooling
        /// is turned off for it. Each named component must exist on the prefab, or GetComponent
        /// returns null and the assignment throws.
        /// </summary>
        static GameObject LoadScaledEffect(string name, string soundName, float lifetime)
        {
            GameObject effect = Asset.LoadEffect(_assetBundle, name, soundName, false);
            if (effect)
            {
                effect.GetComponent<EffectComponent>().applyScale = true;
                effect.GetComponent<DestroyOnTimer>().duration = lifetime;
                effect.GetComponent<VFXAttributes>().DoNotPool = true;
            }
            return effect;
        }

        private static void CreateClone()
        {
            clonePrefab = LoadBundlePrefab("mdlNarutoSageClone");
            if (!clonePrefab) return;
            // Colliders are removed with allowDestroyingAssets set to true because this edits the
            // loaded bundle asset itself. Without them the clone model can't block or be hit.
            Asset.ConvertAllRenderersToHopooShader(clonePrefab);
            foreach (Collider collider in clonePrefab.GetComponentsInChildren<Collider>(true))
                Object.DestroyImmediate(collider, true);
            // Keeps the skinned mesh bounds updating so an animated clone isn't culled when it
            // moves outside its rest bounds.
            foreach (SkinnedMeshRenderer renderer in clonePrefab.GetComponentsInChildren<SkinnedMeshRenderer>(true))
                renderer.updateWhenOffscreen = true;
        }

        /// <summary>
        /// Returns null for a missing summon, so the matching field in Init stays null.
        /// </summary>
        private static GameObject CreateSummon(string name)
        {
            GameObject prefab = LoadBundlePrefab(name);
            if (!prefab) return null;
            Asset.ConvertAllRenderersToHopooShader(prefab);
            foreach (Collider collider in prefab.GetComponentsInChildren<Collider>(true))
                Object.DestroyImmediate(collider, true);
            return prefab;
        }

        private static void CreateProjectiles()
        {
            GameObject fireball = LoadVanillaAsset<GameObject>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_LemurianBruiser.LemurianBigFireball_prefab);
            // Without the source fireball or the orb visual no projectiles are built, and
            // RasenShurikenProjectile then returns null.
            if (!fireball || !rasenShurikenOrbPrefab) return;

            // Index equals charge level, 0 through 4. The array length must match the loop bound.
            rasenShurikenProjectiles = new GameObject[5];
            for (int poured = 0; poured <= 4; poured++)
                rasenShurikenProjectiles[poured] = CreateRasenShurikenProjectile(fireball, poured);
        }

        static GameObject CreateRasenShurikenProjectile(GameObject fireball, int poured)
        {
            // For example, if ScaleFactor(poured) returns 1, the ghost gets a scale of 1.6.
            float scale = 1.6f * RasenShurikenCharge.ScaleFactor(poured);

            // The fireball is cloned rather than edited, so the base game's asset is left
            // untouched. Each charge level needs a unique name, hence the suffix.
            GameObject projectile = PrefabAPI.InstantiateClone(fireball, "NarutoSageRasenShurikenProjectile" + poured, true);
            // These components are stripped so the copy keeps none of the fireball's own hit,
            // lingering damage or explosion behavior.
            foreach (ProjectileSingleTargetImpact impact in projectile.GetComponentsInChildren<ProjectileSingleTargetImpact>(true))
                Object.DestroyImmediate(impact);
            foreach (ProjectileDotZone zone in projectile.GetComponentsInChildren<ProjectileDotZone>(true))
                Object.DestroyImmediate(zone);
            foreach (ProjectileImpactExplosion explosion in projectile.GetComponentsInChildren<ProjectileImpactExplosion>(true))
                Object.DestroyImmediate(explosion);

            GameObject ghost = PrefabAPI.InstantiateClone(rasenShurikenOrbPrefab, "NarutoSageRasenShurikenGhost" + poured, false);
            ghost.transform.localScale = Vector3.one * scale;
            // Scale comes from the ghost's own localScale set above, not from the projectile.
            ghost.AddComponent<ProjectileGhostController>().inheritScaleFromProjectile = false;

            ProjectileController controller = projectile.GetComponent<ProjectileController>();
            controller.ghostPrefab = ghost;
            // Whichever of the two field names exists is set to an empty reference so the
            // ghostPrefab assigned above is used. If neither exists, nothing is set.
            FieldInfo ghostAddress = typeof(ProjectileController).GetField("ghostPrefabAddress") ??
                                     typeof(ProjectileController).GetField("ghostPrefabReference");
            ghostAddress?.SetValue(controller, new AssetReferenceT<GameObject>(string.Empty));

            ProjectileSimple simple = projectile.GetComponent<ProjectileSimple>();
            if (simple)
            {
                // 80 units/s for 4.5 s gives a reach of up to 360 units.
                simple.desiredForwardSpeed = 80f;
                simple.lifetime = 4.5f;
            }

            SphereCollider collider = projectile.GetComponent<SphereCollider>();
            if (collider) collider.radius = 0.4f;

            ProjectileDamage damage = projectile.GetComponent<ProjectileDamage>();
            if (damage) damage.damageType = DamageTypeCombo.GenericSpecial;

            // Runs after stripping so the new controller is the projectile's only custom behavior
            // before it is registered.
            projectile.AddComponent<RasenShurikenController>().poured = poured;
            Content.AddProjectilePrefab(projectile);
            return projectile;
        }

        public static T LoadVanillaAsset<T>(string guid) where T : Object
        {
            // Blocks until the addressable has loaded. Logs and returns null on failure.
            T asset = Addressables.LoadAssetAsync<T>(guid).WaitForCompletion();
            if (!asset) Log.Error("Could not load vanilla asset " + guid + " as " + typeof(T).Name);
            return asset;
        }
    }
}
