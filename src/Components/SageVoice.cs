using NarutoSageMod.Modules;
using NarutoSageMod.Survivors.NarutoSage.SixTails;
using RoR2;
using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage.Components
{
    //Watches the body for the moments Naruto talks about: getting hurt, resting in sage mode, and the
    //replenished-energy moment at the end of a rest.
    //Everything goes through StormVoice, which drops nothing: every line rides on an existing beat here
    //(a body going down, a stance finishing) rather than deciding its own cadence.
    public partial class SageVoice : MonoBehaviour
    {
        /// <summary>
        /// A heavy hit is a drop of at least 15% of full combined health between two frames; for
        /// example, 150 out of 1000.
        /// </summary>
        const float heavyHit = 0.15f;
        const float hurtCooldown = 4f;
        const float meditateCooldown = 25f;
        const float fullCooldown = 30f;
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
        int lastCharges;

        void Start()
        {
            body = GetComponent<CharacterBody>();
            health = GetComponent<HealthComponent>();
            born = Time.time;
            if (health) lastHealth = health.combinedHealth;
        }
    }
}
