/*
 * Drives a three-phase leap attack for the boss: an eased rise, a hang at the top while two
 * spheres sit on hand sockets, and an accelerating fall onto a landing point that is fixed late in
 * the state. OnEnter sets the fall time and the ground warning, and FixedUpdate steps through the
 * phases by fixedAge. Land places the body, starts the server-side blasts and hands over to
 * BossRest. The phase flags and the two sphere objects are shared by these methods and OnExit.
 */
using EntityStates;
using KinematicCharacterController;
using NarutoSageMod.Survivors.NarutoSage.Components;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.Boss;

// He springs up, holds with a sphere on each side, and drops onto the target.
// Until he lands, where the strike will fall is shown on the ground.
public class BossDoubleDive : BossState
{
    /// <summary>
    /// Starts at the shortest fall time and is changed only in OnEnter, and only when a target
    /// exists.
    /// </summary>
    private float fall = SageBossValues.diveFall;
    private Vector3 from;
    private Vector3 top;
    private Vector3 landing;
    private bool locked;
    private bool falling;
    private bool landed;
    private GameObject left;
    private GameObject right;
    private bool orbsShown;

    /// <summary>
    /// Whole length of the leap. OnEnter uses it for the warning and FixedUpdate uses it for the
    /// lock time, so changing fall after OnEnter shifts both.
    /// </summary>
    private float Total => SageBossValues.diveRise + SageBossValues.diveHang + fall;

    public override void OnEnter()
    {
        base.OnEnter();
        from = characterBody.footPosition;
        top = from + Vector3.up * SageBossValues.diveHeight;

        var target = TargetBody;
        if (target)
        {
            Face(target.footPosition);
            // Horizontal distance over diveSpeed, clamped between diveFall and diveFallLongest: a
            // far target gets a longer descent up to the cap, and a near one never gets less than
            // diveFall.
            fall = Mathf.Clamp(BossStrike.Flat(target.footPosition - from).magnitude / SageBossValues.diveSpeed, SageBossValues.diveFall, SageBossValues.diveFallLongest);
        }

        Play("DiveKickStart", 0.3f, 0.05f, "BufferEmpty");
        SageClone.Spawn(GetModelTransform(), "DiveKickStartClone", 0.6f, SageAnimator.ClipLength("DiveKickStartClone") / 0.3f);
        Util.PlaySound(SageSounds.catapultLaunch, gameObject);
        Say(SageVoiceLines.DiveKick, false);

        // ForceUnground keeps the kinematic motor from snapping the body back to the floor while
        // PlaceFeet lifts it during the first moments of the rise.
        if (isAuthority && characterMotor) characterMotor.Motor.ForceUnground(0.2f);

        // This must come after fall is set, because Total feeds the warning's duration.
        if (NetworkServer.active && target)
            BossVfx.Warn(BossVfx.Shape.Circle, target.footPosition, Forward, SageBossValues.diveRadius, Total, BossVfx.red, 0f, target.gameObject, SageBossValues.diveLock);
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();

        // After touchdown the state only holds position until the authority's switch to BossRest
        // takes effect.
        if (landed)
        {
            Hold();
            return;
        }

        // Up: 34 units over 0.9 seconds, easing out.
        if (fixedAge < SageBossValues.diveRise)
        {
            var p = fixedAge / SageBossValues.diveRise;
            // 1 - (1 - p)² eases out: at p = 0.5 the feet are already 75% of the way up.
            PlaceFeet(Vector3.Lerp(from, top, 1f - (1f - p) * (1f - p)));
            return;
        }

        // At the top two spheres appear and stay through the dive.
        if (!orbsShown)
        {
            Loop("DiveKickFall", 0.1f);
            OrbsOut();
        }

        // The landing is locked shortly before the fall ends and does not change after that.
        if (!locked && fixedAge >= Total - SageBossValues.diveLock)
        {
            // Once locked is set, neither this check nor the fall-start check rewrites landing.
            // With no target the dive comes back down on its own start point.
            locked = true;
            var target = TargetBody;
            landing = target ? Short(from, BossVfx.Ground(target.footPosition, 3f, 60f)) : from;
        }

        if (fixedAge < SageBossValues.diveRise + SageBossValues.diveHang)
        {
            PlaceFeet(top);
            var target = TargetBody;
            if (target) Turn(target.footPosition, 180f);
            return;
        }

        // First fall frame. If diveLock is shorter than fall, the timed lock above has not fired
        // yet, so landing is fixed here instead, because the lerp below needs an end point that no
        // longer moves.
        if (!falling)
        {
            falling = true;
            if (!locked)
            {
                locked = true;
                var target = TargetBody;
                landing = target ? Short(from, BossVfx.Ground(target.footPosition, 3f, 60f)) : from;
            }
            Util.PlaySound(SageSounds.rasenganDash, gameObject);
        }

        // Back down, starting slow and speeding up like a falling body.
        var t = Mathf.Clamp01((fixedAge - SageBossValues.diveRise - SageBossValues.diveHang) / fall);
        // t² eases in: halfway through the fall time the feet have covered only 25% of the drop.
        PlaceFeet(Vector3.Lerp(top, landing, t * t));
        // Land runs once, because landed makes every later frame return at the top.
        if (t >= 1f) Land();
    }

