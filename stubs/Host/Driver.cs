// The host driver (not the game's code): does what the loader and the game do around a plug-in, for the example and the tests.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using RoR2;
using RoR2.Achievements;
using RoR2.ContentManagement;
using UnityEngine;

namespace Host
{
    public class Driver
    {
        public BaseUnityPlugin plugin;
        public LocalUser user;
        public CharacterBody player;
        public List<string> Log => World.log;
        readonly Dictionary<string, bool> buttons = new Dictionary<string, bool>();
        readonly Dictionary<string, int> loadout = new Dictionary<string, int>();
        Vector3 move, aim = Vector3.forward;

        /// <summary>The loader's part: a fresh world, the plugin constructed on its own object and woken; then the game loads the content and its catalogs.</summary>
        /// <remarks>The game loads a plugin once: a later call for the same plugin starts a new scene with the plugin and content already loaded.</remarks>
        public static Driver Load(Type pluginType)
        {
            // The game's texts and the log's numbers are written the same way on every machine.
            System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            var d = new Driver();
            GenericSkill.choose = d.Choice;
            CharacterMaster.chooseSkin = d.SkinOf;
            UnityEngine.Random.InitState(1);
            if (loaded && loaded.GetType() == pluginType)
            {
                World.ResetScene();
                d.plugin = loaded;
                return d;
            }
            World.Reset();
            var manager = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(manager);
            d.plugin = loaded = (BaseUnityPlugin)manager.AddComponent(pluginType);
            World.Log($"[Host] loaded plugin {d.plugin.Info.Metadata.Name} {d.plugin.Info.Metadata.Version}");
            ContentManager.LoadContent();
            RoR2Application.Loaded();
            return d;
        }
        static BaseUnityPlugin loaded;

        /// <summary>A new run and stage, with the local user and its network user; the user's achievements start tracking.</summary>
        public void StartRun(DifficultyIndex difficulty = DifficultyIndex.Normal)
        {
            AchievementManager.UninstallAll();
            if (user == null)
            {
                user = new LocalUser();
                var nu = new GameObject("NetworkUser").AddComponent<NetworkUser>();
                nu.localUser = user;
                user.currentNetworkUser = nu;
            }
            foreach (var old in UnityEngine.Object.FindObjectsOfType<Run>()) UnityEngine.Object.DestroyImmediate(old.gameObject);
            new GameObject("Run").AddComponent<Run>().selectedDifficulty = difficulty;
            new GameObject("Stage").AddComponent<Stage>();
            AchievementManager.InstallFor(user);
            World.Log($"[Host] run started ({difficulty})");
        }

        /// <summary>The run ends: won, or obliterated, or lost.</summary>
        public void EndRun(string ending)
        {
            var def = ScriptableObject.CreateInstance<GameEndingDef>();
            def.cachedName = ending; def.isWin = ending == "MainEnding";
            World.Log($"[Host] run ends ({ending})");
            Run.instance.EndGame(def);
        }

        /// <summary>The player's master spawns its body from the catalog, with the user's loadout.</summary>
        public CharacterBody SpawnPlayer(string bodyName, Vector3 position = default)
        {
            if (Run.instance == null) StartRun();
            var prefab = BodyCatalog.FindBodyPrefab(bodyName) ?? throw new ArgumentException("no body " + bodyName);
            var masterObject = new GameObject("PlayerMaster");
            var master = masterObject.AddComponent<CharacterMaster>();
            masterObject.AddComponent<Inventory>();
            master.teamIndex = TeamIndex.Player;
            master.bodyPrefab = prefab;
            masterObject.AddComponent<PlayerCharacterMasterController>().networkUser = user.currentNetworkUser;
            user.currentNetworkUser.master = master;
            player = master.SpawnBody(position + Vector3.up, Quaternion.identity);
            var hud = new GameObject("HUD", typeof(RectTransform));
            var h = hud.AddComponent<RoR2.UI.HUD>();
            h.targetBodyObject = player.gameObject; h.targetMaster = master; h.localUserViewer = user;
            World.Log($"[Host] player spawned as {bodyName}");
            return player;
        }

