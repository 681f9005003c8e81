/*
 * Base for the sage's bonded techniques: it owns a pair of helper clones and at most one orb
 * pinned to a model bone. Subclasses call SummonHelpers or DismissHelpers and FormOrb, GrowOrb or
 * ClearOrb at their timed steps. Update eases the orb's scale every frame from the values GrowOrb
 * last stored, and OnExit dismisses the clones and destroys the orb.
 */
using EntityStates;
using KizunaMod;
using NarutoSageMod.Survivors.NarutoSage.Components;
using NarutoSageMod.Survivors.NarutoSage.SkillStates;
using RoR2;
using System.Collections.Generic;
using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage.Bonds
{
	/// <summary>
	/// What the sage's bonded techniques share: summoning smoke, helper
	/// clones, and a growing ball in his hand.
	/// </summary>
	public abstract class SageKizunaPart : KizunaPart
    {
		protected GameObject orb;
		protected readonly List<SageClone> helpers = new List<SageClone>();
		float orbFrom, orbTo, orbStart, orbGrowTime;

		protected static void Smoke(Vector3 at, float scale)
        {
			if (SageAssets.summonSmokeEffect)
				EffectManager.SpawnEffect(SageAssets.summonSmokeEffect, new EffectData
				{
					origin = at,
					scale = scale
				}, false);
		}

		protected void SummonHelpers(string state, string holdState, float duration)
        {
			// Any earlier helpers vanish first, so the list only ever holds the current pair.
			DismissHelpers();
			Transform model = GetModelTransform();
			// Sets the clip speed so the clip ends after duration seconds: a 1.2-second clip over
			// 0.4 seconds plays at speed 3. The 0.05 floor keeps a zero duration from dividing by
			// zero.
			float speed = SageAnimator.ClipLength(state) / Mathf.Max(0.05f, duration);
			foreach (string clone in new[] { "Clone1", "Clone2" })
            {
				SageClone helper = SageClone.Spawn(model, state + clone, 0f, speed, true, 0f);
				if (!helper)
					continue;
				if (holdState != null)
					helper.PlayAfter(holdState + clone, duration);
				helpers.Add(helper);
			}
		}

		protected void DismissHelpers()
        {
			foreach (SageClone helper in helpers)
				if (helper)
					helper.Vanish();
			helpers.Clear();
		}

		// --- the growing ball ---------------------------------------------
		// A sphere pinned to an anchor, easing between sizes as its act
		// builds.

		protected void FormOrb(GameObject prefab, string anchor, float from, float to, float growTime)
		{
			ClearOrb();
			Transform parent = FindModelChild(anchor);
			if (!parent || !prefab)
				return;
			orb = Object.Instantiate(prefab, parent);
			orb.transform.localPosition = Vector3.zero;
			orb.transform.localRotation = Quaternion.identity;
			orb.transform.localScale = Vector3.one * from;
			GrowOrb(to, growTime, from);
		}

		protected void GrowOrb(float to, float growTime, float from = -1f)
        {
			// A negative from resumes at the orb's current size; with no orb it takes to, so the
			// scale just holds.
			orbFrom = from >= 0f ? from : (orb ? orb.transform.localScale.x : to);
			orbTo = to;
			orbStart = age;
			// The 0.01 floor keeps Update's division by orbGrowTime finite.
			orbGrowTime = Mathf.Max(0.01f, growTime);
		}

		protected void ClearOrb()
		{
			if (orb)
				Object.Destroy(orb);
			orb = null;
		}

		public override void Update()
        {
			base.Update();
			// SmoothStep clamps its input, so once growTime has passed the scale stays at orbTo.
			if (orb && orb.transform.parent)
				orb.transform.localScale = Vector3.one *
					Mathf.Lerp(orbFrom, orbTo, Mathf.SmoothStep(0f, 1f, (age - orbStart) / orbGrowTime));
		}

		public override void OnExit()
        {
			DismissHelpers();
			ClearOrb();
			PlayCrossfade("FullBody, Override", "BufferEmpty", 0.3f);
			base.OnExit();
		}
	}
}
