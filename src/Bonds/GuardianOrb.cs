using System.Collections.Generic;
using KizunaMod;
using NarutoSageMod.Modules;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.Bonds
{
    // As long as Sage has a Six Paths partner within reach, he carries a small black
    // orb that circles him. It catches an incoming enemy projectile - the projectile
    // vanishes and the orb is spent for a while.
    internal static class GuardianOrb
    {
        // how far apart the partner and Sage may be for the orb to hold
        private const float lendRange = 30f;

        // how close a shot gets before it is caught
        private const float guardRadius = 4f;

        // one catch per orb, then it is out for this long
        private const float cooldown = 6f;

        private const float orbitRadius = 1.4f;
        private const float orbitHeight = 0.4f;
        /// <summary>
        /// This is in degrees per second, so one lap takes 1.8 s.
        /// </summary>
        private const float orbitSpeed = 200f;
        private const float orbSize = 0.42f;

        public static BuffDef spentBuff;

        /// <summary>
        /// Entries stay in the map after a body is destroyed. Unity then treats the key as null,
        /// and the end of Update clears it.
        /// </summary>
        private static readonly Dictionary<CharacterBody, GameObject> orbs = new Dictionary<CharacterBody, GameObject>();
        /// <summary>
        /// Dead keys are gathered here because the map cannot be changed while it is being
        /// enumerated. The list is reused every frame.
        /// </summary>
        private static readonly List<CharacterBody> gone = new List<CharacterBody>();
        private static Material orbMaterial;

        public static void Init()
        {
            spentBuff = Content.CreateAndAddBuff("NarutoSageGuardianSpent", null, Color.black, false, false);
            // The cooldown exists only as this hidden buff. Its presence alone marks the orb as
            // spent.
            spentBuff.isHidden = true;

            // Catching runs in the fixed step on the server, and the orb visual runs every frame.
            RoR2Application.onFixedUpdate += FixedUpdate;
            RoR2Application.onUpdate += Update;
        }

        // the first Six Paths partner within reach of Sage
        private static CharacterBody Lender(CharacterBody sage)
        {
            foreach (CharacterBody body in Kizuna.Partners(sage, "NarutoSixPathsBody"))
                if ((body.corePosition - sage.corePosition).sqrMagnitude <= lendRange * lendRange)
                    return body;

            return null;
        }

        private static void FixedUpdate()
        {
            // Only the server catches and destroys projectiles.
            if (!NetworkServer.active) return;

            foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
            {
                if (!Kizuna.Is(body, "NarutoSageBody")) continue;
                if (!body.healthComponent || !body.healthComponent.alive) continue;
                // While spent, neither the partner nor incoming shots are checked.
                if (body.HasBuff(spentBuff)) continue;  // the orb is out until the cooldown ends

                CharacterBody lender = Lender(body);
                if (!lender) continue;  // no partner, no orb

                ProjectileController shot = Incoming(body);
                if (!shot) continue;

                Vector3 at = shot.transform.position;
                // The position is read first because the effect is spawned where the shot was.
                Object.Destroy(shot.gameObject);
                // Incoming returns a single shot, so at most one is caught per Sage per step.
                body.AddTimedBuff(spentBuff, cooldown);

                GameObject burst = Kizuna.Shared("NarutoSixPaths.OrbBurst");
                if (burst) EffectManager.SpawnEffect(burst, new EffectData { origin = at, scale = 1.5f }, true);

                Kizuna.Thread(lender, body);
            }
        }

        // the first enemy projectile inside the guard radius; triggers count too
        private static ProjectileController Incoming(CharacterBody sage)
        {
            // A body with no team component is treated as Player.
            TeamIndex own = sage.teamComponent ? sage.teamComponent.teamIndex : TeamIndex.Player;

            // Trigger colliders are included, and the first enemy hit wins, not the nearest.
            foreach (Collider hit in Physics.OverlapSphere(sage.corePosition, guardRadius, LayerIndex.projectile.mask, QueryTriggerInteraction.Collide))
            {
                // The collider may sit on a child of the projectile.
                ProjectileController shot = hit.GetComponentInParent<ProjectileController>();
                if (!shot || !shot.teamFilter) continue;
                // Shots from Sage's own team, from no team, or without a team filter are never
                // caught.
                if (shot.teamFilter.teamIndex == own || shot.teamFilter.teamIndex == TeamIndex.None) continue;

                return shot;
            }
            return null;
        }

        // --- the visual, no animation ------------------------------------

        private static void Update()
        {
            foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
            {
                if (!Kizuna.Is(body, "NarutoSageBody")) continue;

                // These are the same conditions the server checks before a catch, so the orb shows
                // only while one can happen.
                bool live = body.healthComponent && body.healthComponent.alive && !body.HasBuff(spentBuff) && Lender(body);
                orbs.TryGetValue(body, out GameObject orb);

                if (live && !orb)
                {
                    orb = MakeOrb();
                    orbs[body] = orb;
                }
                else if (!live && orb)
                {
                    Object.Destroy(orb);
                    orbs.Remove(body);
                    // This skips placing the orb that was just destroyed.
                    continue;
                }

                if (orb)
                {
                    // All orbs use the shared time, so every Sage's orb circles in phase.
                    float angle = Time.time * orbitSpeed;
                    Vector3 offset = Quaternion.Euler(0f, angle, 0f) * Vector3.forward * orbitRadius;
                    // The height is replaced rather than added, and bobs from 0.25 to 0.55 above
                    // the core.
                    offset.y = orbitHeight + Mathf.Sin(Time.time * 3f) * 0.15f;
                    orb.transform.position = body.corePosition + offset;
                }
            }

            // bodies that are gone take their orbs with them
            foreach (KeyValuePair<CharacterBody, GameObject> held in orbs)
                if (!held.Key) { if (held.Value) Object.Destroy(held.Value); gone.Add(held.Key); }
            foreach (CharacterBody key in gone) orbs.Remove(key);
            gone.Clear();
        }

        private static GameObject MakeOrb()
        {
            GameObject orb = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            orb.name = "SageGuardianOrb";
            Object.Destroy(orb.GetComponent<Collider>());  // it is a halo, not a ball you walk through
            orb.transform.localScale = Vector3.one * orbSize;

            // One material is shared by every orb. If the shader fails to load, the sphere keeps
            // its default look and the next orb tries again.
            if (!orbMaterial)
            {
                Shader shader = LegacyResourcesAPI.Load<Shader>("Shaders/Deferred/HGStandard");
                if (shader)
                {
                    orbMaterial = new Material(shader);
                    orbMaterial.SetColor("_Color", new Color(0.02f, 0.02f, 0.025f));
                    orbMaterial.SetFloat("_Smoothness", 0.6f);
                    orbMaterial.SetFloat("_SpecularStrength", 0.6f);
                }
            }

            MeshRenderer mesh = orb.GetComponent<MeshRenderer>();
            if (mesh && orbMaterial) mesh.sharedMaterial = orbMaterial;

            return orb;
        }
    }
}
