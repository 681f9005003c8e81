/*
 * Runs a two-arm sweep attack. During a 1.2 s wind-up the two arm visuals rise behind him to one
 * side. Over 0.55 s they swing across a half circle in front of him, then pull back in over 0.4 s.
 * Update only moves the arm tips, using Angle and Reach. FixedUpdate calls Sweep during the swing
 * window, and on the server Sweep hits the bodies inside the part of the fan the arms have already
 * crossed. The facing and centre are fixed once in OnEnter. The authority chooses the direction
 * and syncs it through OnSerialize and OnDeserialize.
 */
using EntityStates;
using NarutoSageMod.Survivors.NarutoSage.SixTails;
using RoR2;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.Boss
{
    // Two Chakra Arms reach out behind him and sweep round in front of him
    // from one side to the other, hitting everything in the fan they pass.
    public class BossArms : BossState
    {
        /// <summary>
        /// Seconds of wind-up before the sweep starts. Update, Angle and FixedUpdate all measure
        /// time from this point.
        /// </summary>
        private const float startDelay = 1.2f;
        private const float sweepTime = 0.55f;
        private const float returnTime = 0.4f;
        /// <summary>
        /// The first arm's full reach during the sweep. It is also the radius of the circle Sweep
        /// tests against.
        /// </summary>
        private const float total = 32f;
        private const float hitShare = 0.5f;
        private const float halfAngle = 90f;

        /// <summary>
        /// Picked by the authority in OnEnter and carried to other copies by the serialize pair at
        /// the bottom, so every copy sweeps the same way.
        /// </summary>
        public bool clockwise;

        private float duration;
        /// <summary>
        /// Taken once on entry. Sweep angles are measured from forward and the hit circle is
        /// centred on apex, so later drift of the body does not bend the fan.
        /// </summary>
        private Vector3 forward, apex;
        private BossVfx.ChakraArm first, second;
        /// <summary>
        /// Passed to BossStrike.Hit on every sweep tick as one shared set for the whole state.
        /// </summary>
        private readonly HashSet<HealthComponent> swept = new HashSet<HealthComponent>();

        public override void OnEnter()
        {
            base.OnEnter();

            CharacterBody victim = TargetBody;
            if (victim) Face(victim.footPosition);

            forward = Forward;
            apex = characterBody.footPosition;
            // Only the authority rolls the direction. Other copies take the serialized value
            // instead.
            if (isAuthority) clockwise = Random.value < 0.5f;

            // Covers the 1.2 s wind-up, the 0.55 s sweep and the 0.4 s return (2.15 s) with time
            // left over. The state exits 0.2 s after this.
            duration = 2.95f;
            Play("SixClaw3", duration, 0.08f);

            Say(SageVoiceLines.SixGrunt);
            Util.PlaySound(SixTails.SixTailsSounds.clawSlamSwing, gameObject);

            // The two hand points swap roles with the sweep direction, so first is always the
            // longer arm.
            Transform right = Child(clockwise ? "RasenganPointL" : "RasenganPoint");
            Transform left = Child(clockwise ? "RasenganPoint" : "RasenganPointL");
            first = BossVfx.ChakraArm.Create(right, SageBossValues.armThickness);
            second = BossVfx.ChakraArm.Create(left, SageBossValues.armThickness);
        }

        // A point at the given angle from his facing, the given distance out and height up.
        private Vector3 Reach(float angle, float distance, float height = 2f)
        {
            // Turns the stored forward about the vertical by angle degrees. For example, angle 0
            // and distance 32 give a point 32 units straight ahead at height 2. The base follows
            // the current foot position, but the direction stays fixed.
            return characterBody.footPosition + Vector3.up * height
                + (Quaternion.AngleAxis(angle, Vector3.up) * forward) * distance;
        }

        // Eases from one side to the other over the sweep.
        private float Angle(float time)
        {
            // Smoothstep of progress through the sweep. When clockwise, at age 1.2 the angle is
            // -90; at 1.475 p is 0.5, giving 0 (straight ahead); from 1.75 on it stays at +90.
            float p = Mathf.Clamp01((time - startDelay) / sweepTime);
            float from = clockwise ? -halfAngle : halfAngle;
            return Mathf.Lerp(from, -from, p * p * (3f - 2f * p));
        }

        public override void Update()
        {
            base.Update();
            // The wind-up side sits 20 degrees beyond the sweep's start angle, behind him.
            float side = clockwise ? -110f : 110f;

            if (age < startDelay)
            {
                // Raises and extends the tips together. At age 0.6, amount is 0.5, which puts the
                // first tip 9.5 out and 5 up.
                float amount = Mathf.Clamp01(age / startDelay);
                if (first) first.tip = Reach(side, Mathf.Lerp(3f, 16f, amount), 3f + 4f * amount);
                if (second) second.tip = Reach(side * 0.8f, Mathf.Lerp(3f, 12.8f, amount), 2f + 3f * amount);
                return;
            }

            float now = Angle(age);
            // Stays 0 through the sweep, then climbs to 1 over the return. At age 1.95 it is 0.5,
            // so the first arm's length is 17.5.
            float back = Mathf.Clamp01((age - startDelay - sweepTime) / returnTime);
            if (first) first.tip = Reach(now, Mathf.Lerp(total, 3f, back), 2f);
            // The second arm trails 12 degrees behind the first, reaches three quarters as far and
            // sits lower.
            if (second) second.tip = Reach(now + (clockwise ? -12f : 12f), Mathf.Lerp(total * 0.75f, 3f, back), 1.2f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Hold();

            // The extra tick keeps the last step that reaches the end angle inside the window.
            if (fixedAge >= startDelay && fixedAge <= startDelay + sweepTime + Time.fixedDeltaTime)
            {
                // True only on the first tick inside the window, so the swing sound plays once.
                if (fixedAge - Time.fixedDeltaTime < startDelay)
                    Util.PlaySound(SixTails.SixTailsSounds.clawSlamSwing, gameObject);

                Sweep();
            }

            if (isAuthority && fixedAge >= duration + 0.2f) outer.SetNextStateToMain();
        }

        private void Sweep()
        {
            // Damage is dealt on the server only. Clients just draw the arms.
            if (!NetworkServer.active) return;

            // Bodies right next to him are always caught; further out,
            // only those the sweep has already passed.
            float now = Angle(fixedAge);
            // Starts 5 degrees wider than the arms' 90, so bodies right at the edge count.
            float from = clockwise ? -95f : 95f;
            // Copied into locals for the lambdas below.
            Vector3 center = apex;
            Vector3 way = forward;
            bool turn = clockwise;

            int caught = BossStrike.Hit(characterBody,
                body =>
                {
                    // First test: the body must pass BossStrike.InCircle about the fixed centre at
                    // full reach.
                    if (!BossStrike.InCircle(center, total, body, 7f, 5f)) return false;
                    Vector3 toThem = BossStrike.Flat(body.footPosition - center);
                    if (toThem.sqrMagnitude < 3f * 3f) return true;
                    float angle = Vector3.SignedAngle(way, toThem, Vector3.up);
                    // The body must lie between the start angle and the arms' current angle. For
                    // example, when clockwise at mid-sweep (now 0), a body at -45 is caught and
                    // one at +30 is not yet.
                    return turn ? angle >= from && angle <= now : angle <= from && angle >= now;
                },
                SageBossValues.armsDamage, body =>
                {
                    // For a body standing on the centre the outward direction is undefined, so it
                    // falls back to forward.
                    Vector3 outward = BossStrike.Flat(body.corePosition - center);
                    outward = outward.sqrMagnitude > 0.01f ? outward.normalized : way;
                    // The tangent flips sign with the direction, so the push runs along the swing
                    // and partly outward.
                    Vector3 side = Vector3.Cross(Vector3.up, outward) * (turn ? 1f : -1f);
                    // Thrown with, never against, the way it is swinging.
                    return (side * 0.8f + outward * 0.6f).normalized * SageBossValues.armsForce + Vector3.up * 700f;
                }, DamageTypeCombo.GenericSecondary, 1f,
                swept, SixTailsContent.clawHitEffect);

            // Plays one hit sound per tick that caught anyone, not one per body.
            if (caught > 0 && SixTailsContent.clawHitSound)
                EffectManager.SimpleSoundEffect(SixTailsContent.clawHitSound.index, characterBody.corePosition, true);
        }

        public override void OnExit()
        {
            // The arm objects were created in OnEnter and live only as long as this state.
            if (first) Object.Destroy(first.gameObject);
            if (second) Object.Destroy(second.gameObject);
            Release(0.2f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(clockwise);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            clockwise = reader.ReadBoolean();
        }
    }
}
