using NarutoSageMod.Survivors.NarutoSage.SkillStates;
using KizunaMod;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.Bonds
{
    // Hiraishin × Rasen Shuriken: the sage forms the three-charge sphere and throws it. A flash
    // catches it in flight, then it hops from mark to mark around the target with a small blast
    // at each, reappears over the target and swells, bursts into pulling ticks and ends in one
    // upward blast.
    public class HiraishinRasenShurikenSage : SageKizunaPart
    {
        const int poured = 3;             // the charge the sphere is formed at
        const float formTime = 0.9f;      // the forming animation, brief so the throw follows
        const float startScale = 0.2f;    // the forming orb grows out of a point
        const float releaseShare = 0.55f; // share of the throw animation up to the release
        const float caughtShare = 0.6f;   // share of the way to the first mark flown before the catch
        const float flightHeight = 1.5f;  // height above the ground at which the sphere flies
        const float finalSwell = 1.6f;    // the final mark's bloom of the sphere
        const float tickDamage = 0.8f;    // damage share per tick
        const float tickPull = -500f;     // pull per tick, scaled by the sphere's radius

        bool holding, released, burst, final;
        Vector3 releasePoint;
        float finalScale, sphereRadius;
        int stops, nextHop, ticks, ticksDone;

        // The i-th mark the sphere hops to, at flight height.
        Vector3 Over(int i) { return KizunaCombos.ShurikenStop(combo, target, forward, i) + Vector3.up * flightHeight; }

        public override void OnEnter()
        {
            base.OnEnter();
            if (combo == null) return;
            sphereRadius = combo.radius * combo["sphereShare"];
            // At least one stop and one tick, so hops and tick spacing always have counts to work
            // with.
            stops = Mathf.Max(1, Mathf.RoundToInt(combo["stopCount"]));
            ticks = Mathf.Max(1, Mathf.RoundToInt(combo["ticks"]));

            Vector3 umbrella = characterBody.corePosition;
            Smoke(umbrella, 1.4f);
            Vector3 planted = Appear(Frame(combo["sageSide"], -combo["standDistance"], 0f));
            Smoke(planted + Vector3.up * caughtShare, 1.6f);
            Util.PlaySound(SageSounds.summonPuff, gameObject);

            PlayCrossfade("FullBody, Override", "RasenShurikenForm", "Roll.playbackRate", formTime, 0.05f);
            Util.PlaySound(SageSounds.rasenShurikenForm, gameObject);
            float scale_ = NarutoSageMod.Survivors.NarutoSage.SkillStates.RasenShurikenCharge.HeldScale(poured);
            FormOrb(SageAssets.rasenShurikenOrbPrefab, "ShurikenPoint", scale_ * startScale, scale_, formTime);
            if (orb) Kizuna.Publish(gameObject, "RasenShuriken", orb.transform);
            SummonHelpers("RasenShurikenForm", "RasenShurikenHold", formTime);
        }

        // The shared yellow flash effect. No blast.
        static void Flash(Vector3 at, float scale)
        {
            GameObject flash = Kizuna.Shared("Minato.Flash");
            if (flash) EffectManager.SpawnEffect(flash, new EffectData { origin = at, scale = scale }, false);
        }

        public override void Update()
        {
            base.Update();
            if (!orb || combo == null) return;
            if (!released)
            {
                // A held sphere is raised over its mount by a quarter of its growth, in the mount's scale.
                Transform mount = orb.transform.parent;
                float raise = 0.25f * Mathf.Max(0f, orb.transform.localScale.x - 1.4f) / Mathf.Max(0.001f, mount ? mount.lossyScale.y : 1f);
                orb.transform.localPosition = Vector3.up * raise;
                return;
            }

            // The final mark's bloom: the sphere swells on the spot.
            if (final)
            {
                // The swell runs 0.25 s past the burst, so it is still short of its full 1.6× when
                // the sphere is cleared.
                float k = Mathf.Clamp01((age - combo["final"]) / Mathf.Max(0.05f, combo["burst"] - combo["final"] + 0.25f));
                orb.transform.localScale = Vector3.one * Mathf.Lerp(finalScale, finalScale * finalSwell, k);
            }
            // The flight toward the first mark, until the catch.
            else if (age < combo["catch"])
            {
                float k = Mathf.Clamp01((age - combo["release"]) / Mathf.Max(0.05f, combo["catch"] - combo["release"]));
                // Only 60% of the way to the first mark is flown; the sphere is caught mid-flight
                // and hidden, and Hop makes it appear at the mark.
                orb.transform.position = Vector3.Lerp(releasePoint, Over(0), k * caughtShare);
            }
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

            if (Passed("throw"))
                PlayCrossfade("FullBody, Override", "RasenShurikenThrow", "Roll.playbackRate", (combo["release"] - combo["throw"]) / releaseShare, 0.05f);
            if (Passed("release"))
                Release();
            if (Passed("catch")) Caught();
            // Every hop whose time has come.
            while (nextHop < stops && fixedAge >= combo["hops"] + nextHop * combo["hopInterval"])
                Hop(nextHop++);
            if (Passed("final")) Final();
            if (Passed("burst")) Burst();

            // Ticks spread evenly between the burst and the explosion.
            float tick = (combo["explode"] - combo["burst"]) / (ticks + 1);
            while (burst && ticksDone < ticks && fixedAge >= combo["burst"] + (ticksDone + 1) * tick)
                Tick(++ticksDone);

            if (Passed("explode")) Explode();
        }

        // The throw: the sphere leaves the hand and keeps flying whatever he does.
        void Release()
        {
            released = true;
            DismissHelpers();
            if (orb)
            {
                orb.transform.SetParent(null, true); // it keeps flying whatever he does
                releasePoint = orb.transform.position;
            }
            Util.PlaySound(SageSounds.rasenShurikenThrow, gameObject);
        }

        // The catch: a small flash there, and the sphere hides until the first hop.
        void Caught()
        {
            if (!orb) return;
            Flash(orb.transform.position, 2.2f);
            // The orb is hidden, not destroyed, so Hop and Final can show it again.
            orb.SetActive(false);
        }

        // One hop: the sphere appears at the mark with a flash, a small burst effect, the tick
        // sound and a small blast.
        void Hop(int k)
        {
            Vector3 mark = Over(k);
            if (orb)
            {
                orb.SetActive(true);
                orb.transform.position = mark;
            }
            Flash(mark, finalSwell);
            if (SageAssets.rasenShurikenBurstEffect)
                EffectManager.SpawnEffect(SageAssets.rasenShurikenBurstEffect,
                    new EffectData { origin = mark, scale = combo["smallRadius"] * caughtShare }, false);
            if (SageAssets.rasenShurikenTickSoundEvent)
                EffectManager.SimpleSoundEffect(SageAssets.rasenShurikenTickSoundEvent.index, mark, false);
            // Flash, effect and sound play on every peer; only the authority deals the hop's
            // damage.
            if (!isAuthority) return;
            BlastAttack a = FinalBlast(DamageTypeCombo.GenericSpecial);
            a.position = mark;
            a.radius = combo["smallRadius"];
            a.baseDamage = damageStat * combo["smallDamage"];
            a.baseForce = 600f;
            KizunaMarks.Mark(a, KizunaMarks.wind);
            a.Fire();
        }

        // The final mark: the sphere returns over the target with a flash, and its size is noted
        // for the swell.
        void Final()
        {
            final = true;
            Vector3 boc = target + Vector3.up * flightHeight;
            if (orb)
            {
                orb.SetActive(true);
                orb.transform.position = boc;
                // The scale is read after the hops, so the swell starts from the sphere's current
                // size.
                finalScale = orb.transform.localScale.x;
            }
            Flash(boc, 2.5f);
        }

        // The burst: the sphere goes, its burst effect spreads, and a shake lasts until the explosion.
        void Burst()
        {
            burst = true;
            // The orb is cleared at the burst, so Update's orb check stops the swell from here on.
            ClearOrb();
            if (SageAssets.rasenShurikenBurstEffect)
                EffectManager.SpawnEffect(SageAssets.rasenShurikenBurstEffect,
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
            if (!isAuthority) return;
            BlastAttack a = FinalBlast(DamageTypeCombo.GenericSpecial);
            a.position = spot;
            a.radius = sphereRadius;
            a.baseDamage = damageStat * tickDamage;
            a.procCoefficient = 0.5f;
            a.baseForce = tickPull * sphereRadius / 8f;
            KizunaMarks.Mark(a, KizunaMarks.wind);
            a.Fire();
        }

        // The final blast with upward force, its effect, sound and a strong shake.
        void Explode()
        {
            if (isAuthority)
            {
                BlastAttack a = FinalBlast(DamageTypeCombo.GenericSpecial);
                a.baseForce = 2000f;
                a.bonusForce = Vector3.up * 1200f;
                KizunaMarks.Mark(a, KizunaMarks.wind);
                a.Fire();
            }
            if (SageAssets.rasenganBlastEffect)
                EffectManager.SpawnEffect(SageAssets.rasenganBlastEffect,
                    new EffectData { origin = target + Vector3.up * flightHeight, scale = sphereRadius * tickDamage }, false);
            if (SageAssets.rasenganBlastSoundEvent)
                EffectManager.SimpleSoundEffect(SageAssets.rasenganBlastSoundEvent.index, target, false);
            ShakeEmitter.CreateSimpleShakeEmitter(target, new Wave { amplitude = 5f, frequency = 25f, cycleOffset = 0f },
                caughtShare, combo.radius * 4f, true);
        }
    }
}
