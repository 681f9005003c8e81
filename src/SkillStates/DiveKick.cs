/*
 * a downward dive skill in three beats: a 0.22 s hover while an orb grows in each palm, a
 * fixed-direction dive driven every physics tick, then a landing pose that can be cancelled after
 * 0.15 s. only the authority steers the motor, checks for enemy contact and fires the blast in
 * Land. other clients just play LandVisuals when they see the body grounded during the dive. the
 * landed flag is what switches FixedUpdate from dive to recovery, and the orbs go away at landing
 * or on exit, whichever comes first.
 */
using EntityStates;
using NarutoSageMod.Survivors.NarutoSage.Components;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.SkillStates {
    // a dive forward and down with an orb in each palm. the kick blasts where it lands — on the
    // ground or on the first enemy it touches.
    public class DiveKick : BaseSkillState {
        /// <summary>
        /// startup length: the hover time before the dive, and the span the start clip and its
        /// clone are stretched to fill.
        /// </summary>
        const float startDuration = 0.22f;

        /// <summary>
        /// time spent in the landing pose before the authority returns to the main state.
        /// </summary>
        const float landDuration = 0.45f;

        /// <summary>
        /// earliest point in the landing pose at which a cancel request ends the state.
        /// </summary>
        const float minimumRecover = 0.15f;

        // touching an enemy within this radius of the feet ends the dive.
        const float contactRadius = 1.8f;

        /// <summary>
        /// the orbs start at 1.1 × 0.3 = 0.33 and grow to 1.1.
        /// </summary>
        const float orbScale = 1.1f;
        const float orbStartScale = 0.3f;

        /// <summary>
        /// orbs[i] belongs to palms[i], so the left palm's orb sits in slot 0.
        /// </summary>
        static readonly string[] palms = { "RasenganPointL", "RasenganPoint" };

        /// <summary>
        /// set on the authority only, and written and read back through OnSerialize and
        /// OnDeserialize.
        /// </summary>
        Vector3 direction;

        readonly GameObject[] orbs = new GameObject[2];

        /// <summary>
        /// set once the startup ends; switches the motor from hovering to diving.
        /// </summary>
        bool diving;

        /// <summary>
        /// set only by LandVisuals; once true, FixedUpdate just counts recovery time.
        /// </summary>
        bool landed;

        /// <summary>
        /// seconds since landing, counted on every peer but acted on only by the authority.
        /// </summary>
        float landAge;

        public override void OnEnter() {
            base.OnEnter();
            if (isAuthority) {
                Vector3 bearing = characterDirection ? characterDirection.forward : transform.forward;
                bearing.y = 0f;
                // with a flat forward of (1,0,0) this gives (0.45,-1,0), normalized to about
                // (0.41,-0.91,0), a drop roughly 24° off vertical; a zero flat bearing leaves
                // straight down.
                direction = (bearing.normalized * 0.45f + Vector3.down).normalized;
                SkillCancel.CancelCombo(gameObject);
            }
            PlayCrossfade("FullBody, Override", "DiveKickStart", "Roll.playbackRate", startDuration, 0.05f);
            Modules.StormVoice.Say(gameObject, SageVoiceLines.DiveKick, 1f, true);
            // playback rate that makes the whole start clip fit the 0.22 s startup.
            float stretch = SageAnimator.ClipLength("DiveKickStart") / startDuration;
            // the clone plays the start clip stretched to the startup
            SageClone.Spawn(GetModelTransform(), "DiveKickStartClone", 0.55f, stretch, false, 0f);
            Util.PlaySound(SageSounds.kumiteSwing, gameObject);
            Util.PlaySound(SageSounds.rasenganForm, gameObject);
            for (int i = 0; i < palms.Length; i++) {
                Transform palm = FindModelChild(palms[i]);
                // a missing palm point or prefab leaves that slot null, and Update and ClearOrbs
                // skip null slots.
                if (!palm || !SageAssets.rasenganOrbPrefab) continue;
                orbs[i] = Object.Instantiate(SageAssets.rasenganOrbPrefab, palm);
                orbs[i].transform.localPosition = Vector3.zero;
                orbs[i].transform.localRotation = Quaternion.identity;
                orbs[i].transform.localScale = Vector3.one * orbScale * orbStartScale;
            }
            LaunchFlight.Begin(characterBody, true);
            StartAimMode(1f, false);
        }

        public override void Update() {
            base.Update();
            // grows at 4.4 units per second, so going from 0.33 to 1.1 takes 0.175 s, inside the
            // startup.
            foreach (var orb in orbs)
                if (orb) orb.transform.localScale = Vector3.one * Mathf.MoveTowards(orb.transform.localScale.x, orbScale, 4.4f * Time.deltaTime);
        }

        void ClearOrbs() {
            for (int i = 0; i < orbs.Length; i++) {
                if (orbs[i]) Destroy(orbs[i]);
                // nulling the slot makes a later call from OnExit after landing do nothing.
                orbs[i] = null;
            }
        }

        public override void FixedUpdate() {
            base.FixedUpdate();
            if (landed) {
                landAge += Time.fixedDeltaTime;
                // exits after the full 0.45 s, or after 0.15 s when a cancel is requested; the
                // return below leaves the motor alone after landing.
                if (isAuthority && (landAge >= landDuration || (landAge >= minimumRecover && SkillCancel.Requested(skillLocator, inputBank, true))))
                    outer.SetNextStateToMain();
                return;
            }
            if (!diving && base.fixedAge >= startDuration) {
                diving = true;
                PlayCrossfade("FullBody, Override", "DiveKickFall", 0.05f);
            }
            bool grounded = characterMotor && characterMotor.isGrounded;
            if (!isAuthority) {
                // remote clients play the landing when they touch the ground
                if (diving && grounded) LandVisuals();
                return;
            }
            if (!characterMotor) return;
            // startup hovers in place
            if (!diving) {
                // a small upward velocity set every tick holds the body in place during startup.
                characterMotor.velocity = Vector3.up * 1.5f;
                return;
            }
            characterMotor.velocity = direction * SageStaticValues.diveKickSpeed;
            // the 0.27 s gate is 0.05 s past the startup, so a dive begun on the ground is not
            // ended by its first grounded tick; the max duration lands it even when nothing is
            // touched.
            if ((grounded && fixedAge > 0.27f) || TouchesEnemy() || fixedAge > SageStaticValues.diveKickMaxDuration) Land();
        }

        /// <summary>
        /// overlaps the feet on the precise hurtbox layer, triggers included; any live hurtbox that
        /// is not the caster's own and that friendly-fire rules allow counts.
        /// </summary>
        bool TouchesEnemy() {
            var team = GetTeam();
            foreach (var hit in Physics.OverlapSphere(characterBody.footPosition, contactRadius, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide)) {
                var hurtbox = hit.GetComponent<HurtBox>();
                if (hurtbox && hurtbox.healthComponent && hurtbox.healthComponent.alive && hurtbox.healthComponent != healthComponent
                    && FriendlyFireManager.ShouldDirectHitProceed(hurtbox.healthComponent, team))
                    return true;
            }
            return false;
        }

        void Land() {
            // one foot position serves the blast, the effects and the shake.
            Vector3 mark = characterBody.footPosition;
            characterMotor.velocity = Vector3.zero;
            // full damage across the whole radius (no falloff), a push of 800 plus 400 straight
            // up.
            new BlastAttack {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = mark,
                radius = SageStaticValues.diveKickRadius,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = SageStaticValues.diveKickDamageCoefficient * damageStat,
                baseForce = 800f,
                bonusForce = Vector3.up * 400f,
                crit = RollCrit(),
                damageType = DamageTypeCombo.GenericPrimary,
                procCoefficient = 1f
            }.Fire();
            EffectManager.SpawnEffect(SageAssets.rasenganBlastEffect, new EffectData { origin = mark, scale = SageStaticValues.diveKickRadius }, true);
            EffectManager.SimpleSoundEffect(SageAssets.rasenganBlastSoundEvent.index, mark, true);
            EffectManager.SimpleSoundEffect(SageAssets.diveKickLandSoundEvent.index, mark, true);
            ShakeEmitter.CreateSimpleShakeEmitter(mark, new Wave { amplitude = 2.5f, frequency = 25f, cycleOffset = 0f }, 0.3f, 25f, true);
            LandVisuals();
        }

        void LandVisuals() {
            // the guard stops a second landing, whether it comes from remote ground detection or
            // from the authority's Land.
            if (landed) return;
            landed = true;
            ClearOrbs();
            PlayCrossfade("FullBody, Override", "DiveKickLand", "Roll.playbackRate", 0.9f, 0.04f);
        }

        public override void OnExit() {
            ClearOrbs();
            // only an exit before landing clears the override layer; after landing the land
            // animation keeps playing.
            if (!landed) PlayCrossfade("FullBody, Override", "BufferEmpty", 0.15f);
            base.OnExit();
        }

        /// <summary>
        /// once landed anything may interrupt; the dive itself gives way only to priority skills or
        /// higher.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => landed ? InterruptPriority.Any : InterruptPriority.PrioritySkill;

        public override void OnSerialize(NetworkWriter writer) {
            base.OnSerialize(writer);
            // the write order has to match the read in OnDeserialize.
            writer.Write(direction);
        }

        public override void OnDeserialize(NetworkReader reader) {
            base.OnDeserialize(reader);
            direction = reader.ReadVector3();
        }
    }
}
