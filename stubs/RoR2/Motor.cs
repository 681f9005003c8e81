// Stand-in for the game's character motor, direction, model locator and models (not the game's code): velocity, gravity and a flat ground at y = 0.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace KinematicCharacterController
{
    public class KinematicCharacterMotor : MonoBehaviour
    {
        internal float ungroundTimer;
        public CapsuleCollider Capsule => GetComponent<CapsuleCollider>() ?? gameObject.AddComponent<CapsuleCollider>();
        public float CurrentCapsuleRadius => Capsule.radius;
        public float CurrentCapsuleHeight => Capsule.height;
        public float CurrentCapsuleYOffset => Capsule.center.y;
        public void SetCapsuleDimensions(float radius, float height, float yOffset)
        {
            var c = Capsule; c.radius = radius; c.height = height; c.center = new Vector3(0, yOffset, 0);
        }
        /// <summary>
        /// Besides the timer, this also clears the CharacterMotor's isGrounded flag at once.
        /// </summary>
        public void ForceUnground(float time = 0.1f)
        {
            ungroundTimer = Mathf.Max(ungroundTimer, time);
            var m = GetComponent<RoR2.CharacterMotor>();
            if (m) m.isGrounded = false;
        }
        /// <summary>
        /// The position is written to the transform at once and bypassInterpolation is ignored. The
        /// real motor applies it on its next simulation step.
        /// </summary>
        public void SetPosition(Vector3 position, bool bypassInterpolation = true) => transform.position = position;
    }

    public abstract class BaseCharacterController : MonoBehaviour
    {
        public KinematicCharacterMotor Motor => GetComponent<KinematicCharacterMotor>() ?? gameObject.AddComponent<KinematicCharacterMotor>();
    }
}

namespace RoR2
{
    using KinematicCharacterController;

    public struct CharacterGravityParameters
    {
        public int environmentalAntiGravityGranterCount, antiGravityNeutralizerCount, channeledAntiGravityGranterCount;
        public bool CheckShouldUseGravity() => antiGravityNeutralizerCount > 0 || (environmentalAntiGravityGranterCount <= 0 && channeledAntiGravityGranterCount <= 0);
    }

    public class CharacterMotor : BaseCharacterController
    {
        public const float gravity = -30f;
        public Vector3 velocity, moveDirection, rootMotion;
        public float mass = 100f, airControl = 0.25f;
        public bool isGrounded, isFlying;
        public int jumpCount;
        public CharacterGravityParameters gravityParameters;
        public bool disableAirControlUntilCollision;
        public bool useGravity => gravityParameters.CheckShouldUseGravity();
        public float capsuleRadius => Motor.CurrentCapsuleRadius;
        public float capsuleHeight => Motor.CurrentCapsuleHeight;

        public void ApplyForce(Vector3 force, bool alwaysApply = false, bool disableAirControlUntilCollision = false)
        {
            if (mass <= 0) return;
            if (isGrounded && force.y < mass * 15f && !alwaysApply) force.y = 0; // a push along the ground does not lift
            velocity += force / mass;
            if (velocity.y > 0) { Motor.ForceUnground(); isGrounded = false; }
            this.disableAirControlUntilCollision |= disableAirControlUntilCollision;
        }

        float FootOffset => capsuleHeight * 0.5f - Motor.CurrentCapsuleYOffset;

