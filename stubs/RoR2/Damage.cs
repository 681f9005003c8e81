// Stand-in for the game's damage types, attacks and global events (not the game's code): blasts, overlap attacks and hurtboxes for the mod's blows to land.
using System;
using System.Collections.Generic;
using System.Linq;
using R2API;
using UnityEngine;

namespace RoR2
{
    [Flags]
    public enum DamageType : uint
    {
        Generic = 0, NonLethal = 1, BypassArmor = 2, ResetCooldownsOnKill = 4, SlowOnHit = 8, Stun1s = 32, BypassOneShotProtection = 64,
        ClayGoo = 256, BypassBlock = 1024, DoT = 4096, VoidDeath = 8192, AOE = 1u << 20,
    }

    [Flags]
    public enum DamageSource : byte { NoneSpecified = 0, Primary = 1, Secondary = 2, Utility = 4, Special = 8, Equipment = 16, Hazard = 32 }

    public enum DamageColorIndex : byte { Default, Bleed, Heal, Item, Fragile, WeakPoint, Poison, SuperBleed }

    public struct DamageTypeCombo
    {
        public DamageType damageType;
        public DamageSource damageSource;
        internal ulong modded;
        public DamageTypeCombo(DamageType t, DamageSource s) { damageType = t; damageSource = s; modded = 0; }
        public static DamageTypeCombo Generic => new DamageTypeCombo(DamageType.Generic, DamageSource.NoneSpecified);
        public static DamageTypeCombo GenericPrimary => new DamageTypeCombo(DamageType.Generic, DamageSource.Primary);
        public static DamageTypeCombo GenericSecondary => new DamageTypeCombo(DamageType.Generic, DamageSource.Secondary);
        public static DamageTypeCombo GenericUtility => new DamageTypeCombo(DamageType.Generic, DamageSource.Utility);
        public static DamageTypeCombo GenericSpecial => new DamageTypeCombo(DamageType.Generic, DamageSource.Special);
        public static implicit operator DamageTypeCombo(DamageType t) => new DamageTypeCombo(t, DamageSource.NoneSpecified);
        public static DamageTypeCombo operator |(DamageTypeCombo c, DamageType t) { c.damageType |= t; return c; }
        public override string ToString() => $"{damageType}/{damageSource}";
    }

    public enum ProcType { Behemoth, AACannon, Missile }

    public struct ProcChainMask : IEquatable<ProcChainMask>
    {
        public uint mask;
        public void AddProc(ProcType p) => mask |= 1u << (int)p;
        public bool Equals(ProcChainMask other) => mask == other.mask;
        public override bool Equals(object o) => o is ProcChainMask m && Equals(m);
        public override int GetHashCode() => (int)mask;
    }

    public class DamageInfo
    {
        public float damage;
        public bool crit, rejected;
        public GameObject attacker, inflictor;
        public Vector3 position, force;
        public float procCoefficient = 1f;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
        public HurtBox inflictedHurtbox;
    }

    public class DamageReport
    {
        public DamageInfo damageInfo;
        public HealthComponent victim;
        public CharacterBody victimBody, attackerBody;
        public CharacterMaster attackerMaster;
        public GameObject attacker;
        public TeamIndex attackerTeamIndex = TeamIndex.None, victimTeamIndex = TeamIndex.None;
        public float damageDealt;
        public DamageReport(DamageInfo info, HealthComponent victim, float damageDealt)
        {
            damageInfo = info; this.victim = victim; this.damageDealt = damageDealt;
            victimBody = victim ? victim.body : null;
            victimTeamIndex = victimBody && victimBody.teamComponent ? victimBody.teamComponent.teamIndex : TeamIndex.None;
            attacker = info.attacker;
            attackerBody = attacker ? attacker.GetComponent<CharacterBody>() : null;
            attackerMaster = attackerBody ? attackerBody.master : null;
            attackerTeamIndex = attackerBody && attackerBody.teamComponent ? attackerBody.teamComponent.teamIndex : TeamIndex.None;
        }
    }