        /// <summary>A body of the catalog on the monster team, with the AI master the game finds for it; a test may give it other health.</summary>
        public CharacterBody SpawnMonster(Vector3 position, string name = "LemurianBody", float health = 0f)
        {
            var prefab = BodyCatalog.FindBodyPrefab(name) ?? throw new ArgumentException("no body " + name);
            var master = MasterCatalog.FindAiMaster(prefab) ?? throw new ArgumentException("no AI master for " + name);
            var body = SpawnWithMaster(prefab, master, position, TeamIndex.Monster);
            if (health <= 0f) return body;
            body.baseMaxHealth = health; body.levelMaxHealth = 0;
            body.RecalculateStats();
            body.healthComponent.health = body.maxHealth;
            return body;
        }

        /// <summary>A wall of the world, 1 m thick, across the way ahead: its near face stands on the ground at this place.</summary>
        public GameObject Wall(Vector3 at, float width, float height)
        {
            var wall = new GameObject("Wall") { layer = LayerIndex.world.intVal };
            wall.AddComponent<BoxCollider>().size = new Vector3(width, height, 1f);
            wall.transform.position = at + new Vector3(0, height / 2f, 0.5f);
            World.Log($"[Host] wall {width} wide, {height} high at {at}");
            return wall;
        }

        /// <summary>A body from the catalog (a partner, a rival) with the given master prefab, as the game or the framework spawns it.</summary>
        public CharacterBody SpawnWithMaster(GameObject bodyPrefab, GameObject masterPrefab, Vector3 position, TeamIndex team)
        {
            var masterObject = UnityEngine.Object.Instantiate(masterPrefab);
            var master = masterObject.GetComponent<CharacterMaster>();
            master.bodyPrefab = bodyPrefab;
            master.teamIndex = team;
            var body = master.SpawnBody(position + Vector3.up, Quaternion.identity);
            World.Log($"[Host] spawned {body.name} ({team}) at {position}");
            return body;
        }

        /// <summary>A partner character, as a partner mod would register it with the bond framework and the game, spawned by its body name.</summary>
        public CharacterBody SpawnPartner(string bodyName, Vector3 position, Func<CharacterBody, bool> transformed = null, TeamIndex team = TeamIndex.Player)
        {
            KizunaMod.Kizuna.RegisterCharacter(bodyName, transformed ?? (b => false), null);
            var prefab = BodyCatalog.FindBodyPrefab(bodyName);
            if (!prefab)
            {
                prefab = GameAssets.Body(bodyName, team);
                BodyCatalog.Register(new[] { prefab });
                var survivor = ScriptableObject.CreateInstance<SurvivorDef>();
                survivor.cachedName = bodyName; survivor.bodyPrefab = prefab;
                SurvivorCatalog.Register(new[] { survivor });
            }
            var master = GameAssets.Master(bodyName.Replace("Body", "Master"), prefab);
            master.GetComponent<RoR2.CharacterAI.BaseAI>().enabled = false;
            return SpawnWithMaster(prefab, master, position, team);
        }

        /// <summary>A rival registered with the bond framework, spawned as the framework spawns it: its master, on the monster team.</summary>
        public CharacterBody SpawnRival(string rivalName, Vector3 position)
        {
            var master = KizunaMod.KizunaRivals.masters.TryGetValue(rivalName, out var m) ? m : throw new ArgumentException("no rival " + rivalName);
            var body = SpawnWithMaster(master.GetComponent<CharacterMaster>().bodyPrefab, master, position, TeamIndex.Monster);
            body.master.isBoss = true;
            return body;
        }

