// Stand-in for the game's assets that the mod copies and edits (not the game's code): the survivor body it clones, the monster master, the projectile, their address keys, and the game's monsters the host spawns.
using System;
using System.Collections.Generic;
using EntityStates;
using RoR2.CharacterAI;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace RoR2BepInExPack
{
    public static class GameAssetPathsBetter
    {
        public static class RoR2_Base_LemurianBruiser
        {
            public const string LemurianBigFireball_prefab = "RoR2/Base/LemurianBruiser/LemurianBigFireball.prefab";
        }
    }
}

namespace RoR2
{
    /// <summary>Builds, once each, the game objects that the mod asks for by path or address, with the components it reads.</summary>
    public static class GameAssets
    {
        static readonly Dictionary<string, UnityEngine.Object> built = new Dictionary<string, UnityEngine.Object>();
        /// <summary>
        /// Only these three keys are built; any other path gives null from Get.
        /// </summary>
        static readonly Dictionary<string, Func<UnityEngine.Object>> makers = new Dictionary<string, Func<UnityEngine.Object>>
        {
            ["Prefabs/CharacterBodies/CommandoBody"] = () => Body("CommandoBody", TeamIndex.Player),
            ["Prefabs/CharacterMasters/CommandoMonsterMaster"] = () => Master("CommandoMonsterMaster", null),
            [RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_LemurianBruiser.LemurianBigFireball_prefab] = Fireball,
        };

        static GameAssets() => Addressables.provider = (key, type) => Get(key);

        public static UnityEngine.Object Get(string path)
        {
            if (path == null) return null;
            if (built.TryGetValue(path, out var o) && o) return o;
            return makers.TryGetValue(path, out var make) ? built[path] = make() : null;
        }

        static GameObject Prefab(string name)
        {
            var g = new GameObject(name);
            World.MakePrefab(g);
            return g;
        }

        /// <summary>A character body as the game builds one: stats, health, team, input, skills, motor, a model with a hurtbox, state machines, death and stun.</summary>
        public static GameObject Body(string name, TeamIndex team)
        {
            var g = Prefab(name);
            g.AddComponent<UnityEngine.Networking.NetworkIdentity>();
            g.AddComponent<CharacterBody>();
            g.AddComponent<HealthComponent>();
            g.AddComponent<TeamComponent>().teamIndex = team;
            g.AddComponent<InputBankTest>();
            g.AddComponent<SkillLocator>();
            var motor = g.AddComponent<CharacterMotor>();
            motor.Motor.SetCapsuleDimensions(0.5f, 1.8f, 0f);
            g.AddComponent<CharacterDirection>();
            g.AddComponent<CameraTargetParams>().cameraParams = ScriptableObject.CreateInstance<CharacterCameraParams>();
            g.AddComponent<EquipmentSlot>();
            var modelBase = new GameObject("ModelBase");
            modelBase.transform.SetParent(g.transform, false);
            modelBase.transform.localPosition = new Vector3(0, -0.9f, 0);
            var model = new GameObject("mdl" + name.Replace("Body", ""));
            model.transform.SetParent(modelBase.transform, false);
            World.MarkPlaceholder(model);
            model.AddComponent<Animator>();
            model.AddComponent<ChildLocator>();
            model.AddComponent<CharacterModel>().body = g.GetComponent<CharacterBody>();
            var hurt = model.transform.Find("MainHurtbox").gameObject;
            hurt.layer = LayerIndex.entityPrecise.intVal;
            hurt.transform.localPosition = new Vector3(0, 0.9f, 0);
            hurt.AddComponent<CapsuleCollider>();
            var box = hurt.AddComponent<HurtBox>();
            box.healthComponent = g.GetComponent<HealthComponent>();
            box.isBullseye = true;
            var group = model.AddComponent<HurtBoxGroup>();
            group.hurtBoxes = new[] { box }; group.mainHurtBox = box; box.hurtBoxGroup = group;
            var locator = g.AddComponent<ModelLocator>();
            locator.modelBaseTransform = modelBase.transform;
            locator.modelTransform = model.transform;
            g.GetComponent<CharacterDirection>().targetTransform = modelBase.transform;
            var bodyMachine = g.AddComponent<EntityStateMachine>();
            bodyMachine.customName = "Body";
            bodyMachine.initialStateType = new SerializableEntityStateType(typeof(SpawnTeleporterState));
            bodyMachine.mainStateType = new SerializableEntityStateType(typeof(GenericCharacterMain));
            var weapon = g.AddComponent<EntityStateMachine>();
            weapon.customName = "Weapon";
            weapon.initialStateType = weapon.mainStateType = new SerializableEntityStateType(typeof(Idle));
            g.AddComponent<NetworkStateMachine>().stateMachines = new[] { bodyMachine, weapon };
            var death = g.AddComponent<CharacterDeathBehavior>();
            death.deathStateMachine = bodyMachine; death.idleStateMachine = new[] { weapon };
            var hurtState = g.AddComponent<SetStateOnHurt>();
            hurtState.targetStateMachine = bodyMachine; hurtState.idleStateMachine = new[] { weapon };
            return g;
        }

        /// <summary>The game's monsters that the host spawns, for its catalogs: 480 health and no armor; the False Son dies in his sky jump.</summary>
        public static List<GameObject> Monsters()
        {
            var bodies = new List<GameObject>();
            foreach (var name in new[] { "LemurianBody", "BeetleBody", "FalseSonBossBody" })
            {
                var g = Body(name, TeamIndex.Monster);
                var body = g.GetComponent<CharacterBody>();
                // All three get the same 480 health, no growth per level and no armor, unlike the
                // game's monsters, whose stats differ per body and rise with level.
                body.baseMaxHealth = 480f; body.levelMaxHealth = 0f; body.baseArmor = 0f;
                bodies.Add(g);
            }
            bodies[2].GetComponent<CharacterDeathBehavior>().deathState = new SerializableEntityStateType(typeof(EntityStates.FalseSonBoss.SkyJumpDeathState));
            return bodies;
        }

        /// <summary>A monster master: its inventory and its AI.</summary>
        public static GameObject Master(string name, GameObject bodyPrefab)
        {
            var g = Prefab(name);
            g.AddComponent<CharacterMaster>().bodyPrefab = bodyPrefab;
            g.AddComponent<Inventory>();
            g.AddComponent<BaseAI>();
            // One skill driver only, where the game's monster masters carry several.
            g.AddComponent<AISkillDriver>().customName = "Chase";
            return g;
        }

        static GameObject Fireball()
        {
            var g = Prefab("LemurianBigFireball");
            g.layer = LayerIndex.projectile.intVal;
            g.AddComponent<UnityEngine.Networking.NetworkIdentity>();
            g.AddComponent<ProjectileController>().ghostPrefab = Prefab("LemurianBigFireballGhost");
            g.AddComponent<TeamFilter>();
            g.AddComponent<ProjectileDamage>();
            var simple = g.AddComponent<ProjectileSimple>();
            simple.desiredForwardSpeed = 60f; simple.lifetime = 5f;
            g.AddComponent<SphereCollider>().radius = 0.5f;
            var boom = g.AddComponent<ProjectileImpactExplosion>();
            boom.blastRadius = 5f; boom.lifetime = 5f;
            return g;
        }
    }
}
