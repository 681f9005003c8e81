using UnityEngine;
using RoR2;
using KizunaMod;
using NarutoSageMod.Modules;
using NarutoSageMod.Survivors.NarutoSage.SkillStates;

namespace NarutoSageMod.Survivors.NarutoSage.Bonds
{
    // The bond with Goemon: two toads come up on the scroll seat and spit a volley
    // of oil drops that splatter the ground ahead, a wind front is blown out over
    // the oil, and the pressure finally breaks in a knockup.
    public class GoemonSage : SageKizunaPart
    {
        /// <summary>
        /// The scale is used at spawn and again every frame in Update, and it also scales the mouth
        /// height and the sit-bottom offset.
        /// </summary>
        private const float toadScale = 1.25f;

        private const float swell = 1.3f;
        private const float swellTime = 0.25f;
        private const int dropsPerToad = 7;
        private const float spitTime = 0.30f;      // every drop is launched in the first 0.3 s after the oil
        private const float dropFlight = 0.32f;    // how long a drop takes from toad's mouth to the mat
        private const float landNear = 2.5f;       // nearest / farthest splatter from the target
        private const float landFar = 6.5f;

        private const float mouthUp = 0.45f;        // how far above the toad's origin its mouth sits
        /// <summary>
        /// The slot order matters: Spit sends even-numbered drops from slot 0 and odd-numbered
        /// drops from slot 1.
        /// </summary>
        private readonly GameObject[] toads = new GameObject[2];  // [0] Fukasaku, [1] Shima

        private Vector3 stand;

        private static readonly Color oilColor = new Color(0.85f, 0.55f, 0.12f, 0.9f);
        private bool thrusting;

        private const float thrustRelease = 0.4f;
        private const float thrustTime = 0.6f;

        // wind puffs along the front
        private const float gustInterval = 0.15f;

        // finisher
        private const float launchForce = 2800f;
        /// <summary>
        /// This counts drops from both toads together, from 0 to 14.
        /// </summary>
        private int dropsDone;

        private float nextGust;

        private int ticks;
        private int ticksDone;

