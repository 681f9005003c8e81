/*
 * Attaches a marks display to each game HUD by hooking HUD.Awake, which is why Init must run
 * before any HUD wakes. Each frame, Update follows whichever body the HUD targets. It shows the
 * marks only for the sage's body while FormController.Shown is false, building the UI once on
 * first need. Natural-energy buff stacks become full marks and the progress buff fills the next
 * one; newly gained marks flash and play a sound. One generated sprite and one corner buffer are
 * static and shared by every instance.
 */
using BepInEx;
using RoR2;
using UnityEngine;
using UnityEngine.UI;
using RoR2.UI;
using NarutoSageMod.Survivors.NarutoSage;
using NarutoSageMod.Modules;
using NarutoSageMod.Modules.Characters;
using NarutoSageMod.Forms;

namespace NarutoSageMod.Survivors.NarutoSage.Components
{
    // The sage's natural-energy marks sit just above the ability bar, in warm colors.
    public class SageEnergyHud : MonoBehaviour
    {
        const float markWidth = 22f;
        const float markHeight = 30f;
        const float gap = 9f;          // between marks
        const float flashDuration = 0.35f;

        static readonly Color lit = new Color(1.00f, 0.58f, 0.16f, 1f);      // gathered
        static readonly Color filling = new Color(1.00f, 0.72f, 0.35f, 0.75f);
        static readonly Color empty = new Color(0.08f, 0.05f, 0.03f, 0.55f); // background

        // Used when the skill icons are not available to sit above.
        static readonly Vector2 offset = new Vector2(0f, -78f);

        /// <summary>
        /// Created on the first Build and reused by every mark in every HUD; it is never rebuilt.
        /// </summary>
        static Sprite markSprite;

        HUD hud;
        RectTransform root;
        Image[] backs;
        Image[] fills;
        float[] flashes;
        GameObject lastTarget;
        CharacterBody targetBody;
        /// <summary>
        /// -1 means there is no baseline yet, so the first count read for a body is never treated
        /// as a gain.
        /// </summary>
        int lastCharges = -1;
        TMPro.TextMeshProUGUI senjutsuLabel;
        RectTransform[] overIcons;

        // Placement above the first and third skill icons.
        const float overIconsGap = 14f;
        const float overIconsScale = 2.2f;

        public static void Init()
        {
            On.RoR2.UI.HUD.Awake += HUD_Awake;
        }

        static BodyIndex sageBodyIndex = BodyIndex.None;

        // Only the sage's own body shows marks.
        public static bool IsSage(CharacterBody body)
        {
            // The body index is looked up lazily and cached once the survivor instance exists; the
            // None check on the next line keeps a body with no index from matching while the
            // lookup is still unresolved.
            if (sageBodyIndex == BodyIndex.None && CharacterBase<NarutoSageSurvivor>.instance != null)
                sageBodyIndex = BodyCatalog.FindBodyIndex(CharacterBase<NarutoSageSurvivor>.instance.bodyName);
            return body && body.bodyIndex != BodyIndex.None && body.bodyIndex == sageBodyIndex;
        }

        static void HUD_Awake(On.RoR2.UI.HUD.orig_Awake orig, HUD self)
        {
            orig(self);
            // The hud reference is set just after AddComponent, so Update guards against a null
            // hud.
            self.gameObject.AddComponent<SageEnergyHud>().hud = self;
        }