    public class GlobalEventManager : MonoBehaviour
    {
        static GlobalEventManager _instance;
        public static GlobalEventManager instance => _instance ? _instance : (_instance = new GameObject("GlobalEventManager").AddComponent<GlobalEventManager>());
        public static event Action<DamageReport> onServerDamageDealt;
        public static event Action<DamageReport> onCharacterDeathGlobal;

        internal static void ServerDamageDealt(DamageReport r) => onServerDamageDealt?.Invoke(r);
        /// <summary>
        /// Both hit hooks have empty bodies, so the blast and overlap attacks that call them after
        /// TakeDamage trigger no on-hit item procs in this stub. In the game, OnHitEnemy runs the
        /// item procs for each hit.
        /// </summary>
        public void OnHitEnemy(DamageInfo damageInfo, GameObject victim) { }
        public void OnHitAll(DamageInfo damageInfo, GameObject hitObject) { }

        internal void OnCharacterDeath(DamageReport r)
        {
            var body = r.victimBody;
            World.Log($"[Death] {(body ? body.name : r.victim.name)} killed by {(r.attackerBody ? r.attackerBody.name : "world")}");
            if (body)
            {
                var rewards = body.GetComponent<DeathRewards>();
                if (rewards && r.attackerMaster)
                {
                    r.attackerMaster.GiveMoney(rewards.goldReward);
                    TeamManager.GiveExperience(r.attackerTeamIndex, rewards.expReward);
                    World.Log($"[Reward] {rewards.goldReward} gold, {rewards.expReward} experience");
                    if (rewards.bossDropTable && body.master && body.master.isBoss && Run.instance)
                    {
                        var drop = rewards.bossDropTable.GenerateDrop(Run.instance.treasureRng);
                        World.Log($"[Drop] {drop?.name}");
                        if (drop is ItemDef item) r.attackerMaster.inventory.GiveItem(item);
                    }
                }
                var death = body.GetComponent<CharacterDeathBehavior>();
                if (death) death.OnDeath();
                else Destroy(body.gameObject);
                body.master?.OnBodyDeath(body);
            }
            onCharacterDeathGlobal?.Invoke(r);
        }
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
    }

    public struct LayerIndex
    {
        public int intVal;
        public LayerMask mask => 1 << intVal;
        public static readonly LayerIndex world = new LayerIndex { intVal = 11 };
        public static readonly LayerIndex entityPrecise = new LayerIndex { intVal = 14 };
        public static readonly LayerIndex projectile = new LayerIndex { intVal = 13 };
    }

    public enum AttackerFiltering { Default, AlwaysHit, NeverHitSelf, AlwaysHitSelf }

