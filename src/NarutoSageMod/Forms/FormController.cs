using BepInEx.Configuration;
using EntityStates;
using KizunaMod;
using NarutoSageMod.Modules;
using System;
using System.Collections.Generic;
using System.Linq;
using HG;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using Action = System.Action;
using UnityEngine.EventSystems;
using UnityEngine.Networking;

namespace NarutoSageMod.Forms
{
    /// <summary>
    /// One transformation mode. Everything body-specific lives in the <see cref="FormDefinition"/>,
    /// so a new sage is a new entry in the catalog, not a new mod.
    /// </summary>
    public class FormDefinition
    {
        public string bodyName;
        public BuffDef formBuff, gaugeBuff;
        public ConfigEntry<KeyboardShortcut> key;

        public SkillDef primary, secondary, utility, special;

        public Func<CharacterBody, string[]> skinRenderers;
        public string animatorParameter;
        /// <summary>
        /// With these defaults a full gauge holds the form for 100 / 5 = 20s, and one entered at
        /// the threshold of 25 lasts 5s.
        /// </summary>
        public float gaugeMax = 100, enterThreshold = 25, drainPerSecond = 5, power = 1;

        /// <summary>
        /// These start empty rather than null, so Show can loop over them without a check.
        /// </summary>
        public string[] formRenderers = new string[0], normalRenderers = new string[0];
        public float modelScale = 1;
        /// <summary>zero keeps the body's own camera while in the form</summary>
        public Vector3 cameraPosition;
        public float cameraPivotOffset = 1.37f;

        public GameObject auraPrefab;
        public string auraChild = "Chest";

        public string nameToken, descriptionToken;
        public Sprite icon;
        public Color color = Color.red;

        /// <summary>a null state means the form cannot be entered or left through a request</summary>
        public Func<EntityState> enterState, exitState;
        public Action<CharacterBody> onServerEnter, onServerExit;
        /// <summary>fraction of the gauge left when the form ends while the sage is alive</summary>
        public Action<CharacterBody, float> onServerLeftover;
        public Action<CharacterBody, Transform, bool> onVisuals;

        public float PowerOf(CharacterBody body) => power;
    }

    /// <summary>
    /// The server-side charge tank. Keeping it on the master is what makes the charge survive the body
    /// it happens to be riding, so the same tank is waiting on the next body.
    /// </summary>
    public class FormGauge : MonoBehaviour
    {
        public float value;

        public static FormGauge Of(CharacterBody body)
        {
            // This is null on clients because the tank exists only on the server, so Add does
            // nothing there and Spend always fails.
            var master = body && NetworkServer.active ? body.master : null;
            if (!master) return null;
            var gauge = master.GetComponent<FormGauge>();
            // The tank is created on first use, so a master that has never been fed starts at
            // zero.
            if (!gauge) gauge = master.gameObject.AddComponent<FormGauge>();
            return gauge;
        }

        /// <summary>Other mods feed the gauge through here rather than touching the buff, so the cap and
        /// the form-suppresses-generation rule are decided in one place. A positive amount is scaled by
        /// FormMastery.FillScale.</summary>
        public static void Add(CharacterBody body, float amount)
        {
            var gauge = Of(body);
            var d = FormController.DefinitionOf(body);
            // Without a tank or a registered form, or with a zero amount, nothing changes.
            if (!gauge || d == null || amount == 0) return;
            if (amount > 0)
            {
                // Gains are dropped entirely while the form is up, but drains still apply.
                if (d.formBuff && body.HasBuff(d.formBuff)) return;
                amount *= FormMastery.FillScale(body);
            }
            // The value is held within 0..gaugeMax, so 95 + 10 on a 100 gauge stops at 100.
            gauge.value = Mathf.Clamp(gauge.value + amount, 0, d.gaugeMax);
        }

        /// <summary>True only if the gauge could pay; asymmetric enough that a bool reads best at call sites.</summary>
        public static bool Spend(CharacterBody body, float amount)
        {
            var gauge = Of(body);
            // A tank that cannot cover the whole amount is left untouched, and nothing is taken
            // partially.
            if (!gauge || gauge.value < amount) return false;
            gauge.value -= amount;
            return true;
        }
    }

    /// <summary>
    /// Drives a body's transformation: a key press asks for it, the server grants it as a buff and
    /// drains the gauge, and every client swaps renderers, skills, camera and aura to match.
    /// </summary>
    public class FormController : MonoBehaviour
    {
        static readonly Dictionary<string, FormDefinition> definitions = new Dictionary<string, FormDefinition>();

