/*
 * Exposes a weak point on the boss's chest while its BossBijuu state is charging. Each frame,
 * Update checks the Body state machine, turns the heart hurtbox on or off and shows or hides a
 * built-in chakra ribcage. LateUpdate then places the hurtbox and ribcage in front of the chest
 * after the frame's animation has posed it. On the server, hits on the heart box deal 1.5 times
 * damage, and from phase 2 on FixedUpdate shows the attack's BreakShare as the rival's guard bar.
 * LabStrike is a server-side hook to inspect or damage the heart directly.
 */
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

        /// <summary>
        /// Starts far in the past, so the first heart hit logs at once; later logs are at least 0.5
        /// s apart.
        /// </summary>
        private float lastLog = -10f;

        private void Start()
        {
            body = GetComponent<CharacterBody>();
            rival = GetComponent<KizunaRivalBoss>();
            machine = EntityStateMachine.FindByCustomName(gameObject, "Body");
            model = (body && body.modelLocator) ? body.modelLocator.modelTransform : null;
            ChildLocator childLocator = model ? model.GetComponent<ChildLocator>() : null;
            chest = (childLocator ? childLocator.FindChild("Chest") : null);
            Transform marker = model ? model.Find(SageBossMechanics.heartName) : null;
            box = (marker ? marker.GetComponent<HurtBox>() : null);
            sphere = (marker ? marker.GetComponent<SphereCollider>() : null);
            // Also builds the ribcage, which stays inactive until the first charge.
            cage = Cage(out heart);
        }

        /// <summary>
        /// Returns the current BossBijuu state only while the body is alive and that state reports
        /// Charging; otherwise it returns null, which the other members treat as not exposed.
        /// </summary>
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

        private Vector3 Ahead
        {
            get
            {
                // Flattened to the horizontal plane; if facing is near vertical (squared length
                // 0.001 or less), world forward is used so normalizing can't fail.
                Vector3 ahead = model ? model.forward : transform.forward;
                ahead.y = 0f;
                if (!(ahead.sqrMagnitude > 0.001f))
                {
                    return Vector3.forward;
                }
                return ahead.normalized;
            }
        }

        private void Update()
        {
            bool charging = Charging() != null;
            // Acts only on a change, so the hurtbox and cage toggle once per charge start or end,
            // and shownAt restarts the cage's grow-in.
            if (charging != exposed)
            {
                exposed = charging;
                SageBossMechanics.Switch(box, sphere, charging);
                if (cage)
                {
                    cage.SetActive(charging);
                }
                shownAt = Time.time;
            }
        }

        private void LateUpdate()
        {
            if (!exposed || !chest)
            {
                return;
            }
            Vector3 ahead = Ahead;
            // The heart sits heartUp above the chest bone and heartAhead along the flattened
            // facing, so the offset ignores any tilt of the chest itself.
            Vector3 chestFront = chest.position + Vector3.up * SageBossValues.heartUp;
            Vector3 heartAt = chestFront + ahead * SageBossValues.heartAhead;
            SageBossMechanics.Put(box, sphere, heartAt, SageBossValues.heartRadius);
            if (!cage)
            {
                return;
            }
            // The cage is pinned 0.6 units ahead and faces the same direction.
            cage.transform.position = chestFront + ahead * 0.6f;
            cage.transform.rotation = Quaternion.LookRotation(ahead);
            // Grows in over 0.6 s with eased ends: 0.3 s after showing, SmoothStep(0,1,0.5) is
            // 0.5. The floor of 0.05 keeps the scale above zero.
            float grow = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((Time.time - shownAt) / 0.6f));
            cage.transform.localScale = Vector3.one * Mathf.Max(0.05f, grow);
            if (heart)
            {
                // |sin|⁶ stays near 0 most of the time and spikes briefly, so the heart jumps to
                // 1.18 times its size in short pulses about every π/4.5 ≈ 0.7 s.
                float beat = 1f + 0.18f * Mathf.Pow(Mathf.Abs(Mathf.Sin(Time.time * 4.5f)), 6f);
                heart.position = heartAt;
                heart.localScale = Vector3.one * SageBossValues.heartRadius * 1.1f * beat;
            }
        }

        private void FixedUpdate()
        {
            if (!NetworkServer.active || !body || !rival)
            {
                return;
            }
            BossBijuu bossBijuu = Charging();
            // The guard bar shows only from phase 2 and not while the rival is changing phase;
            // shown makes the −1 reset happen once when that stops.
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
            // Only hits whose inflicted hurtbox is the heart box count, and only while charging;
            // all other damage passes unchanged.
            if (info != null && !info.rejected && box && !(info.inflictedHurtbox != box) && Charging() != null)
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

        /// <summary>
        /// Builds the ribcage under a new root object: five horizontal arcs stacked along the cage
        /// radius and widest in the middle, a flat sternum strip, and a heart sphere with its
        /// collider removed. It returns null without building anything if either material can't be
        /// made, and the callers' null checks then skip all cage work.
        /// </summary>
        private GameObject Cage(out Transform heartPart)
        {
            heartPart = null;
            Material ribMaterial = BossVfx.Chakra(new Color(1.05f, 0.32f, 0.1f), 0.8f, glow: false, 0.25f, 0.3f);
            Material heartMaterial = BossVfx.Chakra(new Color(1.15f, 0.06f, 0.05f), 0.95f, glow: false, 0.4f, 0.6f);
            if (!ribMaterial || !heartMaterial)
            {
                return null;
            }
            GameObject cage = new GameObject("SageBossChakraRibcage");
            Color inner = new Color(1f, 1f, 1f, 0.95f);
            Color outer = new Color(1f, 1f, 1f, 0.35f);
            float[] ribHeights = new float[5] { -0.75f, -0.35f, 0.05f, 0.45f, 0.8f };
            float[] ribWidths = new float[5] { 0.78f, 0.95f, 1f, 0.95f, 0.75f };
            for (int i = 0; i < ribHeights.Length; i++)
            {
                // Each rib is a band 0.28 wide, centred on cageRadius times its width factor, at a
                // height given as a fraction of cageRadius.
                float radius = SageBossValues.cageRadius * ribWidths[i];
                BossVfx.MeshObject("Rib", cage.transform, Arc(radius - 0.14f, radius + 0.14f, -150f, 150f, 28, inner, outer), ribMaterial).transform.localPosition = new Vector3(0f, ribHeights[i] * SageBossValues.cageRadius, 0f);
            }
            GameObject sternum = BossVfx.MeshObject("Sternum", cage.transform, BossVfx.Flat(BossVfx.StripOutline(2.89f, 0.3f), new Vector2(0f, 1.445f), 0.08f, outer, inner), ribMaterial);
            sternum.transform.localPosition = new Vector3(0f, -1.445f, 1.6660001f);
            sternum.transform.localRotation = Quaternion.Euler(-90f, 0f, 0f);
            GameObject heartSphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            UnityEngine.Object.Destroy(heartSphere.GetComponent<Collider>());
            heartSphere.name = "Heart";
            heartSphere.GetComponent<MeshRenderer>().sharedMaterial = heartMaterial;
            heartSphere.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            heartPart = heartSphere.transform;
            // Parented to the cage, but LateUpdate sets its world position each frame.
            heartSphere.transform.SetParent(cage.transform, worldPositionStays: true);
            cage.SetActive(value: false);
            return cage;
        }

        /// <summary>
        /// Builds a flat ring segment in the XZ plane between radii from and to, swept from start
        /// to end degrees around +Z. Each step adds an inner and an outer vertex, and each gap
        /// between steps adds two triangles, so 28 segments give 58 vertices and 168 indices.
        /// </summary>
        private static Mesh Arc(float from, float to, float start, float end, int segments, Color inner, Color outer)
        {
            Vector3[] vertices = new Vector3[(segments + 1) * 2];
            Color[] colors = new Color[vertices.Length];
            Vector2[] uv = new Vector2[vertices.Length];
            int[] triangles = new int[segments * 6];
            for (int i = 0; i <= segments; i++)
            {
                float angle = Mathf.Deg2Rad * Mathf.Lerp(start, end, i / (float)segments);
                Vector3 direction = new Vector3(Mathf.Sin(angle), 0f, Mathf.Cos(angle));
                vertices[i * 2] = direction * from;
                vertices[i * 2 + 1] = direction * to;
                // Alpha fades in over the first and last three steps: step 0 is 0, step 1 is a
                // third and step 3 onward is full, so the rib ends taper out.
                float fade = Mathf.Clamp01(Mathf.Min(i, segments - i) / 3f);
                colors[i * 2] = new Color(inner.r, inner.g, inner.b, inner.a * fade);
                colors[i * 2 + 1] = new Color(outer.r, outer.g, outer.b, outer.a * fade);
                // UVs reuse the XZ position, so the texture is mapped in model units rather than
                // stretched along the arc.
                uv[i * 2] = new Vector2(vertices[i * 2].x, vertices[i * 2].z);
                uv[i * 2 + 1] = new Vector2(vertices[i * 2 + 1].x, vertices[i * 2 + 1].z);
                if (i != segments)
                {
                    triangles[i * 6] = i * 2;
                    triangles[i * 6 + 1] = i * 2 + 1;
                    triangles[i * 6 + 2] = i * 2 + 2;
                    triangles[i * 6 + 3] = i * 2 + 2;
                    triangles[i * 6 + 4] = i * 2 + 1;
                    triangles[i * 6 + 5] = i * 2 + 3;
                }
            }
            Mesh mesh = new Mesh
            {
                vertices = vertices,
                colors = colors,
                uv = uv,
                triangles = triangles
            };
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// The cage is a scene root, not a child of the body, so it is destroyed here.
        /// </summary>
        private void OnDestroy()
        {
            if (cage)
            {
                UnityEngine.Object.Destroy(cage);
            }
        }

        /// <summary>
        /// Server-only test hook. A share of zero or less logs the heart's position, radius and
        /// state. A positive share deals that fraction of full health, 1.5 times while charging:
        /// 10000 health × 0.1 × 1.5 = 1500. The hit names the first player as attacker, has no proc
        /// coefficient, and bypasses armor and one-shot protection.
        /// </summary>
        internal void LabStrike(float share)
        {
            if (!NetworkServer.active || !body || !body.healthComponent)
            {
                return;
            }
            BossBijuu bossBijuu = Charging();
            if (share <= 0f)
            {
                Vector3 position = box ? box.transform.position : Vector3.zero;
                float radius = sphere ? (sphere.radius * Mathf.Abs(sphere.transform.lossyScale.x)) : 0f;
                Debug.Log($"[NarutoSage] the heart at {position.x:0.0} {position.y:0.0} {position.z:0.0} r {radius:0.00}, on {box && box.enabled}, charging {bossBijuu != null}, break {((bossBijuu != null) ? bossBijuu.BreakShare : 0f):0.00}");
                return;
            }
            float damage = body.healthComponent.fullHealth * share * ((bossBijuu != null) ? 1.5f : 1f);
            GameObject attacker = SageBossMechanics.FirstPlayer();
            body.healthComponent.TakeDamage(new DamageInfo
            {
                attacker = attacker,
                inflictor = attacker,
                damage = damage,
                position = (box ? box.transform.position : body.corePosition),
                procCoefficient = 0f,
                damageType = DamageType.BypassArmor | DamageType.BypassOneShotProtection,
                damageColorIndex = DamageColorIndex.SuperBleed
            });
            Debug.Log($"[NarutoSage] the heart struck: break {((bossBijuu != null) ? bossBijuu.BreakShare : 0f):0.00}");
        }
    }
}
