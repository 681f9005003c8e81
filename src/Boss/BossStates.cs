/*
 * Defines four boss entity states: a leap, a timed rest, the phase-two awakening and the death
 * sequence. Each state runs on elapsed fixedAge in FixedUpdate. Only the authority calls
 * outer.SetNextStateToMain to end a state. Animation, sound and placement run on every peer, while
 * damage, networked effects, flags and object destruction sit behind NetworkServer.active.
 * BossLeap and BossRest send their parameters through OnSerialize/OnDeserialize so each peer
 * builds the same plan in OnEnter. BossAwaken and BossDeath are chains of one-shot stages, each
 * gated by a bool flag and a time threshold.
 */
using EntityStates;
using KizunaMod;
using NarutoSageMod.Modules;
using RoR2;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.Boss {
    public class BossLeap : BossState {
        /// <summary>
        /// Target chosen by whoever enters the state; it is the only leap field sent over the
        /// network, and every peer derives the rest from it.
        /// </summary>
        public Vector3 destination;
        Vector3 to;
        KizunaLeap leap;
        float duration;
        bool landed;
        float landedAt;

        public override void OnEnter() {
            base.OnEnter();
            // The destination is grounded first and then passed through Short together with the
            // current foot position; the arc and the landing both use the result.
            to = Short(characterBody.footPosition, BossVfx.Ground(destination, 6f, 30f));
            // Passing -1f as the last argument differs from the awakening bound, which passes an
            // explicit height there; leap.Duration sets the length of the whole flight.
            leap = KizunaLeap.Plan(characterBody.footPosition, to, SageBossValues.leapSpeed, SageBossValues.leapMinTime, SageBossValues.leapMaxTime, -1f);
            duration = leap.Duration;
            Face(to);
            // The jump clip is capped at 0.7 s, so a long leap does not stretch the take-off
            // animation across the whole flight.
            Play("SixJump", Mathf.Min(duration, 0.7f), 0.05f, "BufferEmpty");
            Util.PlaySound(SixTails.SixTailsSounds.clawSlamSwing, gameObject);
            StormVoice.Say(gameObject, SageVoiceLines.SixGrunt, 0.6f, false);
            // ForceUnground keeps the kinematic motor from snapping back to the ground for 0.2 s,
            // so the first arc samples can lift the body off the floor.
            if (isAuthority && characterMotor) {
                characterMotor.Motor.ForceUnground(0.2f);
            }
        }

        public override void FixedUpdate() {
            base.FixedUpdate();
            // Once landed, the state only holds in place until the recovery time has passed,
            // measured from landedAt rather than from entry.
            if (landed) {
                Hold();
                if (isAuthority && fixedAge - landedAt >= SageBossValues.leapRecover) {
                    outer.SetNextStateToMain();
                }
                return;
            }
            // Progress along the arc is normalised; for example, a duration of 1.2 s at fixedAge
            // 0.6 gives t = 0.5, and the clamp pins every later tick to 1 so Land runs exactly
            // once.
            float t = Mathf.Clamp01(fixedAge / duration);
            PlaceFeet(leap.At(t));
            if (t >= 1f) {
                Land();
            }
        }

        void Land() {
            landed = true;
            landedAt = fixedAge;
            // Snaps the feet to the planned target, so the landing point does not depend on how
            // closely the last arc sample came to it.
            PlaceFeet(to);
            Play("SixLand", 0.45f, 0.05f, "BufferEmpty");
            Util.PlaySound(SageSounds.diveKickLand, gameObject);
            // Clients stop after the animation and sound; only the server deals the blast damage,
            // spawns the transmitted impact effect and starts the shake and BoilRun.
            if (!NetworkServer.active) {
                return;
            }
            BossStrike.Blast(characterBody, to, SageBossValues.leapRadius, SageBossValues.leapDamage, SageBossValues.leapForce, 400f, DamageTypeCombo.Generic);
            if (SageAssets.impactEffect) {
                EffectManager.SpawnEffect(SageAssets.impactEffect, new EffectData { origin = to, scale = 7f }, true);
            }
            BossStrike.Shake(to, 2f, 0.3f, 50f);
            BossStrike.BoilRun.Begin(characterBody, to);
        }

        public override void OnExit() {
            Release(0.15f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() {
            // Only an interrupt of Stun priority or higher can cut the leap short.
            return InterruptPriority.Stun;
        }

        public override void OnSerialize(NetworkWriter writer) {
            base.OnSerialize(writer);
            // Must stay in step with OnDeserialize, which reads the same single Vector3.
            writer.Write(destination);
        }

        public override void OnDeserialize(NetworkReader reader) {
            base.OnDeserialize(reader);
            destination = reader.ReadVector3();
        }
    }

    public class BossRest : BossState {
        public bool loop;
        /// <summary>
        /// Seconds before the authority returns to the main state; when a pose is played once, it
        /// is also the clip length.
        /// </summary>
        public float duration = 1f;
        public string pose = "";

        public override void OnEnter() {
            base.OnEnter();
            // An empty pose is a true pause: the animator keeps whatever it is playing.
            if (string.IsNullOrEmpty(pose)) {
                return;
            }
            if (loop) {
                Loop(pose, 0.12f);
            } else {
                // Passing duration as the play length stretches the one-shot pose across the whole
                // rest.
                Play(pose, duration, 0.12f, "BufferEmpty");
            }
        }

        public override void FixedUpdate() {
            base.FixedUpdate();
            // Hold runs every tick, whether or not a pose was set.
            Hold();
            if (isAuthority && fixedAge >= duration) {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit() {
            // Only a played pose has a layer to free.
            if (!string.IsNullOrEmpty(pose)) {
                Release(0.25f);
            }
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() {
            return InterruptPriority.PrioritySkill;
        }

        public override void OnSerialize(NetworkWriter writer) {
            base.OnSerialize(writer);
            writer.Write(duration);
            // A null pose is sent as an empty string, which the receiving OnEnter treats as a
            // pause.
            writer.Write(pose ?? "");
            // The write order (duration, pose, loop) must match the read order in OnDeserialize.
            writer.Write(loop);
        }

        public override void OnDeserialize(NetworkReader reader) {
            base.OnDeserialize(reader);
            duration = reader.ReadSingle();
            pose = reader.ReadString();
            loop = reader.ReadBoolean();
        }
    }

    // Phase two: Sage Mode breaks, two toads are summoned, the players are moved to the
    // stream, and the rival turns into Six Tails.
    public class BossAwaken : BossState {
        /// <summary>
        /// Stage flags in order of use: rising after the kneel, summoned once the toads appear,
        /// bounding during the leap to the stream, down after landing, done once Finish has run.
        /// </summary>
        bool rising;
        bool done;
        bool summoned;
        bool moving;
        bool bounding;
        bool down;
        float riseAt;
        float boundAt;
        float downAt;
        /// <summary>
        /// Aura instance on the chest during the kneel; Rise fades it out.
        /// </summary>
        GameObject boiling;
        /// <summary>
        /// Arena lip position, copied at entry and used as the reference for every stream position.
        /// </summary>
        Vector3 lip;
        Vector3 landing;
        KizunaLeap bound;
        // The two toads of the reverse summoning.
        readonly GameObject[] toads = new GameObject[2];

        public override void OnEnter() {
            base.OnEnter();
            Play("BossGatherStart", 0.4f, 0.08f, "Meditate");
            Say(SageVoiceLines.Hurt);
            Transform chest = Child("Chest");
            if (SixTails.SixTailsContent.auraPrefab && chest) {
                boiling = Object.Instantiate(SixTails.SixTailsContent.auraPrefab, chest);
                boiling.transform.localPosition = Vector3.zero;
            }
            // With no current arena, moving stays false: no toads are summoned, there is no bound,
            // and Finish follows the rise directly.
            KizunaArena goingDown = KizunaArena.current;
            goingDown?.Tremble(4.1f);
            moving = goingDown != null;
            if (moving) {
                lip = goingDown.lip;
                // Landing spot for the bound, streamBeastBack units along world -Z from the lip.
                landing = BossVfx.Ground(lip + Vector3.back * SageBossValues.streamBeastBack, 6f, 6f);
            }
            if (NetworkServer.active) {
                // The server empties the charges when Sage Mode breaks.
                SageBoss.SetCharges(characterBody, 0);
                Log.Info("the Sage rival's Sage Mode breaks");
            }
            // Runs a 4.5 s cinematic, which Bound or OnExit stops early.
            KizunaBossCinematic.Play(characterBody, KizunaBossCinematic.Kind.Break, 4.5f);
        }

        public override void FixedUpdate() {
            base.FixedUpdate();
            // Hold is skipped while bounding, because PlaceFeet drives the position along the arc.
            if (!bounding) {
                Hold();
            }
            // The 0.4–0.45 s window makes the switch to the looping gather pose a one-tick call
            // instead of a restart every frame.
            if (!rising && fixedAge >= 0.4f && fixedAge < 0.45f) {
                Loop("BossGather", 0.1f);
            }
            if (moving && !summoned && fixedAge >= SageBossValues.awakenSummon) {
                ReverseSummon();
            }
            if (!rising && fixedAge >= SageBossValues.awakenKneel) {
                Rise();
            }
            // Nothing past this point runs until awakenRise seconds after the rise, or after
            // Finish has set done.
            if (done || !rising || fixedAge - riseAt < SageBossValues.awakenRise) {
                return;
            }
            if (!moving) {
                Finish();
                return;
            }
            if (!bounding && !down) {
                Bound();
            }
            if (bounding) {
                // Arc progress is timed from boundAt, not from state entry.
                float t = Mathf.Clamp01((fixedAge - boundAt) / bound.Duration);
                PlaceFeet(bound.At(t));
                if (t >= 1f) {
                    Down();
                }
                return;
            }
            // After the landing, the state waits awakenLanded seconds so the roar can play before
            // Finish.
            if (fixedAge - downAt >= SageBossValues.awakenLanded) {
                Finish();
            }
        }

        void Finish() {
            done = true;
            if (NetworkServer.active) {
                // The server tells the rival component to enter phase two.
                KizunaRivalBoss rival = GetComponent<KizunaRivalBoss>();
                if (rival) {
                    rival.PhaseTwo();
                }
            }
            if (isAuthority) {
                outer.SetNextStateToMain();
            }
        }

        // Summons both toads, then moves the players and their minions to the stream.
        void ReverseSummon() {
            summoned = true;
            // The players' gathering point lies streamPlayersBack along world -Z from the lip; the
            // toads sit 4 units to each side of it and 4 units forward, facing -Z.
            Vector3 mouth = BossVfx.Ground(lip + Vector3.back * SageBossValues.streamPlayersBack, 6f, 6f);
            Vector3 windward = Vector3.back;
            GameObject[] prefabs = { SageAssets.fukasakuPrefab, SageAssets.shimaPrefab };
            for (int t = 0; t < toads.Length; t++) {
                Vector3 at = BossVfx.Ground(mouth + Vector3.right * (t == 0 ? -4f : 4f) + Vector3.forward * 4f, 6f, 6f);
                // The toads and puffs are created on every peer, before the server check, so each
                // peer owns and dismisses its own copies.
                toads[t] = Toad(prefabs[t], at, windward, SageBossValues.streamToadScale, "Sit", 1f);
                Puff(at + Vector3.up * 1.5f, 1.2f);
            }
            Util.PlaySound(SageSounds.summonPuff, gameObject);
            if (!NetworkServer.active) {
                return;
            }
            KizunaArena arena = KizunaArena.current;
            TeamIndex team = GetTeam();
            var flown = new List<CharacterBody>();
            // Collects enemy bodies that are player-controlled or are minions whose owner master
            // has a player controller.
            foreach (CharacterBody body in CharacterBody.readOnlyInstancesList) {
                if (!BossStrike.Foe(body, team)) continue;
                CharacterMaster master = body.master;
                CharacterMaster owner = master && master.minionOwnership ? master.minionOwnership.ownerMaster : null;
                if (body.isPlayerControlled || (owner && owner.playerCharacterMasterController)) {
                    flown.Add(body);
                }
            }
            for (int i = 0; i < flown.Count; i++) {
                // Centres the row on the gathering point; for example, with 3 bodies and spread s
                // the offsets are -s, 0 and +s.
                float offset = (i - (flown.Count - 1) * 0.5f) * SageBossValues.streamSpread;
                Vector3 home = BossVfx.Ground(mouth + Vector3.right * offset, 6f, 6f);
                if (SageAssets.summonSmokeEffect) {
                    EffectManager.SpawnEffect(SageAssets.summonSmokeEffect, new EffectData { origin = flown[i].corePosition, scale = 2f }, true);
                }
                // Bodies with a motor are thrown by the arena; bodies without one are teleported.
                if (flown[i].characterMotor) {
                    arena.Throw(flown[i], home);
                } else {
                    TeleportHelper.TeleportBody(flown[i], home);
                }
            }
            // Moves the duel to streamBack units along -Z from the lip.
            arena.MoveDuel(BossVfx.Ground(lip + Vector3.back * SageBossValues.streamBack, 6f, 6f));
            Log.Info($"the Sage rival: Fukasaku's reverse summoning, {flown.Count} flown to the stream");
        }

        void Bound() {
            KizunaBossCinematic.Stop(characterBody);
            bounding = true;
            boundAt = fixedAge;
            // Plans the arc from the current feet to the landing, using its own speed and time
            // limits and an explicit height.
            bound = KizunaLeap.Plan(characterBody.footPosition, landing, SageBossValues.awakenBoundSpeed, SageBossValues.awakenBoundShortest, SageBossValues.awakenBoundLongest, SageBossValues.awakenBoundHeight);
            Face(landing);
            Play("SixJump", Mathf.Min(bound.Duration, 0.7f), 0.05f, "BufferEmpty");
            Util.PlaySound(SixTails.SixTailsSounds.clawSlamSwing, gameObject);
            if (isAuthority && characterMotor) {
                characterMotor.Motor.ForceUnground(0.2f);
            }
        }

        void Down() {
            bounding = false;
            down = true;
            downAt = fixedAge;
            // Snaps the feet to the landing, then faces back toward the lip.
            PlaceFeet(landing);
            Face(lip);
            Play("SixRoar", 1.2f, 0.05f, "BufferEmpty");
            Say(SageVoiceLines.SixRoar);
            Util.PlaySound(SixTails.SixTailsSounds.roar, gameObject);
            Util.PlaySound(SageSounds.diveKickLand, gameObject);
            // The toads are removed on every peer at touchdown; the slam effect, shake and BoilRun
            // below are server-only.
            Dismiss();
            if (!NetworkServer.active) {
                return;
            }
            if (SixTails.SixTailsContent.slamEffect) {
                EffectManager.SpawnEffect(SixTails.SixTailsContent.slamEffect, new EffectData { origin = landing, scale = 7f }, true);
            }
            BossStrike.Shake(landing, 3.5f, 0.6f, 120f);
            BossStrike.BoilRun.Begin(characterBody, landing);
        }

        void Dismiss() {
            // The Unity null check skips slots that are empty or whose toad is already gone, so
            // the later call from OnExit does nothing for toads removed in Down.
            foreach (GameObject toad in toads) {
                if (toad) {
                    Puff(toad.transform.position + Vector3.up * 1.5f, 1.2f);
                    Object.Destroy(toad);
                }
            }
        }

        void Rise() {
            rising = true;
            riseAt = fixedAge;
            if (boiling) {
                foreach (ParticleSystem ps in boiling.GetComponentsInChildren<ParticleSystem>()) {
                    // Emission stops first and the object is destroyed a second later, so live
                    // particles finish instead of vanishing.
                    ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                }
                Object.Destroy(boiling, 1f);
                boiling = null;
            }
            if (NetworkServer.active) {
                SageBoss.SetSixTails(characterBody, true);
            }
            // Every peer switches the look at once instead of waiting for the server's Six Tails
            // flag.
            SageBossLook.ShowNow(gameObject, true);
            Play("SixRoar", 1.6f, 0.05f, "BufferEmpty");
            Say(SageVoiceLines.SixRoar);
            Util.PlaySound(SixTails.SixTailsSounds.roar, gameObject);
            if (!NetworkServer.active) {
                return;
            }
            Vector3 origin = characterBody.footPosition;
            // A server-only ring hit of awakenRadius around the feet, with knockback pushing
            // bodies away from that origin.
            BossStrike.Hit(characterBody, body => BossStrike.InCircle(origin, SageBossValues.awakenRadius, body, 10f, 6f),
                SageBossValues.awakenDamage, BossStrike.Away(origin, SageBossValues.awakenForce, 700f), DamageTypeCombo.Generic);
            if (SixTails.SixTailsContent.roarEffect) {
                EffectManager.SpawnEffect(SixTails.SixTailsContent.roarEffect, new EffectData { origin = characterBody.corePosition, scale = 15f }, true);
            }
            BossStrike.Shake(origin, 4f, 0.8f, 120f);
        }

        public override void OnExit() {
            // Cleans up whatever an early exit left running: the cinematic, the kneel aura and any
            // toads.
            KizunaBossCinematic.Stop(characterBody);
            if (boiling) {
                Object.Destroy(boiling);
            }
            Dismiss();
            Release(0.2f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() {
            // Only a Death-priority interrupt can stop the awakening.
            return InterruptPriority.Death;
        }
    }

    // The rival falls, leaves the Six Tails form, crouches while Fukasaku is summoned beside
    // him, and then vanishes in smoke.
    public class BossDeath : BossState {
        bool ended;
        bool crouched;
        bool gone;
        GameObject fukasaku;

        public override void OnEnter() {
            base.OnEnter();
            Play(Six ? "SixBossDown" : "BossDown", SageBossValues.deathDown, 0.05f, "Land");
            Say(Six ? SageVoiceLines.SixDeath : SageVoiceLines.Death);
            if (characterMotor) {
                // Only the authority keeps the motor enabled, so other peers do not simulate the
                // falling body.
                characterMotor.enabled = isAuthority;
            }
        }

        public override void FixedUpdate() {
            base.FixedUpdate();
            if (isAuthority && characterMotor) {
                characterMotor.moveDirection = Vector3.zero;
                // Keeps the body from sliding or rising but lets it fall: a y velocity of 3
                // becomes 0, while -5 stays -5.
                characterMotor.velocity = new Vector3(0f, Mathf.Min(0f, characterMotor.velocity.y), 0f);
            }
            if (!ended && fixedAge >= SageBossValues.deathDown) {
                ended = true;
                // The exit clip plays if either the server flag or the local look says Six Tails,
                // so a look switched on locally is also ended.
                if (SageBoss.IsSixTails(characterBody) || SageBossLook.Shown(gameObject)) {
                    Play("SixExit", SageBossValues.deathEnd, 0.05f, "BufferEmpty");
                    Util.PlaySound(SixTails.SixTailsSounds.transformEnd, gameObject);
                    if (SixTails.SixTailsContent.steamEffect) {
                        EffectManager.SpawnEffect(SixTails.SixTailsContent.steamEffect, new EffectData { origin = characterBody.corePosition }, false);
                    }
                }
                Say(SageVoiceLines.AwakenEnd, false);
            }
            // Requires ended as well, so this stage fires at 1.7 s or on the first tick after the
            // down phase, whichever is later.
            if (ended && !crouched && fixedAge >= 1.7f) {
                crouched = true;
                SageBossLook.ShowNow(gameObject, false);
                if (NetworkServer.active) {
                    SageBoss.SetSixTails(characterBody, false);
                }
                Loop("BossGather", 0.15f);
                // Cross(up, forward) is the body's right; Fukasaku appears 4 units to that side
                // and 2 ahead, facing -side, toward the body.
                Vector3 side = Vector3.Cross(Vector3.up, Forward);
                Vector3 hop = BossVfx.Ground(characterBody.footPosition + side * 4f + Forward * 2f, 3f, 8f);
                fukasaku = Toad(SageAssets.fukasakuPrefab, hop, -side, 2.6f, "Land", 1f);
                Puff(hop + Vector3.up * 2f, 1.2f);
                Util.PlaySound(SageSounds.summonPuff, gameObject);
            }
            if (crouched && !gone && fixedAge >= 3.5f) {
                gone = true;
                Puff(characterBody.corePosition, 5f);
                if (fukasaku) {
                    Puff(fukasaku.transform.position + Vector3.up * 1.5f, 1.5f);
                    Object.Destroy(fukasaku);
                }
                Util.PlaySound(SageSounds.summonPuff, gameObject);
                // The model is hidden on every peer, and the server destroys the body object
                // deathLeave seconds later.
                if (modelLocator && modelLocator.modelTransform) {
                    modelLocator.modelTransform.gameObject.SetActive(false);
                }
                if (NetworkServer.active) {
                    Object.Destroy(gameObject, SageBossValues.deathLeave);
                }
            }
        }

        public override void OnExit() {
            if (fukasaku) {
                Object.Destroy(fukasaku);
            }
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() {
            return InterruptPriority.Death;
        }
    }
}
