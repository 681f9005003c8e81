// Stand-in for the engine's networking and addressable assets (not the engine's code): single player, the host is the server; writers and readers carry the values written.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        /// <summary>
        /// Fixed at true, where UNet's NetworkServer.active is true only while a server is running.
        /// </summary>
        public static bool active = true;
    }

    public struct NetworkInstanceId { public uint Value; }

    public class NetworkIdentity : MonoBehaviour
    {
        static uint next = 1;
        readonly uint id = next++;
        public NetworkInstanceId netId => new NetworkInstanceId { Value = id };
    }

    public class NetworkWriter
    {
        internal readonly List<object> values = new List<object>();
        public void Write(int v) => values.Add(v);
        public void Write(float v) => values.Add(v);
        public void Write(bool v) => values.Add(v);
        public void Write(string v) => values.Add(v);
        public void Write(Vector3 v) => values.Add(v);
        public void Write(GameObject v) => values.Add(v);
    }

    public class NetworkReader
    {
        readonly List<object> values; int at;
        /// <summary>
        /// The reader walks the writer's own list of values in write order, where UNet serialises
        /// to bytes. Reading a different type than was written throws InvalidCastException.
        /// </summary>
        public NetworkReader(NetworkWriter w) { values = w.values; }
        T Next<T>() => (T)values[at++];
        public int ReadInt32() => Next<int>();
        public float ReadSingle() => Next<float>();
        public bool ReadBoolean() => Next<bool>();
        public string ReadString() => Next<string>();
        public Vector3 ReadVector3() => Next<Vector3>();
        public GameObject ReadGameObject() => Next<GameObject>();
    }
}

namespace UnityEngine.AddressableAssets
{
    public struct AsyncOperationHandle<T>
    {
        public T Result;
        /// <summary>
        /// Returns the result set at load time, where Addressables blocks until loading completes.
        /// </summary>
        public T WaitForCompletion() => Result;
    }

    public static class Addressables
    {
        /// <summary>Game assets: those the stand-in builds (the game's own objects the mod copies) or a blank placeholder.</summary>
        public static Func<string, Type, Object> provider = (key, t) => null;
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object
        {
            string k = key?.ToString();
            var o = provider(k, typeof(T)) as T ?? AssetBundle.Placeholder<T>(k?.Split('/')[^1]);
            return new AsyncOperationHandle<T> { Result = o };
        }
    }

    public class AssetReference { public string AssetGUID; public AssetReference(string guid) { AssetGUID = guid; } }
    public class AssetReferenceT<T> : AssetReference where T : Object { public AssetReferenceT(string guid) : base(guid) { } }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public GameObject currentSelectedGameObject;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform => transform as RectTransform ?? (RectTransform)gameObject.AddComponent<RectTransform>();
    }
    public class MaskableGraphic : Graphic { }
    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public enum OriginHorizontal { Left, Right }
        public enum OriginVertical { Bottom, Top }
        public enum Origin360 { Bottom, Right, Top, Left }
        public Sprite sprite;
        public Type type;
        public FillMethod fillMethod;
        public int fillOrigin;
        public bool fillClockwise = true, preserveAspect;
        public float fillAmount = 1f, pixelsPerUnitMultiplier = 1f;
    }
    public class RectMask2D : Behaviour { }
    public class LayoutElement : Behaviour { public bool ignoreLayout; }
}
