/*
 * Sets the state up on entry: it derives the sphere radius, stop count and tick count from combo,
 * then puffs smoke at the body and at the planted spot. It then plays the form animation and sound
 * while forming the orb and summoning helpers over the same formTime.
 */
using NarutoSageMod.Survivors.NarutoSage.SkillStates;
using KizunaMod;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.Bonds
{
    public partial class HiraishinRasenShurikenSage : SageKizunaPart
    {
        public override void OnEnter()
        {
            base.OnEnter();
            if (combo == null) return;
            // A radius of 10 with a share of 0.3 gives 3.
            sphereRadius = combo.radius * combo["sphereShare"];
            // Rounded and clamped to at least 1, so 2.6 becomes 3 and 0.2 becomes 1.
            stops = Mathf.Max(1, Mathf.RoundToInt(combo["stopCount"]));
            ticks = Mathf.Max(1, Mathf.RoundToInt(combo["ticks"]));

            Smoke(characterBody.corePosition, 1.4f);
            Vector3 planted = Appear(Frame(combo["sageSide"], -combo["standDistance"], 0f));
            Smoke(planted + Vector3.up * 0.6f, 1.6f);
            Util.PlaySound(SageSounds.summonPuff, gameObject);

            PlayCrossfade("FullBody, Override", "RasenShurikenForm", "Roll.playbackRate", formTime, 0.05f);
            Util.PlaySound(SageSounds.rasenShurikenForm, gameObject);
            // The orb is formed at held times startScale, with held passed as well.
            float held = RasenShurikenCharge.HeldScale(poured);
            FormOrb(SageAssets.rasenShurikenOrbPrefab, "ShurikenPoint", held * startScale, held, formTime);
            // Only published when FormOrb produced an orb.
            if (orb) Kizuna.Publish(gameObject, "RasenShuriken", orb.transform);
            SummonHelpers("RasenShurikenForm", "RasenShurikenHold", formTime);
        }
    }
}
