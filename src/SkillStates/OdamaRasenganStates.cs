/*
 * the big twin-orb art as a charge state, a release state and their helpers. the charge summons
 * two clones, each holding a growing orb, and past formation locks up to four enemies onto the
 * shared SageCast; each pour re-enters a fresh charge with poured one higher. the release copies
 * live locks and a target on the authority, serializes them, and on every peer calls Launch, which
 * gives each orb-bearing clone an OdamaStrike and empties the cast. each strike hops along its
 * share of the locks and blasts on landing, while the pour count sets size, radius, damage and
 * shake.
 */
using System.Collections.Generic;
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using NarutoSageMod.Survivors.NarutoSage.Components;

namespace NarutoSageMod.Survivors.NarutoSage.SkillStates {
    // the cast's twin palm orbs taking shape; each pour grows both.
    public class OdamaRasenganCharge : SageArtCharge {
        /// <summary>
        /// orbs appear at a quarter of their full size and reach full size when formTime ends.
        /// </summary>
        const float startScale = 0.25f;

        protected override float formDuration => 0.45f;

        protected override float tapDuration => 0.1f;

        protected override bool freeBody => true;

        protected override float holdWindow => 0.8f;

        protected override SageArtCharge Pour() {
            // each pour builds a new state with poured one higher, keeping airborneCast and
            // wallInto.
            return new OdamaRasenganCharge { poured = poured + 1, airborneCast = airborneCast, wallInto = wallInto };
        }

        protected override EntityState Release() {
            // only the pour count is passed on; the locks reach the release through the shared
            // SageCast.
            return new OdamaRasenganRelease { poured = poured };
        }

        protected override void Begin() {
        }

        protected override void SummonHelpers() {
            OdamaRasengan.Summon(cast, model, formTime, startScale);
            // one sound, from the first helper when there is one
            Util.PlaySound(SageSounds.rasenganForm, cast.helpers.Count > 0 && cast.helpers[0] ? cast.helpers[0].gameObject : gameObject);
        }

        // both orbs grow together toward the pour's target size.
        public override void Update() {
            base.Update();
            if (!cast) return;
            float full = OdamaRasengan.OrbScale(poured);
            // example: poured 0 gives full 4; halfway through formTime now is lerp(1, 4, 0.5) =
            // 2.5, and after formTime it stays at 4.
            float now = cast.age < formTime ? Mathf.Lerp(full * startScale, full, cast.age / formTime) : full;
            foreach (var helper in cast.helpers) {
                var orb = helper ? helper.GetComponentInChildren<OdamaOrb>() : null;
                // the step is four times the full size per second (18.7 at poured 1), so the 0.667
                // jump from a new pour is covered in about 0.04 s.
                if (orb) orb.Grow(now, full * 4f * Time.deltaTime);
            }
        }

        public override void OnEnter() {
            base.OnEnter();
            // a re-pour reaching the cap shakes the screen
            if (poured > 0 && OdamaRasengan.Full(poured))
                ShakeEmitter.CreateSimpleShakeEmitter(cast.helpers.Count > 0 && cast.helpers[0] ? cast.helpers[0].transform.position : characterBody.corePosition,
                    new Wave { amplitude = 1.5f, frequency = 18f, cycleOffset = 0f }, 0.5f, 25f, true);
        }

        public override void FixedUpdate() {
            base.FixedUpdate();
            // only the authority picks locks.
            if (isAuthority && cast) Sense();
        }

        // past the formation, every 0.2 seconds locks one more enemy, up to four.
        // locks carry into the release.
        void Sense() {
            // dead or destroyed locks drop out every tick before the count is compared, so losing
            // one frees a slot.
            cast.locks.RemoveAll(OdamaRasengan.Lost);
            if (!cast.helpersSummoned || cast.age < formTime) return;
            // example: 0.45 s past formation gives 1 + floor(2.25) = 3 locks wanted; the cap of 4
            // is reached at 0.6 s, and at most one lock is added per tick.
            int target = Mathf.Min(4, 1 + Mathf.FloorToInt((cast.age - formTime) / 0.2f));
            if (cast.locks.Count >= target) return;
            var mark = OdamaRasengan.Sense(characterBody, GetAimRay(), GetTeam(), cast.locks);
            // an empty cone adds nothing and is tried again on the next tick.
            if (!mark) return;
            cast.locks.Add(mark.healthComponent.gameObject);
            Util.PlaySound("Play_UI_menuHover", gameObject);
        }
    }

