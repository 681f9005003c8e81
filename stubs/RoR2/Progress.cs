// Stand-in for the game's achievements, console and content loading (not the game's code): found by their attributes in opted-in assemblies, tracked for the local user, run on command.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace RoR2
{
    [AttributeUsage(AttributeTargets.Class)]
    public class RegisterAchievementAttribute : Attribute
    {
        public readonly string identifier, unlockableRewardIdentifier;
        public readonly uint lunarCoinReward;
        public readonly Type serverTrackerType;
        /// <summary>
        /// The prerequisite identifier is accepted but never stored, so no achievement here waits
        /// on another. The game's attribute keeps that identifier.
        /// </summary>
        public RegisterAchievementAttribute(string identifier, string unlockableRewardIdentifier, string prerequisiteAchievementIdentifier, uint lunarCoinReward, Type serverTrackerType = null)
        {
            this.identifier = identifier; this.unlockableRewardIdentifier = unlockableRewardIdentifier;
            this.lunarCoinReward = lunarCoinReward; this.serverTrackerType = serverTrackerType;
        }
    }

    [Flags] public enum ConVarFlags { None = 0, ExecuteOnServer = 1 }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class ConCommandAttribute : Attribute
    {
        public string commandName, helpText = "";
        public ConVarFlags flags;
    }

    public struct ConCommandArgs
    {
        public List<string> userArgs;
        public int Count => userArgs?.Count ?? 0;
        public string this[int i] => userArgs[i];
        public float GetArgFloat(int i) => float.TryParse(userArgs[i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float f) ? f : throw new ConCommandException($"Argument \"{userArgs[i]}\" is not a number.");
        public int GetArgInt(int i) => int.TryParse(userArgs[i], out int n) ? n : throw new ConCommandException($"Argument \"{userArgs[i]}\" is not an integer.");
    }

    public class ConCommandException : Exception { public ConCommandException(string m) : base(m) { } }

    /// <summary>The game's console: commands found by their attribute in assemblies that opt in to the search.</summary>
    public static class Console
    {
        static Dictionary<string, MethodInfo> commands;
        internal static IEnumerable<Type> SearchableTypes() =>
            AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetCustomAttributes(typeof(HG.Reflection.SearchableAttribute.OptInAttribute), false).Length > 0)
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } });

        public static void SubmitCmd(NetworkUser sender, string line)
        {
            if (commands == null)
            {
                commands = new Dictionary<string, MethodInfo>();
                foreach (var t in SearchableTypes())
                    foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                        foreach (var a in m.GetCustomAttributes<ConCommandAttribute>()) commands[a.commandName] = m;
            }
            // Only spaces separate the words here, so a quoted argument or several commands on one
            // line are not parsed the way the game's console parses them.
            var parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return;
            if (!commands.TryGetValue(parts[0], out var method)) { World.Log($"[Console] unknown command \"{parts[0]}\""); return; }
            // The sender is not put into the arguments and the command's flags, such as
            // ExecuteOnServer, are never read. The method simply runs here at once, whereas the
            // game's console can hand such commands to the server.
            try { method.Invoke(null, new object[] { new ConCommandArgs { userArgs = parts.Skip(1).ToList() } }); }
            catch (TargetInvocationException e) when (e.InnerException is ConCommandException c) { World.Log($"[Console] {c.Message}"); }
        }
    }
}

namespace RoR2.Achievements
{
    public class BaseAchievement
    {
        public LocalUser localUser;
        public UserProfile userProfile;
        public RegisterAchievementAttribute achievementDef;
        internal BodyIndex requiredBodyIndex = BodyIndex.None;
        internal bool bodyMet, granted;
        BaseServerAchievement server;

        public virtual BodyIndex LookUpRequiredBodyIndex() => BodyIndex.None;
        public virtual void OnInstall() { }
        public virtual void OnUninstall() { SetServerTracked(false); }
        public virtual void OnBodyRequirementMet() { }
        public virtual void OnBodyRequirementBroken() { }

