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
            // An origin inside the sphere counts as a hit at distance 0, unlike Unity, whose casts
            // do not report colliders they start inside.
            if (cc < 0) t = 0;
            return true;
        }

        // A box, grown by the cast's radius, in its own frame: the slab test.
        static bool RayBox(Vector3 o, Vector3 d, BoxCollider box, float grow, out float t, out Vector3 normal)
        {
            var tr = box.transform;
            Quaternion inv = Quaternion.Inverse(tr.rotation);
            Vector3 lo = inv * (o - tr.TransformPoint(box.center)), ld = inv * d;
            Vector3 half = Vector3.Scale(box.size * 0.5f, new Vector3(Mathf.Abs(tr.lossyScale.x), Mathf.Abs(tr.lossyScale.y), Mathf.Abs(tr.lossyScale.z))) + Vector3.one * grow;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity; int axis = -1; float sign = 0;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(ld[i]) < 1e-8f) { if (lo[i] < -half[i] || lo[i] > half[i]) { t = 0; normal = default; return false; } continue; }
                float t1 = (-half[i] - lo[i]) / ld[i], t2 = (half[i] - lo[i]) / ld[i];
                float s = -1f;
                if (t1 > t2) { (t1, t2) = (t2, t1); s = 1f; }
                if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
                tmax = Mathf.Min(tmax, t2);
            }
            // Starting inside the grown box also gives a hit at distance 0, where Unity skips
            // colliders that a cast starts inside.
            t = Mathf.Max(0f, tmin);
            Vector3 n = Vector3.zero;
            if (axis >= 0) n[axis] = sign;
            normal = tr.rotation * n;
            return tmin <= tmax && tmax >= 0f;
        }

        internal static bool Cast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hit, float maxDistance, int mask, QueryTriggerInteraction q, GameObject ignore = null)
        {
            hit = default; bool found = false; float best = maxDistance;
            Vector3 d = direction.normalized;
            // Any downward cast whose mask includes groundLayer hits a plane at y = 0, with no
            // collider in the hit. For a sphere cast the distance is where the sphere's bottom
            // reaches y = 0: an origin at y 3 with radius 1, cast straight down, gives 2.
            if ((mask & (1 << groundLayer)) != 0 && d.y < 0f)
            {
                float t = (origin.y - radius) / -d.y;
                if (t >= 0 && t <= best) { best = t; found = true; hit = new RaycastHit { point = origin + d * t - new Vector3(0, radius, 0), normal = Vector3.up, distance = t }; }
            }
            foreach (var c in Colliders(mask, q))
            {
                if (ignore && c.transform.IsChildOf(ignore.transform)) continue;
                if (c is BoxCollider box)
                {
                    if (RayBox(origin, d, box, radius, out float tb, out Vector3 nb) && tb <= best)
                    {
                        best = tb; found = true;
                        hit = new RaycastHit { point = origin + d * tb - nb * radius, normal = nb, distance = tb, collider = c };
                    }
                    continue;
                }
                var (cen, r) = Sphere(c);
                if (!RaySphere(origin, d, cen, r + radius, out float t) || t > best) continue;
                best = t; found = true;
                // For shapes taken as spheres the point is where the cast's centre stops, not the
                // surface contact that Unity reports. For a sphere cast it therefore sits one cast
                // radius off.
                Vector3 p = origin + d * t;
                hit = new RaycastHit { point = p, normal = (p - cen).normalized, distance = t, collider = c };
            }
            return found;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Cast(origin, 0f, direction, out hitInfo, maxDistance, layerMask, q);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction q, GameObject ignore) =>
            Cast(origin, 0f, direction, out hitInfo, maxDistance, layerMask, q, ignore);
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Cast(origin, radius, direction, out hitInfo, maxDistance, layerMask, q);
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Cast(start, 0f, end - start, out _, (end - start).magnitude, layerMask, q);
        // How far a point is from the collider's surface (0 inside); a box is exact, other shapes are taken as spheres.
        static float Gap(Collider c, Vector3 p)
        {
            if (c is BoxCollider box)
            {
                var tr = box.transform;
                Vector3 local = Quaternion.Inverse(tr.rotation) * (p - tr.TransformPoint(box.center));
                Vector3 half = Vector3.Scale(box.size * 0.5f, new Vector3(Mathf.Abs(tr.lossyScale.x), Mathf.Abs(tr.lossyScale.y), Mathf.Abs(tr.lossyScale.z)));
                Vector3 outside = new Vector3(Mathf.Max(0, Mathf.Abs(local.x) - half.x), Mathf.Max(0, Mathf.Abs(local.y) - half.y), Mathf.Max(0, Mathf.Abs(local.z) - half.z));
                return outside.magnitude;
            }
            var (cen, r) = Sphere(c);
            return Mathf.Max(0f, (cen - p).magnitude - r);
        }

        /// <summary>The point of a box collider nearest to p, and whether p is inside it.</summary>
        internal static Vector3 Closest(BoxCollider box, Vector3 p, out bool inside)
        {
            var tr = box.transform;
            Vector3 c = tr.TransformPoint(box.center);
            Vector3 local = Quaternion.Inverse(tr.rotation) * (p - c);
            Vector3 half = Vector3.Scale(box.size * 0.5f, new Vector3(Mathf.Abs(tr.lossyScale.x), Mathf.Abs(tr.lossyScale.y), Mathf.Abs(tr.lossyScale.z)));
            Vector3 q = new Vector3(Mathf.Clamp(local.x, -half.x, half.x), Mathf.Clamp(local.y, -half.y, half.y), Mathf.Clamp(local.z, -half.z, half.z));
            inside = q == local;
            if (inside)
            {
                // Out through the nearest face.
                int axis = 0; float best = float.PositiveInfinity;
                for (int i = 0; i < 3; i++) { float d = half[i] - Mathf.Abs(local[i]); if (d < best) { best = d; axis = i; } }
                q[axis] = local[axis] >= 0 ? half[axis] : -half[axis];
            }
            return c + tr.rotation * q;
        }

        /// <summary>Pushes a sphere out of the world's box colliders; returns the push.</summary>
        public static Vector3 Depenetrate(Vector3 center, float radius, GameObject ignore = null)
        {
            Vector3 push = Vector3.zero;
            foreach (var c in Colliders(1 << groundLayer, QueryTriggerInteraction.Ignore))
            {
                if (!(c is BoxCollider box) || (ignore && c.transform.IsChildOf(ignore.transform))) continue;
                Vector3 q = Closest(box, center + push, out bool inside);
                Vector3 away = center + push - q;
                float d = away.magnitude;
                if (!inside && d >= radius) continue;
                Vector3 n = inside ? -away.normalized : away / Mathf.Max(d, 1e-6f);
                push += n * (inside ? radius + d : radius - d);
            }
            return push;
        }

        /// <summary>
        /// Non-box colliders are measured by their bounding sphere, so a collider that Unity would
        /// leave out can be listed.
        /// </summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Colliders(layerMask, q).Where(c => Gap(c, position) <= radius).ToArray();
        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = -1, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            if ((layerMask & (1 << groundLayer)) != 0 && Mathf.Min(start.y, end.y) - radius < 0f) return true;
            // The capsule is sampled along its axis.
            return Colliders(layerMask, q).Any(c =>
            {
                for (int i = 0; i <= 8; i++)
                    if (Gap(c, Vector3.Lerp(start, end, i / 8f)) <= radius) return true;
                return false;
            });
        }
        public static bool ComputePenetration(Collider a, Vector3 posA, Quaternion rotA, Collider b, Vector3 posB, Quaternion rotB, out Vector3 direction, out float distance)
        {
            // Both colliders become spheres at posA and posB, ignoring rotations and centre
            // offsets, where Unity separates the real shapes. The direction falls back to up when
            // the positions coincide.
            var (_, ra) = Sphere(a); var (_, rb) = Sphere(b);
            Vector3 d = posA - posB; float overlap = ra + rb - d.magnitude;
            direction = d.sqrMagnitude > 0 ? d.normalized : Vector3.up; distance = Mathf.Max(0, overlap);
            return overlap > 0;
        }
    }
}
