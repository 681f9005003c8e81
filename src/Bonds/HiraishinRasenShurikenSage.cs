using RoR2;
using KizunaMod;
using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage.Bonds
{
    // Minato's bond with the Rasen Shuriken: Sage forms the orb and throws it, it is
    // caught in a flash, then hops between stops around the target, damaging at each,
    // before rising over the target, bursting into a damaging field and exploding.
    public partial class HiraishinRasenShurikenSage : SageKizunaPart
    {
        private const int poured = 3;          // 300% = three charges of the full size

        private const float formTime = 0.9f;   // how long the orb takes to form in Sage's hand
        private const float startScale = 0.20f;  // share of the full size it starts at

        /// <summary>
        /// The throw clip is stretched so 55% of it has played at the release. For example, a throw
        /// at 1.0 and a release at 1.55 give a 1.0 s clip.
        /// </summary>
        private const float releaseShare = 0.55f;
        private const float caughtShare = 0.6f;

        private const float flightHeight = 1.5f;
        private const float finalSwell = 1.6f;

        // the field's ticks
        private const float tickDamage = 0.8f;
        private const float tickPull = -500f;

        private bool holding;
        private bool released;
        private bool burst;
        private bool final;
        private Vector3 releasePoint;
        private float finalScale;
        private float sphereRadius;

        private int stops;
        private int nextHop;

        private int ticks;
        private int ticksDone;

        // the stop's spot, raised to flight height
        private Vector3 Over(int i) { return KizunaCombos.ShurikenStop(combo, target, forward, i) + Vector3.up * flightHeight; }

        // the hiraishin flash
        private static void Flash(Vector3 at, float scale)
        {
            GameObject fx = Kizuna.Shared("Minato.Flash");
            if (fx) EffectManager.SpawnEffect(fx, new EffectData { origin = at, scale = scale }, false);
        }

        public override void Update()
        {
            base.Update();
            if (!orb || combo == null) return;

            if (!released)
            {
                // rides the Sage's upraised hand until the throw; lifts as it grows
                Transform holder = orb.transform.parent;
                // The lift begins once the orb's local scale passes 1.4. Dividing by the holder's
                // height scale keeps it in world units. For example, a scale of 2.2 on an unscaled
                // holder lifts it 0.2.
                float rise = 0.25f * Mathf.Max(0f, orb.transform.localScale.x - 1.4f) / Mathf.Max(0.001f, holder ? holder.lossyScale.y : 1f);
                orb.transform.localPosition = Vector3.up * rise;
                // While held, nothing else moves the orb.
                return;
            }

            // over the target it swells until the burst
            if (final)
            {
                // The extra 0.25 s means the orb is not fully swollen by the burst. With 0.5 s
                // from final to burst, t is 0.67 and the scale is 1.4×.
                float t = Mathf.Clamp01((age - combo["final"]) / Mathf.Max(0.05f, combo["burst"] - combo["final"] + 0.25f));
                orb.transform.localScale = Vector3.one * Mathf.Lerp(finalScale, finalScale * finalSwell, t);
                return;
            }

            // Between the release and the catch the orb covers only 60% of the way to the first
            // stop. After the catch it is hidden.
            if (age < combo["catch"])
            {
                float along = Mathf.Clamp01((age - combo["release"]) / Mathf.Max(0.05f, combo["catch"] - combo["release"]));
                orb.transform.position = Vector3.Lerp(releasePoint, Over(0), along * caughtShare);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (combo == null) return;

            Hold();
            Face(forward);

            // swings into the hold once the orb is formed
            if (!holding && fixedAge >= formTime)
            {
                holding = true;
                PlayCrossfade("FullBody, Override", "RasenShurikenHold", 0.1f);
            }

            if (Passed("throw"))
                PlayCrossfade("FullBody, Override", "RasenShurikenThrow", "Roll.playbackRate", (combo["release"] - combo["throw"]) / releaseShare, 0.05f);

            if (Passed("release"))
                Release();

            if (Passed("catch"))
                Caught();

            // Hop k fires at hops + k × hopInterval, and the loop catches up on steps that ran
            // long.
            while (nextHop < stops && fixedAge >= combo["hops"] + nextHop * combo["hopInterval"])
                Hop(nextHop++);

            if (Passed("final"))
                Final();

            if (Passed("burst"))
                Burst();

            // the field ticks between the burst and the explosion
            float tickInterval = (combo["explode"] - combo["burst"]) / (ticks + 1);
            // The burst flag keeps ticks from running before Burst has run.
            while (burst && ticksDone < ticks && fixedAge >= combo["burst"] + (ticksDone + 1) * tickInterval)
                Tick(++ticksDone);

            if (Passed("explode"))
                Explode();
        }

        private void Release()
        {
            released = true;
            DismissHelpers();
            if (orb)
            {
                // Unparenting keeps the world position, so the orb stops following the hand and
                // the flight starts from there.
                orb.transform.SetParent(null, true);
                releasePoint = orb.transform.position;
            }
            Util.PlaySound(SageSounds.rasenShurikenThrow, gameObject);
        }

        // the catch: a flash, then the orb is hidden until the first hop
        private void Caught()
        {
            if (!orb) return;
            Flash(orb.transform.position, 2.2f);
            // The orb is hidden, not destroyed, and Hop or Final shows it again.
            orb.SetActive(false);
        }

        // the orb flashes to stop k and blasts there
        private void Hop(int k)
        {
            Vector3 to = Over(k);
            if (orb)
            {
                orb.SetActive(true);
                orb.transform.position = to;
            }
            Flash(to, 1.6f);

            if (SageAssets.rasenShurikenBurstEffect)
            {
                EffectManager.SpawnEffect(SageAssets.rasenShurikenBurstEffect, new EffectData { origin = to, scale = combo["smallRadius"] * 0.6f }, false);
            }

            if (SageAssets.rasenShurikenTickSoundEvent)
                EffectManager.SimpleSoundEffect(SageAssets.rasenShurikenTickSoundEvent.index, to, false);

            // Flash, effect and sound play on every instance, but the blast fires only on the
            // authority.
            if (!isAuthority) return;

            BlastAttack blast = FinalBlast(DamageTypeCombo.GenericSpecial);
            blast.position = to;
            blast.radius = combo["smallRadius"];
            blast.baseDamage = damageStat * combo["smallDamage"];
            blast.baseForce = 600f;
            KizunaMarks.Mark(blast, KizunaMarks.wind);
            blast.Fire();
        }

        // the orb flashes to its spot over the target
        private void Final()
        {
            final = true;
            Vector3 at = target + Vector3.up * flightHeight;
            if (orb)
            {
                orb.SetActive(true);
                orb.transform.position = at;
                // The scale at arrival is the base the swell grows from.
                finalScale = orb.transform.localScale.x;
            }
            Flash(at, 2.5f);
        }

        // the orb gives way to the burst; the field then ticks until it explodes
        private void Burst()
        {
            burst = true;
            ClearOrb();

            if (SageAssets.rasenShurikenBurstEffect)
                EffectManager.SpawnEffect(SageAssets.rasenShurikenBurstEffect, new EffectData { origin = target + Vector3.up * flightHeight, scale = sphereRadius }, false);

            // The shake lasts the whole span from the burst to the explosion.
            ShakeEmitter.CreateSimpleShakeEmitter(target, new Wave { amplitude = 2f, frequency = 18f, cycleOffset = 0f }, combo["explode"] - combo["burst"], combo.radius * 3f, true);
        }

        // keeps the field sticky over the target
        private void Tick(int index)
        {
            Vector3 spot = target + Vector3.up * flightHeight;
            if (index % 2 == 0 && SageAssets.rasenShurikenTickSoundEvent)
                EffectManager.SimpleSoundEffect(SageAssets.rasenShurikenTickSoundEvent.index, spot, false);

            if (!isAuthority) return;

            BlastAttack blast = FinalBlast(DamageTypeCombo.GenericSpecial);
            blast.position = spot;
            blast.radius = sphereRadius;
            blast.baseDamage = damageStat * tickDamage;
            blast.procCoefficient = 0.5f;
            // The force is negative and grows with the radius: a radius of 8 gives −500 and a
            // radius of 4 gives −250.
            blast.baseForce = tickPull * sphereRadius / 8f;
            KizunaMarks.Mark(blast, KizunaMarks.wind);
            blast.Fire();
        }

        private void Explode()
        {
            if (isAuthority)
            {
                BlastAttack blast = FinalBlast(DamageTypeCombo.GenericSpecial);
                blast.baseForce = 2000f;
                blast.bonusForce = Vector3.up * 1200f;
                KizunaMarks.Mark(blast, KizunaMarks.wind);
                blast.Fire();
            }

            if (SageAssets.rasenganBlastEffect)
                EffectManager.SpawnEffect(SageAssets.rasenganBlastEffect, new EffectData { origin = target + Vector3.up * flightHeight, scale = sphereRadius * 0.8f }, false);

            if (SageAssets.rasenganBlastSoundEvent)
                EffectManager.SimpleSoundEffect(SageAssets.rasenganBlastSoundEvent.index, target, false);

            ShakeEmitter.CreateSimpleShakeEmitter(target, new Wave { amplitude = 5f, frequency = 25f, cycleOffset = 0f }, 0.6f, combo.radius * 4f, true);
        }
    }
}