        /// <summary>
        /// Every kit's form summary, written once from the definition since the form changes all
        /// four skills together. Registered per body, so each kit lists its own form.
        /// </summary>
        public static void Register(FormDefinition definition)
        {
            // A later definition for the same body name replaces the earlier one.
            definitions[definition.bodyName] = definition;
            KizunaSkillList.Register(definition.bodyName, () => LobbyRows(definition));
        }

        static IEnumerable<KizunaSkillList.Row> LobbyRows(FormDefinition definition)
        {
            // The key is read when the rows are enumerated, not at registration, so a rebound key
            // shows its current binding. With no key entry the label falls back to X.
            var key = (definition.key != null ? definition.key.Value.MainKey.ToString() : "X");
            yield return KizunaSkillList.Key(definition.icon, definition.nameToken, definition.descriptionToken, definition.color, Config.KeyLabel(key, true));

            var skills = new[] { definition.primary, definition.secondary, definition.utility, definition.special };
            for (int i = 0; i < skills.Length; i++)
            {
                var skill = skills[i];
                // Slots the form leaves alone are not listed.
                if (!skill) continue;
                yield return KizunaSkillList.Skill(skill, definition.color);
            }
        }

        public static FormDefinition DefinitionOf(CharacterBody body)
        {
            // A body without a catalog index, or whose name was never registered, has no form.
            if (!body || body.bodyIndex == BodyIndex.None) return null;
            var bodyName = BodyCatalog.GetBodyName(body.bodyIndex);
            return bodyName != null && definitions.TryGetValue(bodyName, out var d) ? d : null;
        }

        public static bool Shown(CharacterBody body)
        {
            var controller = body ? body.GetComponent<FormController>() : null;
            return controller && controller.shown;
        }

        /// <summary>True when a press may summon the form: alive, unformed, and the gauge is over the line.</summary>
        public static bool CanEnter(CharacterBody body)
        {
            var d = DefinitionOf(body);
            // This reads the mirrored whole-number buff count, not the server tank, so clients can
            // ask it too. A tank at 24.9 still reads 24 and cannot enter at 25.
            return d != null && body.healthComponent && body.healthComponent.alive
                && !body.HasBuff(d.formBuff) && !Shown(body)
                && body.GetBuffCount(d.gaugeBuff) >= d.enterThreshold;
        }

        /// <summary>
        /// Asks for the form: an interrupt state on the body machine, which arrives with ordinary
        /// state serialisation.
        /// </summary>
        public static void RequestEnter(CharacterBody body)
        {
            var d = DefinitionOf(body);
            var machine = EntityStateMachine.FindByCustomName(body.gameObject, "Body");
            if (d == null || d.enterState == null || !machine) return;
            // Entry asks at PrioritySkill and exit only at Skill, so entry can cut into states an
            // exit request cannot. Each request builds a fresh state from the factory.
            machine.SetInterruptState(d.enterState(), InterruptPriority.PrioritySkill);
        }

        public static void RequestExit(CharacterBody body)
        {
            var d = DefinitionOf(body);
            var machine = EntityStateMachine.FindByCustomName(body.gameObject, "Body");
            if (d == null || d.exitState == null || !machine) return;
            machine.SetInterruptState(d.exitState(), InterruptPriority.Skill);
        }

        /// <summary>
        /// How long the form must be up before a press can end it, and how long a local show or hide
        /// holds before the server's buff has to confirm it.
        /// </summary>
        static readonly float minimumFormAge = 0.6f, pendingTime = 1.5f;
        /// <summary>
        /// This is the time in seconds the camera takes to move into and out of the form view.
        /// </summary>
        const float cameraBlend = 0.5f;

        /// <summary>Shows or hides the form at once on this client, ahead of the server's buff.</summary>
        public static void ShowNow(GameObject bodyObject, bool on = true)
        {
            var controller = bodyObject ? bodyObject.GetComponent<FormController>() : null;
            if (!controller) return;
            // an entry key arrives fractions late because it is written over the network, so let go
            // would win that race and the form would never be seen to start; an exit key arrives
            // fractions late too, so a quick second tap would re-show a form already going away and
            // stall leaving it for the rest of the window
            if (on) { controller.pendingUntil = Time.time + pendingTime; controller.leavingUntil = -1; }
            else { controller.leavingUntil = Time.time + pendingTime; controller.pendingUntil = -1; }
            // The change is applied straight away instead of waiting for the next Update.
            controller.Refresh();
        }

