/*
 * Turns a landed sage attack into falling toads for nearby allies. Init clones the toad prefab
 * into a registered effect carrying a ToadDrop component; Drop, called from ArtLanded on the
 * server, walks the allies within 60 units and, for each, picks the enemy closest to that ally's
 * aim that no earlier ally in the same call has taken. It spawns the toad effect on the ground
 * under that enemy and, fallTime later, fires a downward stun blast there. ToadDrop then animates
 * each spawned copy on every client: falling, landing, and vanishing in smoke.
 */
using KizunaMod;
using NarutoSageMod.Modules;
using NarutoSageMod.Survivors.NarutoSage.SkillStates;
using R2API;
using RoR2;
using RoR2.Orbs;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.Bonds
{
	/// <summary>
	/// Sage of the Six Paths gamakichi summons: whenever the sage's
	/// attack ART lands, a nearby ally gets a toad that drops from the
	/// sky on the enemy they can see.
	/// </summary>
	public static class SageGift
    {
		public const float allyRange = 60f;
		public const float searchRange = 40f;
		public const float aimAngle = 25f;
		public const float minDistance = 6f;
		public const float coefficient = 5f;
		public const float radius = 6f;
		public const float gap = 8f;
		public const float toadScale = 0.85f;
		public const float fallTime = 0.3f;
		public static GameObject toadEffect;

		public static void Init()
        {
			// Without the prefab, toadEffect stays null and Drop returns at once.
			if (!SageAssets.gamakichiPrefab)
				return;
			toadEffect = PrefabAPI.InstantiateClone(SageAssets.gamakichiPrefab, "SageGiftGamakichi", false);
			// The size travels in genericFloat and ToadDrop applies it, so EffectComponent must
			// not rescale the toad from effectData.scale.
			toadEffect.AddComponent<EffectComponent>().applyScale = false;
			VFXAttributes attributes = toadEffect.AddComponent<VFXAttributes>();
			// Each spawn needs a fresh instance: ToadDrop never resets age, landed or gone, so a
			// reused copy would start out already finished.
			attributes.DoNotPool = true;
			attributes.vfxPriority = VFXAttributes.VFXPriority.Always;
			// 1.4 seconds outlasts the fall (0.3) plus the stay (0.55), so the smoke puff at 0.85
			// seconds plays before the object is destroyed.
			toadEffect.AddComponent<DestroyOnTimer>().duration = 1.4f;
			toadEffect.AddComponent<ToadDrop>();
			Content.CreateAndAddEffectDef(toadEffect);
		}

		/// <summary>On a sage's attack ART. Server only.</summary>
		public static void Drop(CharacterBody sage)
        {
			if (!NetworkServer.active || !toadEffect || !KizunaGifts.IsPerson(sage))
				return;
			// Enemies that already have a toad in this call, so two allies aiming at the same
			// enemy split between it and the next-best one.
			HashSet<CharacterBody> aimed = new HashSet<CharacterBody>();
			foreach (CharacterBody ally in KizunaGifts.Receivers(sage, allyRange, default))
            {
				CharacterBody victim = Aimed(ally, aimed);
				// The victim is only added to aimed once this ally is ready, so an ally that isn't
				// ready leaves its target free for the others.
				if (!victim || !KizunaKit.Ready(ally, "SageToad", "gift", gap))
					continue;
				aimed.Add(victim);
				Vector3 ground = Kizuna.Ground(victim.footPosition, 3f, 20f);
				// Turns the toad toward the ally on a level plane.
				Vector3 facing = Kizuna.Level(ally.corePosition - ground, Vector3.forward);
				EffectManager.SpawnEffect(toadEffect, new EffectData
				{
					origin = ground,
					rotation = Quaternion.LookRotation(facing),
					genericFloat = toadScale
				}, true);
				KizunaGifts.Give(sage, ally, 2f);
				CharacterBody owner = sage;
				// The blast waits fallTime so it lands with the toad; the captured sage is checked
				// again because it may be destroyed by then.
				Kizuna.Later(fallTime, () =>
				{
					if (!owner)
						return;
					// A radius-6 blast one unit above the ground, coefficient 5, pushing hit
					// bodies down with force 1500.
					KizunaKit.Blast(owner, ground + Vector3.up, radius,
						coefficient, Vector3.down * 1500f, DamageType.Stun1s, 1f, 0f);
					if (SageAssets.kumiteWaveEffect)
						EffectManager.SpawnEffect(SageAssets.kumiteWaveEffect, new EffectData
						{
							origin = ground + Vector3.up * 0.2f,
							scale = radius
						}, true);
				});
				Log.Info($"[SageGift] Gamakichi on {victim.name} for {ally.name}");
			}
        }

		/// <summary>
		/// The enemy closest to the receiver's crosshair, within the
		/// search range and not too near.
		/// </summary>
		static CharacterBody Aimed(CharacterBody ally, HashSet<CharacterBody> taken)
        {
			if (!ally.inputBank)
				return null;
			Ray aim = ally.inputBank.GetAimRay();
			CharacterBody best = null;
			// Starting at aimAngle means only enemies within 25 degrees of the aim ray can win; an
			// enemy at 30 degrees is never picked.
			float bestAngle = aimAngle;
			foreach (CharacterBody candidate in KizunaKit.Enemies(ally,
				ally.corePosition, searchRange))
            {
				// Skips enemies already taken and any within 6 units of the ally (squared distance
				// under 36).
				if (taken.Contains(candidate) ||
					(candidate.corePosition - ally.corePosition).sqrMagnitude < minDistance * minDistance)
					continue;
				float angle = Vector3.Angle(aim.direction, candidate.corePosition - aim.origin);
				if (angle < bestAngle)
				{
					bestAngle = angle;
					best = candidate;
				}
            }
			return best;
		}
    }

	/// <summary>
	/// One gamakichi: it drops out of mid-air onto the ground, holds,
	/// and is gone in the smoke.
	/// </summary>
	public class ToadDrop : MonoBehaviour
    {
		const float stay = 0.55f;
		Vector3 ground;
		float age;
		bool placed;
		bool landed;
		bool gone;
		float scale = 1f;

		void Start()
        {
			EffectComponent effect = GetComponent<EffectComponent>();
			ground = transform.position;
			// Without effect data the toad lands where it spawned; a genericFloat of zero keeps
			// the scale at 1.
			if (effect && effect.effectData != null)
            {
				ground = effect.effectData.origin;
				transform.rotation = effect.effectData.rotation;
				if (effect.effectData.genericFloat > 0f)
					scale = effect.effectData.genericFloat;
            }
			transform.localScale = Vector3.one * scale;
			Animator animator = GetComponentInChildren<Animator>();
			if (animator)
            {
				// Keeps the idle animation playing even while the toad is off screen.
				animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
				animator.Play("Idle", 0, 0f);
			}
			placed = true;
			Place();
			Util.PlaySound(SageSounds.summonPuff, gameObject);
		}

		void Place()
        {
			float t = Mathf.Clamp01(age / SageGift.fallTime);
			// Height is 14 × (1 − t²): 14 at t = 0, 10.5 at t = 0.5 and 0 at t = 1, so the fall
			// speeds up as it goes.
			transform.position = ground + Vector3.up * (14f * (1f - t * t));
		}

		void Update()
        {
			if (!placed || gone)
				return;
			age += Time.deltaTime;
			Place();
			if (!landed && age >= SageGift.fallTime)
            {
				landed = true;
				Util.PlaySound(SageSounds.diveKickLand, gameObject);
			}
			// At 0.85 seconds the toad is hidden behind smoke; the object itself is only removed
			// later by DestroyOnTimer.
			if (age >= SageGift.fallTime + stay)
            {
				gone = true;
				if (SageAssets.summonSmokeEffect)
					EffectManager.SpawnEffect(SageAssets.summonSmokeEffect, new EffectData
					{
						origin = ground + Vector3.up * 1.5f,
						scale = 2.2f * scale
					}, false);
				Renderer[] renderers = GetComponentsInChildren<Renderer>();
				for (int i = 0; i < renderers.Length; i++)
					renderers[i].enabled = false;
			}
		}
	}
}
