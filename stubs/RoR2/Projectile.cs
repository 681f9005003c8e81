// Stand-in for the game's projectiles (not the game's code): fired from their prefabs, they fly, hit hurtboxes or the ground, and deal their damage or blast.
using System.Linq;
using UnityEngine;

namespace RoR2.Projectile
{
    public struct ProjectileImpactInfo
    {
        public Collider collider;
        public Vector3 estimatedPointOfImpact;
    }

    public interface IProjectileImpactBehavior { void OnProjectileImpact(ProjectileImpactInfo impactInfo); }

    public class TeamFilter : MonoBehaviour { public TeamIndex teamIndex = TeamIndex.None; }

    public struct FireProjectileInfo
    {
        public GameObject projectilePrefab, owner, target;
        public Vector3 position;
        public Quaternion rotation;
        public float damage, force;
        public bool crit;
        public DamageColorIndex damageColorIndex;
        public float? speedOverride;
    }

    public class ProjectileManager : MonoBehaviour
    {
        static ProjectileManager _instance;
        public static ProjectileManager instance => _instance ? _instance : (_instance = new GameObject("ProjectileManager").AddComponent<ProjectileManager>());
        public GameObject FireProjectile(FireProjectileInfo info)
        {
            if (!info.projectilePrefab) return null;
            // FireProjectileInfo.target is never handed to a ProjectileTargetComponent here, while
            // the game's manager passes the target on to the projectile.
            var g = Instantiate(info.projectilePrefab, info.position, info.rotation);
            World.Log($"[Projectile] {info.projectilePrefab.name} damage {info.damage:F1}");
            var c = g.GetComponent<ProjectileController>();
            if (c)
            {
                c.owner = info.owner;
                var ownerBody = info.owner ? info.owner.GetComponent<CharacterBody>() : null;
                c.teamFilter.teamIndex = ownerBody && ownerBody.teamComponent ? ownerBody.teamComponent.teamIndex : TeamIndex.None;
            }
            var d = g.GetComponent<ProjectileDamage>();
            if (d)
            {
                d.damage = info.damage; d.crit = info.crit; d.force = info.force; d.damageColorIndex = info.damageColorIndex;
            }
            var s = g.GetComponent<ProjectileSimple>();
            if (s && info.speedOverride.HasValue) s.desiredForwardSpeed = info.speedOverride.Value;
            return g;
        }
    }

    public class ProjectileController : MonoBehaviour
    {
        public GameObject owner, ghostPrefab;
        public float procCoefficient = 1f;
        public TeamFilter teamFilter => GetComponent<TeamFilter>() ?? gameObject.AddComponent<TeamFilter>();
        bool impacted;
        Vector3 last;
        bool moved;
        // The distance from a point to the path flown since the last step.
        float Gap(Vector3 p)
        {
            Vector3 a = moved ? last : transform.position, ab = transform.position - a;
            float t = ab.sqrMagnitude > 1e-8f ? Mathf.Clamp01(Vector3.Dot(p - a, ab) / ab.sqrMagnitude) : 0f;
            return Vector3.Distance(p, a + ab * t);
        }
        float Radius { get { var sc = GetComponent<SphereCollider>(); return sc ? sc.radius * transform.lossyScale.x : 0.5f; } }

        void FixedUpdate()
        {
            if (impacted) return;
            var ownerHc = owner ? owner.GetComponent<HealthComponent>() : null;
            // A hit is found by measuring each live hurtbox's distance to the path flown since the
            // last step, and the ground is taken as the plane y = 0. The game finds both through
            // physics colliders.
            var hit = HurtBox.Live().FirstOrDefault(h => h.healthComponent != ownerHc
                && FriendlyFireManager.ShouldDirectHitProceed(h.healthComponent, teamFilter.teamIndex)
                && Gap(h.transform.position) <= h.Radius + Radius);
            bool ground = transform.position.y - Radius <= 0f;
            last = transform.position; moved = true;
            if (!hit && !ground) return;
            var info = new ProjectileImpactInfo
            {
                collider = hit ? hit.collider : null,
                estimatedPointOfImpact = hit ? hit.transform.position : new Vector3(transform.position.x, 0, transform.position.z),
            };
            foreach (var b in GetComponents<IProjectileImpactBehavior>()) b.OnProjectileImpact(info);
            if (GetComponent<ProjectileSingleTargetImpact>() && hit) impacted = true;
        }
        internal HurtBox HurtBoxOf(Collider c) => c ? c.GetComponent<HurtBox>() : null;
    }

