/*
 * Turns a clone of the Sage survivor's body into a rival boss and wires in its combat rules. Init
 * builds three hidden buffs, then the body prefab, then a master from that body, registers the
 * boss's entity states, and hooks stats, damage reports and incoming damage. The buffs are the
 * shared state. The six-tails buff switches on the cloak's stat bonuses and turns off the damage
 * cut. The energy buff's stack count is the charge pool that the damage hook spends. IsBoss only
 * matches once the catalog has loaded and the body index has been resolved.
 */
using NarutoSageMod.Survivors.NarutoSage.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using RoR2;
using RoR2.Stats;
using EntityStates;
using On;
using R2API;
using NarutoSageMod.Modules;
using KizunaMod;
using NarutoSageMod.Survivors.NarutoSage.Items;

namespace NarutoSageMod.Survivors.NarutoSage.Boss
{
    public static class SageBoss
    {
        /// <summary>
        /// Both prefabs are set by CreateBody and CreateMaster during Init and are read by the
        /// rival registration and the console commands.
        /// </summary>
        public static GameObject bodyPrefab, masterPrefab;
        public static BuffDef sixTailsBuff, energyBuff, bijuuShrinkBuff;
        public const string BODY = "QuaneniaNarutoSageBossBody", MASTER = "QuaneniaNarutoSageBossMaster";
        const string TOKEN = "QUANENIA_NARUTOSAGE_BOSS_";
        /// <summary>
        /// Stays None until RoR2 finishes loading its catalogs, so IsBoss returns false for every
        /// body before then.
        /// </summary>
        static BodyIndex bodyIndex = BodyIndex.None;

        /// <summary>
        /// The order matters: CreateMaster clones from bodyPrefab, so it must follow CreateBody,
        /// and KizunaRivals.Register needs masterPrefab. The hooks are added on every call, so Init
        /// is meant to run once.
        /// </summary>
        public static void Init(GameObject sageBodyPrefab, AssetBundle bundle)
        {
            //  the six-tails cloak: +15 armor, +20% damage, +25% speed
            var six = new Color(1f, 0.2f, 0.07f);
            sixTailsBuff = Content.CreateAndAddBuff("NarutoSageBossSixTails", null, six, false, false);
            // isHidden keeps the buff off the HUD's buff bar; it is used only as a flag read by
            // IsSixTails and the stat hook.
            sixTailsBuff.isHidden = true;
            // The stack count of this buff is the boss's charge count, read by Charges and written
            // by SetCharges.
            energyBuff = Content.CreateAndAddBuff("NarutoSageBossEnergy", null, BossVfx.orange, true, false);
            energyBuff.isHidden = true;
            bijuuShrinkBuff = Content.CreateAndAddBuff("NarutoSageBossBijuuShrink", null, six, true, false);
            bijuuShrinkBuff.isHidden = true;
            SageBossMechanics.Init();
            AddTokens();
            BossVfx.Init(bundle);
            BossStrike.Init();
            CreateBody(sageBodyPrefab);
            CreateMaster();
            AddStates();
            RecalculateStatsAPI.GetStatCoefficients += OnGetStatCoefficients;
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
            On.RoR2.HealthComponent.TakeDamageProcess += TakeDamageProcess;
            // Deferred to onLoad because BodyCatalog assigns indices only after all body prefabs
            // are registered.
            RoR2.RoR2Application.onLoad += () => { bodyIndex = BodyCatalog.FindBodyIndex(bodyPrefab); };
            KizunaRivals.Register("Sage", true, masterPrefab);
        }
        public static bool IsBoss(CharacterBody body)
        {
            // The None check stops a body with an unassigned index from matching while bodyIndex
            // itself is still None.
            return body && body.bodyIndex != BodyIndex.None && body.bodyIndex == bodyIndex;
        }
        public static bool IsSixTails(CharacterBody body)
        {
            return body && sixTailsBuff && body.HasBuff(sixTailsBuff);
        }
        public static int Charges(CharacterBody body)
        {
            // Returns 0 rather than throwing when the body or the buff is missing.
            return body && energyBuff ? body.GetBuffCount(energyBuff) : 0;
        }
        public static void SetCharges(CharacterBody body, int charges)
        {
            // Only the server changes buffs, so a call on a client returns with nothing changed.
            if (!NetworkServer.active || !body || !energyBuff) return;
            // Clamping lets callers pass Charges - 1 or any console value; for example 99 becomes
            // SageBossValues.maxCharges and -2 becomes 0.
            charges = Mathf.Clamp(charges, 0, SageBossValues.maxCharges);
            // The count is only written when it changes, which avoids a pointless buff update.
            if (body.GetBuffCount(energyBuff) != charges) body.SetBuffCount(energyBuff.buffIndex, charges);
        }
        public static void SetSixTails(CharacterBody body, bool on)
        {
            if (!NetworkServer.active || !body || !sixTailsBuff) return;
            // Each branch checks the current state first, so repeated calls with the same flag do
            // nothing.
            if (on && !body.HasBuff(sixTailsBuff)) body.AddBuff(sixTailsBuff);
            if (!on && body.HasBuff(sixTailsBuff)) body.RemoveBuff(sixTailsBuff);
        }

