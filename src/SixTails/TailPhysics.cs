/*
 * Adds the game's DynamicBone component, looked up by name through reflection, to six named tail
 * roots and configures it by setting its public fields, leaving each one disabled. Setup must run
 * first, because it stores the type that SetEnabled searches for. SetEnabled then switches every
 * such component under a model on or off together.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using RoR2;
using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage.SixTails
{
    // The Six-Tails' tails swing through the game's DynamicBone component,
    // found by reflection; without it the tails just stay keyed.
    public static class TailPhysics
    {
        // Roots whose every descendant swings. Names carry the model's
        // importer prefix.
        const string P = "2nrx00t0 ";
        static readonly string[] roots =
        {
            P + "tail_l02", P + "tail_l08", P + "tail_l14",
            P + "tail_r02", P + "tail_r08", P + "tail_r14",
        };

        /// <summary>
        /// Null until Setup finds the type, so SetEnabled does nothing before then.
        /// </summary>
        static Type boneType;

        public static void Setup(GameObject model)
        {
            if (!model)
            {
                return;
            }
            boneType = Type.GetType("DynamicBone, Assembly-CSharp");
            if (boneType == null)
            {
                Log.Warning("the game's DynamicBone wasn't found: the Six-Tails' tails won't swing");
                return;
            }
            var byName = new Dictionary<string, Transform>();
            // When names repeat, the first transform found keeps the entry.
            foreach (Transform t in model.GetComponentsInChildren<Transform>(true))
            {
                if (!byName.ContainsKey(t.name))
                {
                    byName[t.name] = t;
                }
            }
            int made = 0;
            foreach (string name in roots)
            {
                if (!byName.TryGetValue(name, out Transform root))
                {
                    // A missing root is skipped quietly; made counts only the roots found.
                    continue;
                }
                // Each call adds fresh components, so a model should go through Setup once.
                var bone = root.gameObject.AddComponent(boneType);
                Set(bone, "m_Root", root);
                Set(bone, "m_UpdateRate", 60f);
                Set(bone, "m_Damping", 0.12f);
                Set(bone, "m_Elasticity", 0.05f);
                Set(bone, "m_Stiffness", 0.2f);
                Set(bone, "m_Inert", 0.45f);
                Set(bone, "m_Radius", 0.1f);
                Set(bone, "m_EndLength", 0.5f);
                Set(bone, "m_Gravity", new Vector3(0f, -0.003f, 0f));
                ((Behaviour)bone).enabled = false; // Enabled through SetEnabled.
                made++;
            }
            Log.Info($"the Six-Tails: {made} tails swinging");
        }

        public static void SetEnabled(Transform model, bool on)
        {
            if (!model || boneType == null)
            {
                return;
            }
            // The true argument includes inactive children.
            foreach (Component bone in model.GetComponentsInChildren(boneType, true))
            {
                ((Behaviour)bone).enabled = on;
            }
        }

        static void Set(Component component, string name, object value)
        {
            // Only public instance fields are set, and only when the value's type fits; a boxed
            // int 60 would be skipped for a float field.
            FieldInfo field = component.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public);
            if (field != null && field.FieldType.IsInstanceOfType(value))
            {
                field.SetValue(component, value);
            }
        }
    }
}