        public static void ServerEnter(CharacterBody body)
        {
            var d = DefinitionOf(body);
            // A body already in the form gets no second stack and no second enter callback. The
            // gauge is not checked here.
            if (!NetworkServer.active || d == null || body.HasBuff(d.formBuff)) return;
            body.AddBuff(d.formBuff);
            d.onServerEnter?.Invoke(body);
        }

        public static void ServerExit(CharacterBody body)
        {
            var d = DefinitionOf(body);
            // Only a body holding the buff is taken out, so repeated exits run the exit callback
            // once.
            if (!NetworkServer.active || d == null || !body.HasBuff(d.formBuff)) return;

            body.RemoveBuff(d.formBuff);
            d.onServerExit?.Invoke(body);

            // Hand the charge that was never spent to the definition. Only while the sage is still
            // there to take it; crediting a corpse is just churn.
            var gauge = FormGauge.Of(body);
            // The 0.01 ignores float dust left by the drain. A dead sage's tank is not emptied, so
            // its charge stays on the master.
            if (gauge && gauge.value > 0.01f && body.healthComponent && body.healthComponent.alive)
            {
                // For example, 40 left of 100 hands over 0.4. The tank is emptied before the
                // callback runs, so the callback sees zero and nothing carries into the next form.
                float leftover = Mathf.Clamp01(gauge.value / d.gaugeMax);
                gauge.value = 0;
                d.onServerLeftover?.Invoke(body, leftover);
            }
        }

        void Awake() => body = GetComponent<CharacterBody>();

        void Start()
        {
            definition = DefinitionOf(body);
            bodyMachine = EntityStateMachine.FindByCustomName(gameObject, "Body");
            weaponMachine = EntityStateMachine.FindByCustomName(gameObject, "Weapon");

            model = body.modelLocator ? body.modelLocator.modelTransform : null;
            if (model)
            {
                animator = model.GetComponent<Animator>();
                // The scale at start is the baseline every show and hide works from, so repeated
                // toggles never compound.
                modelScale = model.localScale;
            }
        }

        void Update()
        {
            if (definition == null || !body) return;

            // Every client follows the buff here each frame, not just the one that pressed the
            // key.
            Refresh();

            if (animator && definition.animatorParameter != null)
                animator.SetFloat(definition.animatorParameter, shown ? 1 : 0);

            // only the local player reads the key, and the server makes the decision
            if (body.hasEffectiveAuthority && KeyPressed())
            {
                if (shown)
                {
                    // A press within 0.6s of the form appearing is dropped, so a quick double tap
                    // cannot close it at once.
                    if (Time.time - shownAt >= minimumFormAge) RequestExit(body);
                }
                else if (CanEnter(body)) RequestEnter(body);
            }
        }

        /// <summary>
        /// Show and hide follow the form buff, or for a moment a local press on the client that made
        /// it, so no animation event has to carry the change.
        /// </summary>
        void Refresh()
        {
            if (definition == null || !body) return;

            var wanted = body.HasBuff(definition.formBuff);
            // Once the buff agrees with a pending show or hide, that window is closed so it cannot
            // linger.
            if (wanted) pendingUntil = -1;
            else leavingUntil = -1;
            // A local show at t = 10 holds until 11.5 unless the buff arrives first. A local hide
            // takes effect at once, but if the buff is still there after 1.5s the form comes back.
            var show = (wanted || Time.time < pendingUntil) && Time.time >= leavingUntil;
            if (show != shown) Show(show);
        }

        void FixedUpdate()
        {
            // Drain, mirroring and AI entry run only on the server, where the tank lives.
            if (!NetworkServer.active || definition == null || !body) return;
            var gauge = FormGauge.Of(body);
            if (!gauge) return;

            bool inForm = body.HasBuff(definition.formBuff);

            if (inForm)
            {
                gauge.value = Mathf.Max(0, gauge.value - definition.drainPerSecond * Time.fixedDeltaTime);
                // An empty tank ends the form with no request needed.
                if (gauge.value <= 0) ServerExit(body);
            }

            // whole gauge, rounded down, mirrored into the buff count so clients can read it
            var whole = Mathf.FloorToInt(gauge.value);
            // The count is written only when the whole number changes, so it is not resent every
            // step; 37.8 reads as 37.
            if (body.GetBuffCount(definition.gaugeBuff) != whole) body.SetBuffCount(definition.gaugeBuff.buffIndex, whole);

            // A sage without a player enters the form by itself once the gauge is full, it is in
            // combat and it has a target.
            var master = body.master;
            // inForm was read before any exit this step, so a form that just ran out is not
            // re-entered in the same step. Only a full tank lets an AI in, not the entry
            // threshold.
            if (!inForm && master && !master.playerCharacterMasterController
                && gauge.value >= definition.gaugeMax && !body.outOfCombat && body.hasEffectiveAuthority
                && CanEnter(body) && bodyMachine && bodyMachine.IsInMainState())
            {
                var ai = master.GetComponent<RoR2.CharacterAI.BaseAI>();
                // Without a live target the AI keeps its charge.
                if (ai && ai.currentEnemy != null && ai.currentEnemy.gameObject) RequestEnter(body);
            }
        }

