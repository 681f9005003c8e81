using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage.Components
{
    // Emits briefly behind whoever wears it, then stops emitting so the tail trails off,
    // and goes once the trail has faded.
    public class FadingTrail : MonoBehaviour
    {
        public float emitFor = 0.4f;

        private TrailRenderer trail;
        private float age;

        private void Awake()
        {
            trail = GetComponent<TrailRenderer>();
        }

        private void Update()
        {
            age += Time.deltaTime;
            if (!trail || age < emitFor)
            {
                return;
            }
            // Stops feeding the tail only after emitFor has run, so the tail keeps its length
            // until then and only shrinks afterwards.
            trail.emitting = false;
            // trail.time is how long a point lives, so after emitFor plus that time the last point
            // has faded and nothing is left to show.
            if (age > emitFor + trail.time)
            {
                Object.Destroy(gameObject);
            }
        }
    }
}
