using System.Collections.Generic;
using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage.Components
{
    // The rival charges' rings spin about their own up axis and never stop; each further ring faster.
    public class SwirlRings : MonoBehaviour
    {
        private const float baseSpeed = 1400f;
        private readonly List<Transform> rings = new List<Transform>();
        private void Awake()
        {
            // true includes inactive children. The list is built once, so rings added later never
            // spin.
            foreach (var t in GetComponentsInChildren<Transform>(true))
                if (t.name.StartsWith("SwirlRing")) rings.Add(t);
        }

        private void Update()
        {
            for (int i = 0; i < rings.Count; i++)
                rings[i].Rotate(Vector3.up, baseSpeed * (1f + 0.35f * i) * Time.deltaTime, Space.Self);
        }
    }
}