        void Show(bool on)
        {
            shown = on;
            shownAt = Time.time;
            var children = model ? model.GetComponent<ChildLocator>() : null;

            if (children)
            {
                foreach (var name in definition.formRenderers) SetActive(children, name, on);

                // a skin may limit which of the normal renderers come back
                var skins = definition.skinRenderers != null ? definition.skinRenderers(body) : null;
                foreach (var name in definition.normalRenderers)
                    SetActive(children, name, !on && (skins == null || System.Array.IndexOf(skins, name) >= 0));
            }

            // A definition scale of 1.2 on a baseline of 1 shows at 1.2 and returns to exactly 1.
            if (model) model.localScale = on ? modelScale * definition.modelScale : modelScale;
            if (animator && definition.animatorParameter != null)
                animator.SetFloat(definition.animatorParameter, on ? 1 : 0);

            SwapSkills(on);
            UpdateCamera(on);
            UpdateAura(on, children);
            definition.onVisuals?.Invoke(body, model, on);

            // Leaving the form into a rolled, dodging, slamming or grabbing move would strand the
            // sage in a state that neither input nor the exit animation can cover, so every form
            // state is left whenever the form ends.
            if (!on && body.hasEffectiveAuthority) EndFormStates();
        }

        static void SetActive(ChildLocator children, string name, bool active)
        {
            var t = children.FindChild(name);
            if (t) t.gameObject.SetActive(active);
        }

        // What each slot carried in and out of the form is kept, so both views come back as they were left.
        readonly SkillState[] ownSkills = new SkillState[4], formSkills = new SkillState[4];
        bool overridden;

        void SwapSkills(bool on)
        {
            var locator = body.skillLocator;
            // A repeat call in the same direction does nothing, so overrides are never stacked or
            // unset twice.
            if (!locator || overridden == on) return;
            overridden = on;

            var slots = new[] { locator.primary, locator.secondary, locator.utility, locator.special };
            var replacements = new[] { definition.primary, definition.secondary, definition.utility, definition.special };

            for (int i = 0; i < slots.Length; i++)
            {
                var skill = slots[i];
                var replacement = replacements[i];
                // A slot the form does not replace keeps its own skill and recharge untouched.
                if (!skill || !replacement) continue;

                if (on)
                {
                    ownSkills[i] = Save(skill);
                    skill.SetSkillOverride(this, replacement, GenericSkill.SkillOverridePriority.Contextual);
                    // Order matters: the body's state is saved before the override, and the form's
                    // last state is put into the overriding skill afterwards. On first entry
                    // nothing is saved yet, so the form skill starts as the override leaves it.
                    Restore(skill, formSkills[i]);
                }
                else
                {
                    formSkills[i] = Save(skill);
                    skill.UnsetSkillOverride(this, replacement, GenericSkill.SkillOverridePriority.Contextual);
                    // This mirrors entry: the form's state is saved while it is still in the slot.
                    Restore(skill, ownSkills[i]);
                }
            }
        }

        struct SkillState
        {
            public bool saved;
            public int stock;
            public float stopwatch, time;
        }

        static SkillState Save(GenericSkill skill) => new SkillState
        {
            saved = true,
            stock = skill.stock,
            stopwatch = skill.rechargeStopwatch,
            time = Time.time,
        };

        /// <summary>
        /// Each view carries its own stock and timer between swaps; the time it spent away is
        /// replayed as recharge, up to its maximum stock.
        /// </summary>
        static void Restore(GenericSkill skill, SkillState state)
        {
            if (!state.saved) return;
            int max = skill.maxStock;
            // The stock is clamped in case max stock shrank while the skill was away.
            int stock = Mathf.Min(state.stock, max);
            float stopwatch = state.stopwatch + (Time.time - state.time);
            float interval = skill.finalRechargeInterval;
            int amount = Mathf.Max(1, skill.rechargeStock);
            // With no recharge interval, no time is replayed.
            if (interval > 0)
            {
                // For example, with interval 4 and max 3, saved at 0 stock with 1s on the watch
                // and away 6s, the 7s gives one stock and leaves 3s on the watch.
                while (stock < max && stopwatch >= interval) { stopwatch -= interval; stock = Mathf.Min(max, stock + amount); }
            }
            // A full skill keeps no partial timer.
            if (stock >= max) stopwatch = 0;
            skill.stock = stock;
            skill.rechargeStopwatch = stopwatch;
        }

