/*
 * Keeps one bijuudama orb per body across state changes. States call Get, then Begin spawns the
 * orb under the mouth, and Update destroys it as soon as the Body state machine is no longer in an
 * ISixBijuudamaCast state.
 */
using RoR2;
using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage.SixTails
{
    // Holds the charging orb on the body between charge states: the orb is a
    // child of the mouth, and it is cleared once the body machine leaves the
    // bijuudama states.
    public class SixBijuudamaCast : MonoBehaviour
    {
        public GameObject orb;
        /// <summary>
        /// Seconds since Begin; it keeps counting without an orb, and the charge state reads it to
        /// grow the orb over the form duration.
        /// </summary>
        public float age;
        EntityStateMachine bodyMachine;

        public static SixBijuudamaCast Get(GameObject body)
        {
            SixBijuudamaCast cast = body.GetComponent<SixBijuudamaCast>();
            // Reuses an existing component so a body never gets two.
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
                // Starts at a quarter of the level-0 scale, the same quarter fraction the charge
                // state grows from.
                orb.transform.localScale = Vector3.one * SixTailsContent.BijuudamaOrbScale(0) * 0.25f;
            }
        }

        public void Clear()
        {
            if (orb)
            {
                Destroy(orb);
            }
            orb = null;
        }

        void Update()
        {
            age += Time.deltaTime;
            if (!orb)
            {
                return;
            }
            if (!bodyMachine)
            {
                // This lookup repeats each frame until the machine is found.
                bodyMachine = EntityStateMachine.FindByCustomName(gameObject, "Body");
            }
            if (!bodyMachine || !(bodyMachine.state is ISixBijuudamaCast))
            {
                Clear();
            }
        }

        void OnDestroy()
        {
            Clear();
        }
    }
}