        void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            var body = GetComponent<CharacterBody>();
            float speed = body ? body.moveSpeed : 7f;
            float accel = body ? body.acceleration : 80f;
            Vector3 target = moveDirection * speed;
            if (!isGrounded && !isFlying) accel *= disableAirControlUntilCollision ? 0f : airControl;
            Vector3 horizontal = new Vector3(velocity.x, isFlying ? velocity.y : 0, velocity.z);
            Vector3 want = new Vector3(target.x, isFlying ? target.y : 0, target.z);
            horizontal = Vector3.MoveTowards(horizontal, want, accel * dt);
            velocity = new Vector3(horizontal.x, isFlying ? horizontal.y : velocity.y, horizontal.z);
            if (!isFlying && useGravity && !isGrounded) velocity.y += gravity * dt;
            if (Motor.ungroundTimer > 0) Motor.ungroundTimer -= dt;
            Vector3 pos = transform.position + velocity * dt + rootMotion;
            rootMotion = Vector3.zero;
            // Walls of the world stop the body; the velocity into them is lost.
            Vector3 push = Physics.Depenetrate(pos, capsuleRadius, gameObject);
            if (push != Vector3.zero)
            {
                pos += push;
                Vector3 n = push.normalized;
                float into = Vector3.Dot(velocity, n);
                if (into < 0f) velocity -= n * into;
            }
            float foot = pos.y - FootOffset;
            if (foot <= 0f && Motor.ungroundTimer <= 0f && velocity.y <= 0f)
            {
                pos.y = FootOffset;
                if (!isGrounded) { jumpCount = 0; disableAirControlUntilCollision = false; }
                isGrounded = true;
                velocity.y = 0f;
            }
            else if (foot > 0.05f || velocity.y > 0f) isGrounded = false;
            transform.position = pos;
        }
    }

    public class CharacterDirection : MonoBehaviour
    {
        public Vector3 moveVector;
        public float turnSpeed = 360f;
        public Transform targetTransform;
        public Animator modelAnimator;
        float yaw;
        public Vector3 forward
        {
            get => Quaternion.Euler(0, yaw, 0) * Vector3.forward;
            set { value.y = 0; if (value.sqrMagnitude > 1e-6f) { yaw = Mathf.Atan2(value.x, value.z) * Mathf.Rad2Deg; Apply(); } }
        }
        void Apply() { if (targetTransform) targetTransform.rotation = Quaternion.Euler(0, yaw, 0); }
        void FixedUpdate()
        {
            Vector3 m = new Vector3(moveVector.x, 0, moveVector.z);
            if (m.sqrMagnitude < 1e-4f) return;
            float want = Mathf.Atan2(m.x, m.z) * Mathf.Rad2Deg;
            yaw = Mathf.MoveTowardsAngle(yaw, want, turnSpeed * Time.fixedDeltaTime);
            Apply();
        }
    }

    public class ModelLocator : MonoBehaviour
    {
        [SerializeField] Transform _modelTransform;
        public Transform modelBaseTransform;
        public Transform modelTransform { get => _modelTransform; set => _modelTransform = value; }
    }

    public class ChildLocator : MonoBehaviour
    {
        [Serializable]
        public struct NameTransformPair { public string name; public Transform transform; }
        public NameTransformPair[] transformPairs = new NameTransformPair[0];
        /// <summary>
        /// After the named pairs, this falls back to any descendant with that name, including
        /// inactive ones, and then to a direct child. The game's ChildLocator returns null when no
        /// pair matches.
        /// </summary>
        public Transform FindChild(string childName)
        {
            foreach (var p in transformPairs) if (p.name == childName && p.transform) return p.transform;
            return transform.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == childName)
                ?? World_AnswerChild(childName);
        }
        Transform World_AnswerChild(string childName) => transform.Find(childName);
    }

    public class CharacterModel : MonoBehaviour
    {
        [Serializable]
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
        }
        public CharacterBody body;
        public RendererInfo[] baseRendererInfos = new RendererInfo[0];
        public int invisibilityCount;
    }


    /// <summary>
    /// Empty body: nothing drives the aim pitch and yaw on the animator here.
    /// </summary>
    public class AimAnimator : MonoBehaviour
    {
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = new SkinDef[0];
        public int currentSkinIndex = -1;
        void Start()
        {
            var model = GetComponent<CharacterModel>();
            if (model && model.body) ApplySkin((int)model.body.skinIndex);
        }
        public void ApplySkin(int skinIndex)
        {
            if (skinIndex < 0 || skinIndex >= skins.Length || !skins[skinIndex]) return;
            currentSkinIndex = skinIndex;
            skins[skinIndex].Apply(gameObject);
        }
    }

}

namespace RoR2
{
    public class RagdollController : MonoBehaviour { public Transform[] bones = new Transform[0]; }
}