        /// <summary>
        /// Sends any form-only state on the body and weapon machines back to main.
        /// </summary>
        void EndFormStates()
        {
            foreach (var machine in new[] { bodyMachine, weaponMachine })
                if (machine && machine.state is IFormState) machine.SetNextStateToMain();
        }

        public FormDefinition definition;

        CharacterBody body;
        EntityStateMachine bodyMachine, weaponMachine;
        Transform model;
        Animator animator;
        Vector3 modelScale = Vector3.one;
        bool shown;

        /// <summary>when the form was last shown or hidden</summary>
        float shownAt;
        float pendingUntil = -1, leavingUntil = -1;

        bool cameraOverridden;
        CameraTargetParams.CameraParamsOverrideHandle cameraHandle;

        void UpdateCamera(bool on)
        {
            var camera = body.GetComponent<CameraTargetParams>();
            // A body without CameraTargetParams, or a definition with no camera position, never
            // takes or drops an override.
            if (!camera || definition.cameraPosition == Vector3.zero) return;

            // Local only, and added rather than assigned, so the change goes away when the override
            // is removed instead of requiring a re-read of someone else's field later.
            if (on && !cameraOverridden && body.hasEffectiveAuthority && camera.cameraParams)
            {
                var data = camera.cameraParams.data;
                data.idealLocalCameraPos = definition.cameraPosition;
                data.pivotVerticalOffset = definition.cameraPivotOffset;
                cameraHandle = camera.AddParamsOverride(new CameraTargetParams.CameraParamsOverrideRequest
                {
                    cameraParamsData = data,
                    priority = 0.5f,
                }, cameraBlend);
                cameraOverridden = true;
            }
            else if (!on && cameraOverridden)
            {
                // The camera blends back over the same half second it took to come in.
                camera.RemoveParamsOverride(cameraHandle, cameraBlend);
                cameraOverridden = false;
            }
        }

        GameObject aura;

        void UpdateAura(bool on, ChildLocator children)
        {
            if (on && !aura && definition.auraPrefab)
            {
                var socket = children ? children.FindChild(definition.auraChild) : null;
                // The aura falls back to the body's own transform when the socket is missing.
                aura = UnityEngine.Object.Instantiate(definition.auraPrefab, socket ? socket : transform);
                aura.transform.localPosition = Vector3.zero;
                // The local pose is zeroed so the aura sits exactly on its parent.
                aura.transform.localRotation = Quaternion.identity;
            }
            else if (!on && aura)
            {
                // Stop emitting but let what is already out finish: cutting particles off the instant
                // the form ends is a visible pop.
                foreach (var p in aura.GetComponentsInChildren<ParticleSystem>())
                    p.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                // The aura is destroyed after one second, and particles still alive then are cut.
                UnityEngine.Object.Destroy(aura, 1);
                // The field is cleared now, so a quick re-entry spawns a fresh aura while the old
                // one fades.
                aura = null;
            }
        }

        bool KeyPressed()
        {
            if (definition.key == null) return false;
            var master = body.master;
            var pcmc = master ? master.playerCharacterMasterController : null;
            var user = pcmc && pcmc.networkUser ? pcmc.networkUser.localUser : null;
            // AI and remote players have no local user, so only the local player's body reads the
            // key.
            if (user == null) return false;

            // keyboard shortcut or the controller's d-pad
            if (!Config.GetKeyPressed(definition.key.Value) && !Config.DPadPressed(user, true)) return false;
            // A selected UI element takes the press instead, so typing or menu navigation does not
            // toggle the form.
            if (user.eventSystem && user.eventSystem.currentSelectedGameObject) return false;

            return !PauseManager.PauseScreenIsOpen();
        }

        void OnDestroy()
        {
            if (aura) Destroy(aura);
            if (cameraOverridden)
            {
                var camera = body ? body.GetComponent<CameraTargetParams>() : null;
                // There is no blend because the body is going away.
                if (camera) camera.RemoveParamsOverride(cameraHandle, 0);
            }
        }
    }
}