        void Update()
        {
            GameObject target = hud ? hud.targetBodyObject : null;
            if (target != lastTarget)
            {
                lastTarget = target;
                targetBody = target ? target.GetComponent<CharacterBody>() : null;
                lastCharges = -1;          // a fresh body's stack is not a gain to flash
            }

            // Hiding rather than destroying keeps the built marks for when the sage body is
            // targeted again.
            if (!IsSage(targetBody) || FormController.Shown(targetBody))
            {
                if (root) root.gameObject.SetActive(false);
                return;
            }

            // Build is attempted every frame until it succeeds, because it returns false while the
            // HUD has no main container yet.
            if (!root && !Build()) return;
            root.gameObject.SetActive(true);
            // Re-placed every frame so the marks follow the skill icons if the layout moves them.
            Place();

            int charges = targetBody.GetBuffCount(SageBuffs.naturalEnergyBuff);
            // The progress buff's stack count over 10 gives the fill of the next mark; for
            // example, 4 stacks fill it to 0.4.
            float progress = targetBody.GetBuffCount(SageBuffs.energyProgressBuff) / 10f;

            if (lastCharges >= 0 && charges > lastCharges)
            {
                // Flash the newly gained marks and play the charge sound for the new count.
                for (int i = lastCharges; i < charges && i < flashes.Length; i++)
                    flashes[i] = flashDuration;
                Util.PlaySound(SageSounds.chargeGained[Mathf.Clamp(charges - 1, 0, SageSounds.chargeGained.Length - 1)],
                    RoR2Application.instance.gameObject);
            }
            lastCharges = charges;

            if (senjutsuLabel)
            {
                int gathered = Senjutsu.Known(targetBody);
                // The text is empty at zero; a count at or above Senjutsu.syncedCap on a client
                // with no active server gets a trailing plus.
                senjutsuLabel.text = gathered <= 0 ? ""
                    : gathered >= Senjutsu.syncedCap && !UnityEngine.Networking.NetworkServer.active ? "\u00d7" + gathered + "+"
                    : "\u00d7" + gathered;
            }

            for (int i = 0; i < fills.Length; i++)
            {
                // Unscaled time lets a flash fade even while the game's time scale is zero.
                flashes[i] = Mathf.Max(0f, flashes[i] - Time.unscaledDeltaTime);
                // The flash fraction runs from 1 down to 0. At 1 a lit mark is pure white and
                // scaled to 1.35, easing back to the lit color at normal size.
                float flash = flashes[i] / flashDuration;

                if (i < charges)
                {
                    fills[i].fillAmount = 1f;
                    fills[i].color = Color.Lerp(lit, Color.white, flash);
                    fills[i].rectTransform.localScale = Vector3.one * (1f + 0.35f * flash);
                }
                else if (i == charges)
                {
                    fills[i].fillAmount = progress;
                    fills[i].color = filling;
                    fills[i].rectTransform.localScale = Vector3.one;
                }
                else
                {
                    fills[i].fillAmount = 0f;
                    fills[i].rectTransform.localScale = Vector3.one;
                }
            }
        }

        bool Build()
        {
            // A false result leaves root null, so Update retries on a later frame.
            if (!hud || !hud.mainContainer) return false;

            if (!markSprite) markSprite = MakeMarkSprite();

            var go = new GameObject("SageEnergyHud", typeof(RectTransform));
            root = go.GetComponent<RectTransform>();

            // Sit in the skill icons' holder when it exists, otherwise in the main container.
            var icons = hud.skillIcons;
            // The holder is the parent of the second icon, and the first and third icons are the
            // ones the marks centre between.
            if (icons != null && icons.Length >= 3 && icons[0] && icons[1] && icons[2]
                && icons[1].transform.parent is RectTransform holder)
            {
                overIcons = new[] { icons[0].transform as RectTransform, icons[2].transform as RectTransform };
                root.SetParent(holder, false);
                go.AddComponent<LayoutElement>().ignoreLayout = true;   // kept out of the holder's layout
                root.anchorMin = root.anchorMax = new Vector2(0.5f, 0.5f);
                root.pivot = new Vector2(0.5f, 0f);                     // marks grow upward, over the icons
                Place();                                                // per-frame from here on
            }
            else
            {
                root.SetParent(hud.mainContainer.transform, false);
                root.anchorMin = root.anchorMax = new Vector2(0.5f, 0.5f);
                root.pivot = new Vector2(0.5f, 0.5f);
                root.anchoredPosition = offset;
            }
            // The width fits every mark plus the gaps between them; with three marks it is 3×22 +
            // 2×9 = 84.
            root.sizeDelta = new Vector2(markWidth * SageStaticValues.maxCharges + gap * (SageStaticValues.maxCharges - 1), markHeight);

            backs = new Image[SageStaticValues.maxCharges];
            fills = new Image[SageStaticValues.maxCharges];
            flashes = new float[SageStaticValues.maxCharges];
            // This is the centre of the leftmost mark. With the width of 84 it is -42 + 11 = -31,
            // giving centres at -31, 0 and 31.
            float left = -root.sizeDelta.x / 2f + markWidth / 2f;
            for (int i = 0; i < SageStaticValues.maxCharges; i++)
            {
                float x = left + i * (markWidth + gap);
                backs[i] = Mark(root, "Back" + i, x, empty, fill: false);
                // Each fill image is created after its back image at the same position, so it
                // draws on top of it.
                fills[i] = Mark(root, "Fill" + i, x, lit, fill: true);
            }

            // Senjutsu in hand: a small ×N above the marks, read from Senjutsu.Known.
            var source = hud.GetComponentInChildren<TMPro.TextMeshProUGUI>(true);
            var labelGo = new GameObject("SageSenjutsuLabel", typeof(RectTransform));
            var label = labelGo.GetComponent<RectTransform>();
            label.SetParent(root, false);
            label.anchorMin = label.anchorMax = new Vector2(0.5f, 1f);
            label.pivot = new Vector2(0.5f, 0f);
            // Anchored to the top centre of root with a bottom pivot, the label sits 3 units above
            // the marks.
            label.anchoredPosition = new Vector2(0f, 3f);
            label.sizeDelta = new Vector2(120f, 24f);
            senjutsuLabel = labelGo.AddComponent<TMPro.TextMeshProUGUI>();
            if (source) senjutsuLabel.font = source.font;
            senjutsuLabel.fontSize = 22;
            senjutsuLabel.fontStyle = TMPro.FontStyles.Bold;
            senjutsuLabel.alignment = TMPro.TextAlignmentOptions.Midline;
            senjutsuLabel.color = lit;
            senjutsuLabel.raycastTarget = false;
            senjutsuLabel.enableWordWrapping = false;
            return true;
        }

