using NarutoSageMod.Modules;
using NarutoSageMod.Survivors.NarutoSage.SixTails;
using RoR2;
using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage.Components
{
    //Watches the body for the moments Naruto talks about: getting hurt, resting in sage mode, and the
    //replenished-energy moment at the end of a rest (or rechecked between gathers when not resting).
    //Everything goes through StormVoice, which drops nothing: every line rides on an existing beat here
    //(a body going down, a stance finishing) rather than deciding its own cadence.
    public class SageVoice : MonoBehaviour
    {
        /// <summary>
        /// A heavy hit is a drop of at least 15% of full combined health between two frames; for
        /// example, 150 out of 1000.
        /// </summary>
        const float heavyHit = 0.15f;
        const float hurtCooldown = 4f;
        const float meditateCooldown = 25f;
        const float fullCooldown = 30f;
        const float relayLineChance = 0.5f;
        const float settleTime = 5f;
        bool wasAlive = true;
        /// <summary>
        /// Starting at −99 means no cooldown blocks the first line.
        /// </summary>
        float lastHurt = -99f;
        float lastMeditate = -99f;
        float lastFull = -99f;

        CharacterBody body;
        HealthComponent health;
        float born;
        float lastHealth;
        bool wasMeditating;
        bool wasRelay;
        int lastCharges;

        void Start()
        {
            body = GetComponent<CharacterBody>();
            health = GetComponent<HealthComponent>();
            born = Time.time;
            if (health) lastHealth = health.combinedHealth;
        }

        void Update()
        {
            if (!body || !health || !wasAlive) return;
            bool six = SixTailsContent.IsTransformed(body);
            if (!health.alive)
            {
                // The death line plays once; after it, Update returns early for good.
                wasAlive = false;
                StormVoice.Say(gameObject, six ? SageVoiceLines.SixDeath : SageVoiceLines.Death, 1f, interrupt: true);
                return;
            }

            float now = Time.time;
            float hp = health.combinedHealth;
            if (lastHealth - hp >= heavyHit * health.fullCombinedHealth && now - lastHurt > hurtCooldown)
            {
                lastHurt = now;
                StormVoice.Say(gameObject, six ? SageVoiceLines.SixHurt : SageVoiceLines.Hurt);
            }
            // Health is re-sampled every frame, so only a single-frame drop counts as a heavy hit,
            // and healing never builds up toward one.
            lastHealth = hp;

            bool meditating = body.HasBuff(SageBuffs.meditatingBuff);
            bool relay = body.HasBuff(SageBuffs.relayBuff);
            int charges = body.GetBuffCount(SageBuffs.naturalEnergyBuff);

            //Only after the stage has settled - on the first frame Charges is still 0 from startup,
            //which would read as "just replenished" and fire the line the instant the fight starts.
            if (now - born > settleTime)
            {
                if (meditating && !wasMeditating && now - lastMeditate > meditateCooldown)
                {
                    lastMeditate = now;
                    StormVoice.Say(gameObject, SageVoiceLines.Meditate);
                }
                // This needs the body to have been meditating last frame, with charges rising to
                // at least 3.
                if (wasMeditating && charges >= 3 && lastCharges < charges
                      && now - lastFull > fullCooldown)
                {
                    lastFull = now;
                    StormVoice.Say(gameObject, SageVoiceLines.EnergyFull);
                }
                else if (relay && !wasRelay && now - lastFull > fullCooldown)
                {
                    //Relay never charges to three in the first place, so its own gathers are where full gets spoken.
                    lastFull = now;
                    // The relay line shares the full line's cooldown, is used only when the full
                    // line didn't fire this frame, and plays half the time.
                    StormVoice.Say(gameObject, SageVoiceLines.EnergyFull, relayLineChance);
                }
            }

            // The previous-frame values are updated during the settle time as well, so no stale
            // edge fires once it ends.
            wasMeditating = meditating;
            wasRelay = relay;
            lastCharges = charges;
        }
    }
}
