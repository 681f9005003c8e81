using RoR2;
using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage.Components
{
    //Gives a baked set piece solid legs made of mesh colliders.
    //Each collider is kept DISABLED while a body is standing inside it, and switched on once nobody is.
    public class SolidScenery : MonoBehaviour
    {
        MeshCollider[] colliders;
        Mesh[] meshes;
        float wait;
        const float checkEvery = 0.2f;

        public static void Make(GameObject root, GameObject owner = null)
        {
            // There is one SolidScenery per root; a second call is ignored and keeps the first
            // owner.
            if (!root || root.GetComponent<SolidScenery>()) return;
            SolidScenery scenery = root.AddComponent<SolidScenery>();
            scenery.owner = owner;
            scenery.Bake();
        }

        GameObject owner;

        void Bake()
        {
            SkinnedMeshRenderer[] skinned = GetComponentsInChildren<SkinnedMeshRenderer>(false);
            // Both arrays are indexed by renderer. Skipped renderers leave null entries, which
            // FixedUpdate passes over.
            colliders = new MeshCollider[skinned.Length];
            meshes = new Mesh[skinned.Length];
            for (int i = 0; i < skinned.Length; i++)
            {
                SkinnedMeshRenderer renderer = skinned[i];
                if (!renderer.enabled || !renderer.sharedMesh || !renderer.sharedMesh.isReadable) continue;
                Mesh snapshot = new Mesh();
                // The collider takes the pose at bake time and does not follow later animation.
                renderer.BakeMesh(snapshot);
                snapshot.RecalculateBounds();
                meshes[i] = snapshot;
                GameObject child = new GameObject("Solid", typeof(MeshCollider)) { layer = LayerIndex.world.intVal };
                child.transform.SetParent(renderer.transform, false);
                //The mesh is authored in centimetres and only the animator's Scene scale of 0.01 brings it
                //to the size on screen - which a bare mesh collider ignores. Size it by the renderer's
                //bounds instead, so the set piece blocks in the size the player sees.
                child.transform.localScale = Vector3.one * ScaleOf(renderer, snapshot);
                MeshCollider meshCollider = child.GetComponent<MeshCollider>();
                meshCollider.enabled = false;
                meshCollider.sharedMesh = snapshot;
                colliders[i] = meshCollider;
            }
        }

        //The scale that makes the mesh's own boundary match the rendered bounds.
        static float ScaleOf(SkinnedMeshRenderer renderer, Mesh mesh)
        {
            Vector3 size = renderer.bounds.size;
            Bounds meshBounds = new Bounds();
            bool first = true;
            foreach (Vector3 vertex in mesh.vertices)
            {
                Vector3 world = renderer.transform.TransformPoint(vertex);
                if (first) { meshBounds = new Bounds(world, Vector3.zero); first = false; }
                else meshBounds.Encapsulate(world);
            }
            // An empty or near-zero-sized mesh falls back to scale 1.
            if (first || meshBounds.size.magnitude < 0.001f || size.magnitude < 0.001f) return 1f;
            float scale = size.magnitude / meshBounds.size.magnitude;
            float under = renderer.transform.lossyScale.x;
            // Within 20% of 1, the mesh already matches and is left unscaled.
            if (Mathf.Abs(scale - 1f) < 0.2f) return 1f;
            //Bake through the renderer and the animator split the scale between them, so the bounds only show
            //part of it; then only the renderer's own scale is undone.
            if (under > 0.0001f && Mathf.Abs(scale * under - 1f) < 0.2f) return 1f / under;
            return scale;
        }

        void FixedUpdate()
        {
            wait -= Time.fixedDeltaTime;
            // The check runs every 0.2 s rather than on every physics step.
            if (wait > 0f || colliders == null) return;
            wait = checkEvery;
            bool anyOff = false;
            foreach (MeshCollider collider in colliders)
            {
                // Once a collider is on, it is never switched off again.
                if (!collider || collider.enabled) continue;
                if (SomeoneIn(collider, WorldBounds(collider))) anyOff = true;
                else collider.enabled = true;
            }
            //Every leg is standing, so from now on this pillar behaves like any wall, with no more ticks.
            if (!anyOff) enabled = false;
        }

        //The collider's OWN mesh measured where the collider actually is, rather than where the model is:
        //a leg that sank below the floor keeps a small collider, and this follows that collider anywhere.
        static Bounds WorldBounds(MeshCollider collider)
        {
            Bounds local = collider.sharedMesh.bounds;
            Transform t = collider.transform;
            Bounds world = new Bounds(t.TransformPoint(local.center), Vector3.zero);
            // All eight corners of the local box are transformed, so rotation still yields an
            // enclosing axis-aligned box.
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = Vector3.Scale(local.extents,
                    new Vector3((i & 1) == 0 ? -1f : 1f, (i & 2) == 0 ? -1f : 1f, (i & 4) == 0 ? -1f : 1f));
                world.Encapsulate(t.TransformPoint(local.center + corner));
            }
            return world;
        }

        //A body is standing there if any one is inside the leg's bounds.
        bool SomeoneIn(MeshCollider collider, Bounds bounds)
        {
            foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
            {
                if (!body) continue;
                Collider c = body.GetComponent<Collider>();
                // A body without a collider counts only if its core position lies inside the
                // bounds.
                if (c ? !c.bounds.Intersects(bounds) : !bounds.Contains(body.corePosition)) continue;
                //The owner's own body only counts when its collider actually reaches the pillar's own mesh.
                if (body.gameObject == owner && c && !Touches(collider, c)) continue;
                return true;
            }
            return false;
        }

        //The body itself, against the pillar: PHYSICS' own test, so it is true exactly when the pillar would stop it.
        static bool Touches(MeshCollider collider, Collider hull)
        {
            Transform a = collider.transform;
            Transform b = hull.transform;
            // Physics reports no penetration for a disabled collider, so the pillar is switched on
            // just for this test and then off again.
            collider.enabled = true;
            Vector3 ignored;
            float distance;
            bool touching = Physics.ComputePenetration(collider, a.position, a.rotation,
                                                       hull, b.position, b.rotation, out ignored, out distance);
            collider.enabled = false;
            return touching;
        }

        void OnDestroy()
        {
            if (meshes == null) return;
            foreach (Mesh snapshot in meshes)
            {
                // The baked meshes were created here, so they are destroyed here; nothing else
                // releases them.
                if (snapshot) Destroy(snapshot);
            }
        }
    }
}
