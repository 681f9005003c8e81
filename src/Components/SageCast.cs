using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage.Components
{
    //Everything one Senjutsu art has scattered across Sage: the clones it spawned and the field it holds.
    //Found by state machine name, so the transformation art and the base art never trip over each other.
    public class SageCast : MonoBehaviour
    {
        public readonly List<SageClone> helpers = new List<SageClone>();
        public readonly List<GameObject> locks = new List<GameObject>();
        public GameObject orb;
        public bool helpersSummoned;
        public bool holding;
        public int chargesAtStart;
        public Vector3 wallInto;
        public float speed = 1f;
        string machineName = "Body";
        float startTime;
        bool active;
        EntityStateMachine machine;

        public float age { get { return Time.fixedTime - startTime; } }

        /// <summary>
        /// There is at most one SageCast per state machine name on a body; Get reuses it and adds
        /// one only if none exists.
        /// </summary>
        public static SageCast Get(GameObject body, string machine = "Body")
        {
            SageCast cast = Find(body, machine);
            if (cast) return cast;
            cast = body.AddComponent<SageCast>();
            cast.machineName = machine;
            return cast;
        }

        public static SageCast Find(GameObject body, string machine = "Body")
        {
            foreach (SageCast cast in body.GetComponents<SageCast>())
                if (cast.machineName == machine) return cast;
            return null;
        }

        public void Begin(float attackSpeed)
        {
            // Starting a new art first wipes whatever the previous run left behind.
            Clear();
            active = true;
            holding = false;
            startTime = Time.fixedTime;
            // Speed is floored at 0.1, so divisions by it stay bounded.
            speed = Mathf.Max(0.1f, attackSpeed);
        }

        //The clones' part in the art is over; whoever holds the moment (the rod, or an art that spawns
        //something of its own at the centre of seals, like the 6-Tails beams) can take from here.
        public void DismissHelpers()
        {
            // Helpers that were already destroyed are skipped.
            foreach (SageClone helper in helpers)
                if (helper) helper.Vanish();
            helpers.Clear();
            helpersSummoned = false;
        }

        public void Clear()
        {
            DismissHelpers();
            if (orb) Destroy(orb);
            orb = null;
            // The locked objects are only dropped from the list, never destroyed here.
            locks.Clear();
            active = false;
        }

        void Update()
        {
            //The caster cancels as a matter of course (Escape charging the Rod, or interrupting a seal-up),
            //and nothing else resets art state. Done, whatever happened, once the art is no longer running.
            if (!active) return;
            // The machine is looked up once and then cached.
            if (!machine) machine = EntityStateMachine.FindByCustomName(gameObject, machineName);
            // Clear sets active to false, so after this the component idles until the next Begin.
            if (!machine || !(machine.state is ISageCast)) Clear();
        }

        void OnDestroy()
        {
            Clear();
        }
    }
}
