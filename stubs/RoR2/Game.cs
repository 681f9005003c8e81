// Stand-in for the game's effects, sounds, camera, application, run, stage and users (not the game's code): effects and sounds write one line to the host's log; the rest keeps the state the mod reads.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2.Audio;
using UnityEngine;

namespace RoR2
{
    public class EffectData
    {
        public Vector3 origin, start;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f, genericFloat;
        public uint genericUInt;
        public Color32 color = new Color32(255, 255, 255, 255);
        GameObject _root;
        public GameObject rootObject { get => _root; set => _root = value; }
        public EffectData Clone() => (EffectData)MemberwiseClone();
    }

    public class EffectComponent : MonoBehaviour
    {
        public EffectData effectData;
        public string soundName;
        public bool applyScale, parentToReferencedTransform, positionAtReferencedTransform;
        /// <summary>
        /// Only the scale and the sound are applied here. The parent and position flags toward the
        /// referenced transform are ignored, which the game's EffectComponent honours.
        /// </summary>
        void Start()
        {
            if (effectData == null) return;
            if (applyScale) transform.localScale = Vector3.one * effectData.scale;
            if (!string.IsNullOrEmpty(soundName)) Util.PlaySound(soundName, gameObject);
        }
    }

    public class VFXAttributes : MonoBehaviour
    {
        public enum VFXPriority { Low, Medium, Always }
        public VFXPriority vfxPriority;
        public bool DoNotPool;
    }

    public class DestroyOnTimer : MonoBehaviour
    {
        public float duration = 1f;
        float age;
        void FixedUpdate() { age += Time.fixedDeltaTime; if (age >= duration) Destroy(gameObject); }
    }

