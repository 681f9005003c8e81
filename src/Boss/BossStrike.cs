using System;
using System.Collections.Generic;
using System.Linq;
using RoR2;
using RoR2.Networking;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.Boss
{
	// tools the rival shares
	internal static class BossStrike
	{
		private struct Later
		{
			public float at;

			public Action action;
		}

		private static readonly List<Later> later = new List<Later>();

		private static bool hooked;

		internal static void Init()
		{
			if (hooked)
			{
				return;
			}
			hooked = true;
			// the guard keeps Tick from being added twice, which would run every delayed blow
			// twice as fast.
			RoR2Application.onFixedUpdate += Tick;
			// blows still waiting when a stage begins are dropped, so none lands on the next
			// stage.
			Stage.onServerStageBegin += delegate
			{
				later.Clear();
			};
		}

		// the server only. the rival does his things there and nowhere else.
		internal static void After(float seconds, Action action)
		{
			if (NetworkServer.active && action != null)
			{
				later.Add(new Later
				{
					at = Time.fixedTime + seconds,
					action = action
				});
			}
		}

		private static void Tick()
		{
			if (!NetworkServer.active || later.Count == 0)
			{
				return;
			}
			float now = Time.fixedTime;
			// going backwards lets RemoveAt skip nothing. A blow queued from inside a running one
			// goes to the end of the list, past this pass, so it waits at least a tick.
			for (int i = later.Count - 1; i >= 0; i--)
			{
				if (later[i].at <= now)
				{
					Action what = later[i].action;
					// removed before it runs, so a blow that throws is not tried again every tick.
					later.RemoveAt(i);
					try
					{
						what();
					}
					catch (Exception ex)
					{
						Log.Error("the Sage rival's delayed blow failed: " + ex);
					}
				}
			}
		}

		// --- aiming and reach ---

		internal static bool Foe(CharacterBody body, TeamIndex team)
		{
			if (!body || !body.healthComponent || !body.healthComponent.alive)
			{
				return false;
			}
			TeamIndex other = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.None;
			if (other == team)
			{
				return false;
			}
			// bodies with no team or the neutral team are never foes.
			return other != TeamIndex.None && other != TeamIndex.Neutral;
		}

		internal static Vector3 Flat(Vector3 v)
		{
			v.y = 0f;
			return v;
		}

		// within a drum of flat reach, around an actual height -- so a thing on the cliff above a
		// boss does not count. the little above and below is for the way these bodies stand.
		internal static bool InCircle(Vector3 center, float radius, CharacterBody body, float above = 6f, float below = 4f)
		{
			Vector3 diff = body.footPosition - center;
			float up = diff.y;
			if (up >= above || up <= -below)
			{
				return false;
			}
			// body radius adds in squares, not to the reach: radius 10 with body radius 2 gives
			// about 10.2, not 12.
			return Flat(diff).sqrMagnitude <= radius * radius + body.radius * body.radius;
		}

		// within a fan. anything almost underneath counts: asking a hitbox to find the top of a
		// boss's head would make his belly safe.
		internal static bool InSector(Vector3 apex, Vector3 forward, float radius, float halfAngle, CharacterBody body, float above = 6f)
		{
			Vector3 diff = body.corePosition - apex;
			if (diff.y > above || diff.y < -6f)
			{
				return false;
			}
			diff = Flat(diff);
			if (diff.sqrMagnitude > (radius + body.radius) * (radius + body.radius))
			{
				return false;
			}
			// within 2 flat metres the angle is not asked. It also keeps Angle off a near-zero
			// vector.
			if (diff.sqrMagnitude < 4f)
			{
				return true;
			}
			return Vector3.Angle(Flat(forward), diff) <= halfAngle;
		}

		// a strip reaching out across the ground, long and narrow, for the blow that runs at you.
		internal static bool InStrip(Vector3 start, Vector3 forward, float length, float halfWidth, CharacterBody body, float above = 6f)
		{
			forward = Flat(forward).normalized;
			Vector3 diff = body.footPosition - start;
			if (diff.y > above || diff.y < -4f)
			{
				return false;
			}
			float ahead = Vector3.Dot(Flat(diff), forward);
			// distance to either side of the centre line, measured along the strip's right-hand
			// direction.
			float across = Mathf.Abs(Vector3.Dot(Flat(diff), Vector3.Cross(Vector3.up, forward)));
			// the body may start up to its own radius behind the start or past the end.
			return ahead > -body.radius && ahead < length + body.radius && across < halfWidth + body.radius;
		}

		// how far the ground holds out along a way -- sampled a step at a time, stopping where it
		// drops away or rises too high.
		internal static float Reach(Vector3 from, Vector3 way, float most)
		{
			for (float d = 2f; d < most; d += 1f)
			{
				RaycastHit hit;
				// each ray drops from 4 above to 4 below the start height, so ground lower than
				// that ends the reach too.
				if (!Physics.Raycast(from + way * d + Vector3.up * 4f, Vector3.down, out hit, 8f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore) || hit.point.y > from.y + 2.5f)
				{
					// never less than 6: a gap at the first sample (d = 2) still gives 6.
					return Mathf.Max(6f, d - 2f);
				}
			}
			return most;
		}

		// a body's own mass, for the ones that are shoved or kept still
		internal static float Mass(CharacterBody body)
		{
			if (body.characterMotor)
			{
				return body.characterMotor.mass;
			}
			if (!body.rigidbody)
			{
				// a body with neither motor nor rigidbody is taken as 100.
				return 100f;
			}
			return body.rigidbody.mass;
		}

		// --- the blows: a whole frame of a cut, or a whole drum of the sphere ---------

		internal static int Hit(CharacterBody attacker, Func<CharacterBody, bool> inside, float coefficient, Func<CharacterBody, Vector3> push, DamageTypeCombo type, float proc = 1f, HashSet<HealthComponent> already = null, GameObject effect = null)
		{
			if (!NetworkServer.active || !attacker)
			{
				return 0;
			}
			TeamIndex foesOf = attacker.teamComponent ? attacker.teamComponent.teamIndex : TeamIndex.Monster;
			int struck = 0;
			// one crit roll for the whole call, so every foe in this frame is critted or none is.
			bool rolledCrit = attacker.RollCrit();
			// a copy, because damage can kill and change the live list while this loops.
			CharacterBody[] snapshot = CharacterBody.readOnlyInstancesList.ToArray();
			foreach (CharacterBody t in snapshot)
			{
				if (!Foe(t, foesOf) || !inside(t))
				{
					continue;
				}
				HealthComponent health = t.healthComponent;
				// a shared set means one strike per foe across every call that passes it.
				if (already != null && !already.Add(health))
				{
					continue;
				}
				DamageInfo dmg = new DamageInfo
				{
					attacker = attacker.gameObject,
					inflictor = attacker.gameObject,
					damage = coefficient * attacker.damage,
					crit = rolledCrit,
					position = t.corePosition,
					force = push?.Invoke(t) ?? Vector3.zero,
					procCoefficient = proc,
					damageType = type,
					damageColorIndex = DamageColorIndex.Default,
					inflictedHurtbox = t.mainHurtBox
				};
				health.TakeDamage(dmg);
				GlobalEventManager.instance.OnHitEnemy(dmg, t.gameObject);
				GlobalEventManager.instance.OnHitAll(dmg, t.gameObject);
				if (effect)
				{
					EffectManager.SpawnEffect(effect, new EffectData
					{
						origin = t.corePosition,
						scale = 1.5f
					}, transmit: true);
				}
				struck++;
			}
			return struck;
		}

		// a ball of cut, as tall as it is wide.
		internal static int Blast(CharacterBody attacker, Vector3 at, float radius, float coefficient, float force, float lift, DamageTypeCombo type, float proc = 1f)
		{
			return Hit(attacker, (CharacterBody body) => InCircle(at, radius, body, radius, radius), coefficient, (CharacterBody body) => Flat(body.corePosition - at).normalized * force + Vector3.up * lift, type, proc);
		}

		// thrown away from a point, which a hit often is
		internal static Func<CharacterBody, Vector3> Away(Vector3 from, float force, float lift)
		{
			// a body within 0.1 m of the point, flat, is thrown forward, since a zero vector has
			// no direction.
			return (CharacterBody body) => (Flat(body.corePosition - from).sqrMagnitude > 0.01f ? Flat(body.corePosition - from).normalized : Vector3.forward) * force + Vector3.up * lift;
		}

		internal static void Shake(Vector3 at, float amplitude, float duration, float reach)
		{
			Wave wave = new Wave
			{
				amplitude = amplitude,
				frequency = 22f,
				cycleOffset = 0f
			};
			ShakeEmitter.CreateSimpleShakeEmitter(at, wave, duration, reach, global: true);
		}

		// held for a beat where the thing is, with no skills to use.
		internal static void Stun(CharacterBody victim, float seconds)
		{
			if (NetworkServer.active && victim)
			{
				victim.AddTimedBuff(RoR2Content.Buffs.Entangle, seconds);
				victim.AddTimedBuff(DLC2Content.Buffs.DisableAllSkills, seconds);
			}
		}

		// the boil: a pool that spreads on the ground where it is set and burns whatever stands
		// in it, a few times a second, until it runs out.
		internal class BoilRun : MonoBehaviour
		{
			private static readonly List<BoilRun> all = new List<BoilRun>();

			private CharacterBody owner;

			private Vector3 center;

			private float age;

			private float nextTick;

			internal static void Begin(CharacterBody owner, Vector3 at)
			{
				if (!NetworkServer.active || !owner)
				{
					return;
				}
				// destroyed pools compare false, which frees their place. No more than 6 live at
				// once.
				all.RemoveAll(each => !each);
				if (all.Count >= SageBossValues.boilMost)
				{
					return;
				}
				BoilRun boil = new GameObject("SageBossBoil").AddComponent<BoilRun>();
				boil.owner = owner;
				boil.center = BossVfx.Ground(at, 3f, 8f);
				all.Add(boil);
				BossVfx.Boil(boil.center, owner.gameObject);
			}

			private void FixedUpdate()
			{
				// a pool lasts 14 seconds and ends early when its owner dies.
				if (!NetworkServer.active || !owner || !owner.healthComponent || !owner.healthComponent.alive || age >= SageBossValues.boilLife)
				{
					Destroy(gameObject);
					return;
				}
				age += Time.fixedDeltaTime;
				if (age < nextTick)
				{
					return;
				}
				// nextTick starts at 0, so the first burn comes on the first frame, then every
				// half second, about 28 in all. Proc 0: these burns trigger no item effects.
				nextTick = age + SageBossValues.boilTick;
				float radius = BossVfx.BoilRadius(age);
				Vector3 middle = center;
				BossStrike.Hit(owner, (CharacterBody body) => BossStrike.InCircle(middle, radius, body, 3f, 3f), SageBossValues.boilDamage, null, DamageTypeCombo.Generic, 0f);
			}
		}

		// the big one: a sphere that is held, where it is. everything inside it is cut and drawn in
		// as it spins -- then it bursts and throws them all out.
		internal class RasenSphereRun : MonoBehaviour
		{
			public CharacterBody owner;

			public Vector3 center;

			public float radius;

			public float pull;

			private float age;

			private int cuts;

			internal static void Begin(CharacterBody owner, Vector3 at, float radius, float pull)
			{
				if (!NetworkServer.active || !owner)
				{
					return;
				}
				RasenSphereRun sphere = new GameObject("SageBossRasenSphere").AddComponent<RasenSphereRun>();
				sphere.owner = owner;
				sphere.center = at;
				sphere.radius = radius;
				sphere.pull = pull;
				if (SageAssets.rasenShurikenBurstEffect)
				{
					EffectManager.SpawnEffect(SageAssets.rasenShurikenBurstEffect, new EffectData
					{
						origin = at,
						scale = radius
					}, transmit: true);
				}
				BossStrike.Shake(at, 2f, 1.4f, 70f);
			}

			private bool Inside(CharacterBody body)
			{
				// a true sphere, unlike the flat drum of InCircle.
				float reach = radius + body.radius;
				return (body.corePosition - center).sqrMagnitude < reach * reach;
			}

			private void FixedUpdate()
			{
				if (!NetworkServer.active || !owner)
				{
					Destroy(gameObject);
					return;
				}
				age += Time.fixedDeltaTime;
				// cuts fall at 0, 0.175 … 1.225 s, eight in all. The loop catches up if one frame
				// spans more than one.
				while (cuts < SageBossValues.rasenShurikenCuts && age >= 0.175f * cuts)
				{
					cuts++;
					Vector3 middle = center;
					// force is scaled by mass, so heavy and light bodies are drawn in alike.
					// Within 1 m flat there is no pull, only the lift.
					int hurt = BossStrike.Hit(owner, Inside, SageBossValues.rasenShurikenCutDamage, (CharacterBody body) => (((BossStrike.Flat(middle - body.corePosition).sqrMagnitude > 1f) ? (BossStrike.Flat(middle - body.corePosition).normalized * pull) : Vector3.zero) + Vector3.up * 1.5f) * BossStrike.Mass(body), DamageTypeCombo.GenericSpecial, 0.3f);
					// the sound plays on every other cut, and only when one struck something.
					if (hurt > 0 && cuts % 2 == 1 && SageAssets.rasenShurikenTickSoundEvent != null)
					{
						EffectManager.SimpleSoundEffect(SageAssets.rasenShurikenTickSoundEvent.index, center, transmit: true);
					}
				}
				// the burst comes at 1.4 s, after the last cut.
				if (age < SageBossValues.rasenShurikenDuration)
				{
					return;
				}
				BossStrike.Hit(owner, Inside, SageBossValues.rasenShurikenBlastDamage, BossStrike.Away(center, SageBossValues.rasenShurikenBlastForce, 900f), DamageTypeCombo.GenericSpecial);
				if (SageAssets.rasenganBlastEffect)
				{
					EffectManager.SpawnEffect(SageAssets.rasenganBlastEffect, new EffectData
					{
						origin = center,
						scale = radius
					}, transmit: true);
				}
				if (SageAssets.rasenganBlastSoundEvent != null)
				{
					EffectManager.SimpleSoundEffect(SageAssets.rasenganBlastSoundEvent.index, center, transmit: true);
				}
				BossStrike.Shake(center, 4f, 0.5f, 90f);
				Destroy(gameObject);
			}
		}
	}
}
