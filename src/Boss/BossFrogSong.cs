/*
 * Runs the boss's song attack as an entity state: two toads drop onto the boss's shoulders, a
 * green bubble swells around it, and if the song runs to the end, every foe in range is stunned
 * and the boss moves to the BossRasenShuriken state. On the server, it starts the SageBossSong
 * component on entry, polls its Cut flag each fixed tick and ends it on exit. If enough damage
 * lands on the toads first, the state switches to BossSongBroken instead. SageBossSong reads
 * ToadsUp to decide when the toad hurtboxes are exposed.
 */
using EntityStates;
using RoR2;
using RoR2.Audio;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.Boss
{
    public class BossFrogSong : BossState
    {
        /// <summary>
        /// Index 0 and 1 match the shoulder index passed to SageBossMechanics.Shoulder, which
        /// SageBossSong also uses to place its two toad hurtboxes.
        /// </summary>
        private readonly GameObject[] toads = new GameObject[2];

        private GameObject bubble;

        private Material bubbleMaterial;

        /// <summary>
        /// Set by Land once fixedAge reaches songLand; it gates the bob, the bubble and the end of
        /// the song.
        /// </summary>
        private bool landed;

        private bool halfway;

        /// <summary>
        /// Set once the song resolves either way, so the server branch of FixedUpdate acts only
        /// once.
        /// </summary>
        private bool sung;

        /// <summary>
        /// True from landing until the song resolves; SageBossSong.Singing checks it each frame, so
        /// the toad hurtboxes are hidden again as soon as sung is set.
        /// </summary>
        internal bool ToadsUp => landed && !sung;

        public override void OnEnter()
        {
            base.OnEnter();
            CharacterBody targetBody = TargetBody;
            if (targetBody)
            {
                Face(targetBody.footPosition);
            }
            Loop("ArmsCrossed", 0.12f);
            Say(SageVoiceLines.Meditate, true);
            Util.PlaySound(SageSounds.summonPuff, gameObject);
            GameObject[] prefabs = new GameObject[2] { SageAssets.fukasakuPrefab, SageAssets.shimaPrefab };
            for (int i = 0; i < toads.Length; i++)
            {
                // If the shoulder point can't be found, the toad spawns two units above the body's
                // core instead; Update then leaves it there, since it only moves toads whose
                // shoulder resolves.
                if (!SageBossMechanics.Shoulder(characterBody, i, out var point))
                {
                    point = characterBody.corePosition + Vector3.up * 2f;
                }
                // Toads start three units above their perch and Update lowers them.
                toads[i] = BossState.Toad(prefabs[i], point + Vector3.up * 3f, Forward, SageBossValues.songToadScale, "Land", 1.1116666f);
                BossState.Puff(point + Vector3.up * 3.5f, 1f);
            }
            // Only the server tracks damage on the toads; Begin resets the worn total and the cut
            // flag, so damage from an earlier song does not carry over.
            if (NetworkServer.active)
            {
                SageBossSong song = GetComponent<SageBossSong>();
                if (song)
                {
                    song.Begin();
                }
            }
        }

        public override void Update()
        {
            base.Update();
            // t runs from 0 to 1 over songLand, and the height offset 3·(1−t²) eases in: at t =
            // 0.5 the toad sits 2.25 units above the shoulder, and at t = 1 it sits exactly on it.
            float t = Mathf.Clamp01(age / SageBossValues.songLand);
            for (int i = 0; i < toads.Length; i++)
            {
                if (toads[i] && SageBossMechanics.Shoulder(characterBody, i, out var point))
                {
                    toads[i].transform.position = point + Vector3.up * 3f * (1f - t * t);
                    toads[i].transform.rotation = Quaternion.LookRotation(Forward);
                    if (landed && !sung)
                    {
                        // Scale pulses between 1 and 1.06 times songToadScale; |sin| repeats every
                        // 1/1.6 = 0.625 s, counted from landing.
                        float bob = 1f + 0.06f * Mathf.Abs(Mathf.Sin((age - SageBossValues.songLand) * Mathf.PI * 1.6f));
                        toads[i].transform.localScale = Vector3.one * SageBossValues.songToadScale * bob;
                    }
                }
            }
            if (bubble)
            {
                // Bubble scale goes from 1 up to 100 over songTime after landing, so halfway
                // through it is 50; the Max keeps it at 1 or more while grow is still tiny.
                float grow = Mathf.Clamp01((age - SageBossValues.songLand) / SageBossValues.songTime);
                bubble.transform.position = characterBody.corePosition;
                bubble.transform.localScale = Vector3.one * Mathf.Max(1f, 100f * grow);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Hold();
            if (!landed && fixedAge >= SageBossValues.songLand)
            {
                Land();
            }
            // Plays the frog call a second time, once the state is 3.1 s old; the halfway flag
            // stops it repeating each tick.
            if (landed && !halfway && fixedAge >= 3.1f)
            {
                halfway = true;
                Util.PlaySound(SageSounds.frogCall, gameObject);
            }
            // Clients stop here because the server decides the outcome, and sung prevents the song
            // from resolving twice.
            if (!NetworkServer.active || sung)
            {
                return;
            }
            SageBossSong song = GetComponent<SageBossSong>();
            // A cut song takes priority over finishing: the song is ended and the boss goes into
            // BossSongBroken with the same target.
            if (song && song.Cut)
            {
                sung = true;
                song.End();
                outer.SetNextState(new BossSongBroken
                {
                    target = target
                });
            }
            else if (landed && fixedAge >= SageBossValues.songLand + SageBossValues.songTime)
            {
                // Reached only if the toads are not cut during the full songTime after landing.
                Sung(song);
            }
        }

        /// <summary>
        /// Switches both toads to their sitting animation and builds the bubble as a sphere with
        /// its collider removed, so it does not block movement or shots. If the shell material
        /// can't be made, no bubble is built, and Update and OnExit skip it.
        /// </summary>
        private void Land()
        {
            landed = true;
            foreach (GameObject toad in toads)
            {
                Animator animator = toad ? toad.GetComponentInChildren<Animator>() : null;
                if (animator)
                {
                    animator.speed = 1f;
                    animator.Play("Sit", 0, 0f);
                }
            }
            Util.PlaySound(SageSounds.frogCall, gameObject);
            bubbleMaterial = BossVfx.Shell(new Color(0.45f, 1f, 0.35f), new Color(0.7f, 1.4f, 0.5f), 0.025f, 0.4f, glow: true);
            if (!bubbleMaterial)
            {
                return;
            }
            bubble = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            UnityEngine.Object.Destroy(bubble.GetComponent<Collider>());
            bubble.name = "SageBossSongBubble";
            MeshRenderer renderer = bubble.GetComponent<MeshRenderer>();
            renderer.sharedMaterial = bubbleMaterial;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            bubble.transform.position = characterBody.corePosition;
            bubble.transform.localScale = Vector3.one;
        }

        private void Sung(SageBossSong song)
        {
            sung = true;
            if (song)
            {
                song.End();
            }
            Vector3 corePosition = characterBody.corePosition;
            int caught = 0;
            // Foes are taken relative to the boss's team, with the monster team as the fallback
            // when the body has no team component. Distance is compared squared against
            // songRadius², and the negated greater-than counts a foe exactly on the edge as
            // inside.
            foreach (CharacterBody foe in SageBossBrain.Foes(characterBody.teamComponent ? characterBody.teamComponent.teamIndex : TeamIndex.Monster))
            {
                // Affects foes within 50 units, each stunned for 2.5 s.
                if (!((foe.corePosition - corePosition).sqrMagnitude > SageBossValues.songRadius * SageBossValues.songRadius))
                {
                    BossStrike.Stun(foe, SageBossValues.songTrap);
                    // The count is used only for the log line below.
                    caught++;
                    if (SageAssets.summonSmokeEffect)
                    {
                        EffectManager.SpawnEffect(SageAssets.summonSmokeEffect, new EffectData
                        {
                            origin = foe.corePosition,
                            scale = 1.5f
                        }, transmit: true);
                    }
                }
            }
            BossStrike.Shake(corePosition, 2f, 0.5f, 50f);
            Log.Info(string.Format("the Sage rival's song is sung: {0} caught in the genjutsu", caught));
            SageBossBrain brain = GetComponent<SageBossBrain>();
            // The brain's current target is preferred over the state's TargetBody; if neither
            // resolves, the existing target object is passed on.
            CharacterBody focus = brain && brain.Target ? brain.Target : TargetBody;
            // The body's current charge count is captured here and handed to the next state.
            outer.SetNextState(new BossRasenShuriken
            {
                target = focus ? focus.gameObject : target,
                charges = SageBoss.Charges(characterBody)
            });
        }

        /// <summary>
        /// Cleans up everything the state made, however it ends: toads vanish in a puff, the bubble
        /// and its material are destroyed, and the server ends the song, so SageBossSong clears its
        /// singing flag.
        /// </summary>
        public override void OnExit()
        {
            for (int i = 0; i < toads.Length; i++)
            {
                if (toads[i])
                {
                    BossState.Puff(toads[i].transform.position + Vector3.up, 1f);
                    UnityEngine.Object.Destroy(toads[i]);
                }
            }
            if (bubble)
            {
                UnityEngine.Object.Destroy(bubble);
            }
            if (bubbleMaterial)
            {
                UnityEngine.Object.Destroy(bubbleMaterial);
            }
            if (NetworkServer.active)
            {
                SageBossSong song = GetComponent<SageBossSong>();
                if (song)
                {
                    song.End();
                }
            }
            Release(0.2f);
            base.OnExit();
        }

        /// <summary>
        /// Only Death-priority interrupts can cut the song short.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Death;
        }
    }
}
