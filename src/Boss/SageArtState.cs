/*
 * Base for the boss's chakra art states. Entering one clears the body's stored charges on the
 * server, while the state's own charges field travels with it over the network. Subclasses get
 * helpers to time a dash toward a point and to attach a sized orb to a named model child.
 */
using EntityStates;
using RoR2;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.Boss
{
    public abstract class SageArtState : BossState
    {
        public int charges;

        public override void OnEnter()
        {
            base.OnEnter();
            if (NetworkServer.active)
            {
                SageBoss.SetCharges(base.characterBody, 0);
            }
        }

        /// <summary>
        /// Divides the horizontal distance by artSpeed and clamps the result to [least,
        /// artLongest]; for example, 30 units at speed 15 gives 2 s. The Max keeps the range valid
        /// when least exceeds artLongest.
        /// </summary>
        protected float FlightTo(Vector3 to, float least)
        {
            return Mathf.Clamp(BossStrike.Flat(to - base.characterBody.footPosition).magnitude / SageBossValues.artSpeed, least, Mathf.Max(least, SageBossValues.artLongest));
        }

        protected GameObject Orb(string point, float radius, GameObject prefab = null)
        {
            prefab = prefab ? prefab : SageAssets.rasenganOrbPrefab;
            Transform parent = Child(point);
            if (!prefab || !parent)
            {
                return null;
            }
            GameObject orb = UnityEngine.Object.Instantiate(prefab, parent);
            orb.transform.localPosition = Vector3.zero;
            // Dividing by the parent's world scale keeps the world size tied to radius: radius
            // 0.32 under a parent scaled 2 gives (0.32/0.16)/2 = 1. The 0.01 floor avoids dividing
            // by zero.
            orb.transform.localScale = Vector3.one * (radius / 0.16f) / Mathf.Max(0.01f, parent.lossyScale.x);
            foreach (ParticleSystemRenderer particleSystemRenderer in orb.GetComponentsInChildren<ParticleSystemRenderer>(includeInactive: true))
            {
                particleSystemRenderer.maxParticleSize = 3f;
            }
            return orb;
        }

        /// <summary>
        /// Written after the base state's data and read back in the same order.
        /// </summary>
        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(charges);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            charges = reader.ReadInt32();
        }
    }
}
