/*
 * Plays one timed team-up move: a body appears, forms a three-charge orb, and the orb is turned
 * black, thrown to the target, held there as a ticking sphere and finally detonated. FixedUpdate
 * walks the named combo times (ignite, throw, release, burst, explode) and acts when Passed
 * reports each one. Update only positions the orb and grows its black copy. The caughtAt, released
 * and burst fields carry state from the fixed steps into Update and the tick loop. Blasts are
 * fired only on the authority, while effects and sounds run regardless.
 */
using KizunaMod;
using RoR2;
using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage.Bonds
{
    public class EntonRasenShurikenSage : SageKizunaPart
    {
        const int poured = 3;
        const float formTime = 0.9f;
        const float startScale = 0.2f;
        const float releaseShare = 0.55f;
        const float tickDamage = 0.8f;
        const float tickPull = -500f;
        const float flightHeight = 1.5f;

        /// <summary>
        /// Stays -1 until the ignite step records the catch time. Update checks it before growing
        /// the black copy.
        /// </summary>
        float caughtAt = -1f;
        bool holding;
        bool released;
        bool burst;
        GameObject black;
        Vector3 releasePoint;
        float sphereRadius;
        int ticks;
        int ticksDone;

        public override void OnEnter()
        {
            base.OnEnter();
            if (combo == null) return;
            // The sphere radius is the combo radius times sphereShare. The tick count is rounded
            // and kept at least 1, so at least one tick fires.
            sphereRadius = combo.radius * combo["sphereShare"];
            ticks = Mathf.Max(1, Mathf.RoundToInt(combo["ticks"]));
            Smoke(characterBody.corePosition, 1.4f);
            Vector3 spot = Appear(Frame(combo["sageSide"], -combo["standDistance"], 0f));
            Smoke(spot + Vector3.up * 0.6f, 1.6f);
            Util.PlaySound(SageSounds.summonPuff, gameObject);

            PlayCrossfade("FullBody, Override", "RasenShurikenForm", "Roll.playbackRate", formTime, 0.05f);
            Util.PlaySound(SageSounds.rasenShurikenForm, gameObject);
            // This is the size of a three-charge hold. FormOrb receives startScale times it, the
            // full value and formTime.
            float held = SkillStates.RasenShurikenCharge.HeldScale(poured);
            FormOrb(SageAssets.rasenShurikenOrbPrefab, "ShurikenPoint", held * startScale, held, formTime);
            // Publishes the orb's transform only if FormOrb produced an orb.
            if (orb)
                Kizuna.Publish(gameObject, "RasenShuriken", orb.transform);
            SummonHelpers("RasenShurikenForm", "RasenShurikenHold", formTime);
        }

        public override void Update()
        {
            base.Update();
            if (!orb || combo == null) return;
            // Growth time is counted on the variable-rate age, starting from the ignite step.
            if (caughtAt >= 0f)
                EntonLook.Spread(orb, black, age - caughtAt);
            if (!released)
            {
                Transform lift = orb.transform.parent;
                // Raises the held orb once its local scale passes 1.4. Dividing by the parent's
                // world scale keeps the offset in world units: local scale 2.2 under a parent of
                // world scale 1 gives 0.2 up. The 0.001 floor keeps the divisor nonzero.
                float rise = 0.25f * Mathf.Max(0f, orb.transform.localScale.x - 1.4f)
                    / Mathf.Max(0.001f, lift ? lift.lossyScale.y : 1f);
                orb.transform.localPosition = Vector3.up * rise;
                return;
            }
            // Computes the flight fraction from release to burst, with a floor of 0.05 s. With
            // release 1.2 and burst 1.8, the orb is halfway at age 1.5 and ends 1.5 units above
            // the target.
            float a = Mathf.Clamp01((age - combo["release"]) / Mathf.Max(0.05f, combo["burst"] - combo["release"]));
            orb.transform.position = Vector3.Lerp(releasePoint, target + Vector3.up * flightHeight, a);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (combo == null) return;
            Hold();
            Face(forward);
            // Switches to the hold loop once, as soon as the form time has elapsed.
            if (!holding && fixedAge >= formTime)
            {
                holding = true;
                PlayCrossfade("FullBody, Override", "RasenShurikenHold", 0.1f);
            }
            if (Passed("ignite"))
            {
                black = EntonLook.Catch(orb);
                caughtAt = age;
            }
            // The clip length is stretched so that release lands at 55% of it: throw at 1.0 and
            // release at 1.33 give a 0.6 s clip.
            if (Passed("throw"))
                PlayCrossfade("FullBody, Override", "RasenShurikenThrow", "Roll.playbackRate",
                    (combo["release"] - combo["throw"]) / releaseShare, 0.05f);
            if (Passed("release"))
                Release();
            if (Passed("burst"))
                Burst();
            // Spaces ticks evenly, strictly between burst and explode: burst 2, explode 3 and 4
            // ticks give a step of 0.2 and ticks at 2.2, 2.4, 2.6 and 2.8. The while loop catches
            // up if one fixed step passes several due times. The burst flag keeps it idle before
            // the sphere exists.
            float step = (combo["explode"] - combo["burst"]) / (ticks + 1);
            while (burst && ticksDone < ticks && fixedAge >= combo["burst"] + (ticksDone + 1) * step)
                Tick(++ticksDone);
            if (Passed("explode"))
                Explode();
        }

        void Release()
        {
            released = true;
            DismissHelpers();
            if (orb)
            {
                // Unparents while keeping the world position, so releasePoint is where the flight
                // lerp in Update starts. Setting released first also ends the lift code there.
                orb.transform.SetParent(null, true);
                releasePoint = orb.transform.position;
            }
            Util.PlaySound(SageSounds.rasenShurikenThrow, gameObject);
        }

        void Burst()
        {
            // Setting burst lets the tick loop in FixedUpdate begin.
            burst = true;
            ClearOrb();
            GameObject sphere = SageAssets.entonSphereEffect ? SageAssets.entonSphereEffect : SageAssets.rasenShurikenBurstEffect;
            if (sphere)
                EffectManager.SpawnEffect(sphere, new EffectData
                {
                    origin = target + Vector3.up * flightHeight,
                    scale = sphereRadius
                }, false);
            // Shakes for the whole span from burst to explode, over three times the combo radius.
            ShakeEmitter.CreateSimpleShakeEmitter(target, new Wave
            {
                amplitude = 2f,
                frequency = 18f,
                cycleOffset = 0f
            }, combo["explode"] - combo["burst"], combo.radius * 3f, true);
        }

        void Tick(int index)
        {
            Vector3 at = target + Vector3.up * flightHeight;
            // Plays a sound only on even tick indices, regardless of authority. Only the authority
            // fires the blast below.
            if (index % 2 == 0 && SageAssets.rasenShurikenTickSoundEvent)
                EffectManager.SimpleSoundEffect(SageAssets.rasenShurikenTickSoundEvent.index, at, false);
            if (!isAuthority) return;
            var blast = FinalBlast(DamageTypeCombo.GenericSpecial);
            blast.position = at;
            blast.radius = sphereRadius;
            blast.baseDamage = damageStat * tickDamage;
            blast.procCoefficient = 0.5f;
            // Scales the negative force with the radius: radius 8 gives -500 and radius 12 gives
            // -750.
            blast.baseForce = tickPull * sphereRadius / 8f;
            KizunaMarks.Mark(blast, KizunaMarks.wind);
            blast.Fire();
        }

        void Explode()
        {
            // Only the authority fires the final blast. The effect, sound and shake below run on
            // every instance.
            if (isAuthority)
            {
                var blast = FinalBlast(DamageTypeCombo.GenericSpecial);
                blast.baseForce = 2000f;
                blast.bonusForce = Vector3.up * 1200f;
                KizunaMarks.Mark(blast, KizunaMarks.wind);
                blast.Fire();
            }
            // Falls back to the rasengan blast effect. Its scale is 0.8 of the sphere radius.
            GameObject blastEffect = SageAssets.entonBlastEffect ? SageAssets.entonBlastEffect : SageAssets.rasenganBlastEffect;
            if (blastEffect)
                EffectManager.SpawnEffect(blastEffect, new EffectData
                {
                    origin = target + Vector3.up * flightHeight,
                    scale = sphereRadius * 0.8f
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
