/*
 * Keeps a launched body from taking fall damage and, unless asked otherwise, cuts its air control
 * until it lands or six seconds pass. Begin attaches or reuses the component and restarts its
 * timer, FixedUpdate watches for leaving and then touching the ground, and OnDestroy undoes both
 * changes.
 */
using RoR2;
using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage.Components;

public class LaunchFlight : MonoBehaviour
{
    public const float airControl = 0.1f;

    private const float maxDuration = 6f;
    private const float minAirTime = 0.2f;

    private CharacterBody body;
    private CharacterMotor motor;
    private float normalAirControl;
    private float age;
    private bool airborne;

    /// <summary>
    /// Calling again while a flight is running reuses the same component, so only the timer and
    /// landing state restart.
    /// </summary>
    public static void Begin(CharacterBody body, bool keepControl = false)
    {
        LaunchFlight flight = body.GetComponent<LaunchFlight>();

        if (!flight)
            flight = body.gameObject.AddComponent<LaunchFlight>();

        flight.age = 0f;
        flight.airborne = false;
        body.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;

        // Awake has already run inside AddComponent here, so motor is set even on the first call.
        if (flight.motor && !keepControl)
            flight.motor.airControl = airControl;
    }

    private void Awake()
    {
        body = base.GetComponent<CharacterBody>();
        motor = base.GetComponent<CharacterMotor>();

        // Saved once per component, so the reduced value from a repeated Begin is never saved over
        // the original.
        if (motor)
            normalAirControl = motor.airControl;
    }

    private void FixedUpdate()
    {
        age += Time.fixedDeltaTime;

        if (motor && !motor.isGrounded)
            airborne = true;

        // The body must first leave the ground, so a launch that starts on the ground does not end
        // at once.
        if ((airborne && motor && motor.isGrounded && age > minAirTime) || age > maxDuration)
            DestroyImmediate(this);
    }

    private void OnDestroy()
    {
        if (body)
            body.bodyFlags &= ~CharacterBody.BodyFlags.IgnoreFallDamage;

        if (motor)
            motor.airControl = normalAirControl;
    }
}
