using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage.Components
{
    /// <summary>
    /// A clone of the sage, posed by its own animator.  Driven from outside -
    /// Play, PlayAfter, Vanish.
    /// </summary>
    public class SageClone : MonoBehaviour
    {
        private Animator animator;
        private float lifetime;
        private float age;
        private string nextState;
        private float nextAfter;

	public static SageClone Spawn(Transform origin, string state, float lifetime, float speed = 1f, bool attached = false, float normalizedTime = 0f)
        {
            if (!origin || !SageAssets.clonePrefab)
            {
                return null;
            }
            GameObject clone = Object.Instantiate<GameObject>(SageAssets.clonePrefab, origin.position, origin.rotation);
            // Copies the world scale, so a grown or shrunk body gets a clone of the same size.
            clone.transform.localScale = origin.lossyScale;

            // The same skin the body wears.
            SageSkins.Dress(clone, SageSkins.SkinOf(origin));

            if (attached)
            {
                // The world pose is kept when attaching, so the clone does not jump.
                clone.transform.SetParent(origin, true);
            }
            SageClone component = clone.AddComponent<SageClone>();
            component.lifetime = lifetime;
            component.animator = clone.GetComponent<Animator>();
            component.Play(state, speed, normalizedTime);
            return component;
        }

	public void Play(string state, float speed = 1f, float normalizedTime = 0f)
        {
            // A direct Play cancels any resume set up by PlayAfter.
            nextState = null;
            if (!animator)
            {
                return;
            }
            animator.speed = speed;
	    animator.Play(state, 0, normalizedTime);
	    // A zero-time update applies the pose now, so the first frame is not the default pose.
	    animator.Update(0f);
        }

        public void PlayAfter(string state, float delay)
        {
            nextState = state;
            nextAfter = age + delay;
        }

        private void LateUpdate()
        {
            age += Time.deltaTime;
            if (nextState != null && age >= nextAfter)
            {
                string resume = nextState;
                // Play clears nextState, so the resume happens only once, and keeps the current
                // speed.
                Play(resume, animator ? animator.speed : 1f);
            }
            // A lifetime of zero or less means the clone stays until Vanish is called.
            if (lifetime > 0f && age >= lifetime)
            {
                Vanish();
            }
        }

        public void Vanish()
        {
            Object.Destroy(gameObject);
        }
    }

    /// <summary>
    /// Rides one of the caster's state machines while a cast state runs, holding its helpers and
    /// orb.  Once that machine no longer runs a cast state, both are cleared.
    /// </summary>
    public class SageCast : MonoBehaviour
    {
        public readonly List<SageClone> helpers = new List<SageClone>();
        public GameObject orb;
        public bool helpersSummoned;
	public bool holding;
	public int chargesAtStart;
	public Vector3 wallInto;
        public float speed = 1f;

        private string machineName = "Body";
        private float startTime;
        private bool active;
        private EntityStateMachine machine;

        public float age { get { return Time.fixedTime - startTime; } }

        public static SageCast Get(GameObject body, string machine = "Body")
        {
            SageCast existing = Find(body, machine);
            if ((bool)existing)
            {
                return existing;
            }
            // One component per machine name; Find reuses it when it already exists.
            existing = body.AddComponent<SageCast>();
            existing.machineName = machine;
            return existing;
        }

        public static SageCast Find(GameObject body, string machine = "Body")
        {
            foreach (SageCast cast in body.GetComponents<SageCast>())
            {
                if (cast.machineName == machine)
                {
                    return cast;
                }
            }
            return null;
        }

        public void Begin(float attackSpeed)
        {
            // Starting a new cast clears the helpers and orb left by the previous one first.
            Clear();
            active = true;
	    holding = false;
            startTime = Time.fixedTime;
            // The floor of 0.1 keeps the speed from reaching zero or going negative.
            speed = Mathf.Max(0.1f, attackSpeed);
        }

        public void DismissHelpers()
        {
            foreach (SageClone helper in helpers)
            {
                if ((bool)helper)
                {
                    helper.Vanish();
                }
            }
            helpers.Clear();
            helpersSummoned = false;
        }

        public void Clear()
        {
            DismissHelpers();
            if ((bool)orb)
            {
                Object.Destroy(orb);
            }
            orb = null;
            active = false;
        }

        private void Update()
        {
            if (!active)
            {
                return;
            }
            if (!machine)
            {
                machine = EntityStateMachine.FindByCustomName(gameObject, machineName);
            }
            // Once the machine leaves a cast state, or no machine by that name can be found,
            // helpers and the orb are cleared.
            if (!machine || !(machine.state is ISageCast))
            {
                Clear();
            }
        }

        private void OnDestroy()
        {
            Clear();
        }
    }
}
