using KizunaMod;
using NarutoSageMod.Survivors.NarutoSage.Components;
using NarutoSageMod.Survivors.NarutoSage.SkillStates;
using RoR2;
using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage.Bonds
{
	/// <summary>
	/// Sage Rasengan barrage: he appears at a flank, forms the ball with
	/// his clones, is catapulted up, grows it at the top of the leap and
	/// dives onto the target for a launching blast.
	/// </summary>
	public class RasenTarenganSage : SageKizunaPart
    {
		const int poured = 3;
		const float formTime = 0.4f;
		const float apexGrowth = 1.35f;
		const float throwDelay = 0.18f;
		const float apexSide = 0.9f;
		const float landSide = 0.8f;
		const float leapArc = 2f;
		const float launchForce = 3000f;
		Vector3 stand;
		Vector3 leapFrom;
		bool leaping;
		bool formedHold;
		Vector3 Apex => Frame(apexSide, 0f, combo["apexHeight"]);

		public override void OnEnter()
		{
			base.OnEnter();
			// Without combo data the state does nothing. FixedUpdate and Update check this as
			// well.
			if (combo == null)
				return;
			Smoke(characterBody.corePosition, 1.4f);
			stand = Appear(Frame(combo["standSide"], -combo["standDistance"], 0f));
			Smoke(stand + Vector3.up * 0.6f, 1.6f);
			Util.PlaySound(SageSounds.summonPuff, gameObject);
			PlayCrossfade("FullBody, Override", "ArmsCrossed", 0.1f);
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			if (combo == null)
				return;
			if (Passed("sage"))
				SageFlare();
			if (Passed("form"))
				Form();
			if (Passed("leap"))
				Leap();
			if (Passed("apex"))
				AtApex();
			if (Passed("dive"))
			{
				PlayCrossfade("FullBody, Override", "RasenganAirFall", 0.05f);
				DismissHelpers();
				Util.PlaySound(SageSounds.rasenganDash, gameObject);
			}
			if (Passed("impact"))
				Impact();

			// The clones bring him up in the air on his leap — he rises out
			// of it, then holds (below) while it finishes.
			float riseFrom = combo["leap"] + throwDelay;
			if (leaping && fixedAge >= riseFrom && fixedAge < combo["apex"])
				Track(Arc(leapFrom, Apex, (fixedAge - riseFrom) / (combo["apex"] - riseFrom), leapArc), 150f);
			else if (fixedAge >= combo["apex"] && fixedAge < combo["dive"])
				Track(Apex, 150f); // hanging, orb growing
			else if (fixedAge >= combo["dive"] && fixedAge < combo["impact"])
				Track(Vector3.Lerp(Apex, Frame(landSide, 0f, 0f),
					(fixedAge - combo["dive"]) / (combo["impact"] - combo["dive"])), 150f);
			else
				Hold();
			Face(forward);
		}

		void SageFlare()
        {
			// The start of the art: a kumite wave at his head, the forming
			// sounds, and energy streaks out from him to the clone spots.
			Transform head = FindModelChild("Head");
			if (SageAssets.kumiteWaveEffect)
				EffectManager.SpawnEffect(SageAssets.kumiteWaveEffect, new EffectData
				{
					origin = head ? head.position : characterBody.corePosition
				}, false);
			Util.PlaySound(SageSounds.rasenganForm, gameObject);
			Util.PlaySound(SageSounds.chargePoured, gameObject);
			if (SageKizuna.energyStreakEffect)
            {
				// The streaks start 0.4 units above his core.
				Vector3 mouth = characterBody.corePosition + Vector3.up * 0.4f;
				// One streak goes to each of the eight clone stations.
				for (int station = 0; station < 8; station++)
					EffectManager.SpawnEffect(SageKizuna.energyStreakEffect, new EffectData
					{
						origin = KizunaCombos.TarenganCloneSpot(combo, target, forward, station) + Vector3.up,
						start = mouth
					}, false);
			}
		}

		void Form()
        {
			PlayCrossfade("FullBody, Override", "RasenganForm", "Roll.playbackRate", formTime, 0.08f);
			Util.PlaySound(SageSounds.rasenganForm, gameObject);
			// The ball comes off his outstretched hand as a small whirling
			// orb and grows.
			float full = BigBallRasengan.OrbScale(poured);
			// The orb starts at 30% of full size and eases up to full over formTime+0.3 = 0.7s.
			FormOrb(SageAssets.rasenganOrbPrefab, "RasenganPoint", full * 0.3f, full, formTime + 0.3f);
			SummonHelpers("RasenganForm", "RasenganCharge", formTime);
		}

		// After the form, he holds the charge pose until the leap.
		public override void Update()
        {
			base.Update();
			// The charge pose is played once, and only if the form ends before the leap mark.
			if (combo != null && !formedHold && fixedAge >= combo["form"] + formTime &&
				fixedAge < combo["leap"])
            {
				formedHold = true;
				PlayCrossfade("FullBody, Override", "RasenganCharge", 0.1f);
			}
		}

		void Leap()
        {
			leaping = true;
			leapFrom = characterBody.footPosition;
			// The form clones leave before the catapult clones arrive.
			DismissHelpers();
			PlayCrossfade("FullBody, Override", "CloneCatapult", "Roll.playbackRate", SageAnimator.ClipLength("CloneCatapult"), 0.05f);
			// The clones come in with the catapult: running in just before
			// he lifts, carrying him up with them.
			Transform model = GetModelTransform();
			SageClone.Spawn(model, "CloneCatapultClone1", throwDelay + formTime, 1f, false, 0f);
			SageClone.Spawn(model, "CloneCatapultClone2", throwDelay + formTime, 1f, false, 0f);
			Util.PlaySound(SageSounds.catapultLaunch, gameObject);
		}

		void AtApex()
        {
			// At the top of the leap the orb grows once more while the
			// clones play the air start.
			PlayCrossfade("FullBody, Override", "RasenganAirStart", "Roll.playbackRate", combo["dive"] - combo["apex"], 0.05f);
			SummonHelpers("RasenganAirStart", null, combo["dive"] - combo["apex"]);
			if (orb)
				GrowOrb(BigBallRasengan.OrbScale(poured) * apexGrowth,
					combo["dive"] - combo["apex"]);
			Util.PlaySound(SageSounds.rasenShurikenForm, gameObject);
		}

		void Impact()
        {
			PlayCrossfade("FullBody, Override", "RasenganAirLand", "Roll.playbackRate", 1f, 0.04f);
			ClearOrb();
			// Only the authority fires the blast. The effects below are spawned locally,
			// untransmitted, on every instance.
			if (isAuthority)
			{
				BlastAttack blast = FinalBlast(DamageTypeCombo.GenericSecondary | DamageType.Stun1s);
				blast.baseForce = 800f;
				// The upward bonus force gives the launch. The wind mark lets the sage's own hit
				// handler count this blast as an ART.
				blast.bonusForce = Vector3.up * launchForce;
				KizunaMarks.Mark(blast, KizunaMarks.wind);
				blast.Fire();
			}
			if (SageAssets.rasenganBlastEffect)
				EffectManager.SpawnEffect(SageAssets.rasenganBlastEffect, new EffectData
				{
					origin = target + Vector3.up,
					scale = combo.radius * 0.75f
				}, false);
			if (SageAssets.impactEffect)
				EffectManager.SpawnEffect(SageAssets.impactEffect, new EffectData
				{
					origin = target,
					scale = combo.radius * 0.6f
				}, false);
			if (SageAssets.rasenganBlastSoundEvent)
				EffectManager.SimpleSoundEffect(SageAssets.rasenganBlastSoundEvent.index, target, false);
			ShakeEmitter.CreateSimpleShakeEmitter(target, new Wave
			{
				amplitude = 5f,
				frequency = 25f,
				cycleOffset = 0f
			}, 0.6f, combo.radius * 4f, true);
		}
	}
}
