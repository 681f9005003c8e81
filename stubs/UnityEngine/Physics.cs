// Stand-in for the engine's physics queries (not the engine's code): rays, spheres and capsules against the colliders in the world and a flat ground at y = 0.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct Ray
    {
        public Vector3 origin;
        Vector3 dir;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; dir = direction.normalized; }
        public Vector3 direction { get => dir; set => dir = value.normalized; }
        public Vector3 GetPoint(float d) => origin + dir * d;
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        public Transform transform => collider ? collider.transform : null;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4;
        public static Vector3 gravity = new Vector3(0, -30f, 0);
        /// <summary>The layer of the flat ground at y = 0 (the game's "world" layer).</summary>
        public const int groundLayer = 11;

        static IEnumerable<Collider> Colliders(int mask, QueryTriggerInteraction q) =>
            Object.FindObjectsOfType<Collider>().Where(c => c.enabled && (mask & (1 << c.gameObject.layer)) != 0 && (!c.isTrigger || q == QueryTriggerInteraction.Collide));

        // Each collider is taken as a sphere around its centre, big enough to hold its shape.
        static (Vector3 c, float r) Sphere(Collider col)
        {
            var t = col.transform; float s = Mathf.Max(Mathf.Abs(t.lossyScale.x), Mathf.Max(Mathf.Abs(t.lossyScale.y), Mathf.Abs(t.lossyScale.z)));
            switch (col)
            {
                case SphereCollider sc: return (t.TransformPoint(sc.center), sc.radius * s);
                case CapsuleCollider cc: return (t.TransformPoint(cc.center), Mathf.Max(cc.radius, cc.height * 0.5f) * s);
                case BoxCollider bc: return (t.TransformPoint(bc.center), bc.size.magnitude * 0.5f * s);
                default: return (t.position, 0.5f * s);
            }
        }

        static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t)
        {
            Vector3 oc = o - c; float b = Vector3.Dot(oc, d), cc = oc.sqrMagnitude - r * r, disc = b * b - cc;
            t = 0; if (disc < 0) return false;
            float sq = Mathf.Sqrt(disc); t = -b - sq; if (t < 0) t = -b + sq; if (t < 0) return false;
            if (cc < 0) t = 0;
            return true;
        }

        internal static bool Cast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hit, float maxDistance, int mask, QueryTriggerInteraction q, GameObject ignore = null)
        {
            hit = default; bool found = false; float best = maxDistance;
            Vector3 d = direction.normalized;
            if ((mask & (1 << groundLayer)) != 0 && d.y < 0f)
            {
                float t = (origin.y - radius) / -d.y;
                if (t >= 0 && t <= best) { best = t; found = true; hit = new RaycastHit { point = origin + d * t - new Vector3(0, radius, 0), normal = Vector3.up, distance = t }; }
            }
            foreach (var c in Colliders(mask, q))
            {
                if (ignore && c.transform.IsChildOf(ignore.transform)) continue;
                var (cen, r) = Sphere(c);
                if (!RaySphere(origin, d, cen, r + radius, out float t) || t > best) continue;
                best = t; found = true;
                Vector3 p = origin + d * t;
                hit = new RaycastHit { point = p, normal = (p - cen).normalized, distance = t, collider = c };
            }
            return found;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Cast(origin, 0f, direction, out _, maxDistance, layerMask, q);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Cast(origin, 0f, direction, out hitInfo, maxDistance, layerMask, q);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction q, GameObject ignore) =>
            Cast(origin, 0f, direction, out hitInfo, maxDistance, layerMask, q, ignore);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Cast(ray.origin, 0f, ray.direction, out hitInfo, maxDistance, layerMask, q);
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Cast(origin, radius, direction, out hitInfo, maxDistance, layerMask, q);
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Cast(start, 0f, end - start, out _, (end - start).magnitude, layerMask, q);
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Colliders(layerMask, q).Where(c => { var (cen, r) = Sphere(c); return (cen - position).magnitude <= r + radius; }).ToArray();
        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = -1, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            if ((layerMask & (1 << groundLayer)) != 0 && Mathf.Min(start.y, end.y) - radius < 0f) return true;
            return Colliders(layerMask, q).Any(c =>
            {
                var (cen, r) = Sphere(c);
                Vector3 ab = end - start; float t = ab.sqrMagnitude > 0 ? Mathf.Clamp01(Vector3.Dot(cen - start, ab) / ab.sqrMagnitude) : 0f;
                return (start + ab * t - cen).magnitude <= r + radius;
            });
        }
        public static bool ComputePenetration(Collider a, Vector3 posA, Quaternion rotA, Collider b, Vector3 posB, Quaternion rotB, out Vector3 direction, out float distance)
        {
            var (_, ra) = Sphere(a); var (_, rb) = Sphere(b);
            Vector3 d = posA - posB; float overlap = ra + rb - d.magnitude;
            direction = d.sqrMagnitude > 0 ? d.normalized : Vector3.up; distance = Mathf.Max(0, overlap);
            return overlap > 0;
        }
    }
}
