/*
 * Gathers natural energy on the server as buff stacks on the body. FixedUpdate fills the charges
 * once, then runs a passive clone clock scaled by a periodically refreshed gather rate, plus a
 * meditation clock while the body keeps still. Whichever clock reaches its interval first adds one
 * charge and resets both. AddProgress, OnBlowLanded, AddCharge and Break feed or empty the same
 * clocks and stacks from outside. Update spawns or fades the gathering effect by watching the
 * meditating buff.
 */
using KinematicCharacterController;
using System;
using KizunaMod;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using NarutoSageMod.Survivors.NarutoSage.Bonds;
using NarutoSageMod.Survivors.NarutoSage.SixTails;

namespace NarutoSageMod.Survivors.NarutoSage.Components
{
    public partial class NaturalEnergy : MonoBehaviour
    {
        private float cloneTimer;
        /// <summary>
        /// This multiplies fixedDeltaTime for both clocks and is refreshed from
        /// SageKizuna.GatherRate every rateInterval seconds.
        /// </summary>
        private float gatherRate = 1f;
        private const float rateInterval = 0.5f;
	/// <summary>
	/// Because this starts at zero, the first FixedUpdate that is not transformed fetches the rate
	/// at once.
	/// </summary>
	private float rateTimer;

	public static void AddProgress(CharacterBody body, float seconds)
	{
	    NaturalEnergy n = body ? body.GetComponent<NaturalEnergy>() : null;
	    if (NetworkServer.active && n)
	    {
	        // The seconds go in without gatherRate scaling. If the charges are full, the next
	        // FixedUpdate zeroes them again.
	        n.cloneTimer += seconds;
	    }
	}

	/// <summary>One natural energy point, stilled or not.</summary>
	public static bool AddCharge(CharacterBody body)
	{
	    NaturalEnergy n = body ? body.GetComponent<NaturalEnergy>() : null;
	    // Returns false when nothing is added, so callers can tell a refused charge from a granted
	    // one.
	    if (!NetworkServer.active || !n || SixTailsContent.IsTransformed(body))
	    {
	        return false;
	    }
	    int stacks = body.GetBuffCount(SageBuffs.naturalEnergyBuff);
	    if (stacks >= SageStaticValues.maxCharges)
	    {
                return false;
	    }
	    n.SetStacks(SageBuffs.naturalEnergyBuff, stacks + 1);
	    SageKizuna.EnergyGained(body);
	    return true;
	}

	/// <summary>
	/// Progress from blows is gained at most once per physics step, however many bodies are hit.
	/// </summary>
	public bool OnBlowLanded()
	{
	    float now = Time.fixedTime;
	    if (now == lastBlowTime)
	    {
	        return false;
	    }
	    lastBlowTime = now;
	    // FixedUpdate checks this against the interval on the next step.
	    cloneTimer += SageStaticValues.cloneHastePerBlow;
	    return true;
	}

        public static void Break(CharacterBody body)
        {
            NaturalEnergy energy = body ? body.GetComponent<NaturalEnergy>() : null;
            if (!NetworkServer.active || !energy)
            {
                return;
            }
            energy.cloneTimer = 0f;
            energy.meditateTimer = 0f;
            // With stillTime cleared, meditation has to wait through the whole meditationDelay
            // again.
            energy.stillTime = 0f;
            energy.SetStacks(SageBuffs.naturalEnergyBuff, 0);
            energy.SetStacks(SageBuffs.energyProgressBuff, 0);
        }

