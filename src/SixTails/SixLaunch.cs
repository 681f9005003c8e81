/*
 * Adjusts a launch point in place and returns the launch rotation. The point is raised to at least
 * radius + 0.4 above the floor beneath it, without passing a ceiling. It is then aimed at whatever
 * the aim ray hits, using the ray's own direction when world geometry would stop the straight shot
 * early.
 */
using NarutoSageMod.Forms;
using RoR2;
using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage.SixTails
{
    // Launch helper for the bijuudama: lifts the start point clear of the
    // floor and aims at what the aim ray hits.
    internal static class SixLaunch
    {
        public static Quaternion Aim(GameObject owner, CharacterBody body, Ray aimRay, ref Vector3 from, float radius, float aimDistance)
        {
            float floor = body.footPosition.y;
            // Probes from 2 above to 2 below the start; the higher of this hit and the feet is
            // taken as the floor.
            if (Physics.Raycast(from + Vector3.up * 2f, Vector3.down, out RaycastHit floorHit, 4f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                floor = Mathf.Max(floor, floorHit.point.y);
            }
            // With radius 0.6 and the floor at 0, the point is lifted to at least 1.0.
            float height = Mathf.Max(from.y, floor + radius + 0.4f);
            if (height > from.y && Physics.SphereCast(from, radius, Vector3.up, out RaycastHit ceilingHit, height - from.y, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                height = from.y + ceilingHit.distance;
            }
            from.y = height;
            Vector3 aimPoint = aimRay.GetPoint(aimDistance);
            if (Util.CharacterRaycast(owner, aimRay, out RaycastHit hit, aimDistance, LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Ignore))
            {
                aimPoint = hit.point;
            }
            Vector3 toAim = aimPoint - from;
            float distance = toAim.magnitude;
            // For example, a target 50 away with a wall 20 along the path, which is under 30,
            // falls back to the aim ray's direction; targets closer than 3 skip this test.
            if (distance > 3f && Physics.SphereCast(from, radius * 0.8f, toAim / distance, out RaycastHit shotHit, distance - 1.5f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore) && shotHit.distance < distance * 0.6f)
            {
                toAim = aimRay.direction;
            }
            return Util.QuaternionSafeLookRotation(toAim);
        }
    }
}
