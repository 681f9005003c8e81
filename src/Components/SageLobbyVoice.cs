using NarutoSageMod.Modules;
using RoR2;
using RoR2.SurvivorMannequins;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.Components
{
    //Naruto greets the lobby exactly once, the first time the overlay comes up on this side - not
    //every refresh - and stops the moment the overlay goes away, so the recording never outlives
    //the waiting room. The greeting goes through StormVoice and is hushed through VoiceBox.
    public class SageLobbyVoice : MonoBehaviour
    {
        const float delay = 0.25f;
        const float believeItChance = 0.1f;
        float shownAt;
        bool said;

        void OnEnable()
        {
            // Each enable rearms the greeting and restarts the wait. The wait uses unscaled time,
            // so it still runs when the game's time scale is 0.
            shownAt = Time.unscaledTime;
            said = false;
        }

        void OnDisable()
        {
            VoiceBox.Hush(gameObject);
        }

        void Update()
        {
            if (said || Time.unscaledTime - shownAt < delay) return;
            // The greeting is marked said before the slot check, so a slot that belongs to another
            // player never tries again.
            said = true;

            SurvivorMannequinSlotController slot = GetComponentInParent<SurvivorMannequinSlotController>();
            // With no slot or no network user, the line is still spoken.
            if (slot && slot.networkUser && !slot.networkUser.isLocalPlayer) return;
            StormVoice.Say(gameObject, UnityEngine.Random.value < believeItChance
                ? SageVoiceLines.BelieveIt : SageVoiceLines.Lobby, 1f, true);
        }
    }
}
