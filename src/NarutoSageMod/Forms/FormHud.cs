/*
 * Hooks the game's HUD so that each HUD gets a FormHud, which builds a text label on Start. Each
 * frame the label shows the target body's gauge buff count against its form's maximum. The label
 * is hidden for bodies without a form definition. It takes the form's color when the form can be
 * entered or is shown, and is white otherwise.
 */
using RoR2;
using RoR2.UI;
using UnityEngine;

namespace NarutoSageMod.Forms
{
    /// <summary>The fury gauge on the HUD of a body that has a form: its fill, and whether the form may be entered.</summary>
    public class FormHud : MonoBehaviour
    {
        HUD hud;
        TMPro.TextMeshProUGUI label;

        public static void Init() => On.RoR2.UI.HUD.Awake += (orig, self) =>
        {
            orig(self);
            // hud is assigned right after AddComponent and before Start runs, so Start can read
            // it.
            self.gameObject.AddComponent<FormHud>().hud = self;
        };

        void Start()
        {
            var go = new GameObject("FormGauge", typeof(RectTransform));
            // With no main container, the gauge is parented to the HUD's own object.
            go.transform.SetParent(hud.mainContainer ? hud.mainContainer.transform : transform, false);
            label = go.AddComponent<TMPro.TextMeshProUGUI>();
            label.fontSize = 20;
            label.alignment = TMPro.TextAlignmentOptions.Midline;
            label.raycastTarget = false;
        }

        void Update()
        {
            var body = hud && hud.targetBodyObject ? hud.targetBodyObject.GetComponent<CharacterBody>() : null;
            var definition = FormController.DefinitionOf(body);
            label.enabled = definition != null;
            if (definition == null) return;
            int fury = body.GetBuffCount(definition.gaugeBuff);
            // For example, 3 stacks of the gauge buff with a gaugeMax of 10 read "3/10".
            label.text = $"{fury}/{definition.gaugeMax:0}";
            label.color = FormController.CanEnter(body) || FormController.Shown(body) ? definition.color : Color.white;
        }
    }
}
