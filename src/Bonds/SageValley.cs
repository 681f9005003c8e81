/*
 * Gives the sage a part in the bond valley scene. Register adds a factory under "Sage" to
 * KizunaValley, and the constructor sets the hand point, orb prefab, scale, growth, glow and lunge
 * clip that the base actor reads. The overrides supply the model and the sound and effect for each
 * moment.
 */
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
            // The dash clip the actor plays for the lunge.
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
            // Burst effects scale with the stage's character scale, so they fit the size of the
            // scene.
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
