/*
 * Holds the skill states and helper objects for a character's toad call and kumite attacks.
 * FrogCall reads the aim and hands it to FrogCallToads. FrogCallToads then runs on its own
 * GameObject: it places two toads, croaks three times, and on the server hits enemies in a cone.
 * SagePrimary sends each primary press to one of three places: the ground combo FrogKumite, a dive
 * kick, or the alternating AirKumite. The air moves share the per-object AirChain record.
 * FrogKumite can add a clone strike and always sends a delayed KumiteEcho blast, while AirKumite
 * pulls toward a target through AirFollow.
 */
using EntityStates;
using NarutoSageMod.Modules;
using NarutoSageMod.Modules.BaseStates;
using NarutoSageMod.Survivors.NarutoSage.Components;
using RoR2;
using RoR2.Skills;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.SkillStates
{
    /// <summary>
    /// Calls the two giant toads in front of the caster along the aim direction.
    /// </summary>
    public class FrogCall : BaseSkillState
    {
        /// <summary>
        /// Aim direction, set only on the authority and carried to other peers by
        /// OnSerialize/OnDeserialize; Summon replaces it when it is near zero.
        /// </summary>
        Vector3 direction;

        public override void OnEnter()
        {
            base.OnEnter();
            // Only the authority samples the aim; on other instances the value comes from
            // OnDeserialize, and Summon falls back to the input bank or body forward if it is
            // still zero.
            if (isAuthority) direction = GetAimRay().direction.normalized;

            StartAimMode(1f, false);
            // Summon runs on every instance that enters this state, so the toads, sounds and puffs
            // appear locally on each; only the server copy deals damage, because Croak checks
            // NetworkServer.active.
            FrogCallToads.Summon(characterBody, direction);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Passes the move input to the motor so the caster can keep walking during the brief
            // cast.
            if (isAuthority && characterMotor) characterMotor.moveDirection = inputBank ? inputBank.moveVector : Vector3.zero;
            // The state ends after 0.12 s; the toads keep running on their own GameObject,
            // independent of this state.
            if (isAuthority && fixedAge >= 0.12f) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // Written in the same order OnDeserialize reads it.
            writer.Write(direction);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            direction = reader.ReadVector3();
        }
    }

    /// <summary>
    /// Two giant toads placed in front of the caster. They croak three times, a second apart;
    /// each croak swells them and sends a cone wave that damages, stuns or slows. Then they
    /// vanish in smoke.
    /// </summary>
    public class FrogCallToads : MonoBehaviour
    {
        /// <summary>
        /// Slot 0 is the left toad with the first prefab and slot 1 the right one; a slot stays
        /// null when its prefab is missing, so every loop over it checks for null.
        /// </summary>
        readonly GameObject[] toads = new GameObject[2];
        /// <summary>
        /// Negative means no swell pulse is running; otherwise it is the seconds elapsed in the
        /// current pulse.
        /// </summary>
        float swell = -1f;
        CharacterBody body;
        Vector3 direction;
        /// <summary>
        /// Averaged ground point of both toads raised 0.8; it serves as the sound spot, effect
        /// origin, enemy-distance reference and wave search origin.
        /// </summary>
        Vector3 origin;
        float age;
        /// <summary>
        /// Croaks done so far, from 0 up to 3.
        /// </summary>
        int croaks;

        public static void Summon(CharacterBody body, Vector3 direction)
        {
            if (!body) return;
            // A near-zero direction falls back to the aim direction, or to the body forward
            // without an input bank.
            if (direction.sqrMagnitude < 0.001f) direction = body.inputBank ? body.inputBank.aimDirection : body.transform.forward;
            // The new object drives its own lifetime in Update and destroys itself after the last
            // croak.
            var toads = new GameObject("SageFrogCall").AddComponent<FrogCallToads>();
            toads.body = body;
            toads.direction = direction.normalized;
            // Place reads body and direction, so it must run after both are set.
            toads.Place();
        }

        void Place()
        {
            var forward = direction;
            forward.y = 0f;
            // Flattens the aim; aiming straight up or down leaves a near-zero vector, so the body
            // forward is used instead.
            forward = forward.sqrMagnitude > 0.001f ? forward.normalized : body.transform.forward;
            // Up crossed with forward gives the right-hand side; for forward +z this is +x.
            var right = Vector3.Cross(Vector3.up, forward);
            var feet = body.footPosition;
            var prefabs = new[] { SageAssets.fukasakuPrefab, SageAssets.shimaPrefab };
            var sum = Vector3.zero;
            for (int i = 0; i < toads.Length; i++)
            {
                // Each toad stands 2.3 ahead and 1.4 to one side, so the pair is 2.8 apart.
                var head = feet + forward * 2.3f + right * (i == 0 ? -1.4f : 1.4f);
                var ground = Ground(head, feet);
                // Each point is added before the prefab check, so origin stays the midpoint of
                // both spots even when a toad fails to spawn.
                sum += ground / toads.Length;
                if (!prefabs[i]) continue;

                toads[i] = Object.Instantiate(prefabs[i], ground, Quaternion.LookRotation(forward));
                toads[i].transform.localScale = Vector3.one * 1.6f;
                var animator = toads[i].GetComponentInChildren<Animator>();
                if (animator)
                {
                    animator.speed = 1.6675f;
                    animator.Play("Land", 0, 0f);
                    // Evaluating the animator at zero time applies the Land pose at once instead
                    // of on the next frame.
                    animator.Update(0f);
                }
                Puff(ground + Vector3.up * 2.4f, 0.5f);
            }
            origin = sum + Vector3.up * 0.8f;
            transform.position = origin;
            Util.PlaySound(SageSounds.summonPuff, gameObject);
        }

        /// <summary>The floor under <paramref name="spot"/>, or the spot at feet height when there is none.</summary>
        static Vector3 Ground(Vector3 spot, Vector3 feet)
        {
            // Casts from 2 above feet height down 5, so it finds floor between feet+2 and feet-3;
            // anything outside that range yields the spot at feet height.
            return Physics.Raycast(new Vector3(spot.x, feet.y + 2f, spot.z), Vector3.down, out var hit, 5f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore) ? hit.point : new Vector3(spot.x, feet.y, spot.z);
        }

        static void Puff(Vector3 at, float radius)
        {
            // Spawns only when the smoke asset is loaded; with transmit false, each peer shows
            // only the puffs its own instance makes.
            if (SageAssets.summonSmokeEffect) EffectManager.SpawnEffect(SageAssets.summonSmokeEffect, new EffectData { origin = at, scale = radius }, false);
        }

        /// <summary>
        /// Croak times are 0.4, 1.4 and 2.4 seconds.
        /// </summary>
        float CroakAt(int index) => 0.4f + index * 1f;

        void Update()
        {
            age += Time.deltaTime;
            // At most one croak fires per frame; after a long frame the next due croak fires on
            // the following frame.
            if (croaks < 3 && age >= CroakAt(croaks))
            {
                // The first croak keeps the placement direction; later ones first turn toward the
                // nearest enemy, which also changes the cone used by Croak and Wave.
                if (croaks > 0) Face(Nearest());
                croaks++;
                // Restarts the swell pulse on every croak.
                swell = 0f;
                Croak();
            }

            if (swell >= 0f)
            {
                swell += Time.deltaTime;
                var f = Mathf.Clamp01(swell / 0.35f);
                // The pulse lasts 0.35 s and peaks at f = 0.5 with 1 + 0.18 = 1.18, so the scale
                // goes from 1.6 up to about 1.89 and back.
                var scale = 1f + 0.18f * Mathf.Sin(f * Mathf.PI);
                foreach (var toad in toads) if (toad) toad.transform.localScale = Vector3.one * 1.6f * scale;
                if (f >= 1f) swell = -1f;
            }

            // Despawns at 2.4 + 0.8 = 3.2 s, with a puff at each remaining toad.
            if (age >= CroakAt(2) + 0.8f)
            {
                foreach (var toad in toads)
                {
                    if (!toad) continue;
                    Puff(toad.transform.position + Vector3.up * 0.6f, 0.6f);
                    Object.Destroy(toad);
                }
                Util.PlaySound(SageSounds.summonPuff, gameObject);
                Object.Destroy(gameObject);
            }
        }

        void OnDestroy()
        {
            // Ensures the toads never outlive this host, whatever destroys it.
            foreach (var toad in toads) if (toad) Object.Destroy(toad);
        }

        /// <summary>
        /// Finds the living, hostile, friendly-fire-allowed body closest to origin within 29 m and
        /// in clear sight; returns null when there is none or the caster is gone.
        /// </summary>
        CharacterBody Nearest()
        {
            if (!body) return null;
            var team = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.Player;
            CharacterBody best = null;
            // Starts at the range cap, and each accepted candidate tightens it, so only strictly
            // closer bodies replace the best.
            float bestDistance = 29f;
            foreach (var candidate in CharacterBody.readOnlyInstancesList)
            {
                if (!candidate || !candidate.healthComponent || !candidate.healthComponent.alive) continue;
                if (!candidate.teamComponent || candidate.teamComponent.teamIndex == team || !FriendlyFireManager.ShouldDirectHitProceed(candidate.healthComponent, team)) continue;
                // Distance is to the body's surface: a core 30 m away with radius 2 counts as 28
                // and qualifies.
                var distance = Vector3.Distance(origin, candidate.corePosition) - candidate.radius;
                // The line starts 1 above origin and only world geometry blocks it; it is tested
                // only for candidates already closer than the best.
                if (distance >= bestDistance || Physics.Linecast(origin + Vector3.up, candidate.corePosition, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) continue;
                best = candidate;
                bestDistance = distance;
            }
            return best;
        }

        void Face(CharacterBody enemy)
        {
            if (!enemy) return;
            // The full 3D vector becomes the new direction for the effect and wave; the toads turn
            // only on the flat yaw.
            var toward = enemy.corePosition - origin;
            if (toward.sqrMagnitude < 0.01f) return;
            direction = toward.normalized;
            var flat = new Vector3(toward.x, 0f, toward.z);
            // An enemy almost straight above still updates direction but leaves the toads'
            // rotation as it was.
            if (flat.sqrMagnitude < 0.01f) return;
            foreach (var toad in toads) if (toad) toad.transform.rotation = Quaternion.LookRotation(flat.normalized);
        }

        void Croak()
        {
            // A throwaway object holds the croak sound at origin and is removed 2.2 s later.
            var tell = new GameObject("SageFrogCallCroak");
            tell.transform.position = origin;
            Util.PlaySound(SageSounds.frogCall, tell);
            Object.Destroy(tell, 2.2f);
            if (SageAssets.frogCallEffect) EffectManager.SpawnEffect(SageAssets.frogCallEffect, new EffectData { origin = origin, rotation = Util.QuaternionSafeLookRotation(direction) }, false);
            ShakeEmitter.CreateSimpleShakeEmitter(origin, new Wave { amplitude = 1.2f, frequency = 30f, cycleOffset = 0f }, 0.3f, 20f, true);
            // The sound, effect and shake above run on every instance, while damage runs only on
            // the server and only while the caster exists.
            if (NetworkServer.active && body) Wave();
        }

        void Wave()
        {
            var team = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.Player;
            // Cone of 30 degrees around direction, reaching 27 m from a point 2 behind origin, so
            // enemies right at the toads still fall inside.
            var search = new BullseyeSearch
            {
                teamMaskFilter = TeamMask.GetEnemyTeams(team),
                filterByLoS = true,
                filterByDistinctEntity = true,
                searchOrigin = origin - direction * 2f,
                searchDirection = direction,
                maxDistanceFilter = 27f,
                maxAngleFilter = 30f,
                sortMode = BullseyeSearch.SortMode.Distance,
            };
            search.RefreshCandidates();
            // Removes the caster from the results.
            search.FilterOutGameObject(body.gameObject);

            foreach (var hurtBox in search.GetResults())
            {
                var healthComponent = hurtBox ? hurtBox.healthComponent : null;
                if (!healthComponent || !healthComponent.alive) continue;
                // Each target takes twice the caster's damage, with its own crit roll.
                var damage = new DamageInfo
                {
                    attacker = body.gameObject,
                    inflictor = body.gameObject,
                    damage = 2f * body.damage,
                    crit = body.RollCrit(),
                    position = hurtBox.transform.position,
                    force = direction * 800f,
                    procCoefficient = 1f,
                    damageType = DamageTypeCombo.GenericUtility,
                    damageColorIndex = DamageColorIndex.Default,
                    inflictedHurtbox = hurtBox,
                };
                healthComponent.TakeDamage(damage);
                // Raises the global on-hit events for this damage, which TakeDamage alone does not
                // do.
                GlobalEventManager.instance.OnHitEnemy(damage, healthComponent.gameObject);
                GlobalEventManager.instance.OnHitAll(damage, healthComponent.gameObject);

                // Only targets that survive the hit get crowd control.
                if (!healthComponent.alive) continue;
                var enemy = healthComponent.body;
                var stun = healthComponent.GetComponent<SetStateOnHurt>();
                // Stunnable non-boss, non-champion enemies are stunned for 1.5 s; others with a
                // body get Slow50 for 3 s, and a target without a body gets neither.
                if (!(enemy && (enemy.isChampion || enemy.isBoss)) && stun && stun.canBeStunned) stun.SetStun(1.5f);
                else if (enemy) enemy.AddTimedBuff(RoR2Content.Buffs.Slow50, 3f);
            }
        }
    }

    /// <summary>
    /// Decides what a primary press becomes; the stepped skill def supplies the combo step through
    /// SetStep.
    /// </summary>
    public class SagePrimary : BaseSkillState, SteppedSkillDef.IStepSetter
    {
        /// <summary>
        /// Combo step forwarded to FrogKumite as swingIndex and synced by serialization.
        /// </summary>
        public int step;

        public void SetStep(int i) => step = i;

        public override void OnEnter()
        {
            base.OnEnter();
            // Only the authority picks the next state; that choice then reaches the other peers.
            if (!isAuthority) return;
            // Ground Z goes straight into the Frog Kumite
            if (isGrounded)
            {
                outer.SetNextState(new FrogKumite { swingIndex = step });
                return;
            }
            // Per-object air record shared with AirKumite: spent gates the dive kick, hits
            // alternates the punches.
            var chain = AirChain.Get(gameObject);
            // Setting spent lets only one downward press per chain turn into a dive; later presses
            // while the flag is set fall through to the air punch.
            if (!chain.spent && AirChain.LookingDown(GetAimRay().direction, 35f))
            {
                // Looking down in the air turns the press into the dive kick
                chain.spent = true;
                var bodyMachine = EntityStateMachine.FindByCustomName(gameObject, "Body");
                // The dive kick goes on the Body machine at Skill priority, while this machine
                // returns to main at once.
                if (bodyMachine) bodyMachine.SetInterruptState(new DiveKick(), InterruptPriority.Skill);
                outer.SetNextStateToMain();
                return;
            }
            // hits % 2 alternates the punches 0, 1, 0, 1 across presses.
            outer.SetNextState(new AirKumite { hit = chain.hits % 2 });
            chain.hits++;
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(step);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            step = reader.ReadInt32();
        }
    }

    public class FrogKumite : BaseMeleeAttack
    {
        /// <summary>
        /// These arrays run in parallel, one entry per step, indexed by the step property.
        /// </summary>
        static readonly string[] states = { "Kumite1", "Kumite2", "Kumite3", "Kumite4" };
        static readonly string[] takes = { "cmb00", "cmb01", "cmb02", "cmb03" };
        /// <summary>
        /// A null entry means that swing spawns no clone.
        /// </summary>
        static readonly string[] cloneStates = { null, "Kumite2Clone", "Kumite3Clone", null };
        static readonly float[] hitStarts = { 0.1f, 0.28f, 0.14f, 0.15f };
        static readonly float[] hitEnds = { 0.35f, 0.5f, 0.45f, 0.4f };

        float clipRate;
        float rootTime;
        OverlapAttack cloneAttack;
        bool cloneStruck;
        bool echoSent;

        /// <summary>
        /// Clamps out-of-range indices: 5 becomes 3 (the finisher) and -1 becomes 0.
        /// </summary>
        int step => Mathf.Clamp(swingIndex, 0, states.Length - 1);
        bool finisher => step == states.Length - 1;

        public override void OnEnter()
        {
            // All fields are set before base.OnEnter, which reads them to build the attack.
            hitboxGroupName = step == 0 ? "KumiteGroup" : "KumiteWideGroup";
            damageType = DamageTypeCombo.GenericPrimary;
            damageCoefficient = finisher ? 3.2f : 1.5f;
            procCoefficient = 1f;
            pushForce = finisher ? 0f : 300f;
            bonusForce = Vector3.zero;
            baseDuration = SageStaticValues.kumiteDurations[step];
            attackStartPercentTime = hitStarts[step];
            attackEndPercentTime = hitEnds[step];
            earlyExitPercentTime = finisher ? 0.8f : 0.65f;
            hitStopDuration = finisher ? 0.08f : 0.04f;
            attackRecoil = finisher ? 1f : 0.4f;
            hitHopVelocity = 4f;
            swingSoundString = SageSounds.kumiteSwing;
            hitSoundString = "";
            muzzleString = "SwingCenter";
            swingEffectPrefab = null;
            hitEffectPrefab = SageAssets.kumiteWaveEffect;
            impactSound = (finisher ? SageAssets.kumiteFinisherHitSoundEvent : SageAssets.kumiteHitSoundEvent).index;
            playbackRateParam = "Roll.playbackRate";
            base.OnEnter();
            // Model-time multiplier: a 1.2 s clip over a 0.6 s attack gives 2, so 0.3 s into the
            // state the model is 0.6 s into the clip.
            clipRate = SageAnimator.ClipLength(states[step]) / duration;
            // grunt on every hit — the finisher says it harder
            if (finisher) StormVoice.Say(gameObject, SageVoiceLines.Finisher, 0.6f, true);
            else StormVoice.Say(gameObject, SageVoiceLines.Grunt, 0.3f, false);
            // Server-side self slow that lasts until the early-exit point, 0.65 or 0.8 of the
            // duration.
            if (NetworkServer.active) characterBody.AddTimedBuff(SageBuffs.slowedBuff, duration * earlyExitPercentTime);
            if (cloneStates[step] is string cloneState)
            {
                // The clone plays its clip at the host's rate, and its lifetime is its clip length
                // divided by that rate.
                SageClone.Spawn(GetModelTransform(), cloneState, SageAnimator.ClipLength(cloneState) / clipRate, clipRate, false, 0f);
                // Built only on the authority with 0.8 times damageStat, the wide hitbox and its
                // own crit roll; it fires once in FixedUpdate.
                if (isAuthority) cloneAttack = new OverlapAttack
                {
                    damageType = damageType,
                    attacker = gameObject,
                    inflictor = gameObject,
                    teamIndex = GetTeam(),
                    damage = 0.8f * damageStat,
                    procCoefficient = 1f,
                    hitEffectPrefab = hitEffectPrefab,
                    pushAwayForce = 300f,
                    hitBoxGroup = FindHitBoxGroup("KumiteWideGroup"),
                    isCrit = RollCrit(),
                    impactSound = SageAssets.kumiteHitSoundEvent.index,
                };
            }
        }

        protected override void PlayAttackAnimation()
        {
            var state = SageAnimator.Resolve(animator, "FullBody, Override", states[step], "BufferEmpty");
            PlayCrossfade("FullBody, Override", state, playbackRateParam, duration, 0.06f);
        }

        protected override void ModifyOverlapAttack(OverlapAttack attack)
        {
            base.ModifyOverlapAttack(attack);
            // the finisher drives the crowd back instead of juggling it
            if (finisher)
            {
                var forward = characterDirection ? characterDirection.forward : transform.forward;
                // The finisher pushes along forward tilted up by 0.35, normalized and scaled to
                // 800.
                attack.forceVector = (forward + Vector3.up * 0.35f).normalized * 800f;
            }
        }

        protected override void OnHitEnemyAuthority()
        {
            base.OnHitEnemyAuthority();
            // Only finisher hits shake the camera.
            if (finisher)
                ShakeEmitter.CreateSimpleShakeEmitter(characterBody.corePosition, new Wave
                {
                    amplitude = 2f,
                    frequency = 25f,
                    cycleOffset = 0f,
                }, 0.25f, 20f, true);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // The rest, including the clone strike and echo, waits while in hit pause or off the
            // authority.
            if (!isAuthority || !characterMotor || inHitPause) return;
            var modelTime = stopwatch * clipRate;
            var forward = characterDirection ? characterDirection.forward : transform.forward;
            // Adds only the root motion between the last sampled model time and now, then stores
            // the new time for the next tick.
            characterMotor.rootMotion += StormRootMotion.Delta(takes[step], rootTime, modelTime, forward);
            rootTime = modelTime;

            // the clone's strike lands once the host's hit window closes
            if (cloneAttack != null && !cloneStruck && stopwatch >= duration * attackEndPercentTime)
            {
                // The flag makes the clone strike fire once per swing.
                cloneStruck = true;
                cloneAttack.Fire();
            }
            if (!echoSent && stopwatch >= duration * attackEndPercentTime)
            {
                // One echo per swing, sent at the end of the hit window whether or not the host
                // hit anything.
                echoSent = true;
                KumiteEcho.Send(characterBody, forward, finisher, RollCrit());
            }
        }
    }

    /// <summary>
    /// A delayed blast a few metres ahead of the host after a kumite hit.
    /// </summary>
    public class KumiteEcho : MonoBehaviour
    {
        CharacterBody body;
        Vector3 direction;
        bool finisher;
        bool crit;
        float age;

        /// <summary>
        /// Flattens the direction, falling back to the body forward when it is near vertical or
        /// zero.
        /// </summary>
        public static void Send(CharacterBody body, Vector3 direction, bool finisher, bool crit)
        {
            if (!body) return;
            direction.y = 0f;
            direction = direction.sqrMagnitude > 0.001f ? direction.normalized : body.transform.forward;
            var echo = new GameObject("SageKumiteEcho").AddComponent<KumiteEcho>();
            echo.body = body;
            echo.direction = direction;
            echo.finisher = finisher;
            echo.crit = crit;
        }

        void FixedUpdate()
        {
            // Waits 0.3 s of fixed time, strikes once if the caster is alive, and destroys itself
            // either way.
            age += Time.fixedDeltaTime;
            if (age < 0.3f) return;
            if (body && body.healthComponent && body.healthComponent.alive) Strike();
            Destroy(gameObject);
        }

        void Strike()
        {
            // Radius is 4.4 for the finisher and 3.3 otherwise; the centre sits one radius ahead
            // of the core.
            var radius = (finisher ? 8f : 6f) * 0.55f;
            var at = body.corePosition + direction * radius;
            if (SageAssets.impactEffect)
            {
                // snap the effect down to the floor when there is one
                var hit = at;
                // Casts from 1 above down 4; a hit lifts the effect 0.1 above the floor, otherwise
                // it stays at the blast centre.
                if (Physics.Raycast(at + Vector3.up, Vector3.down, out var down, 4f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) hit = down.point + Vector3.up * 0.1f;
                EffectManager.SpawnEffect(SageAssets.impactEffect, new EffectData { origin = hit, scale = radius }, true);
            }
            // The blast has no falloff and deals 1.0 or 0.5 times body damage to everything in
            // radius except the caster.
            new BlastAttack
            {
                attacker = body.gameObject,
                inflictor = body.gameObject,
                teamIndex = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.Player,
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = at,
                radius = radius,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = (finisher ? 1f : 0.5f) * body.damage,
                baseForce = finisher ? 600f : 200f,
                crit = crit,
                damageType = DamageTypeCombo.GenericPrimary,
                procCoefficient = 0.5f,
                impactEffect = SageAssets.kumiteWaveEffect ? EffectCatalog.FindEffectIndexFromPrefab(SageAssets.kumiteWaveEffect) : EffectIndex.Invalid,
            }.Fire();
        }
    }

    /// <summary>
    /// The alternating air punch: it lunges toward an enemy in the aimed cone, and without a
    /// target the air chain holds the fall while striking.
    /// </summary>
    public class AirKumite : BaseMeleeAttack
    {
        static readonly string[] states = { "AirKumite1", "AirKumite2" };
        static readonly float[] hitStarts = { 0.15f, 0.35f };
        static readonly float[] hitEnds = { 0.4f, 0.6f };

        /// <summary>
        /// Which punch of the pair plays; it is clamped on entry and synced by serialization.
        /// </summary>
        public int hit;
        Vector3 lunge;
        AirChain chain;

        public override void OnEnter()
        {
            hit = Mathf.Clamp(hit, 0, states.Length - 1);
            if (isAuthority)
            {
                // Uses a 10 m range and 25 degrees, stopping 2 m short, for at most 5 m of pull;
                // lunge and chain exist only on the authority.
                lunge = AirFollow.Lunge(characterBody, GetAimRay(), GetTeam(), 10f, 25f, 2f, 5f);
                chain = AirChain.Get(gameObject);
            }
            hitboxGroupName = "KumiteWideGroup";
            damageType = DamageTypeCombo.GenericPrimary;
            damageCoefficient = 1.5f;
            procCoefficient = 1f;
            pushForce = 250f;
            bonusForce = Vector3.zero;
            baseDuration = SageStaticValues.airKumiteDurations[hit];
            attackStartPercentTime = hitStarts[hit];
            attackEndPercentTime = hitEnds[hit];
            earlyExitPercentTime = 0.65f;
            hitStopDuration = 0.04f;
            attackRecoil = 0.4f;
            hitHopVelocity = 6f;
            swingSoundString = SageSounds.kumiteSwing;
            hitSoundString = "";
            muzzleString = "SwingCenter";
            swingEffectPrefab = null;
            hitEffectPrefab = SageAssets.kumiteWaveEffect;
            impactSound = SageAssets.kumiteHitSoundEvent.index;
            playbackRateParam = "Roll.playbackRate";
            base.OnEnter();
            StormVoice.Say(gameObject, SageVoiceLines.Grunt, 0.25f, false);
        }

        protected override void PlayAttackAnimation()
        {
            var state = SageAnimator.Resolve(animator, "FullBody, Override", states[hit], "BufferEmpty");
            PlayCrossfade("FullBody, Override", state, playbackRateParam, duration, 0.06f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority || !characterMotor || characterMotor.isGrounded || inHitPause) return;
            // The lunge is spread over the first 30% of the swing: with duration 0.5 the window is
            // 0.15, so each 0.02 s tick adds about 13% of the vector.
            var lungeWindow = duration * 0.3f;
            // the lunge owns the air axis for the start of the swing; without a target the
            // chain holds the whiff height instead
            bool lunging = lunge != Vector3.zero && stopwatch < lungeWindow;
            if (lunging)
            {
                characterMotor.rootMotion += lunge * (Time.fixedDeltaTime / lungeWindow);
            }
            else if (!chain || !chain.Striking(0.6f)) return;
            var velocity = characterMotor.velocity;
            // While lunging, vertical velocity is held at zero or above; while holding, falls are
            // capped at 2 m/s; upward speed is kept in both cases.
            velocity.y = Mathf.Max(velocity.y, lunging ? 0f : -2f);
            characterMotor.velocity = velocity;
        }

        protected override void OnHitEnemyAuthority()
        {
            base.OnHitEnemyAuthority();
            // Reports a landed hit to the shared chain.
            if (chain) chain.Struck();
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(hit);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            hit = reader.ReadInt32();
        }
    }

    /// <summary>
    /// The air punch's pull toward the living enemy closest to the aim in the cone, stopping a
    /// few metres short of it.
    /// </summary>
    static class AirFollow
    {
        /// <summary>
        /// Returns the pull vector toward the best target, or zero when there is no body, no target
        /// or no distance.
        /// </summary>
        public static Vector3 Lunge(CharacterBody body, Ray aim, TeamIndex team, float range, float angle, float stop, float max)
        {
            if (!body) return Vector3.zero;
            var search = new BullseyeSearch
            {
                teamMaskFilter = TeamMask.GetEnemyTeams(team),
                filterByLoS = true,
                searchOrigin = aim.origin,
                searchDirection = aim.direction,
                sortMode = BullseyeSearch.SortMode.Angle,
                maxDistanceFilter = range,
                maxAngleFilter = angle,
            };
            search.RefreshCandidates();
            search.FilterOutGameObject(body.gameObject);

            var target = search.GetResults().FirstOrDefault();
            if (!target) return Vector3.zero;

            var toward = target.transform.position - body.corePosition;
            var distance = toward.magnitude;
            if (distance < 0.01f) return Vector3.zero;

            // Worked example: a target 9 m away gives 9 - 2 = 7, which is clamped to 5; a target
            // 1.5 m away gives 0, so there is no pull.
            return toward / distance * Mathf.Clamp(distance - stop, 0f, max);
        }
    }
}
