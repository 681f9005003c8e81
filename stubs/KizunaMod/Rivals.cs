// Stand-in for the KizunaMod bond framework's rivals, valley, lobby and expansion parts (not its code): the rival boss's bars, leap paths and registries; the arena, cinematics and valley stay plain.
using System;
using System.Collections.Generic;
using EntityStates;
using RoR2;
using RoR2.ExpansionManagement;
using RoR2.Skills;
using UnityEngine;

namespace KizunaMod
{
    public static class KizunaRivals
    {
        public static readonly Dictionary<string, GameObject> masters = new Dictionary<string, GameObject>();
        public static readonly Dictionary<string, Action<CharacterBody, int>> mastery = new Dictionary<string, Action<CharacterBody, int>>();
        public static void Register(string rivalName, bool flag, GameObject masterPrefab) => masters[rivalName] = masterPrefab;
        public static void RegisterMastery(string bodyName, bool flag, Action<CharacterBody, int> addLevels) => mastery[bodyName] = addLevels;
    }

    /// <summary>Two health bars: the first can't kill; running it out starts the change, and PhaseTwo starts the second bar.</summary>
    public class KizunaRivalBoss : MonoBehaviour, IOnIncomingDamageServerReceiver
    {
        public SerializableEntityStateType transitionState;
        public string phaseTwoNameToken, phaseTwoSubtitleToken;
        public float phaseTwoHealth = 1f, longestChange = 10f, paceBoost = 1f;
        public int phase = 1;
        public bool changing;
        float changeStarted;

        public void OnIncomingDamageServer(DamageInfo damageInfo)
        {
            if (changing) damageInfo.rejected = true;
        }

        /// <summary>The final amount of a blow: in the first bar, one that would kill leaves him at 1 and starts the change.</summary>
        internal float Floor(float amount)
        {
            var hc = GetComponent<HealthComponent>();
            if (!hc || phase != 1 || changing || amount < hc.combinedHealth) return amount;
            amount = Mathf.Max(0f, hc.combinedHealth - 1f);
            changing = true;
            changeStarted = Time.fixedTime;
            World.Log($"[Rival] {name}: first bar empty, changing");
            var machine = EntityStateMachine.FindByCustomName(gameObject, "Body");
            var s = transitionState.Instantiate();
            if (machine && s != null) machine.SetState(s);
            return amount;
        }

        public void PhaseTwo()
        {
            if (phase == 2) return;
            phase = 2; changing = false;
            var body = GetComponent<CharacterBody>();
            if (body)
            {
                if (!string.IsNullOrEmpty(phaseTwoNameToken)) body.baseNameToken = phaseTwoNameToken;
                if (!string.IsNullOrEmpty(phaseTwoSubtitleToken)) body.subtitleNameToken = phaseTwoSubtitleToken;
                var hc = body.healthComponent;
                if (hc) hc.health = hc.fullHealth * phaseTwoHealth;
            }
            World.Log($"[Rival] {name}: second bar");
        }

        public void SetGuard(float share, Color color) { guard = share; }
        public float guard = -1f;

        void FixedUpdate()
        {
            if (changing && Time.fixedTime - changeStarted >= longestChange) PhaseTwo();
        }
    }

    public class KizunaArena
    {
        public static KizunaArena current;
        public Vector3 center, lip;
        public void Tremble(float seconds) { }
        public void Throw(CharacterBody body, Vector3 to) { if (body) TeleportHelper.TeleportBody(body, to); }
        public void MoveDuel(Vector3 to) { center = to; }
        public bool OnFloor(Vector3 point, float tolerance) => true;
    }

    /// <summary>A ballistic path for the feet: the time from the distance and speed, within bounds, and a parabola over the straight line.</summary>
    public struct KizunaLeap
    {
        Vector3 from, to;
        float height;
        public float Duration { get; private set; }
        public static KizunaLeap Plan(Vector3 from, Vector3 to, float speed, float shortest, float longest, float height)
        {
            float d = Vector3.Distance(from, to);
            float t = Mathf.Clamp(speed > 0 ? d / speed : longest, shortest, longest);
            return new KizunaLeap { from = from, to = to, Duration = t, height = height >= 0 ? height : Mathf.Max(2f, d * 0.25f) };
        }
        public Vector3 At(float t)
        {
            t = Mathf.Clamp01(t);
            return Vector3.Lerp(from, to, t) + Vector3.up * (height * 4f * t * (1f - t));
        }
    }

    public static class KizunaBossCinematic
    {
        public enum Kind { Bow, Break }
        public static void Play(CharacterBody boss, Kind kind, float seconds) { }
        public static void Stop(CharacterBody boss) { }
    }

    public static class KizunaSkillList
    {
        public class Row { public Sprite icon; public string nameToken, descriptionToken, keyLabel; public Color color; }
        static readonly Dictionary<string, Func<IEnumerable<Row>>> lists = new Dictionary<string, Func<IEnumerable<Row>>>();
        public static void Register(string bodyName, Func<IEnumerable<Row>> rows) => lists[bodyName] = rows;
        public static Row Key(Sprite icon, string nameToken, string descriptionToken, Color color, string keyLabel) =>
            new Row { icon = icon, nameToken = nameToken, descriptionToken = descriptionToken, color = color, keyLabel = keyLabel };
        public static Row Skill(SkillDef skill, Color color) =>
            new Row { icon = skill ? skill.icon : null, nameToken = skill ? skill.skillNameToken : null, descriptionToken = skill ? skill.skillDescriptionToken : null, color = color };
    }

    public static class KizunaExpansion
    {
        public static readonly ExpansionDef def = Make();
        static ExpansionDef Make() { var e = ScriptableObject.CreateInstance<ExpansionDef>(); e.name = "KizunaExpansion"; return e; }
    }

    public static class KizunaValley
    {
        public static readonly Dictionary<string, Func<KizunaValleyActor>> actors = new Dictionary<string, Func<KizunaValleyActor>>();
        public static void Register(string name, bool flag, Func<KizunaValleyActor> factory) => actors[name] = factory;
    }

    public class ValleyStage { public float CharacterScale = 1f; public Vector3 Core; }

    public abstract class KizunaValleyActor
    {
        public class ValleyClip
        {
            public string state; public float start, end, crossfade; public bool flag;
            public ValleyClip(string state, float start, float end, bool flag, float crossfade) { this.state = state; this.start = start; this.end = end; this.flag = flag; this.crossfade = crossfade; }
        }
        protected string handChild;
        protected GameObject jutsuPrefab;
        protected float jutsuScale = 1f, jutsuGrowth;
        protected Color glow;
        protected ValleyClip lunge;
        protected ValleyStage stage = new ValleyStage();
        protected abstract GameObject MakeModel();
        protected static GameObject ModelOf(GameObject bodyPrefab)
        {
            var ml = bodyPrefab ? bodyPrefab.GetComponent<ModelLocator>() : null;
            return ml && ml.modelTransform ? ml.modelTransform.gameObject : null;
        }
        protected virtual void Formed() { }
        protected virtual void Met() { }
        protected virtual void Burst() { }
        protected virtual void Puff(Vector3 at, float size) { }
        protected void Sound(string soundEvent) { }
        protected void Effect(GameObject prefab, Vector3 at, float scale) { }
    }
}
