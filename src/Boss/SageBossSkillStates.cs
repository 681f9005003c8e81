/*
 * Runs the Sage rival's scripted boss moves as entity states. BossState supplies shared helpers
 * for the "FullBody, Override" animation layer, facing, halting and placing the body, spawning
 * toads and puffs, and carries the target across the network. BossEntrance plays a timed
 * summoning: fixedAge thresholds each fire one beat once, guarded by flags. BossCombo chains four
 * turned blows moved by sampled root motion. BossBijuu hops, charges a ball and ends in BossRest
 * after a burst or a break. Movement runs only on the authority, damage only on the server, and
 * visuals on every peer running the state.
 */
using System;
using EntityStates;
using KizunaMod;
using NarutoSageMod.Modules;
using NarutoSageMod.Survivors.NarutoSage.Components;
using NarutoSageMod.Survivors.NarutoSage.SixTails;
using NarutoSageMod.Survivors.NarutoSage.SkillStates;
using RoR2;
using RoR2.Networking;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.Boss
{
    /// <summary>
    /// Base for the boss states; the target reaches other peers with the state through OnSerialize
    /// and OnDeserialize.
    /// </summary>
    public abstract class BossState : BaseState
    {
        public GameObject target;

        /// <summary>
        /// Null when target is null or a destroyed object, since the Unity object test fails for
        /// both.
        /// </summary>
        protected CharacterBody TargetBody => target ? target.GetComponent<CharacterBody>() : null;

        protected bool Six => SageBoss.IsSixTails(characterBody);

        /// <summary>
        /// Resolves the state name against the layer, using the fallback if it resolves to nothing,
        /// then crossfades with "Roll.playbackRate" set so the clip fills duration. Durations below
        /// 0.05 s are raised to 0.05, so zero or negative values never reach the animator.
        /// </summary>
        protected void Play(string state, float duration, float crossfade = 0.08f, string fallback = "BufferEmpty")
        {
            string resolved = SageAnimator.Resolve(GetModelAnimator(), "FullBody, Override", state, fallback);
            PlayCrossfade("FullBody, Override", resolved, "Roll.playbackRate", Mathf.Max(0.05f, duration), crossfade);
        }

        protected void Loop(string state, float crossfade = 0.1f)
        {
            var animator = GetModelAnimator();
            // Resets the rate to 1 so a looping pose does not keep the pace a previous Play or
            // Pace set.
            if (animator) animator.SetFloat("Roll.playbackRate", 1f);
            PlayCrossfade("FullBody, Override", SageAnimator.Resolve(animator, "FullBody, Override", state, "BufferEmpty"), crossfade);
        }

        protected void Release(float crossfade = 0.2f)
        {
            // Crossfading to "BufferEmpty" clears this override layer and hands the body back to
            // the base animation.
            PlayCrossfade("FullBody, Override", "BufferEmpty", crossfade);
        }

        protected void Face(Vector3 point)
        {
            // Snaps the facing at once; offsets under 0.1 m (sqrMagnitude 0.01) are ignored, so a
            // point at the feet does not produce an unstable direction.
            Vector3 delta = BossStrike.Flat(point - transform.position);
            if (characterDirection && (delta.sqrMagnitude > 0.01f)) characterDirection.forward = delta.normalized;
        }

        /// Turns toward the point by at most the given number of degrees.
        protected void Turn(Vector3 point, float most)
        {
            Vector3 delta = BossStrike.Flat(point - transform.position);
            // RotateTowards with a magnitude delta of 0 keeps a unit vector. With most = 30 and
            // the point 90° off, each call turns 30°; with most = 180 the turn is a full snap.
            if (characterDirection && (delta.sqrMagnitude > 0.01f))
                characterDirection.forward = Vector3.RotateTowards(Forward, delta.normalized, most * Mathf.Deg2Rad, 0f);
        }

        /// Stretches the state's clip to fill the given duration.
        protected void Pace(string state, float duration)
        {
            var animator = GetModelAnimator();
            // Rate is clip length over duration: a 1.2 s clip paced to 0.6 s plays at rate 2.
            if (animator) animator.SetFloat("Roll.playbackRate", SageAnimator.ClipLength(state) / Mathf.Max(0.05f, duration));
        }

        /// The flat facing of the body.
        protected Vector3 Forward
        {
            get
            {
                // Falls back to transform.forward when there is no characterDirection.
                Vector3 d = characterDirection ? characterDirection.forward : transform.forward;
                d.y = 0f;
                // A near-vertical facing (flat sqrMagnitude ≤ 0.001) yields world forward, so
                // callers get a unit flat vector.
                return d.sqrMagnitude > 0.001f ? d.normalized : Vector3.forward;
            }
        }

        /// Stops the body; only a downward speed carries past.
        protected void Hold()
        {
            // Only the authority moves the motor. Keeping a negative y lets the body keep falling
            // while barring any rise or slide, and callers run this every fixed tick.
            if (!isAuthority || !characterMotor) return;
            characterMotor.moveDirection = Vector3.zero;
            characterMotor.velocity = new Vector3(0f, Mathf.Min(0f, characterMotor.velocity.y), 0f);
        }

        /// Sets the body's feet where asked.
        protected void PlaceFeet(Vector3 feet)
        {
            if (!isAuthority || !characterMotor) return;
            characterMotor.moveDirection = Vector3.zero;
            characterMotor.velocity = Vector3.zero;
            // Adds the offset from feet to body origin so the feet, not the origin, land on the
            // point. Velocity is zeroed first so no momentum carries between the steps of a
            // scripted arc.
            characterMotor.Motor.SetPosition(feet + (transform.position - characterBody.footPosition), false);
        }

        /// <summary>
        /// Finds ground beside a destination along the line from `from` to `to`. Each candidate is
        /// stand = max(radius, 1.5) + 2 metres off, so radius 1 gives 3.5 m. The near side (side
        /// -1, back toward `from`) is tried before the far side.
        /// </summary>
        protected Vector3 Short(Vector3 from, Vector3 to)
        {
            Vector3 track = BossStrike.Flat(to - from);
            float stand = Mathf.Max(characterBody.radius, 1.5f) + 2f;
            // Tracks shorter than 0.5 m (sqrMagnitude 0.25) give no usable direction, so the
            // body's facing is used.
            track = track.sqrMagnitude > 0.25f ? track.normalized : Forward;
            foreach (float side in new[] { -1f, 1f })
            {
                Vector3 origin = to + track * stand * side + Vector3.up * 4f;
                // Casts down 8 m from 4 m above the candidate, so ground up to 4 m below the
                // candidate's height is found. A hit counts only within 3 m of `to`'s height, so a
                // ledge or pit does not win.
                if (Physics.Raycast(origin, Vector3.down, out RaycastHit hit, 8f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)
                    && Mathf.Abs(hit.point.y - to.y) < 3f)
                    return hit.point;
            }
            // With no acceptable hit on either side, the destination itself is returned.
            return to;
        }

        protected Transform Child(string name) => FindModelChild(name);

        protected void Say(string[] lines, bool important = true)
        {
            // Forwards with a fixed 1f argument; BossCombo calls StormVoice.Say directly with 0.4f
            // for its grunts.
            StormVoice.Say(gameObject, lines, 1f, important);
        }

        /// <summary>
        /// The active arena's centre, or this body's feet when no arena is current.
        /// </summary>
        protected Vector3 FloorCenter => KizunaArena.current != null ? KizunaArena.current.center : characterBody.footPosition;

        /// Spawns a toad, optionally starting its animator on the given take.
        protected static GameObject Toad(GameObject prefab, Vector3 at, Vector3 facing, float scale, string take = null, float speed = 1f)
        {
            // A missing prefab yields null, so callers check the result before using it.
            if (!prefab) return null;
            facing.y = 0f;
            // Facing was flattened above; a near-zero facing spawns with identity rotation.
            var toad = UnityEngine.Object.Instantiate(prefab, at, facing.sqrMagnitude > 0.01f ? Quaternion.LookRotation(facing.normalized) : Quaternion.identity);
            toad.transform.localScale = Vector3.one * scale;
            var animator = toad.GetComponentInChildren<Animator>();
            // Animator.Update(0f) applies the first frame of the take at once rather than on the
            // next frame.
            if (animator && take != null) { animator.speed = speed; animator.Play(take, 0, 0f); animator.Update(0f); }
            return toad;
        }

        protected static void Puff(Vector3 at, float radius)
        {
            // A no-op without the effect asset; transmit is false, so each peer running the state
            // spawns its own copy.
            if (SageAssets.summonSmokeEffect) EffectManager.SpawnEffect(SageAssets.summonSmokeEffect, new EffectData { origin = at, scale = radius }, false);
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            // Reads and writes must stay in the same order: base fields first, then target.
            base.OnSerialize(writer);
            writer.Write(target);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            target = reader.ReadGameObject();
        }
    }

    /// <summary>
    /// Adds nothing to GenericCharacterMain; it exists as a distinct state type.
    /// </summary>
    public class BossMain : GenericCharacterMain
    {
    }

    /// <summary>
    /// The summoning: two toads arrive, then the Sage stands on Gamakichi's
    /// head, leaps down and lands with a blast.
    /// </summary>
    public class BossEntrance : BossState
    {
        Vector3 feet;
        Vector3 forward;
        Transform modelBase;
        /// <summary>
        /// The model base's rest position in the body's local space, so it follows the body and can
        /// be restored after the model has been lifted.
        /// </summary>
        Vector3 modelBaseRest;
        /// <summary>
        /// World offset added to the model base: tracked from the "Stand" bone each frame, or fixed
        /// at the head height when that bone is missing.
        /// </summary>
        Vector3 lift;
        CharacterModel characterModel;
        /// <summary>
        /// Each flag marks a timed beat as done so FixedUpdate fires it once while fixedAge keeps
        /// rising; down also stops RaiseModel.
        /// </summary>
        bool hidden, landed, summoned, sage, leapt, down;
        readonly GameObject[] toads = new GameObject[2];
        GameObject gamakichi;
        Transform stand;
        /// <summary>
        /// Height of Gamakichi's head top above the Sage's feet, never below 2.
        /// </summary>
        float headHeight;
        float leapStart;

        public override void OnEnter()
        {
            base.OnEnter();
            feet = BossVfx.Ground(characterBody.footPosition, 3f, 10f);
            var nearest = NearestPlayer();
            // With no living player the body keeps its facing. The heading is captured once so
            // toads, Gamakichi and the blast share it.
            if (nearest) Face(nearest.footPosition);
            forward = Forward;

            modelBase = modelLocator ? modelLocator.modelBaseTransform : null;
            modelBaseRest = modelBase ? transform.InverseTransformPoint(modelBase.position) : Vector3.zero;
            var model = GetModelTransform();
            characterModel = model ? model.GetComponent<CharacterModel>() : null;
            // The model stays hidden until Gamakichi arrives; hidden records the increment so
            // exactly one decrement follows, in Summoned or OnExit.
            if (characterModel)
            {
                characterModel.invisibilityCount++;
                hidden = true;
            }
            // Added on the server only; OnExit removes it only if it is still present.
            if (NetworkServer.active)
                characterBody.AddBuff(RoR2Content.Buffs.HiddenInvincibility);

            // Fukasaku to one side, Shima the other.
            var right = Vector3.Cross(Vector3.up, forward);
            GameObject[] prefabs = { SageAssets.fukasakuPrefab, SageAssets.shimaPrefab };
            for (int i = 0; i < toads.Length; i++)
            {
                // Each toad is grounded 9 m ahead and 3 m to a side: index 0 (Fukasaku) to the
                // left, index 1 (Shima) to the right.
                Vector3 at = BossVfx.Ground(feet + forward * 9f + right * (i == 0 ? -3f : 3f), 4f, 10f);
                toads[i] = Toad(prefabs[i], at, forward, SageBossValues.entranceToadScale, "Land", 1.4822222f);
                Puff(at + Vector3.up * 5f, 1.4f);
            }
            Util.PlaySound(SageSounds.summonPuff, gameObject);
            // Runs for 4.1 s; OnExit stops it if the state ends sooner.
            KizunaBossCinematic.Play(characterBody, KizunaBossCinematic.Kind.Bow, 4.1f);
        }

        /// <summary>
        /// Picks the living player-controlled body whose core is closest to the boss's feet by
        /// squared distance; null when there is none.
        /// </summary>
        CharacterBody NearestPlayer()
        {
            CharacterBody best = null;
            float bestDistance = float.PositiveInfinity;
            foreach (var body in CharacterBody.readOnlyInstancesList)
            {
                if (!body.isPlayerControlled || !body.healthComponent || !body.healthComponent.alive) continue;
                float distance = (body.corePosition - characterBody.footPosition).sqrMagnitude;
                if (distance < bestDistance) { bestDistance = distance; best = body; }
            }
            return best;
        }

        public override void Update()
        {
            // Runs per frame rather than per fixed tick, so the raised model follows the animated
            // "Stand" bone without stutter.
            base.Update();
            RaiseModel();
        }

        void RaiseModel()
        {
            // Nothing to move without a model base, and nothing left to move once down.
            if (!modelBase || down) return;
            Vector3 here = transform.TransformPoint(modelBaseRest);
            if (leapt)
            {
                // Eases the model down during the leap: the lift falls by 1 - t², and a hop of
                // 3·4t(1 - t) peaks at 3 m. At t = 0.5 the model is at 75% of the lift plus 3 m;
                // at t = 1 both terms are zero.
                float t = Mathf.Clamp01((age - leapStart) / SageBossValues.entranceLeapTime);
                float falling = 1f - t * t;
                modelBase.position = here + lift * falling + Vector3.up * 3f * (4f * t * (1f - t));
                return;
            }
            // Before the leap the lift follows the bone relative to the feet. It stays zero until
            // Summoned sets it, so the model rests at the body until then.
            if (stand) lift = stand.position - feet;
            modelBase.position = here + lift;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Keeps the body planted for the whole entrance.
            Hold();
            if (!landed && fixedAge >= SageBossValues.entranceToadsLand)
            {
                landed = true;
                // The seal effect sits 5 cm above the ground, and like the other beats it is
                // spawned locally on each peer.
                if (SageAssets.summonSealEffect) EffectManager.SpawnEffect(SageAssets.summonSealEffect, new EffectData { origin = feet + Vector3.up * 0.05f, scale = SageBossValues.entranceSealRadius }, false);
                Util.PlaySound(SageSounds.chargePoured, gameObject);
                BossStrike.Shake(feet, 1.5f, 0.4f, 60f);
            }
            if (!summoned && fixedAge >= SageBossValues.entranceSummon)
            {
                summoned = true;
                Summoned();
            }
            if (!sage && fixedAge >= SageBossValues.entranceSage)
            {
                sage = true;
                Say(SageVoiceLines.Intro, important: true);
                var head = Child("Head");
                if (SageAssets.kumiteWaveEffect) EffectManager.SpawnEffect(SageAssets.kumiteWaveEffect, new EffectData { origin = head ? head.position : characterBody.corePosition }, false);
                Util.PlaySound(SageSounds.rasenganForm, gameObject);
            }
            if (!leapt && fixedAge >= SageBossValues.entranceLeap)
            {
                leapt = true;
                // Recorded on age, not fixedAge, because RaiseModel compares against age.
                leapStart = age;
                Play("Land", 0.95f, 0.1f, "BufferEmpty");
                // Puffs where the toads were, and where Gamakichi was.
                foreach (var toad in toads)
                    if (toad) { Puff(toad.transform.position + Vector3.up * 1.5f, 1.4f); UnityEngine.Object.Destroy(toad); }
                // Gamakichi's puff is centred halfway up his head height and sized from it.
                if (gamakichi) { Puff(gamakichi.transform.position + Vector3.up * headHeight * 0.5f, headHeight * 0.6f); UnityEngine.Object.Destroy(gamakichi); }
                Util.PlaySound(SageSounds.summonPuff, gameObject);
            }
            // Lands at a fixed 3.45 s of fixedAge, only after the leap began, and only once
            // because Land sets down.
            if (leapt && !down && fixedAge >= 3.45f) Land();
            // Only the authority leaves the state; other peers follow the networked state machine.
            if (isAuthority && fixedAge >= SageBossValues.entranceEnd)
                outer.SetNextStateToMain();
        }

        void Summoned()
        {
            const float scale = SageBossValues.entranceGamakichiScale;
            // HeadTop is read from the prefab, not the instance, so the offset is known before
            // spawning.
            var gamakichiPrefab = SageAssets.gamakichiPrefab ? SageAssets.gamakichiPrefab.transform : null;
            var headTop = gamakichiPrefab ? gamakichiPrefab.Find("HeadTop") : null;
            // Without a HeadTop child a default offset of 3.5 m up and 1.5 m forward is used.
            Vector3 offset = headTop ? headTop.localPosition : new Vector3(0f, 3.5f, 1.5f);
            Quaternion rotation = Quaternion.LookRotation(forward);
            Vector3 flat = new Vector3(offset.x, 0f, offset.z);
            // The head top's horizontal offset is turned to the heading, scaled and subtracted
            // from the feet, so the head top ends up over the Sage. With offset (0, 3.5, 1.5) and
            // scale 2, Gamakichi stands 3 m behind.
            Vector3 land = BossVfx.Ground(feet - (rotation * flat) * scale, 3f, 10f);
            // With that offset, a scale of 2 and level ground, headHeight is 3.5 × 2 = 7 m.
            headHeight = Mathf.Max(2f, land.y + offset.y * scale - feet.y);

            gamakichi = Toad(SageAssets.gamakichiPrefab, land, forward, scale);
            // The sage's feet go to the "Stand" bone; without it he is lifted by the head height.
            stand = gamakichi ? FindDeep(gamakichi.transform, "Stand") : null;
            if (!stand) lift = Vector3.up * headHeight;
            // Unhides the model now that it can appear on the head.
            if (hidden && characterModel) { characterModel.invisibilityCount--; hidden = false; }
            Loop("ArmsCrossed", 0.02f);
            // Applies the lift at once so the model is not seen at ground level for a frame.
            RaiseModel();
            Puff(land + Vector3.up * headHeight * 0.5f, headHeight * 0.8f);
            Puff(feet + Vector3.up * (headHeight + 2f), 3f);
            Util.PlaySound(SageSounds.diveKickLand, gameObject);
            Util.PlaySound(SageSounds.kumiteFinisherHit, gameObject);
            BossStrike.Shake(feet, 3.5f, 0.5f, 80f);
        }

        static Transform FindDeep(Transform root, string name)
        {
            // Includes inactive children and returns the first match in hierarchy order, or null.
            foreach (var transform in root.GetComponentsInChildren<Transform>(true))
                if (transform.name == name) return transform;
            return null;
        }

        void Land()
        {
            // Setting down first stops RaiseModel from moving the model again.
            down = true;
            if (modelBase) modelBase.position = transform.TransformPoint(modelBaseRest);
            Util.PlaySound(SageSounds.diveKickLand, gameObject);
            // Sound and model reset happen on every peer; damage and the transmitted impact effect
            // come from the server only.
            if (!NetworkServer.active) return;
            BossStrike.Blast(characterBody, feet, SageBossValues.entranceRadius, SageBossValues.entranceDamage, SageBossValues.entranceForce, 600f, DamageTypeCombo.Generic, 1f);
            if (SageAssets.impactEffect) EffectManager.SpawnEffect(SageAssets.impactEffect, new EffectData { origin = feet, scale = SageBossValues.entranceRadius }, true);
            BossStrike.Shake(feet, 3f, 0.5f, 80f);
        }

        public override void OnExit()
        {
            KizunaBossCinematic.Stop(characterBody);
            // Cleanup covers an exit at any beat: the invisibility is undone only if it is still
            // pending, and leftover toads are destroyed.
            if (hidden && characterModel) characterModel.invisibilityCount--;
            if (modelBase) modelBase.position = transform.TransformPoint(modelBaseRest);
            foreach (var toad in toads) if (toad) UnityEngine.Object.Destroy(toad);
            if (gamakichi) UnityEngine.Object.Destroy(gamakichi);
            if (NetworkServer.active && characterBody.HasBuff(RoR2Content.Buffs.HiddenInvincibility))
                characterBody.RemoveBuff(RoR2Content.Buffs.HiddenInvincibility);
            Release(0.2f);
            base.OnExit();
        }

        /// <summary>
        /// Only a death-level interrupt can cut the entrance short.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }

    /// <summary>
    /// Kumite: four blows in a row, each turned toward the target, carried
    /// forward by the clip's root motion, and followed by a delayed echo blast.
    /// </summary>
    public class BossCombo : BossState
    {
        /// <summary>
        /// The four arrays are indexed by blow; a null clone entry means that blow spawns no clone.
        /// </summary>
        static readonly string[] states = { "Kumite1", "Kumite2", "Kumite3", "Kumite4" };
        static readonly string[] takes = { "cmb00", "cmb01", "cmb02", "cmb03" };
        static readonly string[] clones = { null, "Kumite2Clone", "Kumite3Clone", null };
        /// <summary>
        /// Starts at -1 so the first Next raises it to 0.
        /// </summary>
        int blow = -1;
        float blowStart;
        float duration;
        float hitAt;
        /// <summary>
        /// Position in the root-motion take, advanced by clipRate each tick.
        /// </summary>
        float rootTime;
        /// <summary>
        /// Clip seconds played per real second, which keeps root motion and clones in step with the
        /// animation.
        /// </summary>
        float clipRate;
        bool struck;
        bool paced;
        bool recovering;

        public override void OnEnter()
        {
            base.OnEnter();
            Next();
        }

        void Next()
        {
            // Each blow resets its timer, hit flag and root-motion position.
            blow++;
            blowStart = fixedAge;
            struck = false;
            rootTime = 0f;

            var target = TargetBody;
            // The first blow may turn fully; later ones are limited to comboTurn degrees.
            if (target) Turn(target.footPosition, blow == 0 ? 180f : SageBossValues.comboTurn);

            float clip = SageAnimator.ClipLength(states[blow]);
            // The first blow winds up over a fixed 0.9 seconds before it strikes.
            if (blow == 0)
            {
                // Only the part of the clip before the hit fraction is stretched over the wind-up.
                // For instance, with a 0.9 s wind-up, hit fraction 0.5 and a 1 s clip, clipRate is
                // 0.5 / 0.9 ≈ 0.56. The Play duration 0.9 / 0.5 = 1.8 s gives the same rate, so
                // the hit frame lands at 0.9 s.
                hitAt = SageBossValues.comboWindup;
                // The rest of the clip after the hit keeps its normal share of comboDurations[0].
                duration = SageBossValues.comboWindup + SageBossValues.comboDurations[0] * (1f - SageBossValues.comboHits[0]);
                clipRate = clip * SageBossValues.comboHits[0] / SageBossValues.comboWindup;
                Play(states[0], SageBossValues.comboWindup / SageBossValues.comboHits[0], 0.12f, "BufferEmpty");
            }
            else
            {
                // Later blows play at one steady pace: the hit falls at its fraction of duration,
                // and clipRate is clip length over duration.
                duration = SageBossValues.comboDurations[blow];
                hitAt = duration * SageBossValues.comboHits[blow];
                clipRate = clip / duration;
                Play(states[blow], duration, 0.06f, "BufferEmpty");
                Util.PlaySound(SageSounds.kumiteSwing, gameObject);
            }

            // The last blow speaks the finisher; the others grunt.
            if (blow == states.Length - 1) Say(SageVoiceLines.Finisher, false);
            else StormVoice.Say(gameObject, SageVoiceLines.Grunt, 0.4f, false);
            if (clones[blow] != null)
                SageClone.Spawn(GetModelTransform(), clones[blow], SageAnimator.ClipLength(clones[blow]) / clipRate, clipRate, false, 0f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Time since this blow began, or since recovery began.
            float t = fixedAge - blowStart;
            // During recovery the body is held until comboRecover passes, then the authority
            // returns to main.
            if (recovering)
            {
                Hold();
                if (isAuthority && t >= SageBossValues.comboRecover) outer.SetNextStateToMain();
                return;
            }

            // Once the wind-up has played out, the first blow runs at its normal pace.
            if (blow == 0 && !paced && t >= hitAt)
            {
                paced = true;
                clipRate = SageAnimator.ClipLength(states[0]) / SageBossValues.comboDurations[0];
                Pace(states[0], SageBossValues.comboDurations[0]);
                Util.PlaySound(SageSounds.kumiteSwing, gameObject);
            }

            // Only the authority moves the body. Velocity is cleared except for falling, so the
            // blow's travel comes from the take's root motion sampled between rootTime and next,
            // scaled by SageBossValues.scale.
            if (isAuthority && characterMotor)
            {
                characterMotor.moveDirection = Vector3.zero;
                characterMotor.velocity = new Vector3(0f, Mathf.Min(0f, characterMotor.velocity.y), 0f);
                float next = rootTime + Time.fixedDeltaTime * clipRate;
                characterMotor.rootMotion += StormRootMotion.Delta(takes[blow], rootTime, next, Forward) * SageBossValues.scale;
                rootTime = next;
            }

            // The hit fires once per blow; Next clears struck for the following blow.
            if (!struck && t >= hitAt)
            {
                struck = true;
                Strike();
            }

            // Past its duration a blow hands to the next, and after the last one recovery starts
            // with its timer reset.
            if (t >= duration)
            {
                if (blow < states.Length - 1) Next();
                else
                {
                    // The finisher ends planted for one held beat.
                    recovering = true;
                    blowStart = fixedAge;
                }
            }
        }

        void Strike()
        {
            // Damage is resolved on the server only.
            if (!NetworkServer.active) return;
            bool last = blow == states.Length - 1;
            // The sector's apex sits 1.5 m behind the core, so bodies pressed against the boss
            // still fall inside the 10.5 m sector.
            var apex = characterBody.corePosition - Forward * 1.5f;
            var forward = Forward;
            // The last blow adds upward lift to its knockback; the others push flat along the
            // facing.
            if (BossStrike.Hit(characterBody, body => BossStrike.InSector(apex, forward, 10.5f, SageBossValues.comboHalfAngle, body, 6f),
                SageBossValues.comboDamages[blow],
                body => last ? forward * SageBossValues.comboLastForce + Vector3.up * SageBossValues.comboLastLift : forward * SageBossValues.comboForce,
                DamageTypeCombo.GenericPrimary, 1f, null, SageAssets.kumiteWaveEffect) > 0)
            {
                // The hit sound is played only when at least one body was struck.
                EffectManager.SimpleSoundEffect((last ? SageAssets.kumiteFinisherHitSoundEvent : SageAssets.kumiteHitSoundEvent).index,
                    characterBody.corePosition, transmit: true);
                if (last) BossStrike.Shake(characterBody.corePosition, 2f, 0.3f, 30f);
            }
            // An echo blast lands ahead of him 0.3 seconds after the hit.
            var self = characterBody;
            var echo = BossVfx.Ground(characterBody.footPosition + forward * 11.5f, 4f, 8f);
            BossStrike.After(SageBossValues.echoDelay, () =>
            {
                if (!self) return;
                BossStrike.Blast(self, echo, SageBossValues.echoRadius, SageBossValues.echoDamage, 500f, 300f, DamageTypeCombo.GenericPrimary, 0.5f);
                if (SageAssets.impactEffect) EffectManager.SpawnEffect(SageAssets.impactEffect, new EffectData { origin = echo, scale = SageBossValues.echoRadius }, true);
            });
        }

        public override void OnExit()
        {
            // Clears the override layer whether the combo finished or was interrupted.
            Release(0.15f);
            base.OnExit();
        }

        /// <summary>
        /// PrioritySkill is the lowest priority allowed to interrupt the combo.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }

    /// <summary>
    /// Tailed Beast Ball: a hop toward the arena centre, then a ball charged at
    /// the mouth for five seconds. It bursts around him, unless four hits'
    /// worth of damage break it first.
    /// </summary>
    public class BossBijuu : BossState
    {
        /// <summary>
        /// Start and end of the hop toward the arena centre; they are the same point when there is
        /// no hop.
        /// </summary>
        Vector3 from;
        Vector3 spot;
        /// <summary>
        /// The brain's hurtTotal when charging began; damage taken since then breaks the ball.
        /// </summary>
        float hurtAtStart;
        /// <summary>
        /// Time the charge begins: the hop length, or 0 when there is no hop.
        /// </summary>
        float chargeStart;
        bool charging;
        bool burst;
        GameObject ball;
        const float hop = 0.8f;
        /// <summary>
        /// True only between the start of the charge and the burst or break.
        /// </summary>
        internal bool Charging => charging && !burst;
        /// <summary>
        /// Progress toward breaking the ball, from 0 to 1; it is set only on the server.
        /// </summary>
        internal float BreakShare { get; private set; }

        public override void OnEnter()
        {
            base.OnEnter();
            from = characterBody.footPosition;
            // Away from the centre, he hops back toward it before channelling.
            var arena = KizunaArena.current;
            // The hop happens only with an arena, with the boss on its floor and more than 6 m
            // from its centre.
            bool atArena = arena != null && arena.OnFloor(from, 2f) && BossStrike.Flat(from - arena.center).magnitude > 6f;
            spot = atArena ? BossVfx.Ground(arena.center, 3f, 8f) : from;
            chargeStart = atArena ? hop : 0f;
            if (atArena) Play("SixJump", hop, 0.05f, "BufferEmpty");
            Say(SageVoiceLines.SixCharge);
            // Clears any shrink count left from an earlier charge.
            if (NetworkServer.active && SageBoss.bijuuShrinkBuff)
                characterBody.SetBuffCount(SageBoss.bijuuShrinkBuff.buffIndex, 0);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // With chargeStart at 0 this branch never runs, so there is no division by zero.
            if (fixedAge < chargeStart)
            {
                float t = fixedAge / chargeStart;
                // A sine arc from `from` to `spot`. At 0.4 s of a 0.8 s hop, t = 0.5, so the feet
                // are halfway and 5 m up.
                PlaceFeet(Vector3.Lerp(from, spot, t) + Vector3.up * 5f * Mathf.Sin(t * Mathf.PI));
                return;
            }
            Hold();
            // Charge runs once; it sets charging.
            if (!charging) Charge();

            float charge = fixedAge - chargeStart;
            // The buff count mirrors the hits on every peer, so clients can shrink the ball too.
            int shrink = SageBoss.bijuuShrinkBuff ? characterBody.GetBuffCount(SageBoss.bijuuShrinkBuff) : 0;
            // The ball grows with the charge and shrinks with every hit.
            if (ball)
            {
                // Base size eases from 0.6 to 3.2 over the charge, for instance 1.9 at half
                // charge. It is multiplied by the shrunken radius over the unshrunk one, never
                // below 0.3.
                float grow = Mathf.Lerp(0.6f, 3.2f, Mathf.Clamp01(charge / SageBossValues.bijuuCharge))
                    * (Mathf.Max(0.3f, BossVfx.BijuuRadius(charge, shrink) / Mathf.Lerp(SageBossValues.bijuuStart, SageBossValues.bijuuEnd, Mathf.Clamp01(charge / SageBossValues.bijuuCharge))));
                var parent = ball.transform.parent;
                // Dividing by the parent's world scale makes the ball's world size independent of
                // the model's scale.
                ball.transform.localScale = Vector3.one * grow / Mathf.Max(0.01f, parent ? parent.lossyScale.x : 1f);
            }
            // After the 0.37 s form clip, the hold loop starts; the window is 0.05 s wide, so Loop
            // may run on more than one tick.
            if (charge >= 0.37f && charge < 0.42f)
                Loop("SixBijuuHold");

            if (NetworkServer.active && !burst)
            {
                // Broken by the damage taken since the charge began: each 2% of
                // full health is one hit, and four hits break the ball.
                var brain = GetComponent<SageBossBrain>();
                float taken = brain ? brain.hurtTotal - hurtAtStart : 0f;
                // With a 2% step and four hits, 10,000 full health makes one hit per 200 damage.
                // Taking 500 gives hits = 2 and BreakShare = 500 / 800 = 0.625.
                BreakShare = Mathf.Clamp01(taken / Mathf.Max(1f, characterBody.healthComponent.fullHealth * SageBossValues.bijuuStep * SageBossValues.bijuuInterrupt));
                int hits = Mathf.FloorToInt(taken / Mathf.Max(1f, characterBody.healthComponent.fullHealth * SageBossValues.bijuuStep));
                if (hits != shrink && SageBoss.bijuuShrinkBuff)
                    characterBody.SetBuffCount(SageBoss.bijuuShrinkBuff.buffIndex, hits);
                // A break is checked before the burst, so it wins on the tick both conditions are
                // met.
                if (hits >= SageBossValues.bijuuInterrupt) { Broken(); return; }

                // The burst radius comes from the full charge shrunk by the current hits.
                if (charge >= SageBossValues.bijuuCharge) Burst(BossVfx.BijuuRadius(SageBossValues.bijuuCharge, hits));
            }
        }

        /// The ball breaks: a small blast around him and a long rest.
        void Broken()
        {
            // burst stops further checks on later ticks before the state change takes effect.
            burst = true;
            var at = characterBody.footPosition;
            // A 4 m blast that knocks bodies away from the feet, far weaker than the full burst.
            BossStrike.Hit(characterBody, b => BossStrike.InCircle(at, 4f, b, 8f, 6f),
                2f, BossStrike.Away(at, 2000f, 800f), DamageTypeCombo.GenericSpecial, 1f, null, null);
            if (SixTailsContent.cannonBlastEffect)
                EffectManager.SpawnEffect(SixTailsContent.cannonBlastEffect, new EffectData { origin = characterBody.corePosition, scale = 6f }, true);
            BossStrike.Shake(at, 3f, 0.5f, 60f);
            Log.Info("the Sage rival's Tailed Beast Ball is broken");
            // Hands over to a long rest in the crash pose.
            outer.SetNextState(new BossRest { duration = SageBossValues.bijuuBroken, pose = "SixBossCrash" });
        }

        void Charge()
        {
            charging = true;
            // The form clip lasts 0.37 s, matching the window where the hold loop starts.
            Play("SixBijuuForm", 0.37f, 0.05f, "BufferEmpty");
            Util.PlaySound(SixTailsSounds.bijuudamaCharge, gameObject);
            // The ball is mounted on the model's mouth.
            var jaw = Child("SixMouth");
            if (SixTailsContent.bijuudamaOrbPrefab && jaw)
            {
                // Parented to the mouth bone with a zero local position, so the ball follows the
                // head.
                ball = UnityEngine.Object.Instantiate(SixTailsContent.bijuudamaOrbPrefab, jaw);
                ball.transform.localPosition = Vector3.zero;
                // Every particle renderer, active or not, is capped at size 4.
                foreach (var particleRenderer in ball.GetComponentsInChildren<ParticleSystemRenderer>(true))
                    particleRenderer.maxParticleSize = 4f;
            }
            // The arena trembles on every peer for the length of the charge.
            KizunaArena.current?.Tremble(SageBossValues.bijuuCharge);
            if (!NetworkServer.active) return;
            var brain = GetComponent<SageBossBrain>();
            // The damage baseline is taken on the server, the only place it is read.
            hurtAtStart = brain ? brain.hurtTotal : 0f;
            BossVfx.BijuuReach(characterBody.footPosition, gameObject, SageBossValues.bijuuCharge);
        }

        void Burst(float radius)
        {
            burst = true;
            var at = characterBody.footPosition;
            // Damage falls off inside the radius reached, and bodies are pushed away from the
            // feet.
            BossStrike.Hit(characterBody, b => BossStrike.InCircle(at, radius, b, 14f, 8f), SageBossValues.bijuuDamage,
                BossStrike.Away(at, SageBossValues.bijuuForce, 1400f), DamageTypeCombo.GenericSpecial, 1f, null, null);
            if (SixTailsContent.bijuudamaBlastEffect)
                EffectManager.SpawnEffect(SixTailsContent.bijuudamaBlastEffect, new EffectData { origin = characterBody.corePosition, scale = radius }, true);
            Util.PlaySound(SixTailsSounds.bijuudamaBlast, gameObject);
            BossStrike.Shake(at, 5f, 1f, 150f);
            // The buff is cleared here as well, so clients stop shrinking the ball before the
            // state exits.
            if (SageBoss.bijuuShrinkBuff) characterBody.SetBuffCount(SageBoss.bijuuShrinkBuff.buffIndex, 0);
            BossStrike.BoilRun.Begin(characterBody, at);
            Log.Info($"the Sage rival's Tailed Beast Ball bursts, {radius:0.0} m");
            // Hands over to a rest in the firing pose.
            outer.SetNextState(new BossRest { duration = SageBossValues.bijuuRest, pose = "SixBijuuFire" });
        }

        public override void OnExit()
        {
            // The ball is a child of the jaw, so it would otherwise stay on the model after the
            // state ends.
            if (ball) UnityEngine.Object.Destroy(ball);
            // A charge cut short would otherwise leave the buff counting.
            if (NetworkServer.active && SageBoss.bijuuShrinkBuff)
                characterBody.SetBuffCount(SageBoss.bijuuShrinkBuff.buffIndex, 0);
            Release(0.2f);
            base.OnExit();
        }

        /// <summary>
        /// Only a death-level interrupt can stop the charge.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}