        static void CreateBody(GameObject sageBodyPrefab)
        {
            // PrefabAPI's third argument registers the clone as a network prefab, which spawning
            // it on clients needs.
            bodyPrefab = PrefabAPI.InstantiateClone(sageBodyPrefab, BODY, true);

            //  he is not Naruto: none of his listeners
            foreach (var type in new[] { typeof(Forms.FormController), typeof(NaturalEnergy), typeof(SageVoice) })
            {
                var component = bodyPrefab.GetComponent(type);
                // DestroyImmediate is used because the target is a prefab that is not in a scene,
                // and the components must be gone before the rest of the setup runs.
                if (component) UnityEngine.Object.DestroyImmediate(component);
            }

            Skills.ClearGenericSkills(bodyPrefab);
            var skillLocator = bodyPrefab.GetComponent<SkillLocator>();
            skillLocator.passiveSkill.enabled = false;
            // With every slot cleared, the boss acts only through its entity states and not
            // through skill slots.
            skillLocator.primary = skillLocator.secondary = skillLocator.utility = skillLocator.special = null;

            var body = bodyPrefab.GetComponent<CharacterBody>();
            body.baseNameToken = TOKEN + "NAME";
            body.subtitleNameToken = TOKEN + "SUBTITLE";
            body.baseMaxHealth = SageBossValues.maxHealth;
            body.levelMaxHealth = SageBossValues.levelHealth;
            body.baseRegen = 0f;
            body.levelRegen = 0f;
            body.baseArmor = SageBossValues.armor;
            body.levelArmor = 0f;
            body.baseDamage = SageBossValues.damage;
            body.levelDamage = SageBossValues.levelDamage;
            body.baseMoveSpeed = SageBossValues.moveSpeed;
            body.levelMoveSpeed = 0f;
            body.baseJumpCount = 1;
            body.isChampion = true;
            body.hullClassification = HullClassification.Golem;
            // The flags are OR'd in so that flags already on the cloned body are kept.
            body.bodyFlags |= CharacterBody.BodyFlags.ImmuneToExecutes | CharacterBody.BodyFlags.IgnoreFallDamage;
            body.preferredPodPrefab = null;
            body.preferredInitialStateType = new SerializableEntityStateType(typeof(BossEntrance));

            //  two and a half times his size
            var modelLocator = bodyPrefab.GetComponent<ModelLocator>();
            // The model, each direct child's local position and the motor capsule are all scaled
            // by the same factor, so attachment points and collision grow along with the mesh.
            if (modelLocator && modelLocator.modelTransform) modelLocator.modelTransform.localScale *= SageBossValues.scale;
            foreach (Transform child in bodyPrefab.transform) child.localPosition *= SageBossValues.scale;
            var motor = bodyPrefab.GetComponent<KinematicCharacterController.KinematicCharacterMotor>();
            if (motor && motor.Capsule) motor.SetCapsuleDimensions(motor.CurrentCapsuleRadius * SageBossValues.scale, motor.CurrentCapsuleHeight * SageBossValues.scale, motor.CurrentCapsuleYOffset * SageBossValues.scale);
            var characterMotor = bodyPrefab.GetComponent<CharacterMotor>();
            if (characterMotor) characterMotor.mass = SageBossValues.mass;

            var onHurt = bodyPrefab.GetComponent<SetStateOnHurt>();
            if (onHurt)
            {
                // Hit stun, stun and freeze are all turned off, so SetStateOnHurt can never
                // interrupt his entity states.
                onHurt.canBeHitStunned = onHurt.canBeStunned = onHurt.canBeFrozen = false;
            }

            var stateMachine = EntityStateMachine.FindByCustomName(bodyPrefab, "Body");
            // The Body state machine gets the entrance as its initial state and BossMain as its
            // idle state, and the body's preferredInitialStateType above matches it.
            stateMachine.initialStateType = new SerializableEntityStateType(typeof(BossEntrance));
            stateMachine.mainStateType = new SerializableEntityStateType(typeof(BossMain));
            bodyPrefab.GetComponent<CharacterDeathBehavior>().deathState = new SerializableEntityStateType(typeof(BossDeath));

            var rival = bodyPrefab.AddComponent<KizunaRivalBoss>();
            rival.transitionState = new SerializableEntityStateType(typeof(BossAwaken));
            rival.phaseTwoNameToken = TOKEN + "NAME";
            rival.phaseTwoSubtitleToken = TOKEN + "SIX_SUBTITLE";
            // Phase two keeps the same name token but uses the Six-Tails subtitle token.
            rival.phaseTwoHealth = 1f;
            rival.longestChange = 18f;

            bodyPrefab.AddComponent<SageBossBrain>();
            bodyPrefab.AddComponent<SageBossLook>();
            // A DeathRewards is added only if the clone lacks one, because Rewards.Start below
            // looks it up and returns if it is absent.
            if (!bodyPrefab.GetComponent<DeathRewards>()) bodyPrefab.AddComponent<DeathRewards>();
            bodyPrefab.AddComponent<Rewards>();
            SageBossMechanics.Setup(bodyPrefab);

            Content.AddCharacterBodyPrefab(bodyPrefab);
        }
        static void CreateMaster()
        {
            // The blank master is tied to bodyPrefab, so it spawns this boss body.
            masterPrefab = Prefabs.CreateBlankMasterPrefab(bodyPrefab, MASTER);
            var ai = masterPrefab.GetComponent<RoR2.CharacterAI.BaseAI>();
            ai.aimVectorDampTime = 0.1f;
            ai.aimVectorMaxSpeed = 360f;
            // fullVision together with the unlimited Chase range means he always has a target to
            // pursue, wherever it is.
            ai.fullVision = true;
            ai.neverRetaliateFriendlies = true;
            //  close, he holds still; far, he chases
            var hold = masterPrefab.AddComponent<RoR2.CharacterAI.AISkillDriver>();
            // This driver is added first, so the AI checks it before Chase: inside 9 units he
            // stops and turns to aim; beyond that Chase takes over.
            hold.customName = "Hold Close";
            hold.skillSlot = SkillSlot.None;
            hold.requireSkillReady = false;
            hold.minDistance = 0f;
            hold.maxDistance = 9f;
            hold.moveTargetType = RoR2.CharacterAI.AISkillDriver.TargetType.CurrentEnemy;
            hold.movementType = RoR2.CharacterAI.AISkillDriver.MovementType.Stop;
            hold.aimType = RoR2.CharacterAI.AISkillDriver.AimType.AtMoveTarget;
            hold.moveInputScale = 1f;
            var chase = masterPrefab.AddComponent<RoR2.CharacterAI.AISkillDriver>();
            chase.customName = "Chase";
            chase.skillSlot = SkillSlot.None;
            chase.requireSkillReady = false;
            chase.minDistance = 0f;
            chase.maxDistance = float.PositiveInfinity;
            chase.moveTargetType = RoR2.CharacterAI.AISkillDriver.TargetType.CurrentEnemy;
            // Chase does not need line of sight, so walls do not stop the pursuit.
            chase.activationRequiresTargetLoS = false;
            chase.movementType = RoR2.CharacterAI.AISkillDriver.MovementType.ChaseMoveTarget;
            chase.aimType = RoR2.CharacterAI.AISkillDriver.AimType.AtMoveTarget;
            chase.moveInputScale = 1f;
        }
        static void AddStates()
        {
            // Every boss state is registered with the content pack so it can be networked; a state
            // missing from this list could not be used as a state type.
            foreach (var state in new[] { typeof(BossMain), typeof(BossEntrance), typeof(BossCombo), typeof(BossLeap), typeof(BossRest), typeof(BossAwaken), typeof(BossDeath), typeof(BossGiantRasengan), typeof(BossRasenShuriken), typeof(BossOdama), typeof(BossFrogCall), typeof(BossDoubleDive), typeof(BossStationHop), typeof(BossMeditate), typeof(BossMeditateBroken), typeof(BossClaws), typeof(BossArms), typeof(BossRampage), typeof(BossCannon), typeof(BossBijuu), typeof(BossFrogSong), typeof(BossSongBroken) })
                Content.AddEntityState(state);
        }
        static void OnGetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            // The cloak's bonuses apply only to this boss body, and only while the six-tails buff
            // is on.
            if (!IsBoss(sender) || !IsSixTails(sender)) return;
            args.armorAdd += SageBossValues.sixArmor;
            args.damageMultAdd += SageBossValues.sixDamage;
            args.moveSpeedMultAdd += SageBossValues.sixMoveSpeed;
        }
        static void OnServerDamageDealt(DamageReport report)
        {
            if (report != null && IsBoss(report.victimBody))
            {
                var brain = report.victimBody.GetComponent<SageBossBrain>();
                // Passes the attacker and the damage actually dealt to the brain, after all
                // reductions have been applied.
                if (brain) brain.OnHurt(report.attackerBody, report.damageDealt);
            }
        }
        /// <summary>
        /// Runs before the original damage handling and changes damageInfo in place. For example,
        /// with fullHealth 10000 and a sageBodyShare of 0.2, a 2500 blow qualifies, is halved to
        /// 1250 and takes him from 2 charges to 1, while a 1500 blow passes through unchanged.
        /// Nothing happens in six-tails form or when he has 0 charges.
        /// </summary>
        static void TakeDamageProcess(On.RoR2.HealthComponent.orig_TakeDamageProcess orig, HealthComponent self, DamageInfo damageInfo)
        {
            try
            {
                if (NetworkServer.active && self && self.alive && damageInfo != null && IsBoss(self.body) && !IsSixTails(self.body) && damageInfo.damage > self.fullHealth * SageBossValues.sageBodyShare && Charges(self.body) > 0)
                {
                    // The null-conditional makes state null when there is no Body machine, and a
                    // null state counts as not meditating.
                    var state = EntityStateMachine.FindByCustomName(self.gameObject, "Body")?.state;
                    //  outside meditation a heavy blow is halved and costs him a charge
                    if (state is BossMeditate == false)
                    {
                        damageInfo.damage *= SageBossValues.sageBodyCut;
                        SetCharges(self.body, Charges(self.body) - 1);
                        if (SageAssets.kumiteWaveEffect)
                            EffectManager.SpawnEffect(SageAssets.kumiteWaveEffect, new EffectData { origin = self.body.corePosition }, true);
                    }
                }
            }
            catch (Exception ex) { Log.Error($"the Sage rival's Sage Body: {ex}"); }
            // orig sits outside the try block, so the blow is still applied even if the check
            // above throws.
            orig(self, damageInfo);
        }
        static void AddTokens()
        {
            // These keys equal TOKEN plus a suffix, which is how the body and rival token fields
            // defined above find them.
            Modules.Language.Add("QUANENIA_NARUTOSAGE_BOSS_NAME", "Naruto Uzumaki");
            Modules.Language.Add("QUANENIA_NARUTOSAGE_BOSS_SUBTITLE", "Sage Mode");
            Modules.Language.Add("QUANENIA_NARUTOSAGE_BOSS_SIX_SUBTITLE", "Six-Tails Cloak");
            // Both Spanish locales get the same translations, and the name stays untranslated.
            foreach (var language in new[] { "es-419", "es-ES" })
            {
                Modules.Language.Add("QUANENIA_NARUTOSAGE_BOSS_NAME", "Naruto Uzumaki", language);
                Modules.Language.Add("QUANENIA_NARUTOSAGE_BOSS_SUBTITLE", "Modo Sabio", language);
                Modules.Language.Add("QUANENIA_NARUTOSAGE_BOSS_SIX_SUBTITLE", "Manto de Seis Colas", language);
            }
        }

