using EntityStates;
using RoR2;
using RoR2.Audio;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.Boss
{
    /// <summary>
    /// Song state. The toads drop onto the shoulders over 0.6 s, then sit exposed. Lasting to 5.6 s
    /// stuns nearby foes and moves on to BossRasenShuriken. A cut reported by SageBossSong first
    /// moves to BossSongBroken.
    /// </summary>
    public class BossFrogSong : BossState
    {
        private readonly GameObject[] toads = new GameObject[2];

        private GameObject bubble;

        private Material bubbleMaterial;

        private bool landed;

        private bool halfway;

        private bool sung;

        /// <summary>
        /// The toads are targetable only between landing and the song's end; SageBossSong reads
        /// this.
        /// </summary>
        internal bool ToadsUp => landed && !sung;

        public override void OnEnter()
        {
            base.OnEnter();
            CharacterBody targetBody = TargetBody;
            if ((bool)targetBody)
            {
                Face(targetBody.footPosition);
            }
            Loop("ArmsCrossed", 0.12f);
            Say(SageVoiceLines.Meditate, true);
            Util.PlaySound(SageSounds.summonPuff, base.gameObject);
            GameObject[] array = new GameObject[2] { SageAssets.fukasakuPrefab, SageAssets.shimaPrefab };
            for (int i = 0; i < toads.Length; i++)
            {
                if (!SageBossMechanics.Shoulder(base.characterBody, i, out var point))
                {
                    // Fallback when no shoulder point is found: 2 above the core.
                    point = base.characterBody.corePosition + Vector3.up * 2f;
                }
                toads[i] = BossState.Toad(array[i], point + Vector3.up * 3f, Forward, 2.2f, "Land", 1.1116666f);
                BossState.Puff(point + Vector3.up * 3.5f, 1f);
            }
            // Song wear is tracked only on the server.
            if (NetworkServer.active)
            {
                SageBossSong component = GetComponent<SageBossSong>();
                if ((bool)component)
                {
                    component.Begin();
                }
            }
        }

        public override void Update()
        {
            base.Update();
            // Eased drop, height 3 * (1 - t^2). At age 0.3, t = 0.5 and the height is 2.25.
            float num = Mathf.Clamp01(base.age / 0.6f);
            for (int i = 0; i < toads.Length; i++)
            {
                if ((bool)toads[i] && SageBossMechanics.Shoulder(base.characterBody, i, out var point))
                {
                    toads[i].transform.position = point + Vector3.up * 3f * (1f - num * num);
                    toads[i].transform.rotation = Quaternion.LookRotation(Forward);
                    if (landed && !sung)
                    {
                        // Bob of up to 6%. |sin| repeats every 1/1.6 = 0.625 s.
                        float num2 = 1f + 0.06f * Mathf.Abs(Mathf.Sin((base.age - 0.6f) * (float)Math.PI * 1.6f));
                        toads[i].transform.localScale = Vector3.one * 2.2f * num2;
                    }
                }
            }
            if ((bool)bubble)
            {
                // The bubble grows from landing and reaches scale 100 at 5.6 s, when the song
                // completes. It never goes below 1.
                float num3 = Mathf.Clamp01((base.age - 0.6f) / 5f);
                bubble.transform.position = base.characterBody.corePosition;
                bubble.transform.localScale = Vector3.one * Mathf.Max(1f, 100f * num3);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Hold();
            if (!landed && base.fixedAge >= 0.6f)
            {
                Land();
            }
            // Second frog call at 3.1 s, 2.5 s after landing.
            if (landed && !halfway && base.fixedAge >= 3.1f)
            {
                halfway = true;
                Util.PlaySound(SageSounds.frogCall, base.gameObject);
            }
            // The outcome is decided on the server only. sung latches so it fires once.
            if (!NetworkServer.active || sung)
            {
                return;
            }
            SageBossSong component = GetComponent<SageBossSong>();
            // The cut is checked before the timer, so a cut on the final tick wins.
            if ((bool)component && component.Cut)
            {
                sung = true;
                component.End();
                outer.SetNextState(new BossSongBroken
                {
                    target = target
                });
            }
            else if (landed && base.fixedAge >= 5.6f)
            {
                Sung(component);
            }
        }

        private void Land()
        {
            landed = true;
            GameObject[] array = toads;
            foreach (GameObject gameObject in array)
            {
                Animator componentInChildren = (bool)gameObject ? gameObject.GetComponentInChildren<Animator>() : null;
                if ((bool)componentInChildren)
                {
                    componentInChildren.speed = 1f;
                    componentInChildren.Play("Sit", 0, 0f);
                }
            }
            Util.PlaySound(SageSounds.frogCall, base.gameObject);
            bubbleMaterial = BossVfx.Shell(new Color(0.45f, 1f, 0.35f), new Color(0.7f, 1.4f, 0.5f), 0.025f, 0.4f, glow: true);
            if (!bubbleMaterial)
            {
                return;
            }
            bubble = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            UnityEngine.Object.Destroy(bubble.GetComponent<Collider>());
            bubble.name = "SageBossSongBubble";
            MeshRenderer component = bubble.GetComponent<MeshRenderer>();
            component.sharedMaterial = bubbleMaterial;
            component.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            bubble.transform.position = base.characterBody.corePosition;
            bubble.transform.localScale = Vector3.one;
        }

        private void Sung(SageBossSong song)
        {
            sung = true;
            if ((bool)song)
            {
                song.End();
            }
            Vector3 corePosition = base.characterBody.corePosition;
            int num = 0;
            foreach (CharacterBody item in SageBossBrain.Foes((bool)base.characterBody.teamComponent ? base.characterBody.teamComponent.teamIndex : TeamIndex.Monster))
            {
                // Affects foes within 50 units (2500 squared), each stunned for 2.5 s.
                if (!((item.corePosition - corePosition).sqrMagnitude > 2500f))
                {
                    BossStrike.Stun(item, 2.5f);
                    num++;
                    if ((bool)SageAssets.summonSmokeEffect)
                    {
                        EffectManager.SpawnEffect(SageAssets.summonSmokeEffect, new EffectData
                        {
                            origin = item.corePosition,
                            scale = 1.5f
                        }, transmit: true);
                    }
                }
            }
            BossStrike.Shake(corePosition, 2f, 0.5f, 50f);
            Log.Info(string.Format("the Sage rival's song is sung: {0} caught in the genjutsu", num));
            SageBossBrain component = GetComponent<SageBossBrain>();
            // Prefers the brain's current target, then TargetBody, then the stored target.
            CharacterBody target = ((bool)component && (bool)component.Target) ? component.Target : TargetBody;
            outer.SetNextState(new BossRasenShuriken
            {
                target = (((bool)target) ? target.gameObject : this.target),
                charges = SageBoss.Charges(base.characterBody)
            });
        }

        public override void OnExit()
        {
            for (int i = 0; i < toads.Length; i++)
            {
                if ((bool)toads[i])
                {
                    BossState.Puff(toads[i].transform.position + Vector3.up, 1f);
                    UnityEngine.Object.Destroy(toads[i]);
                }
            }
            if ((bool)bubble)
            {
                UnityEngine.Object.Destroy(bubble);
            }
            if ((bool)bubbleMaterial)
            {
                UnityEngine.Object.Destroy(bubbleMaterial);
            }
            // Ends the song on any exit, including interruption, so wear stops counting.
            if (NetworkServer.active)
            {
                SageBossSong component = GetComponent<SageBossSong>();
                if ((bool)component)
                {
                    component.End();
                }
            }
            Release(0.2f);
            base.OnExit();
        }

        /// <summary>
        /// Only death can interrupt the song.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Death;
        }
    }
}