    private void OrbsOut()
    {
        // The guard stops a repeated call from spawning a second pair.
        if (orbsShown) return;
        orbsShown = true;
        left = OrbIn("RasenganPointL");
        right = OrbIn("RasenganPoint");
        Util.PlaySound(SageSounds.rasenganForm, gameObject);
    }

    private GameObject OrbIn(string point)
    {
        var socket = Child(point);
        // Returns null when the prefab or socket is missing, and Land and OnExit both check for
        // that before destroying.
        if (!SageAssets.rasenganOrbPrefab || !socket) return null;
        GameObject orb = Object.Instantiate(SageAssets.rasenganOrbPrefab, socket);
        orb.transform.localPosition = Vector3.zero;
        // The size is corrected against the point's world scale.
        orb.transform.localScale = Vector3.one * 6.8750005f / Mathf.Max(0.01f, socket.lossyScale.x);
        return orb;
    }

    private void Land()
    {
        landed = true;
        PlaceFeet(landing);
        Play("DiveKickLand", 0.9f, 0.04f, "BufferEmpty");
        Util.PlaySound(SageSounds.diveKickLand, gameObject);
        // The spheres go away at touchdown. OnExit repeats this for a dive that is interrupted
        // before landing.
        if (left) Object.Destroy(left);
        if (right) Object.Destroy(right);

        if (NetworkServer.active)
        {
            // The body and spot are copied into locals for the delayed callbacks. Each callback
            // returns early if the body is destroyed by the time it runs.
            var self = characterBody;
            var at = landing;
            // Two blasts a beat apart on the landing spot.
            for (var s = 0; s < 2; s++)
                BossStrike.After(s * 0.12f, () =>
                {
                    if (!self) return;
                    // The loop hands BossStrike.After delays of 0 and 0.12 seconds, one per blast.
                    BossStrike.Blast(self, at, SageBossValues.diveRadius, SageBossValues.diveDamage, SageBossValues.diveForce, 900f, DamageTypeCombo.GenericSecondary);
                    if (SageAssets.rasenganBlastEffect)
                        EffectManager.SpawnEffect(SageAssets.rasenganBlastEffect, new EffectData { origin = at, scale = SageBossValues.diveRadius }, true);
                });
            // The impact effect, sound and shake fire at once, not on the delayed schedule.
            if (SageAssets.impactEffect)
                EffectManager.SpawnEffect(SageAssets.impactEffect, new EffectData { origin = at, scale = SageBossValues.diveRadius }, true);
            if (SageAssets.rasenganBlastSoundEvent) EffectManager.SimpleSoundEffect(SageAssets.rasenganBlastSoundEvent.index, at, true);
            BossStrike.Shake(at, 4f, 0.6f, 100f);
        }

        // Only the authority changes state. The rest keeps the landing pose for diveRest seconds.
        if (isAuthority)
            outer.SetNextState(new BossRest { duration = SageBossValues.diveRest, pose = "DiveKickLand" });
    }

    public override void OnExit()
    {
        if (left) Object.Destroy(left);
        if (right) Object.Destroy(right);
        base.OnExit();
    }

    /// <summary>
    /// With Death as the minimum priority, only death-level interruptions can cut the dive short in
    /// mid-air.
    /// </summary>
    public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
}
