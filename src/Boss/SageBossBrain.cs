using System.Collections.Generic;
using EntityStates;
using KizunaMod;
using NarutoSageMod.Modules;
using R2API;
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.Boss {
    // The rival boss's brain: it finds what hit him, picks whom to fight, and chooses his patterns
    public class SageBossBrain : MonoBehaviour {
        // a pattern forced from outside, run on his next free moment
        internal static Pattern forced;

        // every strike the brain has known of since it came to exist
        public float hurtTotal { get; private set; }

        public CharacterBody Target {
            get { return target; }
        }

        private readonly List<Hurt> hurts = new List<Hurt>();

        private CharacterBody body;
        private EntityStateMachine machine;
        private KizunaRivalBoss rival;
        // what he did last, and when each art is his own again
        private Pattern last;
        private readonly Dictionary<Pattern, float> ready = new Dictionary<Pattern, float>();
        private float nextPattern;
        private bool patternRunning;
        private bool basicRunning;
        private float nextBasic;
        private float nextLeap;
        private float apartSince = -1f;
        private bool seated;
        private bool beaconLit;
        private bool secondBegun;
        private bool hopping;
        private Vector3 station;
        // stations already gone to
        private int hops;
        // the parting art before a hop, once per station
        private int parted;
        // whom he's been walking at, and how near he got, for the stuck test
        private CharacterBody walkingAt;
        private float nearest;
        private float nearestAt;
        // the target in the air, and since when
        private CharacterBody airborne;
        private float airSince;
        private bool firstBijuu;
        private bool secondBijuu;
        private int basicStep;
        private CharacterBody target;
        private float pickedAt;

        private void Awake() {
            body = GetComponent<CharacterBody>();
            rival = GetComponent<KizunaRivalBoss>();
        }

        private void Start() {
            machine = EntityStateMachine.FindByCustomName(gameObject, "Body");
            // The first pattern comes 12.8 to 15.8 s after he starts.
            nextPattern = Time.fixedTime + SageBossValues.entranceEnd + Random.Range(SageBossValues.gapMin1, SageBossValues.gapMax1);
        }

        // any strike the boss takes, credited to the owner of a minion where there is one
        internal void OnHurt(CharacterBody attacker, float amount) {
            // Zero and negative amounts are ignored. Strikes with no attacker still add to
            // hurtTotal but are credited to no one.
            if (amount <= 0f) {
                return;
            }
            hurtTotal += amount;
            if (!attacker) {
                return;
            }
            CharacterMaster master = attacker.master;
            CharacterMaster owner = master && master.minionOwnership ? master.minionOwnership.ownerMaster : null;
            // A minion's damage goes to its owner while the owner has a body; otherwise it goes to
            // the attacker itself.
            CharacterBody foe = owner && owner.GetBody() ? owner.GetBody() : attacker;
            hurts.Add(new Hurt {
                at = Time.fixedTime,
                who = foe,
                amount = amount
            });
        }

        // charges go on the boss's meter, only in phase one and not on a six-tails body
        internal void Gain(int charges) {
            // No charges are added during a phase change, outside phase one, or on a six-tails
            // body.
            if (!body || SageBoss.IsSixTails(body) || rival && (rival.phase != 1 || rival.changing)) {
                return;
            }
            int before = SageBoss.Charges(body);
            SageBoss.SetCharges(body, before + charges);
            // the voice at the moment the third charge lands
            if (before < SageBossValues.maxCharges && SageBoss.Charges(body) >= SageBossValues.maxCharges) {
                StormVoice.Say(gameObject, SageVoiceLines.EnergyFull, 0.6f, false);
            }
        }

        private TeamIndex Team {
            get { return body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.Monster; }
        }

        private void FixedUpdate() {
            if (!NetworkServer.active || !body || !body.healthComponent || !body.healthComponent.alive) {
                return;
            }
            if (!machine) {
                machine = EntityStateMachine.FindByCustomName(gameObject, "Body");
            }
            float now = Time.fixedTime;
            // Pruning happens before the busy checks, so the 10 s damage window stays current even
            // while he's mid-pattern. Foes that are gone are also dropped.
            hurts.RemoveAll((Hurt hurt) => now - hurt.at > SageBossValues.damageMemory || !hurt.who);
            int phase = rival ? rival.phase : 1;
            // He decides only when his Body machine is idle in its main state with nothing queued,
            // he isn't changing phase, he isn't immune, and some AI on his master is enabled.
            if (!machine || (rival && rival.changing) || !machine.IsInMainState() || machine.HasPendingState() || body.HasBuff(RoR2Content.Buffs.Immune) || !AiOn()) {
                return;
            }
            // the second bar starts on short clocks of its own
            if (phase == 2 && !secondBegun) {
                secondBegun = true;
                patternRunning = basicRunning = false;
                nextPattern = nextBasic = nextLeap = now + SageBossValues.phaseTwoBreath;
            }
            // patternRunning means he is back from a pattern started earlier. The wait to the next
            // one starts now: 2 s after a hop, 9–12 s in phase one, 7–10 s in phase two. The basic
            // strike waits at least 1.5 s.
            if (patternRunning) {
                patternRunning = false;
                nextPattern = now + (hopping ? 2f : phase == 1 ? Random.Range(SageBossValues.gapMin1, SageBossValues.gapMax1) : Random.Range(SageBossValues.gapMin2, SageBossValues.gapMax2));
                hopping = false;
                nextBasic = Mathf.Max(nextBasic, now + SageBossValues.patternRest);
            }
            if (basicRunning) {
                basicRunning = false;
                nextBasic = Mathf.Max(nextBasic, now + (phase == 1 ? SageBossValues.basicRest1 : SageBossValues.basicRest2));
            }
            target = Pick(now);
            Aim(target);
            if (!target) {
                return;
            }
            // the Bijuu at the bar marks: once at each
            if (phase == 2 && (!firstBijuu && Life() <= SageBossValues.bijuuFirst || !secondBijuu && Life() <= SageBossValues.bijuuSecond)) {
                secondBijuu = secondBijuu || Life() <= SageBossValues.bijuuSecond;
                firstBijuu = true;
                Begin(Pattern.Bijuu, now);
                return;
            }
            // his target's footing, not its middle
            Vector3 on;
            bool floor = Footing(target, now, out on);
            // The distance is horizontal only. Level means within 6 m up or down.
            float distance = BossStrike.Flat(on - body.footPosition).magnitude;
            bool level = Mathf.Abs(on.y - body.footPosition.y) <= SageBossValues.levelHeight;
            // phase one hunts from his stations; phase two fights wave by wave
            if (phase == 1) {
                Hunt(now, distance, level);
                return;
            }
            // A target with no footing never triggers a leap. A leap needs the target off his
            // level, beyond 30 m, or stuck on long enough, with at least 4 s since the last leap.
            if (!floor || level && !(distance > SageBossValues.leapDistance) && !Stuck(now, distance)) {
                apartSince = -1f;
            } else if (apartSince < 0f) {
                apartSince = now;
            } else if (now - apartSince >= (phase == 1 ? SageBossValues.chaseDelay1 : SageBossValues.chaseDelay2) && now >= nextLeap) {
                // too far, on another level or stuck for a while: leap after the target
                apartSince = -1f;
                nextLeap = now + SageBossValues.leapCooldown;
                Log.Info($"the Sage rival leaps after {target.GetDisplayName()} ({(level ? "far" : "another level")}, {distance:0} m)");
                Do(new BossLeap { destination = on });
                return;
            }
            // a forced pattern, or his own choice when the clock allows
            if (forced != Pattern.None || now >= nextPattern) {
                // The forced pattern is cleared even when ChooseSix finds nothing ready; in that
                // case he falls through to the basic strike.
                Pattern chosen = forced != Pattern.None ? forced : ChooseSix(now, distance, level);
                forced = Pattern.None;
                if (chosen != Pattern.None) {
                    Begin(chosen, now);
                    return;
                }
            }
            // close and in reach: the basic strike
            if (level && distance < SageBossValues.basicReach + target.radius && now >= nextBasic) {
                basicRunning = true;
                Do(new BossClaws { target = target.gameObject });
            }
        }

        private void Hunt(float now, float distance, bool level) {
            // forced patterns come first
            if (forced != Pattern.None) {
                Pattern pattern = forced;
                forced = Pattern.None;
                Begin(pattern, now);
                return;
            }
            // the first station, then a hop at each mark of his bar
            float bar = Life();
            bool near = level && distance <= SageBossValues.huntClose + target.radius;
            // hopBelow[hops] is the bar mark for the next station. The bounds check stops hopping
            // once every mark is used. Until the first seat, he always hops.
            if (!seated || hops < SageBossValues.hopBelow.Length && bar <= SageBossValues.hopBelow[hops]) {
                // parted <= hops allows one parting art per station. The hop itself comes on a
                // later idle tick, once parted is ahead of hops.
                if (seated && near && parted <= hops) {
                    // the art he parts with before he goes: the frog up close, Odama otherwise
                    parted = hops + 1;
                    bool finishing = distance <= SageBossValues.frogRange;
                    Log.Info("the Sage rival's parting art before he goes (" + (finishing ? "Frog" : "Odama") + ")");
                    Begin(finishing ? Pattern.Frog : Pattern.Odama, now);
                    return;
                }
                // The first seat doesn't count, so hops indexes the marks already passed.
                if (seated) {
                    hops++;
                }
                seated = true;
                nextPattern = now + 2f;
                Begin(Pattern.Hop, now);
                return;
            }
            // someone near brings his next pattern forward
            if (near) {
                // A near foe only pulls the clock forward, never back. With 8 s left, it becomes
                // 3.5–5 s; with 4 s left, it stays.
                if (nextPattern - now > SageBossValues.nearGapMax) {
                    nextPattern = now + Random.Range(SageBossValues.nearGapMin, SageBossValues.nearGapMax);
                }
            } else if (BossStrike.Flat(body.footPosition - station).magnitude > SageBossValues.huntLeash) {
                // drifted off his station
                Log.Info("the Sage rival goes back to his station");
                HopTo(station);
                return;
            }
            if (now >= nextPattern) {
                // At three charges, the song takes priority over every other art while it's off
                // cooldown.
                Pattern chosen = SageBoss.Charges(body) >= 3 && Ready(Pattern.Song, now)
                    ? Pattern.Song : ChooseArt(now, distance, level, near);
                if (chosen != Pattern.None) {
                    Begin(chosen, now);
                    return;
                }
            }
            if (near) {
                if (distance < SageBossValues.basicReach + target.radius && now >= nextBasic) {
                    basicRunning = true;
                    Do(new BossCombo { target = target.gameObject });
                }
            } else {
                // no one near: he meditates until his next pattern
                if (now >= nextPattern) {
                    nextPattern = now + 4.5f;
                }
                Do(new BossMeditate { duration = nextPattern - now });
            }
        }

        // the arena's stations, or a ring around him off the arena; away from where he stands
        // and from his target where there are such spots
        private Vector3 NextStation() {
            List<Vector3> spots = new List<Vector3>();
            if (KizunaArena.current != null) {
                spots.AddRange(SageBossValues.stations);
            } else {
                for (int i = 0; i < 6; i++) {
                    float angle = i * 60f * Mathf.Deg2Rad;
                    spots.Add(body.footPosition + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * SageBossValues.hopRing);
                }
            }
            // Off the arena, every ring spot is 45 m from him, so all of them pass the 36 m test.
            // Each filter is dropped when it would leave no spot.
            float apart = KizunaArena.current != null ? SageBossValues.hopMinDistance : 36f;
            List<Vector3> open = spots.FindAll((Vector3 spot) => BossStrike.Flat(spot - body.footPosition).magnitude >= apart);
            if (open.Count > 0) {
                spots = open;
            }
            if (target) {
                List<Vector3> set = spots.FindAll((Vector3 spot) => BossStrike.Flat(spot - target.footPosition).magnitude >= SageBossValues.hopFarFromTarget);
                if (set.Count > 0) {
                    spots = set;
                }
            }
            return spots[Random.Range(0, spots.Count)];
        }

        // his hop to a station; the beacon goes up on the first one
        private void HopTo(Vector3 place) {
            station = BossVfx.Ground(place, 10f, 30f);
            if (!beaconLit) {
                beaconLit = true;
                BossVfx.Beacon(gameObject);
            }
            // hopping makes the next idle tick set the short 2 s wait instead of a full pattern
            // wait.
            patternRunning = true;
            hopping = true;
            Do(new BossStationHop {
                destination = station,
                target = target ? target.gameObject : null
            });
        }

        // where the target stands: its feet on the ground, or the ground below it for a few
        // seconds in the air; no ground in reach is no footing
        private bool Footing(CharacterBody of, float now, out Vector3 ground) {
            ground = of.footPosition;
            CharacterMotor motor = of.characterMotor;
            if (motor && motor.isGrounded) {
                airborne = null;
                return true;
            }
            // The air timer runs per target and restarts when the target changes. After more than
            // 3 s in the air, there is no footing.
            if (airborne != of) {
                airborne = of;
                airSince = now;
            }
            if (now - airSince > SageBossValues.airSettle
                || !Physics.Raycast(of.footPosition + Vector3.up * 0.5f, Vector3.down, out RaycastHit hit, 200f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) {
                return false;
            }
            ground = hit.point;
            return true;
        }

        // walking at the same target without getting nearer for a few seconds
        private bool Stuck(float now, float distance) {
            // The stuck test restarts on a new target or on a gain of more than 2 m. Stuck means
            // more than 15 m away with no such gain for over 3 s.
            if (walkingAt != target || distance < nearest - 2f) {
                walkingAt = target;
                nearest = distance;
                nearestAt = now;
                return false;
            }
            return distance > 15f && now - nearestAt > SageBossValues.stuckTime;
        }

        // whether any AI on his master is enabled
        private bool AiOn() {
            CharacterMaster master = body.master;
            if (!master) {
                return false;
            }
            foreach (BaseAI ai in master.GetComponents<BaseAI>()) {
                if (ai.enabled) {
                    return true;
                }
            }
            return false;
        }

        // PATTERN

        private void Do(EntityState state) {
            // Any action restarts the stuck test.
            walkingAt = null;
            machine.SetInterruptState(state, InterruptPriority.Skill);
        }

        // whoever hurt him most lately, else the nearest player, else the nearest foe; a recent
        // pick is kept a while, or while it still did a good share of the damage
        private CharacterBody Pick(float now) {
            TeamIndex team = Team;
            Dictionary<CharacterBody, float> byFoe = new Dictionary<CharacterBody, float>();
            foreach (Hurt hurt in hurts) {
                if (!BossStrike.Foe(hurt.who, team)) {
                    continue;
                }
                // Damage is summed per foe over the 10 s window, skipping bodies that are no
                // longer foes.
                byFoe.TryGetValue(hurt.who, out float sum);
                byFoe[hurt.who] = sum + hurt.amount;
            }
            CharacterBody picked = null;
            float most = 0f;
            foreach (KeyValuePair<CharacterBody, float> entry in byFoe) {
                if (entry.Value > most) {
                    most = entry.Value;
                    picked = entry.Key;
                }
            }
            if (!picked) {
                picked = Nearest(true) ?? Nearest(false);
            }
            // A pick made under 4 s ago, or one that has dealt at least 60% of the leader's
            // damage, is kept. With 1000 against 650, he stays. With no damage logged, most is 0,
            // so a target that is still a foe is always kept.
            if (target && picked != target && BossStrike.Foe(target, team)) {
                byFoe.TryGetValue(target, out float kept);
                if (now - pickedAt < SageBossValues.targetHold || kept >= most * SageBossValues.targetSwitchShare) {
                    return target;
                }
            }
            // pickedAt moves only on a real change, so the 4 s hold counts from the switch.
            if (picked != target) {
                pickedAt = now;
            }
            return picked;
        }

        private CharacterBody Nearest(bool players) {
            TeamIndex team = Team;
            CharacterBody found = null;
            float best = float.PositiveInfinity;
            foreach (CharacterBody candidate in CharacterBody.readOnlyInstancesList) {
                if (!BossStrike.Foe(candidate, team) || (players && !candidate.isPlayerControlled)) {
                    continue;
                }
                // The nearest foe is measured by squared distance between core positions. The
                // result is null when no foe qualifies.
                float distance = (candidate.corePosition - body.corePosition).sqrMagnitude;
                if (distance < best) {
                    best = distance;
                    found = candidate;
                }
            }
            return found;
        }

        // points his AI's enemy slot at the pick and keeps its attention there
        private void Aim(CharacterBody at) {
            CharacterMaster master = body.master;
            if (!master || !at) {
                return;
            }
            BaseAI[] ais = master.GetComponents<BaseAI>();
            foreach (BaseAI ai in ais) {
                // only a new enemy is set; the same one is left as it is
                if (ai.currentEnemy.gameObject != at.gameObject) {
                    ai.currentEnemy.gameObject = at.gameObject;
                    ai.currentEnemy.bestHurtBox = at.mainHurtBox;
                }
                // Attention is refilled every tick, so the AI never drops the pick on its own.
                ai.enemyAttention = ai.enemyAttentionDuration;
            }
        }

        // PATTERN PICKING

        private bool Ready(Pattern pattern, float now) {
            // A pattern that has never been used is ready.
            return !ready.TryGetValue(pattern, out float later) || now >= later;
        }

        private float Life() {
            HealthComponent health = body.healthComponent;
            // Counts as full when the full health is zero.
            return health.fullHealth > 0f ? health.health / health.fullHealth : 1f;
        }

        // phase one's arts: the shuriken and Odama at any range, the giant rasengan and the frog
        // up close, the double dive past a third of his bar when no one is near
        private Pattern ChooseArt(float now, float distance, bool level, bool near) {
            List<Pattern> options = new List<Pattern>();
            if (Ready(Pattern.RasenShuriken, now)) {
                options.Add(Pattern.RasenShuriken);
            }
            if (Ready(Pattern.Odama, now)) {
                options.Add(Pattern.Odama);
            }
            if (near) {
                if (level && Ready(Pattern.Giant, now) && distance >= SageBossValues.giantMinDistance && distance <= SageBossValues.giantMaxDistance) {
                    options.Add(Pattern.Giant);
                }
                if (level && Ready(Pattern.Frog, now) && distance <= SageBossValues.frogRange) {
                    options.Add(Pattern.Frog);
                }
            } else if (Life() <= SageBossValues.diveBelow && Ready(Pattern.Dive, now)) {
                options.Add(Pattern.Dive);
            }
            return Pick(options);
        }

        // the six-tails half: the arms in reach, the rampage on his level, the cannon from afar
        private Pattern ChooseSix(float now, float distance, bool level) {
            List<Pattern> options = new List<Pattern>();
            if (level && Ready(Pattern.Arms, now) && distance <= SageBossValues.armsRadius) {
                options.Add(Pattern.Arms);
            }
            if (level && Ready(Pattern.Rampage, now)) {
                options.Add(Pattern.Rampage);
            }
            if (Ready(Pattern.Cannon, now) && distance >= SageBossValues.cannonMinDistance) {
                options.Add(Pattern.Cannon);
            }
            return Pick(options);
        }

        private Pattern Pick(List<Pattern> options) {
            if (options.Count > 1) {
                // The last pattern is left out unless it's the only option. Removing a pattern
                // that isn't in the list changes nothing.
                options.Remove(last);
            }
            return options.Count > 0 ? options[Random.Range(0, options.Count)] : Pattern.None;
        }

        private static float Cooldown(Pattern pattern) {
            switch (pattern) {
                case Pattern.Giant: return SageBossValues.giantCooldown;
                case Pattern.RasenShuriken: return SageBossValues.rasenShurikenCooldown;
                case Pattern.Odama: return SageBossValues.odamaCooldown;
                case Pattern.Frog: return SageBossValues.frogCooldown;
                case Pattern.Dive: return SageBossValues.diveCooldown;
                case Pattern.Arms: return SageBossValues.armsCooldown;
                case Pattern.Rampage: return SageBossValues.rampageCooldown;
                case Pattern.Cannon: return SageBossValues.cannonCooldown;
                case Pattern.Song: return SageBossValues.songCooldown;
                // Meditate and Bijuu fall to the 5 s default. Hop never gets here, since Begin
                // returns for it first.
                default: return 5f;
            }
        }

        private void Begin(Pattern pattern, float now) {
            // A hop sets no cooldown and doesn't become `last`, so it never blocks the next art.
            if (pattern == Pattern.Hop) {
                Vector3 seat = NextStation();
                Log.Info($"the Sage rival goes to a station at {seat} ({Life():P0} of his bar)");
                HopTo(seat);
                return;
            }
            // The cooldown and `last` are set before the state starts, so the next choice sees
            // them even if this pattern is cut short.
            ready[pattern] = now + Cooldown(pattern);
            last = pattern;
            patternRunning = true;
            GameObject focus = target ? target.gameObject : null;
            EntityState state;
            switch (pattern) {
                case Pattern.Giant:
                    state = new BossGiantRasengan { target = focus, charges = SageBoss.Charges(body) };
                    break;
                case Pattern.RasenShuriken:
                    state = new BossRasenShuriken { target = focus, charges = SageBoss.Charges(body) };
                    break;
                case Pattern.Odama:
                    state = new BossOdama { target = focus, charges = SageBoss.Charges(body) };
                    break;
                case Pattern.Frog:
                    state = new BossFrogCall { target = focus };
                    break;
                case Pattern.Dive:
                    state = new BossDoubleDive { target = focus };
                    break;
                case Pattern.Meditate:
                    state = new BossMeditate { duration = SageBossValues.meditateForced };
                    break;
                case Pattern.Arms:
                    state = new BossArms { target = focus };
                    break;
                case Pattern.Rampage:
                    state = new BossRampage { target = focus };
                    break;
                case Pattern.Cannon:
                    state = new BossCannon { target = focus };
                    break;
                case Pattern.Bijuu:
                    state = new BossBijuu { target = focus };
                    break;
                case Pattern.Song:
                    state = new BossFrogSong { target = focus };
                    break;
                default:
                    return;
            }
            Log.Info($"the Sage rival: {pattern} at {(target ? target.GetDisplayName() : "no one")} ({SageBoss.Charges(body)} charges)");
            Do(state);
        }

        // players first, the world only when there's no one
        public static List<CharacterBody> Foes(TeamIndex team) {
            List<CharacterBody> players = new List<CharacterBody>();
            List<CharacterBody> rest = new List<CharacterBody>();
            foreach (CharacterBody candidate in CharacterBody.readOnlyInstancesList) {
                if (BossStrike.Foe(candidate, team)) {
                    (candidate.isPlayerControlled ? players : rest).Add(candidate);
                }
            }
            // Non-player foes are returned only when there isn't a single player foe.
            return players.Count > 0 ? players : rest;
        }

        private struct Hurt {
            public float at;
            public CharacterBody who;
            public float amount;
        }

        public enum Pattern {
            None,
            Giant,
            RasenShuriken,
            Odama,
            Frog,
            Dive,
            Meditate,
            Hop,
            Arms,
            Rampage,
            Cannon,
            Bijuu,
            Song
        }
    }
}