        [ConCommand(commandName = "sgboss_pattern", flags = ConVarFlags.ExecuteOnServer, helpText = "Sage boss dev: sgboss_pattern <Giant|RasenShuriken|Odama|Frog|Dive|Meditate|Hop|Arms|Rampage|Cannon|Bijuu|Song> = the rival's next pattern, whatever its rules say")]
        static void CCPattern(ConCommandArgs args)
        {
            SageBossBrain.Pattern pattern;
            // Enum.TryParse is case-insensitive here. A missing or unknown argument prints the
            // valid enum names and leaves the forced pattern unchanged.
            if (args.Count == 0 || !Enum.TryParse(args[0], true, out pattern))
            {
                UnityEngine.Debug.Log($"[NarutoSage] sgboss_pattern <{string.Join("|", Enum.GetNames(typeof(SageBossBrain.Pattern)))}>");
                return;
            }
            // The forced pattern is stored in the brain's static forced field, so it applies to
            // whichever boss brain reads it next.
            SageBossBrain.forced = pattern;
            UnityEngine.Debug.Log($"[NarutoSage] the rival's next pattern: {pattern}");
        }

        [ConCommand(commandName = "sgboss_hurt", flags = ConVarFlags.ExecuteOnServer, helpText = "Sage boss dev: sgboss_hurt [share] = the rival takes that share of his health (0.1 by default) from the first player, as a blow (his first bar still can't kill him)")]
        static void CCHurt(ConCommandArgs args)
        {
            // The share is a fraction of full combined health, so 0.25 against 20000 gives a 5000
            // blow. The blow has no proc and bypasses both armor and block.
            float share = args.Count > 0 ? args.GetArgFloat(0) : 0.1f;
            // The damage is credited to the first player's body, or to no attacker if there is no
            // player or body.
            var user = PlayerCharacterMasterController.instances.Count > 0 ? PlayerCharacterMasterController.instances[0].master : null;
            var attacker = user && user.GetBody() ? user.GetBody().gameObject : null;
            // Iterates over a copy, so bodies that die and are removed during the loop don't
            // disturb the iteration.
            foreach (var body in new List<CharacterBody>(CharacterBody.readOnlyInstancesList))
            {
                if (IsBoss(body) && body.healthComponent && body.healthComponent.alive)
                {
                    body.healthComponent.TakeDamage(new DamageInfo
                    {
                        attacker = attacker, inflictor = attacker, damage = body.healthComponent.fullCombinedHealth * share,
                        position = body.corePosition, procCoefficient = 0, damageType = DamageType.BypassArmor | DamageType.BypassBlock
                    });
                    UnityEngine.Debug.Log($"[NarutoSage] the rival: {body.healthComponent.combinedHealth:0}/{body.healthComponent.fullCombinedHealth:0}, charges {Charges(body)}");
                }
            }
        }

