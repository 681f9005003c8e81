// Stand-in for the game's CharacterBody, HealthComponent, teams and master (not the game's code): stats, buffs, health, damage and death for the mod to run.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using R2API;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public enum TeamIndex : sbyte { None = -1, Neutral = 0, Player = 1, Monster = 2, Lunar = 3, Void = 4 }
    public enum HullClassification { Human, Golem, BeetleQueen }
    public enum BodyIndex { None = -1 }
    public enum BuffIndex { None = -1 }
    public enum ItemIndex { None = -1 }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;
    }

    public struct TeamMask
    {
        public int a;
        public bool HasTeam(TeamIndex t) => t >= 0 && (a & (1 << (int)t)) != 0;
        public static TeamMask all => new TeamMask { a = ~0 };
        public static TeamMask GetEnemyTeams(TeamIndex t) { var m = new TeamMask { a = ~0 }; if (t >= 0) m.a &= ~(1 << (int)t); return m; }
    }

    public static class TeamManager
    {
        static readonly Dictionary<TeamIndex, ulong> experience = new Dictionary<TeamIndex, ulong>();
        public static void GiveExperience(TeamIndex team, ulong amount) => experience[team] = GetTeamExperience(team) + amount;
        public static ulong GetTeamExperience(TeamIndex team) => experience.TryGetValue(team, out var x) ? x : 0;
        public static bool IsTeamEnemy(TeamIndex a, TeamIndex b) => a != b || a == TeamIndex.None;
    }

    public static class FriendlyFireManager
    {
        /// <summary>
        /// In this stub a hit on a victim of the attacker's own team is always refused; the game
        /// lets such hits through when friendly fire is on.
        /// </summary>
        public static bool ShouldDirectHitProceed(HealthComponent victim, TeamIndex attackerTeam)
        {
            var t = victim ? victim.GetComponent<TeamComponent>() : null;
            return t == null || TeamManager.IsTeamEnemy(t.teamIndex, attackerTeam);
        }
        public static bool ShouldSplashHitProceed(HealthComponent victim, TeamIndex attackerTeam) => ShouldDirectHitProceed(victim, attackerTeam);
    }

    public class CharacterBody : MonoBehaviour
    {
        [Flags]
        public enum BodyFlags : uint { None = 0, IgnoreFallDamage = 1, Mechanical = 2, Masterless = 4, ImmuneToGoo = 8, ImmuneToExecutes = 16, SprintAnyDirection = 32, Void = 1024 }

        public abstract class ItemBehavior : MonoBehaviour
        {
            public CharacterBody body;
            public int stack;
        }

        static readonly List<CharacterBody> instances = new List<CharacterBody>();
        public static IReadOnlyList<CharacterBody> readOnlyInstancesList => instances;
        public static event Action<CharacterBody> onBodyInventoryChangedGlobal;
        public event Action<GenericSkill> onSkillActivatedServer;

        public string baseNameToken, subtitleNameToken;
        public Texture portraitIcon;
        public Color bodyColor = Color.white;
        public BodyFlags bodyFlags;
        public HullClassification hullClassification;
        public GameObject preferredPodPrefab;
        public SerializableEntityStateType preferredInitialStateType;
        public float baseMaxHealth = 100, levelMaxHealth = 30, baseRegen = 1, levelRegen = 0.2f;
        public float baseArmor, levelArmor, baseDamage = 12, levelDamage = 2.4f, baseMoveSpeed = 7, levelMoveSpeed;
        public float baseAttackSpeed = 1, levelAttackSpeed, baseCrit = 1, levelCrit, baseAcceleration = 80, baseJumpPower = 15, levelJumpPower;
        public float sprintingSpeedMultiplier = 1.45f;
        public int baseJumpCount = 1;
        public bool isChampion;
        public bool shouldAim;
        public uint skinIndex;
        public Transform coreTransform;
        public GameObject aimOriginTransform;
        /// <summary>
        /// level is a plain field here and stays at 1 unless something sets it; in the game,
        /// RecalculateStats takes a body's level from its team's experience.
        /// </summary>
        public float level = 1;

        public float maxHealth { get; private set; }
        public float regen { get; private set; }
        public float armor { get; private set; }
        public float damage { get; private set; }
        public float moveSpeed { get; private set; }
        public float attackSpeed { get; private set; }
        public float crit { get; private set; }
        public float jumpPower { get; private set; }
        public int maxJumpCount { get; private set; }
        public float acceleration { get; private set; }

        readonly Dictionary<BuffIndex, int> buffs = new Dictionary<BuffIndex, int>();
        readonly List<(BuffIndex buff, float left)> timedBuffs = new List<(BuffIndex, float)>();
        bool statsDirty = true;
        float combatStopwatch = 100f, notMovingStopwatch;
        /// <summary>
        /// isSprinting is a plain field in this stub, so setting it doesn't mark the stats dirty;
        /// in the game, a change of sprint state makes the stats recalculate.
        /// </summary>
        public bool isSprinting;

        public CharacterMaster master { get; set; }
        public Inventory inventory => master ? master.inventory : null;
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public CharacterDirection characterDirection => GetComponent<CharacterDirection>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        public Rigidbody rigidbody => GetComponent<Rigidbody>();
        public HurtBox mainHurtBox => GetComponentsInChildren<HurtBox>().FirstOrDefault(h => h.isBullseye) ?? GetComponentInChildren<HurtBox>();
        [SerializeField] BodyIndex _bodyIndex = BodyIndex.None;
        public BodyIndex bodyIndex { get => _bodyIndex; set => _bodyIndex = value; }
        /// <summary>
        /// Always true in this stub; in the game only the peer with authority over the body gets
        /// true.
        /// </summary>
        public bool hasEffectiveAuthority => true;
        public bool isPlayerControlled => master && master.playerCharacterMasterController;
        public bool isBoss => teamComponent && teamComponent.teamIndex == TeamIndex.Monster && master && master.isBoss;
        public bool isElite;
        public bool outOfCombat => combatStopwatch >= 5f;
        public float radius { get { var m = characterMotor; return m ? m.capsuleRadius : 1f; } }
        public Vector3 corePosition => coreTransform ? coreTransform.position : transform.position;
        public Vector3 footPosition
        {
            get { var m = characterMotor; return transform.position - new Vector3(0, m ? m.capsuleHeight * 0.5f : 0f, 0); }
        }
        public Vector3 aimOrigin => aimOriginTransform ? aimOriginTransform.transform.position : corePosition;

        void Awake() { RecalculateStats(); }
        void OnEnable() { instances.Add(this); }
        void OnDisable() { instances.Remove(this); }
        void Start()
        {
            RecalculateStats();
            var hc = healthComponent;
            if (hc) hc.health = maxHealth;
            if (inventory) OnInventoryChanged();
        }

        public string GetDisplayName() => Language.GetString(baseNameToken);

        /// <summary>A spawned body starts its "Body" machine in the state it prefers, when it has one.</summary>
        public void SetBodyStateToPreferredInitialState()
        {
            var machine = EntityStateMachine.FindByCustomName(gameObject, "Body");
            var state = preferredInitialStateType.Instantiate();
            if (machine && state != null) machine.SetState(state);
        }

        public bool HasBuff(BuffDef def) => def != null && GetBuffCount(def.buffIndex) > 0;
        public bool HasBuff(BuffIndex i) => GetBuffCount(i) > 0;
        public int GetBuffCount(BuffDef def) => def == null ? 0 : GetBuffCount(def.buffIndex);
        public int GetBuffCount(BuffIndex i) => buffs.TryGetValue(i, out int n) ? n : 0;
        public void SetBuffCount(BuffIndex i, int count)
        {
            if (i == BuffIndex.None) return;
            var def = BuffCatalog.GetBuffDef(i);
            if (def != null && !def.canStack) count = Math.Min(count, 1);
            count = Math.Max(0, count);
            if (GetBuffCount(i) == count) return;
            buffs[i] = count;
            statsDirty = true;
        }
        public void AddBuff(BuffDef def) { if (def) AddBuff(def.buffIndex); }
        public void AddBuff(BuffIndex i) => SetBuffCount(i, GetBuffCount(i) + 1);
        public void RemoveBuff(BuffDef def) { if (def) RemoveBuff(def.buffIndex); }
        public void RemoveBuff(BuffIndex i) => SetBuffCount(i, GetBuffCount(i) - 1);
        public void AddTimedBuff(BuffDef def, float duration)
        {
            if (!def) return;
            if (!def.canStack && HasBuff(def))
            {
                for (int k = 0; k < timedBuffs.Count; k++)
                    if (timedBuffs[k].buff == def.buffIndex) timedBuffs[k] = (def.buffIndex, Math.Max(timedBuffs[k].left, duration));
                if (!timedBuffs.Any(t => t.buff == def.buffIndex)) timedBuffs.Add((def.buffIndex, duration));
                return;
            }
            timedBuffs.Add((def.buffIndex, duration));
            AddBuff(def);
        }
        public void AddTimedBuff(BuffIndex i, float duration) => AddTimedBuff(BuffCatalog.GetBuffDef(i), duration);
        public void ClearTimedBuffs(BuffDef def)
        {
            if (!def) return;
            int n = timedBuffs.RemoveAll(t => t.buff == def.buffIndex);
            for (int k = 0; k < n; k++) RemoveBuff(def);
        }

        public bool RollCrit() => Util.CheckRoll(crit, master);
        public bool GetNotMoving() => notMovingStopwatch >= 1f;
        internal void OnCombat() => combatStopwatch = 0f;

        public void OnSkillActivated(GenericSkill skill)
        {
            OnCombat();
            onSkillActivatedServer?.Invoke(skill);
        }

        public T AddItemBehavior<T>(int stack) where T : ItemBehavior
        {
            var b = GetComponent<T>();
            if (stack > 0)
            {
                if (b == null)
                {
                    b = gameObject.AddComponent<T>();
                    b.body = this;
                    b.stack = stack;
                    b.enabled = false;
                    b.enabled = true;
                }
                else b.stack = stack;
                return b;
            }
            if (b != null) Destroy(b);
            return null;
        }

        internal void OnInventoryChanged()
        {
            statsDirty = true;
            onBodyInventoryChangedGlobal?.Invoke(this);
        }

        public void RecalculateStats()
        {
            statsDirty = false;
            float lv = level - 1;
            var args = new RecalculateStatsAPI.StatHookEventArgs();
            RecalculateStatsAPI.Raise(this, args);
            float oldMax = maxHealth;
            maxHealth = (baseMaxHealth + levelMaxHealth * lv + args.baseHealthAdd) * (1 + args.healthMultAdd);
            regen = (baseRegen + levelRegen * lv + args.baseRegenAdd) * (1 + args.regenMultAdd);
            armor = baseArmor + levelArmor * lv + args.armorAdd;
            damage = (baseDamage + levelDamage * lv + args.baseDamageAdd) * (1 + args.damageMultAdd);
            moveSpeed = (baseMoveSpeed + levelMoveSpeed * lv + args.baseMoveSpeedAdd) * (1 + args.moveSpeedMultAdd) / (1 + args.moveSpeedReductionMultAdd);
            if (isSprinting) moveSpeed *= sprintingSpeedMultiplier;
            attackSpeed = (baseAttackSpeed + levelAttackSpeed * lv) * (1 + args.attackSpeedMultAdd);
            crit = baseCrit + levelCrit * lv + args.critAdd;
            jumpPower = baseJumpPower + levelJumpPower * lv;
            // Jump count and acceleration get no item or buff bonuses here, unlike the game, where
            // items can add extra jumps.
            maxJumpCount = baseJumpCount;
            acceleration = baseAcceleration;
            var hc = GetComponent<HealthComponent>();
            if (hc && oldMax > 0 && maxHealth > oldMax && hc.alive) hc.health += maxHealth - oldMax;
            if (hc && hc.health > maxHealth) hc.health = maxHealth;
        }

        void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            combatStopwatch += dt;
            var m = characterMotor;
            if (m && m.velocity.sqrMagnitude < 0.01f && m.moveDirection.sqrMagnitude < 0.01f) notMovingStopwatch += dt; else notMovingStopwatch = 0f;
            for (int k = timedBuffs.Count - 1; k >= 0; k--)
            {
                var t = timedBuffs[k];
                t.left -= dt;
                if (t.left <= 0f) { timedBuffs.RemoveAt(k); RemoveBuff(t.buff); }
                else timedBuffs[k] = t;
            }
            if (statsDirty) RecalculateStats();
        }
    }

    public interface IOnIncomingDamageServerReceiver { void OnIncomingDamageServer(DamageInfo damageInfo); }
    public interface IOnTakeDamageServerReceiver { void OnTakeDamageServer(DamageReport damageReport); }

    public class HealthComponent : MonoBehaviour
    {
        public float health = 100, shield;
        public CharacterBody body => GetComponent<CharacterBody>();
        public float fullHealth => body ? body.maxHealth : 100f;
        /// <summary>
        /// Shield is fixed at zero in this stub; in the game the full shield comes from the body's
        /// max shield stat.
        /// </summary>
        public float fullShield => 0f;
        public float combinedHealth => health + shield;
        public float fullCombinedHealth => fullHealth + fullShield;
        public bool alive => health > 0f;

        public void TakeDamage(DamageInfo damageInfo)
        {
            if (!NetworkServer.active || damageInfo == null || !alive) return;
            TakeDamageProcess(damageInfo);
        }

        // Hooked through On.RoR2.HealthComponent.TakeDamageProcess.
        public void TakeDamageProcess(DamageInfo damageInfo) =>
            global::On.RoR2.HealthComponent.Invoke_TakeDamageProcess(this, damageInfo, TakeDamageProcessCore);

        static void TakeDamageProcessCore(HealthComponent self, DamageInfo damageInfo) => self.ApplyDamage(damageInfo);

        void ApplyDamage(DamageInfo damageInfo)
        {
            if (!alive) return;
            if (body && (body.HasBuff(RoR2Content.Buffs.HiddenInvincibility) || body.HasBuff(RoR2Content.Buffs.Immune)))
                damageInfo.rejected = true;
            foreach (var r in GetComponents<IOnIncomingDamageServerReceiver>()) r.OnIncomingDamageServer(damageInfo);
            if (damageInfo.rejected) return;
            float amount = damageInfo.damage;
            if (!damageInfo.damageType.damageType.HasFlag(DamageType.BypassArmor) && body)
            {
                float a = body.armor;
                amount *= a >= 0 ? 100f / (100f + a) : 2f - 100f / (100f - a);
            }
            if (damageInfo.crit) amount *= 2f;
            if (amount < 0) amount = 0;
            // Each KizunaRivalBoss on the object may lower the blow before it lands. The game's
            // HealthComponent has no such step and never calls into the mod itself.
            foreach (var rival in GetComponents<KizunaMod.KizunaRivalBoss>()) amount = rival.Floor(amount);
            health -= amount;
            bool killed = health <= 0f;
            if (killed) health = 0f;
            var attackerBody = damageInfo.attacker ? damageInfo.attacker.GetComponent<CharacterBody>() : null;
            if (body) body.OnCombat();
            if (attackerBody) attackerBody.OnCombat();
            if (damageInfo.force != Vector3.zero) TakeDamageForce(damageInfo, false, false);
            if (body && damageInfo.damageType.damageType.HasFlag(DamageType.SlowOnHit)) body.AddTimedBuff(RoR2Content.Buffs.Slow50, 2f);
            var report = new DamageReport(damageInfo, this, amount);
            World.Log($"[Damage] {report.attackerBody?.name ?? damageInfo.attacker?.name ?? "world"} -> {name}: {amount:F1} ({damageInfo.damageType.damageSource})");
            foreach (var r in GetComponents<IOnTakeDamageServerReceiver>()) r.OnTakeDamageServer(report);
            GlobalEventManager.ServerDamageDealt(report);
            if (killed) GlobalEventManager.instance.OnCharacterDeath(report);
        }

        public void Suicide(GameObject killer = null)
        {
            if (!alive) return;
            TakeDamage(new DamageInfo { damage = combinedHealth * 10f, attacker = killer, position = transform.position, damageType = DamageType.BypassArmor });
        }

        public void TakeDamageForce(Vector3 force, bool alwaysApply = false, bool disableAirControlUntilCollision = false) =>
            global::On.RoR2.HealthComponent.Invoke_TakeDamageForce(this, force, alwaysApply, disableAirControlUntilCollision, ForceCore);

        public void TakeDamageForce(DamageInfo damageInfo, bool alwaysApply = false, bool disableAirControlUntilCollision = false) =>
            global::On.RoR2.HealthComponent.Invoke_TakeDamageForce(this, damageInfo, alwaysApply, disableAirControlUntilCollision,
                (self, info, a, d) => self.TakeDamageForce(info.force, a, d));

        static void ForceCore(HealthComponent self, Vector3 force, bool alwaysApply, bool disableAirControl)
        {
            var m = self.GetComponent<CharacterMotor>();
            if (m) m.ApplyForce(force, alwaysApply, disableAirControl);
            else { var rb = self.GetComponent<Rigidbody>(); if (rb) rb.velocity += force / Mathf.Max(1f, rb.mass); }
        }

        void FixedUpdate()
        {
            if (alive && body && health < fullHealth) health = Mathf.Min(fullHealth, health + body.regen * Time.fixedDeltaTime);
        }
    }

    public class CharacterMaster : MonoBehaviour
    {
        public GameObject bodyPrefab;
        public TeamIndex teamIndex = TeamIndex.Monster;
        public bool isBoss;
        public uint money;
        public MinionOwnership minionOwnership => GetComponent<MinionOwnership>() ?? gameObject.AddComponent<MinionOwnership>();
        public Inventory inventory => GetComponent<Inventory>() ?? gameObject.AddComponent<Inventory>();
        public PlayerCharacterMasterController playerCharacterMasterController => GetComponent<PlayerCharacterMasterController>();
        GameObject bodyInstance;
        public CharacterBody GetBody() => bodyInstance ? bodyInstance.GetComponent<CharacterBody>() : null;
        /// <summary>The skin the loadout gives a body this master spawns.</summary>
        public static Func<CharacterMaster, int> chooseSkin = m => 0;
        public void GiveMoney(uint amount) => money += amount;

        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            var prefab = bodyPrefab;
            bodyInstance = Instantiate(prefab, position, rotation);
            bodyInstance.name = prefab.name;
            var body = bodyInstance.GetComponent<CharacterBody>();
            body.master = this;
            body.skinIndex = (uint)chooseSkin(this);
            if (body.teamComponent) body.teamComponent.teamIndex = teamIndex;
            foreach (var ai in GetComponents<CharacterAI.BaseAI>()) ai.body = body;
            body.RecalculateStats();
            if (body.healthComponent) body.healthComponent.health = body.maxHealth;
            body.SetBodyStateToPreferredInitialState();
            return body;
        }
        internal void OnBodyDeath(CharacterBody body) { if (GetBody() == body) bodyInstance = null; }
    }

    public class MinionOwnership : MonoBehaviour { public CharacterMaster ownerMaster; }

    public class PlayerCharacterMasterController : MonoBehaviour
    {
        static readonly List<PlayerCharacterMasterController> list = new List<PlayerCharacterMasterController>();
        public static IReadOnlyList<PlayerCharacterMasterController> instances => list;
        public NetworkUser networkUser;
        public CharacterMaster master => GetComponent<CharacterMaster>();
        void OnEnable() => list.Add(this);
        void OnDisable() => list.Remove(this);
    }

    /// <summary>
    /// An empty component in this stub; in the game, EquipmentSlot is what fires a body's
    /// equipment.
    /// </summary>
    public class EquipmentSlot : MonoBehaviour { }

    public class DeathRewards : MonoBehaviour
    {
        public uint goldReward, expReward;
        public PickupDropTable bossDropTable;
    }
}
