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
    public partial class GoemonSage : SageKizunaPart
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

        private Vector3 Mouth(int i)
        {
            if (toads[i]) return toads[i].transform.position + Vector3.up * (mouthUp * toadScale) + forward * 0.25f;
            // with no toad out, the drops still come off either side of Sage
            return characterBody.corePosition + Vector3.up * 1.2f + right * (i == 0 ? -0.4f : 0.4f);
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
            float lateral = (Mathf.Repeat(fixedAge * 7.3f, 1f) - 0.5f) * combo["waveWidth"] * 0.6f;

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
                Smoke(toads[i].transform.position + Vector3.up * 0.3f, 0.45f);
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