        /// <summary>The character select: the survivor's display model on the local user's mannequin slot.</summary>
        public GameObject ShowLobby(string bodyName)
        {
            if (user == null) StartRun();
            var survivor = SurvivorCatalog.allSurvivorDefs.FirstOrDefault(s => s.bodyPrefab && s.bodyPrefab.name == bodyName) ?? throw new ArgumentException("no survivor " + bodyName);
            var slot = new GameObject("SurvivorMannequinSlot").AddComponent<RoR2.SurvivorMannequins.SurvivorMannequinSlotController>();
            slot.networkUser = user.currentNetworkUser;
            var display = UnityEngine.Object.Instantiate(survivor.displayPrefab, slot.transform);
            World.Log($"[Host] lobby shows {display.name}");
            string Locked(UnlockableDef unlock) => unlock && !user.userProfile.HasUnlockable(unlock) ? " (locked)" : "";
            World.Log($"[Lobby] {Language.GetString(survivor.displayNameToken)}: {Language.GetString(survivor.descriptionToken).Replace("\n", " ")}");
            foreach (var skill in survivor.bodyPrefab.GetComponents<GenericSkill>())
                World.Log($"[Lobby] {skill.skillName}: " + string.Join(", ", skill.skillFamily.variants.Select(v => Language.GetString(v.skillDef.skillNameToken) + Locked(v.unlockableDef))));
            var skins = survivor.bodyPrefab.GetComponent<ModelLocator>().modelTransform.GetComponent<ModelSkinController>();
            World.Log("[Lobby] skins: " + string.Join(", ", skins.skins.Select(s => Language.GetString(s.nameToken) + Locked(s.unlockableDef))));
            return display;
        }

        /// <summary>The game's language, by its code.</summary>
        public void SetLanguage(string code)
        {
            if (!Language.strings.ContainsKey(code)) throw new ArgumentException("no language " + code);
            Language.currentLanguageName = code;
        }

        // ---- inputs --------------------------------------------------------------------------------------------
        public void SetButton(string name, bool down) => buttons[name] = down;
        public void Move(Vector3 direction) => move = direction;
        public void Aim(Vector3 direction) => aim = direction;
        public void Key(KeyCode key, bool down) => Input.SetKey(key, down);
        /// <summary>Presses (or releases) the d-pad of the local user's gamepad: up or down.</summary>
        public void Pad(string direction, bool down)
        {
            var pad = ((Rewired.Joystick)user.inputPlayer.controllers.Joysticks[0]).template;
            (direction == "up" ? pad.upButton : direction == "down" ? pad.downButton : throw new ArgumentException("no d-pad direction " + direction)).Set(down);
        }

        void PushInputs()
        {
            var bank = player ? player.inputBank : null;
            if (!bank) return;
            bool B(string n) => buttons.TryGetValue(n, out bool b) && b;
            bank.skill1.PushState(B("primary")); bank.skill2.PushState(B("secondary"));
            bank.skill3.PushState(B("utility")); bank.skill4.PushState(B("special"));
            bank.jump.PushState(B("jump")); bank.sprint.PushState(B("sprint"));
            bank.moveVector = move; bank.aimDirection = aim;
        }

        // ---- loadout, profile, items, console ------------------------------------------------------------------
        /// <summary>Chooses a skill variant for a slot of the player's next body; a locked variant needs its unlockable in the profile.</summary>
        public bool Choose(string slot, int variant, string bodyName)
        {
            var prefab = BodyCatalog.FindBodyPrefab(bodyName);
            var skill = prefab ? prefab.GetComponents<GenericSkill>().FirstOrDefault(s => s.skillName == slot) : null;
            if (!skill || variant < 0 || variant >= skill.skillFamily.variants.Length) throw new ArgumentException($"no {slot} variant {variant} for {bodyName}");
            var unlock = skill.skillFamily.variants[variant].unlockableDef;
            if (unlock && (user == null || !user.userProfile.HasUnlockable(unlock))) { World.Log($"[Host] {slot} variant {variant} is locked ({unlock.cachedName})"); return false; }
            loadout[bodyName + "/" + slot] = variant;
            return true;
        }
        /// <summary>Chooses the skin of the player's next body; a locked skin needs its unlockable in the profile.</summary>
        public bool ChooseSkin(string bodyName, int skin)
        {
            var prefab = BodyCatalog.FindBodyPrefab(bodyName);
            var skins = prefab ? prefab.GetComponent<ModelLocator>().modelTransform.GetComponent<ModelSkinController>() : null;
            if (!skins || skin < 0 || skin >= skins.skins.Length) throw new ArgumentException($"no skin {skin} for {bodyName}");
            var unlock = skins.skins[skin].unlockableDef;
            if (unlock && (user == null || !user.userProfile.HasUnlockable(unlock))) { World.Log($"[Host] skin {skin} is locked ({unlock.cachedName})"); return false; }
            skinChoice[bodyName] = skin;
            return true;
        }
        readonly Dictionary<string, int> skinChoice = new Dictionary<string, int>();
        int SkinOf(CharacterMaster master) => master.bodyPrefab && skinChoice.TryGetValue(master.bodyPrefab.name, out int s) ? s : 0;

