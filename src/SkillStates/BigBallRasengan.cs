/*
 * Runs a charged rush and a charged throw for the character. BigBallRasengan drives the body each
 * physics tick along one fixed aim direction, either as a level dash or, when cast airborne and
 * aimed steeply down, as a dive. It ends the flight at the first world contact, enemy contact or
 * time limit by calling Burst, which passes the position and charge count to RasenganBlast.Fire.
 * RasenShurikenCharge grows a held orb at the palm while levels are added, and its Release hands
 * the same count to RasenShurikenThrow, which fires a projectile chosen by that count. Both the
 * rush and the throw clear the shared SageCast orb once they fire.
 */
using EntityStates;
using NarutoSageMod.Modules;
using NarutoSageMod.Survivors.NarutoSage.Components;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage.SkillStates
{
    public class BigBallRasengan : BaseSkillState, ISageCast
    {
        /// <summary>
        /// Number of gathered charge levels. It scales orb size, blast radius, damage and shake,
        /// picks the voice line, and is replicated in OnSerialize.
        /// </summary>
        public int poured;

        /// <summary>
        /// Enemy-contact radius at the base orb scale; the hand check scales it by the orb's size
        /// ratio, while the lead-point check uses it unscaled.
        /// </summary>
        private const float contactRadius = 1.6f;
        /// <summary>
        /// Fixed enemy-contact radius around the dive's reach point, not scaled by the orb.
        /// </summary>
        private const float diveContactRadius = 2f;
        /// <summary>
        /// Distance ahead of the core for the lead and dive reach points; the dash adds 0.15 per
        /// unit of orb scale on top.
        /// </summary>
        private const float thrustReach = 1.2f;
        /// <summary>
        /// Seconds spent in recovery after a dash Burst before returning to the main state.
        /// </summary>
        private const float recoverDuration = 0.4f;
        private const float diveRecoverDuration = 0.45f;
        // how long playback holds on the hit pose.
        private const float impactFreeze = 0.08f;
        /// <summary>
        /// Earliest point in recovery at which a skill-cancel request may end the state.
        /// </summary>
        private const float minimumRecover = 0.12f;
        /// <summary>
        /// Upward aim component above which the motor is ungrounded and LaunchFlight starts.
        /// </summary>
        private const float liftOff = 0.1f;

        /// <summary>
        /// Set only on the authority in OnEnter; other machines receive it through OnDeserialize.
        /// </summary>
        private Vector3 direction;
        private bool dive;
        private bool fromAir;
        /// <summary>
        /// Once set, FixedUpdate stops steering and only counts recovery time in burstAge.
        /// </summary>
        private bool burst;
        private float burstAge;
        // Held on the hit pose
        private bool frozen;
        /// <summary>
        /// Playback rate read right after the hit or miss crossfade, so Unfreeze can restore it.
        /// </summary>
        private float hitPlaybackRate;
        private SageCast cast;
        private Transform palm;

        private float speed => this.dive ? SageStaticValues.rasenganDiveSpeed : SageStaticValues.rasenganDashSpeed;
        /// <summary>
        /// A dash lasts distance over speed, so at constant speed it covers exactly
        /// rasenganDashDistance; for example, a distance of 20 at speed 40 gives 0.5 s.
        /// </summary>
        private float maxDuration => this.dive ? SageStaticValues.rasenganDiveMaxDuration : SageStaticValues.rasenganDashDistance / SageStaticValues.rasenganDashSpeed;
        private float recover => dive ? diveRecoverDuration : recoverDuration;

        // full Rasen Rasengan once enough chakra is gathered
        public static bool Full(int poured) => poured >= SageStaticValues.maxCharges;

        /// <summary>
        /// Linear in charges: the base scale plus a fixed step per level.
        /// </summary>
        public static float OrbScale(int poured) => SageStaticValues.rasenganOrbScale + poured * SageStaticValues.rasenganOrbScalePerCharge;

        /// <summary>
        /// Blast radius grows linearly with charges in the same way.
        /// </summary>
        public static float Radius(int poured) => SageStaticValues.rasenganRadius + poured * SageStaticValues.rasenganRadiusPerCharge;

        // Past this the orb has outrun the palm, so the ball above the
        // threshold is carried forward instead.
        private const float holdOutFrom = 3.5f;
        /// <summary>
        /// Forward offset per unit of scale beyond holdOutFrom. At scale 5.5 the orb sits (5.5 −
        /// 3.5) × 0.16 = 0.32 ahead of the palm and 0.112 above it.
        /// </summary>
        private const float holdOutPerScale = 0.16f;

        /// <summary>
        /// Keeps an oversized orb ahead of the hand.
        /// </summary>
        public static void HoldOut(GameObject orb, Transform palm, Vector3 forward)
        {
            // Leaves the orb where it is if either the orb or the palm is missing.
            if (!orb || !palm) return;

            float scale = orb.transform.localScale.x;
            float ahead = Mathf.Max(0f, scale - holdOutFrom) * holdOutPerScale;
            orb.transform.position = palm.position + forward * ahead + Vector3.up * ahead * 0.35f;
        }

        public override void OnEnter()
        {
            base.OnEnter();

            // All states share the SageCast looked up on this body; any helpers it holds are
            // dismissed before the rush starts.
            this.cast = SageCast.Get(this.gameObject, "Body");
            this.cast.DismissHelpers();
            this.palm = base.FindModelChild("RasenganPoint");

            if (base.isAuthority)
            {
                this.direction = base.GetAimRay().direction.normalized;
                this.fromAir = !base.isGrounded;

                // not a floor hole. A ground cast is planted-feet only
                if (!this.fromAir && this.direction.y < 0f)
                {
                    this.direction.y = 0f;
                    this.direction = this.direction.sqrMagnitude > 0.001f
                        ? this.direction.normalized
                        : (base.characterDirection ? base.characterDirection.forward : base.transform.forward);
                }

                // A dive needs an airborne cast pitched down at least rasenganDiveMinAngle; at 30°
                // that means direction.y ≤ −0.5.
                this.dive = this.fromAir && this.direction.y <= -Mathf.Sin(SageStaticValues.rasenganDiveMinAngle * Mathf.Deg2Rad);
                // Ungrounds the motor for 0.1 s when aiming upward, so the upward velocity set in
                // FixedUpdate is not lost to ground snapping.
                if (base.characterMotor && this.direction.y > liftOff)
                    base.characterMotor.Motor.ForceUnground(0.1f);
            }

            // Runs on every machine and uses fromAir and direction, which on non-authority
            // machines come from OnDeserialize.
            if (this.fromAir || this.direction.y > liftOff)
                LaunchFlight.Begin(base.characterBody, true);
            this.PlayCrossfade("FullBody, Override", this.dive ? "RasenganAirFall" : "RasenganDash", 0.05f);
            Util.PlaySound(SageSounds.rasenganDash, this.gameObject);
            StormVoice.Say(this.gameObject, poured > 0 ? SageVoiceLines.JutsuBig : SageVoiceLines.Jutsu, 1f, true);

            // Only the dash tilts the model to the aim pitch; the dive plays its own fall
            // animation.
            if (!this.dive)
                ModelTilt.Set(this.gameObject, ModelTilt.PitchOf(this.direction));
        }

        public override void Update()
        {
            base.Update();

            // Grows the orb every frame toward the size for the current charge count.
            RasenganBlast.GrowOrb(this.cast, this.poured);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // After Burst the state no longer moves the body; it only times the impact freeze and
            // the recovery.
            if (this.burst)
            {
                this.burstAge += Time.fixedDeltaTime;

                if (this.frozen && this.burstAge >= impactFreeze)
                    this.Unfreeze();

                if (base.isAuthority)
                {
                    // Returns to main at the full recovery time, or after minimumRecover if a
                    // cancel is requested. For a dash, that window runs from 0.12 s to 0.4 s.
                    if (this.burstAge >= recover ||
                        (this.burstAge >= minimumRecover && SkillCancel.Requested(base.skillLocator, base.inputBank, true)))
                        this.outer.SetNextStateToMain();
                }

                return;
            }

            if (base.characterDirection)
            {
                // Faces the horizontal part of the aim. Near-vertical aims, whose horizontal
                // length is 0.1 or less, leave the facing unchanged.
                Vector3 facing = direction;
                facing.y = 0f;
                if (facing.sqrMagnitude > 0.01f)
                    base.characterDirection.forward = facing.normalized;
            }

            if (base.isAuthority && base.characterMotor)
            {
                base.characterMotor.moveDirection = Vector3.zero;
                // Velocity is reassigned every tick, so the path stays a straight line at constant
                // speed whatever the input or gravity.
                base.characterMotor.velocity = this.direction * this.speed;
            }

            if (this.dive)
            {
                this.UpdateDive();
                return;
            }

            float orbScale = OrbScale(this.poured);
            // Falls back to one unit ahead of the core when the model has no RasenganPoint child.
            Vector3 handPoint = this.palm ? this.palm.position : base.characterBody.corePosition + this.direction;
            // With an orb scale of 2, the lead point sits 1.2 + 0.3 = 1.5 ahead of the core.
            Vector3 leadPoint = base.characterBody.corePosition + this.direction * (thrustReach + 0.15f * orbScale);

            // Order matters: walls win over enemies, and the timeout applies only when nothing was
            // touched. The hand radius grows with the orb, so at twice the base scale it is 3.2.
            if (this.TouchesWorld(out Vector3 wallPoint))
            {
                this.Burst(wallPoint, false);
            }
            else if (this.TouchesEnemy(handPoint, contactRadius * orbScale / SageStaticValues.rasenganOrbScale) || this.TouchesEnemy(leadPoint, contactRadius))
            {
                // Even when the hand sphere made the contact, the blast is centred on the lead
                // point.
                this.Burst(leadPoint, true);
            }
            else if (base.fixedAge >= maxDuration)
            {
                this.Burst(leadPoint, false);
            }
        }

        private void UpdateDive()
        {
            Vector3 reach = base.characterBody.corePosition + this.direction * thrustReach;
            // Checks this tick's travel plus 0.6 ahead for world geometry, so a fast dive bursts
            // before passing through a surface.
            if (Physics.SphereCast(base.characterBody.corePosition, 0.5f, direction, out var hit, this.speed * Time.fixedDeltaTime + 0.6f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                this.Burst(hit.point, false);
            }
            else if (base.characterMotor && base.characterMotor.isGrounded && base.fixedAge > 0.1f)
            {
                this.Burst(base.characterBody.footPosition, false);
            }
            else if (this.TouchesEnemy(reach, diveContactRadius))
            {
                this.Burst(reach, true);
            }
            else if (base.fixedAge >= maxDuration)
            {
                this.Burst(base.characterBody.corePosition, false);
            }
        }

        /// <summary>
        /// Scans precise entity colliders, triggers included. It returns true at the first hurtbox
        /// whose health is alive, belongs to another body, and passes the friendly-fire rules for
        /// this team.
        /// </summary>
        private bool TouchesEnemy(Vector3 point, float radius)
        {
            TeamIndex team = base.GetTeam();
            foreach (Collider collider in Physics.OverlapSphere(point, radius, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide))
            {
                HurtBox hurtBox = collider.GetComponent<HurtBox>();
                if (hurtBox && hurtBox.healthComponent && hurtBox.healthComponent.alive && hurtBox.healthComponent != base.healthComponent
                    && FriendlyFireManager.ShouldDirectHitProceed(hurtBox.healthComponent, team))
                    return true;
            }

            return false;
        }

        private bool TouchesWorld(out Vector3 point)
        {
            // While grounded, a hit counts only on a steep surface (normal.y ≤ 0.7, roughly 45° or
            // steeper) or when aiming down. This way floor slopes underfoot do not end a level
            // dash.
            if (Physics.SphereCast(base.characterBody.corePosition, 0.5f, direction, out RaycastHit hit, this.speed * Time.fixedDeltaTime + 0.5f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)
                && (!base.characterMotor || !base.characterMotor.isGrounded || hit.normal.y <= 0.7f || direction.y < -0.05f))
            {
                point = hit.point;
                return true;
            }

            point = default;
            return false;
        }

        private void Burst(Vector3 position, bool onEnemy)
        {
            // Set first, so the next FixedUpdate goes straight into recovery.
            this.burst = true;
            if (base.characterMotor)
                base.characterMotor.velocity = this.dive ? Vector3.zero : base.characterMotor.velocity * 0.1f;

            if (this.dive)
            {
                this.PlayCrossfade("FullBody, Override", "RasenganAirLand", "Roll.playbackRate", 0.9f, 0.04f);
            }
            else
            {
                Animator animator = base.GetModelAnimator();
                // The crossfade sets a playback rate first, then that rate is read and zeroed so
                // the pose holds for impactFreeze seconds.
                this.PlayCrossfade("FullBody, Override", onEnemy ? "RasenganHit" : "RasenganMiss", "Roll.playbackRate", 0.8f, 0.04f);
                if (animator)
                {
                    this.hitPlaybackRate = animator.GetFloat("Roll.playbackRate");
                    animator.SetFloat("Roll.playbackRate", 0f);
                    this.frozen = true;
                }
            }

            if (base.isAuthority)
            {
                // Damage and the dive impact effect come from the authority only; the orb clear
                // and tilt reset below run on every machine.
                RasenganBlast.Fire(this.gameObject, base.GetTeam(), base.damageStat, base.RollCrit(), position, poured);
                if (this.dive)
                    EffectManager.SpawnEffect(SageAssets.impactEffect, new EffectData { origin = position, scale = Radius(poured) }, true);
            }

            this.cast.Clear();
            ModelTilt.Set(this.gameObject, 0f);
        }

        private void Unfreeze()
        {
            // Restore to the rate read at freeze, not to 1
            this.frozen = false;
            // The rate read at freeze time is restored, not 1.
            Animator animator = base.GetModelAnimator();
            if (animator) animator.SetFloat("Roll.playbackRate", this.hitPlaybackRate);
        }

        public override void OnExit()
        {
            // Restores playback if the state ends while still frozen, so the animator is not left
            // at rate 0.
            if (frozen)
                this.Unfreeze();
            if (!this.burst)
            {
                // Clears the override layer only when leaving before a Burst; after a Burst the
                // hit, miss or land animation keeps playing.
                this.PlayCrossfade("FullBody, Override", "BufferEmpty", 0.2f);
            }
            if (base.characterMotor && base.isAuthority)
            {
                base.characterMotor.moveDirection = Vector3.zero;
            }
            ModelTilt.Set(this.gameObject, 0f);

            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
            => this.burst ? InterruptPriority.Any : InterruptPriority.Death;

        public override void OnSerialize(UnityEngine.Networking.NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // Write order must match the read order in OnDeserialize.
            writer.Write(this.poured); writer.Write(this.direction);
            writer.Write(this.dive); writer.Write(this.fromAir);
        }

        public override void OnDeserialize(UnityEngine.Networking.NetworkReader reader)
        {
            base.OnDeserialize(reader);
            this.poured = reader.ReadInt32(); this.direction = reader.ReadVector3();
            this.dive = reader.ReadBoolean(); this.fromAir = reader.ReadBoolean();
        }
    }

    internal static class RasenganBlast
    {
        /// <summary>
        /// Only grows the orb, never shrinks it, at a rate of 8 × target per second, so even from
        /// zero it reaches the target in 1/8 s.
        /// </summary>
        public static void GrowOrb(SageCast cast, int poured)
        {
            if (!cast || !cast.orb) return;

            float target = BigBallRasengan.OrbScale(poured);
            float current = cast.orb.transform.localScale.x;
            if (current < target)
                cast.orb.transform.localScale = Vector3.one * Mathf.MoveTowards(current, target, target * 8f * Time.deltaTime);
        }

        /// <summary>
        /// Sets up a no-falloff blast with a one-second stun and an upward bonus force. Radius and
        /// damage both grow linearly with the charge count.
        /// </summary>
        public static void Fire(GameObject attacker, TeamIndex team, float damageStat, bool crit, Vector3 position, int poured)
        {
            float radius = BigBallRasengan.Radius(poured);
            DamageTypeCombo type = DamageTypeCombo.GenericSecondary;
            type.damageType |= DamageType.Stun1s;

            var blast = new BlastAttack
            {
                attacker = attacker,
                inflictor = attacker,
                teamIndex = team,
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = position,
                radius = radius,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = (SageStaticValues.rasenganDamageCoefficient + poured * SageStaticValues.rasenganDamagePerCharge) * damageStat,
                baseForce = 600f,
                bonusForce = Vector3.up * SageStaticValues.rasenganLaunchForce,
                crit = crit,
                damageType = type,
                procCoefficient = 1f
            };
            KizunaMod.KizunaMarks.Mark(blast, KizunaMod.KizunaMarks.wind);

            blast.Fire();

            var attackerBody = attacker.GetComponent<CharacterBody>();
            int known = Senjutsu.Known(attackerBody);
            // Fires an extra Senjutsu burst of the same radius only when Known reports a count
            // above zero for the attacker.
            if (known > 0)
            {
                Senjutsu.Burst(attacker, attacker, team, damageStat,
                    attackerBody.RollCrit(), position, radius, known, DamageTypeCombo.GenericSecondary);
            }

            EffectManager.SpawnEffect(SageAssets.rasenganBlastEffect, new EffectData { origin = position, scale = radius }, true);
            EffectManager.SimpleSoundEffect(SageAssets.rasenganBlastSoundEvent.index, position, true);
            // With 2 charges, the shake has amplitude 4.5, lasts 0.55 s and reaches three blast
            // radii.
            ShakeEmitter.CreateSimpleShakeEmitter(position,
                new Wave { amplitude = 2.5f + poured, frequency = 25f, cycleOffset = 0f },
                0.35f + 0.1f * poured, radius * 3f, true);
        }
    }

    /// <summary>
    /// Each Pour replaces this state with a new one carrying one more level and the same airborne
    /// and wall data; Release hands the count and wall data to the throw.
    /// </summary>
    public class RasenShurikenCharge : SageArtCharge
    {
        // A held shuriken materializes: the ball grows from this fraction
        // of its size until it is fully formed
        private const float startScale = 0.2f;
        // full size held; the resting state scales up per gathered level
        public const float heldScale = 1.4f;

        protected override float formDuration => SageStaticValues.rasenShurikenFormDuration;
        protected override float tapDuration => SageStaticValues.rasenShurikenTapDuration;
        protected override SageArtCharge Pour() => new RasenShurikenCharge { poured = this.poured + 1, airborneCast = this.airborneCast, wallInto = this.wallInto };
        protected override EntityState Release() => new RasenShurikenThrow { poured = this.poured, wallInto = this.wallInto };

        /// <summary>
        /// Held size is heldScale times 1 + poured × rasenShurikenScalePerCharge.
        /// </summary>
        public static float HeldScale(int poured) => heldScale * ScaleFactor(poured);

        // full Rasen-Shuriken once enough chakra is gathered
        public static bool Full(int poured) => poured >= SageStaticValues.maxCharges;

        public static float ScaleFactor(int poured) => 1f + poured * SageStaticValues.rasenShurikenScalePerCharge;

        // and its splash grows with it
        public static float SphereRadius(int poured) => SageStaticValues.rasenShurikenRadius + poured * SageStaticValues.rasenShurikenRadiusPerCharge;

        protected override void Begin()
        {
            this.PlayCrossfade("FullBody, Override", "RasenShurikenForm", "Roll.playbackRate", formTime, 0.05f);
            Util.PlaySound(SageSounds.rasenShurikenForm, this.gameObject);

            Transform palm = FindModelChild("ShurikenPoint");
            if (palm && SageAssets.rasenShurikenOrbPrefab)
            {
                // Parents the orb to ShurikenPoint at 0.2 of held size, which is 0.28.
                cast.orb = UnityEngine.Object.Instantiate(SageAssets.rasenShurikenOrbPrefab, palm);
                cast.orb.transform.localPosition = Vector3.zero;
                cast.orb.transform.localRotation = Quaternion.identity;
                cast.orb.transform.localScale = Vector3.one * RasenShurikenCharge.heldScale * startScale;
            }
        }

        protected override void SummonHelpers()
        {
            // Playback rate is the clip length divided by formTime, so the form clip finishes
            // exactly when forming ends.
            AddHelpers("RasenShurikenForm", "RasenShurikenHold", formTime,
                SageAnimator.ClipLength("RasenShurikenForm") / formTime);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Switches to the hold pose once, when forming time has passed; the holding flag stops
            // this from repeating.
            if (!this.cast.holding && this.cast.age >= this.formTime)
            {
                this.cast.holding = true;
                PlayCrossfade("FullBody, Override", "RasenShurikenHold", 0.1f);
            }
        }

        public override void Update()
        {
            base.Update();

            if (!this.cast || !this.cast.orb) return;

            float target = RasenShurikenCharge.HeldScale(this.poured);
            float current = this.cast.orb.transform.localScale.x;
            // while forming it grows with the pose, then holds full at the
            // pour speed
            float forming = this.cast.age < this.formTime ? Mathf.Lerp(target * startScale, target, this.cast.age / this.formTime) : target;
            this.cast.orb.transform.localScale = Vector3.one * Mathf.MoveTowards(current, forming, target * 4f * Time.deltaTime);
            Transform orbParent = this.cast.orb.transform.parent;
            // Lifts the orb 0.25 per unit of scale above heldScale, divided by the parent's world
            // y scale to convert to local units. The floor of 0.001 avoids dividing by zero.
            float wayUp = 0.25f * Mathf.Max(0f, this.cast.orb.transform.localScale.x - heldScale)
                / Mathf.Max(0.001f, orbParent ? orbParent.lossyScale.y : 1f);
            this.cast.orb.transform.localPosition = Vector3.up * wayUp;
        }
    }

    public class RasenShurikenThrow : BaseSkillState, ISageCast
    {
        public int poured;
        public Vector3 wallInto;

        private const float aimDistance = 1000f;
        // Lifted to the chest, then cleared against the world
        private const float launchHeight = 0.8f;
        private const float launchClearance = 0.5f;

        private bool holdingWall;
        private float duration;
        private bool thrown;
        private SageCast cast;

        public override void OnEnter()
        {
            base.OnEnter();

            this.cast = SageCast.Get(this.gameObject, "Body");
            // Higher attack speed shortens the throw; aim mode lasts one second past it.
            this.duration = SageStaticValues.rasenShurikenThrowDuration / base.attackSpeedStat;
            base.StartAimMode(this.duration + 1f, false);
            this.PlayCrossfade("FullBody, Override", "RasenShurikenThrow", "Roll.playbackRate", this.duration, 0.05f);
            // On the authority, may attach the body to the wall given by wallInto; the result
            // decides whether FixedUpdate holds the wall.
            if (base.isAuthority) this.holdingWall = WallHold.Grab(base.characterMotor, wallInto);
        }

        public override void Update()
        {
            base.Update();

            if (!this.cast || !this.cast.orb) return;

            float target = RasenShurikenCharge.HeldScale(this.poured);
            float current = this.cast.orb.transform.localScale.x;
            // Only grows the orb, like GrowOrb, in case it is still short of the held size.
            if (current < target)
                this.cast.orb.transform.localScale = Vector3.one * Mathf.MoveTowards(current, target, target * 8f * Time.deltaTime);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (base.characterDirection) base.characterDirection.moveVector = base.GetAimRay().direction;

            if (this.holdingWall) WallHold.Hold(base.characterMotor, wallInto);
            else if (base.isAuthority && base.characterMotor)
                base.characterMotor.moveDirection = Vector3.zero;

            // The release happens at the rasenShurikenReleasePercent fraction of the duration,
            // exactly once.
            if (!this.thrown && base.fixedAge >= this.duration * SageStaticValues.rasenShurikenReleasePercent) this.Throw();

            if (base.isAuthority && base.fixedAge >= this.duration) this.outer.SetNextStateToMain();
        }

        private void Throw()
        {
            this.thrown = true;

            // From the cast point, not the aim ray
            Vector3 fromPoint = this.cast && this.cast.orb ? this.cast.orb.transform.position : base.GetAimRay().origin;
            if (this.cast) this.cast.Clear();

            Util.PlaySound(SageSounds.rasenShurikenThrow, base.gameObject);
            StormVoice.Say(base.gameObject, poured > 0 ? SageVoiceLines.RasenShuriken : SageVoiceLines.RasenShurikenQuick, 1f, true);

            // the power is the ball's, not the throw's
            GameObject projectile = SageAssets.RasenShurikenProjectile(this.poured);
            if (!base.isAuthority || !projectile) return;

            Vector3 from = LaunchPoint(fromPoint);
            Ray aimRay = base.GetAimRay();
            // Aims at the first world or entity hit within 1000 units, else at that distance. The
            // projectile leaves the raised launch point but still converges on the crosshair
            // target.
            Vector3 aimPoint = aimRay.GetPoint(aimDistance);
            if (Util.CharacterRaycast(base.gameObject, aimRay, out RaycastHit hit, aimDistance, LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Ignore))
                aimPoint = hit.point;

            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = projectile,
                position = from,
                rotation = Util.QuaternionSafeLookRotation(aimPoint - from),
                owner = base.gameObject,
                damage = base.damageStat,
                force = 0f,
                crit = base.RollCrit(),
            });
        }

        /// <summary>
        /// Keeps the ball from spawning inside or behind geometry.
        /// </summary>
        private Vector3 LaunchPoint(Vector3 hand)
        {
            // Body height is the most steady anchor there is.
            Vector3 chest = base.characterBody.corePosition;
            hand.y = Mathf.Max(hand.y, chest.y + launchHeight);

            Vector3 reach = hand - chest;
            if (reach.sqrMagnitude > 0.0001f
                && Physics.SphereCast(chest, launchClearance, reach.normalized, out RaycastHit wall, reach.magnitude, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                return chest + reach.normalized * wall.distance;

            return hand;
        }

        public override void OnExit()
        {
            // When a wall was held, the grip is released and wallInto is handed back to the shared
            // cast.
            if (this.holdingWall)
            {
                WallHold.Release(base.characterMotor);
                if (this.cast) this.cast.wallInto = this.wallInto;
            }

            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
            => this.thrown ? InterruptPriority.Any : InterruptPriority.PrioritySkill;

        /// <summary>
        /// Only the charge count is replicated for the throw.
        /// </summary>
        public override void OnSerialize(UnityEngine.Networking.NetworkWriter writer) { base.OnSerialize(writer); writer.Write(this.poured); }
        public override void OnDeserialize(UnityEngine.Networking.NetworkReader reader) { base.OnDeserialize(reader); this.poured = reader.ReadInt32(); }
    }
}