        protected void SetServerTracked(bool shouldTrack)
        {
            if (shouldTrack && server == null && achievementDef.serverTrackerType != null)
            {
                server = (BaseServerAchievement)Activator.CreateInstance(achievementDef.serverTrackerType, true);
                server.owner = this;
                server.networkUser = localUser.currentNetworkUser;
                server.OnInstall();
            }
            else if (!shouldTrack && server != null)
            {
                var s = server; server = null;
                s.OnUninstall();
            }
        }

        public void Grant()
        {
            if (granted) return;
            granted = true;
            var d = achievementDef;
            userProfile.AddAchievement(d.identifier);
            userProfile.coins += d.lunarCoinReward;
            World.Log($"[Achievement] {d.identifier} granted");
            userProfile.GrantUnlockable(UnlockableCatalog.GetUnlockableDef(d.unlockableRewardIdentifier));
            AchievementManager.Uninstall(this);
        }
    }

    public class BaseServerAchievement
    {
        public NetworkUser networkUser;
        internal BaseAchievement owner;
        public virtual void OnInstall() { }
        public virtual void OnUninstall() { }
        protected void Grant() => owner.Grant();
    }

    /// <summary>Keeps each local user's achievements that are not yet earned, and their body requirement.</summary>
    public static class AchievementManager
    {
        static readonly List<BaseAchievement> installed = new List<BaseAchievement>();

        public static void InstallFor(LocalUser user)
        {
            foreach (var t in RoR2.Console.SearchableTypes())
            {
                var def = t.GetCustomAttribute<RegisterAchievementAttribute>();
                if (def == null || !typeof(BaseAchievement).IsAssignableFrom(t) || user.userProfile.HasAchievement(def.identifier)) continue;
                var a = (BaseAchievement)Activator.CreateInstance(t, true);
                a.localUser = user; a.userProfile = user.userProfile; a.achievementDef = def;
                a.requiredBodyIndex = a.LookUpRequiredBodyIndex();
                installed.Add(a);
                a.OnInstall();
            }
        }

        internal static void Uninstall(BaseAchievement a)
        {
            if (!installed.Remove(a)) return;
            if (a.bodyMet) { a.bodyMet = false; a.OnBodyRequirementBroken(); }
            a.OnUninstall();
        }

        public static void UninstallAll() { foreach (var a in installed.ToArray()) Uninstall(a); }

        /// <summary>Each step: an achievement with a required body is met while its user plays that body.</summary>
        public static void Update()
        {
            foreach (var a in installed.ToArray())
            {
                if (a.requiredBodyIndex == BodyIndex.None) { if (!a.bodyMet) { a.bodyMet = true; a.OnBodyRequirementMet(); } continue; }
                var body = a.localUser.currentNetworkUser ? a.localUser.currentNetworkUser.GetCurrentBody() : null;
                bool met = body && body.bodyIndex == a.requiredBodyIndex;
                if (met && !a.bodyMet) { a.bodyMet = true; a.OnBodyRequirementMet(); }
                else if (!met && a.bodyMet) { a.bodyMet = false; a.OnBodyRequirementBroken(); }
            }
        }
    }
}

namespace RoR2.ContentManagement
{
    public class NamedAssetCollection<T>
    {
        readonly List<T> items = new List<T>();
        public void Add(T[] add) => items.AddRange(add);
        public int Count => items.Count;
        public IEnumerable<T> All => items;
    }

    public class ContentPack
    {
        public string identifier;
        public readonly NamedAssetCollection<GameObject> bodyPrefabs = new NamedAssetCollection<GameObject>(), masterPrefabs = new NamedAssetCollection<GameObject>(),
            projectilePrefabs = new NamedAssetCollection<GameObject>(), networkedObjectPrefabs = new NamedAssetCollection<GameObject>();
        public readonly NamedAssetCollection<SurvivorDef> survivorDefs = new NamedAssetCollection<SurvivorDef>();
        public readonly NamedAssetCollection<UnlockableDef> unlockableDefs = new NamedAssetCollection<UnlockableDef>();
        public readonly NamedAssetCollection<Skills.SkillFamily> skillFamilies = new NamedAssetCollection<Skills.SkillFamily>();
        public readonly NamedAssetCollection<Skills.SkillDef> skillDefs = new NamedAssetCollection<Skills.SkillDef>();
        public readonly NamedAssetCollection<Type> entityStateTypes = new NamedAssetCollection<Type>();
        public readonly NamedAssetCollection<BuffDef> buffDefs = new NamedAssetCollection<BuffDef>();
        public readonly NamedAssetCollection<EffectDef> effectDefs = new NamedAssetCollection<EffectDef>();
        public readonly NamedAssetCollection<NetworkSoundEventDef> networkSoundEventDefs = new NamedAssetCollection<NetworkSoundEventDef>();
        public readonly NamedAssetCollection<ItemDef> itemDefs = new NamedAssetCollection<ItemDef>();
    }