        public override void OnEnter()
        {
            base.OnEnter();
            if (combo == null) return;

            // There is always at least one tick, so the tick interval in FixedUpdate never divides
            // by zero.
            ticks = Mathf.Max(1, Mathf.RoundToInt(combo["ticks"]));

            Smoke(characterBody.corePosition);
            // The landing spots of all the drops are measured from this stand point.
            stand = Appear(Frame(-combo["standSide"], -combo["standDistance"]));

            Util.PlaySound(SageSounds.summonPuff, gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (combo == null) return;

            Hold();
            Face(forward);

            if (Passed("toads"))
                Toads();

            // the toads squat behind their scroll as they gather the oil, then thrust up to spit
            if (Passed("seals"))
                PlayCrossfade("FullBody, Override", "Land", "Roll.playbackRate", (combo["oil"] - combo["seals"]) * 1.4f, 0.08f);

            // and Sage winds out with them, just ahead of the oil
            if (!thrusting && fixedAge >= combo["oil"] - thrustTime * thrustRelease)
            {
                thrusting = true;
                PlayCrossfade("FullBody, Override", "RasenShurikenThrow", "Roll.playbackRate", thrustTime, 0.05f);
                StormVoice.Say(gameObject, SageVoiceLines.Finisher);
            }

            if (Passed("oil"))
                Util.PlaySound(SageSounds.chargePoured, gameObject);

            // Drop n leaves at oil + 0.3 × n / 14. For example, drop 7 leaves at oil + 0.15 s and
            // the last one at about oil + 0.28 s. The loop lets several drops go out in one step
            // after a long frame.
            while (fixedAge >= combo["oil"] && dropsDone < dropsPerToad * 2 && fixedAge >= combo["oil"] + spitTime * dropsDone / (dropsPerToad * 2))
                Spit(dropsDone++);

            if (Passed("breath"))
                Wind();

            // A gust fires only from the wave until the flood, at most once every 0.15 s. nextGust
            // starts at 0, so the first gust comes right at the wave.
            if (fixedAge >= combo["wave"] && fixedAge < combo["flood"] && fixedAge >= nextGust)
                Gust();

            // the oiled patch ticks between the flood and the burst
            float tickInterval = (combo["burst"] - combo["flood"]) / ticks;
            while (ticksDone < ticks && fixedAge >= combo["flood"] + tickInterval * (ticksDone + spitTime))
                Tick(++ticksDone);

            // On the same step, any remaining ticks run before the burst, because the tick loop
            // comes first.
            if (Passed("burst"))
                Burst();
        }

        // two toads come up on the scroll seat, one each side
        private void Toads()
        {
            Transform seat = FindModelChild("ScrollSeat");
            GameObject[] prefabs = { SageAssets.fukasakuPrefab, SageAssets.shimaPrefab };
            string[] sides = { "Left", "Right" };
            for (int i = 0; i < toads.Length; i++)
            {
                // If the seat or a side anchor is missing, that toad is skipped and its slot stays
                // null, so Mouth falls back to Sage for its drops.
                Transform anchor = seat ? seat.Find(sides[i]) : null;
                if (!prefabs[i] || !anchor) continue;

                toads[i] = GameObject.Instantiate(prefabs[i], anchor);
                // This undoes the parent scale. For example, with an anchor lossy scale of 2, the
                // local scale is 0.625, giving a world size of 1.25. The 0.01 floor guards against
                // a zero-scaled anchor.
                toads[i].transform.localScale = Vector3.one * toadScale / Mathf.Max(0.01f, anchor.lossyScale.x);
                toads[i].transform.rotation = anchor.rotation;
                Transform bottom = toads[i].transform.Find("SitBottom");
                // The toad is lowered so its SitBottom child rests on the anchor. The child's
                // offset is multiplied by the toad's own scale.
                toads[i].transform.position = anchor.position - anchor.up * (bottom ? bottom.localPosition.y * toadScale : 0f);

                Animator toadAnim = toads[i].GetComponentInChildren<Animator>();
                // A random start time keeps the two toads from idling in lockstep.
                if (toadAnim) toadAnim.CrossFadeInFixedTime("Sit", 0f, 0, Random.value);

                Smoke(toads[i].transform.position + Vector3.up * 0.2f, 0.1f);
            }
            Util.PlaySound(SageSounds.summonPuff, gameObject);
            StormVoice.Say(gameObject, SageVoiceLines.Intro);
        }

        private Vector3 Mouth(int i)
        {
            if (toads[i]) return toads[i].transform.position + Vector3.up * (mouthUp * toadScale) + forward * swellTime;
            // with no toad out, the drops still come off either side of Sage
            return characterBody.corePosition + Vector3.up * 1.2f + right * (i == 0 ? -0.4f : thrustRelease);
        }

        // fires drop #index: its own toad's mouth, somewhere out along that toad's side
        private void Spit(int index)
        {
            // Even indices use toad 0 and odd indices use toad 1, so the two toads alternate.
            int t = index % 2;  // which mouth
            int d = index / 2;  // which ball of the seven

            // Depth is the middle of each seventh. d = 0 gives 0.07, landing about 2.8 out, and d
            // = 6 gives 0.93, landing about 6.2 out.
            float depth = (d + 0.5f) / dropsPerToad;
            Vector3 source = Mouth(t);
            // (d × 0.37) mod 1 scatters the drops as 0, 0.37, 0.74, 0.11 and so on, across ±1.6.
            // Each toad is then pushed 0.5 to its own side, so toad 0 spans −2.1 to 1.1.
            float lateral = Mathf.Lerp(-1f, 1f, (d * 0.37f) % 1f) * 1.6f + (t == 0 ? -0.5f : 0.5f);
            Vector3 land = Kizuna.Ground(stand + forward * Mathf.Lerp(landNear, landFar, depth) + right * (combo["standSide"] + lateral), 3f, 6f);

            // With a 0.32 s flight, the last drop lands about 0.6 s after the oil.
            OilDrop.Spit(source, land, dropFlight, oilColor);
        }

        // the wind front, building out ahead of Sage
        private void Wind()
        {
            Util.PlaySound(SageSounds.rasenganDash, gameObject);

            if (SageAssets.kumiteWaveEffect)
                for (int i = 1; i <= 3; i++)   // no RoR2 wind vfx; stacked it is
                    EffectManager.SpawnEffect(SageAssets.kumiteWaveEffect, new EffectData { origin = Frame(0f, -combo["standDistance"] + 1.5f * i, 1.2f) }, false);
        }

        // a puff along the advancing front, swung side to side across it
        private void Gust()
        {
            // The next gust is scheduled from the current age, so a late step delays every gust
            // after it.
            nextGust = fixedAge + gustInterval;

            float range = KizunaCombos.GoemonFront(combo, fixedAge - combo["wave"]);
            float lateral = (Mathf.Repeat(fixedAge * 7.3f, 1f) - 0.5f) * combo["waveWidth"] * thrustTime;

            if (SageAssets.kumiteWaveEffect)
            {
                EffectManager.SpawnEffect(SageAssets.kumiteWaveEffect, new EffectData { origin = Frame(lateral, range - 1f, 1.5f) }, false);
            }
        }

        // keeps the ground sticky over the target
        private void Tick(int index)
        {
            // Sound plays on even ticks only. Effects play on every instance, and damage only on
            // the authority.
            if (index % 2 == 0 && SageAssets.rasenShurikenTickSoundEvent)
                EffectManager.SimpleSoundEffect(SageAssets.rasenShurikenTickSoundEvent.index, target, false);

            // Only the authority fires the blast, so each tick hits once.
            if (!isAuthority) return;

            BlastAttack blast = FinalBlast(DamageTypeCombo.GenericSecondary);
            blast.position = target + Vector3.up;
            blast.radius = combo["waveWidth"] * 0.5f;
            blast.baseDamage = damageStat * combo["tickDamage"];
            blast.procCoefficient = 0.5f;
            blast.baseForce = 0f;   // the toads hold the patch; it does not drag
            KizunaMarks.Mark(blast, KizunaMarks.wind);
            blast.Fire();
        }

        // the pressure finally breaks
        private void Burst()
        {
            if (isAuthority)
            {
                DamageTypeCombo damageType = DamageTypeCombo.GenericSecondary;
                // ClayGoo is added on top of the generic secondary type.
                damageType.damageType |= DamageType.ClayGoo;
                BlastAttack blast = FinalBlast(damageType);
                blast.baseForce = 800f;
                blast.bonusForce = Vector3.up * launchForce;  // the knockup that should clear him
                KizunaMarks.Mark(blast, KizunaMarks.wind);
                blast.Fire();
            }

            if (SageAssets.impactEffect)
                EffectManager.SpawnEffect(SageAssets.impactEffect, new EffectData { origin = target, scale = combo.radius * thrustTime }, false);

            if (SageAssets.rasenganBlastSoundEvent)
                EffectManager.SimpleSoundEffect(SageAssets.rasenganBlastSoundEvent.index, target, false);

            ShakeEmitter.CreateSimpleShakeEmitter(target, new Wave { amplitude = 5f, frequency = 25f, cycleOffset = 0f }, thrustTime, combo.radius * 4f, true);
        }

        public override void Update()
        {
            base.Update();
            if (combo == null) return;

            // the anchors sit on a scaled child, so the parent scale is undone before the toad
            // is set to its size; around the oil the throat sac swells once and settles back
            float swellAge = (age - combo["oil"] + swellTime * 0.5f) / swellTime;
            float growth = swellAge > 0f && swellAge < 2f ? Mathf.Lerp(1f, swell, 1f - Mathf.Abs(1f - swellAge)) : 1f;

            foreach (GameObject toad in toads)
                if (toad && toad.transform.parent)
                    toad.transform.localScale = Vector3.one * toadScale * growth / Mathf.Max(0.01f, toad.transform.parent.lossyScale.x);
        }

        public override void OnExit()
        {
            // the toads leave in a puff of smoke
            for (int i = 0; i < toads.Length; i++)
            {
                // Empty slots are skipped, so exiting before the toads came up is fine.
                if (!toads[i]) continue;
                Smoke(toads[i].transform.position + Vector3.up * spitTime, mouthUp);
                Destroy(toads[i]);
                toads[i] = null;
            }
            // The base exit runs only after the toads are gone.
            base.OnExit();
        }
    }