        int Choice(GenericSkill skill) => loadout.TryGetValue(skill.gameObject.name.Replace("(Clone)", "") + "/" + skill.skillName, out int v) ? v : 0;

        public void Unlock(string unlockableName)
        {
            if (user == null) StartRun();
            user.userProfile.GrantUnlockable(UnlockableCatalog.GetUnlockableDef(unlockableName) ?? throw new ArgumentException("no unlockable " + unlockableName));
        }

        public void Give(string itemName, int count)
        {
            var def = ItemCatalog.FindItemDef(itemName) ?? throw new ArgumentException("no item " + itemName);
            player.master.inventory.GiveItem(def, count);
        }

        /// <summary>The bond framework plays a combo for the player: on his nearest enemy ahead, with his nearest bonded partner as the part's partner.</summary>
        public KizunaMod.KizunaPart Combo(string name)
        {
            var combo = KizunaMod.KizunaCombos.Data(name) ?? throw new ArgumentException("no combo " + name);
            var foe = KizunaMod.KizunaKit.Enemies(player, player.corePosition, float.MaxValue)
                .Where(b => Vector3.Dot(b.corePosition - player.corePosition, aim) > 0f)
                .OrderBy(b => (b.corePosition - player.corePosition).sqrMagnitude).FirstOrDefault() ?? throw new ArgumentException("no enemy ahead for combo " + name);
            var partner = CharacterBody.readOnlyInstancesList.Where(b => KizunaMod.Kizuna.AreBonded(player, b))
                .OrderBy(b => (b.corePosition - player.corePosition).sqrMagnitude).FirstOrDefault();
            return KizunaMod.KizunaCombos.Play(name, combo, player, foe.corePosition, partner)
                ?? throw new ArgumentException($"no part of {player.name} is registered for combo {name}");
        }

        public void Command(string line) => RoR2.Console.SubmitCmd(user?.currentNetworkUser, line);

        /// <summary>Steps the world in fixed steps of Time.fixedDeltaTime for about this many seconds.</summary>
        public void Step(float seconds)
        {
            int n = Math.Max(1, (int)Math.Round(seconds / Time.fixedDeltaTime));
            for (int i = 0; i < n; i++)
            {
                PushInputs();
                World.Tick();
                AchievementManager.Update();
            }
        }

        /// <summary>The parts of the player's model that its skins switch, and that it wears now.</summary>
        public List<string> Meshes()
        {
            var model = player ? player.modelLocator.modelTransform : null;
            var skins = model ? model.GetComponent<ModelSkinController>() : null;
            if (!skins) return new List<string>();
            var worn = model.GetComponentsInChildren<Transform>(true).Where(t => t.gameObject.activeSelf).Select(t => t.gameObject.name).ToList();
            return skins.skins.SelectMany(s => s.gameObjectActivations).Select(a => a.gameObject.name).Distinct().Where(worn.Contains).ToList();
        }

        /// <summary>The player's buffs with their counts.</summary>
        public Dictionary<string, int> Buffs()
        {
            var result = new Dictionary<string, int>();
            if (!player) return result;
            for (int i = 0; i < BuffCatalog.buffCount; i++)
            {
                int n = player.GetBuffCount((BuffIndex)i);
                if (n > 0) result[BuffCatalog.GetBuffDef((BuffIndex)i).name] = n;
            }
            return result;
        }
    }
}
