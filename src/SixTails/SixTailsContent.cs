/*
 * Builds and registers the Six-Tails transformation. Init loads buffs, network sounds, effects,
 * projectiles and skill defs from the asset bundle, then packs them into a FormDefinition handed
 * to FormController. The definition's callbacks here toggle stun immunity, cash in leftover gauge
 * and switch tail physics. AddHooks wires game events so hits dealt, hits taken and kills fill the
 * fury gauge, while transformed bodies gain armor and speed and ignore knockback. The hooks read
 * formBuff and definition, which only Init assigns. The bijuudama helpers grow orb size, blast
 * radius and damage linearly with the pour count and pick the matching prebuilt projectile.
 */
using BepInEx.Configuration;
using EntityStates;
using NarutoSageMod.Forms;
using NarutoSageMod.Modules;
using NarutoSageMod.Survivors.NarutoSage.Components;
using R2API;
using RoR2;
using RoR2.Skills;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.SixTails {
    public static class SixTailsContent {

        /// <summary>
        /// The instance given to FormController. IsHim compares against this exact reference, so
        /// only bodies registered to it earn fury here.
        /// </summary>
        public static FormDefinition definition;

        /// <summary>
        /// formBuff marks a transformed body and is what IsTransformed checks. furyBuff is handed
        /// over as the definition's gaugeBuff. Both are hidden from the buff bar.
        /// </summary>
        public static BuffDef formBuff, furyBuff;

        /// <summary>
        /// claws is stepped so the primary cycles through a combo. The other three are plain
        /// SkillDefs named as the form's secondary, utility and special.
        /// </summary>
        public static SteppedSkillDef claws;
        public static SkillDef cannon, rampage, bijuudama;

        public static GameObject roarEffect;
        public static GameObject swingEffect;
        public static GameObject clawHitEffect;
        public static GameObject slamEffect;
        public static GameObject cannonBlastEffect;
        public static GameObject muzzleEffect;
        public static GameObject bijuudamaBlastEffect;
        public static GameObject steamEffect;
        public static GameObject auraPrefab;
        public static GameObject rampageTrailPrefab;
        public static GameObject bijuudamaOrbPrefab;

        /// <summary>
        /// cannonAirProjectile is the bigger variant, with a larger look, a larger collider and the
        /// cannonAirRadius blast. bijuudamaProjectiles holds one prebuilt projectile per pour
        /// count, indexed by that count.
        /// </summary>
        public static GameObject cannonProjectile;
        public static GameObject cannonAirProjectile;
        public static GameObject[] bijuudamaProjectiles;

        /// <summary>
        /// Built once in Init from the SixTailsSounds properties, so they keep whatever event name
        /// those properties returned at that moment.
        /// </summary>
        public static NetworkSounds clawHitSound;
        public static NetworkSounds slamSound;

        public static ConfigEntry<KeyboardShortcut> key;

        /// <summary>
        /// Set first thing in Init, before any loader runs; LoadPrefab, LoadEffect and the skill
        /// icons all read from it.
        /// </summary>
        private static AssetBundle bundle;

        public static void Init(AssetBundle assetBundle, string bodyName) {
            bundle = assetBundle;
            // X is the default binding. The definition stores the entry object itself, not a
            // copied value.
            key = Config.BindAndOptions("Six-Tails", "Form key", new KeyboardShortcut(KeyCode.X), "The key that turns Sage Naruto into the Six-Tails once his fury gauge holds a quarter, and back again");

            // One color is shared by both buffs and the definition's color field.
            Color color = new Color(1f, 0.2f, 0.07f);
            formBuff = Content.CreateAndAddBuff("NarutoSageSixTails", assetBundle.LoadAsset<Sprite>("texSixTailsTransformIcon"), color, false, false);
            formBuff.isHidden = true;
            furyBuff = Content.CreateAndAddBuff("NarutoSageFury", null, color);
            furyBuff.isHidden = true;

            clawHitSound = Content.CreateAndAddNetworkSounds(SixTailsSounds.clawHit);
            slamSound = Content.CreateAndAddNetworkSounds(SixTailsSounds.slam);

            // Order matters. BlastProjectile takes cannonBlastEffect and bijuudamaOrbPrefab, so
            // effects are made before projectiles. The definition copies claws, cannon, rampage,
            // bijuudama and auraPrefab when it is built, so those must exist first or it holds
            // null.
            CreateEffects();
            CreateProjectiles();
            CreateSkills();
            AddStates();

            // skinRenderers, the enter and exit factories and the server callbacks are all
            // delegates. Each transformation therefore builds a fresh SixTailsRoar or
            // SixTailsRevert and looks up the body's worn skin at call time.
            definition = new FormDefinition {
                bodyName = bodyName,
                formBuff = formBuff,
                gaugeBuff = furyBuff,
                gaugeMax = SixTailsStaticValues.gaugeMax,
                enterThreshold = SixTailsStaticValues.enterThreshold,
                drainPerSecond = SixTailsStaticValues.drainPerSecond,
                key = key,

                primary = claws,
                secondary = cannon,
                utility = rampage,
                special = bijuudama,

                formRenderers = new[] { "SixTailsBody", "SixTailsEyes", "SixTailsSkull", "SixTailsStripes" },
                normalRenderers = SageSkins.all,
                skinRenderers = (body) => SageSkins.Worn(body),
                animatorParameter = "SixTails",
                modelScale = SixTailsStaticValues.modelScale,
                cameraPosition = new Vector3(0f, 0.3f, -13f),
                cameraPivotOffset = 1.3f,

                auraPrefab = auraPrefab,
                auraChild = "Chest",

                nameToken = "QUANENIA_NARUTOSAGE_SIXTAILS_NAME",
                descriptionToken = "QUANENIA_NARUTOSAGE_SIXTAILS_DESCRIPTION",
                icon = assetBundle.LoadAsset<Sprite>("texSixTailsTransformIcon"),
                color = color,

                enterState = () => new SixTailsRoar(),
                exitState = () => new SixTailsRevert(),
                onServerEnter = OnServerEnter,
                onServerExit = OnServerExit,
                onServerLeftover = OnServerLeftover,
                onVisuals = OnVisuals
            };
            FormController.Register(definition);
            FormMastery.Init();
        }

        /// <summary>
        /// Subscribes the fury, stat and knockback handlers. Both TakeDamageForce overloads are
        /// hooked, so neither force path reaches a transformed body.
        /// </summary>
        public static void AddHooks() {
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
            GlobalEventManager.onCharacterDeathGlobal += OnCharacterDeath;
            RecalculateStatsAPI.GetStatCoefficients += OnGetStatCoefficients;
            On.RoR2.HealthComponent.TakeDamageForce_DamageInfo_bool_bool += TakeDamageForce;
            On.RoR2.HealthComponent.TakeDamageForce_Vector3_bool_bool += TakeDamageForce;

            FormHud.Init();
            FormMastery.AddHooks();

            // The meter and hit stop accept any body FormController has a definition for, not just
            // this form's users.
            DamageMeter.Init("Sage Naruto", body => FormController.DefinitionOf(body) != null);
            // Senjutsu bursts get their own lines in the meter, and the stage note
            // carries the Senjutsu report.
            DamageMeter.tag = info => Senjutsu.IsBurst(info) ? (info.damageType.damageSource.HasFlag(DamageSource.Special) ? "Senjutsu Special" : "Senjutsu M2") : null;
            DamageMeter.stageNote = SenjutsuStats.Report;

            HitStop.Init(body => FormController.DefinitionOf(body) != null);
        }

        /// <summary>
        /// Checks both the body and formBuff for null, so it answers false before Init has created
        /// the buff.
        /// </summary>
        public static bool IsTransformed(CharacterBody body) {
            return body && formBuff && body.HasBuff(formBuff);
        }

        /// <summary>
        /// True only when the body's registered definition is this one, so bodies tied to another
        /// form never feed this gauge.
        /// </summary>
        private static bool IsHim(CharacterBody body) {
            return body && FormController.DefinitionOf(body) == definition;
        }

        /// <summary>
        /// Runs on the server when the form starts; OnServerExit later switches both flags back on.
        /// </summary>
        private static void OnServerEnter(CharacterBody body) {
            // the form can't be stunned or flinched
            SetStateOnHurt setStateOnHurt = body.GetComponent<SetStateOnHurt>();
            if (setStateOnHurt) {
                setStateOnHurt.canBeStunned = false;
                setStateOnHurt.canBeHitStunned = false;
            }
        }

        /// <summary>
        /// Sets both stun flags to true whatever they were before the form began.
        /// </summary>
        private static void OnServerExit(CharacterBody body) {
            SetStateOnHurt setStateOnHurt = body.GetComponent<SetStateOnHurt>();
            if (setStateOnHurt) {
                setStateOnHurt.canBeStunned = true;
                setStateOnHurt.canBeHitStunned = true;
            }
            // a gauge run dry while he still lives breaks the Natural Energy
            FormGauge gauge = FormGauge.Of(body);
            // Comparing against 0.01 rather than 0 tolerates float residue from draining. The
            // alive check keeps a dead body's exit from triggering the break.
            if (gauge && gauge.value <= 0.01f && body.healthComponent && body.healthComponent.alive) {
                NaturalEnergy.Break(body);
            }
        }

        /// <summary>
        /// The gauge remainder is multiplied by 100 before the per-percent rate. With left = 0.25,
        /// this adds 25 × leftoverSenjutsuPerPercent Senjutsu.
        /// </summary>
        private static void OnServerLeftover(CharacterBody body, float left) {
            // the leftover gauge is cashed in as Senjutsu at half its worth
            Senjutsu.Add(body, left * 100f * SixTailsStaticValues.leftoverSenjutsuPerPercent);
        }

        /// <summary>
        /// Tail physics follows the form on and off. Steam only appears when turning off on a
        /// living body, and the false argument keeps the spawn local instead of sending it to other
        /// clients.
        /// </summary>
        private static void OnVisuals(CharacterBody body, Transform model, bool on) {
            TailPhysics.SetEnabled(model, on);
            if (!on && steamEffect && body && body.healthComponent && body.healthComponent.alive) {
                EffectManager.SpawnEffect(steamEffect, new EffectData {
                    origin = body.corePosition
                }, false);
            }
        }

        /// <summary>
        /// Runs on every stat recalculation; untransformed bodies pass through untouched.
        /// moveSpeedMultAdd adds to the speed multiplier, so a bonus of 0.3 would mean +30% speed.
        /// </summary>
        private static void OnGetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args) {
            if (!IsTransformed(sender)) return;

            // toughened hide
            args.armorAdd += SixTailsStaticValues.armorBonus;
            // faster on foot
            args.moveSpeedMultAdd += SixTailsStaticValues.moveSpeedBonus;
        }

        /// <summary>
        /// Returning before orig drops the whole force application, both the push and any
        /// air-control change it would bring.
        /// </summary>
        private static void TakeDamageForce(On.RoR2.HealthComponent.orig_TakeDamageForce_DamageInfo_bool_bool orig, HealthComponent self, DamageInfo damageInfo, bool alwaysApply, bool disableAirControlUntilCollision) {
            if (self && IsTransformed(self.body)) return; // no knockback while transformed
            orig(self, damageInfo, alwaysApply, disableAirControlUntilCollision);
        }

        /// <summary>
        /// The same early return for force given as a raw vector.
        /// </summary>
        private static void TakeDamageForce(On.RoR2.HealthComponent.orig_TakeDamageForce_Vector3_bool_bool orig, HealthComponent self, Vector3 force, bool alwaysApply, bool disableAirControlUntilCollision) {
            if (self && IsTransformed(self.body)) return;
            orig(self, force, alwaysApply, disableAirControlUntilCollision);
        }

        // Fury for landing hits and for taking them.
        private static void OnServerDamageDealt(DamageReport report) {
            // Server only. The attacker gains furyPerHit scaled by the hit's proc coefficient, and
            // only while untransformed and not hurting itself; a 0.5-proc hit adds half. The
            // victim gains the damage as a percent of full combined health: 40 damage against 400
            // adds 10. The victim branch also runs while transformed.
            if (!NetworkServer.active || report == null) return;
            CharacterBody attacker = report.attackerBody, victim = report.victimBody;
            if (IsHim(attacker) && attacker != victim && !IsTransformed(attacker) && report.damageInfo != null) {
                FormGauge.Add(attacker, SixTailsStaticValues.furyPerHit * report.damageInfo.procCoefficient);
            }
            // The fullCombinedHealth check keeps the percentage from dividing by zero.
            if (IsHim(victim) && victim.healthComponent && victim.healthComponent.fullCombinedHealth > 0f && report.damageDealt > 0f) {
                FormGauge.Add(victim, 100f * report.damageDealt / victim.healthComponent.fullCombinedHealth);
            }
        }

        private static void OnCharacterDeath(DamageReport report) {
            // Kills count whether or not the attacker is transformed.
            if (!NetworkServer.active || report == null || !IsHim(report.attackerBody)) return;
            CharacterBody victim = report.victimBody;
            // Boss or champion status is tested before elite, so an elite boss pays
            // furyPerBossKill. A missing victim falls through to furyPerKill.
            float fury = victim && (victim.isChampion || victim.isBoss) ? SixTailsStaticValues.furyPerBossKill : victim && victim.isElite ? SixTailsStaticValues.furyPerEliteKill : SixTailsStaticValues.furyPerKill;
            FormGauge.Add(report.attackerBody, fury);
        }

        private static void CreateSkills() {
            string prefix = "QUANENIA_NARUTOSAGE_";

            claws = Skills.CreateSkillDef<SlotSteppedSkillDef>(new SkillDefInfo("NarutoSageSixTailsClaws",
                prefix + "SIXTAILS_CLAWS_NAME",
                prefix + "SIXTAILS_CLAWS_DESCRIPTION",
                bundle.LoadAsset<Sprite>("texSixTailsClawsIcon"),
                new SerializableEntityStateType(typeof(SixTailsPrimary)),
                "Weapon",
                true));
            // Three steps per combo; the step index survives 0.6 s between uses before going back
            // to the first.
            claws.stepCount = 3;
            claws.stepGraceDuration = 0.6f;

            // mustKeyPress false lets a held key fire again whenever the cannon's stock recharges.
            // Rampage and bijuudama below need a fresh press.
            cannon = Skills.CreateSkillDef(new SkillDefInfo {
                skillName = "NarutoSageSixTailsCannon",
                skillNameToken = prefix + "SIXTAILS_CANNON_NAME",
                skillDescriptionToken = prefix + "SIXTAILS_CANNON_DESCRIPTION",
                skillIcon = bundle.LoadAsset<Sprite>("texSixTailsCannonIcon"),
                activationState = new SerializableEntityStateType(typeof(SixTailsCannon)),
                activationStateMachineName = "Body",
                interruptPriority = InterruptPriority.Skill,

                baseRechargeInterval = SixTailsStaticValues.cannonCooldown,
                baseMaxStock = 1,

                isCombatSkill = true,
                mustKeyPress = false,
                cancelSprintingOnActivation = true
            });

            // Unlike cannon and bijuudama, rampage leaves sprinting on when activated.
            rampage = Skills.CreateSkillDef(new SkillDefInfo {
                skillName = "NarutoSageSixTailsRampage",
                skillNameToken = prefix + "SIXTAILS_RAMPAGE_NAME",
                skillDescriptionToken = prefix + "SIXTAILS_RAMPAGE_DESCRIPTION",
                skillIcon = bundle.LoadAsset<Sprite>("texSixTailsChargeIcon"),
                activationState = new SerializableEntityStateType(typeof(SixTailsRampage)),
                activationStateMachineName = "Body",
                interruptPriority = InterruptPriority.PrioritySkill,

                baseRechargeInterval = SixTailsStaticValues.rampageCooldown,
                baseMaxStock = 1,

                isCombatSkill = true,
                mustKeyPress = true,
                cancelSprintingOnActivation = false
            });

            // Activation enters the charge state; SixBijuudamaFire is never named as an activation
            // state here.
            bijuudama = Skills.CreateSkillDef(new SkillDefInfo {
                skillName = "NarutoSageSixTailsBijuudama",
                skillNameToken = prefix + "SIXTAILS_BIJUUDAMA_NAME",
                skillDescriptionToken = prefix + "SIXTAILS_BIJUUDAMA_DESCRIPTION",
                skillIcon = bundle.LoadAsset<Sprite>("texSixTailsBijuudamaIcon"),
                activationState = new SerializableEntityStateType(typeof(SixBijuudamaCharge)),
                activationStateMachineName = "Body",
                interruptPriority = InterruptPriority.PrioritySkill,

                baseRechargeInterval = SixTailsStaticValues.bijuudamaCooldown,
                baseMaxStock = 1,

                isCombatSkill = true,
                mustKeyPress = true,
                cancelSprintingOnActivation = true
            });
        }

        /// <summary>
        /// Registers the form's entity state types with the content, including the claw and fire
        /// states that no skill def here names.
        /// </summary>
        private static void AddStates() {
            Content.AddEntityState(typeof(SixTailsRoar));
            Content.AddEntityState(typeof(SixTailsRevert));
            Content.AddEntityState(typeof(SixTailsPrimary));
            Content.AddEntityState(typeof(SixClaws));
            Content.AddEntityState(typeof(SixAirClaw));
            Content.AddEntityState(typeof(SixDiveClaw));
            Content.AddEntityState(typeof(SixTailsCannon));
            Content.AddEntityState(typeof(SixTailsRampage));
            Content.AddEntityState(typeof(SixBijuudamaCharge));
            Content.AddEntityState(typeof(SixBijuudamaFire));
        }

        /// <summary>
        /// The four scaled effects honor EffectData.scale, so a caller passing a radius sizes them
        /// to it, and they are kept out of pooling. The next three only get a lifetime, and
        /// swingEffect keeps whatever its prefab has.
        /// </summary>
        private static void CreateEffects() {
            roarEffect = LoadScaledEffect("SixRoarBurst", 2f, "");
            slamEffect = LoadScaledEffect("SixSlam", 2f, "");
            cannonBlastEffect = LoadScaledEffect("SixCannonBlast", 2f, SixTailsSounds.cannonExplode);
            bijuudamaBlastEffect = LoadScaledEffect("SixBijuudamaBlast", 3f, SixTailsSounds.bijuudamaBlast);

            clawHitEffect = LoadEffect("SixClawHit", 1f, false);
            muzzleEffect = LoadEffect("SixMuzzle", 1f, true);
            steamEffect = LoadEffect("SixSteam", 2f, false);
            swingEffect = Asset.LoadEffect(bundle, "SixSwingEffect", true);

            auraPrefab = LoadPrefab("SixAura");
            rampageTrailPrefab = LoadPrefab("SixChargeTrail");
            bijuudamaOrbPrefab = LoadPrefab("SixBijuudamaOrb");
        }

        /// <summary>
        /// A missing asset is logged with the bundle's name and null is returned. CreateProjectiles
        /// checks for that null.
        /// </summary>
        private static GameObject LoadPrefab(string name) {
            GameObject prefab = bundle.LoadAsset<GameObject>(name);
            if (!prefab) Log.ErrorAssetBundle(name, bundle.name);
            return prefab;
        }

        /// <summary>
        /// Same as Asset.LoadEffect but overrides the DestroyOnTimer duration, in seconds.
        /// </summary>
        private static GameObject LoadEffect(string name, float lifetime, bool parentToTransform) {
            GameObject effect = Asset.LoadEffect(bundle, name, parentToTransform);
            if (effect) effect.GetComponent<DestroyOnTimer>().duration = lifetime;
            return effect;
        }

        /// <summary>
        /// Takes a sound event instead of the parenting flag, and also turns on applyScale and
        /// disables pooling.
        /// </summary>
        private static GameObject LoadScaledEffect(string name, float lifetime, string sound) {
            GameObject effect = Asset.LoadEffect(bundle, name, sound);
            if (effect) {
                effect.GetComponent<EffectComponent>().applyScale = true;
                effect.GetComponent<DestroyOnTimer>().duration = lifetime;
                effect.GetComponent<VFXAttributes>().DoNotPool = true;
            }
            return effect;
        }

        // impact-fused fireballs, cannon-scale blasts
        private static void CreateProjectiles() {
            // The Lemurian big fireball is the template for every projectile here. It is loaded
            // synchronously so the clones can be built right away.
            GameObject fireball = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<GameObject>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_LemurianBruiser.LemurianBigFireball_prefab).WaitForCompletion();
            GameObject sphere = LoadPrefab("SixCannonBall");
            // If any template is missing, nothing is built and the projectile fields stay null;
            // BijuudamaProjectile then answers null.
            if (!fireball || !sphere || !bijuudamaOrbPrefab) {
                Log.Error("the Six-Tails' projectiles couldn't be made");
                return;
            }

            // Both cannon shots share speed, blast effect and homing. They differ in look scale,
            // collider and blast radius.
            cannonProjectile = BlastProjectile(fireball, "NarutoSageSixCannonShot", sphere, 1.0f, SixTailsStaticValues.cannonRadius, SixTailsStaticValues.cannonSpeed, cannonBlastEffect, true, 0.35f, DamageTypeCombo.GenericSecondary);
            cannonAirProjectile = BlastProjectile(fireball, "NarutoSageSixCannonBigShot", sphere, 1.4f, SixTailsStaticValues.cannonAirRadius, SixTailsStaticValues.cannonSpeed, cannonBlastEffect, true, 0.45f, DamageTypeCombo.GenericSecondary);

            bijuudamaProjectiles = new GameObject[4];
            // Slot i is built for i pours, taking that count's orb scale and blast radius, with a
            // 0.6 collider and no homing.
            for (int i = 0; i <= SixTailsStaticValues.bijuudamaMaxPours; i++) {
                bijuudamaProjectiles[i] = BlastProjectile(fireball, "NarutoSageSixBijuudama" + i, bijuudamaOrbPrefab, BijuudamaOrbScale(i), BijuudamaRadius(i), SixTailsStaticValues.bijuudamaSpeed, bijuudamaBlastEffect, false, 0.6f, DamageTypeCombo.GenericSpecial);
            }
        }

        // rebuilds a network projectile into an impact blast with its own look
        private static GameObject BlastProjectile(GameObject fireball, string name, GameObject look, float lookScale, float radius, float speed, GameObject blastEffect, bool homing, float colliderRadius, DamageTypeCombo damageType) {
            // The clone is a new prefab under the given name; the fireball template itself is not
            // modified.
            GameObject clone = PrefabAPI.InstantiateClone(fireball, name);

            // Stripping the fireball's single-target impact and damage-over-time zone leaves the
            // impact explosion as the only thing acting on contact.
            foreach (ProjectileSingleTargetImpact stopper in clone.GetComponentsInChildren<ProjectileSingleTargetImpact>(true)) GameObject.DestroyImmediate(stopper);
            foreach (ProjectileDotZone zone in clone.GetComponentsInChildren<ProjectileDotZone>(true)) GameObject.DestroyImmediate(zone);

            ProjectileImpactExplosion explosion = clone.GetComponent<ProjectileImpactExplosion>();
            if (!explosion) explosion = clone.AddComponent<ProjectileImpactExplosion>();
            // Full damage across the whole radius with no falloff, plus a 600 upward push. It
            // explodes on the first enemy or world contact, or when its 5 s lifetime ends.
            explosion.blastRadius = radius;
            explosion.blastDamageCoefficient = 1f;
            explosion.blastProcCoefficient = 1f;
            explosion.falloffModel = BlastAttack.FalloffModel.None;
            explosion.bonusBlastForce = Vector3.up * 600f;
            explosion.explosionEffect = blastEffect;
            explosion.impactEffect = null;
            // No child projectiles are spawned, whatever the template had.
            explosion.fireChildren = false;
            explosion.childrenProjectilePrefab = null;
            explosion.destroyOnEnemy = true;
            explosion.destroyOnWorld = true;
            explosion.timerAfterImpact = false;
            explosion.lifetime = 5f;

            // The false flag keeps the ghost from being registered as a networked prefab.
            // inheritScaleFromProjectile false holds it at lookScale, so a 1.4 look stays 1.4
            // however the projectile is scaled.
            GameObject ghost = PrefabAPI.InstantiateClone(look, name + "Ghost", false);
            ghost.transform.localScale = Vector3.one * lookScale;
            ghost.AddComponent<ProjectileGhostController>().inheritScaleFromProjectile = false;

            ProjectileController controller = clone.GetComponent<ProjectileController>();
            controller.ghostPrefab = ghost;
            // Clears the addressable ghost reference the template carries, under whichever of the
            // two field names ProjectileController has. If neither exists, the step is skipped and
            // only ghostPrefab is set.
            System.Reflection.FieldInfo addressable = typeof(ProjectileController).GetField("ghostPrefabAddress") ??
                                                      typeof(ProjectileController).GetField("ghostPrefabReference");
            if (addressable != null) addressable.SetValue(controller, new UnityEngine.AddressableAssets.AssetReferenceT<GameObject>(string.Empty));
            controller.procCoefficient = 1f;

            ProjectileSimple simple = clone.GetComponent<ProjectileSimple>();
            if (simple) {
                // updateAfterFiring ties in with homing: the homing shots keep refreshing their
                // speed along the facing that steering turns, while the bijuudama keeps its launch
                // velocity.
                simple.desiredForwardSpeed = speed;
                simple.lifetime = 5f;
                simple.updateAfterFiring = homing;
            }

            // The collider radius sets how close it must pass to touch something; blastRadius is
            // the separate size of the resulting explosion.
            SphereCollider col = clone.GetComponent<SphereCollider>();
            if (col) col.radius = colliderRadius;

            ProjectileDamage damage = clone.GetComponent<ProjectileDamage>();
            if (damage) damage.damageType = damageType;

            // Locks onto a target within 30 units inside a 12° cone with line of sight, searching
            // every 0.15 s only while it has none. It never drops a locked target and turns toward
            // it at 90° per second.
            if (homing) {
                clone.AddComponent<ProjectileTargetComponent>();
                ProjectileDirectionalTargetFinder finder = clone.AddComponent<ProjectileDirectionalTargetFinder>();
                finder.lookRange = 30f;
                finder.lookCone = 12f;
                finder.targetSearchInterval = 0.15f;
                finder.onlySearchIfNoTarget = true;
                finder.allowTargetLoss = false;
                finder.testLoS = true;
                finder.ignoreAir = false;
                ProjectileSteerTowardTarget steering = clone.AddComponent<ProjectileSteerTowardTarget>();
                steering.rotationSpeed = 90f;
                steering.yAxisOnly = false;
            }

            Content.AddProjectilePrefab(clone);
            return clone;
        }

        // charge shots: scale 1.4 -> 3.2, blast radius 12 -> 21, damage 15 -> 30 at the top
        public static float BijuudamaOrbScale(int poured) {
            // Linear in the pour count. With 2 pours the scale is bijuudamaOrbScale + 2 ×
            // bijuudamaOrbScalePerPour; radius and damage follow the same pattern.
            return SixTailsStaticValues.bijuudamaOrbScale + poured * SixTailsStaticValues.bijuudamaOrbScalePerPour;
        }

        public static float BijuudamaRadius(int poured) {
            return SixTailsStaticValues.bijuudamaRadius + poured * SixTailsStaticValues.bijuudamaRadiusPerPour;
        }

        /// <summary>
        /// Not baked into any projectile. BlastProjectile sets blastDamageCoefficient to 1, so the
        /// blast deals the damage the projectile is launched with.
        /// </summary>
        public static float BijuudamaDamageCoefficient(int poured) {
            return SixTailsStaticValues.bijuudamaDamageCoefficient + poured * SixTailsStaticValues.bijuudamaDamagePerPour;
        }

        /// <summary>
        /// Null when the projectiles were never built. The clamp keeps any count inside the array:
        /// with four slots, 7 pours returns slot 3 and −1 returns slot 0.
        /// </summary>
        public static GameObject BijuudamaProjectile(int poured) {
            if (bijuudamaProjectiles == null || bijuudamaProjectiles.Length == 0) return null;
            return bijuudamaProjectiles[Mathf.Clamp(poured, 0, bijuudamaProjectiles.Length - 1)];
        }
    }

    /// <summary>
    /// The constants are plain game event names. Each property calls StormVoice.Sfx afresh on every
    /// read, with a SageSfx entry and a stock game event name.
    /// </summary>
    public static class SixTailsSounds {
        public const string rampageStart = "Play_bison_charge_attack_start";

        public const string transformLoopStop = "Stop_item_proc_fireRingTornado_loop";
        public const string rampageLoopStop = "Stop_bison_charge_attack_loop";
        public const string bijuudamaLoopStop = "Stop_item_use_BFG_loop";

        public static string roar => StormVoice.Sfx(SageSfx.SixRoar, "Play_boss_falseson_VO_anger");
        public static string transformStart => StormVoice.Sfx(SageSfx.SixTransform, "Play_item_proc_fireRingTornado_start");
        public static string transformEnd => StormVoice.Sfx(SageSfx.SixRevert, "Play_item_proc_fireRingTornado_end");
        public static string clawSwing => StormVoice.Sfx(SageSfx.SixClawSwing, "Play_acrid_m1_slash");
        public static string clawSlamSwing => StormVoice.Sfx(SageSfx.SixSlamSwing, "Play_acrid_m1_bigSlash");
        public static string clawHit => StormVoice.Sfx(SageSfx.SixClawHit, "Play_acrid_m1_hit");
        public static string slam => StormVoice.Sfx(SageSfx.SixSlam, "Play_moonBrother_phaseJump_land_impact");
        public static string cannonShot => StormVoice.Sfx(SageSfx.SixCannonShot, "Play_lemurianBruiser_m1_shoot");
        public static string cannonExplode => StormVoice.Sfx(SageSfx.SixCannonExplode, "Play_lemurianBruiser_m1_explode");
        public static string bijuudamaCharge => StormVoice.Sfx(SageSfx.SixBijuudamaCharge, "Play_boss_falseson_skill4_primeDevastator_orb_appear");
        public static string bijuudamaFire => StormVoice.Sfx(SageSfx.SixBijuudamaFire, "Play_item_use_BFG_fire");
        public static string bijuudamaBlast => StormVoice.Sfx(SageSfx.SixBijuudamaBlast, "Play_item_use_meteor_impact");
    }
}