    // launches the orbs at the locked enemies, or at the aimed ground when none are left.
    public class OdamaRasenganRelease : BaseSkillState, ISageCast {
        public int poured;
        /// <summary>
        /// the authority fills this from the cast at release; on other peers OnDeserialize rebuilds
        /// it.
        /// </summary>
        List<GameObject> locks = new List<GameObject>();
        Vector3 target;
        SageCast cast;

        public override void OnEnter() {
            base.OnEnter();
            cast = SageCast.Get(gameObject, "Weapon");
            RelayStats.ArtReleased(characterBody, poured);
            if (isAuthority) {
                locks = new List<GameObject>(cast.locks);
                locks.RemoveAll(OdamaRasengan.Lost);
                // aims at the first live lock's point, or at the ground under the crosshair when
                // no lock is left.
                target = locks.Count > 0 && OdamaRasengan.Point(locks[0], out var point) ? point : OdamaRasengan.Target(characterBody, GetAimRay());
            }
            Modules.StormVoice.Say(gameObject, SageVoiceLines.JutsuBig, 1f, true);
            Util.PlaySound(SageSounds.rasenganDash, gameObject);
            // runs on every peer; remote peers pass the target and locks read in OnDeserialize.
            OdamaRasengan.Launch(characterBody, isAuthority, cast, GetModelTransform(), target, poured, locks);
        }

        // the leap and dive are the strike's own — the state just holds out its beat.
        public override void FixedUpdate() {
            base.FixedUpdate();
            // the state ends after 0.2 s, while the strikes sit on the clones and keep flying
            // after it.
            if (isAuthority && fixedAge >= 0.2f) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;

        public override void OnSerialize(NetworkWriter writer) {
            base.OnSerialize(writer);
            writer.Write(poured);
            writer.Write(target);
            writer.Write(locks.Count);
            // the order poured, target, count, then each lock must match OnDeserialize.
            foreach (var locked in locks) writer.Write(locked);
        }

        public override void OnDeserialize(NetworkReader reader) {
            base.OnDeserialize(reader);
            poured = reader.ReadInt32();
            target = reader.ReadVector3();
            int count = reader.ReadInt32();
            locks = new List<GameObject>();
            for (int i = 0; i < count; i++) locks.Add(reader.ReadGameObject());
        }
    }

    // the art's design, shared by both states.
    static class OdamaRasengan {
        public static bool Full(int poured) {
            // three or more pours count as full.
            return poured >= 3;
        }

        // 0.667 per pour
        public static float OrbScale(int poured) {
            // 4 at zero pours, 6.001 at three.
            return 4f + poured * 0.667f;
        }

        public static float Radius(int poured) {
            // 7 m plus 2 m per pour: 13 m at three pours.
            return 7f + poured * 2f;
        }

        public static float Damage(int poured) {
            // a coefficient that OdamaStrike.Blast multiplies by the attacker's damage: 10 at zero
            // pours, 22.6 at three.
            return 10f + poured * 4.2f;
        }

        /// <summary>
        /// lost means destroyed, missing a HealthComponent, or dead.
        /// </summary>
        public static bool Lost(GameObject locked) {
            if (!locked) return true;
            var health = locked.GetComponent<HealthComponent>();
            return !health || !health.alive;
        }

        // the locked body's aim point — the core for a flier, just above the feet otherwise
        public static bool Point(GameObject locked, out Vector3 point) {
            // returns false only for a null or destroyed object; an object with no CharacterBody
            // aims at its own transform position.
            point = default;
            if (!locked) return false;
            var body = locked.GetComponent<CharacterBody>();
            point = !body ? locked.transform.position : body.isFlying ? body.corePosition : body.footPosition + Vector3.up * 0.3f;
            return true;
        }

        // the tag: the enemy nearest the aim ray, within a 10 degree cone. nobody in the cone
        // means nobody.
        public static HurtBox Sense(CharacterBody body, Ray aim, TeamIndex team, List<GameObject> marked) {
            // enemy teams within 60 m and 10°, line of sight required, one result per entity,
            // sorted by angle from the aim.
            var search = new BullseyeSearch {
                teamMaskFilter = TeamMask.GetEnemyTeams(team),
                filterByLoS = true,
                filterByDistinctEntity = true,
                searchOrigin = aim.origin,
                searchDirection = aim.direction,
                sortMode = BullseyeSearch.SortMode.Angle,
                maxDistanceFilter = 60f,
                maxAngleFilter = 10f
            };
            search.RefreshCandidates();
            // the caster is never a candidate.
            search.FilterOutGameObject(body.gameObject);
            // because of the angle sort, the first live, unmarked candidate is the one closest to
            // the aim direction.
            foreach (HurtBox candidate in search.GetResults())
                if (candidate && candidate.healthComponent && candidate.healthComponent.alive && !marked.Contains(candidate.healthComponent.gameObject)) return candidate;
            return null;
        }

