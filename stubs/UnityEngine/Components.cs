// Stand-in for the engine's render and collider components (not the engine's code): plain holders; rendering draws nothing.
namespace UnityEngine
{
    public partial class Mesh : Object { }
    public partial class Material : Object
    {
    }
    public class MeshFilter : Component { public Mesh sharedMesh; }
    public partial class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
    }
    public class MeshRenderer : Renderer { }
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        /// <summary>
        /// Unlike Unity, which bounds the collider's actual shape, this ignores radius, size and
        /// center and uses the transform's position and lossy scale.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
    }
    public class SphereCollider : Collider { public float radius = 0.5f; public Vector3 center; }
    public class BoxCollider : Collider { public Vector3 size = Vector3.one; public Vector3 center; }
    public class CapsuleCollider : Collider { public float radius = 0.5f, height = 2f; public Vector3 center; }
}
