// Stand-in for the KizunaMod bond framework (not its code): a small working replacement written from the mod's calls — registries, signals, partners, marks, reactions, kit, gifts and a combo runner with each combo's data.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using R2API;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace KizunaMod
{
    public static class Kizuna
    {
        public class Signal { public CharacterBody source, other; public Vector3 point; }

        static readonly Dictionary<string, (Func<CharacterBody, bool> transformed, GameObject effect)> characters = new Dictionary<string, (Func<CharacterBody, bool>, GameObject)>();
        internal static readonly Dictionary<string, List<(Type part, string body)>> parts = new Dictionary<string, List<(Type, string)>>();
        static readonly Dictionary<string, Func<CharacterBody, bool>> checks = new Dictionary<string, Func<CharacterBody, bool>>();
        static readonly Dictionary<string, GameObject> shared = new Dictionary<string, GameObject>();
        static readonly List<(GameObject owner, string key, Transform place)> places = new List<(GameObject, string, Transform)>();
        static readonly Dictionary<string, List<Action<Signal>>> handlers = new Dictionary<string, List<Action<Signal>>>();
        static readonly List<(string key, CharacterBody target, GameObject source, float until)> sources = new List<(string, CharacterBody, GameObject, float)>();

        public static void RegisterCharacter(string bodyName, Func<CharacterBody, bool> transformed, GameObject chargeEffect) => characters[bodyName] = (transformed, chargeEffect);
        public static void RegisterPart<T>(string comboName, string bodyName) where T : KizunaPart, new()
        {
            if (!parts.TryGetValue(comboName, out var l)) parts[comboName] = l = new List<(Type, string)>();
            l.Add((typeof(T), bodyName));
        }
        public static void RegisterCheck(string key, Func<CharacterBody, bool> check) => checks[key] = check;
        public static bool Check(string key, CharacterBody body) => body && checks.TryGetValue(key, out var c) && c(body);
        public static void Share(string key, GameObject prefab) => shared[key] = prefab;
        public static GameObject Shared(string key) => shared.TryGetValue(key, out var g) ? g : null;
        public static void Publish(GameObject owner, string key, Transform place)
        {
            places.RemoveAll(p => !p.place);
            places.Add((owner, key, place));
            World.Log($"[Kizuna] {owner.name} publishes {key} at {place.position}");
        }
        public static IEnumerable<Vector3> Places(string key, CharacterBody owner) =>
            places.Where(p => p.place && p.key == key && owner && p.owner == owner.gameObject).Select(p => p.place.position).ToList();

        public static void On(string signal, Action<Signal> handler)
        {
            if (!handlers.TryGetValue(signal, out var l)) handlers[signal] = l = new List<Action<Signal>>();
            l.Add(handler);
        }
        public static void Raise(string signal, CharacterBody source, Vector3 point) => Raise(signal, new Signal { source = source, point = point });
        public static void Raise(string signal, Signal data)
        {
            World.Log($"[Kizuna] {signal} from {(data.source ? data.source.name : "?")}");
            if (handlers.TryGetValue(signal, out var l)) foreach (var h in l.ToArray()) h(data);
        }

        /// <summary>A partner mod marks a target as its source's (a timed status mark).</summary>
        public static void Mark(string key, CharacterBody target, GameObject source, float seconds) => sources.Add((key, target, source, Time.fixedTime + seconds));
        public static GameObject SourceOf(string markKey, CharacterBody target)
        {
            sources.RemoveAll(s => s.until < Time.fixedTime || !s.target);
            var m = sources.LastOrDefault(s => s.key == markKey && s.target == target);
            return m.source;
        }

        public static string CharacterOf(CharacterBody body) => body ? BodyCatalog.GetBodyName(body.bodyIndex) ?? body.name : null;
        public static bool Is(CharacterBody body, string bodyName) => body && CharacterOf(body) == bodyName;
        public static bool AreBonded(CharacterBody a, CharacterBody b) =>
            a && b && a != b && a.healthComponent && a.healthComponent.alive && b.healthComponent && b.healthComponent.alive
            && a.teamComponent && b.teamComponent && a.teamComponent.teamIndex == b.teamComponent.teamIndex
            && characters.ContainsKey(CharacterOf(a) ?? "") && characters.ContainsKey(CharacterOf(b) ?? "");
        public static List<CharacterBody> Partners(CharacterBody body, string partnerBodyName) =>
            CharacterBody.readOnlyInstancesList.Where(b => Is(b, partnerBodyName) && AreBonded(body, b)).ToList();
        public static bool Transformed(CharacterBody body) => body && characters.TryGetValue(CharacterOf(body) ?? "", out var c) && c.transformed != null && c.transformed(body);
        public static void Thread(CharacterBody a, CharacterBody b) { if (a && b) World.Log($"[Kizuna] thread {a.name} - {b.name}"); }

        public static void Later(float seconds, Action action) => Runner.instance.Add(Time.fixedTime + seconds, action);
        public static Vector3 Ground(Vector3 at, float above, float below) =>
            Physics.Raycast(at + Vector3.up * above, Vector3.down, out var hit, above + below, LayerIndex.world.mask, QueryTriggerInteraction.Ignore) ? hit.point : at;
        public static Vector3 Level(Vector3 v, Vector3 fallback)
        {
            v.y = 0;
            return v.sqrMagnitude < 1e-4f ? fallback : v.normalized;
        }

        internal class Runner : MonoBehaviour
        {
            static Runner _instance;
            public static Runner instance => _instance ? _instance : (_instance = new GameObject("KizunaRunner").AddComponent<Runner>());
            readonly List<(float at, Action act)> due = new List<(float, Action)>();
            public void Add(float at, Action act) => due.Add((at, act));
            void FixedUpdate()
            {
                foreach (var d in due.Where(d => d.at <= Time.fixedTime).ToList()) { due.Remove(d); d.act(); }
            }
        }
    }

    /// <summary>One combo's data: its radius and the times and sizes its parts read by key.</summary>
    public class KizunaCombo
    {
        public string name;
        public float radius = 8f;
        public readonly Dictionary<string, float> values = new Dictionary<string, float>();
        public float this[string key] { get => values.TryGetValue(key, out var v) ? v : 0f; set => values[key] = value; }
        /// <summary>The time the part ends: its "end" value.</summary>
        public float end => this["end"];
    }

    public abstract class KizunaPart : BaseState
    {
        public KizunaCombo combo;
        public Vector3 target, forward = Vector3.forward, right = Vector3.right;
        public CharacterBody partner;
        readonly HashSet<string> passed = new HashSet<string>();
        bool hidden;

        public override void OnEnter()
        {
            base.OnEnter();
            forward = Kizuna.Level(forward, Vector3.forward);
            right = Vector3.Cross(Vector3.up, forward);
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (combo != null && fixedAge >= combo.end) outer.SetNextStateToMain();
        }
        public override void OnExit()
        {
            if (hidden) SetHidden(false);
            base.OnExit();
        }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;

        protected bool Passed(string beat)
        {
            if (combo == null || passed.Contains(beat) || fixedAge < combo[beat]) return false;
            passed.Add(beat);
            return true;
        }
        protected Vector3 Frame(float side, float ahead, float up = 0f) => target + right * side + forward * ahead + Vector3.up * up;
        protected Vector3 Appear(Vector3 spot)
        {
            spot = Kizuna.Ground(spot, 3f, 10f);
            if (characterBody) TeleportHelper.TeleportBody(characterBody, spot);
            return spot;
        }
        protected void Hold()
        {
            if (characterMotor) { characterMotor.velocity = Vector3.zero; characterMotor.moveDirection = Vector3.zero; }
        }
        protected void Face(Vector3 direction)
        {
            direction = Kizuna.Level(direction, forward);
            if (characterDirection) characterDirection.forward = direction;
        }
        protected void Track(Vector3 position, float maxSpeed)
        {
            if (!characterMotor) return;
            characterMotor.velocity = Vector3.zero;
            Vector3 step = Vector3.MoveTowards(transform.position, position, maxSpeed * Time.fixedDeltaTime) - transform.position;
            characterMotor.rootMotion += step;
        }
        protected static Vector3 Arc(Vector3 from, Vector3 to, float t, float height) => Vector3.Lerp(from, to, t) + Vector3.up * (height * 4f * t * (1f - t));
        protected BlastAttack FinalBlast(DamageTypeCombo damageType) => new BlastAttack
        {
            attacker = gameObject, inflictor = gameObject, teamIndex = GetTeam(), attackerFiltering = AttackerFiltering.NeverHitSelf,
            position = target + Vector3.up, radius = combo != null ? combo.radius : 8f, baseDamage = damageStat * (combo != null ? combo["damage"] : 1f),
            baseForce = 0f, crit = RollCrit(), damageType = damageType, procCoefficient = 1f, falloffModel = BlastAttack.FalloffModel.None,
        };
        protected Vector3 PartnerCore(Vector3 fallback) => partner ? partner.corePosition : fallback;
        protected void SetHidden(bool hide)
        {
            if (hide == hidden) return;
            hidden = hide;
            var model = GetModelTransform();
            var cm = model ? model.GetComponent<CharacterModel>() : null;
            if (cm) cm.invisibilityCount += hide ? 1 : -1;
        }
    }

    public static class KizunaCombos
    {
        /// <summary>The framework's data of each combo: its beats in seconds from the start, its sizes and damage, and its end.</summary>
        static readonly Dictionary<string, string> data = new Dictionary<string, string>
        {
            ["EntonRasenShuriken"] = "sageSide=1.5 standDistance=3 sphereShare=.6 ticks=4 ignite=.9 throw=1.3 release=1.6 burst=2 explode=3 damage=6 end=3.5",
            ["RasenTarengan"] = "standSide=1.5 standDistance=3 apexHeight=6 sage=.2 form=.6 leap=1.4 apex=2 dive=2.4 impact=2.7 damage=8 end=3.2",
            ["Goemon"] = "standSide=1.5 standDistance=4 ticks=4 toads=.2 seals=.6 oil=1.2 breath=1.6 wave=1.8 flood=2.4 burst=3.4 waveWidth=6 tickDamage=1 damage=6 end=3.9",
            ["HiraishinRasenShuriken"] = "sageSide=1.5 standDistance=3 sphereShare=.6 stopCount=4 ticks=4 throw=1 release=1.3 catch=1.6 hops=1.8 hopInterval=.25 smallRadius=4 smallDamage=2 final=2.9 burst=3.3 explode=4.3 damage=6 end=4.8",
            ["KuramaKumite"] = "sageSide=1.5 sageStand=3 gather=.2 arms=.7 blow1=1.1 blow2=1.5 blow3=1.9 landDelay=.3 hammer=2.4 slam=2.8 blowRadius=3 blowDamage=2 damage=6 end=3.3",
            ["SwapShuriken"] = "standDistance=3 sphereShare=.6 ticks=4 skyHeight=6 sphereHeight=3 form=.2 throw=1.3 release=1.6 swap=2 explode=3 tickDamage=1 damage=6 end=3.5",
            ["IceSong"] = "sageSide=1.5 standDistance=3 toadsAhead=2 toadsApart=1.5 toads=.2 croak=.8 song=1.4 implode=2.4 songTicks=4 burst=2.8 croakRadius=6 croakDamage=2 mirrorRadius=4 songDamage=1 damage=6 end=3.3",
            ["MistKumite"] = "sageSide=1.5 standDistance=3 sense=.2 mark=.6 vanish=1 drop=2.4 last=2.8 strikeReach=3 strikeDamage=2 sageLast=2.5 damage=6 end=3.3",
        };
        /// <summary>A new copy of the combo's data, or null for a combo the framework doesn't have.</summary>
        public static KizunaCombo Data(string comboName)
        {
            if (!data.TryGetValue(comboName, out var line)) return null;
            var combo = new KizunaCombo { name = comboName };
            foreach (var pair in line.Split(' ')) combo[pair.Split('=')[0]] = float.Parse(pair.Split('=')[1], System.Globalization.CultureInfo.InvariantCulture);
            return combo;
        }

        /// <summary>The combo runner: plays the part registered for this body in this combo, with its data, target and facing.</summary>
        public static KizunaPart Play(string comboName, KizunaCombo combo, CharacterBody body, Vector3 target, CharacterBody partner = null)
        {
            if (!body || !Kizuna.parts.TryGetValue(comboName, out var list)) return null;
            var entry = list.FirstOrDefault(p => p.body == Kizuna.CharacterOf(body));
            if (entry.part == null) return null;
            var part = (KizunaPart)Activator.CreateInstance(entry.part);
            part.combo = combo; part.target = target; part.partner = partner;
            part.forward = Kizuna.Level(target - body.transform.position, body.transform.forward);
            var machine = EntityStateMachine.FindByCustomName(body.gameObject, "Body");
            if (!machine) return null;
            machine.SetNextState(part);
            return part;
        }

        static Vector3 Ring(Vector3 target, Vector3 forward, float radius, float angle) => target + Quaternion.AngleAxis(angle, Vector3.up) * Kizuna.Level(forward, Vector3.forward) * radius;
        public static Vector3 ShurikenStop(KizunaCombo c, Vector3 target, Vector3 forward, int i) => Ring(target, forward, c.radius * 0.5f, i * 360f / Math.Max(1, (int)c["stopCount"]));
        public static Vector3 KumiteHandSpot(KizunaCombo c, Vector3 target, Vector3 forward, int i) => i >= 3 ? target : Ring(target, forward, 1.2f, 180f + (i - 1) * 40f);
        public static Vector3 TarenganCloneSpot(KizunaCombo c, Vector3 target, Vector3 forward, int station) => Ring(target, forward, c.radius * 0.5f, station * 45f);
        public static float GoemonFront(KizunaCombo c, float sinceWave) => -c["standDistance"] + sinceWave * (c["standDistance"] + c.radius) / Math.Max(0.1f, c["flood"] - c["wave"]);
        public static int HakuMirrorCount(KizunaCombo c) => 6;
        public static Vector3 HakuMirror(KizunaCombo c, Vector3 target, Vector3 forward, int i) => Ring(target, forward, c["mirrorRadius"], i * 60f) + Vector3.up;
        public static int MistStrikeCount(KizunaCombo c) => 6;
        /// <summary>The strikes fall evenly, strictly between "vanish" and "drop".</summary>
        public static float MistStrikeTime(KizunaCombo c, int k) => c["vanish"] + (k + 1) * (c["drop"] - c["vanish"]) / (MistStrikeCount(c) + 1);
        public static Vector3 MistStrikeSpot(KizunaCombo c, Vector3 target, Vector3 forward, int k) => Ring(target, forward, c["strikeReach"], k * 60f);
    }

    public static class KizunaMarks
    {
        public static readonly DamageAPI.ModdedDamageType wind = DamageAPI.ReserveDamageType(), longStun = DamageAPI.ReserveDamageType();
        public static void Mark(BlastAttack blast, DamageAPI.ModdedDamageType mark) => blast.AddModdedDamageType(mark);
        public static bool Has(DamageInfo info, DamageAPI.ModdedDamageType mark) => info.HasModdedDamageType(mark);
        static KizunaMarks()
        {
            GlobalEventManager.onServerDamageDealt += r =>
            {
                if (!Has(r.damageInfo, longStun) || !r.victim || !r.victim.alive) return;
                var s = r.victim.GetComponent<SetStateOnHurt>();
                if (s) s.SetStun(2.5f);
            };
        }
    }

    public static class KizunaReactions
    {
        public class Reaction { public string key; public CharacterBody a, b; public Vector3 point; public uint id, caster; public float value; }
        static readonly Dictionary<string, List<Action<Reaction>>> handlers = new Dictionary<string, List<Action<Reaction>>>();
        public static void On(string key, Action<Reaction> handler)
        {
            if (!handlers.TryGetValue(key, out var l)) handlers[key] = l = new List<Action<Reaction>>();
            l.Add(handler);
        }
        public static bool Fire(string key, CharacterBody a, CharacterBody b, Vector3 point, uint id, uint caster, float value)
        {
            if (!handlers.TryGetValue(key, out var l) || l.Count == 0) return false;
            var r = new Reaction { key = key, a = a, b = b, point = point, id = id, caster = caster, value = value };
            World.Log($"[Kizuna] reaction {key}");
            foreach (var h in l.ToArray()) h(r);
            return true;
        }
    }

    public static class KizunaKit
    {
        static readonly Dictionary<(CharacterBody, string, string), float> ready = new Dictionary<(CharacterBody, string, string), float>();
        public static bool Ready(CharacterBody body, string kit, string slot, float cooldown)
        {
            if (ready.TryGetValue((body, kit, slot), out float at) && at > Time.fixedTime) return false;
            ready[(body, kit, slot)] = Time.fixedTime + cooldown;
            return true;
        }
        public static IEnumerable<CharacterBody> Enemies(CharacterBody of, Vector3 center, float range)
        {
            var team = of && of.teamComponent ? of.teamComponent.teamIndex : TeamIndex.None;
            return CharacterBody.readOnlyInstancesList.Where(b => b && b.healthComponent && b.healthComponent.alive && b.teamComponent
                && TeamManager.IsTeamEnemy(b.teamComponent.teamIndex, team) && (b.corePosition - center).magnitude <= range).ToList();
        }
        public static void Blast(CharacterBody owner, Vector3 position, float radius, float coefficient, Vector3 bonusForce, DamageTypeCombo type, float procCoefficient, float baseForce)
        {
            if (!owner) return;
            new BlastAttack
            {
                attacker = owner.gameObject, inflictor = owner.gameObject, teamIndex = owner.teamComponent ? owner.teamComponent.teamIndex : TeamIndex.None,
                attackerFiltering = AttackerFiltering.NeverHitSelf, position = position, radius = radius, baseDamage = owner.damage * coefficient,
                bonusForce = bonusForce, baseForce = baseForce, crit = owner.RollCrit(), damageType = type, procCoefficient = procCoefficient,
                falloffModel = BlastAttack.FalloffModel.None,
            }.Fire();
        }
    }

    public static class KizunaGifts
    {
        public static bool IsPerson(CharacterBody body) => body && body.master && (body.isPlayerControlled || SurvivorCatalog.allSurvivorDefs.Any(s => s.bodyPrefab && s.bodyPrefab.name == Kizuna.CharacterOf(body)));
        public static IEnumerable<CharacterBody> Receivers(CharacterBody giver, float range, Func<CharacterBody, bool> filter)
        {
            if (!giver || !giver.teamComponent) return new List<CharacterBody>();
            return CharacterBody.readOnlyInstancesList.Where(b => b && b != giver && b.healthComponent && b.healthComponent.alive && IsPerson(b) && b.inputBank
                && b.teamComponent && b.teamComponent.teamIndex == giver.teamComponent.teamIndex
                && (b.corePosition - giver.corePosition).magnitude <= range && (filter == null || filter(b))).ToList();
        }
        public static void Give(CharacterBody giver, CharacterBody receiver, float amount) => World.Log($"[Kizuna] gift {giver?.name} -> {receiver?.name} ({amount})");
    }
}

namespace KizunaMod.Ichiraku
{
    public static class KizunaTier
    {
        /// <summary>The framework's rival-item tier.</summary>
        public static void Assign(ItemDef item) => item.deprecatedTier = ItemTier.Boss;
    }
}
