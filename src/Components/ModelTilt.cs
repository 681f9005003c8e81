/*
 * Pitches a character model forward or back around a point near its hips, easing toward a target
 * angle and easing back to upright. Set stores the target on the model, and LateUpdate places the
 * model relative to its original parent each frame.
 */
using RoR2;
using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage.Components;

/// <summary>
/// Runs LateUpdate late in the frame so the tilt is applied on top of the model pose set earlier in
/// the frame.
/// </summary>
[DefaultExecutionOrder(10000)]
public class ModelTilt : MonoBehaviour
{
    private const float pivotHeight = 0.9f;
    private const float easeRate = 14f;
    private const float maxPitch = 80f;

    private Quaternion target = Quaternion.identity;
    private Quaternion current = Quaternion.identity;
    private Transform restParent;
    private bool tilted;

    public static void Set(GameObject bodyObject, float pitch)
    {
        ModelLocator locator = bodyObject ? bodyObject.GetComponent<ModelLocator>() : null;
        ModelTilt tilt = locator && locator.modelTransform ? locator.modelTransform.GetComponent<ModelTilt>() : null;

        if (tilt)
            tilt.target = Quaternion.Euler(Mathf.Clamp(pitch, -maxPitch, maxPitch), 0f, 0f);
    }

    public static float PitchOf(Vector3 direction)
    {
        // A horizontal direction gives 0; pointing 45 degrees up gives y of 0.707, so -45, which
        // tilts the model back.
        return -Mathf.Asin(Mathf.Clamp(direction.normalized.y, -1f, 1f)) * Mathf.Rad2Deg;
    }

    private void Awake()
    {
        restParent = transform.parent;
    }

    private void LateUpdate()
    {
        if (!restParent)
        {
            base.enabled = false;
            return;
        }

        // When the target is upright and no tilt is showing, the model is left untouched.
        bool settled = Quaternion.Angle(target, Quaternion.identity) < 0.1f;
        if (!tilted && settled)
            return;

        // Frame-rate independent ease: at 60 fps the step is 1 - e^(-14/60), about 0.21 of the
        // remaining angle.
        current = Quaternion.Slerp(current, target, 1f - Mathf.Exp(-easeRate * Time.deltaTime));

        if (settled && Quaternion.Angle(current, Quaternion.identity) < 0.5f)
        {
            current = Quaternion.identity;
            tilted = false;
            return;
        }

        tilted = true;
        Vector3 pivot = Vector3.up * pivotHeight;
        restParent.GetPositionAndRotation(out Vector3 position, out Quaternion rotation);
        // The offset moves the model so the point 0.9 units up stays fixed while the model rotates
        // about it.
        transform.SetPositionAndRotation(position + rotation * (pivot - current * pivot), rotation * current);
    }
}
