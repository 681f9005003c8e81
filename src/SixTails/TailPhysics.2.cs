using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage.SixTails;

/// <summary>
/// Adds the game's DynamicBone to the tail root bones through reflection, so the tails swing. If
/// that type cannot be found, the tails stay rigid.
/// </summary>
public static class TailPhysics
{
    /// <summary>
    /// Bone names in the model all begin with this prefix. The roots must match child names
    /// exactly, or they are skipped without a warning.
    /// </summary>
    private const string P = "2nrx00t0 ";

    private static readonly string[] roots =
    {
        P + "tail_l02", P + "tail_l08", P + "tail_l14",
        P + "tail_r02", P + "tail_r08", P + "tail_r14"
    };

    private static Type boneType;

    public static void Setup(GameObject model)
    {
        if (!model)
            return;

        // Looked up by name at runtime, so this file does not reference the game assembly's type
        // at compile time.
        boneType = Type.GetType("DynamicBone, Assembly-CSharp");

        if (boneType == null)
        {
            Log.Warning("the game's DynamicBone wasn't found: the Six-Tails' tails won't swing");
            return;
        }

        Dictionary<string, Transform> bones = new();
        foreach (Transform t in model.GetComponentsInChildren<Transform>(true))
        {
            // When names repeat, the first transform found wins.
            if (!bones.ContainsKey(t.name))
                bones[t.name] = t;
        }

        int wired = 0;
        foreach (string name in roots)
        {
            if (!bones.TryGetValue(name, out Transform root))
                continue;

            Component bone = root.gameObject.AddComponent(boneType);
            Set(bone, "m_Root", root);
            Set(bone, "m_UpdateRate", 60f);
            Set(bone, "m_Damping", 0.12f);
            Set(bone, "m_Elasticity", 0.05f);
            Set(bone, "m_Stiffness", 0.2f);
            Set(bone, "m_Inert", 0.45f);
            Set(bone, "m_Radius", 0.1f);
            Set(bone, "m_EndLength", 0.5f);
            Set(bone, "m_Gravity", new Vector3(0f, -0.003f, 0f));
            ((Behaviour)(object)bone).enabled = false;

            wired++;
        }

        Log.Info($"the Six-Tails: {wired} tails swinging");
    }

    public static void SetEnabled(Transform model, bool on)
    {
        if (!model || boneType == null)
            return;

        foreach (Component bone in model.GetComponentsInChildren(boneType, true))
            ((Behaviour)(object)bone).enabled = on;
    }

    private static void Set(Component component, string name, object value)
    {
        FieldInfo field = component.GetType().GetField(name, BindingFlags.Public | BindingFlags.Instance);
        // Fields that are missing or have a mismatched type are skipped without an error, so a
        // renamed field just keeps its default.
        if (field != null && field.FieldType.IsInstanceOfType(value))
            field.SetValue(component, value);
    }
}
