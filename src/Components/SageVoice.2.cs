using RoR2;
using UnityEngine;
using NarutoSageMod.Modules;
using NarutoSageMod.Survivors.NarutoSage.SixTails;
using NarutoSageMod.Survivors.NarutoSage;

namespace NarutoSageMod.Survivors.NarutoSage.Components
{
    // Voice lines for the sage's body: a heavy hit, starting to meditate, natural energy
    // filling up while meditating, and death.
    public class SageVoice : MonoBehaviour
    {
        /// <summary>
        /// 0.15 means losing 15% of full combined health between two frames.
        /// </summary>
        const float heavyHit = 0.15f;    // of full combined health, in one drop
        const float hurtCooldown = 4f;
        const float meditateCooldown = 25f;
        const float fullCooldown = 30f;
        /// <summary>
        /// No meditation or full-energy lines in the first 5 s after Start; hurt and death lines
        /// still play.
        /// </summary>
        const float settleTime = 5f;     // nobody chatters over the spawn

        CharacterBody body;
        HealthComponent health;
        float born;
        float lastHealth;
        bool wasMeditating;
        int lastCharges;
        bool wasAlive = true;
        float lastHurt = -99f, lastMeditate = -99f, lastFull = -99f;

        void Start()
        {
            body = GetComponent<CharacterBody>();
            health = GetComponent<HealthComponent>();
            born = Time.time;
            // Seeded from current health so the first frame is not read as a hit from zero.
            if (health) lastHealth = health.combinedHealth;
        }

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
                if (wasMeditating && charges >= 4 && lastCharges < charges && now - lastFull > fullCooldown)
                {
                    lastFull = now;
                    StormVoice.Say(gameObject, SageVoiceLines.EnergyFull);
                }
            }

            wasMeditating = meditating;
            lastCharges = charges;
        }
    }

    // A lobby line shortly after the mannequin is shown, for the local player only.
    public class SageLobbyVoice : MonoBehaviour
    {
        const float delay = 0.25f;
        const float believeItChance = 0.1f;

        float shownAt;
        bool said;

        void OnEnable()
        {
            // Unscaled time so the lobby delay runs even when time scale is zero.
            shownAt = Time.unscaledTime;
            said = false;
        }

        void OnDisable()
        {
            // Stops the line when the mannequin is hidden.
            VoiceBox.Hush(gameObject);
        }

        void Update()
        {
            if (said || Time.unscaledTime - shownAt < delay) return;
            said = true;

            // Another player's mannequin stays quiet.
            var slot = GetComponentInParent<RoR2.SurvivorMannequins.SurvivorMannequinSlotController>();
            // Without a slot or network user the line still plays.
            if (slot && slot.networkUser && !slot.networkUser.isLocalPlayer) return;

            StormVoice.Say(gameObject, UnityEngine.Random.value < believeItChance
                ? SageVoiceLines.BelieveIt : SageVoiceLines.Lobby, 1f, true);
        }
    }
}
