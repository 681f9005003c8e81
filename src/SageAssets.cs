/*
 * Loads and prepares Sage Naruto's prefabs, effects and network sound events. Init stores the
 * asset bundle in a shared static field, and LoadBundlePrefab and LoadScaledEffect read that
 * field, so Init has to run before either one. Init then registers five sound events and builds,
 * in this order, the effects, the clone, three summon toads and the projectiles. Prefabs loaded
 * from the bundle are changed in place. Each Rasen Shuriken projectile is a networked clone of a
 * given projectile prefab, with its vanilla hit components swapped for a RasenShurikenController.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.AddressableAssets;
using R2API;
using RoR2;
using RoR2.Projectile;
using NarutoSageMod.Modules;
using NarutoSageMod.Survivors.NarutoSage.Components;
using NarutoSageMod.Survivors.NarutoSage.SkillStates;

namespace NarutoSageMod.Survivors.NarutoSage
{
    public static partial class SageAssets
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
        /// <summary>
        /// These stay null until Init registers them through Content.
        /// </summary>
        public static NetworkSounds kumiteHitSoundEvent;
        public static NetworkSounds kumiteFinisherHitSoundEvent;
        public static NetworkSounds rasenganBlastSoundEvent;
        public static NetworkSounds rasenShurikenTickSoundEvent;
        public static NetworkSounds diveKickLandSoundEvent;

        /// <summary>
        /// Set once by Init. Every bundle load in this class reads it, so the loaders depend on
        /// Init having run first.
        /// </summary>
        private static AssetBundle _assetBundle;

        public static void Init(AssetBundle assetBundle)
        {
            _assetBundle = assetBundle;

            // Each event wraps one sound name from SageSounds and is added to the mod's content as
            // it is created.
            kumiteHitSoundEvent = Content.CreateAndAddNetworkSounds(SageSounds.kumiteHit);
            kumiteFinisherHitSoundEvent = Content.CreateAndAddNetworkSounds(SageSounds.kumiteFinisherHit);
            rasenganBlastSoundEvent = Content.CreateAndAddNetworkSounds(SageSounds.rasenganBlast);
            rasenShurikenTickSoundEvent = Content.CreateAndAddNetworkSounds(SageSounds.rasenShurikenTick);
            diveKickLandSoundEvent = Content.CreateAndAddNetworkSounds(SageSounds.diveKickLand);

            // Effects are built before projectiles because CreateRasenShurikenProjectile clones
            // rasenShurikenOrbPrefab for its ghost, so that field must already hold a prefab when
            // any projectile is made.
            CreateEffects();
            CreateClone();
            // If a toad is missing from the bundle, its field is left null and the rest of Init
            // still runs.
            fukasakuPrefab = CreateSummon("SageFukasaku");
            shimaPrefab = CreateSummon("SageShima");
            gamakichiPrefab = CreateSummon("SageGamakichi");
            CreateProjectiles();
        }

        // Loads a GameObject from this mod's bundle and logs if it is missing.
        private static GameObject LoadBundlePrefab(string name)
        {
            GameObject target = _assetBundle.LoadAsset<GameObject>(name);
            // Unity's overloaded bool test treats a missing asset as false. The name is logged,
            // but null is still returned, so callers must check the result.
            if (!target)
            {
                Log.ErrorAssetBundle(name, _assetBundle.name);
            }
            return target;
        }

        private static GameObject LoadScaledEffect(string name, string soundName, float lifetime)
        {
            GameObject effect = Asset.LoadEffect(_assetBundle, name, soundName, false);
            // Scale, lifetime and pooling are changed only on a prefab that loaded, and all three
            // components are expected to be on it already.
            if (effect)
            {
                // With applyScale on, the effect takes its size from the spawn data. DoNotPool
                // stops pooling, so every spawn is a fresh instance that DestroyOnTimer removes
                // after lifetime seconds.
                effect.GetComponent<EffectComponent>().applyScale = true;
                effect.GetComponent<DestroyOnTimer>().duration = lifetime;
                effect.GetComponent<VFXAttributes>().DoNotPool = true;
            }
            return effect;
        }

        private static void CreateClone()
        {
            // Same Hopoo swap and collider strip as the summon toads below.
            clonePrefab = LoadBundlePrefab("mdlNarutoSageClone");
            if (!clonePrefab)
            {
                return;
            }
            Asset.ConvertAllRenderersToHopooShader(clonePrefab);
            // Colliders are removed from every child, inactive ones included. The second argument
            // to DestroyImmediate is true because the prefab is an asset loaded from the bundle,
            // not a scene object.
            foreach (Collider col in clonePrefab.GetComponentsInChildren<Collider>(true))
            {
                UnityEngine.Object.DestroyImmediate(col, true);
            }
            foreach (SkinnedMeshRenderer smr in clonePrefab.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                // Keeps the skinned bounds updated, so the clone's meshes are not culled when
                // animation moves them outside their stored bounds.
                smr.updateWhenOffscreen = true;
            }
        }

        /// <summary>
        /// Runs the same steps as CreateClone, except that skinned meshes keep their default
        /// offscreen setting. Returns null when the bundle lacks the prefab.
        /// </summary>
        private static GameObject CreateSummon(string name)
        {
            GameObject summon = LoadBundlePrefab(name);
            if (!summon)
            {
                return null;
            }

            Asset.ConvertAllRenderersToHopooShader(summon);
            foreach (Collider col in summon.GetComponentsInChildren<Collider>(true))
            {
                UnityEngine.Object.DestroyImmediate(col, true);
            }

            return summon;
        }

        // Loads a vanilla asset through Addressables and logs if it is missing.
        public static T LoadVanillaAsset<T>(string guid) where T : UnityEngine.Object
        {
            // WaitForCompletion blocks until the Addressables load finishes, so the asset is
            // returned directly. On failure, the key and type are logged and null is returned.
            T asset = Addressables.LoadAssetAsync<T>(guid).WaitForCompletion();
            if (!asset)
            {
                Log.Error("Could not load vanilla asset " + guid + " as " + typeof(T).Name);
            }

            return asset;
        }

        private static GameObject CreateRasenShurikenProjectile(GameObject fireball, int poured)
        {
            // ScaleFactor turns the poured amount into a size, and the ghost is 1.6 times that.
            // For example, a factor of 1.5 gives a ghost scale of 2.4.
            float ratio = 1.6f * RasenShurikenCharge.ScaleFactor(poured);
            // The name includes poured, so poured 3 becomes NarutoSageRasenShurikenProjectile3 and
            // each amount gets its own prefab. The true argument asks PrefabAPI to register the
            // clone for networking.
            GameObject copy = PrefabAPI.InstantiateClone(fireball, "NarutoSageRasenShurikenProjectile" + poured, true);

            // Strip off vanilla's impact, damage zone and explosion so the component below handles the hits.
            foreach (ProjectileSingleTargetImpact impact in copy.GetComponentsInChildren<ProjectileSingleTargetImpact>(true))
            {
                UnityEngine.Object.DestroyImmediate(impact);
            }
            foreach (ProjectileDotZone dotZone in copy.GetComponentsInChildren<ProjectileDotZone>(true))
            {
                UnityEngine.Object.DestroyImmediate(dotZone);
            }
            foreach (ProjectileImpactExplosion explosion in copy.GetComponentsInChildren<ProjectileImpactExplosion>(true))
            {
                UnityEngine.Object.DestroyImmediate(explosion);
            }

            // Build this clone's own ghost out of the Rasen Shuriken orb, replacing the fireball ghost.
            GameObject ghost = PrefabAPI.InstantiateClone(rasenShurikenOrbPrefab, "NarutoSageRasenShurikenGhost" + poured, false);
            // The orb clone is scaled by ratio directly, because its ghost controller is set not
            // to inherit the projectile's scale.
            ghost.transform.localScale = Vector3.one * ratio;
            // The ghost keeps its own scale rather than the projectile's.
            ghost.AddComponent<ProjectileGhostController>().inheritScaleFromProjectile = false;

            ProjectileController controller = copy.GetComponent<ProjectileController>();
            controller.ghostPrefab = ghost;
            // The clone may still reference the fireball ghost by address, so clear that reference too.
            FieldInfo ghostField = typeof(ProjectileController).GetField("ghostPrefabAddress")
                                                    ?? typeof(ProjectileController).GetField("ghostPrefabReference");
            // Whichever of the two field names exists receives an empty reference. If neither
            // exists, the null-conditional skips the write.
            ghostField?.SetValue(controller, new AssetReferenceT<GameObject>(string.Empty));

            // Set the shot's own speed and lifetime.
            ProjectileSimple simple = copy.GetComponent<ProjectileSimple>();
            // Speed comes from SageStaticValues, and lifetime is 4.5 seconds. Both are skipped if
            // the copy has no ProjectileSimple.
            if (simple)
            {
                simple.desiredForwardSpeed = SageStaticValues.rasenShurikenSpeed;
                simple.lifetime = 4.5f;
            }

            SphereCollider bodyCollider = copy.GetComponent<SphereCollider>();
            if (bodyCollider)
            {
                // A small hit radius for the body.
                bodyCollider.radius = 0.4f;
            }

            // Counts as special skill damage.
            ProjectileDamage damage = copy.GetComponent<ProjectileDamage>();
            if (damage)
            {
                damage.damageType = DamageTypeCombo.GenericSpecial;
            }

            RasenShurikenController behavior = copy.AddComponent<RasenShurikenController>();
            // The controller receives the same poured amount that this prefab's name and ghost
            // scale were built from.
            behavior.poured = poured;

            // The projectile is registered with content before it is returned.
            Content.AddProjectilePrefab(copy);
            return copy;
        }
    }
}