        private void FixedUpdate()
        {
            if (!NetworkServer.active || !body)
            {
                return;
            }
            if (!filled)
            {
                // This runs once per component, so the body starts with every charge.
                filled = true;
                SetStacks(SageBuffs.naturalEnergyBuff, SageStaticValues.maxCharges);
            }
            if (SixTailsContent.IsTransformed(body))
            {
                // While transformed, natural energy does not gather: both clocks return to zero
                // and neither progress nor meditation shows.
                cloneTimer = 0f;
                meditateTimer = 0f;
                stillTime = 0f;
                SetStacks(SageBuffs.energyProgressBuff, 0);
                SetStacks(SageBuffs.meditatingBuff, 0);
                return;
            }
            rateTimer -= Time.fixedDeltaTime;
            if (rateTimer <= 0f)
	    {
	        rateTimer = rateInterval;
                gatherRate = SageKizuna.GatherRate(body);
	    }
            float step = Time.fixedDeltaTime * gatherRate;
            int stacks = body.GetBuffCount(SageBuffs.naturalEnergyBuff);
            if (KeepingStill())
            {
                stillTime += Time.fixedDeltaTime;
            }
            else
            {
                // Any movement resets stillness and meditation progress, but the clone clock keeps
                // running.
                stillTime = 0f;
                meditateTimer = 0f;
            }
            bool full = stacks >= SageStaticValues.maxCharges;
            bool meditating = !full && stillTime >= SageStaticValues.meditationDelay;
            if (full)
            {
                cloneTimer = 0f;
                meditateTimer = 0f;
            }
            else
            {
                cloneTimer += step;
                if (meditating)
                {
                    meditateTimer += step;
                }
                // For example, with an interval of 10 and a gatherRate of 2, cloneTimer gains 2
                // each second and fills after 5 seconds.
                if (cloneTimer >= SageStaticValues.cloneGatherInterval || meditateTimer >= SageStaticValues.meditationInterval)
                {
                    // The meditation event fires only when the meditation clock itself reached its
                    // interval. Resetting both clocks afterwards keeps each step to one charge at
                    // most.
                    if (meditateTimer >= SageStaticValues.meditationInterval && NaturalEnergy.onMeditationCharge != null)
                    {
                        NaturalEnergy.onMeditationCharge(body);
                    }
                    cloneTimer = 0f;
                    meditateTimer = 0f;
                    SetStacks(SageBuffs.naturalEnergyBuff, stacks + 1);
                    SageKizuna.EnergyGained(body);
                }
            }
            float progress = Mathf.Max(cloneTimer / SageStaticValues.cloneGatherInterval, meditateTimer / SageStaticValues.meditationInterval);
            // Progress is shown in tenths, so 0.57 of an interval shows 5 stacks. The clamp to 9
            // keeps a finished interval from showing 10, and a full body shows 0.
            SetStacks(SageBuffs.energyProgressBuff, full ? 0 : Mathf.Clamp(Mathf.FloorToInt(progress * 10f), 0, 9));
            SetStacks(SageBuffs.meditatingBuff, meditating ? 1 : 0);
        }

	private void Update()
	{
	    bool meditating = body && body.HasBuff(SageBuffs.meditatingBuff);
	    // The effect is created once, under the model's Chest child when one is found and
	    // otherwise under this object.
	    if (meditating && !gather && SageAssets.energyGatherPrefab)
	    {
	        Transform chest = body.modelLocator && body.modelLocator.modelTransform ? body.modelLocator.modelTransform.GetComponent<ChildLocator>().FindChild("Chest") : null;
	        gather = UnityEngine.Object.Instantiate<GameObject>(SageAssets.energyGatherPrefab, chest ? chest : base.transform);
	        gather.transform.localPosition = Vector3.zero;
	        gather.transform.rotation = Quaternion.identity;
	        return;
	    }
	    if (!meditating && gather)
	    {
	        ParticleSystem[] systems = gather.GetComponentsInChildren<ParticleSystem>();
	        foreach (ParticleSystem particles in systems)
	        {
	            // Emission stops and the destroy waits one second, so the particles already out
	            // can finish.
	            particles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
	        }
	        UnityEngine.Object.Destroy(gather, 1f);
	        // Dropping the reference lets the next meditation spawn a new effect while the old one
	        // fades.
	        gather = null;
	    }
	}

	private void OnDestroy()
	{
	    if (gather)
	    {
	        // If the component is destroyed mid-meditation, the effect goes with it.
	        UnityEngine.Object.Destroy(gather);
	    }
	}
    }
}
