using System;
using NarutoSageMod.Survivors.NarutoSage.Bonds;
using NarutoSageMod.Survivors.NarutoSage.Skills;
using NarutoSageMod.Survivors.NarutoSage.SixTails;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.Components
{
    /// <summary>The Sage's three charges, and the two ways the body keeps its balance.</summary>
    public class NaturalEnergy : MonoBehaviour
    {
        /// <summary>Spends charges off the natural supply.</summary>
        public static int Spend(CharacterBody body, int count)
        {
            // This only runs on the server. It never removes more than the body holds: with 2 held
            // and 3 asked, 2 are spent and 0 are left.
            if (!NetworkServer.active || !body) return 0;
            int have = body.GetBuffCount(SageBuffs.naturalEnergyBuff);
            int spent = Mathf.Min(have, count);
            if (spent > 0) body.SetBuffCount(SageBuffs.naturalEnergyBuff.buffIndex, have - spent);
            return spent;
        }

        const float relayBuffDuration = 0.6f;
        // The clone is left half a body to the side of the feet, a little behind them.
        const string relayCloneState = "RelayClone";
        const float relayCloneBack = 0.4f;
        const float relayCloneChest = 1.1f;
        const float relaySmokeScale = 0.6f;

        CharacterBody body;
        CharacterMotor motor;
        InputBankTest inputs;
        EntityStateMachine bodyMachine;
        EntityStateMachine weaponMachine;

        float relayTimer;
        float stillTime;
        float meditateTimer;
        float sageBodyReady;
        bool filled;

        public static event Action<CharacterBody> onMeditationCharge;

        void Awake()
        {
            body = GetComponent<CharacterBody>();
            motor = GetComponent<CharacterMotor>();
            inputs = GetComponent<InputBankTest>();
        }

        void Start()
        {
            bodyMachine = EntityStateMachine.FindByCustomName(gameObject, "Body");
            weaponMachine = EntityStateMachine.FindByCustomName(gameObject, "Weapon");
        }

        /// <summary>
        /// Asks the body to charge - refused while transformed, full, or short - and bonds the
        /// oldest vow toward the new charge. On the server.
        /// </summary>
        public static bool AddCharge(CharacterBody body)
        {
            var energy = body ? body.GetComponent<NaturalEnergy>() : null;
            if (!NetworkServer.active || !energy || SixTailsContent.IsTransformed(body)) return false;
            int have = body.GetBuffCount(SageBuffs.naturalEnergyBuff);
            // Three charges is the cap.
            if (have >= 3) return false;
            energy.SetStacks(SageBuffs.naturalEnergyBuff, have + 1);
            SageKizuna.EnergyGained(body);
            return true;
        }

        /// <summary>Takes seconds off the wait for the Relay. On the server.</summary>
        public static void AddProgress(CharacterBody body, float seconds)
        {
            var energy = body ? body.GetComponent<NaturalEnergy>() : null;
            if (NetworkServer.active && energy) energy.Hasten(seconds);
        }

        void Hasten(float seconds)
        {
            // The wait is capped at 12 s, and while transformed nothing is hastened.
            if (!SixTailsContent.IsTransformed(body)) relayTimer = Mathf.Min(relayTimer + seconds, 12f);
        }

        /// <summary>
        /// Sage Body: past 15% of total health lost at one hit, the damage goes down a half
        /// once per ten seconds.
        /// </summary>
        public static void SageBody(HealthComponent health, DamageInfo damageInfo)
        {
            var body = health.body;
            var energy = body ? body.GetComponent<NaturalEnergy>() : null;
            if (!energy || damageInfo.rejected || SixTailsContent.IsTransformed(body)) return;
            // For example, with 1000 full combined health, a hit of 150 or more is halved to 75.
            // The next one can be halved no sooner than 10 s later. Smaller hits don't use up the
            // cooldown.
            if (damageInfo.damage < health.fullCombinedHealth * 0.15f || Time.fixedTime < energy.sageBodyReady) return;
            energy.sageBodyReady = Time.fixedTime + 10f;
            damageInfo.damage *= 0.5f;
            RelayStats.sageBody++;

            EffectManager.SimpleSoundEffect(SageAssets.kumiteFinisherHitSoundEvent.index, body.corePosition, true);
            if (SageAssets.kumiteWaveEffect) EffectManager.SpawnEffect(SageAssets.kumiteWaveEffect, new EffectData { origin = body.corePosition, scale = 2f }, true);
        }

        // Holding still is the way to charge, so taking a hit or moving starts the count over.

        /// <summary>Taken: the count starts over.</summary>
        public void OnDamaged() { stillTime = 0f; meditateTimer = 0f; }

        /// <summary>
        /// A blow landed: it hastens the Relay a quarter second. The clock runs on the body,
        /// so several hits in the same physics step count once. Server side.
        /// </summary>
        public bool OnBlowLanded()
        {
            // This keeps several hits in one physics step down to a single quarter second.
            if (Time.fixedTime == lastBlowTime) return false;
            lastBlowTime = Time.fixedTime;
            Hasten(0.25f);
            return true;
        }
        /// <summary>
        /// Starting at -1 lets a blow at fixedTime 0 still count.
        /// </summary>
        float lastBlowTime = -1f;

        /// <summary>Knocked off, killed, let go: anything the wait counts against empties it.</summary>
        public static void Break(CharacterBody body)
        {
            var energy = body ? body.GetComponent<NaturalEnergy>() : null;
            if (!NetworkServer.active || !energy) return;
            energy.relayTimer = 0f; energy.meditateTimer = 0f; energy.stillTime = 0f;
            energy.SetStacks(SageBuffs.naturalEnergyBuff, 0);
            energy.SetStacks(SageBuffs.energyProgressBuff, 0);
            energy.SetStacks(SageBuffs.relayProgressBuff, 0);
        }

        void FixedUpdate()
        {
            if (!NetworkServer.active || !body) return;
            // The first server step starts the body full, with 3 charges and the Relay ready.
            if (!filled)
            {
                filled = true;
                relayTimer = 12f;
                SetStacks(SageBuffs.naturalEnergyBuff, 3);
            }

            // the body is the six-tails' for as long as it lasts and earns nothing for it
            if (SixTailsContent.IsTransformed(body))
            {
                meditateTimer = 0f; stillTime = 0f;
                SetStacks(SageBuffs.energyProgressBuff, 0);
                SetStacks(SageBuffs.meditatingBuff, 0);
                return;
            }

            float dt = Time.fixedDeltaTime;
            int stacks = body.GetBuffCount(SageBuffs.naturalEnergyBuff);

            // Any movement resets both the stillness and the meditation count.
            if (KeepingStill()) stillTime += dt; else { stillTime = 0f; meditateTimer = 0f; }
            relayTimer = Mathf.Min(relayTimer + dt, 12f);

            // Meditation needs fewer than 3 charges and at least 0.5 s of standing still.
            bool meditating = stacks < 3 && stillTime >= 0.5f;
            if (!meditating) meditateTimer = 0f;
            else
            {
                meditateTimer += dt;
                // One charge is added per full second. The timer goes back to 0, so any overshoot
                // past 1 s is dropped.
                if (meditateTimer >= 1f)
                {
                    meditateTimer = 0f;
                    stacks++;
                    SetStacks(SageBuffs.naturalEnergyBuff, stacks);
                    onMeditationCharge?.Invoke(body);
                    // each new charge tightens what you forged with the oldest vow
                    SageKizuna.EnergyGained(body);
                }
            }

            // The Relay fires only at zero charges, with the full 12 s waited, and not in the
            // middle of a Sage cast. It refills all 3 charges and restarts the wait.
            if (stacks == 0 && relayTimer >= 12f && !Casting()) Relay();

            // Tenths of the current second, from 0 to 9. For example, 0.47 s gives 4.
            SetStacks(SageBuffs.energyProgressBuff, meditating
                ? Mathf.Clamp(Mathf.FloorToInt(meditateTimer / 1f * 10f), 0, 9) : 0);
            // Tenths of the 12 s wait, from 0 to 10. For example, 6 s gives 5.
            SetStacks(SageBuffs.relayProgressBuff,
                Mathf.Clamp(Mathf.FloorToInt(relayTimer / 12f * 10f), 0, 10));
            SetStacks(SageBuffs.meditatingBuff, meditating ? 1 : 0);
        }

        float relayCloneGone = -1f;

        void Relay()
        {
            relayTimer = 0f;
            meditateTimer = 0f;
            SetStacks(SageBuffs.naturalEnergyBuff, 3);
            body.AddTimedBuff(SageBuffs.relayBuff, relayBuffDuration);
            RelayStats.relays++;
            // One bond step is taken for each of the three charges restored.
            for (int i = 0; i < 3; i++) SageKizuna.EnergyGained(body);
        }

        bool Casting()
            => (bodyMachine != null && bodyMachine.state is ISageCast)
            || (weaponMachine != null && weaponMachine.state is ISageCast);

        // Anything that moves the body - a pull, a wind, a conveyor - is not something you
        // can stand still against.
        const float maxStillSpeed = 1f;
        Vector3 lastPosition;

        bool KeepingStill()
        {
            var position = transform.position;
            var delta = position - lastPosition;
            // lastPosition is updated before any early return, so each call compares one step
            // against the one before it.
            lastPosition = position;

            delta.y = 0f;
            // Horizontal drift faster than 1 unit/s counts as moving even without input. Vertical
            // motion is ignored.
            if (delta.magnitude > maxStillSpeed * Time.fixedDeltaTime) return false;
            if (!motor || !motor.isGrounded || !inputs || inputs.moveVector.sqrMagnitude > 0.01f) return false;
            // only a cast - or an earlier one still settling - breaks the wait
            return (!bodyMachine || bodyMachine.IsInMainState())
                && (!weaponMachine || weaponMachine.IsInMainState());
        }

        void SetStacks(BuffDef buff, int stacks)
        {
            // The buff count is written only when it changes.
            if (body.GetBuffCount(buff) != stacks) body.SetBuffCount(buff.buffIndex, stacks);
        }

        GameObject gather;
        bool relayShown;

        void Update()
        {
            // The visuals follow the meditating buff the server sets, so this also runs where the
            // server doesn't.
            bool held = body && body.HasBuff(SageBuffs.meditatingBuff);
            if (held && !gather && SageAssets.energyGatherPrefab)
            {
                var chest = body.modelLocator && body.modelLocator.modelTransform
                    ? body.modelLocator.modelTransform.GetComponent<ChildLocator>().FindChild("Chest") : null;
                gather = UnityEngine.Object.Instantiate(SageAssets.energyGatherPrefab, chest ? chest : transform);
                gather.transform.localPosition = Vector3.zero;   // cylindrical - no rotation needed
                gather.transform.rotation = Quaternion.identity;
            }
            else if (!held && gather)
            {
                // let the lightning spit finish on its own
                foreach (var ps in gather.GetComponentsInChildren<ParticleSystem>())
                    ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                // gather is cleared now, so a new meditation can spawn a fresh one while the old
                // one fades out.
                UnityEngine.Object.Destroy(gather, 1f);
                gather = null;
            }

            // The Relay leaves a clone beside the body for a moment; it vanishes in smoke.
            bool relaying = body && SageBuffs.relayBuff && body.HasBuff(SageBuffs.relayBuff);
            // This fires once, when the Relay buff first appears.
            if (relaying && !relayShown) ShowRelay();
            relayShown = relaying;
            // -1 means no clone is waiting to vanish.
            if (relayCloneGone >= 0f && Time.time >= relayCloneGone)
            {
                relayCloneGone = -1f;
                if (relayClone) relayClone.Vanish();
                relayClone = null;
                Dispel(relayFrom);
            }
        }

        SageClone relayClone;
        Vector3 relayFrom;

        // the clone stands to the side of the feet; the smoke rises from its chest height
        void ShowRelay()
        {
            var bodyModel = body.modelLocator ? body.modelLocator.modelTransform : null;
            var side = bodyModel ? bodyModel.right : transform.right;
            var backward = bodyModel ? -bodyModel.forward : -transform.forward;
            var feet = body.footPosition + side * 1.6f + backward * relayCloneBack;
            float scale = bodyModel ? bodyModel.lossyScale.y : 1f;
            // a clone belongs on level ground: if the ground isn't under it, the Relay is
            // dispelled where it would have appeared
            RaycastHit hit = default;
            // The body's own feet must have ground between 0.3 above and 0.5 below them. The
            // clone's spot must have ground within 1.5 above or below.
            bool grounded = Physics.Raycast(body.footPosition + Vector3.up * 0.3f, Vector3.down, 0.8f,
                                            LayerIndex.world.mask, QueryTriggerInteraction.Ignore)
                && Physics.Raycast(feet + Vector3.up * 1.5f, Vector3.down, out hit, 3f,
                                   LayerIndex.world.mask, QueryTriggerInteraction.Ignore);
            if (grounded && bodyModel)
            {
                // a clone whose animator lacks the pose is not shown
                relayClone = SageClone.Spawn(bodyModel, relayCloneState, 0f, 1f, false, 0f);
                var animator = relayClone ? relayClone.GetComponent<Animator>() : null;
                // A clone with no Animator at all is kept.
                if (animator && !animator.HasState(0, Animator.StringToHash(relayCloneState)))
                {
                    relayClone.Vanish();
                    relayClone = null;
                }
                if (relayClone)
                {
                    relayClone.transform.position = hit.point;
                    relayFrom = hit.point + Vector3.up * relayCloneChest * scale;
                    // The clone stands for 0.35 s, then Update vanishes it and dispels at its
                    // chest.
                    relayCloneGone = Time.time + 0.35f;
                    return;
                }
            }
            // The smoke goes at the ground hit if there was one, otherwise at the planned feet.
            Dispel(grounded ? hit.point + Vector3.up * relayCloneChest * scale
                            : feet + Vector3.up * relayCloneChest * scale);
        }

        // Dispelled where the clone vanished, or where it would have stood
        void Dispel(Vector3 at)
        {
            // If the body is gone, no smoke or streak is spawned.
            if (!body) return;
            if (SageAssets.relaySmokeEffect)
                EffectManager.SpawnEffect(SageAssets.relaySmokeEffect, new EffectData
                {
                    origin = at,
                    scale = relaySmokeScale
                }, false);
            // the pull home: a streak from where the clone stood back to the body, not networked
            if (SageKizuna.energyStreakEffect)
                EffectManager.SpawnEffect(SageKizuna.energyStreakEffect, new EffectData
                {
                    origin = body.corePosition,
                    start = at
                }, false);
        }

        void OnDestroy()
        {
            if (gather) UnityEngine.Object.Destroy(gather);
            // A clone still standing is vanished, and its dispel smoke never plays.
            if (relayClone) relayClone.Vanish();
        }
    }

    /// <summary>A count of relays, Sage Arts and Sage Body procs, for a balance report.</summary>
    public static class RelayStats
    {
        public static int relays;
        public static int sageBody;
        static int arts, full, poured;

        public static void ArtReleased(CharacterBody body, int charges)
        {
            // Counts are kept only on the server, and only for bodies that have natural energy.
            if (!NetworkServer.active || !body || !body.GetComponent<NaturalEnergy>()) return;
            arts++;
            poured += charges;
            // A full art is one that poured 3 or more charges.
            if (charges >= 3) full++;
        }

        public static string Report()
        {
            // Max(1) makes zero arts read 0.0. For example, 10 charges over 4 arts reads 2.5.
            var s = "\n    clone relay: " + relays + " relays; Sage Arts " + arts + ", " + full + " with every charge, "
                  + (poured / (float)Mathf.Max(1, arts)).ToString("0.0")
                  + " charges on average; Sage Body " + sageBody + ";";
            // Every counter starts over after each report.
            arts = full = poured = sageBody = relays = 0;
            return s;
        }
    }
}
