using NarutoSageMod.Survivors.NarutoSage.SkillStates;
using KizunaMod;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.Bonds
{
    // Katon・Endan × Rasen Shuriken: the sage forms the three-charge sphere and throws it at the
    // target. When the fire part ignites, the sphere is caught and darkens as it flies. At the
    // target it bursts into a series of pulling ticks and ends in one upward blast.
    public class EntonRasenShurikenSage : SageKizunaPart
    {
        const int poured = 3;             // the charge the sphere is formed at
        const float formTime = 0.9f;      // the forming animation, brief so the throw follows
        const float startScale = 0.2f;    // the forming orb grows out of a point
        const float releaseShare = 0.55f; // share of the throw animation up to the release
        const float tickDamage = 0.8f;    // damage share per tick
        const float tickPull = -500f;     // pull per tick, scaled by the sphere's radius
        const float flightHeight = 1.5f;  // height above the target at which the sphere flies

        bool holding, released, burst;
        GameObject black; // the darkened sphere after the catch
        Vector3 releasePoint;
        float sphereRadius;
        float caughtAt = -1f; // when caught: the darkening times off it
        int ticks, ticksDone;

        public override void OnEnter()
        {
            base.OnEnter();
            // Without combo data the part does nothing, and every later method checks combo again
            // before reading it.
            if (combo == null) return;
            sphereRadius = combo.radius * combo["sphereShare"];
            // At least one tick, so the tick spacing in FixedUpdate always has a count to divide
            // by.
            ticks = Mathf.Max(1, Mathf.RoundToInt(combo["ticks"]));

            Vector3 umbrella = characterBody.corePosition;
            Smoke(umbrella, 1.4f);
            Vector3 planted = Appear(Frame(combo["sageSide"], -combo["standDistance"], 0f));
            Smoke(planted + Vector3.up * 0.6f, 1.6f);
            Util.PlaySound(SageSounds.summonPuff, gameObject);

            PlayCrossfade("FullBody, Override", "RasenShurikenForm", "Roll.playbackRate", formTime, 0.05f);
            Util.PlaySound(SageSounds.rasenShurikenForm, gameObject);
            float scale_ = RasenShurikenCharge.HeldScale(poured);
            FormOrb(SageAssets.rasenShurikenOrbPrefab, "ShurikenPoint", scale_ * startScale, scale_, formTime);
            if (orb) Kizuna.Publish(gameObject, "RasenShuriken", orb.transform);
            SummonHelpers("RasenShurikenForm", "RasenShurikenHold", formTime);
        }

        public override void Update()
        {
            base.Update();
            if (!orb || combo == null) return;

            // The sphere's darkening, timed from the catch.
            if (caughtAt >= 0f) EntonLook.Spread(orb, black, age - caughtAt);

            if (!released)
            {
                // A held sphere is raised over its mount by a quarter of its growth, in the mount's scale.
                Transform mount = orb.transform.parent;
                // Only growth past 1.4 raises the orb, divided by the mount's world scale so the
                // lift stays the same in world units; a missing mount counts as scale 1, and the
                // 0.001 floor keeps a zero scale from dividing by zero.
                float raise = 0.25f * Mathf.Max(0f, orb.transform.localScale.x - 1.4f) / Mathf.Max(0.001f, mount ? mount.lossyScale.y : 1f);
                orb.transform.localPosition = Vector3.up * raise;
                return;
            }

            // Flight: from the release point to above the target, arriving at the burst.
            float t = Mathf.Clamp01((age - combo["release"]) / Mathf.Max(0.05f, combo["burst"] - combo["release"]));
            // The position is set every frame, so the flight depends on no parent; at t = 1 the
            // sphere sits over the target, where the burst spawns.
            orb.transform.position = Vector3.Lerp(releasePoint, target + Vector3.up * flightHeight, t);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (combo == null) return;
            Hold();
            Face(forward);

            // The hold: after the form, the orb hangs while the hold animation plays.
            if (!holding && fixedAge >= formTime)
            {
                holding = true;
                PlayCrossfade("FullBody, Override", "RasenShurikenHold", 0.1f);
            }

            // The catch: the sphere turns black.
            if (Passed("ignite"))
            {
                // The catch reads the orb while it still exists; Burst clears it later.
                black = EntonLook.Catch(orb);
                caughtAt = age;
            }

            if (Passed("throw"))
                PlayCrossfade("FullBody, Override", "RasenShurikenThrow", "Roll.playbackRate", (combo["release"] - combo["throw"]) / releaseShare, 0.05f);
            if (Passed("release"))
                Release();
            if (Passed("burst")) Burst();

            // Ticks spread evenly between the burst and the explosion.
            float tick = (combo["explode"] - combo["burst"]) / (ticks + 1);
            // Ticks divide the span into ticks + 1 gaps, so none lands on the burst or the
            // explosion; with 3 ticks over 2 s they fall at 0.5, 1.0 and 1.5 s after the burst.
            // The loop catches up on every tick due in one step.
            while (burst && ticksDone < ticks && fixedAge >= combo["burst"] + (ticksDone + 1) * tick)
                Tick(++ticksDone);

            if (Passed("explode")) Explode();
        }

        void Release()
        {
            released = true;
            DismissHelpers();
            if (orb)
            {
                // Detached keeping its world position, so the flight lerp in Update starts exactly
                // where the hand let go.
                orb.transform.SetParent(null, true);
                releasePoint = orb.transform.position;
            }
            Util.PlaySound(SageSounds.rasenShurikenThrow, gameObject);
        }

        void Burst()
        {
            burst = true;
            ClearOrb();
            // The dark sphere effect where available, else the plain burst, plus a shake lasting
            // until the explosion.
            GameObject bloom = SageAssets.entonSphereEffect ? SageAssets.entonSphereEffect : SageAssets.rasenShurikenBurstEffect;
            if (bloom)
                EffectManager.SpawnEffect(bloom,
                    new EffectData { origin = target + Vector3.up * flightHeight, scale = sphereRadius }, false);
            ShakeEmitter.CreateSimpleShakeEmitter(target, new Wave { amplitude = 2f, frequency = 18f, cycleOffset = 0f },
                combo["explode"] - combo["burst"], combo.radius * 3f, true);
        }

        // Each tick: a pulling blast over the sphere's radius; the sound plays on every second tick.
        void Tick(int index)
        {
            Vector3 spot = target + Vector3.up * flightHeight;
            if (index % 2 == 0 && SageAssets.rasenShurikenTickSoundEvent)
                EffectManager.SimpleSoundEffect(SageAssets.rasenShurikenTickSoundEvent.index, spot, false);

            // The sound plays on every peer, but only the authority fires the blast, so damage is
            // dealt once.
            if (!isAuthority) return;
            BlastAttack t = FinalBlast(DamageTypeCombo.GenericSpecial);
            t.position = spot;
            t.radius = sphereRadius;
            t.baseDamage = damageStat * tickDamage;
            t.procCoefficient = 0.5f;
            // Negative force pulls inward, and it scales with radius: a radius of 8 gives the full
            // -500.
            t.baseForce = tickPull * sphereRadius / 8f;
            KizunaMarks.Mark(t, KizunaMarks.wind);
            t.Fire();
        }

        // The final blast with upward force, its effect, sound and a strong shake.
        void Explode()
        {
            if (isAuthority)
            {
                BlastAttack t = FinalBlast(DamageTypeCombo.GenericSpecial);
                t.baseForce = 2000f;
                t.bonusForce = Vector3.up * 1200f;
                KizunaMarks.Mark(t, KizunaMarks.wind);
                t.Fire();
            }
            GameObject blast = SageAssets.entonBlastEffect ? SageAssets.entonBlastEffect : SageAssets.rasenganBlastEffect;
            if (blast)
                EffectManager.SpawnEffect(blast,
                    new EffectData { origin = target + Vector3.up * flightHeight, scale = sphereRadius * tickDamage }, false);
            if (SageAssets.rasenganBlastSoundEvent)
                EffectManager.SimpleSoundEffect(SageAssets.rasenganBlastSoundEvent.index, target, false);
            ShakeEmitter.CreateSimpleShakeEmitter(target, new Wave { amplitude = 5f, frequency = 25f, cycleOffset = 0f },
                0.6f, combo.radius * 4f, true);
        }
    }
}