    public class LoadStaticContentAsyncArgs { public float progress; }
    public class GetContentPackAsyncArgs { public ContentPack output = new ContentPack(); }
    public class FinalizeAsyncArgs { }

    public interface IContentPackProvider
    {
        string identifier { get; }
        IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);
        IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);
        IEnumerator FinalizeAsync(FinalizeAsyncArgs args);
    }

    public static class ContentManager
    {
        public delegate void AddContentPackProviderDelegate(IContentPackProvider provider);
        public static event Action<AddContentPackProviderDelegate> collectContentPackProviders;
        static readonly List<ContentPack> packs = new List<ContentPack>();
        /// <summary>The content packs the providers handed in.</summary>
        public static IReadOnlyList<ContentPack> loadedPacks => packs;

        /// <summary>
        /// Drives a provider's coroutine to its end within this one call, descending into any
        /// enumerator it yields. Any other yielded value, such as an asset load operation, is
        /// stepped past without waiting, unlike the game, which spreads loading over frames.
        /// </summary>
        static void Run(IEnumerator e) { while (e != null && e.MoveNext()) Run(e.Current as IEnumerator); }

        /// <summary>The game's content loading: every provider fills a content pack, and the catalogs index it.</summary>
        public static void LoadContent()
        {
            var providers = new List<IContentPackProvider>();
            collectContentPackProviders?.Invoke(providers.Add);
            foreach (var p in providers)
            {
                Run(p.LoadStaticContentAsync(new LoadStaticContentAsyncArgs()));
                var args = new GetContentPackAsyncArgs();
                Run(p.GenerateContentPackAsync(args));
                packs.Add(args.output);
            }
            foreach (var p in providers) Run(p.FinalizeAsync(new FinalizeAsyncArgs()));
            BuffCatalog.Register(RoR2Content.Buffs.All.Concat(new[] { DLC2Content.Buffs.DisableAllSkills }).Concat(packs.SelectMany(p => p.buffDefs.All)));
            var monsters = GameAssets.Monsters();
            BodyCatalog.Register(monsters.Concat(packs.SelectMany(p => p.bodyPrefabs.All)));
            MasterCatalog.Register(monsters.Select(b => GameAssets.Master(b.name.Replace("Body", "Master"), b)).Concat(packs.SelectMany(p => p.masterPrefabs.All)));
            SurvivorCatalog.Register(packs.SelectMany(p => p.survivorDefs.All));
            UnlockableCatalog.Register(packs.SelectMany(p => p.unlockableDefs.All));
            ItemCatalog.Register(packs.SelectMany(p => p.itemDefs.All));
            EffectCatalog.Register(packs.SelectMany(p => p.effectDefs.All));
            NetworkSoundEventCatalog.Register(packs.SelectMany(p => p.networkSoundEventDefs.All));
            foreach (var p in packs)
                World.Log($"[Content] {p.identifier}: {p.bodyPrefabs.Count} bodies, {p.masterPrefabs.Count} masters, {p.survivorDefs.Count} survivors, "
                    + $"{p.skillDefs.Count} skills, {p.entityStateTypes.Count} states, {p.buffDefs.Count} buffs, {p.effectDefs.Count} effects, "
                    + $"{p.projectilePrefabs.Count} projectiles, {p.itemDefs.Count} items, {p.unlockableDefs.Count} unlockables, {p.networkSoundEventDefs.Count} sounds");
        }
    }
}