    public class ProjectileDamage : MonoBehaviour
    {
        public float damage, force;
        public bool crit;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
    }

    public class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed = 10f, lifetime = 5f;
        public bool updateAfterFiring;
        float age;
        void FixedUpdate()
        {
            transform.position += transform.forward * desiredForwardSpeed * Time.fixedDeltaTime;
            age += Time.fixedDeltaTime;
            if (age >= lifetime) Destroy(gameObject);
        }
    }

    public class ProjectileGhostController : MonoBehaviour { public bool inheritScaleFromProjectile; }
    public class ProjectileTargetComponent : MonoBehaviour { public Transform target; }

    /// <summary>
    /// Nothing here searches for targets, so these settings have no effect. The game's finder looks
    /// within its range and cone and fills in the projectile's target.
    /// </summary>
    public class ProjectileDirectionalTargetFinder : MonoBehaviour
    {
        public float lookRange = 20f, lookCone = 10f, targetSearchInterval = 0.1f;
        public bool onlySearchIfNoTarget, allowTargetLoss = true, testLoS, ignoreAir;
    }

    /// <summary>
    /// This stub never turns the projectile toward anything.
    /// </summary>
    public class ProjectileSteerTowardTarget : MonoBehaviour { public float rotationSpeed = 90f; public bool yAxisOnly; }

    /// <summary>
    /// This empty stub deals no damage over time, unlike the game's zone.
    /// </summary>
    public class ProjectileDotZone : MonoBehaviour { }

    public class ProjectileSingleTargetImpact : MonoBehaviour, IProjectileImpactBehavior
    {
        public bool destroyOnWorld = true;
        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            var c = GetComponent<ProjectileController>();
            var d = GetComponent<ProjectileDamage>();
            var h = c.HurtBoxOf(impactInfo.collider);
            if (h && h.healthComponent && d)
            {
                var info = new DamageInfo
                {
                    attacker = c.owner, inflictor = gameObject, damage = d.damage, crit = d.crit, position = impactInfo.estimatedPointOfImpact,
                    force = transform.forward * d.force, procCoefficient = c.procCoefficient, damageType = d.damageType, damageColorIndex = d.damageColorIndex,
                };
                h.healthComponent.TakeDamage(info);
                GlobalEventManager.instance.OnHitEnemy(info, h.healthComponent.gameObject);
            }
            if (h || destroyOnWorld) Destroy(gameObject);
        }
    }

    public class ProjectileImpactExplosion : MonoBehaviour, IProjectileImpactBehavior
    {
        public float blastRadius = 5f, blastDamageCoefficient = 1f, blastProcCoefficient = 1f, lifetime = 10f;
        public bool timerAfterImpact;
        public BlastAttack.FalloffModel falloffModel = BlastAttack.FalloffModel.Linear;
        public Vector3 bonusBlastForce;
        public GameObject explosionEffect, impactEffect, childrenProjectilePrefab;
        public bool fireChildren, destroyOnEnemy = true, destroyOnWorld = true;
        float age; bool exploded;

        /// <summary>
        /// The lifetime counts from spawn whether or not timerAfterImpact is set. Explode never
        /// fires child projectiles or shows impactEffect, although the game's component acts on
        /// those fields.
        /// </summary>
        void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age >= lifetime) Explode();
        }
        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            bool enemy = impactInfo.collider != null;
            if ((enemy && destroyOnEnemy) || (!enemy && destroyOnWorld)) Explode();
        }
        void Explode()
        {
            if (exploded) return;
            exploded = true;
            var c = GetComponent<ProjectileController>();
            var d = GetComponent<ProjectileDamage>();
            if (explosionEffect) EffectManager.SpawnEffect(explosionEffect, new EffectData { origin = transform.position, scale = blastRadius }, true);
            new BlastAttack
            {
                attacker = c ? c.owner : null, inflictor = gameObject, teamIndex = c ? c.teamFilter.teamIndex : TeamIndex.None,
                position = transform.position, radius = blastRadius, baseDamage = (d ? d.damage : 0f) * blastDamageCoefficient,
                baseForce = d ? d.force : 0f, bonusForce = bonusBlastForce, crit = d && d.crit, procCoefficient = blastProcCoefficient * (c ? c.procCoefficient : 1f),
                falloffModel = falloffModel, damageType = d ? d.damageType : default, damageColorIndex = d ? d.damageColorIndex : default,
                attackerFiltering = AttackerFiltering.NeverHitSelf,
            }.Fire();
            Destroy(gameObject);
        }
    }
}
