/*
 * Spins its object about a local axis every frame, by default 900 degrees per second, two and a
 * half turns.
 */
using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage.Components;

public class SpinAround : MonoBehaviour
{
    public Vector3 axis = Vector3.up;
    public float degreesPerSecond = 900f;

    private void Update()
    {
        transform.Rotate(axis, degreesPerSecond * Time.deltaTime, Space.Self);
    }
}
