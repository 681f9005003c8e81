using RoR2;
using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage.Components
{
    // Gives a scenery object world-layer mesh colliders baked from its skinned meshes.
    // Each collider stays off while a body is inside it and turns on once nobody is; the
    // owner only counts as inside when its hull actually overlaps the collider.
    public class SolidScenery : MonoBehaviour
    {
        const float checkEvery = 0.2f;
        MeshCollider[] colliders;
        Mesh[] meshes;
        float wait;
        GameObject owner;

        // Does nothing if the root already has one.
        public static void Make(GameObject root, GameObject owner = null)
        {
            if (!root || root.GetComponent<SolidScenery>()) return;

            var solid = root.AddComponent<SolidScenery>();
            solid.owner = owner;
            solid.Bake();
        }

        void Bake()
        {
            var renderers = GetComponentsInChildren<SkinnedMeshRenderer>();
            colliders = new MeshCollider[renderers.Length];
            meshes = new Mesh[renderers.Length];
            for (int i = 0; i < renderers.Length; i++)
            {
                var renderer = renderers[i];
                // Skipped renderers leave null entries, which FixedUpdate and OnDestroy tolerate.
                if (!renderer.enabled || !renderer.sharedMesh || !renderer.sharedMesh.isReadable) continue;

                var mesh = new Mesh();
                // Baked in the current pose; the collider keeps this shape and does not follow
                // later animation.
                renderer.BakeMesh(mesh);
                mesh.RecalculateBounds();   // bounds of the baked mesh
                meshes[i] = mesh;

                var go = new GameObject("Solid", typeof(MeshCollider)) { layer = LayerIndex.world.intVal };
                go.transform.SetParent(renderer.transform, false);   // follows the renderer
                go.transform.localScale = Vector3.one * ScaleOf(renderer, mesh);
                var collider = go.GetComponent<MeshCollider>();
                // Starts off so a body standing in the scenery is not pushed out or trapped.
                collider.enabled = false;
                collider.sharedMesh = mesh;
                colliders[i] = collider;
            }
        }

        // Scale for the baked mesh so that it matches the renderer's world size.
        static float ScaleOf(SkinnedMeshRenderer renderer, Mesh mesh)
        {
            var bounds = renderer.bounds.size;

            // The mesh's own extent, transformed to world space.
            var meshBounds = default(Bounds);
            bool empty = true;
            foreach (var point in mesh.vertices)
            {
                var world = renderer.transform.TransformPoint(point);
                if (empty) meshBounds = new Bounds(world, Vector3.zero);
                else       meshBounds.Encapsulate(world);
                empty = false;
            }
            if (empty || meshBounds.size.magnitude < 0.001f || bounds.magnitude < 0.001f) return 1f;

            float measured = bounds.magnitude / meshBounds.size.magnitude;
            float scale = renderer.transform.lossyScale.x;
            // Within 20% of 1 the bake already matches the world size.
            if (Mathf.Abs(measured - 1f) < 0.2f) return 1f;
            // If the bake already carries the lossy scale, undo the transform's scale so it is not
            // applied twice.
            if (scale > 0.0001f && Mathf.Abs(measured * scale - 1f) < 0.2f) return 1f / scale;
            return measured;
        }

        void FixedUpdate()
        {
            wait -= Time.fixedDeltaTime;
            if (wait > 0f || colliders == null) return;
            wait = checkEvery;

            bool somebody = false;
            foreach (var c in colliders)
            {
                if (!c || c.enabled) continue;
                if (SomeoneIn(c, WorldBounds(c))) somebody = true;   // someone inside: stays off for now
                else c.enabled = true;
            }
            // Stops when no body blocked any collider this pass; colliders that are enabled are
            // never turned off again.
            if (!somebody) enabled = false;   // every collider is on; nothing left to check
        }

        // World-space bounds from the collider's own mesh bounds.
        static Bounds WorldBounds(MeshCollider collider)
        {
            var local = collider.sharedMesh.bounds;
            var t = collider.transform;
            var world = new Bounds(t.TransformPoint(local.center), Vector3.zero);
            // All eight corners are transformed because a rotated box's world bounds are not two
            // transformed corners.
            for (int i = 0; i < 8; i++)
            {
                var corner = Vector3.Scale(local.extents,
                    new Vector3((i & 1) == 0 ? -1f : 1f, (i & 2) == 0 ? -1f : 1f, (i & 4) == 0 ? -1f : 1f));
                world.Encapsulate(t.TransformPoint(local.center + corner));
            }
            return world;
        }

        // Bounds first (cheap): only a body within the bounds is worth the collider query
        bool SomeoneIn(MeshCollider collider, Bounds bounds)
        {
            foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
            {
                if (!body) continue;

                var hull = body.GetComponent<Collider>();
                // Bodies without a collider fall back to their core point.
                if (!(hull ? hull.bounds.Intersects(bounds) : bounds.Contains(body.corePosition))) continue;

                // The owner counts only when its hull actually overlaps the collider
                if (body.gameObject == owner && hull && !Touches(collider, hull)) continue;

                return true;
            }
            return false;
        }

        static bool Touches(MeshCollider collider, Collider hull)
        {
            var a = collider.transform;
            var b = hull.transform;
            // ComputePenetration ignores disabled colliders, so it is turned on just for the
            // query.
            collider.enabled = true;
            bool hit = Physics.ComputePenetration(collider, a.position, a.rotation,
                                                  hull, b.position, b.rotation, out _, out _);
            collider.enabled = false;
            return hit;
        }

        void OnDestroy()
        {
            if (meshes == null) return;
            // The baked meshes are owned here and would otherwise outlive the object.
            foreach (var mesh in meshes)
                if (mesh) Destroy(mesh);
        }
    }
}
