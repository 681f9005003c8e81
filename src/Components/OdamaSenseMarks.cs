/*
 * Marks the targets locked by the Weapon machine's SageCast with point-of-interest indicators for
 * the local player. Each frame, while the body is locally controlled, owned by a player and alive,
 * any lock without a marker gets a new indicator instance, restyled into a tinted diamond. A sweep
 * then drops markers whose target is destroyed or no longer locked, or all of them when not shown,
 * and pulses the scale of the rest. The prefab, diamond texture and sprite are static, so every
 * instance shares them once they are built.
 */
using System.Collections.Generic;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using Object = UnityEngine.Object;
namespace NarutoSageMod.Survivors.NarutoSage.Components
{
    /// <summary>
    /// Marks odama's locked targets with the game's own point-of-interest indicator, for the
    /// local player, and drops each mark once its lock is gone.
    /// </summary>
    public class OdamaSenseMarks : MonoBehaviour
    {
        /// <summary>
        /// Keyed by locked target; gone gathers keys during the sweep because the dictionary cannot
        /// be changed while it is enumerated.
        /// </summary>
        readonly Dictionary<GameObject, Marker> markers = new Dictionary<GameObject, Marker>();
        readonly List<GameObject> gone = new List<GameObject>();

        static readonly Color markColor = new Color(1f, 0.62f, 0.18f, 0.95f);

        class Marker
        {
            public PositionIndicator indicator;
            public SpriteRenderer[] sprites;
            public Image[] images;
        }

        // a diamond in place of the indicator's own faces
        const float diamondScale = 0.4f;
        const float arrowScale = 0.35f;
        /// <summary>
        /// The scale swings between 0.86 and 1.14 at 7 radians per second, about one beat every 0.9
        /// s.
        /// </summary>
        const float pulseRate = 7f, pulseDepth = 0.14f;

        static GameObject indicatorPrefab;
        static Texture2D diamondTexture;
        static Sprite diamondSprite;

        CharacterBody body;
        SageCast cast;

        void Awake() { body = GetComponent<CharacterBody>(); }

        bool Mine()
            => body && body.hasEffectiveAuthority && body.master
            && body.master.playerCharacterMasterController
            && body.healthComponent && body.healthComponent.alive;

        void Update()
        {
            // the locks live on the cast of the Weapon state machine
            if (!cast) cast = SageCast.Find(gameObject, "Weapon");
            // When this is false, the sweep below removes every marker.
            bool shown = cast && Mine();

            if (shown)
            {
                // Loaded once and cached; if loading fails, no markers are created.
                if (!indicatorPrefab) indicatorPrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/PositionIndicators/PoiPositionIndicator");
                foreach (var target in cast.locks)
                {
                    if (target && !markers.ContainsKey(target) && indicatorPrefab)
                    {
                        var marker = Create(target);
                        if (marker != null) markers[target] = marker;
                    }
                }
            }

            gone.Clear();
            float pulse = 1f + pulseDepth * Mathf.Sin(Time.time * pulseRate);
            foreach (var kv in markers)
            {
                if (!kv.Key || !shown || !cast.locks.Contains(kv.Key) || !kv.Value.indicator) { gone.Add(kv.Key); continue; }
                // Only the root is pulsed, and Restyle's scaling on the inner objects multiplies
                // under it.
                kv.Value.indicator.transform.localScale = Vector3.one * pulse;
            }
            foreach (var key in gone) Remove(key);
        }

        Marker Create(GameObject locked)
        {
            var go = Instantiate(indicatorPrefab, locked.transform.position, Quaternion.identity);
            var indicator = go.GetComponent<PositionIndicator>();
            // A prefab without a PositionIndicator gives null, so that target gets no entry and is
            // tried again next frame.
            if (!indicator) { Destroy(go); return null; }

            var characterBody = locked.GetComponent<CharacterBody>();
            // The core transform is used when there is one, so the mark sits on the body's centre
            // instead of its root.
            indicator.targetTransform = characterBody && characterBody.coreTransform ? characterBody.coreTransform : locked.transform;

            Restyle(indicator);

            var marker = new Marker
            {
                indicator = indicator,
                sprites = go.GetComponentsInChildren<SpriteRenderer>(true),
                images = go.GetComponentsInChildren<Image>(true),
            };
            foreach (var sprite in marker.sprites) sprite.color = markColor;
            foreach (var image in marker.images) image.color = markColor;
            return marker;
        }

        void Remove(GameObject locked)
        {
            if (locked != null && markers.TryGetValue(locked, out var marker) && marker.indicator)
                Destroy(marker.indicator.gameObject);
            // The entry is dropped whether or not its indicator could be destroyed.
            markers.Remove(locked);
        }

        /// <summary>
        /// Indicators are separate objects, so they are destroyed here so they do not outlive this
        /// component.
        /// </summary>
        void OnDestroy()
        {
            foreach (var kv in markers)
                if (kv.Value.indicator) Destroy(kv.Value.indicator.gameObject);
            markers.Clear();
        }

        static void Restyle(PositionIndicator indicator)
        {
            var inside = indicator.insideViewObject;
            if (inside)
            {
                // the numeric range readout means nothing here
                foreach (var text in inside.GetComponentsInChildren<TMP_Text>(true)) text.enabled = false;

                foreach (var face in inside.GetComponentsInChildren<SpriteRenderer>(true)) face.sprite = Diamond(face.sprite);
                foreach (var image in inside.GetComponentsInChildren<Image>(true))
                {
                    image.sprite = Diamond(image.sprite);
                    // keep the diamond whole
                    image.preserveAspect = true;
                }
                inside.transform.localScale *= diamondScale;
            }
            // the off-screen arrow is scaled on its own
            var outside = indicator.outsideViewObject;
            // The identity check keeps a shared object from being scaled twice.
            if (outside && outside != inside) outside.transform.localScale *= arrowScale;
        }

        // a white diamond with an outline ring just inside its edge, built once
        static Sprite Diamond(Sprite replaced)
        {
            const int size = 64;
            // Example values: at the centre r is near 0, so fill is 1, ring is 0 and alpha is
            // 0.45; at r = 0.86 the ring is full and alpha is 1; at r = 1 fill is 0.
            if (!diamondTexture)
            {
                diamondTexture = new Texture2D(size, size, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp };
                diamondTexture.name = "texSageSenseMark";
                for (int y = 0; y < size; y++)
                    for (int x = 0; x < size; x++)
                    {
                        // L1 distance from the centre in [0, 2]; 1 is the diamond's edge
                        float r = Mathf.Abs((x + 0.5f) / size * 2f - 1f) + Mathf.Abs((y + 0.5f) / size * 2f - 1f);
                        float fill = Mathf.Clamp01((1f - r) * size * 0.5f);          // half a pixel of soft edge
                        float ring = Mathf.Clamp01(1f - Mathf.Abs(r - 0.86f) * 9f);  // an outline just inside it
                        diamondTexture.SetPixel(x, y, new Color(1f, 1f, 1f, fill * Mathf.Lerp(0.45f, 1f, ring)));
                    }
                diamondTexture.Apply();
            }

            // 100 pixels per unit unless the replaced sprite says otherwise, reused while it
            // still matches
            float ppu = replaced ? size / Mathf.Max(0.0001f, replaced.bounds.size.x) : 100f;
            if (!diamondSprite || !Mathf.Approximately(diamondSprite.pixelsPerUnit, ppu))
                diamondSprite = Sprite.Create(diamondTexture, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), ppu);
            return diamondSprite;
        }
    }
}