        // Centres the marks above the top edges of the first and third skill icons.
        void Place()
        {
            // In the fallback layout overIcons is null, so the fixed offset set in Build stays in
            // place.
            if (overIcons == null || !overIcons[0] || !overIcons[1]
                || !(root.parent as RectTransform)) return;
            var holder = root.parent as RectTransform;

            // World-space spot first, then into the holder.
            Vector3 world = Vector3.zero;
            foreach (var icon in overIcons)
            {
                icon.GetWorldCorners(corners);
                // Corners 1 and 2 are the top-left and top-right corners. Summing both icons'
                // pairs times 0.25 gives the average of their two top-edge midpoints.
                world += (corners[1] + corners[2]) * 0.25f;   // centre of the icon's upper edge
            }
            var local = holder.InverseTransformPoint(world);
            // With root's bottom pivot, the marks' lower edge sits 14 holder units above that
            // point.
            root.localPosition = new Vector3(local.x, local.y + overIconsGap, local.z);
            root.localRotation = Quaternion.identity;
            // The scale multiplies every mark, so a 22×30 mark covers 48.4×66 holder units.
            root.localScale = Vector3.one * overIconsScale;
        }

        /// <summary>
        /// A shared buffer that GetWorldCorners overwrites on each call, so Place allocates no
        /// array.
        /// </summary>
        static readonly Vector3[] corners = new Vector3[4];

        static Image Mark(RectTransform parent, string name, float x, Color color, bool fill)
        {
            var go = new GameObject(name, typeof(RectTransform));
            var rt = go.GetComponent<RectTransform>();
            rt.SetParent(parent, false);
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = new Vector2(x, 0f);
            // The 22×30 size has the same aspect as the 44×60 sprite texture, so the teardrop is
            // not stretched.
            rt.sizeDelta = new Vector2(markWidth, markHeight);

            var image = go.AddComponent<Image>();
            image.sprite = markSprite;
            image.color = color;
            image.raycastTarget = false;

            if (fill)
            {
                // A vertical fill from the bottom lets fillAmount raise the color from the base of
                // the mark.
                image.type = Image.Type.Filled;
                image.fillMethod = Image.FillMethod.Vertical;   // bottom to top
                image.fillOrigin = (int)Image.OriginVertical.Bottom;
                image.fillAmount = 0f;
            }
            return image;
        }

        // White teardrop shape: the image color tints it, so the art must stay white.
        static Sprite MakeMarkSprite()
        {
            const int w = 44, h = 60;
            var tex = new Texture2D(w, h, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
            };

            var pixels = new Color32[w * h];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    // u runs from -1 at the left edge to 1 at the right, measured at pixel
                    // centres.
                    float u = ((x + 0.5f) / w) * 2f - 1f;
                    float v = (y + 0.5f) / h;   // 0 at the bottom

                    // Half-width: rounds out from the bottom, then tapers to a point at the top.
                    float halfWidth;
                    if (v < 0.42f)
                    {
                        // Below v = 0.42 the outline is a quarter ellipse: the half-width is 0 at
                        // the bottom and 1 at v = 0.42.
                        halfWidth = Mathf.Sqrt(Mathf.Max(0f, 1f - Mathf.Pow((v - 0.42f) / 0.42f, 2f)));
                    }
                    else
                    {
                        // Above that height the half-width shrinks from 1 to 0 at the top; the
                        // power of 1.3 makes the taper curve inward.
                        halfWidth = Mathf.Pow(1f - (v - 0.42f) / 0.58f, 1.3f);
                    }

                    float alpha = halfWidth - Mathf.Abs(u);
                    // One pixel spans 2/44 of u, so multiplying by w/2 = 22 makes alpha ramp from
                    // 0 to 255 over about one pixel at the edge.
                    byte a = (byte)(255f * Mathf.Clamp01(alpha * w * 0.5f));   // slightly soft edges
                    pixels[y * w + x] = new Color32(255, 255, 255, a);
                }
            }
            tex.SetPixels32(pixels);
            tex.Apply();

            // With a centred pivot, the Image's sizeDelta and not pixelsPerUnit sets the mark's
            // drawn size.
            return Sprite.Create(tex, new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f), pixelsPerUnit: 100f);
        }
    }
}