    public static class EffectManager
    {
        /// <summary>
        /// The transmit flag is ignored and nothing is sent to other players. The copy is destroyed
        /// after two seconds unless the prefab carries a DestroyOnTimer, whereas the game's effects
        /// end on their own timers.
        /// </summary>
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            if (!effectPrefab) return;
            World.Log($"[Effect] {effectPrefab.name} at {effectData?.origin} scale {effectData?.scale:F2}");
            var copy = UnityEngine.Object.Instantiate(effectPrefab, effectData?.origin ?? Vector3.zero, effectData?.rotation ?? Quaternion.identity);
            var ec = copy.GetComponent<EffectComponent>();
            if (ec) ec.effectData = effectData?.Clone();
            if (!copy.GetComponent<DestroyOnTimer>()) UnityEngine.Object.Destroy(copy, 2f);
        }
        /// <summary>
        /// Only the event name goes to the log; no sound plays at the position.
        /// </summary>
        public static void SimpleSoundEffect(NetworkSoundEventIndex soundEventIndex, Vector3 position, bool transmit)
        {
            if (soundEventIndex != NetworkSoundEventIndex.Invalid) World.Log($"[Sound] {NetworkSoundEventCatalog.GetEventNameFromNetworkIndex(soundEventIndex)}");
        }
        /// <summary>
        /// Only a log line; no effect is spawned at the muzzle child, unlike the game.
        /// </summary>
        public static void SimpleMuzzleFlash(GameObject effectPrefab, GameObject obj, string muzzleName, bool transmit)
        {
            if (effectPrefab) World.Log($"[Effect] {effectPrefab.name} at {muzzleName}");
        }
        public static void SimpleImpactEffect(GameObject effectPrefab, Vector3 hitPos, Vector3 normal, bool transmit) =>
            SpawnEffect(effectPrefab, new EffectData { origin = hitPos, rotation = Util.QuaternionSafeLookRotation(normal) }, transmit);
    }

    public struct Wave
    {
        public float amplitude, frequency, cycleOffset;
    }

    public class ShakeEmitter : MonoBehaviour
    {
        public Wave wave;
        public float duration, radius;
        /// <summary>
        /// The object only holds the values and is destroyed after the duration; no camera is
        /// shaken and the global flag is ignored.
        /// </summary>
        public static ShakeEmitter CreateSimpleShakeEmitter(Vector3 position, Wave wave, float duration, float radius, bool global)
        {
            var g = new GameObject("ShakeEmitter");
            g.transform.position = position;
            var s = g.AddComponent<ShakeEmitter>();
            s.wave = wave; s.duration = duration; s.radius = radius;
            UnityEngine.Object.Destroy(g, duration);
            return s;
        }
    }

    public static class Util
    {
        /// <summary>
        /// Returns 1 for any non-empty name instead of a playing id from the sound engine.
        /// </summary>
        public static uint PlaySound(string soundString, GameObject gameObject)
        {
            if (string.IsNullOrEmpty(soundString)) return 0;
            World.Log($"[Sound] {soundString}");
            return 1;
        }
        public static Quaternion QuaternionSafeLookRotation(Vector3 forward) =>
            forward.sqrMagnitude > 1e-10f ? Quaternion.LookRotation(forward) : Quaternion.identity;
        /// <summary>
        /// The master is ignored, so luck never changes the roll as it does in the game.
        /// </summary>
        public static bool CheckRoll(float percentChance, CharacterMaster master = null) =>
            percentChance > 0 && (percentChance >= 100 || UnityEngine.Random.value * 100f < percentChance);
        public static bool CharacterRaycast(GameObject bodyObject, Ray ray, out RaycastHit hitInfo, float maxDistance, LayerMask layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Physics.Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction, bodyObject);
    }

    public static class TeleportHelper
    {
        public static void TeleportBody(CharacterBody body, Vector3 targetFootPosition)
        {
            if (!body) return;
            body.transform.position = targetFootPosition + (body.transform.position - body.footPosition);
            var m = body.characterMotor;
            if (m) m.velocity = Vector3.zero;
        }
    }

    public static class LegacyResourcesAPI
    {
        public static T Load<T>(string path) where T : UnityEngine.Object => GameAssets.Get(path) as T ?? AssetBundle.Placeholder<T>(path.Split('/').Last());
    }

    public class RoR2Application : MonoBehaviour
    {
        static RoR2Application _instance;
        public static RoR2Application instance => _instance ? _instance : (_instance = new GameObject("RoR2Application").AddComponent<RoR2Application>());
        public static event Action onLoad, onUpdate, onFixedUpdate;
        internal static void Loaded()
        {
            DontDestroyOnLoad(instance.gameObject);
            onLoad?.Invoke();
        }
        void Update() => onUpdate?.Invoke();
        void FixedUpdate() => onFixedUpdate?.Invoke();
    }

    public class Run : MonoBehaviour
    {
        public static Run instance { get; private set; }
        public static event Action<Run> onRunStartGlobal;
        public static event Action<Run, RunReport> onClientGameOverGlobal;
        public DifficultyIndex selectedDifficulty = DifficultyIndex.Normal;
        public float compensatedDifficultyCoefficient = 1f;
        /// <summary>
        /// Fixed seed 1 for every run, so item rolls repeat from run to run, whereas the game seeds
        /// this from the run's seed.
        /// </summary>
        public Xoroshiro128Plus treasureRng = new Xoroshiro128Plus(1);
        void OnEnable() { instance = this; onRunStartGlobal?.Invoke(this); }
        void OnDisable() { if (instance == this) instance = null; }
        public void EndGame(GameEndingDef ending) => onClientGameOverGlobal?.Invoke(this, new RunReport { gameEnding = ending, difficulty = selectedDifficulty });
    }

    public enum DifficultyIndex { Invalid = -1, Easy, Normal, Hard, Eclipse1 = 3, Eclipse8 = 10 }

    public class GameEndingDef : ScriptableObject { public bool isWin; public string cachedName; }
    public class RunReport { public GameEndingDef gameEnding; public DifficultyIndex difficulty; }

    public static class DifficultyCatalog
    {
        public static DifficultyDef GetDifficultyDef(DifficultyIndex i) => new DifficultyDef { scalingValue = i == DifficultyIndex.Easy ? 1f : i == DifficultyIndex.Normal ? 2f : 3f };
    }
    public class DifficultyDef { public float scalingValue; }

    public class Stage : MonoBehaviour
    {
        public static Stage instance { get; private set; }
        public static event Action<Stage> onServerStageBegin;
        void Start() { instance = this; onServerStageBegin?.Invoke(this); }
    }

    public static class PauseManager
    {
        public static bool isPaused;
        public static bool PauseScreenIsOpen() => isPaused;
    }

    public static class FadeToBlackManager
    {
        public static int fadeCount;
        static float alpha;
    }

    public struct CameraState
    {
        public Vector3 position;
        public Quaternion rotation;
        public float fov;
    }

    public interface ICameraStateProvider
    {
        void GetCameraState(CameraRigController cameraRigController, ref CameraState cameraState);
        bool IsUserLookAllowed(CameraRigController cameraRigController);
        bool IsUserControlAllowed(CameraRigController cameraRigController);
        bool IsHudAllowed(CameraRigController cameraRigController);
    }

    public class CameraRigController : MonoBehaviour
    {
        static readonly List<CameraRigController> list = new List<CameraRigController>();
        public static IReadOnlyList<CameraRigController> readOnlyInstancesList => list;
        public GameObject target;
        public NetworkUser viewer;
        public bool enableFading = true;
        public CameraState currentCameraState;
        CameraState lerpCameraState;
        ICameraStateProvider overrideCam;
        public bool hasOverride => overrideCam != null;
        /// <summary>
        /// lerpDuration is ignored and the switch is immediate; the game blends to the override
        /// over that time.
        /// </summary>
        public void SetOverrideCam(ICameraStateProvider provider, float lerpDuration = 1f) => overrideCam = provider;
        public bool IsOverrideCam(ICameraStateProvider provider) => overrideCam == provider;
        void OnEnable() => list.Add(this);
        void OnDisable() => list.Remove(this);
    }

    public struct BlendableVector3
    {
        public Vector3 value;
        public static implicit operator BlendableVector3(Vector3 v) => new BlendableVector3 { value = v };
    }
    public struct BlendableFloat
    {
        public float value;
        public static implicit operator BlendableFloat(float v) => new BlendableFloat { value = v };
    }
    public struct CharacterCameraParamsData
    {
        public BlendableVector3 idealLocalCameraPos;
        public BlendableFloat pivotVerticalOffset;
    }
    public class CharacterCameraParams : ScriptableObject { public CharacterCameraParamsData data; }

    public class CameraTargetParams : MonoBehaviour
    {
        public struct CameraParamsOverrideRequest { public CharacterCameraParamsData cameraParamsData; public float priority; }
        public class CameraParamsOverrideHandle { public CameraParamsOverrideRequest request; }
        public CharacterCameraParams cameraParams;
        readonly List<CameraParamsOverrideHandle> overrides = new List<CameraParamsOverrideHandle>();
        /// <summary>
        /// The request is only stored in the list and never changes the camera, and
        /// transitionDuration is ignored; in the game the highest-priority override is blended in.
        /// </summary>
        public CameraParamsOverrideHandle AddParamsOverride(CameraParamsOverrideRequest request, float transitionDuration = 0.2f)
        {
            var h = new CameraParamsOverrideHandle { request = request };
            overrides.Add(h);
            return h;
        }
        public CameraParamsOverrideHandle RemoveParamsOverride(CameraParamsOverrideHandle handle, float transitionDuration = 0.2f)
        {
            overrides.Remove(handle);
            return default;
        }
    }

    public class ModelPanelParameters : MonoBehaviour
    {
        public Transform focusPointTransform, cameraPositionTransform;
        public Quaternion modelRotation = Quaternion.identity;
        public float minDistance = 1, maxDistance = 10;
    }

    public class LocalUser
    {
        public UserProfile userProfile = new UserProfile();
        public NetworkUser currentNetworkUser;
        public UI.MPEventSystem eventSystem;
        public Rewired.Player inputPlayer = new Rewired.Player();
    }

    public class UserProfile
    {
        readonly HashSet<string> unlocks = new HashSet<string>();
        public readonly HashSet<string> achievements = new HashSet<string>();
        public uint coins;
        public bool HasUnlockable(UnlockableDef def) => def && unlocks.Contains(def.cachedName);
        public bool HasUnlockable(string name) => unlocks.Contains(name);
        public void GrantUnlockable(UnlockableDef def) { if (def && unlocks.Add(def.cachedName)) World.Log($"[Unlock] {def.cachedName}"); }
        public void AddAchievement(string id) => achievements.Add(id);
        public bool HasAchievement(string id) => achievements.Contains(id);
    }

    public class NetworkUser : MonoBehaviour
    {
        public LocalUser localUser;
        public CharacterMaster master;
        public bool isLocalPlayer => localUser != null;
        public CharacterBody GetCurrentBody() => master ? master.GetBody() : null;
    }

    public static class RoR2Content
    {
        public static class Buffs
        {
            public static BuffDef HiddenInvincibility, Immune, Slow50, Slow, Entangle, Cloak;
            internal static BuffDef Make(string n, bool stack = false)
            {
                var b = ScriptableObject.CreateInstance<BuffDef>();
                b.name = n; b.canStack = stack;
                return b;
            }
            static Buffs()
            {
                HiddenInvincibility = Make("bdHiddenInvincibility"); Immune = Make("bdImmune");
                Slow50 = Make("bdSlow50"); Slow = Make("bdSlow"); Entangle = Make("bdEntangle"); Cloak = Make("bdCloak");
            }
            internal static IEnumerable<BuffDef> All => new[] { HiddenInvincibility, Immune, Slow50, Slow, Entangle, Cloak };
        }
    }

    public static class DLC2Content
    {
        public static class Buffs
        {
            public static BuffDef DisableAllSkills = RoR2Content.Buffs.Make("bdDisableAllSkills");
        }
    }
}

namespace RoR2.WwiseUtils
{
    public class SoundbankLoader : MonoBehaviour
    {
        public string[] soundbankStrings = new string[0];
    }
}
