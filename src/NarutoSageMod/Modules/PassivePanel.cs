/*
 * Builds and runs a per-character panel at the left end of the HUD buff row.
 * PassivePanelHud.Register maps a body name to a factory and, on its first call, hooks HUD.Awake
 * so each new HUD gets a PassivePanelHud component. That component follows the HUD's target body
 * and creates the matching PassivePanel under the buff row. It calls Build once, then each frame
 * shifts the row right to make room and calls Tick and Shade. Subclasses supply Size, Build and
 * Tick, and build their images, labels and bars with the helpers here from PNGs embedded in the
 * assembly.
 */
using System;
using System.Collections.Generic;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace NarutoSageMod.Modules
{
    /// <summary>
    /// PassivePanelHud.Make sets root and hud before calling Build, so Build and the helpers it
    /// calls can rely on both.
    /// </summary>
    public abstract class PassivePanel
    {
        public RectTransform root;
        public HUD hud;

        /// <summary>
        /// Used as the root's size and, plus an 8-unit gap, as the distance the buff row is pushed
        /// right.
        /// </summary>
        public abstract Vector2 Size { get; }

        public abstract void Build();

        public abstract void Tick(CharacterBody body, float dt);

        /// <summary>
        /// Returning false hides the panel and moves the buff row back to its base position.
        /// </summary>
        public virtual bool Shown(CharacterBody body) => true;

        public Image Picture(string art, Transform parent, Vector2 at, Vector2 size, Color color)
        {
            Image image = Box(art, parent, at, size).gameObject.AddComponent<Image>();
            image.sprite = Art(art);
            image.color = color;
            image.raycastTarget = false;
            return image;
        }

        /// <summary>
        /// Anchors to the parent's bottom-left corner with a centred pivot, so `at` is the box
        /// centre measured from that corner.
        /// </summary>
        public static RectTransform Box(string name, Transform parent, Vector2 at, Vector2 size)
        {
            RectTransform box = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
            box.SetParent(parent, false);
            box.anchorMin = box.anchorMax = new Vector2(0f, 0f);
            box.pivot = new Vector2(0.5f, 0.5f);
            box.sizeDelta = size;
            box.anchoredPosition = at;
            return box;
        }

        /// <summary>
        /// Each label gets a backing shade image made first and tracked at the same index, which
        /// Shade relies on.
        /// </summary>
        public TextMeshProUGUI Label(Transform parent, Vector2 at, float size, Color color, TextAlignmentOptions align)
        {
            bool left = align == TextAlignmentOptions.Left || align == TextAlignmentOptions.MidlineLeft;
            // For left-aligned text the shade is moved right by 0.9 of the font size so it sits
            // behind the text rather than centred on the start point.
            Image shade = Picture("glow", parent, at + new Vector2(left ? size * 0.9f : 0f, 0f), new Vector2(size * 2.6f, size * 1.7f), Color.clear);
            shades.Add(shade);
            RectTransform box = Box("Label", parent, at, new Vector2(120f, size * 1.6f));
            box.pivot = new Vector2(left ? 0f : 0.5f, 0.5f);
            box.anchoredPosition = at;
            TextMeshProUGUI text = box.gameObject.AddComponent<TextMeshProUGUI>();

            // Borrows the font and material from the buff icon prefab's text when the HUD has one;
            // otherwise TextMeshPro's default font stays.
            TextMeshProUGUI source = hud && hud.buffDisplay && hud.buffDisplay.buffIconPrefab ? hud.buffDisplay.buffIconPrefab.GetComponentInChildren<TextMeshProUGUI>(true) : null;
            if (source)
            {
                text.font = source!.font;
                text.fontSharedMaterial = source!.fontSharedMaterial;
            }
            text.fontSize = size;
            text.fontStyle = FontStyles.Bold;
            text.alignment = left ? TextAlignmentOptions.MidlineLeft : TextAlignmentOptions.Midline;
            text.color = color;
            text.raycastTarget = false;
            text.enableWordWrapping = false;
            text.text = "";
            labels.Add(text);
            return text;
        }
        /// <summary>
        /// Shows a dark shade only behind labels that currently have text; call it after Tick has
        /// written the label texts.
        /// </summary>
        public void Shade()
        {
            for (int i = 0; i < labels.Count && i < shades.Count; i++) shades[i].color = string.IsNullOrEmpty(labels[i].text) ? Color.clear : new Color(0.03f, 0.01f, 0.05f, 0.62f);
        }
        private readonly List<Image> shades = new List<Image>();
        private readonly List<TextMeshProUGUI> labels = new List<TextMeshProUGUI>();

        /// <summary>
        /// `leftMiddle` is the bar's left edge at mid-height, and `mark` is a fraction of the width
        /// (0.5 on a 100-wide bar draws the line at x = 50); zero or less means no mark.
        /// </summary>
        public Bar MakeBar(Transform parent, Vector2 leftMiddle, float width, float height, float mark)
        {
            Bar bar = new Bar();
            bar.root = Box("Bar", parent, leftMiddle + new Vector2(width / 2f, 0f), new Vector2(width, height));

            bar.back = Sliced(bar.root, new Vector2(width / 2f, height / 2f), new Vector2(width + 2f, height + 2f), new Color(0f, 0f, 0f, 0.72f));
            bar.clip = Box("Clip", bar.root, new Vector2(0f, height / 2f), new Vector2(width, height));
            // With a left pivot, narrowing the clip cuts the full-width fill from the right, and
            // RectMask2D hides the rest.
            bar.clip.pivot = new Vector2(0f, 0.5f);
            bar.clip.anchoredPosition = new Vector2(0f, height / 2f);
            bar.clip.gameObject.AddComponent<RectMask2D>();
            bar.fill = Sliced(bar.clip, new Vector2(width / 2f, height / 2f), new Vector2(width, height), Color.white);
            bar.width = width;

            if (mark > 0f)
            {
                RectTransform markBox = Box("Mark", bar.root, new Vector2(width * mark, height / 2f), new Vector2(1.2f, height + 2f));
                bar.mark = markBox.gameObject.AddComponent<Image>();
                bar.mark.color = new Color(1f, 1f, 1f, 0.45f);
                bar.mark.raycastTarget = false;
            }
            return bar;
        }

        private static Image Sliced(Transform parent, Vector2 at, Vector2 size, Color color)
        {
            Image image = Box("Slice", parent, at, size).gameObject.AddComponent<Image>();
            image.sprite = Art("bar");
            image.type = Image.Type.Sliced;
            // Scales the sliced border by the ratio of the sprite's pixel height to the bar
            // height, so the end caps shrink along with a thinner bar.
            if (image.sprite) image.pixelsPerUnitMultiplier = image.sprite.rect.height / Mathf.Max(1f, size.y);
            image.color = color;
            image.raycastTarget = false;
            return image;
        }

        public class Bar
        {
            public RectTransform root;
            public RectTransform clip;
            public Image back;
            public Image fill;
            public Image mark;
            public float width;

            /// <summary>
            /// The fill width is the clamped share times the width, e.g. share 0.4 on an 80-wide
            /// bar gives a 32-wide clip; alpha of zero or less hides the whole bar and leaves the
            /// rest unchanged.
            /// </summary>
            public void Set(float share, Color color, float alpha)
            {
                root.gameObject.SetActive(alpha > 0f);
                if (alpha <= 0f) return;
                clip.sizeDelta = new Vector2(width * Mathf.Clamp01(share), clip.sizeDelta.y);
                color.a *= alpha;
                fill!.color = color;
                back!.color = new Color(0f, 0f, 0f, 0.72f * alpha);
                if (mark) mark!.color = new Color(1f, 1f, 1f, 0.45f * alpha);
            }
        }

        /// <summary>
        /// Gives a scale of 1 when nothing is left, rising quadratically to 1.55 at the full
        /// duration; left 1 of 2 gives heat 0.5 and 1.1375.
        /// </summary>
        public static float Pop(float left, float duration)
        {
            float heat = Mathf.Clamp01(left / duration);
            return 1f + 0.55f * heat * heat;
        }

        /// <summary>
        /// Looks up the embedded resource "Hud.&lt;name&gt;.png", decodes it and caches the sprite
        /// per name.
        /// </summary>
        public static Sprite Art(string name)
        {
            if (arts.TryGetValue(name, out Sprite cached)) return cached;
            using (System.IO.Stream stream = typeof(PassivePanel).Assembly.GetManifestResourceStream("Hud." + name + ".png"))
            {
                if (stream != null)
                {
                    byte[] bytes = new byte[stream.Length];
                    int head = 0;
                    // Stream.Read may return fewer bytes than asked, so it loops until the buffer
                    // is full or the stream ends.
                    while (head < bytes.Length)
                    {
                        int took = stream.Read(bytes, head, bytes.Length - head);
                        if (took <= 0) break;
                        head += took;
                    }
                    // The 2x2 size is only a starting size; LoadImage resizes the texture to the
                    // PNG.
                    Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, true);
                    texture.wrapMode = TextureWrapMode.Clamp;
                    texture.filterMode = FilterMode.Trilinear;
                    texture.name = "Hud." + name;
                    if (ImageConversion.LoadImage(texture, bytes))
                    {
                        // Only the "bar" sprite gets left and right borders of half its height,
                        // which Sliced uses as end caps.
                        float edge = name == "bar" ? texture.height / 2f : 0f;
                        cached = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, new Vector4(edge, 0f, edge, 0f));
                        cached!.name = name;
                    }
                }
            }
            if (!cached) Log.Warning("[PassivePanel] no picture Hud." + name + ".png");
            // A missing picture is cached too, so the warning is logged once per name and later
            // calls return the same empty result.
            arts[name] = cached!;
            return cached!;
        }
        private static readonly Dictionary<string, Sprite> arts = new Dictionary<string, Sprite>();
    }

    public class PassivePanelHud : MonoBehaviour
    {
        /// <summary>
        /// A later call with the same body name replaces its factory; only the first call installs
        /// the HUD.Awake hook.
        /// </summary>
        public static void Register(string bodyName, Func<PassivePanel> make)
        {
            bool first = makers.Count == 0;
            makers[bodyName] = make;
            if (!first) return;
            // The original Awake runs first so buffDisplay exists before FindRow reads it.
            On.RoR2.UI.HUD.Awake += delegate (On.RoR2.UI.HUD.orig_Awake orig, HUD self)
            {
                orig(self);
                PassivePanelHud hud = self.gameObject.AddComponent<PassivePanelHud>();
                hud.hud = self;
                hud.FindRow();
            };
        }
        private static readonly Dictionary<string, Func<PassivePanel>> makers = new Dictionary<string, Func<PassivePanel>>();

        /// <summary>
        /// Name of an inactive child of the buff row whose x position records the row's unshifted
        /// x.
        /// </summary>
        private const string baseName = "QuaneniaPassiveBase";
        private const float gap = 8f;

        private HUD? hud;
        private RectTransform? row;
        private RectTransform? rowBase;
        private GameObject? lastTarget;
        private CharacterBody? body;
        private PassivePanel? panel;
        private bool moved;
        private bool failed;

        private void FindRow()
        {
            row = hud && hud!.buffDisplay ? hud!.buffDisplay.transform as RectTransform : null;
            if (!row) return;
            rowBase = row!.Find(baseName) as RectTransform;
            // The marker is created inactive and stores the row's x at creation; if it already
            // exists on this row it is reused, so the first recorded position remains the base.
            if (!rowBase)
            {
                GameObject mark = new GameObject(baseName, typeof(RectTransform));
                mark.SetActive(false);
                rowBase = (RectTransform)mark.transform;
                rowBase!.SetParent(row, false);
                rowBase.anchoredPosition = new Vector2(row!.anchoredPosition.x, 0f);
            }
        }

        private void Update()
        {
            // Changing the target drops the old panel and builds a new one only if the body's
            // catalog name has a registered factory and the row was found.
            GameObject target = hud ? hud!.targetBodyObject : null;
            if (target != lastTarget)
            {
                lastTarget = target;
                body = target ? target!.GetComponent<CharacterBody>() : null;
                Drop();
                string name = body && body!.bodyIndex != BodyIndex.None ? BodyCatalog.GetBodyName(body!.bodyIndex) : null;
                if (name != null && row && makers.TryGetValue(name, out Func<PassivePanel>? make)) Make(make);
            }

            // The panel shows only while it has a root, a body, no earlier exception and its own
            // Shown check passes.
            bool shown = panel != null && panel!.root && body && !failed && panel!.Shown(body!);
            if (panel != null && panel!.root && panel!.root.gameObject.activeSelf != shown) panel!.root.gameObject.SetActive(shown);
            if (!shown)
            {
                PutBack();
                return;
            }
            // With Size.x = 120, clear is 128: the panel sits at x = -128 inside the row and the
            // row moves to base + 128, so the panel fills the space the row left.
            float clear = panel!.Size.x + gap;
            panel!.root!.anchoredPosition = new Vector2(-clear, 0f);
            row!.anchoredPosition = new Vector2(rowBase!.anchoredPosition.x + clear, row!.anchoredPosition.y);
            moved = true;
            try
            {
                // Unscaled time keeps the panel animating when the game's time scale is slowed or
                // zero.
                panel!.Tick(body!, Time.unscaledDeltaTime);
                panel!.Shade();
            }
            catch (System.Exception e)
            {
                // The failure flag hides the panel from the next frame on; only Make clears it, so
                // it stays hidden until the target changes.
                failed = true;
                Log.Error("[PassivePanel] " + e);
            }
        }

        private void Make(Func<PassivePanel> make)
        {
            panel = make();
            RectTransform box = new GameObject("QuaneniaPassivePanel", typeof(RectTransform)).GetComponent<RectTransform>();
            box.SetParent(row, false);
            box.anchorMin = box.anchorMax = Vector2.zero;
            box.pivot = Vector2.zero;
            box.sizeDelta = panel!.Size;
            // First sibling puts the panel before the buff icons in the row's draw order.
            box.SetAsFirstSibling();
            panel!.root = box;
            panel!.hud = hud;
            failed = false;
            try { panel!.Build(); }
            catch (System.Exception e) { failed = true; Log.Error("[PassivePanel] " + e); }
        }

        private void Drop()
        {
            // Drop leaves the row where it is; the next Update finds no panel and calls PutBack.
            if (panel != null && panel!.root) Destroy(panel!.root.gameObject);
            panel = null;
        }

        private void PutBack()
        {
            // Does nothing unless Update has shifted the row since the last restore.
            if (!moved || !row || !rowBase) return;
            moved = false;
            row!.anchoredPosition = new Vector2(rowBase!.anchoredPosition.x, row!.anchoredPosition.y);
        }

        /// <summary>
        /// Puts the buff row back when this component is destroyed, so it is not left shifted.
        /// </summary>
        private void OnDestroy() => PutBack();
    }
}
