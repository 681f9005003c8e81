using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using RoR2;
using RoR2.Audio;
using KizunaMod;
using NarutoSageMod.Modules;
using NarutoSageMod.Survivors.NarutoSage.Components;

namespace NarutoSageMod.Survivors.NarutoSage.Bonds
{
    // Shared by Sage's bond parts: summon smoke, helper clones and a growing orb in the hand.
    public abstract class SageKizunaPart : KizunaPart
    {
        protected GameObject orb;
        private float orbFrom;
        private float orbTo;
        private float orbStart;
        private float orbGrowTime;

        protected readonly List<SageClone> helpers = new List<SageClone>();

        protected static void Smoke(Vector3 at, float scale)
        {
            if (SageAssets.summonSmokeEffect)
                EffectManager.SpawnEffect(SageAssets.summonSmokeEffect, new EffectData
                {
                    origin = at, scale = scale
                }, false);
        }

        // Two clones play `state` stretched over `duration`, then `holdState` if given.
        protected void SummonHelpers(string state, string holdState, float duration)
        {
            // Clones already out vanish first, so at most two helpers stand at a time.
            DismissHelpers();
            Transform model = GetModelTransform();
            // The clip is sped up so it fills the duration. A 1.2 s clip over 0.4 s plays at 3x,
            // and the duration is floored at 0.05 s.
            float speed = SageAnimator.ClipLength(state) / Mathf.Max(0.05f, duration);
            foreach (string suffix in new[] { "Clone1", "Clone2" })
            {
                SageClone clone = SageClone.Spawn(model, state + suffix, 0f, speed, true, 0f);
                if (!clone) continue;
                if (holdState != null) clone.PlayAfter(holdState + suffix, duration);
                helpers.Add(clone);
            }
        }

        protected void DismissHelpers()
        {
            foreach (SageClone clone in helpers)
                if (clone) clone.Vanish();
            helpers.Clear();
        }

        protected void FormOrb(GameObject prefab, string anchor, float from, float to, float growTime)
        {
            ClearOrb();
            Transform hand = FindModelChild(anchor);
            if (!hand || !prefab) return;
            orb = Object.Instantiate(prefab, hand);
            orb.transform.localPosition = Vector3.zero;
            orb.transform.localRotation = Quaternion.identity;
            orb.transform.localScale = Vector3.one * from;
            GrowOrb(to, growTime, from);
        }

        protected void GrowOrb(float to, float growTime, float from = -1f)
        {
            // Without a given start, growth picks up from the orb's current scale, or from the
            // target when there is no orb.
            orbFrom = from >= 0f ? from : (orb ? orb.transform.localScale.x : to);
            orbTo = to;
            orbStart = age;
            // The floor keeps the division in Update from hitting zero.
            orbGrowTime = Mathf.Max(0.01f, growTime);
        }

        protected void ClearOrb()
        {
            if (orb) Object.Destroy(orb);
            orb = null;
        }

        public override void Update()
        {
            base.Update();
            // The orb is scaled only while it is still parented to the hand.
            if (orb && orb.transform.parent)
                orb.transform.localScale = Vector3.one * Mathf.Lerp(orbFrom, orbTo,
                    Mathf.SmoothStep(0f, 1f, (age - orbStart) / orbGrowTime));
        }

        public override void OnExit()
        {
            DismissHelpers();
            ClearOrb();
            // The override layer is blended back to empty, so no pose from the part stays on the
            // body after it ends.
            PlayCrossfade("FullBody, Override", "BufferEmpty", 0.3f);
            base.OnExit();
        }
    }

    // Sage's actor in the bond valley: forms the rasengan in the hand, lunges and bursts.
    public class SageValley : KizunaValleyActor
    {
        internal static void Register()
        {
            KizunaValley.Register("Sage", true, () => new SageValley());
        }

        public SageValley()
        {
            handChild = "RasenganPoint";
            jutsuPrefab = SageAssets.rasenganOrbPrefab;
            jutsuScale = 1.1439999f;
            jutsuGrowth = 1.6f;
            glow = new Color(0.5f, 0.75f, 1f);
            lunge = new ValleyClip("RasenganDash", 0f, -1f, true, 0.3f);
        }

        protected override GameObject MakeModel()
        {
            return ModelOf(BodyCatalog.FindBodyPrefab("NarutoSageBody"));
        }

        protected override void Formed() { Sound(SageSounds.rasenganForm); }
        protected override void Met() { Sound(SageSounds.rasenganDash); }

        protected override void Burst()
        {
            float size = stage.CharacterScale;
            Effect(SageAssets.rasenganBlastEffect, stage.Core, 1.8f * size);
            Effect(SageAssets.impactEffect, stage.Core, 1.3f * size);
            Sound(SageSounds.rasenganBlast);
        }

        protected override void Puff(Vector3 at, float size)
        {
            Effect(SageAssets.summonSmokeEffect, at, 0.8f * size);
        }
    }
}
