using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage.Components
{
    //A ghost body that plays animations and does nothing else: the cloaked doubles, the Distraction
    //dummy and the 6-Tails signature in its grey smoke all run on this.
    public class SageClone : MonoBehaviour
    {
        Animator animator;
        float lifetime;
        float age;
        string nextState;
        float nextAfter;

        public static SageClone Spawn(Transform origin, string state, float lifetime,
                                      float speed = 1f, bool attached = false, float normalizedTime = 0f)
        {
            // Returns null without spawning when the origin or prefab is missing, so callers must
            // check the result.
            if (!origin || !SageAssets.clonePrefab) return null;
            GameObject copy = Instantiate(SageAssets.clonePrefab, origin.position, origin.rotation);
            copy.transform.localScale = origin.lossyScale;
            SageSkins.Dress(copy, SageSkins.SkinOf(origin));
            // Keeping world position means a parented clone starts exactly where it was spawned
            // and then follows the origin.
            if (attached) copy.transform.SetParent(origin, true);
            SageClone clone = copy.AddComponent<SageClone>();
            clone.lifetime = lifetime;
            clone.animator = copy.GetComponent<Animator>();
            clone.Play(state, speed, normalizedTime);
            return clone;
        }

        public void Play(string state, float speed = 1f, float normalizedTime = 0f)
        {
            // Clearing the queue means a direct Play cancels any pending PlayAfter, and a queued
            // state fires only once.
            nextState = null;
            if (!animator) return;
            animator.speed = speed;
            animator.Play(state, 0, normalizedTime);
            // A zero-time update applies the new pose right away, so the clone is never drawn in
            // its default pose.
            animator.Update(0f);
        }

        public void PlayAfter(string state, float delay)
        {
            nextState = state;
            // The delay counts from the clone's own age; for example, age 1.2 with a delay of 0.5
            // plays the state at age 1.7.
            nextAfter = age + delay;
        }

        void LateUpdate()
        {
            age += Time.deltaTime;
            if (nextState != null && age >= nextAfter)
            {
                Play(nextState, animator ? animator.speed : 1f);
            }
            // A lifetime of zero or less keeps the clone alive until Vanish is called.
            if (lifetime > 0f && age >= lifetime) Vanish();
        }

        public void Vanish()
        {
            Destroy(gameObject);
        }
    }
}
