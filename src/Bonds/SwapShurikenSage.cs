/*
 * A timed team move: each fixed step compares the state's age with times read from combo to form
 * an orb in hand, switch to a hold pose, throw and release it, open it into a damaging sphere at
 * Heart, tick damage inside it, and finish with one explosion. Update only moves the orb: lifted
 * while held, then eased toward Sky after release. The released and opened flags hand phases
 * between the two loops, and a null combo stops both.
 */
using KizunaMod;
using NarutoSageMod.Survivors.NarutoSage.SkillStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage.Bonds
{
	public class SwapShurikenSage : SageKizunaPart
	{
		private const int poured = 3;
		private const float formTime = 0.9f;
		private const float startScale = 0.2f;
		private const float tickPull = -500f;
		private bool holding;
		private bool released;
		private bool opened;
		private Vector3 releasePoint;
		private float sphereRadius;
		private int ticks;
		private int ticksDone;
		private Vector3 Sky => target + Vector3.up * combo["skyHeight"];
		private Vector3 Heart => target + Vector3.up * combo["sphereHeight"];

		public override void OnEnter()
		{
			base.OnEnter();
			if (combo == null)
			{
				return;
			}
			sphereRadius = combo.radius * combo["sphereShare"];
			// At least one tick is kept even when the combo value rounds to zero or below.
			ticks = Mathf.Max(1, Mathf.RoundToInt(combo["ticks"]));
			Smoke(characterBody.corePosition, 1.4f);
			Smoke(Appear(Frame(0f, -combo["standDistance"], 0f)) + Vector3.up * 0.6f, 1f);
			Util.PlaySound(SageSounds.summonPuff, gameObject);
		}

		public override void Update()
		{
			base.Update();
			if (!orb || combo == null)
			{
				return;
			}
			if (!released)
			{
				Transform holder = orb.transform.parent;
				// Lifts the orb as it grows past scale 1.4, divided by the holder's world scale to
				// stay a local offset: scale 2.2 under a holder of y scale 2 gives 0.25 * 0.8 / 2
				// = 0.1.
				float rise = 0.25f * Mathf.Max(0f, orb.transform.localScale.x - 1.4f) / Mathf.Max(0.001f, holder ? holder.lossyScale.y : 1f);
				orb.transform.localPosition = Vector3.up * rise;
				return;
			}
			// Progress from release to swap, with a span of at least 0.05 so the division stays
			// finite.
			float t = Mathf.Clamp01((age - combo["release"]) / Mathf.Max(0.05f, combo["swap"] - combo["release"]));
			// Ease-out curve 1 - (1 - t)^2: halfway in time (t = 0.5) the orb has covered 75% of
			// the path.
			orb.transform.position = Vector3.Lerp(releasePoint, Sky, 1f - (1f - t) * (1f - t));
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			if (combo == null)
			{
				return;
			}
			Hold();
			Face(forward);
			if (Passed("form"))
			{
				Form();
			}
			// The holding flag makes the hold pose start once, formTime after the form mark.
			if (!holding && fixedAge >= combo["form"] + formTime)
			{
				holding = true;
				PlayCrossfade("FullBody, Override", "RasenShurikenHold", 0.1f);
			}
			if (Passed("throw"))
			{
				PlayCrossfade("FullBody, Override", "RasenShurikenThrow", "Roll.playbackRate", (combo["release"] - combo["throw"]) / 0.55f, 0.05f);
			}
			if (Passed("release"))
			{
				Release();
			}
			if (Passed("swap"))
			{
				Open();
			}
			// Spaces ticks evenly strictly between swap and explode: swap 1, explode 2, four ticks
			// gives 0.2 and ticks at 1.2, 1.4, 1.6 and 1.8.
			float tickInterval = (combo["explode"] - combo["swap"]) / (ticks + 1);
			// A while loop fires every tick whose time has passed, so a long step cannot drop one.
			while (opened && ticksDone < ticks && fixedAge >= combo["swap"] + (ticksDone + 1) * tickInterval)
			{
				Tick(++ticksDone);
			}
			if (Passed("explode"))
			{
				Explode();
			}
		}

		private void Form()
		{
			PlayCrossfade("FullBody, Override", "RasenShurikenForm", "Roll.playbackRate", formTime, 0.05f);
			Util.PlaySound(SageSounds.rasenShurikenForm, gameObject);
			float held = RasenShurikenCharge.HeldScale(poured);
			FormOrb(SageAssets.rasenShurikenOrbPrefab, "ShurikenPoint", held * startScale, held, formTime);
			SummonHelpers("RasenShurikenForm", "RasenShurikenHold", formTime);
		}

		private void Release()
		{
			released = true;
			DismissHelpers();
			if (orb)
			{
				// Detaching with worldPositionStays keeps the orb in place, so releasePoint is
				// where the eased flight begins.
				orb.transform.SetParent(null, true);
				releasePoint = orb.transform.position;
			}
			Util.PlaySound(SageSounds.rasenShurikenThrow, gameObject);
		}

		private void Open()
		{
			opened = true;
			ClearOrb();
			if (SageAssets.rasenShurikenBurstEffect)
			{
				EffectManager.SpawnEffect(effectPrefab: SageAssets.rasenShurikenBurstEffect, effectData: new EffectData
				{
					origin = Heart,
					scale = sphereRadius
				}, transmit: false);
			}
			ShakeEmitter.CreateSimpleShakeEmitter(target, new Wave
			{
				amplitude = 2f,
				frequency = 18f,
				cycleOffset = 0f
			}, combo["explode"] - combo["swap"], combo.radius * 3f, true);
		}

		private void Tick(int index)
		{
			// Sound plays on even ticks on every instance, while damage below is fired only by the
			// authority.
			if (index % 2 == 0 && SageAssets.rasenShurikenTickSoundEvent)
			{
				EffectManager.SimpleSoundEffect(SageAssets.rasenShurikenTickSoundEvent.index, Heart, false);
			}
			if (!isAuthority)
			{
				return;
			}
			BlastAttack blastAttack = FinalBlast(DamageTypeCombo.GenericSpecial);
			blastAttack.position = Heart;
			blastAttack.radius = sphereRadius;
			blastAttack.baseDamage = damageStat * combo["tickDamage"];
			blastAttack.procCoefficient = 0.5f;
			// Negative force pulls targets inward, scaled with the sphere: radius 8 gives -500.
			blastAttack.baseForce = tickPull * sphereRadius / 8f;
			KizunaMarks.Mark(blastAttack, KizunaMarks.wind);
			blastAttack.Fire();
		}

		private void Explode()
		{
			if (isAuthority)
			{
				BlastAttack blastAttack = FinalBlast(DamageTypeCombo.GenericSpecial);
				blastAttack.baseForce = 2000f;
				blastAttack.bonusForce = Vector3.up * 1200f;
				KizunaMarks.Mark(blastAttack, KizunaMarks.wind);
				blastAttack.Fire();
			}
			if (SageAssets.rasenganBlastEffect)
			{
				EffectManager.SpawnEffect(effectPrefab: SageAssets.rasenganBlastEffect, effectData: new EffectData
				{
					origin = Heart,
					scale = sphereRadius * 0.8f
				}, transmit: false);
			}
			if (SageAssets.rasenganBlastSoundEvent)
			{
				EffectManager.SimpleSoundEffect(SageAssets.rasenganBlastSoundEvent.index, target, false);
			}
		}
	}
}
