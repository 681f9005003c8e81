using System.Collections.Generic;
using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage.Components
{
    // The rival charges' rings spin about their own up axis and never stop; each further ring faster.
    public class SwirlRings : MonoBehaviour
    {
        private const float baseSpeed = 1400f;
        private readonly List<Transform> rings = new List<Transform>();
        private void Awake()
        {
            // true includes inactive children. The list is built once, so rings added later never
            // spin.
            foreach (var t in GetComponentsInChildren<Transform>(true))
                if (t.name.StartsWith("SwirlRing")) rings.Add(t);
        }

        private void Update()
        {
            for (int i = 0; i < rings.Count; i++)
                rings[i].Rotate(Vector3.up, baseSpeed * (1f + 0.35f * i) * Time.deltaTime, Space.Self);
        }
    }
    // A decal that just keeps turning about its axis.
    public class SpinAround : MonoBehaviour
    {
        public Vector3 axis = Vector3.up;
        public float degreesPerSecond = 900f;

        private void Update() => transform.Rotate(axis, degreesPerSecond * Time.deltaTime, Space.Self);
    }

    // The Airblade launch: while attached, the body ignores fall damage and its air control drops
    // to airControl (unless the caller keeps it). Removes itself on touchdown after a short
    // airtime, or after a few seconds, and restores both.
    public class LaunchFlight : MonoBehaviour
    {
        public const float airControl = 0.1f;
        private const float maxDuration = 6f;
        private const float minAirTime = 0.2f;

        private CharacterBody body;
        private CharacterMotor motor;
        private float normalAirControl;
        private float age;
        private bool airborne;

        public static void Begin(CharacterBody body, bool keepControl = false)
        {
            // A repeat launch reuses the component, so the original air control captured in Awake
            // is kept and not replaced by the lowered value.
            var flight = body.GetComponent<LaunchFlight>();
            if (!flight) flight = body.gameObject.AddComponent<LaunchFlight>();
            // Restarting resets age and touchdown tracking, so each launch gets its full time.
            flight.age = 0f;
            flight.airborne = false;
            body.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;
            // On a fresh add, Awake has already run inside AddComponent, so motor is set and the
            // normal value captured before it is lowered.
            if (flight.motor && !keepControl) flight.motor.airControl = airControl;
        }

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            motor = GetComponent<CharacterMotor>();
            normalAirControl = motor ? motor.airControl : 0f;
        }

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            // A launch begun on the ground is not ended until the body has first left it.
            if (motor && !motor.isGrounded) airborne = true;
            // Touchdown ends it only after 0.2s of age. After 6s it ends regardless.
            if ((airborne && motor && motor.isGrounded && age > minAirTime) || age > maxDuration)
                Destroy(this);
        }

        private void OnDestroy()
        {
            if (body) body.bodyFlags &= ~CharacterBody.BodyFlags.IgnoreFallDamage;
            if (motor) motor.airControl = normalAirControl;
        }
    }

    // Eases the model's own transform toward a target pitch (positive x = nose down), pivoting
    // about a point under the torso, relative to the model's parent. Runs late in the frame.
    [DefaultExecutionOrder(10000)]
    public class ModelTilt : MonoBehaviour
    {
        private const float pivotHeight = 0.9f;                    // under the torso, not the feet
        private const float easeRate = 14f;
        private const float maxPitch = 80f;
        private Quaternion target = Quaternion.identity;
        private Quaternion current = Quaternion.identity;
        private Transform restParent;
        private bool tilted;

        // Sets the target pitch on the body's model, if that model carries a ModelTilt.
        public static void Set(GameObject bodyObject, float pitch)
        {
            var locator = bodyObject ? bodyObject.GetComponent<ModelLocator>() : null;
            var tilt = locator && locator.modelTransform ? locator.modelTransform.GetComponent<ModelTilt>() : null;
            if (tilt) tilt.target = Quaternion.Euler(Mathf.Clamp(pitch, -maxPitch, maxPitch), 0f, 0f);
        }
        /// <summary>
        /// Straight down (y = -1) gives +90, which Set clamps to 80. A direction with y = 0.5 gives
        /// -30.
        /// </summary>
        public static float PitchOf(Vector3 direction) => -Mathf.Asin(Mathf.Clamp(direction.normalized.y, -1f, 1f)) * Mathf.Rad2Deg;

        private void Awake() => restParent = transform.parent;
        private void LateUpdate()
        {
            if (!restParent) { enabled = false; return; }      // the owner is gone: nothing to hold it to

            // The target counts as rest within 0.1°. The current pose snaps home within 0.5°.
            bool rest = Quaternion.Angle(target, Quaternion.identity) < 0.1f;
            if (!tilted && rest) return;                       // nothing to pin; leave the model alone
            // Frame-rate independent easing. At 60 fps each frame covers about 21% of the
            // remaining angle, and about 94% is reached after 0.2s.
            current = Quaternion.Slerp(current, target, 1f - Mathf.Exp(-easeRate * Time.deltaTime));
            if (rest && Quaternion.Angle(current, Quaternion.identity) < 0.5f)
            {
                current = Quaternion.identity;
                tilted = false;
                return;
            }
            tilted = true;
            // Re-pin the model's own transform to its rest frame, spinning about the pivot under the
            // torso so the upper part swings.
            var pivot = Vector3.up * pivotHeight;
            restParent.GetPositionAndRotation(out var restPos, out var restRot);
            // The offset keeps the pivot point fixed in the parent's frame. With identity the
            // offset is 0 and the model sits exactly at rest. This overwrites any pose set earlier
            // this frame.
            transform.SetPositionAndRotation(restPos + restRot * (pivot - current * pivot), restRot * current);
        }
    }

    // A trail renderer that stops emitting after emitFor seconds and destroys its object once the
    // tail has faded.
    public class FadingTrail : MonoBehaviour
    {
        /// <summary>
        /// The object lives emitFor + trail.time. For example, 0.4 + 0.3 = 0.7s.
        /// </summary>
        public float emitFor = 0.4f;

        private TrailRenderer trail;
        private float age;

        private void Awake() => trail = GetComponent<TrailRenderer>();

        private void Update()
        {
            age += Time.deltaTime;
            if (!trail || age < emitFor) return;
            trail.emitting = false;
            if (age > emitFor + trail.time) Destroy(gameObject);
        }
    }

    // Per-airtime state for airborne attacks, kept on the body and reset on touchdown.
    public class AirChain : MonoBehaviour
    {
        public int hits;                                             // hits landed this airtime
        public bool spent;                                           // the one-per-airtime strike is used
        private CharacterMotor motor;
        /// <summary>
        /// Negative infinity makes Striking false until the first hit.
        /// </summary>
        private float struck = float.NegativeInfinity;

        public static AirChain Get(GameObject body)
        {
            var chain = body.GetComponent<AirChain>();
            return chain ? chain : body.AddComponent<AirChain>();
        }

        // A hit connected: remember when.
        public void Struck() => struck = Time.fixedTime;
        /// <summary>
        /// True for the given seconds after the last Struck. For example, Striking(0.5) holds for
        /// half a second.
        /// </summary>
        public bool Striking(float seconds) => Time.fixedTime - struck <= seconds;

        // Is the aim pointed at the ground within the given angle below the horizon?
        public static bool LookingDown(Vector3 aim, float degrees) =>
            aim.sqrMagnitude > 0.0001f && aim.normalized.y <= -Mathf.Sin(degrees * Mathf.Deg2Rad);

        private void Awake() => motor = GetComponent<CharacterMotor>();
        private void FixedUpdate()
        {
            // Touchdown re-arms it.
            if (motor && motor.isGrounded) { hits = 0; spent = false; struck = float.NegativeInfinity; }
        }
    }
}
