/*
 * Sets up a playable survivor: fixed body stats, renderer materials, hitboxes, two entity state
 * machines, four skill slots, skins, AI, and two global event handlers. InitializeCharacter is the
 * only entry point and does everything in a set order. It runs base setup first, then scales the
 * model, then the content modules, then state machines, skills, skins and master, then extra body
 * components, and last the hooks. The damage handler runs only on the server. It passes hits to
 * the victim's and attacker's NaturalEnergy, Senjutsu and SageKizuna, which is how kumite hits
 * build energy and burst hits spend it.
 */
using NarutoSageMod.Modules;
using NarutoSageMod.Modules.Characters;
using NarutoSageMod.Survivors.NarutoSage.Bonds;
using NarutoSageMod.Survivors.NarutoSage.Components;
using NarutoSageMod.Survivors.NarutoSage.SkillStates;
using NarutoSageMod.Survivors.NarutoSage.SixTails;
using EntityStates;
using R2API;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage
{
    /// <summary>
    /// Every token below is built from SAGE_PREFIX. Renaming it means renaming every matching
    /// language token.
    /// </summary>
    public class NarutoSageSurvivor : SurvivorBase<NarutoSageSurvivor>
    {
        /// <summary>Token marker shared by every skill / passive token in this survivor.</summary>
        public const string SAGE_PREFIX = "QUANENIA_NARUTOSAGE_";

        public override string assetBundleName => "narutosagebundle";

        public override string bodyName => "NarutoSageBody";

        public override string masterName => "NarutoSageMonsterMaster";

        public override string modelPrefabName => "mdlNarutoSage";
        public override string displayPrefabName => "NarutoSageDisplay";

        public override string survivorTokenPrefix => SAGE_PREFIX;

        /// <summary>
        /// A new BodyInfo is built each time this property is read, and it loads the portrait from
        /// assetBundle, so it must not be read before assetBundle is set.
        /// </summary>
        public override BodyInfo bodyInfo => new BodyInfo
        {
            bodyName = bodyName,
            bodyNameToken = SAGE_PREFIX + "NAME",
            subtitleNameToken = SAGE_PREFIX + "SUBTITLE",

            characterPortrait = assetBundle.LoadAsset<Texture>("texNarutoSageIcon"),
            bodyColor = new Color(1f, 0.5f, 0.12f),

            sortPosition = 102f,

            crosshair = Asset.LoadCrosshair("SimpleDot"),
            podPrefab = null,

            maxHealth = 150f,
            healthRegen = 2.5f,
            armor = 20f,

            damage = 12f,

            moveSpeed = 7f,

            jumpCount = 2,
        };

        /// <summary>
        /// Builds a new array and loads ten materials on every read. The Sage and Six-Tails
        /// renderers all sit under one model object, and the SixTailsStripes child reuses the
        /// Six-Tails body material.
        /// </summary>
        public override CustomRendererInfo[] customRendererInfos => new CustomRendererInfo[]
        {
            new CustomRendererInfo { childName = "NarutoSageBody", material = Modules.Materials.LoadMaterial(assetBundle, "matNarutoSageBody") },
            new CustomRendererInfo { childName = "NarutoSageMantle", material = Modules.Materials.LoadMaterial(assetBundle, "matNarutoSageMantle") },
            new CustomRendererInfo { childName = "NarutoSageEyes", material = Modules.Materials.LoadMaterial(assetBundle, "matNarutoSageEyes") },
            new CustomRendererInfo { childName = "SixTailsBody", material = Modules.Materials.LoadMaterial(assetBundle, "matSixTailsBody") },
            new CustomRendererInfo { childName = "SixTailsEyes", material = Modules.Materials.LoadMaterial(assetBundle, "matSixTailsEyes") },
            new CustomRendererInfo { childName = "SixTailsSkull", material = Modules.Materials.LoadMaterial(assetBundle, "matSixTailsSkull") },
            new CustomRendererInfo { childName = "SixTailsStripes", material = Modules.Materials.LoadMaterial(assetBundle, "matSixTailsBody") },
            new CustomRendererInfo { childName = "NarutoSageSkinBody", material = Modules.Materials.LoadMaterial(assetBundle, "matNarutoSageSkinBody") },
            new CustomRendererInfo { childName = "NarutoSageSkinPoncho", material = Modules.Materials.LoadMaterial(assetBundle, "matNarutoSageSkinPoncho") },
            new CustomRendererInfo { childName = "NarutoSageSkinPonchoLining", material = Modules.Materials.LoadMaterial(assetBundle, "matNarutoSageSkinPonchoLining") },
        };

        public override UnlockableDef characterUnlockableDef => null;

        public override ItemDisplaysBase itemDisplays => null;

        public override AssetBundle assetBundle { get; protected set; }

        public override GameObject bodyPrefab { get; protected set; }
        public override CharacterBody prefabCharacterBody { get; protected set; }
        public override GameObject characterModelObject { get; protected set; }
        public override CharacterModel prefabCharacterModel { get; protected set; }
        public override GameObject displayPrefab { get; protected set; }

        /// <summary>
        /// Order matters throughout: each later step reads prefabs or content created by an earlier
        /// one.
        /// </summary>
        public override void InitializeCharacter()
        {
            // The lines below read characterModelObject and displayPrefab, so the base setup has
            // to run before them.
            base.InitializeCharacter();
            // Scaling here, before AdditionalBodySetup, matters: CreateHitboxTransform reads the
            // model's lossyScale later, so hitboxes come out in world units at the final scale.
            characterModelObject.transform.localScale = SageStaticValues.modelScale * Vector3.one;
            // The display prefab may be missing, so it is scaled only when present.
            if(displayPrefab)
            {
                displayPrefab.transform.localScale = SageStaticValues.modelScale * Vector3.one;
            }

            SageStates.Init();
            SageTokens.Init();
            Modules.StormVoice.Init(SageVoiceLines.resource, SageSfx.resource);
            SageAssets.Init(assetBundle);
            SageBuffs.Init(assetBundle);
            SixTailsTokens.Init();
            SixTailsContent.Init(assetBundle, bodyName);
            SageKizuna.Init(assetBundle);     // after SixTailsContent.Init

            // The state machines must exist before the skills, because the skill defs choose
            // "Body" or "Weapon" by name.
            InitializeEntityStateMachines();
            InitializeSkills();
            InitializeSkins();
            InitializeCharacterMaster();

            AdditionalBodySetup();

            // Hooks subscribe static handlers to global events. Running this a second time would
            // subscribe them twice.
            AddHooks();
        }

        private void AdditionalBodySetup()
        {
            AddHitboxes();
            // New bodies start in SageIntro instead of the default initial state.
            prefabCharacterBody.preferredInitialStateType = new SerializableEntityStateType(typeof(SageIntro));
            bodyPrefab.AddComponent<NaturalEnergy>();
            characterModelObject.AddComponent<ModelTilt>();

            bodyPrefab.AddComponent<NarutoSageMod.Forms.FormController>();
            TailPhysics.Setup(characterModelObject);
            // GetComponent is not null-checked, so the body prefab must already carry a
            // CharacterDeathBehavior.
            bodyPrefab.GetComponent<CharacterDeathBehavior>().deathState = new SerializableEntityStateType(typeof(EntityStates.Commando.DeathState));

            Modules.Ragdoll.Setup(characterModelObject);

            // Both the in-run body and the lobby display get the soundbank loader. A missing
            // display prefab is skipped.
            foreach (var g in new[] { bodyPrefab, displayPrefab })
            {
                if (!g) continue;
                g.AddComponent<RoR2.WwiseUtils.SoundbankLoader>().soundbankStrings
                    = SageSounds.soundbanks;
            }
            bodyPrefab.AddComponent<SageVoice>();
            if (displayPrefab) displayPrefab.AddComponent<SageLobbyVoice>(); // lobby barks
        }
        /// <summary>
        /// Builds four hitbox groups on the model. The two kumite boxes use factor 1.5 on the box
        /// size but only on the forward offset; the Six-Tails factor scales the whole offset. For
        /// example, KumiteHitbox ends up centered at (0, 1.1, 2.1) with size (3.9, 3.6, 4.2).
        /// </summary>
        public void AddHitboxes()
        {
            var kumiteScale = 1.5f;
            Modules.Prefabs.SetupHitBoxGroup(characterModelObject, "KumiteGroup",
                CreateHitboxTransform("KumiteHitbox", new Vector3(0f, 1.1f, 1.4f * kumiteScale), new Vector3(2.6f, 2.4f, 2.8f) * kumiteScale));
            Modules.Prefabs.SetupHitBoxGroup(characterModelObject, "KumiteWideGroup",
                CreateHitboxTransform("KumiteWideHitbox", new Vector3(0f, 1.2f, 1.5f * kumiteScale), new Vector3(3.8f, 3.2f, 3.2f) * kumiteScale));
            // 23/26 ≈ 0.885, so SixClawHitbox gets its center at about (0, 0.88, 1.68) and its
            // size at about (3.01, 2.30, 3.36).
            var sixTailsScale = 23f / 26f;       // Six-Tails hitboxes are scaled down
            Modules.Prefabs.SetupHitBoxGroup(characterModelObject, "SixClawGroup",
                CreateHitboxTransform("SixClawHitbox", new Vector3(0f, 1.0f, 1.9f) * sixTailsScale, new Vector3(3.4f, 2.6f, 3.8f) * sixTailsScale));
            Modules.Prefabs.SetupHitBoxGroup(characterModelObject, "SixChargeGroup",
                CreateHitboxTransform("SixChargeHitbox", new Vector3(0f, 1.0f, 0.8f) * sixTailsScale, new Vector3(3.6f, 2.6f, 4.2f) * sixTailsScale));
        }
        /// <summary>
        /// Positions and sizes are given in world units. Dividing each axis by the parent's
        /// lossyScale cancels the model scale set in InitializeCharacter. For example, with a
        /// uniform model scale of 2, a 3.9-wide box gets localScale 1.95 and still spans 3.9 in the
        /// world.
        /// </summary>
        private Transform CreateHitboxTransform(string name, Vector3 localPosition, Vector3 size)
        {
            var parent = characterModelObject.transform;
            var t = new GameObject(name).transform;
            // Passing false keeps the new transform's local values as set, instead of keeping its
            // world pose.
            t.SetParent(parent, false);
            var s = parent.lossyScale;
            t.localPosition = new Vector3(localPosition.x / s.x, localPosition.y / s.y, localPosition.z / s.z);
            t.localScale = new Vector3(size.x / s.x, size.y / s.y, size.z / s.z);
            return t;
        }
        public override void InitializeEntityStateMachines()
        {
            // Removes any state machines already on the prefab, so only "Body" and "Weapon"
            // remain. Skill defs below refer to these two names as strings.
            Modules.Prefabs.ClearEntityStateMachines(bodyPrefab);
            Modules.Prefabs.AddMainEntityStateMachine(bodyPrefab, "Body", typeof(SageMain), typeof(SpawnTeleporterState));
            Modules.Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon");
        }

        public override void InitializeSkills()
        {
            // Existing GenericSkills are cleared first, so each slot is created exactly once by
            // the methods that follow.
            Modules.Skills.ClearGenericSkills(bodyPrefab);
            AddPassiveSkill();
            AddPrimarySkills();
            AddSecondarySkills();
            AddUtilitySkills();
            AddSpecialSkills();
        }

        private void AddPassiveSkill()
        {
            bodyPrefab.GetComponent<SkillLocator>().passiveSkill = new SkillLocator.PassiveSkill
            {
                enabled = true,
                skillNameToken = SAGE_PREFIX + "PASSIVE_NAME",
                skillDescriptionToken = SAGE_PREFIX + "PASSIVE_DESCRIPTION",
                icon = assetBundle.LoadAsset<Sprite>("texNarutoSagePassiveIcon")
            };
        }

        private void AddPrimarySkills()
        {
            // Each slot gets its GenericSkill and family before any def is added to it.
            Modules.Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Primary, false);

            // Four-step kumite combo.
            SteppedSkillDef primarySkillDef = Modules.Skills.CreateSkillDef<SlotSteppedSkillDef>(new SkillDefInfo
            (
                "NarutoSageFrogKumite"
                ,
                SAGE_PREFIX + "PRIMARY_KUMITE_NAME"
                ,
                SAGE_PREFIX + "PRIMARY_KUMITE_DESCRIPTION"
                ,
                assetBundle.LoadAsset<Sprite>("texNarutoSagePrimaryIcon"),
                new SerializableEntityStateType(typeof(SagePrimary)),
                "Weapon",
                true
            ));
            // A SteppedSkillDef cycles through its steps; if it isn't used again within the grace
            // time, it starts over at the first step.
            primarySkillDef.stepCount = 4;
            primarySkillDef.stepGraceDuration = 0.6f;

            Modules.Skills.AddPrimarySkills(bodyPrefab, primarySkillDef);
        }

        private void AddSecondarySkills()
        {
            // The secondary runs on the "Body" machine, so while it is active it takes the place
            // of the body's main state. The primary uses "Weapon".
            Modules.Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Secondary, false);

            SkillDef secondarySkillDef = Modules.Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "NarutoSageBigBallRasengan",
                skillNameToken = SAGE_PREFIX + "SECONDARY_RASENGAN_NAME",
                skillDescriptionToken = SAGE_PREFIX + "SECONDARY_RASENGAN_DESCRIPTION",
                skillIcon = assetBundle.LoadAsset<Sprite>("texNarutoSageSecondaryIcon"),

                activationState = new SerializableEntityStateType(typeof(BigBallRasenganCharge)),
                activationStateMachineName = "Body",
                interruptPriority = InterruptPriority.Skill,

                baseRechargeInterval = SageStaticValues.rasenganCooldown,
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,

                resetCooldownTimerOnUse = false,
                fullRestockOnAssign = true,
                dontAllowPastMaxStocks = false,
                mustKeyPress = true,
                beginSkillCooldownOnSkillEnd = false,
                isCombatSkill = true,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = true,
                forceSprintDuringState = false
            });

            // Only one secondary variant exists, so this family has no unlockables.
            Modules.Skills.AddSecondarySkills(bodyPrefab, secondarySkillDef);
        }

        private void AddUtilitySkills()
        {
            // The two utility skills run on "Body" at PrioritySkill. Frog Call is marked a combat
            // skill and Clone Catapult is not.
            Modules.Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Utility, false);

            SkillDef cloneCatapultDef = Modules.Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "NarutoSageCloneCatapult",
                skillNameToken = SAGE_PREFIX + "UTILITY_CATAPULT_NAME",
                skillDescriptionToken = SAGE_PREFIX + "UTILITY_CATAPULT_DESCRIPTION",
                skillIcon = assetBundle.LoadAsset<Sprite>("texNarutoSageUtilityIcon"),

                activationState = new SerializableEntityStateType(typeof(CloneCatapult)),
                activationStateMachineName = "Body",
                interruptPriority = InterruptPriority.PrioritySkill,

                baseRechargeInterval = SageStaticValues.catapultCooldown,
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,

                resetCooldownTimerOnUse = false,
                fullRestockOnAssign = true,
                dontAllowPastMaxStocks = false,
                mustKeyPress = true,
                beginSkillCooldownOnSkillEnd = false,
                isCombatSkill = false,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false,
                forceSprintDuringState = false
            });

            SkillDef frogCallDef = Modules.Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "NarutoSageFrogCall",
                skillNameToken = SAGE_PREFIX + "UTILITY_FROGCALL_NAME",
                skillDescriptionToken = SAGE_PREFIX + "UTILITY_FROGCALL_DESCRIPTION",
                skillIcon = assetBundle.LoadAsset<Sprite>("texNarutoSageFrogCallIcon"),
                activationState = new SerializableEntityStateType(typeof(FrogCall)),
                activationStateMachineName = "Body",
                interruptPriority = InterruptPriority.PrioritySkill,
                baseRechargeInterval = SageStaticValues.frogCallCooldown,
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                resetCooldownTimerOnUse = false,
                fullRestockOnAssign = true,
                dontAllowPastMaxStocks = false,
                mustKeyPress = true,
                beginSkillCooldownOnSkillEnd = false,
                isCombatSkill = true,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false,
                forceSprintDuringState = false
            });

            // Order sets the variants: Clone Catapult is the default, and Frog Call is the second
            // entry.
            Modules.Skills.AddUtilitySkills(bodyPrefab, cloneCatapultDef, frogCallDef);

            // The second variant is locked behind its unlockable.
            Modules.Skills.AddUnlockablesToFamily(bodyPrefab.GetComponent<SkillLocator>().utility.skillFamily,
                                          null, UnlockablesOfAlternatives().Item2);
        }

        private void AddSpecialSkills()
        {
            // Fields left unset in these two defs keep SkillDefInfo's defaults.
            Modules.Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Special, false);

            SkillDef specialDef1 = Modules.Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "NarutoSageRasenShuriken",
                skillNameToken = SAGE_PREFIX + "SPECIAL_RASENSHURIKEN_NAME",
                skillDescriptionToken = SAGE_PREFIX + "SPECIAL_RASENSHURIKEN_DESCRIPTION",
                skillIcon = assetBundle.LoadAsset<Sprite>("texNarutoSageSpecialIcon"),

                activationState = new SerializableEntityStateType(typeof(RasenShurikenCharge)),
                activationStateMachineName = "Body",
                interruptPriority = InterruptPriority.PrioritySkill,

                baseRechargeInterval = SageStaticValues.rasenShurikenCooldown,
                baseMaxStock = 1,

                isCombatSkill = true,
                mustKeyPress = true,
                cancelSprintingOnActivation = true,
            });

            // Odama runs on "Weapon" rather than "Body", so it does not replace the body's main
            // state the way Rasen Shuriken does.
            SkillDef specialDef2 = Modules.Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "NarutoSageOdamaRasengan",
                skillNameToken = SAGE_PREFIX + "SPECIAL_ODAMA_NAME",
                skillDescriptionToken = SAGE_PREFIX + "SPECIAL_ODAMA_DESCRIPTION",
                skillIcon = assetBundle.LoadAsset<Sprite>("texNarutoSageOdamaIcon"),

                activationState = new SerializableEntityStateType(typeof(OdamaRasenganCharge)),
                activationStateMachineName = "Weapon",
                interruptPriority = InterruptPriority.PrioritySkill,

                baseRechargeInterval = SageStaticValues.odamaCooldown,
                baseMaxStock = 1,

                isCombatSkill = true,
                mustKeyPress = true,
                cancelSprintingOnActivation = true,
            });

            Modules.Skills.AddSpecialSkills(bodyPrefab, specialDef1, specialDef2);

            // Item1 is the Odama unlock, so only the second special variant needs it.
            Modules.Skills.AddUnlockablesToFamily(bodyPrefab.GetComponent<SkillLocator>().special.skillFamily,
                                          null, UnlockablesOfAlternatives().Item1);
        }

        /// <summary>
        /// Creates both unlock defs at most once, guarded by whether odama is already set. Utility
        /// and special share the result. AddUtilitySkills calls this first, so the creation happens
        /// there. The reward icons reuse the skills' own icons.
        /// </summary>
        private (UnlockableDef, UnlockableDef) UnlockablesOfAlternatives()
        {
            if (!SageSkillUnlocks.odama)
                SageSkillUnlocks.Init(
                    assetBundle.LoadAsset<Sprite>("texNarutoSageOdamaIcon"),
                    assetBundle.LoadAsset<Sprite>("texNarutoSageFrogCallIcon"));          // reward icons
            return (SageSkillUnlocks.odama, SageSkillUnlocks.frogCall);
        }

        public override void InitializeSkins()
        {
            SageSkins.Init(prefabCharacterModel, displayPrefab, assetBundle.LoadAsset<Sprite>("texMainSkin"));
        }
        public override void InitializeCharacterMaster()
        {
            SageAI.Init(bodyPrefab, masterName);
        }

        /// <summary>
        /// SixTailsContent.AddHooks runs after SixTailsContent.Init in InitializeCharacter.
        /// </summary>
        private void AddHooks()
        {
            RecalculateStatsAPI.GetStatCoefficients += RecalculateStatsAPI_GetStatCoefficients;
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
            SageEnergyHud.Init();
            Senjutsu.Init();
            SixTailsContent.AddHooks();
        }

        private static void RecalculateStatsAPI_GetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            // HasBuff only checks whether the buff is present, so stacks of slowedBuff do not add
            // more slow.
            if (sender.HasBuff(SageBuffs.slowedBuff))
                args.moveSpeedReductionMultAdd += SageStaticValues.kumiteMoveSlow;
        }

        /// <summary>
        /// Damage flow: notify the victim's NaturalEnergy. Then, for a Sage attacker hitting
        /// someone else, report the hit to SageKizuna. A burst hit spends energy and stops there.
        /// Otherwise only primary hits with a proc coefficient go on to gain energy, count as
        /// kumite, and maybe apply finisher knockback.
        /// </summary>
        private static void OnServerDamageDealt(DamageReport report)
        {
            // The victim's NaturalEnergy is told about every damage event, whoever the attacker
            // is.
            if (!NetworkServer.active || report == null || !report.victimBody) return;
            var nat = report.victimBody.GetComponent<NaturalEnergy>();
            if (nat) nat.OnDamaged();

            var info = report.damageInfo;
            var attackerNat = report.attackerBody ? report.attackerBody.GetComponent<NaturalEnergy>() : null;
            // The rest needs an attacker with NaturalEnergy that is not hurting itself.
            if (!attackerNat || report.attackerBody == report.victimBody || info == null) return;
            SageKizuna.OnHit(report);

            if (Senjutsu.IsBurst(info))
            {
                // The flag tells Senjutsu whether the burst came from the special slot. Bursts
                // never gain energy or count as kumite hits.
                Senjutsu.Spend(report.attackerBody, (info.damageType.damageSource & DamageSource.Special) != 0);
                return;
            }

            // Hits with no proc coefficient, or from a non-primary source, stop here.
            if (info.procCoefficient <= 0f || (info.damageType.damageSource & DamageSource.Primary) == 0) return;

            // OnBlowLanded is evaluated first, so it runs for every hit that gets this far, even
            // when the later conditions block the gain. An empty proc chain mask leaves out
            // proc-chain hits. Energy gained is the proc coefficient times GatherRate; for
            // example, 1.0 × 1.5 adds 1.5.
            if (attackerNat.OnBlowLanded()
                && info.procChainMask.Equals(default)
                && !SixTailsContent.IsTransformed(report.attackerBody))
                Senjutsu.Add(report.attackerBody, info.procCoefficient * SageKizuna.GatherRate(report.attackerBody));
            // Called for every primary hit that passed the checks above, whether or not energy was
            // gained.
            SageKizuna.KumiteLanded(report);

            // A killing blow with the down force throws the body three times as hard.
            if (!report.victim.alive && Mathf.Abs(info.force.magnitude - SageStaticValues.kumiteFinisherForce) < 1f)
                report.victim.TakeDamageForce(info.force.normalized * SageStaticValues.kumiteFinisherKillForce, true, false);
        }
    }
}
