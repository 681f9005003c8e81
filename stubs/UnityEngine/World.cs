// Stand-in for the engine's player loop (not the engine's code): the live objects, the messages, cloning and destruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class World
    {
        internal const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<(Object obj, float at)> destroyQueue = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>The host's log: every line the engine, the game or the mod writes.</summary>
        public static readonly List<string> log = new List<string>();
        public static void Log(string line) => log.Add(line);

        /// <summary>Models that answer every child name they are asked for with an empty child (missing art).</summary>
        internal static readonly HashSet<Transform> placeholderRoots = new HashSet<Transform>();
        internal static Transform AnswerChild(Transform from, string path)
        {
            var root = from;
            while (root != null && !placeholderRoots.Contains(root)) root = root._parent;
            if (root == null) return null;
            Transform t = from;
            foreach (var part in path.Split('/'))
            {
                var next = t.children.FirstOrDefault(c => c.go.name == part);
                if (next == null)
                {
                    var g = new GameObject(part) { asset = t.go.asset };
                    g.transform.SetParent(t, false);
                    next = g.transform;
                }
                t = next;
            }
            return t;
        }
        public static void MarkPlaceholder(GameObject model) => placeholderRoots.Add(model.transform);
        /// <summary>Keeps a root object out of the world as a prefab: nothing in it wakes until it is instantiated.</summary>
        public static void MakePrefab(GameObject root) => root.asset = true;

        /// <summary>A new scene: every object in the world goes, but prefabs and what was kept from loading.</summary>
        public static void ResetScene()
        {
            bool rethrow = Rethrow;
            Rethrow = false;
            foreach (var g in objects.ToArray())
                if (!g.destroyed && g.transform.parent == null && !g.asset && !g.persistent) DestroyNow(g);
            Rethrow = rethrow;
            destroyQueue.Clear(); log.Clear(); Input.Clear();
            Time.time = Time.fixedTime = Time.unscaledTime = 0f; Time.frameCount = 0; Time.timeScale = 1f;
        }

        public static void Reset()
        {
            foreach (var g in objects.ToArray()) g.destroyed = true;
            objects.Clear(); destroyQueue.Clear(); placeholderRoots.Clear(); log.Clear();
            Time.time = Time.fixedTime = Time.unscaledTime = 0f; Time.frameCount = 0; Time.timeScale = 1f;
        }

        static MethodInfo Message(Type t, string name)
        {
            if (messages.TryGetValue((t, name), out var m)) return m;
            for (var k = t; k != null && m == null; k = k.BaseType)
                m = k.GetMethod(name, Flags | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return messages[(t, name)] = m;
        }

        internal static void Send(Object target, string name)
        {
            var m = Message(target.GetType(), name);
            if (m == null) return;
            try { m.Invoke(target, null); }
            catch (TargetInvocationException e) { Log($"[Error] {target.GetType().Name}.{name}: {e.InnerException}"); if (Rethrow) throw e.InnerException; }
        }
        /// <summary>When set, an exception in a message is thrown to the host's caller after it is logged.</summary>
        public static bool Rethrow;

        internal static void Wake(Component c)
        {
            if (c.awoken || c.destroyed) return;
            c.awoken = true;
            Send(c, "Awake");
            if (c is Behaviour b && b.enabled && !c.destroyed) Send(c, "OnEnable");
        }

        static IEnumerable<GameObject> Tree(GameObject g) =>
            new[] { g }.Concat(g.transform.children.ToArray().SelectMany(t => Tree(t.gameObject)));

        internal static void Activate(GameObject g)
        {
            foreach (var o in Tree(g).Where(o => o.activeInHierarchy).ToList())
                foreach (var c in o.components.ToArray())
                {
                    if (!c.awoken) Wake(c);
                    else if (c is Behaviour b && b.enabled) Send(c, "OnEnable");
                }
        }
        internal static void Deactivate(GameObject g)
        {
            foreach (var o in Tree(g).ToList())
                foreach (var c in o.components.ToArray())
                    if (c.awoken && c is Behaviour b && b.enabled) Send(c, "OnDisable");
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is Transform tr) obj = tr.gameObject;
            if (obj is GameObject g)
            {
                // Every part of the tree hears OnDisable and OnDestroy while the others still stand; then all go.
                var tree = Tree(g).ToList();
                var parts = tree.SelectMany(o => o.components.Where(c => !c.destroyed).Select(c => (c, active: o.activeInHierarchy))).ToList();
                foreach (var (c, active) in parts) if (active && c.awoken && c is Behaviour b && b.enabled) Send(c, "OnDisable");
                foreach (var (c, _) in parts) if (c.awoken) Send(c, "OnDestroy");
                foreach (var (c, _) in parts) c.destroyed = true;
                g.transform._parent?.children.Remove(g.transform);
                foreach (var o in tree) { o.destroyed = true; objects.Remove(o); }
            }
            else if (obj is Component c)
            {
                if (c.destroyed) return;
                bool active = c.go != null && c.go.activeInHierarchy;
                if (active && c.awoken && c is Behaviour b && b.enabled) Send(c, "OnDisable");
                if (c.awoken) Send(c, "OnDestroy");
                c.destroyed = true;
                c.go?.components.Remove(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        // ---- cloning -------------------------------------------------------------------------------------------
        public static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation, bool asPrefab = false)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                CopyFields(so, copy, new Dictionary<Object, Object>(), typeof(ScriptableObject));
                copy.name = so.name + "(Clone)";
                return copy;
            }
            GameObject source = original is Component comp ? comp.gameObject : (GameObject)original;
            var map = new Dictionary<Object, Object>();
            var root = CopyTree(source, map);
            root.name = source.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Transform t && placeholderRoots.Contains(t)) placeholderRoots.Add((Transform)pair.Value);
            foreach (var pair in map.ToList())
                if (pair.Key is Component src && !(src is Transform))
                    CopyFields(src, (Component)pair.Value, map, typeof(Component));
            root.asset = asPrefab;
            root.transform.SetParent(parent, false);
            if (position.HasValue) root.transform.position = position.Value;
            if (rotation.HasValue) root.transform.rotation = rotation.Value;
            if (root.activeInHierarchy) Activate(root);
            return original is Component ? map[original] : root;
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
        {
            var g = new GameObject(src.name) { layer = src.layer, tag = src.tag };
            g.SetActive(src.activeSelf);
            map[src] = g; map[src.transform] = g.transform;
            g.transform.localPosition = src.transform.localPosition;
            g.transform.localRotation = src.transform.localRotation;
            g.transform.localScale = src.transform.localScale;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.go = g;
                if (c is Behaviour b) ((Behaviour)copy)._enabled = b._enabled;
                g.components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in src.transform.children.ToArray())
            {
                var cg = CopyTree(child.gameObject, map);
                cg.transform._parent = g.transform;
                g.transform.children.Add(cg.transform);
            }
            return g;
        }

        static bool Serialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsNotSerialized || f.IsInitOnly) return false;
            if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) return false;
            var t = f.FieldType;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsGenericType && t.GetGenericTypeDefinition() != typeof(List<>)) return false;
            return true;
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, Type stop)
        {
            for (var t = src.GetType(); t != null && t != stop && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Flags | BindingFlags.DeclaredOnly))
                    if (Serialized(f)) f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                    return arr;
                case IList l when v.GetType().IsGenericType:
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var e in l) list.Add(CopyValue(e, map, depth + 1));
                    return list;
            }
            var type = v.GetType();
            if (type.IsPrimitive || type.IsEnum || depth > 8) return v;
            if (type.IsValueType || type.IsSerializable)
            {
                var copy = type.IsValueType ? v : Activator.CreateInstance(type, true);
                object boxed = copy;
                for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                    foreach (var f in t.GetFields(Flags | BindingFlags.DeclaredOnly))
                        if (!f.IsStatic) f.SetValue(boxed, CopyValue(f.GetValue(v), map, depth + 1));
                return boxed;
            }
            return v;
        }

        // ---- the loop ------------------------------------------------------------------------------------------
        static int Order(Component c) => c.GetType().GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;

        static List<Behaviour> Running() =>
            objects.ToArray().Where(g => g.activeInHierarchy)
                .SelectMany(g => g.components.ToArray()).OfType<Behaviour>()
                .Where(b => b.enabled && b.awoken && !b.destroyed)
                .OrderBy(Order).ToList();

        static void Pass(string message)
        {
            foreach (var b in Running())
            {
                // One added during this tick hears Start before its first FixedUpdate or Update.
                if (!b.started && !b.destroyed) { b.started = true; Send(b, "Start"); }
                if (b.destroyed || !b.isActiveAndEnabled) continue;
                Send(b, message);
            }
        }

        /// <summary>One fixed step of the world: Start, FixedUpdate, Update, LateUpdate, destruction.</summary>
        public static void Tick()
        {
            // Each tick is one fixed step with exactly one FixedUpdate before one Update, and
            // deltaTime equals fixedDeltaTime times timeScale, unlike Unity, whose frames may run
            // zero or several fixed steps and have their own variable deltaTime.
            float dt = Time.fixedDeltaTime * Time.timeScale;
            Time.deltaTime = dt; Time.unscaledDeltaTime = Time.fixedDeltaTime;
            foreach (var b in Running()) if (!b.started && !b.destroyed) { b.started = true; Send(b, "Start"); }
            Pass("FixedUpdate");
            Time.time += dt; Time.fixedTime += dt; Time.unscaledTime += Time.fixedDeltaTime; Time.frameCount++;
            Pass("Update");
            Pass("LateUpdate");
            // Queued destructions run only after LateUpdate, once their time has come, and then
            // they run all at once through DestroyNow.
            foreach (var d in destroyQueue.Where(d => d.at <= Time.time).ToList()) { destroyQueue.Remove(d); DestroyNow(d.obj); }
        }
    }
}