    // a drop that just arcs to where it was aimed, trailing behind it
    public class OilDrop : MonoBehaviour
    {
        private Vector3 from;
        private Vector3 to;
        private float flight;
        private float age;
        private TrailRenderer trail;

        private const float arcHeight = 1.2f;

        public static void Spit(Vector3 from, Vector3 to, float flight, Color color)
        {
            // The drop is only a visual. Without the prefab nothing is spawned, and damage does
            // not depend on it.
            if (!SageAssets.dashTrailPrefab) return;

            GameObject obj = GameObject.Instantiate(SageAssets.dashTrailPrefab, from, Quaternion.identity);
            OilDrop ball = obj.AddComponent<OilDrop>();
            ball.from = from;
            ball.to = to;
            // The 0.05 s floor keeps age / flight from dividing by zero.
            ball.flight = Mathf.Max(0.05f, flight);
            ball.trail = obj.GetComponentInChildren<TrailRenderer>();

            // the dash trail tinted to the oil colour, and chunkier
            if (ball.trail)
            {
                // Any points the prefab carries are dropped before it starts emitting from the
                // mouth.
                ball.trail.Clear();
                ball.trail.startColor = color;
                // The trail darkens toward brown and fades to fully transparent at its tail.
                ball.trail.endColor = new Color(color.r, color.g * 0.6f, color.b * 0.3f, 0f);
                ball.trail.widthMultiplier *= 1.5f;
                ball.trail.emitting = true;
            }
        }

        private void Update()
        {
            age += Time.deltaTime;
            float f = Mathf.Clamp01(age / flight);
            // 4f(1 − f) is 0 at both ends and 1 at f = 0.5. The drop leaves and lands exactly on
            // its points and peaks 1.2 above the straight line midway.
            transform.position = Vector3.Lerp(from, to, f) + Vector3.up * (arcHeight * 4f * f * (1f - f));
            if (f >= 1f)
            {
                // let the trail shrink away before going
                if (trail && trail.emitting) { trail.emitting = false; Destroy(gameObject, trail.time + 0.1f); }
                else if (!trail) Destroy(gameObject);
            }
        }
    }
}
