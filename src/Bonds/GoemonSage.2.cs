using NarutoSageMod.Survivors.NarutoSage.SkillStates;
using KizunaMod;
using NarutoSageMod.Modules;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.Bonds
{
    // Toads × Goemon: the sage appears beside the target, two toads sit on the scroll seat and
    // swell, the sage spits oil drops onto the ground ahead, then wind waves roll out, ticks of
    // damage land on the target and a final blast launches it upward.
    public class GoemonSage : SageKizunaPart
    {
        const float toadScale = 1.25f;          // the toads' size
        const float swell = 1.3f;               // peak inflation over the toad's own scale, then back
        const float swellTime = 0.25f;          // half the length of the swell
        const int dropsPerToad = 7;             // oil drops per toad
        const float spitTime = 0.3f;            // the span over which all drops are spat
        const float dropFlight = 0.32f;         // each drop's flight time
        const float landNear = 2.5f, landFar = 6.5f; // the scatter's depth range
        const float mouthUp = 0.45f;            // from the toad's position to her mouth, before scaling
        const float thrustRelease = 0.4f;       // the lateral offset of the sage's mouth
        const float thrustTime = 0.6f;          // the spit animation's length
        const float gustInterval = 0.15f;       // time between wind gusts
        const float launchForce = 2800f;        // the final blast's upward force

        readonly GameObject[] toads = new GameObject[2];
        static readonly Color oilColor = new Color(0.85f, 0.55f, 0.12f, 0.9f);
        Vector3 stand;
        bool thrusting;
        int dropsDone, ticks, ticksDone;
        float nextGust;

        public override void OnEnter()
        {
            base.OnEnter();
            if (combo == null) return;
            ticks = Mathf.Max(1, Mathf.RoundToInt(combo["ticks"]));

            Smoke(characterBody.corePosition, 0.5f);
            stand = Appear(Frame(-combo["standSide"], -combo["standDistance"], 0f));

            Util.PlaySound(SageSounds.summonPuff, gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (combo == null) return;
            Hold();
            Face(forward);

            // Toads up.
            if (Passed("toads")) Toads();

            // The hand seals, stretched over the time until the oil.
            if (Passed("seals"))
                PlayCrossfade("FullBody, Override", "Land", "Roll.playbackRate",
                    (combo["oil"] - combo["seals"]) * 1.4f, 0.08f);

            // The spit animation starts just before the oil, with the finisher voice line.
            if (!thrusting && fixedAge >= combo["oil"] - thrustTime * thrustRelease)
            {
                thrusting = true;
                PlayCrossfade("FullBody, Override", "RasenShurikenThrow", "Roll.playbackRate", thrustTime, 0.05f);
                StormVoice.Say(gameObject, SageVoiceLines.Finisher, 1f, true);
            }
            if (Passed("oil")) Util.PlaySound(SageSounds.chargePoured, gameObject);

            // The oil: the drops are spread evenly over the spit time.
            while (fixedAge >= combo["oil"] && dropsDone < dropsPerToad * 2 && fixedAge >= combo["oil"] + spitTime * dropsDone / (dropsPerToad * 2))
                Spit(dropsDone++);

            // The wind: the breath, gusts until the flood, then damage ticks and the final burst.
            if (Passed("breath")) Wind();
            // A gust fires only between wave and flood; Gust sets nextGust, which spaces them at
            // least gustInterval apart.
            if (fixedAge >= combo["wave"] && fixedAge < combo["flood"] && fixedAge >= nextGust) Gust();
            float tick = (combo["burst"] - combo["flood"]) / ticks;
            while (ticksDone < ticks && fixedAge >= combo["flood"] + tick * (ticksDone + spitTime)) Tick(++ticksDone);
            if (Passed("burst")) Burst();
        }

        // Both toads sit on the scroll seat's Left and Right mounts, scaled to size and resting on
        // their bottoms.
        void Toads()
        {
            Transform seat = FindModelChild("ScrollSeat");
            GameObject[] prefabs = { SageAssets.fukasakuPrefab, SageAssets.shimaPrefab };
            string[] sides = { "Left", "Right" };
            for (int i = 0; i < toads.Length; i++)
            {
                Transform mount = seat ? seat.Find(sides[i]) : null;
                if (prefabs[i] && mount)
                {
                    toads[i] = UnityEngine.Object.Instantiate(prefabs[i], mount);
                    // Dividing by the mount's world scale gives each toad the same world size
                    // whatever the seat's scale; the 0.01 floor guards against a zero scale.
                    toads[i].transform.localScale = Vector3.one * toadScale / Mathf.Max(0.01f, mount.lossyScale.x);
                    toads[i].transform.rotation = mount.rotation;
                    Transform bottom = toads[i].transform.Find("SitBottom");
                    // Moved down along the mount's up axis by the scaled SitBottom height so the
                    // bottom rests on the mount; without that child the toad's origin sits there.
                    toads[i].transform.position = mount.position - mount.up * (bottom ? bottom.localPosition.y * toadScale : 0f);
                    Animator clip = toads[i].GetComponentInChildren<Animator>();
                    // A random start point in the Sit clip keeps the two toads out of step.
                    if (clip) clip.CrossFadeInFixedTime("Sit", 0f, 0, Random.value);
                    Smoke(toads[i].transform.position + Vector3.up * 0.2f, 0.1f);
                }
            }
            Util.PlaySound(SageSounds.summonPuff, gameObject);
            StormVoice.Say(gameObject, SageVoiceLines.Intro, 1f, true);
        }

        // Where a drop starts: the toad's mouth, or beside the sage's head when the toad is missing.
        Vector3 Mouth(int i)
        {
            if (toads[i]) return toads[i].transform.position + Vector3.up * (mouthUp * toadScale) + forward * swellTime;
            return characterBody.corePosition + Vector3.up * 1.2f + right * (i == 0 ? -0.4f : thrustRelease);
        }

        void Spit(int index)
        {
            // Even drop indices belong to the left toad and odd ones to the right; each lane of
            // two moves further out.
            int side = index % 2;
            int lane = index / 2;
            float at = (lane + 0.5f) / dropsPerToad; // the rows proceed toward the far end
            Vector3 mouth = Mouth(side);
            // The lane × 0.37 wrapped to [0, 1) spreads landings across ±1.6 without using Random,
            // and each toad is pushed 0.5 toward its own side.
            float wander = Mathf.Lerp(-1f, 1f, lane * 0.37f % 1f) * 1.6f + (side == 0 ? -0.5f : 0.5f);
            Vector3 spot = stand + forward * Mathf.Lerp(landNear, landFar, at) + right * (combo["standSide"] + wander);
            // The spot is first projected onto the ground, so drops land on slopes too.
            OilDrop.Spit(mouth, Kizuna.Ground(spot, 3f, 6f), dropFlight, oilColor);
        }

        void Wind() // the breath: three waves lined up ahead of the sage
        {
            Util.PlaySound(SageSounds.rasenganDash, gameObject);
            if (SageAssets.kumiteWaveEffect)
                for (int i = 1; i <= 3; i++)
                    EffectManager.SpawnEffect(SageAssets.kumiteWaveEffect,
                        new EffectData { origin = Frame(0f, -combo["standDistance"] + 1.5f * i, 1.2f) }, false);
        }

        void Gust() // one gust behind the wave's front, at a varying lateral offset
        {
            nextGust = fixedAge + gustInterval;
            float depth = KizunaCombos.GoemonFront(combo, fixedAge - combo["wave"]);
            float lat = (Mathf.Repeat(fixedAge * 7.3f, 1f) - 0.5f) * combo["waveWidth"] * thrustTime;
            if (SageAssets.kumiteWaveEffect)
                EffectManager.SpawnEffect(SageAssets.kumiteWaveEffect,
                    new EffectData { origin = Frame(lat, depth - 1f, 1.5f) }, false);
        }

        // Each tick: a small blast at the target without force; the sound plays on every second tick.
        void Tick(int index)
        {
            if (index % 2 == 0 && SageAssets.rasenShurikenTickSoundEvent)
                EffectManager.SimpleSoundEffect(SageAssets.rasenShurikenTickSoundEvent.index, target, false);
            if (!isAuthority) return;
            BlastAttack a = FinalBlast(DamageTypeCombo.GenericSecondary);
            a.position = target + Vector3.up;
            a.radius = combo["waveWidth"] * 0.5f;
            a.baseDamage = damageStat * combo["tickDamage"];
            a.procCoefficient = 0.5f;
            a.baseForce = 0f;
            KizunaMarks.Mark(a, KizunaMarks.wind);
            a.Fire();
        }

        // The final blast: stuns and launches upward, with its impact effect, sound and shake.
        void Burst()
        {
            if (isAuthority)
            {
                DamageTypeCombo type = DamageTypeCombo.GenericSecondary;
                type.damageType |= DamageType.Stun1s;
                BlastAttack a = FinalBlast(type);
                a.baseForce = 800f;
                a.bonusForce = Vector3.up * launchForce;
                KizunaMarks.Mark(a, KizunaMarks.wind);
                a.Fire();
            }
            if (SageAssets.impactEffect)
                EffectManager.SpawnEffect(SageAssets.impactEffect,
                    new EffectData { origin = target, scale = combo.radius * thrustTime }, false);
            if (SageAssets.rasenganBlastSoundEvent)
                EffectManager.SimpleSoundEffect(SageAssets.rasenganBlastSoundEvent.index, target, false);
            ShakeEmitter.CreateSimpleShakeEmitter(target, new Wave { amplitude = 5f, frequency = 25f, cycleOffset = 0f },
                thrustTime, combo.radius * 4f, true);
        }

        // The toads' swell: a triangular arch around the oil, peaking at the oil milestone plus
        // half the swell time, then back to normal size.
        public override void Update()
        {
            base.Update();
            if (combo == null) return;
            // The swell is a triangle: k runs from 0 to 2 and peaks at 1.3× when k = 1; outside
            // that range the size stays at 1.
            float t = age - combo["oil"] + swellTime / 2f;
            float k = t / swellTime;
            float grow = k > 0f && k < 2f ? Mathf.Lerp(1f, swell, 1f - Mathf.Abs(1f - k)) : 1f;
            foreach (GameObject toad in toads)
                if (toad && toad.transform.parent)
                    toad.transform.localScale = Vector3.one * toadScale * grow / Mathf.Max(0.01f, toad.transform.parent.lossyScale.x);
        }

        // A puff of smoke where each toad sat, then the toads go.
        public override void OnExit()
        {
            // The toads are destroyed on exit so none outlive the state; the slots are nulled so
            // Update and Mouth skip them.
            for (int i = 0; i < toads.Length; i++)
                if (toads[i])
                {
                    Smoke(toads[i].transform.position + Vector3.up * spitTime, mouthUp);
                    Destroy(toads[i]);
                    toads[i] = null;
                }
            base.OnExit();
        }
    }

    // One oil drop: an oil-coloured trail that arcs from the mouth to its spot on the ground and
    // goes out there.
    public class OilDrop : MonoBehaviour
    {
        const float arcHeight = 1.2f; // the arc's peak height

        Vector3 from, to;
        float flight, age;
        TrailRenderer trail;

        public static void Spit(Vector3 from, Vector3 to, float flight, Color color)
        {
            if (!SageAssets.dashTrailPrefab) return;
            GameObject shot = Instantiate(SageAssets.dashTrailPrefab, from, Quaternion.identity);
            OilDrop drop = shot.AddComponent<OilDrop>();
            drop.from = from;
            drop.to = to;
            // The 0.05 s floor keeps age / flight finite.
            drop.flight = Mathf.Max(0.05f, flight);
            drop.trail = shot.GetComponentInChildren<TrailRenderer>();
            if (drop.trail) { drop.trail.Clear(); drop.trail.startColor = color; drop.trail.endColor = new Color(color.r, color.g * 0.6f, color.b * 0.3f, 0f); drop.trail.widthMultiplier *= 1.5f; drop.trail.emitting = true; }
        }

        void Update()
        {
            age += Time.deltaTime;
            float t = Mathf.Clamp01(age / flight);
            // 4t(1 - t) is 0 at both ends and 1 at t = 0.5, so the arc peaks at arcHeight in
            // mid-flight.
            transform.position = Vector3.Lerp(from, to, t) + Vector3.up * (arcHeight * 4f * t * (1f - t)); // the arc: rises, falls, and ends on the spot
            if (t < 1f)
                return;
            // The trail stops emitting, and the object is destroyed once the last segment has
            // faded; without a trail it goes right away.
            if (trail && trail.emitting) { trail.emitting = false; Destroy(gameObject, trail.time + 0.1f); return; }
            if (!trail) Destroy(gameObject);
        }
    }
}
