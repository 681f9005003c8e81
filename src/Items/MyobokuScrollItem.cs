/*
 * Runs the server-side logic of a stackable item that stores charges as a buff and spends them on
 * non-Primary skills. Init creates the two buffs and installs two global hooks. The first is a
 * damage hook that scales Secondary, Utility and Special hits by the hidden poured buff. The
 * second is a death listener that passes kills to the killer's Behavior. Behavior, attached to
 * each body, gathers charges from stillness, a 10s timer and kills. When a qualifying skill fires,
 * it turns all charges into poured stacks, and at three copies it may also fire a wave and refund
 * half the skill's cooldown.
 */
using NarutoSageMod.Modules;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.Items
{
    // Mount Myoboku Scroll. Stack 1: standing still 1s gathers a charge (up to 3, one more every
    // 10s anyway); the next Secondary/Utility/Special spends them all for +35% damage each.
    // Stack 2: the charge forms after 0.75s of stillness, +55% each, and a kill gathers one too
    // (once every 3s). Stack 3: spending all three also lets out a wave of 2000% in 15m (at most
    // once every 6s) and halves that skill's cooldown.
    public static class MyobokuScrollItem
    {
        public const int maxCharges = 3;
        public const float passive = 10f;
        /// <summary>
        /// Indexed by copy count minus one, clamped to 1..3, so copies past three use the last
        /// entry; with 2 copies and 3 poured stacks a hit is multiplied by 1 + 3 × 0.55 = 2.65.
        /// </summary>
        private static readonly float[] bonus = { 0.35f, 0.55f, 0.55f };
        /// <summary>
        /// Seconds of unbroken stillness needed per charge, indexed the same way as bonus.
        /// </summary>
        private static readonly float[] stillNeeded = { 1f, 0.75f, 0.75f };
        private const float waveEvery = 6f, killEvery = 3f;
        /// <summary>
        /// waveDamage multiplies the body's damage stat, so 20 gives the 2000% wave.
        /// </summary>
        private const float waveDamage = 20f, waveRadius = 15f, waveProc = 1f;
        /// <summary>
        /// Lifetime in seconds of each poured stack, so hits landing up to 2s after the skill still
        /// get the bonus.
        /// </summary>
        private const float window = 2f;

        public static BuffDef chargeBuff;
        public static BuffDef pouredBuff;

        public static void Init(AssetBundle bundle)
        {
            var icon = bundle.LoadAsset<Sprite>("texNarutoSageScrollChargeBuffIcon");
            chargeBuff = Content.CreateAndAddBuff("NarutoSageScrollCharge", icon, new Color(1f, 0.55f, 0.15f), canStack: true, isDebuff: false);
            pouredBuff = Content.CreateAndAddBuff("NarutoSageScrollPoured", icon, new Color(1f, 0.8f, 0.3f), canStack: true, isDebuff: false);
            // Poured stacks only feed the damage hook, so they stay off the buff bar while charges
            // show.
            pouredBuff.isHidden = true;
            On.RoR2.HealthComponent.TakeDamageProcess += TakeDamageProcess;
            // Kills reach only an attacker that carries a Behavior; bodies without the item are
            // ignored.
            GlobalEventManager.onCharacterDeathGlobal += report =>
            {
                var behavior = report?.attackerBody ? report.attackerBody.GetComponent<Behavior>() : null;
                if (behavior) behavior.Killed();
            };
        }

        // While charges are poured, damage from the attacker's Secondary, Utility and Special skills
        // is amplified per poured stack. The buff lives for 2s, so a hit registered slightly after
        // the skill is caught too.
        private static void TakeDamageProcess(On.RoR2.HealthComponent.orig_TakeDamageProcess orig, HealthComponent self, DamageInfo damageInfo)
        {
            // Any exception is logged and swallowed so that orig still runs and the hit itself
            // goes through.
            try
            {
                if (NetworkServer.active && damageInfo != null && damageInfo.attacker && pouredBuff
                    && (damageInfo.damageType.damageSource & (DamageSource.Utility | DamageSource.Special | DamageSource.Secondary)) != 0)
                {
                    var body = damageInfo.attacker.GetComponent<CharacterBody>();
                    // Zero stacks, whether from no attacker body or nothing poured, leaves the
                    // damage untouched.
                    int stacks = body ? body.GetBuffCount(pouredBuff) : 0;
                    if (stacks > 0 && body.inventory)
                    {
                        int scrolls = body.inventory.GetItemCountEffective(SageItems.scroll);
                        // A body with poured stacks but no copies left clamps to index 0 and still
                        // gets +35% per stack.
                        damageInfo.damage *= 1f + stacks * bonus[Mathf.Clamp(scrolls, 1, maxCharges) - 1];
                    }
                }
            }
            catch (System.Exception e) { Log.Error("Myoboku Scroll: " + e); }
            orig(self, damageInfo);
        }

        public class Behavior : CharacterBody.ItemBehavior
        {
            /// <summary>
            /// killTimer and waveTimer count down every physics step and may go negative; only a
            /// value above zero blocks a kill charge or a wave.
            /// </summary>
            private float stillTimer, passiveTimer, killTimer, waveTimer;
            /// <summary>
            /// Set only after Start subscribes on the server, so on clients every method below
            /// returns early.
            /// </summary>
            private bool listening;

            public void Killed()
            {
                // Kill charges need at least two copies and come at most once every 3s.
                if (!listening || !body || stack < 2 || killTimer > 0f) return;
                killTimer = killEvery;
                Gain();
            }

            private void Start()
            {
                if (!NetworkServer.active || !body) return;
                body.onSkillActivatedServer += OnSkillActivated;
                listening = true;
            }

            private void OnDestroy()
            {
                if (!listening || !body) return;
                body.onSkillActivatedServer -= OnSkillActivated;
                // Charges are cleared so a body that loses the behaviour does not keep a stored
                // bonus.
                if (NetworkServer.active && chargeBuff) body.SetBuffCount(chargeBuff.buffIndex, 0);
            }

            private void FixedUpdate()
            {
                if (!listening || !body || !chargeBuff) return;
                killTimer -= Time.fixedDeltaTime;
                waveTimer -= Time.fixedDeltaTime;

                if (body.GetNotMoving())
                {
                    stillTimer += Time.fixedDeltaTime;
                    // With one copy the threshold is 1s and the timer restarts after each gain, so
                    // standing still for 3s in a row gains three charges, one per second.
                    if (stillTimer >= stillNeeded[Mathf.Clamp(stack, 1, maxCharges) - 1])
                    {
                        stillTimer = 0f;
                        Gain();
                    }
                }
                else stillTimer = 0f;

                // This timer runs whether or not the body moves, and it resets even when Gain is
                // at the cap, so that charge is dropped rather than queued.
                passiveTimer += Time.fixedDeltaTime;
                if (passiveTimer >= passive)
                {
                    passiveTimer = 0f;
                    Gain();
                }
            }

            private void Gain()
            {
                int held = body.GetBuffCount(chargeBuff);
                // At three charges Gain does nothing, so stillness, the timer and kills are all
                // capped the same way.
                if (held >= maxCharges) return;
                body.SetBuffCount(chargeBuff.buffIndex, held + 1);
                // The clip depends on how many charges were held before this one; counts past the
                // array's end reuse its last clip.
                Util.PlaySound(SageSounds.chargeGained[Mathf.Min(held, SageSounds.chargeGained.Length - 1)], gameObject);
            }

            private void OnSkillActivated(GenericSkill skill)
            {
                var sl = body.skillLocator;
                // Only the Secondary, Utility and Special slots qualify; the primary check also
                // rejects a skill that sits in both the primary slot and another slot.
                if (!sl || skill == sl.primary || (skill != sl.secondary && skill != sl.utility && skill != sl.special)) return;
                int held = body.GetBuffCount(chargeBuff);
                if (held <= 0) return;

                body.SetBuffCount(chargeBuff.buffIndex, 0);
                // Old poured stacks are cleared first, so the bonus reflects only this spend and
                // not one still running from the last.
                body.ClearTimedBuffs(pouredBuff);
                // Each timed stack is added separately with its own 2s lifetime, so GetBuffCount
                // in the damage hook returns held.
                for (int i = 0; i < held; i++) body.AddTimedBuff(pouredBuff, window);
                Util.PlaySound(SageSounds.chargePoured, gameObject);
                if (SageAssets.kumiteWaveEffect) EffectManager.SpawnEffect(SageAssets.kumiteWaveEffect, new EffectData { origin = body.corePosition }, true);

                // Stack 3, all three poured: a wave, at most once every 6s, and the poured skill
                // recharges by half its cooldown.
                if (stack < maxCharges || held < maxCharges || waveTimer > 0f || !body.teamComponent) return;
                // The 6s lockout starts here; spending three charges inside it still grants the
                // poured bonus but no wave or cooldown refund.
                waveTimer = waveEvery;
                new BlastAttack
                {
                    // With no falloff, every enemy within 15m takes the full 20× damage, and the
                    // self filter keeps the owner out.
                    attacker = gameObject,
                    inflictor = gameObject,
                    teamIndex = body.teamComponent.teamIndex,
                    position = body.corePosition,
                    radius = waveRadius,
                    baseDamage = body.damage * waveDamage,
                    procCoefficient = waveProc,
                    crit = body.RollCrit(),
                    falloffModel = BlastAttack.FalloffModel.None,
                    attackerFiltering = AttackerFiltering.NeverHitSelf,
                    damageColorIndex = DamageColorIndex.WeakPoint,
                    damageType = DamageTypeCombo.Generic,
                }.Fire();
                if (SageAssets.kumiteWaveEffect)
                    EffectManager.SpawnEffect(SageAssets.kumiteWaveEffect, new EffectData
                    {
                        origin = body.corePosition,
                        scale = waveRadius
                    }, true);
                // Half the skill's final recharge interval is credited at once, e.g. a 10s
                // cooldown gets 5s back.
                skill.RunRecharge(skill.finalRechargeInterval * 0.5f);
            }
        }
    }
}