    public class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes = new HurtBox[0];
        public HurtBox mainHurtBox;
        public int bullseyeCount;
    }

    public class HurtBox : MonoBehaviour
    {
        public enum DamageModifier { Normal, SniperTarget, Weak, Barrier }
        public HealthComponent healthComponent;
        public HurtBoxGroup hurtBoxGroup;
        public bool isBullseye, isSniperTarget;
        public DamageModifier damageModifier;
        public short indexInGroup;
        public TeamIndex teamIndex => healthComponent && healthComponent.GetComponent<TeamComponent>() ? healthComponent.GetComponent<TeamComponent>().teamIndex : TeamIndex.None;
        public Collider collider => GetComponent<Collider>();
        public float Radius
        {
            get
            {
                var c = collider;
                float s = Mathf.Max(transform.lossyScale.x, transform.lossyScale.z);
                if (c is SphereCollider sc) return sc.radius * s;
                if (c is CapsuleCollider cc) return cc.radius * s;
                if (c is BoxCollider bc) return bc.size.magnitude * 0.5f * s;
                return 0.5f;
            }
        }
        internal static IEnumerable<HurtBox> Live() =>
            UnityEngine.Object.FindObjectsOfType<HurtBox>().Where(h => h.isActiveAndEnabled && h.healthComponent && h.healthComponent.alive);
    }

    public class HitBox : MonoBehaviour { }
    public class HitBoxGroup : MonoBehaviour
    {
        public string groupName;
        public HitBox[] hitBoxes = new HitBox[0];
    }

    public class BlastAttack
    {
        public enum FalloffModel { None, Linear, SweetSpot }
        public struct Result { public int hitCount; }
        public GameObject attacker, inflictor;
        public TeamIndex teamIndex = TeamIndex.None;
        public AttackerFiltering attackerFiltering;
        public Vector3 position, bonusForce;
        public float radius, baseDamage, baseForce, procCoefficient = 1f;
        public bool crit;
        public FalloffModel falloffModel = FalloffModel.Linear;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;

        public Result Fire()
        {
            var hit = new HashSet<HealthComponent>();
            var attackerHc = attacker ? attacker.GetComponent<HealthComponent>() : null;
            foreach (var h in HurtBox.Live().ToList())
            {
                var hc = h.healthComponent;
                if (hit.Contains(hc)) continue;
                float dist = Vector3.Distance(h.transform.position, position) - h.Radius;
                if (dist > radius) continue;
                if (hc == attackerHc)
                {
                    if (attackerFiltering == AttackerFiltering.NeverHitSelf) continue;
                    if (attackerFiltering != AttackerFiltering.AlwaysHitSelf) continue;
                }
                else if (!FriendlyFireManager.ShouldSplashHitProceed(hc, teamIndex)) continue;
                hit.Add(hc);
                float t = radius > 0 ? Mathf.Clamp01(Mathf.Max(0, dist) / radius) : 0f;
                float falloff = falloffModel == FalloffModel.Linear ? 1f - t * 0.75f
                    : falloffModel == FalloffModel.SweetSpot ? (t < 0.25f ? 1f : 1f - t * 0.5f) : 1f;
                Vector3 dir = (h.transform.position - position);
                dir = dir.sqrMagnitude > 1e-6f ? dir.normalized : Vector3.up;
                var info = new DamageInfo
                {
                    attacker = attacker, inflictor = inflictor, damage = baseDamage * falloff, crit = crit,
                    position = h.transform.position, force = dir * baseForce * falloff + bonusForce,
                    procCoefficient = procCoefficient, damageType = damageType, damageColorIndex = damageColorIndex,
                    procChainMask = procChainMask, inflictedHurtbox = h,
                };
                hc.TakeDamage(info);
                GlobalEventManager.instance.OnHitEnemy(info, hc.gameObject);
                GlobalEventManager.instance.OnHitAll(info, hc.gameObject);
            }
            return new Result { hitCount = hit.Count };
        }
    }

    public class OverlapAttack
    {
        public GameObject attacker, inflictor, hitEffectPrefab;
        public TeamIndex teamIndex = TeamIndex.None;
        public AttackerFiltering attackerFiltering = AttackerFiltering.NeverHitSelf;
        public float damage, procCoefficient = 1f, pushAwayForce;
        public Vector3 forceVector;
        public HitBoxGroup hitBoxGroup;
        public bool isCrit;
        public Audio.NetworkSoundEventIndex impactSound = Audio.NetworkSoundEventIndex.Invalid;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
        readonly List<HealthComponent> ignored = new List<HealthComponent>();

        public void ResetIgnoredHealthComponents() => ignored.Clear();

        static bool Inside(HitBox box, HurtBox h)
        {
            var t = box.transform;
            Vector3 local = Quaternion.Inverse(t.rotation) * (h.transform.position - t.position);
            Vector3 half = t.lossyScale * 0.5f;
            float r = h.Radius;
            return Mathf.Abs(local.x) <= Mathf.Abs(half.x) + r && Mathf.Abs(local.y) <= Mathf.Abs(half.y) + r && Mathf.Abs(local.z) <= Mathf.Abs(half.z) + r;
        }

        public bool Fire(List<HurtBox> hitResults = null)
        {
            if (!hitBoxGroup) return false;
            var attackerHc = attacker ? attacker.GetComponent<HealthComponent>() : null;
            bool any = false;
            foreach (var h in HurtBox.Live().ToList())
            {
                var hc = h.healthComponent;
                if (ignored.Contains(hc) || hc == attackerHc) continue;
                if (!FriendlyFireManager.ShouldDirectHitProceed(hc, teamIndex)) continue;
                if (!hitBoxGroup.hitBoxes.Any(b => b && b.isActiveAndEnabled && Inside(b, h))) continue;
                ignored.Add(hc);
                any = true;
                hitResults?.Add(h);
                Vector3 push = attacker ? (h.transform.position - attacker.transform.position) : Vector3.zero;
                push.y = 0;
                var info = new DamageInfo
                {
                    attacker = attacker, inflictor = inflictor, damage = damage, crit = isCrit, position = h.transform.position,
                    force = forceVector + (push.sqrMagnitude > 1e-6f ? push.normalized * pushAwayForce : Vector3.zero),
                    procCoefficient = procCoefficient, damageType = damageType, damageColorIndex = damageColorIndex,
                    procChainMask = procChainMask, inflictedHurtbox = h,
                };
                hc.TakeDamage(info);
                GlobalEventManager.instance.OnHitEnemy(info, hc.gameObject);
                GlobalEventManager.instance.OnHitAll(info, hc.gameObject);
                if (hitEffectPrefab) EffectManager.SimpleImpactEffect(hitEffectPrefab, h.transform.position, Vector3.up, true);
            }
            return any;
        }
    }

    public class BullseyeSearch
    {
        public enum SortMode { None, Distance, Angle, DistanceAndAngle }
        public TeamMask teamMaskFilter = TeamMask.all;
        public bool filterByLoS = true, filterByDistinctEntity;
        public Vector3 searchOrigin, searchDirection;
        public float minDistanceFilter, maxDistanceFilter = float.PositiveInfinity, minAngleFilter, maxAngleFilter = 180f;
        public SortMode sortMode = SortMode.Distance;
        public GameObject viewer;
        List<HurtBox> candidates = new List<HurtBox>();
        /// <summary>
        /// filterByLoS and viewer are never read here, so the candidates can include hurtboxes
        /// behind walls. The game's search drops targets without line of sight when filterByLoS is
        /// set.
        /// </summary>
        public void RefreshCandidates()
        {
            var list = HurtBox.Live().Where(h => teamMaskFilter.HasTeam(h.teamIndex))
                .Select(h => (h, d: Vector3.Distance(searchOrigin, h.transform.position),
                              a: searchDirection == Vector3.zero ? 0f : Vector3.Angle(searchDirection, h.transform.position - searchOrigin)))
                .Where(x => x.d >= minDistanceFilter && x.d <= maxDistanceFilter && x.a >= minAngleFilter && x.a <= maxAngleFilter);
            if (sortMode == SortMode.Distance) list = list.OrderBy(x => x.d);
            else if (sortMode == SortMode.Angle) list = list.OrderBy(x => x.a);
            else if (sortMode == SortMode.DistanceAndAngle) list = list.OrderBy(x => x.d * x.a);
            candidates = list.Select(x => x.h).ToList();
            if (filterByDistinctEntity) candidates = candidates.GroupBy(h => h.healthComponent).Select(g => g.First()).ToList();
        }
        public void FilterOutGameObject(GameObject g) => candidates.RemoveAll(h => h.healthComponent && h.healthComponent.gameObject == g);
        public IEnumerable<HurtBox> GetResults() => candidates;
    }
}
