using EntityStates;
using KizunaMod;
using RoR2;
using RoR2.Audio;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.Boss
{
    /// <summary>
    /// Weak point during BossBijuu's charge. It enables a hurt box in front of the chest that takes
    /// 1.5x damage and shows a ribcage with a beating heart.
    /// </summary>
    public class SageBossHeart : MonoBehaviour, IOnIncomingDamageServerReceiver
    {
        private CharacterBody body;

        private KizunaRivalBoss rival;

        private EntityStateMachine machine;

        private Transform model;

        private Transform chest;

        private HurtBox box;

        private SphereCollider sphere;

        private GameObject cage;

        private Transform heart;

        private float shownAt;

        private bool exposed;

        private bool shown;

        private float lastLog = -10f;

        private void Start()
        {
            body = GetComponent<CharacterBody>();
            rival = GetComponent<KizunaRivalBoss>();
            machine = EntityStateMachine.FindByCustomName(base.gameObject, "Body");
            model = ((bool)body && (bool)body.modelLocator) ? body.modelLocator.modelTransform : null;
            ChildLocator childLocator = model ? model.GetComponent<ChildLocator>() : null;
            chest = (childLocator ? childLocator.FindChild("Chest") : null);
            Transform transform = model ? model.Find("SageBossHeartHurtBox") : null;
            box = (transform ? transform.GetComponent<HurtBox>() : null);
            sphere = (transform ? transform.GetComponent<SphereCollider>() : null);
            // Built once and kept inactive until a charge. It is null if either material fails, so
            // every later use checks it.
            cage = Cage(out heart);
        }

        private BossBijuu Charging()
        {
            if (!machine || !body || !body.healthComponent || !body.healthComponent.alive)
            {
                return null;
            }
            if (!(machine.state is BossBijuu bossBijuu) || !bossBijuu.Charging)
            {
                return null;
            }
            return bossBijuu;
        }

        /// <summary>
        /// Model facing flattened onto the ground. Falls back to world forward when the facing is
        /// near vertical (squared length &lt;= 0.001), where normalizing would be unstable.
        /// </summary>
        private Vector3 Ahead
        {
            get
            {
                Vector3 vector = model ? model.forward : base.transform.forward;
                vector.y = 0f;
                if (!(vector.sqrMagnitude > 0.001f))
                {
                    return Vector3.forward;
                }
                return vector.normalized;
            }
        }

        private void Update()
        {
            bool flag = Charging() != null;
            if (flag != exposed)
            {
                exposed = flag;
                SageBossMechanics.Switch(box, sphere, flag);
                if ((bool)cage)
                {
                    cage.SetActive(flag);
                }
                // Reset on both show and hide; it drives the cage's grow-in below.
                shownAt = Time.time;
            }
        }

        private void LateUpdate()
        {
            if (!exposed || !chest)
            {
                return;
            }
            Vector3 vector = Ahead;
            // Heart box at 0.2 above the chest and 1.2 ahead. The cage centre sits halfway, at 0.6
            // ahead.
            Vector3 vector2 = chest.position + Vector3.up * 0.2f;
            Vector3 vector3 = vector2 + vector * 1.2f;
            SageBossMechanics.Put(box, sphere, vector3, 1.1f);
            if (!cage)
            {
                return;
            }
            cage.transform.position = vector2 + vector * 0.6f;
            cage.transform.rotation = Quaternion.LookRotation(vector);
            // The cage grows over 0.6 s with smoothstep. At 0.3 s the input 0.5 gives 0.5. The
            // 0.05 floor keeps the scale from reaching zero.
            float num = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((Time.time - shownAt) / 0.6f));
            cage.transform.localScale = Vector3.one * Mathf.Max(0.05f, num);
            if ((bool)heart)
            {
                // |sin|^6 makes short beat peaks up to 1.18x. At 4.5 rad/s, |sin| repeats every
                // pi/4.5, about 0.7 s.
                float num2 = 1f + 0.18f * Mathf.Pow(Mathf.Abs(Mathf.Sin(Time.time * 4.5f)), 6f);
                heart.position = vector3;
                heart.localScale = Vector3.one * 1.1f * 1.1f * num2;
            }
        }

        private void FixedUpdate()
        {
            if (!NetworkServer.active || !body || !rival)
            {
                return;
            }
            BossBijuu bossBijuu = Charging();
            // Shows BreakShare on the guard bar only from phase 2 on.
            if (bossBijuu != null && rival.phase >= 2 && !rival.changing)
            {
                rival.SetGuard(bossBijuu.BreakShare, SageBossMechanics.breakColor);
                shown = true;
            }
            else if (shown)
            {
                shown = false;
                rival.SetGuard(-1f, SageBossMechanics.breakColor);
            }
        }

        public void OnIncomingDamageServer(DamageInfo info)
        {
            // Only hits on the heart box during the charge get the bonus; no wear is tracked here.
            if (info != null && !info.rejected && (bool)box && !(info.inflictedHurtbox != box) && Charging() != null)
            {
                info.damage *= 1.5f;
                info.damageColorIndex = DamageColorIndex.SuperBleed;
                if (Time.time - lastLog >= 0.5f)
                {
                    lastLog = Time.time;
                    Log.Info("the Sage rival's chakra heart struck");
                }
            }
        }

        private GameObject Cage(out Transform heartPart)
        {
            heartPart = null;
            // If either material fails, no cage is built and heart stays null.
            Material material = BossVfx.Chakra(new Color(1.05f, 0.32f, 0.1f), 0.8f, glow: false, 0.25f, 0.3f);
            Material material2 = BossVfx.Chakra(new Color(1.15f, 0.06f, 0.05f), 0.95f, glow: false, 0.4f, 0.6f);
            if (!material || !material2)
            {
                return null;
            }
            GameObject gameObject = new GameObject("SageBossChakraRibcage");
            Color inner = new Color(1f, 1f, 1f, 0.95f);
            Color outer = new Color(1f, 1f, 1f, 0.35f);
            // Five ribs, each at height offset * 1.7 with radius 1.7 * width factor. The middle
            // rib has radius 1.7 and the lowest 1.275. Each band is 0.28 thick across -150..150
            // degrees, so the 60-degree gap is on -z, facing back toward the boss once rotated to
            // Ahead.
            float[] array = new float[5] { -0.75f, -0.35f, 0.05f, 0.45f, 0.8f };
            float[] array2 = new float[5] { 0.78f, 0.95f, 1f, 0.95f, 0.75f };
            for (int i = 0; i < array.Length; i++)
            {
                float num = 1.7f * array2[i];
                BossVfx.MeshObject("Rib", gameObject.transform, Arc(num - 0.14f, num + 0.14f, -150f, 150f, 28, inner, outer), material).transform.localPosition = new Vector3(0f, array[i] * 1.7f, 0f);
            }
            GameObject gameObject2 = BossVfx.MeshObject("Sternum", gameObject.transform, BossVfx.Flat(BossVfx.StripOutline(2.89f, 0.3f), new Vector2(0f, 1.445f), 0.08f, outer, inner), material);
            // Strip length 2.89 = 1.7 * 1.7, moved down by half (1.445). It sits at z 1.666, just
            // inside the front of the middle rib.
            gameObject2.transform.localPosition = new Vector3(0f, 0f - 1.445f, 1.6660001f);
            gameObject2.transform.localRotation = Quaternion.Euler(-90f, 0f, 0f);
            GameObject gameObject3 = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            // The visual sphere has no collider, so it cannot catch shots meant for the hurt box.
            UnityEngine.Object.Destroy(gameObject3.GetComponent<Collider>());
            gameObject3.name = "Heart";
            gameObject3.GetComponent<MeshRenderer>().sharedMaterial = material2;
            gameObject3.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            heartPart = gameObject3.transform;
            gameObject3.transform.SetParent(gameObject.transform, worldPositionStays: true);
            gameObject.SetActive(value: false);
            return gameObject;
        }

        /// <summary>
        /// Flat ring band in the XZ plane with an inner/outer vertex pair per step and two
        /// triangles per segment. 28 segments give 58 vertices and 168 indices.
        /// </summary>
        private static Mesh Arc(float from, float to, float start, float end, int segments, Color inner, Color outer)
        {
            Vector3[] array = new Vector3[(segments + 1) * 2];
            Color[] array2 = new Color[array.Length];
            Vector2[] array3 = new Vector2[array.Length];
            int[] array4 = new int[segments * 6];
            for (int i = 0; i <= segments; i++)
            {
                float num = (float)Math.PI / 180f * Mathf.Lerp(start, end, (float)i / (float)segments);
                Vector3 vector = new Vector3(Mathf.Sin(num), 0f, Mathf.Cos(num));
                array[i * 2] = vector * from;
                array[i * 2 + 1] = vector * to;
                // Alpha ramps in over the first and last 3 steps: 0 at the ends, full from step 3.
                float num2 = Mathf.Clamp01(Mathf.Min(i, segments - i) / 3f);
                array2[i * 2] = new Color(inner.r, inner.g, inner.b, inner.a * num2);
                array2[i * 2 + 1] = new Color(outer.r, outer.g, outer.b, outer.a * num2);
                // UVs are the planar XZ positions.
                array3[i * 2] = new Vector2(array[i * 2].x, array[i * 2].z);
                array3[i * 2 + 1] = new Vector2(array[i * 2 + 1].x, array[i * 2 + 1].z);
                if (i != segments)
                {
                    array4[i * 6] = i * 2;
                    array4[i * 6 + 1] = i * 2 + 1;
                    array4[i * 6 + 2] = i * 2 + 2;
                    array4[i * 6 + 3] = i * 2 + 2;
                    array4[i * 6 + 4] = i * 2 + 1;
                    array4[i * 6 + 5] = i * 2 + 3;
                }
            }
            Mesh mesh = new Mesh
            {
                vertices = array,
                colors = array2,
                uv = array3,
                triangles = array4
            };
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        private void OnDestroy()
        {
            // The cage is never parented to the body, so it is destroyed here.
            if ((bool)cage)
            {
                UnityEngine.Object.Destroy(cage);
            }
        }

        internal void LabStrike(float share)
        {
            if (!NetworkServer.active || !body || !body.healthComponent)
            {
                return;
            }
            BossBijuu bossBijuu = Charging();
            if (share <= 0f)
            {
                Vector3 vector = box ? box.transform.position : Vector3.zero;
                float num = sphere ? (sphere.radius * Mathf.Abs(sphere.transform.lossyScale.x)) : 0f;
                Debug.Log($"[NarutoSage] the heart at {vector.x:0.0} {vector.y:0.0} {vector.z:0.0} r {num:0.00}, on {(bool)box && box.enabled}, charging {bossBijuu != null}, break {((bossBijuu != null) ? bossBijuu.BreakShare : 0f):0.00}");
                return;
            }
            // Applies the 1.5x bonus by hand while charging, since this DamageInfo names no hurt
            // box.
            float num2 = body.healthComponent.fullHealth * share * ((bossBijuu != null) ? 1.5f : 1f);
            GameObject gameObject = SageBossMechanics.FirstPlayer();
            body.healthComponent.TakeDamage(new DamageInfo
            {
                attacker = gameObject,
                inflictor = gameObject,
                damage = num2,
                position = (box ? box.transform.position : body.corePosition),
                procCoefficient = 0f,
                damageType = DamageType.BypassArmor | DamageType.BypassOneShotProtection,
                damageColorIndex = DamageColorIndex.SuperBleed
            });
            Debug.Log($"[NarutoSage] the heart struck: break {((bossBijuu != null) ? bossBijuu.BreakShare : 0f):0.00}");
        }
    }
}
