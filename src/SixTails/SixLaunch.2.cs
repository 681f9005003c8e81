using NarutoSageMod.Survivors.NarutoSage;
using RoR2;
using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage.SixTails;

internal static class SixLaunch
{
    /// <summary>
    /// Moves the start point in place so it sits clear of the ground and under any ceiling, then
    /// returns a launch rotation toward what the aim ray hits.
    /// </summary>
    public static Quaternion Aim(GameObject owner, CharacterBody body, Ray aimRay, ref Vector3 from, float radius, float aimDistance)
    {
        float floor = body.footPosition.y;
        // Probes from 2 units above down to 2 below the start. The floor used is the higher of
        // this hit and the foot height.
        if (Physics.Raycast(from + Vector3.up * 2f, Vector3.down, out RaycastHit under, 4f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            floor = Mathf.Max(floor, under.point.y);

        // Lifts the start to at least radius plus 0.4 above the floor. With radius 0.6, that is 1
        // unit up.
        float height = Mathf.Max(from.y, floor + radius + 0.4f);
        // Caps the lift at any ceiling, so the ball is not pushed up into a roof.
        if (height > from.y && Physics.SphereCast(from, radius, Vector3.up, out RaycastHit roof, height - from.y, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            height = from.y + roof.distance;

        from.y = height;

        Vector3 target = aimRay.GetPoint(aimDistance);
        if (Util.CharacterRaycast(owner, aimRay, out RaycastHit hit, aimDistance, LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Ignore))
            target = hit.point;

        Vector3 direction = target - from;
        float length = direction.magnitude;
        // If a wall blocks the straight path within the first 60% of it, the shot follows the
        // camera ray instead. For a 20-unit path, a wall closer than 12 units triggers this. Paths
        // of 3 units or less are never checked.
        if (length > 3f && Physics.SphereCast(from, radius * 0.8f, direction / length, out RaycastHit wall, length - 1.5f,
            LayerIndex.world.mask, QueryTriggerInteraction.Ignore) && wall.distance < length * 0.6f)
        {
            direction = aimRay.direction;
        }

        return Util.QuaternionSafeLookRotation(direction);
    }
}
