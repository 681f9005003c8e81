using EntityStates;
using KizunaMod;
using NarutoSageMod.Survivors.NarutoSage.Components;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using R2API;
using NarutoSageMod.Forms;
using NarutoSageMod.Modules;
using RoR2;

namespace NarutoSageMod.Survivors.NarutoSage.Bonds
{
	/// <summary>
	/// Sage of the Six Paths' part of the bond: its own parts, its rivalry
	/// and the acts of kindness it keeps to.
	/// </summary>
	internal static partial class SageKizuna
    {
		const float cloneEnergyRange = 60f;
		const float cloneEnergySeconds = 3f;
		const float sealRange = 40f;
		const float sealPoints = 4f;
		const float kunaiReach = 6f;
		const float flashReach = 40f;
		public static GameObject energyStreakEffect;
		const float clonePoints = 1f;
		const float chibakuPoints = 3f;

		public static void Init(AssetBundle assetBundle)
        {
			// The bonded charge effect, 1.2 seconds long.
			GameObject chargeEffect = Asset.LoadEffect(assetBundle, "KizunaChargeSage", true);
			if (chargeEffect)
            {
				// The effect stays where it was spawned instead of following the referenced
				// transform.
				chargeEffect.GetComponent<DestroyOnTimer>().duration = 1.2f;
				chargeEffect.GetComponent<EffectComponent>().positionAtReferencedTransform = false;
			}
			// His travelling charge: energy that's seen to leave somewhere
			// and arrive where it goes.
			energyStreakEffect = Asset.LoadEffect(assetBundle, "KizunaEnergyStreak");
			if (energyStreakEffect)
			{
				energyStreakEffect.GetComponent<DestroyOnTimer>().duration = 1.1f;
				energyStreakEffect.GetComponent<VFXAttributes>().DoNotPool = true;
				energyStreakEffect.AddComponent<EnergyStreak>();
			}

			Kizuna.RegisterCharacter("NarutoSageBody", FormController.Shown, chargeEffect);
			KizunaRivals.RegisterMastery("NarutoSageBody", true, FormMastery.AddLevels);
			Kizuna.RegisterPart<EntonRasenShurikenSage>("EntonRasenShuriken", "NarutoSageBody");
			Kizuna.RegisterPart<RasenTarenganSage>("RasenTarengan", "NarutoSageBody");
			Kizuna.RegisterPart<GoemonSage>("Goemon", "NarutoSageBody");
			Kizuna.RegisterPart<HiraishinRasenShurikenSage>("HiraishinRasenShuriken", "NarutoSageBody");
			// Each part registered above is also added as an entity state. Keep the two lists in
			// step.
			Content.AddEntityState(typeof(EntonRasenShurikenSage));
			Content.AddEntityState(typeof(RasenTarenganSage));
			Content.AddEntityState(typeof(GoemonSage));
			Content.AddEntityState(typeof(HiraishinRasenShurikenSage));

			Kizuna.RegisterPart<KuramaKumiteSage>("KuramaKumite", "NarutoSageBody");
			Kizuna.RegisterPart<SwapShurikenSage>("SwapShuriken", "NarutoSageBody");
			Content.AddEntityState(typeof(KuramaKumiteSage));
			Content.AddEntityState(typeof(SwapShurikenSage));

			Kizuna.RegisterPart<IceSongSage>("IceSong", "NarutoSageBody");
			Content.AddEntityState(typeof(IceSongSage));
			Kizuna.RegisterPart<MistKumiteSage>("MistKumite", "NarutoSageBody");
			Content.AddEntityState(typeof(MistKumiteSage));

			SageValley.Register();

			Kizuna.RegisterCheck("NarutoSage.Meditating", body => body.HasBuff(SageBuffs.meditatingBuff));
			Kizuna.Share("NarutoSage.KumiteWave", SageAssets.kumiteWaveEffect);
			Kizuna.Share("NarutoSage.EnergyStreak", energyStreakEffect);

			Kizuna.On("NarutoShippuden.CloneGone", OnNarutoCloneGone);
			Kizuna.On("SasukeRinnegan.ChibakuCaught", signal => Points(signal, chibakuPoints));
			Kizuna.On("SasukeShippuden.Transformed", OnSasukeTransformed);
			// A new stage forgets when ARTs were last told.
			Stage.onServerStageBegin += _ => lastArtTold.Clear();

			GuardianOrb.Init();
			BlackShuriken.Init();
		}