        // orb `ball` takes the marks striped across the list; fewer marks than orbs, each orb
        // takes one; no marks, an empty route.
        public static GameObject[] RouteOf(List<GameObject> marks, int ball, int balls) {
            // example with 5 marks and 2 orbs: orb 0 gets marks 0, 2, 4 and orb 1 gets 1, 3; with
            // 1 mark both get mark 0; with 3 marks orb 0 gets 0, 2 and orb 1 gets 1.
            if (marks.Count == 0) return new GameObject[0];
            if (marks.Count < balls) return new[] { marks[ball % marks.Count] };
            var route = new List<GameObject>();
            for (int i = ball; i < marks.Count; i += balls) route.Add(marks[i]);
            return route.ToArray();
        }

        // the ground under the crosshair; a point closer than five metres is pushed out to five
        // metres ahead and dropped onto the ground there.
        public static Vector3 Target(CharacterBody body, Ray aim) {
            Vector3 point;
            if (Util.CharacterRaycast(body.gameObject, aim, out var hit, 60f, LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Ignore)) {
                point = hit.point;
            } else {
                // a miss takes the point 60 m along the aim and drops it up to 40 m onto the
                // world; if that ray misses too, the point stays in the air.
                point = aim.GetPoint(60f);
                if (Physics.Raycast(point, Vector3.down, out hit, 40f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) point = hit.point;
            }
            Vector3 delta = point - body.footPosition;
            delta.y = 0f;
            // only horizontal distance counts, so a point straight below a high caster is pushed
            // out as well.
            if (delta.magnitude < 5f) {
                Vector3 look = aim.direction;
                look.y = 0f;
                // a straight-down aim has no flat direction, so the body's facing is used.
                look = look.sqrMagnitude > 0.001f ? look.normalized : body.transform.forward;
                point = body.footPosition + look * 5f;
                // the snap starts 3 m up and searches 10 m down; if it finds nothing, the point
                // stays at foot height.
                if (Physics.Raycast(point + Vector3.up * 3f, Vector3.down, out hit, 10f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) point = hit.point;
            }
            return point;
        }

        // one clone with an orb on each side of the caster.
        public static void Summon(SageCast cast, Transform model, float formTime, float startScale) {
            if (!model) return;
            float passed = cast.age;
            // playback rate that stretches the form clip over formTime; the 0.05 floor keeps a
            // zero formTime from dividing by zero.
            float formBeat = SageAnimator.ClipLength("OdamaFormClone") / Mathf.Max(0.05f, formTime);
            // side takes -1 and then +1, one clone on the left and one on the right.
            for (int side = -1; side <= 1; side += 2) {
                // summoned during the formation, the clone forms first and holds after
                bool forming = passed < formTime;
                // a late summon starts the form clip at the matching normalized time, for example
                // 0.5 halfway through formTime; after formation the clone goes straight to the
                // hold clip.
                var clone = SageClone.Spawn(model, forming ? "OdamaFormClone" : "OdamaHoldClone", 0f, formBeat, false,
                    Mathf.Clamp01(passed / formTime));
                if (!clone) continue;
                // queues the hold clip for when the formation ends.
                if (forming) clone.PlayAfter("OdamaHoldClone", formTime - passed);
                // 1.8 m to the side and 0.4 m ahead of the model.
                clone.transform.position = model.position + model.right * side * 1.8f + model.forward * 0.4f;
                // floor snap
                if (Physics.Raycast(clone.transform.position + Vector3.up, Vector3.down, out var landing, 25f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                    clone.transform.position = landing.point;
                // starting size 4 × 0.25 = 1, which matches the start of the charge state's Update
                // lerp.
                AddOrb(clone, OrbScale(0) * startScale);
                // the charge state finds the orbs through cast.helpers, and Launch reads them back
                // from there.
                cast.helpers.Add(clone);
                PuffAt(clone.transform.position);
            }
        }

        static void AddOrb(SageClone clone, float scale) {
            if (!SageAssets.rasenganOrbPrefab) return;
            var locator = clone.GetComponent<ChildLocator>();
            var orb = Object.Instantiate(SageAssets.rasenganOrbPrefab, clone.transform);
            var grow = orb.AddComponent<OdamaOrb>();
            // a clone with no ChildLocator leaves both points null, so LateUpdate never moves that
            // orb.
            grow.overhead = locator ? locator.FindChild("ShurikenPoint") : null;
            grow.palm = locator ? locator.FindChild("RasenganPoint") : null;
            // an unbounded step sets the size at once instead of growing toward it.
            grow.Grow(scale, float.MaxValue);
            // the big orbs need larger particles than the prefab allows
            foreach (var system in orb.GetComponentsInChildren<ParticleSystemRenderer>(true)) system.maxParticleSize = 3f;
        }

        static void PuffAt(Vector3 position) {
            if (SageAssets.summonSmokeEffect)
                EffectManager.SpawnEffect(SageAssets.summonSmokeEffect, new EffectData { origin = position + Vector3.up * 0.8f, scale = 0.6f }, false);
        }

        // hands each orb-bearing clone an OdamaStrike. without a pair of them, a fresh pair at
        // full size stands in.
        public static void Launch(CharacterBody body, bool authority, SageCast cast, Transform model, Vector3 target, int poured, List<GameObject> locks) {
            var marks = new List<GameObject>();
            // only live locks become marks.
            if (locks != null) foreach (var locked in locks) if (!Lost(locked)) marks.Add(locked);
            var cores = new List<SageClone>();
            foreach (var helper in cast.helpers)
                if (helper && helper.GetComponentInChildren<OdamaOrb>()) cores.Add(helper);
            // with fewer than two orb-bearing clones, any remaining helpers are dismissed and two
            // fresh clones at the full size for poured take their place.
            if (cores.Count < 2) {
                cast.DismissHelpers();
                cores.Clear();
                if (model) for (int side = -1; side <= 1; side += 2) {
                    var clone = SageClone.Spawn(model, "OdamaHoldClone", 0f, 1f, false, 0f);
                    if (!clone) continue;
                    clone.transform.position = model.position + model.right * side * 1.8f + model.forward * 0.4f;
                    AddOrb(clone, OrbScale(poured));
                    PuffAt(clone.transform.position);
                    cores.Add(clone);
                }
            }
            // once the strike holds them, the cast lets go for good
            cast.helpers.Clear();
            cast.Clear();
            var pair = new OdamaPair();
            Vector3 centre = Vector3.zero;
            // centre is the mean position of the clones; dividing inside the loop gives the same
            // average.
            foreach (var clone in cores) centre += clone.transform.position / cores.Count;
            if (cores.Count == 0) centre = body ? body.footPosition : target;
            // the cross product gives the horizontal direction to the right of travel (a target
            // along +z gives +x); a target straight above or on the centre falls back to the
            // model's right, then to world right.
            Vector3 right = Vector3.Cross(Vector3.up, target - centre);
            right = right.sqrMagnitude > 0.001f ? right.normalized : model ? model.right : Vector3.right;
            // with at most one mark the clones land side by side
            for (int index = 0; index < cores.Count; index++) {
                var clone = cores[index];
                // unparenting keeps the world position, so the clone flies free of whatever held
                // it.
                clone.transform.SetParent(null, true);
                // each clone keeps the side of centre it already stands on.
                float side = Vector3.Dot(clone.transform.position - centre, right) >= 0f ? 1f : -1f;
                var strike = clone.gameObject.AddComponent<OdamaStrike>();
                strike.clone = clone;
                // with two or more marks the orbs aim at the marks themselves; with one or none
                // they land 1.75 m either side of the point.
                strike.offset = marks.Count <= 1 ? right * side * 1.75f : Vector3.zero;
                strike.end = target + strike.offset;
                strike.route = RouteOf(marks, index, cores.Count);
                // the second orb starts 0.12 s after the first.
                strike.delay = index * 0.12f;
                strike.poured = poured;
                strike.pair = pair;
                // the blasts take the attacker's stats; remote clients fly the arcs without them
                if (authority && body) {
                    strike.attacker = body.gameObject;
                    // a body without a team component counts as the player team.
                    strike.team = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.Player;
                    strike.damageStat = body.damage;
                    strike.crit = body.RollCrit();
                }
            }
        }
    }

    // shared by the pair's strikes: the first blast that hits cashes the Senjutsu burst, once
    // for both.
    class OdamaPair {
        /// <summary>
        /// both strikes of one launch share this object; the first blast that hits with Senjutsu
        /// known sets it.
        /// </summary>
        public bool cashed;
    }

    // grows and follows the palm point: ahead of the palm along the lead while diving, above the
    // overhead point otherwise.
    public class OdamaOrb : MonoBehaviour {
        public Transform overhead;
        public Transform palm;
        public Vector3 lead;

        /// <summary>
        /// moves the uniform scale toward target by at most step, reading the x component as the
        /// current size.
        /// </summary>
        public void Grow(float target, float step) {
            float now = transform.localScale.x;
            transform.localScale = Vector3.one * Mathf.MoveTowards(now, target, step);
        }

        /// <summary>
        /// runs after animation, so the orb follows where the hand and head points ended up this
        /// frame.
        /// </summary>
        void LateUpdate() {
            // the offset scales with the orb's world size: 0.16 × 4 = 0.64 m for a zero-pour orb
            // under a unit-scale parent.
            float offset = 0.16f * transform.lossyScale.x;
            if (lead.sqrMagnitude > 0.001f && palm) transform.position = palm.position + lead.normalized * offset;
            else if (overhead) transform.position = overhead.position + Vector3.up * offset * 0.7f;
            // world rotation is reset every frame, so the orb does not turn with the clone.
            transform.rotation = Quaternion.identity;
        }
    }

    // one orb's strike runs a chain of hops along its route. each hop rises for the first 35% of
    // its flight and falls for the rest; every landing blasts, the first at full damage and the
    // later ones at 60%. a run with no live mark left ends and removes the clone.
    public class OdamaStrike : MonoBehaviour {
        public SageClone clone;
        /// <summary>
        /// the landing point, taken from the current mark at each hop and each frame while a mark
        /// exists; otherwise it stays at the launch target plus offset.
        /// </summary>
        public Vector3 end;
        /// <summary>
        /// wait before the first hop, on the same clock as age; chained hops set it to zero.
        /// </summary>
        public float delay;
        public int poured;
        public GameObject[] route;
        public Vector3 offset;
        /// <summary>
        /// index into route of the mark being flown to.
        /// </summary>
        int hop;
        internal OdamaPair pair;
        public GameObject attacker;
        public TeamIndex team;
        public float damageStat;
        public bool crit;
        Vector3 start;
        float flight;
        float height;
        float age;
        /// <summary>
        /// 0 not started, 1 rising on the leap clip, 2 falling on the dive clip.
        /// </summary>
        int phase;
        OdamaOrb orb;
        /// <summary>
        /// last frame's position, so a falling orb can lead along this frame's movement.
        /// </summary>
        Vector3 last;

        void Start() {
            orb = GetComponentInChildren<OdamaOrb>();
            BeginHop();
        }

        void BeginHop() {
            // with no mark for this hop (empty route or destroyed object), end stays as it was.
            if (route != null && hop < route.Length && OdamaRasengan.Point(route[hop], out var point)) end = point + offset;
            start = transform.position;
            last = start;
            age = 0f;
            phase = 0;
            if (orb) orb.lead = Vector3.zero;
            Vector3 flat = end - start;
            flat.y = 0f;
            float distance = flat.magnitude;
            // the first leap flies longer and higher than the chained ones
            if (hop == 0) {
                // example first hop over 30 m: flight lerp(0.5, 0.85, 0.5) = 0.675 s and height 3
                // + 6 = 9 m; past 60 m flight stays at 0.85 because Lerp clamps; a higher target
                // adds half the rise.
                flight = Mathf.Lerp(0.5f, 0.85f, distance / 60f);
                height = Mathf.Clamp(3f + 0.2f * distance, 4f, 12f) + Mathf.Max(0f, end.y - start.y) * 0.5f;
            } else {
                // chained hops always take 0.4 s and rise 3 to 8 m, for example 2.5 + 3 = 5.5 m
                // over 20 m.
                flight = 0.4f;
                height = Mathf.Clamp(2.5f + 0.15f * distance, 3f, 8f) + Mathf.Max(0f, end.y - start.y) * 0.5f;
            }
            // faces along the flat travel direction; a near-vertical hop keeps the old facing.
            if (flat.sqrMagnitude > 0.01f) transform.rotation = Quaternion.LookRotation(flat.normalized);
        }

        void Update() {
            age += Time.deltaTime;
            // the orb holds still until age passes the delay.
            float time = age - delay;
            if (time < 0f) return;
            // the mark is followed while it moves
            if (route != null && hop < route.Length && OdamaRasengan.Point(route[hop], out var point)) end = point + offset;
            float progress = Mathf.Clamp01(time / flight);
            float apex = 0.35f;
            if (phase == 0) {
                phase = 1;
                // the rate fits the leap clip to the rise, 35% of the flight: about 0.24 s for a
                // 0.675 s flight.
                if (clone) clone.Play("OdamaLeapClone", SageAnimator.ClipLength("OdamaLeapClone") / (flight * apex), 0f);
            }
            if (phase == 1 && progress >= apex) {
                phase = 2;
                if (clone) clone.Play("OdamaDiveClone", 1f, 0f);
            }
            // lift rises as a quarter sine from 0 to 1 and falls as a quarter cosine back to 0: at
            // progress 0.675 it is cos(π/4) ≈ 0.71, so a 9 m height gives 6.4 m.
            float lift = progress < apex ? Mathf.Sin(Mathf.PI / 2f * progress / apex) : Mathf.Cos(Mathf.PI / 2f * (progress - apex) / (1f - apex));
            Vector3 position = Vector3.Lerp(start, end, progress) + Vector3.up * height * lift;
            transform.position = position;
            // while falling, the orb is placed ahead of the palm along this frame's movement.
            if (orb && phase == 2) orb.lead = position - last;
            last = position;
            // Land runs once per hop, because BeginHop resets age or the object is destroyed.
            if (progress >= 1f) Land();
        }

        void Land() {
            // only strikes given an attacker on the authority deal damage; the first landing uses
            // the full share, later ones 0.6.
            if (attacker) Blast(hop == 0 ? 1f : 0.6f);
            int next = hop + 1;
            while (route != null && next < route.Length && OdamaRasengan.Lost(route[next])) next++;
            if (route != null && next < route.Length) {
                hop = next;
                delay = 0f;
                // snaps onto the landing point, so the next hop starts exactly from there.
                transform.position = end;
                BeginHop();
                return;
            }
            enabled = false;
            // destroys the clone object the strike sits on, orb included.
            Destroy(gameObject);
        }

        void Blast(float share) {
            float radius = OdamaRasengan.Radius(poured);
            // example at three pours on a chained hop: 22.6 × 0.6 = 13.56 times damageStat across
            // 13 m, with no falloff.
            var blast = new BlastAttack {
                attacker = attacker,
                inflictor = attacker,
                teamIndex = team,
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = end,
                radius = radius,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = OdamaRasengan.Damage(poured) * damageStat * share,
                baseForce = 1500f,
                crit = crit,
                damageType = DamageTypeCombo.GenericSpecial,
                procCoefficient = 1f
            };
            KizunaMod.KizunaMarks.Mark(blast, KizunaMod.KizunaMarks.wind);
            int hits = blast.Fire().hitCount;
            var body = attacker.GetComponent<CharacterBody>();
            int known = Senjutsu.Known(body);
            // cashed is set before the burst, so the pair's other strike and any later hops skip
            // it.
            if (hits > 0 && known > 0 && pair != null && !pair.cashed) {
                pair.cashed = true;
                Senjutsu.Burst(attacker, attacker, team, damageStat, body.RollCrit(), end, radius, known, DamageTypeCombo.GenericSpecial);
            }
            EffectManager.SpawnEffect(SageAssets.rasenganBlastEffect, new EffectData { origin = end, scale = radius }, true);
            EffectManager.SpawnEffect(SageAssets.impactEffect, new EffectData { origin = end, scale = radius * 0.5f }, true);
            EffectManager.SimpleSoundEffect(SageAssets.rasenganBlastSoundEvent.index, end, true);
            // the shake grows with pours: at two pours amplitude 5 for 0.6 s, felt out to 33 m
            // (three times the 11 m radius).
            ShakeEmitter.CreateSimpleShakeEmitter(end, new Wave { amplitude = 3f + poured, frequency = 25f, cycleOffset = 0f }, 0.4f + 0.1f * poured, radius * 3f, true);
        }
    }
}
