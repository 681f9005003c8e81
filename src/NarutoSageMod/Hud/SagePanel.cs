using BepInEx;
using NarutoSageMod.Forms;
using NarutoSageMod.Modules;
using NarutoSageMod.Survivors.NarutoSage;
using NarutoSageMod.Survivors.NarutoSage.Components;
using RoR2;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace NarutoSageMod.Hud
{
    /// <summary>
    /// Relay charge and gathered natural energy: a 46px sage disc with an orange relay arc and a
    /// clone icon, and a frame holding the three ten-segment energy cells, with a × count.
    /// The clone sits dimmed until the relay is full, so a glance says whether it is ready.
    /// </summary>
    public class SagePanel : PassivePanel
    {
        /// <summary>
        /// The cell width is derived from frameW, pad and gap, so changing any of them resizes the
        /// cells with no other edit.
        /// </summary>
        private const float disc = 46f, y = 26f, frameX = 52f, frameW = 156f, frameH = 22f, pad = 4f, gap = 3f;
        /// <summary>a gain of more than one also flashes the disc, so the moment it arrives has weight.</summary>
        private const float popTime = 0.25f, flashTime = 0.5f;
        private static readonly Color orange = new Color(1f, 0.7f, 0.28f), dimOrange = new Color(0.62f, 0.36f, 0.1f);
        /// <summary>
        /// The frame ends at 52 + 156 = 208, and the extra 44 leaves room for the × count placed at
        /// 214.
        /// </summary>
        public override Vector2 Size => new Vector2(frameX + frameW + 44, 52);

        /// <summary>
        /// The panel is hidden whenever the form is shown on this client, including a locally
        /// predicted show before the server confirms it.
        /// </summary>
        public override bool Shown(CharacterBody body) => !FormController.Shown(body);

        private Image ring, clone;
        private Image readyGlow, discFlash;
        private Image[] cells, cellFlash;
        private float[] pops;
        /// <summary>
        /// -1 marks the first tick, so the starting counts are taken as they are, with no pop,
        /// flash or sound.
        /// </summary>
        private int lastCharges = -1;
        private TextMeshProUGUI points;
        private int lastPoints = -1;
        private bool wasReady;
        private float flash;
        /// <summary>the relay ring catches up over its own time instead of snapping, so its fill reads</summary>
        private float relayShown = -1;

        public override void Build()
        {
            var discCenter = new Vector2(23, y);
            // behind the dark backing disc, so only the ring's own colour shows at the edge
            readyGlow = Picture("glow", root, discCenter, new Vector2(disc * 1.5f, disc * 1.5f), Color.clear);
            discFlash = Picture("glow", root, discCenter, new Vector2(disc * 1.9f, disc * 1.9f), Color.clear);
            Picture("sg_disc", root, discCenter, new Vector2(disc, disc), Color.white);
            ring = Picture("sg_ring", root, discCenter, new Vector2(disc, disc), dimOrange);
            ring.type = Image.Type.Filled;
            ring.fillMethod = Image.FillMethod.Radial360;
            ring.fillOrigin = (int)Image.Origin360.Top;
            ring.fillClockwise = true;
            clone = Picture("sg_clone", root, discCenter, new Vector2(disc * 0.64f, disc * 0.64f), Color.white);

            Picture("sg_frame", root, new Vector2(frameX + frameW / 2, y), new Vector2(frameW, frameH), Color.white);
            int n = 3;
            cells = new Image[n];
            cellFlash = new Image[n];
            pops = new float[n];
            // Three cells share the frame less padding and gaps: (156 - 8 - 6) / 3 ≈ 47.3px each.
            float w = (frameW - pad * 2 - gap * (n - 1)) / n;
            for (int i = 0; i < n; i++)
            {
                var center = new Vector2(frameX + pad + i * (w + gap) + w / 2, y);
                cells[i] = Picture("sg_cell", root, center, new Vector2(w, 14), Color.white);
                cells[i].type = Image.Type.Filled;
                cells[i].fillMethod = Image.FillMethod.Horizontal;
                cells[i].fillOrigin = (int)Image.OriginHorizontal.Left;
                cells[i].fillAmount = 0;
                // the add brightens and overshoots its own cell over a beat, so it reads as the
                // named orange fill landing rather than a state flipping
                cellFlash[i] = Picture("glow", root, center, new Vector2(w * 1.3f, 42), Color.clear);
            }
            points = Label(root, new Vector2(214, y + 1), 21, new Color(1f, 0.8f, 0.5f), TextAlignmentOptions.MidlineLeft);
        }

        public override void Tick(CharacterBody body, float dt)
        {
            // relay over ten; ready until the sage spends it, which clears the buff outright
            float relayTo = body.GetBuffCount(SageBuffs.relayProgressBuff) / 10f;
            // climbs step by step, but drops at once when the relay is spent
            relayShown = relayShown < 0 || relayTo < relayShown ? relayTo : Mathf.MoveTowards(relayShown, relayTo, 0.6f * dt);
            // Ready reads the buff, not the eased value, so the ring fills completely the moment
            // the relay is full, even mid-climb.
            bool ready = relayTo >= 1;
            // lastCharges is still -1 on the first tick, so a relay that is already full when the
            // panel starts does not flash.
            if (ready && !wasReady && lastCharges >= 0) flash = flashTime;
            wasReady = ready;
            ring.fillAmount = ready ? 1 : relayShown;
            ring.color = ready ? orange : dimOrange;
            clone.color = ready ? new Color(1f, 0.82f, 0.56f) : new Color(0.42f, 0.29f, 0.2f);
            // alpha follows the pulse instead of a fixed tint, so the same colour pumps up and down
            float readyPulse = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 3f);
            // Alpha swings between 0.22 and 0.40 about every 2.1s, and unscaled time keeps it
            // pulsing while the game is paused.
            readyGlow.color = new Color(1f, 0.6f, 0.2f, ready ? 0.22f + 0.18f * readyPulse : 0);
            // whole charges fill their cells; the next cell fills by its progress over ten
            int natural = body.GetBuffCount(SageBuffs.naturalEnergyBuff);
            int partial = body.GetBuffCount(SageBuffs.energyProgressBuff);
            if (lastCharges >= 0 && natural > lastCharges)
            {
                // Only the newly gained cells pop, and charges past the third cell pop nothing.
                for (int i = lastCharges; i < natural && i < cells.Length; i++) pops[i] = popTime;
                if (natural - lastCharges > 1) flash = flashTime;
                // one cue per gain, picked by the new charge count
                Util.PlaySound(SageSounds.chargeGained[Mathf.Clamp(natural - 1, 0, SageSounds.chargeGained.Length - 1)], RoR2Application.instance.gameObject);
            }
            lastCharges = natural;
            for (int i = 0; i < cells.Length; i++)
            {
                // For example, two charges with progress 4 give fills of 1, 1 and 0.4. At three
                // charges every cell is full and progress is not shown.
                cells[i].fillAmount = i < natural ? 1 : i == natural ? partial / 10f : 0;
                cells[i].color = new Color(1, 1, 1, i < natural ? 1 : 0.7f);
                pops[i] = Mathf.Max(0, pops[i] - dt);
                // p runs from 1 to 0 over 0.25s, so a new cell starts 6% wider and 25% taller and
                // settles back while its glow fades with p².
                float p = pops[i] / popTime;
                cells[i].rectTransform.localScale = new Vector3(1 + 0.06f * p, 1 + 0.25f * p, 1);
                cellFlash[i].color = new Color(1f, 0.85f, 0.5f, 0.8f * p * p);
            }
            flash = Mathf.Max(0, flash - dt);
            float flashLeft = flash / flashTime;
            // The flash is squared so it fades fast at first: halfway through, its alpha is 0.9 ×
            // 0.25.
            discFlash.color = new Color(1f, 0.8f, 0.45f, 0.9f * flashLeft * flashLeft);

            int pts = Senjutsu.Known(body);
            // The text is rebuilt only when the count changes, not every frame.
            if (pts != lastPoints)
            {
                lastPoints = pts;
                // on a client the known count stops at 255, so from there it says so with a "+"
                points.text = pts <= 0 ? "" : pts >= Senjutsu.syncedCap && !NetworkServer.active ? "×" + pts + "+" : "×" + pts;
            }
        }
    }
}