		/// <summary>
		/// The rivalry: a partner transforming nearby fills the sage's
		/// Natural Energy charges and adds Senjutsu.
		/// </summary>
		static void OnSasukeTransformed(Kizuna.Signal signal)
        {
			if (!signal.source)
				return;
			foreach (CharacterBody sage in Kizuna.Partners(signal.source, "NarutoSageBody"))
            {
				// Only sages within 40 units of the transforming partner gain anything.
				if ((sage.corePosition - signal.source.corePosition).sqrMagnitude > sealRange * sealRange)
					continue;
				int added = 0;
				// This keeps adding charges until AddCharge refuses. added counts how many went
				// in.
				while (NaturalEnergy.AddCharge(sage))
					added++;
				Senjutsu.Add(sage, sealPoints);
				// At least two puffs appear, even when no charge was added. They sit 5 units out
				// at 30, 150 and 270 degrees. A fourth puff would repeat 30 degrees.
				for (int i = 0; i < Mathf.Max(2, added); i++)
				{
					Vector3 spot = sage.corePosition +
						Quaternion.Euler(0f, 120f * i + 30f, 0f) * Vector3.forward * 5f;
					if (SageAssets.summonSmokeEffect)
						EffectManager.SpawnEffect(SageAssets.summonSmokeEffect, new EffectData
						{
							origin = spot,
							scale = 1.5f
						}, true);
					if (energyStreakEffect)
						EffectManager.SpawnEffect(energyStreakEffect, new EffectData
						{
							origin = sage.corePosition,
							start = spot
						}, true);
				}
				Kizuna.Thread(signal.source, sage);
			}
		}

		/// <summary>
		/// The shuriken's answer: if it passes close to a partner's kunai,
		/// returns the marked enemy nearest that kunai, the one the Flying
		/// Thunder God should carry the hit to; otherwise null.
		/// </summary>
		public static CharacterBody HiraishinLeap(GameObject owner, Vector3 shuriken)
		{
			CharacterBody sage = owner ? owner.GetComponent<CharacterBody>() : null;
			if (!sage)
				return null;
			foreach (CharacterBody minato in Kizuna.Partners(sage, "MinatoBody"))
				foreach (Vector3 kunai in Kizuna.Places("Minato.Kunai", minato))
				{
					// The shuriken must pass within 6 units of a kunai.
					if ((kunai - shuriken).sqrMagnitude > kunaiReach * kunaiReach)
						continue;
					CharacterBody target = SealedNearest(kunai, sage);
					if (!target)
						continue;
					GameObject flash = Kizuna.Shared("Minato.Flash");
					if (flash)
					{
						EffectManager.SpawnEffect(flash, new EffectData
						{
							origin = shuriken,
							scale = 2.5f
						}, true);
						EffectManager.SpawnEffect(flash, new EffectData
						{
							origin = target.corePosition,
							scale = 2.5f
						}, true);
					}
					Kizuna.Thread(minato, sage);
					// The first kunai with a marked enemy within reach decides the target. Later
					// kunai and partners are not looked at.
					return target;
				}
			return null;
		}

		static CharacterBody SealedNearest(Vector3 point, CharacterBody sage)
		{
			// A sage with no team component is treated as a player.
			TeamIndex team = sage.teamComponent ? sage.teamComponent.teamIndex : TeamIndex.Player;
			CharacterBody best = null;
			// Only marked enemies within 40 units of the kunai count. The mark check runs only on
			// bodies closer than the best so far.
			float bestSq = flashReach * flashReach;
			foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
			{
				if (!body || !body.healthComponent || !body.healthComponent.alive ||
					!body.teamComponent || !TeamManager.IsTeamEnemy(team, body.teamComponent.teamIndex))
					continue;
				float sq = (body.corePosition - point).sqrMagnitude;
				if (sq < bestSq && Kizuna.Check("Minato.Marked", body))
				{
					bestSq = sq;
					best = body;
				}
			}
			return best;
		}

		/// <summary>
		/// His gathering: a partner's clone going away nearby adds Natural
		/// Energy progress and Senjutsu, with his travelling charge seen to
		/// start where the clone was.
		/// </summary>
		static void OnNarutoCloneGone(Kizuna.Signal signal)
		{
			if (!signal.source)
				return;
			foreach (CharacterBody sage in Kizuna.Partners(signal.source, "NarutoSageBody"))
            {
				// The sage must be within 60 units of where the clone went, not of the clone's
				// owner.
				if ((sage.corePosition - signal.point).sqrMagnitude > cloneEnergyRange * cloneEnergyRange)
					continue;
				NaturalEnergy.AddProgress(sage, cloneEnergySeconds);
				Senjutsu.Add(sage, clonePoints);
				if (energyStreakEffect)
					EffectManager.SpawnEffect(energyStreakEffect, new EffectData
					{
						origin = sage.corePosition,
						start = signal.point
					}, true);
				Kizuna.Thread(signal.source, sage);
			}
		}