        [ConCommand(commandName = "sgboss_charges", flags = ConVarFlags.ExecuteOnServer, helpText = "Sage boss dev: sgboss_charges <0-3> = the rival's natural energy")]
        static void CCCharges(ConCommandArgs args)
        {
            // With no argument he is refilled to the maximum. The log echoes the requested number
            // before SetCharges clamps it.
            int charges = args.Count > 0 ? args.GetArgInt(0) : SageBossValues.maxCharges;
            foreach (var body in CharacterBody.readOnlyInstancesList)
                if (IsBoss(body)) SetCharges(body, charges);
            UnityEngine.Debug.Log($"[NarutoSage] the rival's charges: {charges}");
        }

        /// <summary>
        /// Sets the boss's death payout on the server when it spawns, scaled by the run's
        /// difficulty.
        /// </summary>
        class Rewards : MonoBehaviour
        {
            const float cost = 800f;
            const float share = 0.2f;

            void Start()
            {
                var rewards = GetComponent<DeathRewards>();
                if (!NetworkServer.active || !rewards || !Run.instance) return;
                // 800 times 0.2 gives 160 per unit of difficulty, so a coefficient of 2.5 gives
                // 400. The cast truncates any fraction, and Max keeps the payout at 1 or more when
                // the coefficient is tiny.
                uint amount = (uint)Mathf.Max(1, cost * share * Run.instance.compensatedDifficultyCoefficient);
                rewards.goldReward = amount;
                // Gold and experience share the same amount.
                rewards.expReward = amount;
                rewards.bossDropTable = SageItems.dropTable;
            }
        }
    }
}
