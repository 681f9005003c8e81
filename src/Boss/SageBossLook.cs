/*
 * Keeps the boss's appearance in line with its Six Tails state and floats one glowing mark per
 * remaining charge above its head. Each frame, Update calls Refresh, which combines the flag from
 * SageBoss.IsSixTails with the timed overrides set by ShowNow. Show then swaps renderers, scale,
 * tail physics and aura, but only when the wanted state changes. ShowNow lets a peer force the
 * look on or off for headStart seconds, whatever the flag says; after that the flag alone decides.
 * Start caches the model, animator, base scale and head and creates the marks; if no model is
 * found, the look is never changed.
 */
using NarutoSageMod.Survivors.NarutoSage.SixTails;
using RoR2;
using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage.Boss {
    // Toggles the Six Tails look on the Sage body: which renderers show, the body scale,
    // the aura, and the animator's SixTails float.
    public class SageBossLook : MonoBehaviour {
        /// <summary>
        /// Length in seconds of a ShowNow override.
        /// </summary>
        const float headStart = 1.5f;
        static readonly string[] sixRenderers = { "SixTailsBody", "SixTailsEyes", "SixTailsSkull", "SixTailsStripes" };
        static readonly string[] sageRenderers = { "NarutoSageBody", "NarutoSageMantle", "NarutoSageEyes" };
        CharacterBody body;
        Transform model;
        Transform head;
        Animator animator;
        Vector3 modelScale;
        bool shown;
        GameObject aura;
        /// <summary>
        /// Override deadlines as Time.time values; -1 means no override is active.
        /// </summary>
        float showUntil = -1f;
        float hideUntil = -1f;
        // One mark per remaining charge.
        readonly Transform[] marks = new Transform[SageBossValues.maxCharges];
        readonly Material[] markMaterials = new Material[SageBossValues.maxCharges];
        readonly float[] lit = new float[SageBossValues.maxCharges];

        public static bool Shown(GameObject bodyObject) {
            SageBossLook look = bodyObject ? bodyObject.GetComponent<SageBossLook>() : null;
            return look && look.shown;
        }

        public static void ShowNow(GameObject bodyObject, bool on) {
            SageBossLook look = bodyObject ? bodyObject.GetComponent<SageBossLook>() : null;
            if (!look) {
                return;
            }
            if (on) {
                // Setting one window clears the other, so only the latest ShowNow call counts.
                look.showUntil = Time.time + headStart;
                look.hideUntil = -1f;
            } else {
                look.hideUntil = Time.time + headStart;
                look.showUntil = -1f;
            }
            look.Refresh();
        }

        void Start() {
            body = GetComponent<CharacterBody>();
            model = body && body.modelLocator ? body.modelLocator.modelTransform : null;
            if (!model) {
                return;
            }
            animator = model.GetComponent<Animator>();
            // Base scale captured once; Show scales from it, so toggling repeatedly does not
            // compound the factor.
            modelScale = model.localScale;
            ChildLocator children = model.GetComponent<ChildLocator>();
            head = children ? children.FindChild("Head") : null;
            for (int i = 0; i < marks.Length; i++) {
                markMaterials[i] = BossVfx.Shell(BossVfx.orange * 1.2f, new Color(1f, 0.75f, 0.2f) * 1.3f, 0.9f, 1f, true);
                if (markMaterials[i]) {
                    // A mark object is created only when its material was created, so Marks can
                    // use markMaterials[i] whenever marks[i] exists.
                    GameObject mark = BossVfx.MeshObject("EnergyMark", null, BossVfx.sphereMesh, markMaterials[i]);
                    mark.transform.localScale = new Vector3(0.55f, 0.9f, 0.55f);
                    marks[i] = mark.transform;
                }
            }
        }

        void Update() {
            Refresh();
            if (animator) {
                animator.SetFloat("SixTails", shown ? 1f : 0f);
            }
            Marks();
        }

        // A mark is lit for each remaining charge while the body is alive and the Six Tails look is off.
        void Marks() {
            int quota = SageBoss.Charges(body);
            bool alive = body && body.healthComponent && body.healthComponent.alive;
            Vector3 anchor = head ? head.position : body ? body.corePosition + Vector3.up * 2f : transform.position;
            Vector3 across = body && body.characterDirection ? Vector3.Cross(Vector3.up, body.characterDirection.forward).normalized : Vector3.right;
            for (int i = 0; i < marks.Length; i++) {
                if (!marks[i]) {
                    continue;
                }
                bool want = alive && !shown && i < quota;
                // Fades at 4 units per second, so a mark takes 0.25 s to light fully or go dark.
                lit[i] = Mathf.MoveTowards(lit[i], want ? 1f : 0f, Time.deltaTime * 4f);
                marks[i].gameObject.SetActive(lit[i] > 0.01f);
                float bob = Mathf.Sin(Time.time * 3f + i * 1.7f) * 0.15f;
                // The offset across the body is (i − 1) × 1.3, so index 1 sits in the centre,
                // raised 0.35, with its neighbours 1.3 units to either side.
                marks[i].position = anchor + Vector3.up * (2.2f + bob + (i == 1 ? 0.35f : 0f)) + across * ((i - 1) * 1.3f);
                marks[i].localScale = new Vector3(0.55f, 0.9f, 0.55f) * Mathf.Lerp(0.3f, 1f, lit[i]);
                markMaterials[i].SetFloat("_Intensity", lit[i]);
            }
        }

        void Refresh() {
            if (!body || !model) {
                return;
            }
            bool six = SageBoss.IsSixTails(body);
            // While the flag is set, any show window is dropped but a hide window stays; the
            // reverse holds while it is clear.
            if (six) {
                showUntil = -1f;
            } else {
                hideUntil = -1f;
            }
            // For example, ShowNow(false) at Time.time 10 hides the look until 11.5 even if the
            // flag is still set; after that the flag shows it again.
            bool wantShown = (six || Time.time < showUntil) && !(Time.time < hideUntil);
            if (wantShown != shown) {
                Show(wantShown);
            }
        }

        void Show(bool on) {
            shown = on;
            ChildLocator children = model.GetComponent<ChildLocator>();
            if (children) {
                foreach (string name in sixRenderers) {
                    SetActive(children, name, on);
                }
                foreach (string name in sageRenderers) {
                    SetActive(children, name, !on);
                }
            }
            // Six Tails draws at 1.3 times the base scale.
            model.localScale = on ? modelScale * 1.3f : modelScale;
            TailPhysics.SetEnabled(model, on);
            if (on && !aura && SixTailsContent.auraPrefab) {
                Transform chest = children ? children.FindChild("Chest") : null;
                // The aura attaches to the Chest child if one is found, otherwise to the body's
                // own transform.
                aura = Object.Instantiate(SixTailsContent.auraPrefab, chest ? chest : transform);
                aura.transform.localPosition = Vector3.zero;
                aura.transform.localRotation = Quaternion.identity;
            } else if (!on && aura) {
                foreach (ParticleSystem ps in aura.GetComponentsInChildren<ParticleSystem>()) {
                    ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                }
                Destroy(aura, 1f);
                aura = null;
            }
        }

        static void SetActive(ChildLocator children, string name, bool active) {
            Transform t = children.FindChild(name);
            if (t) {
                t.gameObject.SetActive(active);
            }
        }

        /// <summary>
        /// Destroys the aura, the mark objects and the material instances created in Start.
        /// </summary>
        void OnDestroy() {
            if (aura) {
                Destroy(aura);
            }
            for (int i = 0; i < marks.Length; i++) {
                if (marks[i]) {
                    Destroy(marks[i].gameObject);
                }
                if (markMaterials[i]) {
                    Destroy(markMaterials[i]);
                }
            }
        }
    }
}
