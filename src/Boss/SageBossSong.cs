/*
 * Tracks how much damage the boss's song can take before it breaks. While BossFrogSong reports its
 * toads are up, two toad hurtboxes are turned on and pinned above the shoulders. Hits on them are
 * boosted and added to a worn total, and when that reaches a share of full health the Cut flag is
 * set, which BossFrogSong polls to break the song. The server also shows the song's remaining
 * share as the rival's guard bar in phase 1, and while the body is down it raises the rival's pace
 * and boosts incoming damage.
 */
using EntityStates;
using KizunaMod;
using RoR2;
using RoR2.Audio;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.Boss
{
    public class SageBossSong : MonoBehaviour, IOnIncomingDamageServerReceiver
    {
        private readonly HurtBox[] boxes = new HurtBox[2];

        private readonly SphereCollider[] spheres = new SphereCollider[2];

        private CharacterBody body;

        private KizunaRivalBoss rival;

        private EntityStateMachine machine;

        /// <summary>
        /// Damage taken on the toads since Begin, counted after the boost.
        /// </summary>
        private float worn;

        private bool singing;

        private bool exposed;

        private bool shown;

        /// <summary>
        /// Latched once worn reaches Threshold; only Begin clears it.
        /// </summary>
        private bool cut;

        private float lastLog = -10f;

        private void Start()
        {
            body = GetComponent<CharacterBody>();
            rival = GetComponent<KizunaRivalBoss>();
            machine = EntityStateMachine.FindByCustomName(gameObject, "Body");
            Transform model = (body && body.modelLocator) ? body.modelLocator.modelTransform : null;
            for (int i = 0; i < 2; i++)
            {
                // Looks up markers named toadName followed by 0 and 1; a missing marker leaves
                // that slot null.
                Transform box = model ? model.Find(SageBossMechanics.toadName + i) : null;
                boxes[i] = (box ? box.GetComponent<HurtBox>() : null);
                spheres[i] = (box ? box.GetComponent<SphereCollider>() : null);
            }
        }

        private bool Singing()
        {
            if (!machine || !body || !body.healthComponent || !body.healthComponent.alive)
            {
                return false;
            }
            return machine.state is BossFrogSong bossFrogSong && bossFrogSong.ToadsUp;
        }

        /// <summary>
        /// fullHealth × songBreak, assuming 1000 health when there is no health component, with a
        /// floor of 1: 20000 health and a songBreak of 0.05 give 1000.
        /// </summary>
        private float Threshold => Mathf.Max(1f, ((body && body.healthComponent) ? body.healthComponent.fullHealth : 1000f) * SageBossValues.songBreak);

        internal void Begin()
        {
            worn = 0f;
            cut = false;
            singing = true;
        }

        /// <summary>
        /// Leaves cut as it is, so the song state can still read it.
        /// </summary>
        internal void End()
        {
            singing = false;
        }

        internal bool Cut => cut;

        private void Update()
        {
            bool singingNow = Singing();
            if (singingNow != exposed)
            {
                exposed = singingNow;
                for (int i = 0; i < 2; i++)
                {
                    SageBossMechanics.Switch(boxes[i], spheres[i], singingNow);
                }
            }
        }

        private void LateUpdate()
        {
            if (!exposed)
            {
                return;
            }
            for (int i = 0; i < 2; i++)
            {
                // If a shoulder can't be found, that box keeps its last placement.
                if (SageBossMechanics.Shoulder(body, i, out var point))
                {
                    SageBossMechanics.Put(boxes[i], spheres[i], point + Vector3.up * SageBossValues.toadCenter, SageBossValues.toadRadius);
                }
            }
        }

        private void FixedUpdate()
        {
            if (!NetworkServer.active || !body || !rival)
            {
                return;
            }
            // While the body is down, the rival runs at windowPace instead of 1.
            rival.paceBoost = ((!SageBossMechanics.Down(body)) ? 1f : SageBossValues.windowPace);
            if (singing && rival.phase == 1 && !rival.changing)
            {
                // The bar shows what is left: worn 500 of a 2000 threshold gives 0.75.
                rival.SetGuard(1f - Mathf.Clamp01(worn / Threshold), SageBossMechanics.songColor);
                shown = true;
            }
            else if (shown)
            {
                shown = false;
                rival.SetGuard(-1f, SageBossMechanics.songColor);
            }
        }

        public void OnIncomingDamageServer(DamageInfo info)
        {
            if (info == null || info.rejected || !body || !rival || rival.changing || info.damage <= 0f)
            {
                return;
            }
            // A downed body takes 1.5 times damage from any hit, and the song is not worn.
            // Otherwise a hit is boosted and worn only if it lands on either toad box while both
            // the singing flag and the state's ToadsUp hold.
            if (SageBossMechanics.Down(body))
            {
                info.damage *= 1.5f;
            }
            else if (singing && info.inflictedHurtbox && !((info.inflictedHurtbox != boxes[0] && info.inflictedHurtbox != boxes[1]) || !Singing()))
            {
                info.damage *= 1.5f;
                info.damageColorIndex = DamageColorIndex.SuperBleed;
                // Wear gets the boosted amount, so the song breaks after Threshold/1.5 of raw
                // damage.
                Wear(info.damage);
                if (Time.time - lastLog >= 0.5f)
                {
                    lastLog = Time.time;
                    Log.Info($"the Sage rival's toads struck: the song {1f - Mathf.Clamp01(worn / Threshold):0.00} left");
                }
            }
        }

        private void Wear(float damage)
        {
            if (!cut)
            {
                worn += damage;
                if (worn >= Threshold)
                {
                    cut = true;
                    Log.Info("the Sage rival's song is cut");
                }
            }
        }

        /// <summary>
        /// Server test hook. A share of zero or less logs both toad boxes and the song state. A
        /// positive share deals that fraction of full health at the core position and, while
        /// singing, wears the song by the same amount directly, because this hit names no toad
        /// hurtbox.
        /// </summary>
        internal void LabStrike(float share)
        {
            if (!NetworkServer.active || !body || !body.healthComponent)
            {
                return;
            }
            if (share <= 0f)
            {
                for (int i = 0; i < 2; i++)
                {
                    Vector3 position = boxes[i] ? boxes[i].transform.position : Vector3.zero;
                    float radius = spheres[i] ? (spheres[i].radius * Mathf.Abs(spheres[i].transform.lossyScale.x)) : 0f;
                    Debug.Log($"[NarutoSage] toad box {i} at {position.x:0.0} {position.y:0.0} {position.z:0.0} r {radius:0.00}, on {boxes[i] && boxes[i].enabled}");
                }
                Debug.Log($"[NarutoSage] the song: singing {singing}, exposed {exposed}, {1f - Mathf.Clamp01(worn / Threshold):0.00} left, cut {cut}, down {SageBossMechanics.Down(body)}");
                return;
            }
            float damage = body.healthComponent.fullHealth * share;
            GameObject attacker = SageBossMechanics.FirstPlayer();
            body.healthComponent.TakeDamage(new DamageInfo
            {
                attacker = attacker,
                inflictor = attacker,
                damage = damage,
                position = body.corePosition,
                procCoefficient = 0f,
                damageType = DamageType.BypassArmor | DamageType.BypassOneShotProtection,
                damageColorIndex = DamageColorIndex.SuperBleed
            });
            if (singing)
            {
                Wear(damage);
            }
            Debug.Log($"[NarutoSage] the song: {1f - Mathf.Clamp01(worn / Threshold):0.00} left, cut {cut}");
        }
    }
}
