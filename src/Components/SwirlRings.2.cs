using System.Collections.Generic;
using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage.Components;

/// <summary>
/// Spins every child whose name starts with "SwirlRing", each one faster than the last.
/// </summary>
public class SwirlRings : MonoBehaviour
{
    private const float baseSpeed = 1400f;

    private readonly List<Transform> rings = new();

    private void Awake()
    {
        foreach (Transform child in GetComponentsInChildren<Transform>(includeInactive: true))
        {
            if (child.name.StartsWith("SwirlRing"))
                rings.Add(child);
        }
    }

    private void Update()
    {
        for (int i = 0; i < rings.Count; i++)
            rings[i].Rotate(Vector3.up, baseSpeed * (1f + i * 0.35f) * Time.deltaTime, Space.Self);
    }
}
