using EntityStates;
using NarutoSageMod.Survivors.NarutoSage;
using RoR2;
using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage.SixTails;

/// <summary>
/// State per body shared by the charge and fire states: the orb instance and the time since Begin.
/// It lives on the body so it survives the state changes between pours.
/// </summary>
public class SixBijuudamaCast : MonoBehaviour
{
    public GameObject orb;
    public float age;

    private EntityStateMachine bodyMachine;

    /// <summary>
    /// Reuses an existing component, so a body never has two.
    /// </summary>
    public static SixBijuudamaCast Get(GameObject body)
    {
        SixBijuudamaCast cast = body.GetComponent<SixBijuudamaCast>();
        return cast ? cast : body.AddComponent<SixBijuudamaCast>();
    }

    public void Begin(Transform mouth)
    {
        Clear();
        age = 0f;

        if (mouth && SixTailsContent.bijuudamaOrbPrefab)
        {
            orb = Object.Instantiate(SixTailsContent.bijuudamaOrbPrefab, mouth);
            orb.transform.localPosition = Vector3.zero;
            orb.transform.localRotation = Quaternion.identity;
            orb.transform.localScale = Vector3.one * SixTailsContent.BijuudamaOrbScale(0) * 0.25f;
        }
    }

    public void Clear()
    {
        if (orb)
            Object.Destroy(orb);

        orb = null;
    }

    private void Update()
    {
        // Age keeps counting even when there is no orb. Only Begin resets it.
        age += Time.deltaTime;

        if (!orb)
            return;

        if (!bodyMachine)
            bodyMachine = EntityStateMachine.FindByCustomName(base.gameObject, "Body");

        // Removes the orb when the body's machine leaves the ISixBijuudamaCast states, for example
        // on a stun or a death. Without this, an interrupted charge would leave the orb stuck on
        // the mouth.
        if (!bodyMachine || bodyMachine.state is not ISixBijuudamaCast)
            Clear();
    }

    private void OnDestroy() => Clear();
}
