/*
 * Runs a timed combo sequence driven by fixedAge against beat times read by name from combo.
 * OnEnter sets the tick count, puffs smoke and places the stand. Each FixedUpdate then fires, in
 * time order, the toads, the hand seals, the spit animation with its voice line, the oil drops,
 * the wind and gusts, the damage ticks and the final burst. Counters and flags such as thrusting,
 * dropsDone and ticksDone make each beat fire only once. OnEnter must set ticks before FixedUpdate
 * divides by it.
 */
using NarutoSageMod.Survivors.NarutoSage.SkillStates;
using KizunaMod;
using NarutoSageMod.Modules;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.Bonds
{
    public partial class GoemonSage : SageKizunaPart
    {
        public override void OnEnter()
        {
            base.OnEnter();
            // With no combo, nothing after the base call runs, here or in FixedUpdate.
            if (combo == null) return;
            // Clamped to at least 1 so the tick interval never divides by zero; a ticks value of
            // 0.4 rounds to 0 and becomes 1.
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
            // Gusts run only in the window from wave up to flood, and only once fixedAge reaches
            // nextGust.
            if (fixedAge >= combo["wave"] && fixedAge < combo["flood"] && fixedAge >= nextGust) Gust();
            // Each tick lands 30% into its slot. With flood 3, burst 5 and 4 ticks, the interval
            // is 0.5 and ticks land at 3.15, 3.65, 4.15 and 4.65, all before the burst. The loop
            // catches up if a frame skips several, and Tick gets a 1-based index.
            float tick = (combo["burst"] - combo["flood"]) / ticks;
            while (ticksDone < ticks && fixedAge >= combo["flood"] + tick * (ticksDone + 0.3f)) Tick(++ticksDone);
            if (Passed("burst")) Burst();
        }

        // Both toads sit on the scroll seat's Left and Right mounts, scaled to size and resting on
        // their bottoms.
        void Toads()
        {
            // If the seat or a mount is missing, that toad is skipped.
            Transform seat = FindModelChild("ScrollSeat");
            GameObject[] prefabs = { SageAssets.fukasakuPrefab, SageAssets.shimaPrefab };
            string[] sides = { "Left", "Right" };
            for (int i = 0; i < toads.Length; i++)
            {
                Transform mount = seat ? seat.Find(sides[i]) : null;
                if (prefabs[i] && mount)
                {
                    toads[i] = UnityEngine.Object.Instantiate(prefabs[i], mount);
                    // Dividing by the mount's world scale gives the toad a world size of
                    // toadScale. With toadScale 1.2 and mount scale 0.5, the local scale is 2.4,
                    // and the 0.01 floor guards a zero scale.
                    toads[i].transform.localScale = Vector3.one * toadScale / Mathf.Max(0.01f, mount.lossyScale.x);
                    toads[i].transform.rotation = mount.rotation;
                    Transform bottom = toads[i].transform.Find("SitBottom");
                    // Offsets the toad along mount.up by SitBottom's local height so its bottom
                    // rests on the mount; without SitBottom it sits at the mount point.
                    toads[i].transform.position = mount.position - mount.up * (bottom ? bottom.localPosition.y * toadScale : 0f);
                    Animator animator = toads[i].GetComponentInChildren<Animator>();
                    // A random normalized start time keeps the two toads' Sit loops out of step.
                    if (animator) animator.CrossFadeInFixedTime("Sit", 0f, 0, Random.value);
                    Smoke(toads[i].transform.position + Vector3.up * 0.2f, 0.1f);
                }
            }
            // The sound and intro line play even when no toad spawned.
            Util.PlaySound(SageSounds.summonPuff, gameObject);
            StormVoice.Say(gameObject, SageVoiceLines.Intro, 1f, true);
        }

        // The final blast: stuns and launches upward, with its impact effect, sound and shake.
        void Burst()
        {
            // Only the authority fires the damage; the effect, sound and shake run on every
            // instance.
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
                    new EffectData { origin = target, scale = combo.radius * 0.6f }, false);
            if (SageAssets.rasenganBlastSoundEvent)
                EffectManager.SimpleSoundEffect(SageAssets.rasenganBlastSoundEvent.index, target, false);
            // The shake reaches four times the combo radius for 0.6 seconds.
            ShakeEmitter.CreateSimpleShakeEmitter(target, new Wave { amplitude = 5f, frequency = 25f, cycleOffset = 0f },
                0.6f, combo.radius * 4f, true);
        }
    }
}
