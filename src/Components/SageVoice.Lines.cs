using RoR2;
using UnityEngine;
using NarutoSageMod.Modules;
using NarutoSageMod.Survivors.NarutoSage.SixTails;
using NarutoSageMod.Survivors.NarutoSage;

namespace NarutoSageMod.Survivors.NarutoSage.Components
{
    // Voice lines for the sage's body: a heavy hit, starting to meditate, natural energy
    // filling up while meditating, and death.
    public partial class SageVoice : MonoBehaviour
    {
        void Update()
        {
            if (!body || !health)
            {
                return;
            }

            // The death line plays once; after that the body says nothing.
            if (!wasAlive) return;

            bool six = SixTailsContent.IsTransformed(body);

            if (!health.alive)
            {
                wasAlive = false;
                // The sixth-tails form picks its own death line.
                StormVoice.Say(gameObject, six ? SageVoiceLines.SixDeath : SageVoiceLines.Death, 1f, true);
                return;
            }

            float now = Time.time;

            // A heavy hit: one line, and not again inside the cooldown.
            float total = health.combinedHealth;
            if (lastHealth - total >= heavyHit * health.fullCombinedHealth && now - lastHurt > hurtCooldown)
            {
                lastHurt = now;
                StormVoice.Say(gameObject, six ? SageVoiceLines.SixHurt : SageVoiceLines.Hurt);
            }
            // Updated every frame, so the drop measured is per frame, not summed over several.
            lastHealth = total;

            bool meditating = body.HasBuff(SageBuffs.meditatingBuff);
            int charges = body.GetBuffCount(SageBuffs.naturalEnergyBuff);

            if (now - born > settleTime)
            {
                if (meditating && !wasMeditating && now - lastMeditate > meditateCooldown)
                {
                    lastMeditate = now;
                    StormVoice.Say(gameObject, SageVoiceLines.Meditate);
                }

                // Fires only when the fourth charge arrives during meditation that was already
                // running on the previous frame.
                if (wasMeditating && charges >= SageStaticValues.maxCharges && lastCharges < charges && now - lastFull > fullCooldown)
                {
                    lastFull = now;
                    StormVoice.Say(gameObject, SageVoiceLines.EnergyFull);
                }
            }

            wasMeditating = meditating;
            lastCharges = charges;
        }
    }
}
