/*
 * Plays the Six-Tails entry roar. On entry it shows the form at once, starts the roar sounds and
 * voice, has the server enter the form with brief invincibility, and has the authority cancel its
 * combo. Each tick the authority stops steering and damps horizontal speed. The blast fires once
 * at roarBlastTime, and the state returns to main at roarDuration.
 */
using EntityStates;
using NarutoSageMod.Forms;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.SixTails {
    // The Six-Tails' entry: a roar whose shockwave hurls what's near, then the form goes on.
    public class SixTailsRoar : BaseState {

        /// <summary>
        /// Set on every peer once the blast time passes, so Burst runs only once per peer even
        /// though only the authority fires.
        /// </summary>
        private bool burst;

        public override void OnEnter() {
            base.OnEnter();
            FormController.ShowNow(gameObject);
            PlayCrossfade("FullBody, Override", "SixRoar", "Roll.playbackRate", 0.47826084f, 0.05f);
            Util.PlaySound(SixTailsSounds.roar, gameObject);
            Util.PlaySound(SixTailsSounds.transformStart, gameObject);
            Modules.StormVoice.Say(gameObject, SageVoiceLines.Awaken, 1f, true);

            if (NetworkServer.active) {
                FormController.ServerEnter(characterBody);
                characterBody.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, SixTailsStaticValues.roarInvulnerability);
            }
            if (isAuthority) NarutoSageMod.Survivors.NarutoSage.SkillStates.SkillCancel.CancelCombo(gameObject);
        }

        public override void FixedUpdate() {
            base.FixedUpdate();
            if (isAuthority && characterMotor) {
                characterMotor.moveDirection = Vector3.zero;
                Vector3 velocity = characterMotor.velocity;
                // horizontal drift is halved, the vertical speed is kept
                characterMotor.velocity = new Vector3(velocity.x * 0.5f, velocity.y, velocity.z * 0.5f);
            }

            if (!burst && fixedAge >= SixTailsStaticValues.roarBlastTime) Burst();

            if (isAuthority && fixedAge >= SixTailsStaticValues.roarDuration) outer.SetNextStateToMain();
        }

        private void Burst() {
            burst = true;
            // Other peers only set the flag; the blast attack, networked effect and shake come
            // from the authority alone.
            if (!isAuthority) return;

            Vector3 center = characterBody.corePosition;

            new BlastAttack {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = center,
                radius = SixTailsStaticValues.roarRadius,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = SixTailsStaticValues.roarDamageCoefficient * damageStat,
                baseForce = SixTailsStaticValues.roarForce,
                bonusForce = Vector3.up * 800f,
                crit = RollCrit(),
                damageType = DamageTypeCombo.GenericSpecial,
                procCoefficient = 1f
            }.Fire();

            // The effect is scaled to the roar radius, and passing true sends it to the other
            // clients.
            EffectManager.SpawnEffect(SixTailsContent.roarEffect, new EffectData { origin = characterBody.footPosition, scale = SixTailsStaticValues.roarRadius }, true);
            ShakeEmitter.CreateSimpleShakeEmitter(center, new Wave { amplitude = 3f, frequency = 25f }, 0.4f, 30f, true);
        }

        public override void OnExit() {
            // Stops the loop that the transform sound started, whether the roar ends on time or is
            // cut short.
            Util.PlaySound(SixTailsSounds.transformLoopStop, gameObject);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() {
            // nothing interrupts the opening of the roar
            return fixedAge < 0.35f ? InterruptPriority.Death : InterruptPriority.Any;
        }
    }
}