		/// <summary>Sage damage landing: his ARTs call the gift.</summary>
		public static void OnHit(DamageReport report)
		{
			DamageInfo info = report.damageInfo;
			CharacterBody attacker = report.attackerBody;
			// Damage-over-time ticks are excluded, so burns and bleeds never count as an ART
			// landing.
			if (!NetworkServer.active || !report.victimBody ||
				(info.damageType.damageType & DamageType.DoT) != 0)
				return;
			// ARTs make it land — the kit's blasts carry the wind mark.
			if (KizunaMarks.Has(info, KizunaMarks.wind) &&
				report.attackerTeamIndex != report.victimTeamIndex)
				ArtLanded(attacker, (info.damageType.damageSource & DamageSource.Special) != 0);
		}

		// When each sage's ART was last told, by special or not — one call
		// per ART, not one per blast.
		static readonly Dictionary<(CharacterBody, bool), float> lastArtTold = new Dictionary<(CharacterBody, bool), float>();
		const float artToldInterval = 2f;

		static void ArtLanded(CharacterBody sage, bool special)
		{
			// Each (sage, special) pair is told at most once per 2s of fixed time. Told at 10.0, a
			// blast at 11.5 is ignored and one at 12.0 tells again.
			if (lastArtTold.TryGetValue((sage, special), out float last) &&
				Time.fixedTime - last < artToldInterval)
				return;
			// The time is stored before Drop runs, so anything Drop triggers within the window is
			// ignored.
			lastArtTold[(sage, special)] = Time.fixedTime;
			SageGift.Drop(sage);
			Kizuna.Raise("NarutoSage.ArtHit", sage, sage.corePosition);
		}

		static void Points(Kizuna.Signal signal, float points)
        {
			if (!signal.source)
				return;
			foreach (CharacterBody sage in Kizuna.Partners(signal.source, "NarutoSageBody"))
            {
				// Points reach every partner sage, with no distance check.
				Senjutsu.Add(sage, points);
				Kizuna.Thread(signal.source, sage);
			}
		}

		/// <summary>A kumite hit landing on an enemy, raised for partners.</summary>
		public static void KumiteLanded(DamageReport report)
        {
			if (NetworkServer.active && report.victim && report.victim.alive &&
				report.attackerTeamIndex != report.victimTeamIndex)
				Kizuna.Raise("NarutoSage.KumiteHit", new Kizuna.Signal
				{
					source = report.attackerBody,
					other = report.victimBody,
					point = report.victimBody.corePosition
				});
        }

		/// <summary>His Natural Energy filling, for his own part's answer.</summary>
		public static void EnergyGained(CharacterBody sage)
        {
			if (NetworkServer.active && sage)
				Kizuna.Raise("NarutoSage.EnergyGained", sage, sage.corePosition);
        }
	}

	/// <summary>
	/// The charge made visible: a streak from its start point to where the
	/// effect was spawned, arcing a little on the way.
	/// </summary>
	public class EnergyStreak : MonoBehaviour
    {
		public const float flightTime = 0.5f;
		const float arcHeight = 1.5f;
		Vector3 from;
		Vector3 to;
		float age;
		bool landed;

		void Start()
        {
			EffectComponent effect = GetComponent<EffectComponent>();
			to = transform.position;
			// The streak moves from effectData.start to where it was spawned. With no effect data
			// it stays put.
			from = effect && effect.effectData != null ? effect.effectData.start : to;
			transform.position = from;
			TrailRenderer trail = GetComponent<TrailRenderer>();
			// Clearing the trail drops the segment that would run from the spawn point to the
			// start point.
			if (trail)
				trail.Clear();
		}

		void Update()
        {
			if (landed)
				return;
			age += Time.deltaTime;
			float t = Mathf.Clamp01(age / flightTime);
			// The arc is a parabola on top of the straight line. It peaks at t=0.5 at 1.5*4*0.25 =
			// 1.5 units above the midpoint.
			transform.position = Vector3.Lerp(from, to, t) + Vector3.up * (arcHeight * 4f * t * (1f - t));
			if (t < 1f)
				return;
			landed = true;
			// Everything already spawned keeps playing its own life out,
			// but the spray and the trail of THIS streak end where it lands
			// — so what's seen is a handoff, not a beam from A to B.
			ParticleSystem[] particles = GetComponentsInChildren<ParticleSystem>();
			for (int i = 0; i < particles.Length; i++)
				particles[i].Stop(true, ParticleSystemStopBehavior.StopEmitting);
			TrailRenderer trail = GetComponent<TrailRenderer>();
			if (trail)
				trail.emitting = false;
		}
    }
}
