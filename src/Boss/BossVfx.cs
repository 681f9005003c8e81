/*
 * Builds six networked effect prefabs at load and gives server-side helpers that pack each
 * effect's settings into EffectData fields. On every client, the matching MonoBehaviour on the
 * spawned instance reads that EffectData in Start, builds its own meshes and materials from the
 * shared chakra shader, animates them each frame, and frees them in OnDestroy. Init must run
 * before any helper, because each helper returns silently while its prefab is null or when not on
 * the server. Fly and Dive pack extra numbers into colour bytes, and Warn packs two numbers into
 * start, so each sender and reader pair must change together. ChakraArm and OwnedMaterials are
 * plain components used outside the effect pipeline.
 */
using System.Collections.Generic;
using R2API;
using RoR2;
using RoR2.Networking;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.Boss
{
  /// <summary>
  /// The Sage rival's visuals: ground warnings, the chakra column, projectile flights, the bijuu
  /// ring, the clone dive and the boil pool, spawned by the server as networked effects.
  /// </summary>
  public static class BossVfx
  {
    /// <summary>Ground warning under a hazard: outline plus a growing fill, optionally following a body.</summary>
    public static GameObject telegraph;
    /// <summary>Chakra column over the boss, fading when it leaves its first phase or dies.</summary>
    public static GameObject column;
    /// <summary>Swept chakra cannon (and sage shuriken) flight from a hand to a point.</summary>
    public static GameObject flight;
    /// <summary>Red bijuu ring: grows over time and shrinks with the boss's shrink stacks.</summary>
    public static GameObject bijuuCircle;
    /// <summary>Clone leaping from one point and diving onto another, holding an orb.</summary>
    public static GameObject cloneDive;
    /// <summary>Six-tails boil pool: a spreading, steaming patch on the ground.</summary>
    public static GameObject boil;

    /// <summary>
    /// Borrowed from a bundle material in Init. While it is null, Chakra returns null and the
    /// Telegraph, Column, BijuuCircle and BoilPatch components destroy themselves in Start.
    /// </summary>
    internal static Shader chakraShader;
    /// <summary>The engine's built-in sphere mesh.</summary>
    internal static Mesh sphereMesh;
    /// <summary>Open unit cylinder, opaque at the bottom and fading to the top.</summary>
    internal static Mesh wallMesh;

    public static readonly Color red = new Color(1f, 0.06f, 0.03f);
    public static readonly Color orange = new Color(1f, 0.42f, 0.04f);
    public static readonly Color blue = new Color(0.35f, 0.7f, 1f);
    public static readonly Color frog = new Color(0.72f, 1f, 0.12f);

    /// <summary>
    /// Fixed-point scale for sending clone scale and delay as colour bytes: the value times 50,
    /// rounded and clamped to 0–255. That gives steps of 0.02 and a cap of 5.1. For example, a
    /// delay of 0.8 travels as 40 and reads back as 0.8, while 6 clamps to 255 and reads back as
    /// 5.1.
    /// </summary>
    private const float DiveSteps = 50f;

    public static void Init(AssetBundle bundle)
    {
      // Only the material's shader is kept. Every effect builds its own materials from it through
      // Chakra.
      Material sample = bundle.LoadAsset<Material>("matSageBossChakra");
      chakraShader = sample ? sample.shader : null;
      // A missing shader is logged but not fatal: the prefabs still register, and Flight can still
      // show the shuriken prefab.
      if (!chakraShader)
      {
        Log.Error("the Sage rival: no chakra shader in the bundle (matSageBossChakra): his warnings won't show");
      }
      // Both meshes are shared by every instance and never destroyed, unlike the per-instance
      // meshes the effect components build.
      sphereMesh = BuiltInSphere();
      wallMesh = WallMesh(48);

      // The lifetime becomes a DestroyOnTimer backstop next to each component's own self-destroy.
      // The column's 600 s lets it outlast a long first phase.
      telegraph = Effect<Telegraph>("SageBossTelegraph", 12f);
      column = Effect<Column>("SageBossColumn", 600f);
      flight = Effect<Flight>("SageBossFlight", 4f);
      bijuuCircle = Effect<BijuuCircle>("SageBossBijuuCircle", 10f);
      cloneDive = Effect<CloneDive>("SageBossCloneDive", 6f);
      boil = Effect<BoilPatch>("SageBossBoil", 16f);
    }

    /// <summary>
    /// Makes a scene object, clones it into a prefab through PrefabAPI, and destroys the scene
    /// copy. It then adds the pieces the effect system needs plus the behaviour T, and registers an
    /// effect def so EffectManager can spawn it by prefab.
    /// </summary>
    private static GameObject Effect<T>(string name, float lifetime) where T : MonoBehaviour
    {
      GameObject made = new GameObject(name);
      GameObject vfx = PrefabAPI.InstantiateClone(made, name, false);
      Object.Destroy(made);
      vfx.AddComponent<DestroyOnTimer>().duration = lifetime;
      vfx.AddComponent<NetworkIdentity>();
      VFXAttributes attributes = vfx.AddComponent<VFXAttributes>();
      attributes.vfxPriority = VFXAttributes.VFXPriority.Always;
      // Marked DoNotPool with Always priority, so every spawn is a fresh instance.
      attributes.DoNotPool = true;
      EffectComponent component = vfx.AddComponent<EffectComponent>();
      // With scaling, parenting and positioning all off, EffectData.scale and rootObject are free
      // to carry a radius, length or followed body. Each behaviour places itself.
      component.applyScale = false;
      component.parentToReferencedTransform = false;
      component.positionAtReferencedTransform = false;
      vfx.AddComponent<T>();
      Modules.Content.CreateAndAddEffectDef(vfx);
      return vfx;
    }

    /// <summary>
    /// <paramref name="shape"/> at <paramref name="at"/>: faces along <paramref name="facing"/> (yaw
    /// only), <paramref name="size"/> is the radius for circles, rings and sectors, the length for
    /// strips; <paramref name="width"/> the ring thickness, the strip width, or the sector half
    /// angle in degrees. <paramref name="lockBefore"/> stops following <paramref name="follow"/>
    /// that long before the end, so the warning holds still on its last spot.
    /// </summary>
    public static void Warn(Shape shape, Vector3 at, Vector3 facing, float size, float time, Color color,
       float width = 0f, GameObject follow = null, float lockBefore = 0f)
    {
      // On a client this does nothing; only the server spawns and transmits.
      if (!telegraph || !NetworkServer.active) return;
      // Facing is flattened so a tilted aim only turns the warning about the vertical axis.
      facing.y = 0f;
      // A near-zero facing falls back to identity, so the shape points along world +z. For
      // example, (0.02, 0, 0.02) has a squared length of 0.0008 and takes the fallback.
      Quaternion rotation = facing.sqrMagnitude > 0.001f ? Quaternion.LookRotation(facing.normalized) : Quaternion.identity;
      // Packing read back by Telegraph.Start: the shape goes in genericUInt, the duration in
      // genericFloat, size in scale, and width and lockBefore in start.x and start.y.
      EffectManager.SpawnEffect(telegraph, new EffectData
      {
        origin = at,
        rotation = rotation,
        scale = size,
        genericFloat = time,
        genericUInt = (uint)shape,
        start = new Vector3(width, lockBefore, 0f),
        color = color,
        rootObject = follow,
      }, true);
    }

    public static void Beacon(GameObject over)
    {
      // The column reads nothing but the followed object, so a missing object spawns nothing.
      if (!column || !NetworkServer.active || !over) return;
      EffectManager.SpawnEffect(column, new EffectData { origin = over.transform.position, rootObject = over }, true);
    }

    /// <summary>Flight on an arc: <paramref name="look"/> picks between the cannon ball and the sage shuriken.</summary>
    public static void Fly(Look look, Vector3 from, Vector3 to, float time, float size, float height)
    {
      // The end point travels as origin and the start as start. Flight reads them back in that
      // order.
      if (!flight || !NetworkServer.active) return;
      // The arc height goes into the red byte as height times 2, and Flight halves it back. A
      // height of 7.3 becomes 15 and arrives as 7.5. Heights above 127.5 clamp, and negative
      // heights become 0.
      EffectManager.SpawnEffect(flight, new EffectData
      {
        start = from,
        origin = to,
        genericFloat = time,
        genericUInt = (uint)look,
        scale = size,
        color = new Color32((byte)Mathf.Clamp(Mathf.RoundToInt(height * 2f), 0, 255), 0, 0, 255),
      }, true);
    }

    /// <summary>
    /// The ring's radius is not sent. Each client works it out from its own age and the boss's
    /// shrink-buff count, and time only sets how long it lives.
    /// </summary>
    public static void BijuuReach(Vector3 at, GameObject boss, float time)
    {
      if (!bijuuCircle || !NetworkServer.active) return;
      EffectManager.SpawnEffect(bijuuCircle, new EffectData { origin = at, rootObject = boss, genericFloat = time }, true);
    }

    /// <summary>
    /// A clone's dive onto a point: <paramref name="orb"/> is the held orb's radius,
    /// <paramref name="cloneScale"/> the clone's scale, <paramref name="delay"/> the wait before
    /// the leap. <paramref name="time"/> is the leap and dive themselves.
    /// </summary>
    public static void Dive(Vector3 from, Vector3 to, float time, float orb, float cloneScale, float delay)
    {
      // The orb radius travels in scale. Clone scale and delay travel in the red and green bytes
      // at DiveSteps per unit. For example, cloneScale 1.2 becomes 60 and delay 0.5 becomes 25,
      // both read back exactly.
      if (!cloneDive || !NetworkServer.active) return;
      EffectManager.SpawnEffect(cloneDive, new EffectData
      {
        start = from,
        origin = to,
        genericFloat = time,
        scale = orb,
        color = new Color32(
          (byte)Mathf.Clamp(Mathf.RoundToInt(cloneScale * DiveSteps), 0, 255),
          (byte)Mathf.Clamp(Mathf.RoundToInt(delay * DiveSteps), 0, 255), 0, 255),
      }, true);
    }

    /// <summary>
    /// The pool's radius is not sent; BoilPatch works it out from its age with BoilRadius.
    /// </summary>
    public static void Boil(Vector3 at, GameObject boss)
    {
      if (!boil || !NetworkServer.active) return;
      EffectManager.SpawnEffect(boil, new EffectData { origin = at, rootObject = boss }, true);
    }

    /// <summary>The boil pool's radius at a given age.</summary>
    public static float BoilRadius(float age) => Mathf.Lerp(SageBossValues.boilStart, SageBossValues.boilEnd, Mathf.Clamp01(age / SageBossValues.boilGrow));

    /// <summary>The bijuu ring's, shrunk once per stack.</summary>
    public static float BijuuRadius(float age, int steps) =>
       Mathf.Max(SageBossValues.bijuuSmallest, Mathf.Lerp(SageBossValues.bijuuStart, SageBossValues.bijuuEnd, Mathf.Clamp01(age / SageBossValues.bijuuCharge)) - steps * SageBossValues.bijuuShrink);

    // ------------------------------------------------------------------ shared machinery

    internal static Material Chakra(Color color, float alpha, bool glow, float noise = 0.25f, float noiseScale = 0.3f)
    {
      // Each call returns a new material that the caller owns and must destroy. Without the shader
      // it returns null, which FromAbove and Shell pass through.
      if (!chakraShader) return null;
      Material material = new Material(chakraShader);
      material.SetColor("_Color", color);
      material.SetColor("_RimColor", color);
      material.SetFloat("_RimPower", 2f);
      material.SetFloat("_CoreAlpha", alpha);
      material.SetFloat("_RimAlpha", alpha);
      material.SetFloat("_NoiseScale", noiseScale);
      material.SetFloat("_NoiseAmount", noise);
      material.SetFloat("_NoiseSharp", 1.2f);
      material.SetVector("_Flow", new Vector4(0.2f, 0f, 0.6f, 0f));
      material.SetFloat("_VertexColor", 1f);
      // These are Unity BlendMode values: 5 is SrcAlpha, and the destination is 1 (One, additive
      // glow) or 10 (OneMinusSrcAlpha, ordinary alpha blending).
      material.SetFloat("_SrcBlend", 5f);
      material.SetFloat("_DstBlend", glow ? 1f : 10f);
      // Cull 0 is Off, so faces show from both sides until FromAbove or Shell sets it to Back.
      material.SetFloat("_Cull", 0f);
      material.SetFloat("_ZWrite", 0f);
      // Queue 3000 is Unity's transparent queue. With ZWrite off, these surfaces draw after opaque
      // geometry and never hide each other through depth.
      material.renderQueue = 3000;
      return material;
    }

    /// <summary>Culls back faces, for flat warnings seen from above.</summary>
    internal static Material FromAbove(Material material)
    {
      // Changes the given material in place and returns it, so it can wrap a Chakra call directly.
      if (material) material.SetFloat("_Cull", 2f);
      return material;
    }

    /// <summary>A hollow volume: faint facing skin, strong rim, back faces culled.</summary>
    internal static Material Shell(Color facing, Color rim, float facingAlpha, float rimAlpha, bool glow)
    {
      // Starts from Chakra with stronger, larger-scale noise, then gives the rim its own colour
      // and alpha.
      Material material = Chakra(facing, facingAlpha, glow, 0.35f, 2f);
      if (!material) return null;
      material.SetColor("_RimColor", rim);
      material.SetFloat("_RimAlpha", rimAlpha);
      material.SetFloat("_RimPower", 2.5f);
      material.SetFloat("_NoiseByNormal", 1f);
      material.SetFloat("_Cull", 2f);
      return material;
    }

    /// <summary>
    /// The mesh and material are assigned as shared assets, so the caller keeps ownership. The
    /// effect components destroy theirs in OnDestroy. With worldPositionStays false, the child sits
    /// at its parent's origin.
    /// </summary>
    internal static GameObject MeshObject(string name, Transform parent, Mesh mesh, Material material)
    {
      GameObject made = new GameObject(name);
      if (parent) made.transform.SetParent(parent, false);
      made.AddComponent<MeshFilter>().sharedMesh = mesh;
      MeshRenderer renderer = made.AddComponent<MeshRenderer>();
      renderer.sharedMaterial = material;
      renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
      renderer.receiveShadows = false;
      return made;
    }

    /// <summary>
    /// A filled outline lying flat: the fill colour inside, blending to the edge colour over a rim
    /// of the given width along the outline.
    /// </summary>
    internal static Mesh Flat(List<Vector2> outline, Vector2 inside, float rim, Color fill, Color edge)
    {
      // Vertex 0 is the inside point, and vertices 1 to edges form an inner ring. Each inner-ring
      // vertex is an outline point pulled rim units toward the inside point. Vertices edges+1 to
      // 2·edges are the outline itself.
      int edges = outline.Count;
      Vector3[] vertices = new Vector3[1 + edges * 2];
      Color[] colors = new Color[vertices.Length];
      Vector2[] uv = new Vector2[vertices.Length];
      vertices[0] = new Vector3(inside.x, 0f, inside.y);
      colors[0] = fill;
      // Index of the centre vertex, used as the apex of every fan triangle.
      const int mid = 0;
      for (int i = 0; i < edges; i++)
      {
        Vector2 out0 = outline[i];
        Vector2 step = inside - out0;
        float length = step.magnitude;
        // For a radius-3 circle with rim 0.36, each inner vertex lands at radius 2.64. If an
        // outline point lies within rim of the inside point, its inner vertex collapses onto the
        // inside point.
        Vector2 mid0 = length > rim ? out0 + step / length * rim : inside;
        vertices[1 + i] = new Vector3(mid0.x, 0f, mid0.y);
        colors[1 + i] = fill;
        vertices[1 + edges + i] = new Vector3(out0.x, 0f, out0.y);
        colors[1 + edges + i] = edge;
      }
      // UVs are the mesh's own x and z, so the shader's texture coordinates scale with mesh size
      // rather than spanning 0 to 1.
      for (int i = 0; i < vertices.Length; i++) uv[i] = new Vector2(vertices[i].x, vertices[i].z);
      List<int> triangles = new List<int>();
      // Each edge adds one fan triangle in the fill colour and one quad, as two triangles, that
      // blends from fill to edge colour. With this winding the normals face up, which the
      // back-face culling of FromAbove relies on.
      for (int i = 0; i < edges; i++)
      {
        // The modulo closes the loop. For a sector, the outline's first point is the apex, so the
        // closing edge runs from the arc's end back to the origin.
        int next = (i + 1) % edges;
        triangles.Add(mid);
        triangles.Add(1 + next);
        triangles.Add(1 + i);
        triangles.Add(1 + i);
        triangles.Add(1 + next);
        triangles.Add(1 + edges + next);
        triangles.Add(1 + i);
        triangles.Add(1 + edges + next);
        triangles.Add(1 + edges + i);
      }
      Mesh mesh = new Mesh { vertices = vertices, colors = colors, uv = uv, triangles = triangles.ToArray() };
      mesh.RecalculateNormals();
      mesh.RecalculateBounds();
      return mesh;
    }

    /// <summary>A band between two radii, each edge its own colour.</summary>
    internal static Mesh Annulus(float from, float to, int segments, Color inner, Color outer)
    {
      // Even vertices lie on the inner radius and odd vertices on the outer. Passing from 0 gives
      // a filled disc shaded from inner colour at the centre to outer colour at the edge, as
      // Telegraph's ring fill does.
      Vector3[] vertices = new Vector3[segments * 2];
      Color[] colors = new Color[vertices.Length];
      Vector2[] uv = new Vector2[vertices.Length];
      int[] triangles = new int[segments * 6];
      for (int i = 0; i < segments; i++)
      {
        float angle = i * Mathf.PI * 2f / segments;
        Vector3 direction = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));
        vertices[i * 2] = direction * from;
        vertices[i * 2 + 1] = direction * to;
        colors[i * 2] = inner;
        colors[i * 2 + 1] = outer;
        uv[i * 2] = new Vector2(vertices[i * 2].x, vertices[i * 2].z);
        uv[i * 2 + 1] = new Vector2(vertices[i * 2 + 1].x, vertices[i * 2 + 1].z);
        // Wrapping to 0 joins the last segment to the first, so the band is closed.
        int next = (i + 1) % segments;
        triangles[i * 6] = i * 2;
        triangles[i * 6 + 1] = next * 2;
        triangles[i * 6 + 2] = i * 2 + 1;
        triangles[i * 6 + 3] = i * 2 + 1;
        triangles[i * 6 + 4] = next * 2;
        triangles[i * 6 + 5] = next * 2 + 1;
      }
      Mesh mesh = new Mesh { vertices = vertices, colors = colors, uv = uv, triangles = triangles };
      mesh.RecalculateNormals();
      mesh.RecalculateBounds();
      return mesh;
    }

    /// <summary>
    /// Points run around from +x, and the first point is not repeated because Flat wraps the last
    /// edge itself.
    /// </summary>
    internal static List<Vector2> CircleOutline(float radius, int segments)
    {
      List<Vector2> outline = new List<Vector2>(segments);
      for (int i = 0; i < segments; i++)
      {
        float angle = i * Mathf.PI * 2f / segments;
        outline.Add(new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * radius);
      }
      return outline;
    }

    /// <summary>A fan from the origin, centred on local +z.</summary>
    internal static List<Vector2> SectorOutline(float radius, float halfAngle, int segments)
    {
      // The apex at the origin comes first. It is followed by segments+1 arc points from
      // -halfAngle to +halfAngle, with angle 0 on +z. For halfAngle 45 and radius 10, the arc ends
      // lie at (7.07, 7.07) and (-7.07, 7.07).
      List<Vector2> outline = new List<Vector2> { Vector2.zero };
      for (int i = 0; i <= segments; i++)
      {
        float angle = Mathf.Deg2Rad * Mathf.Lerp(-halfAngle, halfAngle, i / (float)segments);
        outline.Add(new Vector2(-Mathf.Sin(angle), Mathf.Cos(angle)) * radius);
      }
      return outline;
    }

    /// <summary>A rectangle along +z from the origin.</summary>
    internal static List<Vector2> StripOutline(float length, float width)
    {
      // The strip starts at z = 0 and runs to z = length, centred on x. Telegraph relies on this
      // when it grows the fill along z from the near end.
      float half = width * 0.5f;
      return new List<Vector2>
      {
        new Vector2(-half, 0f), new Vector2(half, 0f), new Vector2(half, length), new Vector2(-half, length),
      };
    }

    /// <summary>
    /// Creates the engine primitive only to take its shared mesh, then destroys the object. The
    /// mesh is the engine's sphere asset, so it outlives the object. Its diameter is 1, so Flight's
    /// scale of size gives a ball of diameter size.
    /// </summary>
    private static Mesh BuiltInSphere()
    {
      GameObject made = GameObject.CreatePrimitive(PrimitiveType.Sphere);
      Mesh mesh = made.GetComponent<MeshFilter>().sharedMesh;
      Object.Destroy(made);
      return mesh;
    }

    /// <summary>
    /// A unit-radius, unit-height open cylinder. Its bottom ring is opaque white and its top ring
    /// fully transparent, with u running around and v running up. Column stretches it to 2.4 by
    /// 120.
    /// </summary>
    private static Mesh WallMesh(int segments)
    {
      Vector3[] vertices = new Vector3[segments * 2];
      Color[] colors = new Color[vertices.Length];
      Vector2[] uv = new Vector2[vertices.Length];
      int[] triangles = new int[segments * 6];
      for (int i = 0; i < segments; i++)
      {
        float angle = i * Mathf.PI * 2f / segments;
        Vector3 direction = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));
        vertices[i * 2] = direction;
        vertices[i * 2 + 1] = direction + Vector3.up;
        colors[i * 2] = Color.white;
        colors[i * 2 + 1] = new Color(1f, 1f, 1f, 0f);
        uv[i * 2] = new Vector2(i / (float)segments, 0f);
        uv[i * 2 + 1] = new Vector2(i / (float)segments, 1f);
        // The last quad reuses the first segment's vertices to close the wall.
        int next = (i + 1) % segments;
        triangles[i * 6] = i * 2;
        triangles[i * 6 + 1] = i * 2 + 1;
        triangles[i * 6 + 2] = next * 2;
        triangles[i * 6 + 3] = next * 2;
        triangles[i * 6 + 4] = i * 2 + 1;
        triangles[i * 6 + 5] = next * 2 + 1;
      }
      Mesh mesh = new Mesh { vertices = vertices, colors = colors, uv = uv, triangles = triangles };
      mesh.RecalculateNormals();
      mesh.RecalculateBounds();
      return mesh;
    }

    /// <summary>
    /// Casts down through the world layer only, ignoring triggers, starting above metres over the
    /// point and reaching below metres under it. With the defaults, a point is searched from 3 m
    /// above to 25 m below. On a miss, the point comes back unchanged.
    /// </summary>
    internal static Vector3 Ground(Vector3 at, float above = 3f, float below = 25f)
    {
      if (Physics.Raycast(at + Vector3.up * above, Vector3.down, out RaycastHit hit, above + below,
            LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
        return hit.point;
      return at;
    }

    // ------------------------------------------------------------------ effects

    public enum Shape : uint
    {
      /// <summary>
      /// These values travel as genericUInt, so the numbering must match on server and client.
      /// Telegraph draws any unknown value as a circle.
      /// </summary>
      Circle = 0,
      Ring = 1,
      Strip = 2,
      Sector = 3,
    }

    public enum Look : uint
    {
      /// <summary>
      /// Flight draws a chakra ball for Cannon, and also for RasenShuriken when the shuriken prefab
      /// is absent.
      /// </summary>
      Cannon = 0,
      RasenShuriken = 1,
    }

    /// <summary>
    /// A warning on the ground: an outline and a fill growing inside it, pulsing faster as the
    /// moment nears, then a flash. It can follow a body until shortly before the end.
    /// </summary>
    public class Telegraph : MonoBehaviour
    {
      /// <summary>
      /// lift raises the warning 0.12 m above the ground hit. flash is how long, in seconds, the
      /// outline fades after the warning's time runs out.
      /// </summary>
      private const float lift = 0.12f;
      private const float flash = 0.25f;
      private Shape shape;
      private float time;
      private float size;
      private float width;
      private float lockBefore;
      private float age;
      private Transform outline;
      private Transform fill;
      private Material outlineMaterial;
      private Material fillMaterial;
      private Mesh outlineMesh, fillMesh;
      private RoR2.CharacterBody follow;
      private Color color;

      private void Start()
      {
        EffectData data = GetComponent<EffectComponent>().effectData;
        if (data == null || !BossVfx.chakraShader) { Destroy(gameObject); return; }
        shape = (Shape)data.genericUInt;
        // The 0.05 s floor keeps the age / time divisions in Update finite.
        time = Mathf.Max(0.05f, data.genericFloat);
        size = data.scale;
        width = data.start.x;
        lockBefore = data.start.y;
        color = data.color;
        // Following only happens when the root object has a CharacterBody. Otherwise the warning
        // stays where it was first grounded.
        follow = data.rootObject ? data.rootObject.GetComponent<RoR2.CharacterBody>() : null;
        transform.position = Ground(data.origin) + Vector3.up * lift;
        transform.rotation = data.rotation;

        // Multiplying a Color scales alpha too, so both materials get alpha 1.1 before the shader
        // uses it.
        Color hot = color * 1.1f;
        outlineMaterial = FromAbove(Chakra(hot, 1f, false, 0.25f, 0.3f));
        fillMaterial = FromAbove(Chakra(hot, 1f, false, 0.1f, 0.3f));
        Color faint = new Color(1f, 1f, 1f, 0.10f);
        Color hard = new Color(1f, 1f, 1f, 0.95f);
        Color faintEdge = new Color(1f, 1f, 1f, 0.2f);
        Color softEdge = new Color(1f, 1f, 1f, 0.45f);
        switch (shape)
        {
          // The ring's outline is the band from size - width to size, and its fill is the disc
          // inside that band. For example, size 8 and width 1.5 give an outline from 6.5 to 8 and
          // a fill out to 6.5.
          case Shape.Ring:
            outlineMesh = Annulus(Mathf.Max(0f, size - width), size, 96, hard, hard);
            fillMesh = Annulus(0f, size - width, 96, new Color(1f, 1f, 1f, 0.05f), faintEdge);
            break;
          case Shape.Strip:
            // The strip's inside point is its middle, so the rim blends inward from all four
            // sides.
            outlineMesh = Flat(StripOutline(size, width), new Vector2(0f, size * 0.5f), 0.45f, faint, hard);
            fillMesh = Flat(StripOutline(size, width), new Vector2(0f, size * 0.5f), 0.30f, faintEdge, softEdge);
            break;
          case Shape.Sector:
            // The sector's inside point sits at 40% of the radius along its axis, inside the fan.
            outlineMesh = Flat(SectorOutline(size, width, 48), new Vector2(0f, size * 0.4f), 0.6f, faint, hard);
            fillMesh = Flat(SectorOutline(size, width, 48), new Vector2(0f, size * 0.4f), 0.4f, faintEdge, softEdge);
            break;
          default:
            // The circle's rim is size * 0.12 wide, capped at 0.6: a radius-3 circle gets 0.36.
            outlineMesh = Flat(CircleOutline(size, 72), Vector2.zero, Mathf.Min(0.6f, size * 0.12f), faint, hard);
            fillMesh = Flat(CircleOutline(size, 72), Vector2.zero, Mathf.Min(0.4f, size * 0.08f), faintEdge, softEdge);
            break;
        }
        outline = MeshObject("Outline", transform, outlineMesh, outlineMaterial).transform;
        fill = MeshObject("Fill", transform, fillMesh, fillMaterial).transform;
        // The fill sits 0.02 m above the outline.
        fill.localPosition = Vector3.up * 0.02f;
        // Shrinks the fill right away, so the first rendered frame does not show it full size.
        Grow(0f);
      }

      /// <summary>
      /// A strip's fill scales only along z, so it grows from the near end toward the far end.
      /// Other shapes scale x and z about the origin, which is the centre for circles and rings and
      /// the apex for sectors. For example, share 0.5 on a 20 m strip reaches 10 m. The 0.001 floor
      /// keeps the scale from reaching zero.
      /// </summary>
      private void Grow(float share)
      {
        if (!fill) return;
        share = Mathf.Clamp01(share);
        if (shape == Shape.Strip)
          fill.localScale = new Vector3(1f, 1f, Mathf.Max(0.001f, share));
        else
          fill.localScale = new Vector3(Mathf.Max(0.001f, share), 1f, Mathf.Max(0.001f, share));
      }

      private void Update()
      {
        if (!outline) return;
        age += Time.deltaTime;
        // For example, with time 2 and lockBefore 0.4, the warning tracks the body's feet for 1.6
        // s and then holds that spot.
        if (follow && age < time - lockBefore) transform.position = Ground(follow.footPosition, 2f, 40f) + Vector3.up * lift;
        Grow(age / time);
        // The pulse swings ±25%, and its angular rate climbs from 8 to 30 radians per second as
        // the end nears. Lerp clamps, so the rate stays at 30 during the flash.
        float pulse = 1f + 0.25f * Mathf.Sin(age * Mathf.Lerp(8f, 30f, age / time));
        // After time runs out, the glow falls linearly from 2 to 0 over the flash. For example, it
        // is 1 at 0.125 s past the end. Because the outline clamps 0.85 times glow, the flash
        // begins at full brightness.
        float glow = age < time ? pulse : Mathf.Max(0f, 1f - (age - time) / flash) * 2f;
        outlineMaterial.SetFloat("_Intensity", Mathf.Clamp01(0.85f * glow));
        // The fill holds 0.9 until the end, then fades with the same glow as the outline.
        fillMaterial.SetFloat("_Intensity", Mathf.Clamp01(age < time ? 0.9f : glow));
        if (age >= time + flash)
          Destroy(gameObject);
      }

      /// <summary>
      /// These meshes and materials were made per instance in Start, so the instance frees them
      /// here.
      /// </summary>
      private void OnDestroy()
      {
        if (outlineMaterial) Destroy(outlineMaterial);
        if (fillMaterial) Destroy(fillMaterial);
        if (outlineMesh) Destroy(outlineMesh);
        if (fillMesh) Destroy(fillMesh);
      }
    }

    /// <summary>
    /// Chakra column over the boss: fixed height and radius, fading out when the boss is changing,
    /// leaves its first phase, or dies.
    /// </summary>
    public class Column : MonoBehaviour
    {
      /// <summary>
      /// These scale the unit wall mesh, giving a shaft 2.4 m in radius and 120 m tall.
      /// </summary>
      private const float height = 120f;
      private const float radius = 2.4f;
      private Transform over;
      private KizunaMod.KizunaRivalBoss rival;
      private RoR2.CharacterBody body;
      private Material material;
      private Transform shaft;
      private float age;
      private float fade = 1f;
      private bool going;

      private void Start()
      {
        EffectData data = GetComponent<EffectComponent>().effectData;
        // Without a root object there is nothing to stand over, so the effect ends at once.
        if (data == null || !data.rootObject || !BossVfx.chakraShader) { Destroy(gameObject); return; }
        over = data.rootObject.transform;
        rival = data.rootObject.GetComponent<KizunaMod.KizunaRivalBoss>();
        body = data.rootObject.GetComponent<RoR2.CharacterBody>();

        // Chakra's glow flag sets additive blending, so the orange shaft brightens whatever lies
        // behind it.
        material = Chakra(orange * 1.4f, 0.55f, true, 0.40f, 0.15f);
        shaft = MeshObject("Shaft", transform, wallMesh, material).transform;
        shaft.localScale = new Vector3(radius, height, radius);
        transform.position = over.position;
      }

      private void Update()
      {
        if (!shaft) return;
        age += Time.deltaTime;
        // Once set, going is never cleared. Any frame in which the object, rival or body is gone,
        // the rival is changing, its phase is not 1, or the body is dead starts an irreversible
        // fade.
        if (!over || !rival || rival.changing || rival.phase != 1 || !body || !body.healthComponent ||
            !body.healthComponent.alive)
          going = true;
        // The column keeps tracking the object while it exists, including during the fade.
        if (over) transform.position = over.position;
        if (going)
        {
          // The fade takes 0.6 s, and the effect destroys itself when it reaches zero.
          fade -= Time.deltaTime / 0.6f;
          if (fade <= 0f) { Destroy(gameObject); return; }
        }
        // The pulse runs from 0.6 to 1.0. The last factor ramps the column in over its first 0.5
        // s. For example, at age 0.25 the intensity is 1 × about 0.92 × 0.5, which is about 0.46.
        float pulse = 0.8f + 0.2f * Mathf.Sin(age * 2.5f);
        material.SetFloat("_Intensity", Mathf.Clamp01(fade * pulse * Mathf.Clamp01(age / 0.5f)));
      }

      private void OnDestroy()
      {
        if (material) Destroy(material);
      }
    }

    /// <summary>
    /// The flight from hand to point on an arc: the Sage Shuriken, or a chakra ball with a trail.
    /// </summary>
    public class Flight : MonoBehaviour
    {
      private Vector3 from, to;
      private float time, age, height;
      private GameObject thing;
      private Material material;

      private void Start()
      {
        EffectData data = GetComponent<EffectComponent>().effectData;
        if (data == null) { Destroy(gameObject); return; }
        from = data.start;
        to = data.origin;
        // The 0.1 s floor keeps age / time finite.
        time = Mathf.Max(0.1f, data.genericFloat);
        // Reverses Fly's packing: the red byte holds the height times 2.
        height = data.color.r * 0.5f;
        float size = Mathf.Max(0.2f, data.scale);
        if ((Look)data.genericUInt == Look.RasenShuriken && SageAssets.rasenShurikenOrbPrefab)
        {
          // Neither object is parented to the effect, so OnDestroy has to destroy it explicitly.
          thing = Instantiate(SageAssets.rasenShurikenOrbPrefab);
          thing.transform.localScale = Vector3.one * size;
          foreach (ParticleSystemRenderer particles in thing.GetComponentsInChildren<ParticleSystemRenderer>(true))
            particles.maxParticleSize = 3f;
        }
        else if (BossVfx.chakraShader)
        {
          // This is an additive shell with an orange-red face and a stronger red rim. The trail
          // below shares the material, and OnDestroy frees it.
          material = BossVfx.Shell(new Color(1f, 0.35f, 0.12f) * 1.3f, new Color(1f, 0.15f, 0.05f) * 1.6f, 0.85f, 1f, true);
          thing = MeshObject("Ball", null, sphereMesh, material);
          thing.transform.localScale = Vector3.one * size;
          TrailRenderer trail = thing.AddComponent<TrailRenderer>();
          trail.sharedMaterial = material;
          trail.time = 0.2f;
          trail.widthMultiplier = size * 0.8f;
          trail.widthCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));
        }
        // Placing the object at the start before the first Update keeps it from showing a frame at
        // the origin.
        if (thing) thing.transform.position = from;
      }

      private void Update()
      {
        if (!thing) return;
        age += Time.deltaTime;
        float blend = Mathf.Clamp01(age / time);
        Vector3 position = Vector3.Lerp(from, to, blend);
        // 4·b·(1-b) is 0 at both ends and 1 at the midpoint, so the arc peaks exactly height above
        // the straight line. For example, with height 7.5 the ball rides about 5.6 m above the
        // line at a quarter of the way.
        position.y += height * 4f * blend * (1f - blend);
        thing.transform.position = position;
        // On arrival the whole effect ends, and OnDestroy removes the object it carries.
        if (blend >= 1f) Destroy(gameObject);
      }

      private void OnDestroy()
      {
        if (thing) Destroy(thing);
        if (material) Destroy(material);
      }
    }

    /// <summary>
    /// The bijuu's ring on the ground: its radius grows over time and shrinks each stack, and it
    /// vanishes with the cast or the boss.
    /// </summary>
    public class BijuuCircle : MonoBehaviour
    {
      private RoR2.CharacterBody boss;
      private float time;
      private float age;
      private Transform outline, fill;
      private Material outlineMaterial, fillMaterial;
      private Mesh outlineMesh, fillMesh;

      private void Start()
      {
        EffectData data = GetComponent<EffectComponent>().effectData;
        if (data == null || !BossVfx.chakraShader) { Destroy(gameObject); return; }
        boss = data.rootObject ? data.rootObject.GetComponent<RoR2.CharacterBody>() : null;
        time = Mathf.Max(0.1f, data.genericFloat);
        // The ring stays where it was first grounded; only its radius changes.
        transform.position = Ground(data.origin) + Vector3.up * 0.14f;

        outlineMaterial = FromAbove(Chakra(red * 1.1f, 1f, false, 0.25f, 0.3f));
        fillMaterial = FromAbove(Chakra(red * 1.1f, 1f, false, 0.1f, 0.3f));
        // Both meshes are unit-sized and scaled by the radius each frame. The outline band from
        // 0.96 to 1 is therefore always 4% of the radius thick.
        outline = MeshObject("Outline", transform, outlineMesh = Annulus(0.96f, 1f, 96, new Color(1f, 1f, 1f, 0.95f), new Color(1f, 1f, 1f, 0.95f)), outlineMaterial).transform;
        fill = MeshObject("Fill", transform, fillMesh = Flat(CircleOutline(1f, 72), Vector2.zero, 0.05f, new Color(1f, 1f, 1f, 0.08f), new Color(1f, 1f, 1f, 0.3f)), fillMaterial).transform;
      }

      private void Update()
      {
        if (!outline) return;
        age += Time.deltaTime;
        // Without a boss or a registered buff, the count is 0 and the ring follows only its
        // growth.
        int steps = boss && SageBoss.bijuuShrinkBuff ? boss.GetBuffCount(SageBoss.bijuuShrinkBuff) : 0;
        // BijuuRadius lerps from bijuuStart to bijuuEnd over bijuuCharge seconds, takes away
        // bijuuShrink per stack, and never goes below bijuuSmallest.
        float radius = BossVfx.BijuuRadius(age, steps);
        outline.localScale = new Vector3(radius, 1f, radius);
        fill.localScale = new Vector3(radius, 1f, radius);
        float pulse = 1f + 0.3f * Mathf.Sin(age * Mathf.Lerp(6f, 30f, age / time));
        outlineMaterial.SetFloat("_Intensity", Mathf.Clamp01(0.85f * pulse));
        fillMaterial.SetFloat("_Intensity", 0.9f);
        // The body's state machine is looked up every frame, so a boss that left the bijuu state
        // is noticed on the next frame.
        EntityStateMachine machine = boss ? EntityStateMachine.FindByCustomName(boss.gameObject, "Body") : null;
        // The ring ends when its time is up or the boss is gone or dead. It also ends once the
        // body state machine runs a state other than BossBijuu, but that check is skipped during
        // the first 0.5 s.
        if (age >= time || !boss || !boss.healthComponent || !boss.healthComponent.alive ||
            (machine && !(machine.state is BossBijuu) && age > 0.5f))
          Destroy(gameObject);
      }

      private void OnDestroy()
      {
        if (outlineMaterial) Destroy(outlineMaterial);
        if (fillMaterial) Destroy(fillMaterial);
        if (outlineMesh) Destroy(outlineMesh);
        if (fillMesh) Destroy(fillMesh);
      }
    }

    /// <summary>
    /// A clone that waits, leaps and dives onto a point with an orb, then vanishes in smoke.
    /// </summary>
    public class CloneDive : MonoBehaviour
    {
      private Vector3 from, to, last;
      private float time, delay, age, height, radius;
      private Survivors.NarutoSage.Components.SageClone clone;
      private GameObject orb;
      private Transform overhead, palm;
      private int phase;

      private void Start()
      {
        EffectData data = GetComponent<EffectComponent>().effectData;
        if (data == null) { Destroy(gameObject); return; }
        from = data.start;
        to = data.origin;
        // The floors of 0.2 keep t / time finite and the orb visible.
        time = Mathf.Max(0.2f, data.genericFloat);
        radius = Mathf.Max(0.2f, data.scale);
        // Reverses Dive's packing: for example, a green byte of 40 gives a delay of 0.8 s.
        delay = data.color.g / DiveSteps;
        float forward = BossStrike.Flat(to - from).magnitude;
        // The peak grows with forward distance, clamped between 8 and 30, plus half of any rise
        // toward the target. For example, forward 20 gives 11, and a target 4 m higher adds 2 for
        // 13. A target that is lower adds nothing.
        height = Mathf.Clamp(6f + 0.25f * forward, 8f, 30f) + Mathf.Max(0f, to.y - from.y) * 0.5f;

        // This temporary transform gives the spawn its position, facing and scale, which comes
        // from the red byte. It is destroyed right after Spawn returns.
        GameObject anchor = new GameObject("SageBossCloneDiveOrigin");
        anchor.transform.position = from;
        Vector3 aim = BossStrike.Flat(to - from);
        anchor.transform.rotation = aim.sqrMagnitude > 0.01f ? Quaternion.LookRotation(aim.normalized) : Quaternion.identity;
        anchor.transform.localScale = Vector3.one * Mathf.Max(0.1f, data.color.r / DiveSteps);
        clone = Survivors.NarutoSage.Components.SageClone.Spawn(anchor.transform, "OdamaHoldClone",
           0f, 1f, false, 0f);
        Destroy(anchor);
        // If no clone could be spawned, the effect ends instead of animating nothing.
        if (!clone) { Destroy(gameObject); return; }

        ChildLocator locator = clone.GetComponent<ChildLocator>();
        overhead = locator ? locator.FindChild("ShurikenPoint") : null;
        palm = locator ? locator.FindChild("RasenganPoint") : null;
        if (SageAssets.rasenganOrbPrefab)
        {
          orb = Instantiate(SageAssets.rasenganOrbPrefab);
          // For example, an orb radius of 0.8 gives the prefab a scale of 5.
          orb.transform.localScale = Vector3.one * (radius / 0.16f);
          foreach (ParticleSystemRenderer particles in orb.GetComponentsInChildren<ParticleSystemRenderer>(true))
            particles.maxParticleSize = 3f;
        }
        last = from;
      }

      /// <summary>
      /// LateUpdate runs after the Animator, so the palm and overhead points already reflect this
      /// frame's pose when the orb is placed.
      /// </summary>
      private void LateUpdate()
      {
        if (!clone) return;
        age += Time.deltaTime;
        // During the delay, t is negative and the clone holds at from.
        float t = age - delay;
        Vector3 position = from;
        if (t >= 0f)
        {
          float blend = Mathf.Clamp01(t / time);
          const float mid = 0.45f;
          // The phase advances once each: 0 to 1 when the leap starts, then 1 to 2 at 45% of the
          // time. The leap clip's speed makes it finish at that point. For example, a 0.9 s clip
          // with time 1.2 plays at 0.9 / 0.54, about 1.67.
          if (phase == 0)
          {
            phase = 1;
            clone.Play("OdamaLeapClone", SageAnimator.ClipLength("OdamaLeapClone") / (time * mid), 0f);
          }
          if (phase == 1 && blend >= mid)
          {
            phase = 2;
            clone.Play("OdamaDiveClone", 1f, 0f);
          }
          // The arc rises on a quarter sine to 1 at the midpoint mark, then falls on a quarter
          // cosine back to 0. The peak therefore comes at 45% of the flight, not at half the
          // ground distance.
          float arc = blend < mid
             ? Mathf.Sin(Mathf.PI / 2f * blend / mid)
             : Mathf.Cos(Mathf.PI / 2f * (blend - mid) / (1f - mid));
          position = Vector3.Lerp(from, to, blend) + Vector3.up * height * arc;
          // On landing, the smoke is spawned on this client only, and destroying the effect makes
          // OnDestroy make the clone vanish.
          if (blend >= 1f)
          {
            if (SageAssets.summonSmokeEffect)
              EffectManager.SpawnEffect(SageAssets.summonSmokeEffect, new EffectData { origin = to + Vector3.up * 2f, scale = 2f }, false);
            Destroy(gameObject);
            return;
          }
        }
        clone.transform.position = position;
        if (orb)
        {
          // Velocity is this frame's step. During the dive the orb leads from the palm along the
          // direction of travel. Otherwise, including the delay and any frame without movement, it
          // floats above the overhead point.
          Vector3 velocity = position - last;
          if (phase == 2 && palm && velocity.sqrMagnitude > 0.0001f)
            orb.transform.position = palm.position + velocity.normalized * radius;
          else if (overhead)
            orb.transform.position = overhead.position + Vector3.up * radius * 0.7f;
        }
        last = position;
      }

      private void OnDestroy()
      {
        // The clone is handed to its own Vanish rather than destroyed here.
        if (clone) clone.Vanish();
        if (orb) Destroy(orb);
      }
    }

    /// <summary>
    /// Six-tails' boil pool: a patch that spreads under the boss and gives off steam, gone after
    /// fourteen seconds or when the boss dies.
    /// </summary>
    public class BoilPatch : MonoBehaviour
    {
      /// <summary>
      /// Puffs of steam are spaced at least 0.9 s apart.
      /// </summary>
      private const float steamEvery = 0.9f;
      private RoR2.CharacterBody boss;
      private float age, nextSteam;
      private Transform patch;
      private Material material;
      private Mesh patchMesh;

      private void Start()
      {
        EffectData data = GetComponent<EffectComponent>().effectData;
        if (data == null || !BossVfx.chakraShader) { Destroy(gameObject); return; }
        boss = data.rootObject ? data.rootObject.GetComponent<RoR2.CharacterBody>() : null;
        // The search for ground only reaches 8 m below, so a pool spawned higher stays at the
        // given point.
        transform.position = Ground(data.origin, 3f, 8f) + Vector3.up * 0.15f;

        material = FromAbove(Chakra(new Color(1f, 0.28f, 0.06f) * 1.3f, 1f, false, 0.45f, 0.6f));
        // A unit disc that Spread scales to BoilRadius each frame.
        patch = MeshObject("Patch", transform, patchMesh = Flat(CircleOutline(1f, 48), Vector2.zero, 0.12f, new Color(1f, 1f, 1f, 0.50f), new Color(1f, 1f, 1f, 0.95f)), material).transform;
        Spread();
      }

      private void Spread()
      {
        float radius = BossVfx.BoilRadius(age);
        patch.localScale = new Vector3(radius, 1f, radius);
      }

      private void Update()
      {
        if (!patch) return;
        age += Time.deltaTime;
        Spread();
        // ending fades the pool over the last second of boilLife, and arrive ramps it in over 0.3
        // s. The sine adds a ±15% shimmer on top.
        float ending = Mathf.Clamp01((SageBossValues.boilLife - age) / 1f);
        float arrive = Mathf.Clamp01(age / 0.3f);
        material.SetFloat("_Intensity", ending * arrive * (0.85f + 0.15f * Mathf.Sin(age * 7f)));
        // Steam only comes while the pool is at least 30% visible. Each puff spawns locally at a
        // random spot within 80% of the current radius.
        if (age >= nextSteam && ending * arrive > 0.3f && Survivors.NarutoSage.SixTails.SixTailsContent.steamEffect)
        {
          nextSteam = age + steamEvery;
          Vector2 spot = Random.insideUnitCircle * BossVfx.BoilRadius(age) * 0.8f;
          EffectManager.SpawnEffect(Survivors.NarutoSage.SixTails.SixTailsContent.steamEffect, new EffectData
          {
            origin = transform.position + new Vector3(spot.x, 0.3f, spot.y),
          }, false);
        }
        // With no boss, only boilLife ends the pool. With a boss, its death or a missing health
        // component ends it too.
        if (age >= SageBossValues.boilLife || (boss && (!boss.healthComponent || !boss.healthComponent.alive)))
          Destroy(gameObject);
      }

      private void OnDestroy()
      {
        if (material) Destroy(material);
        if (patchMesh) Destroy(patchMesh);
      }
    }

    /// <summary>
    /// A wavy chakra line drawn from a hand to <see cref="tip"/>, with a glowing sheath around a core.
    /// </summary>
    public class ChakraArm : MonoBehaviour
    {
      /// <summary>Where the line ends.</summary>
      public Vector3 tip;
      private Transform from;
      private LineRenderer core, sheath;
      private Material coreMaterial, sheathMaterial;
      private float phase;
      private const int points = 16;

      /// <summary>
      /// Returns null without a hand or the shader. The caller owns the returned object and moves
      /// tip each frame.
      /// </summary>
      public static ChakraArm Create(Transform hand, float thickness)
      {
        if (!hand || !BossVfx.chakraShader) return null;
        ChakraArm made = new GameObject("SageBossChakraArm").AddComponent<ChakraArm>();
        made.from = hand;
        made.tip = hand.position;
        // The random phase offsets this arm's wave, so several arms don't move in step.
        made.phase = Random.value * 10f;
        made.sheathMaterial = Chakra(new Color(1f, 0.12f, 0.04f) * 1.2f, 0.6f, true, 0.5f, 0.8f);
        made.coreMaterial = Chakra(new Color(1f, 0.45f, 0.15f) * 1.5f, 1f, false, 0.3f, 1.2f);
        // The sheath is drawn twice as wide as the core, at 1.6 and 0.8 times the thickness, so
        // the core shows inside it.
        made.sheath = made.Line("Sheath", made.sheathMaterial, thickness * 1.6f);
        made.core = made.Line("Core", made.coreMaterial, thickness * 0.8f);
        // Calling LateUpdate once fills in the line points before the first render.
        made.LateUpdate();
        return made;
      }

      private LineRenderer Line(string name, Material material, float width)
      {
        GameObject made = new GameObject(name);
        made.transform.SetParent(transform, false);
        LineRenderer line = made.AddComponent<LineRenderer>();
        line.sharedMaterial = material;
        line.positionCount = points;
        line.widthMultiplier = width;
        // Width, as a fraction of widthMultiplier, stays narrow along most of the line and swells
        // near the tip before tapering at the very end.
        line.widthCurve = new AnimationCurve(new Keyframe(0f, 0.6f), new Keyframe(0.8f, 0.8f), new Keyframe(0.95f, 1.3f), new Keyframe(1f, 0.7f));
        line.numCapVertices = 4;
        line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        line.receiveShadows = false;
        return line;
      }

      /// <summary>
      /// Reads the hand's position each frame, so the line stays attached while the hand animates.
      /// If the hand is destroyed, the line freezes.
      /// </summary>
      private void LateUpdate()
      {
        if (!from) return;
        Vector3 origin = from.position;
        Vector3 span = tip - origin;
        Vector3 side = Vector3.Cross(Vector3.up, span);
        // The side axis is horizontal and perpendicular to the span. A near-vertical span falls
        // back to world right.
        side = side.sqrMagnitude > 0.01f ? side.normalized : Vector3.right;
        for (int i = 0; i < points; i++)
        {
          float along = i / (float)(points - 1);
          // sin(along·π) pins the wave to zero at the hand and the tip. The amplitude is 5% of the
          // span, capped at 1.4: a 10 m span waves 0.5 m, and a 40 m span hits the cap.
          float wave = Mathf.Sin(along * 7f + Time.time * 9f + phase) * Mathf.Sin(along * Mathf.PI)
                       * Mathf.Min(1.4f, span.magnitude * 0.05f);
          // The wave moves the point sideways by the full wave and upward by half of it.
          Vector3 position = origin + span * along + side * wave + Vector3.up * wave * 0.5f;
          core.SetPosition(i, position);
          sheath.SetPosition(i, position);
        }
      }

      /// <summary>
      /// The line renderers are children and go with the object, but their materials were made here
      /// and must be freed explicitly.
      /// </summary>
      private void OnDestroy()
      {
        if (coreMaterial) Destroy(coreMaterial);
        if (sheathMaterial) Destroy(sheathMaterial);
      }
    }

    /// <summary>Destroys the listed materials along with its object.</summary>
    public class OwnedMaterials : MonoBehaviour
    {
      /// <summary>
      /// Set by whoever adds the component. Every non-null entry is destroyed with the object, so
      /// the materials must not still be used elsewhere.
      /// </summary>
      public Material[] materials;

      private void OnDestroy()
      {
        if (materials == null) return;
        foreach (Material material in materials) if (material) Destroy(material);
      }
    }
  }
}
