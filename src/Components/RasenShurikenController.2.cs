using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;
using KizunaMod;
using NarutoSageMod.Survivors.NarutoSage.SkillStates;

namespace NarutoSageMod.Survivors.NarutoSage.Components
{
    /// <summary>
    /// Flies until its blades meet something or a second passes, then holds in place: ticking
    /// blasts pull enemies to the centre, then one final burst.
    /// </summary>
    [RequireComponent(typeof(ProjectileController))]
    public class RasenShurikenController : MonoBehaviour, IProjectileImpactBehavior
    {
        public int poured;

        private ProjectileController controller;
        private ProjectileDamage projectileDamage;
        private ProjectileSimple simple;
        private Rigidbody body;
	private float radius;
	/// <summary>Reach of the blades, inside which a touch is the hit.</summary>
	private float reach;

	/// <summary>The blades' reach at base scale.</summary>
	private const float bladeReach = 0.75f;
	private float age;
        private float pullBoost = 1f;
        private bool burst;
        private float burstAge;
        /// <summary>
        /// Replaced in Burst by a count scaled by attack speed.
        /// </summary>
        private int ticks = 10;
        private int ticksDone;
        private Vector3 center;
        private bool cashed;

        // How hard each tick throws people at the centre, in the game's own force scale.
        private const float tickPullForce = -500f;

	private void Awake()
	{
            controller = GetComponent<ProjectileController>();
            projectileDamage = GetComponent<ProjectileDamage>();
            simple = GetComponent<ProjectileSimple>();
            body = GetComponent<Rigidbody>();
	    // Sizes are read from poured in Awake, so poured must already be set by then.
	    radius = RasenShurikenCharge.SphereRadius(poured);
	    float scale = RasenShurikenCharge.ScaleFactor(poured);
	    // At scale 1 the blades reach 0.75 × 1.6 = 1.2.
	    reach = bladeReach * scale * 1.6f;
	    if (RasenShurikenCharge.Full(poured))
	    {
	        // A fully charged shot pulls three times harder and also shakes the camera when it
	        // bursts.
	        pullBoost = 3f;
	    }
	}

	private void Start()
	{
	    RoR2.Util.PlaySound("Play_merc_R_slicingBlades_flight_loop", gameObject);
	}

	private void OnDestroy()
	{
	    RoR2.Util.PlaySound("Stop_merc_R_slicingBlades_flight_loop", gameObject);
	}

	public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            if (!NetworkServer.active || burst)
            {
                return;
            }
            HurtBox hurtBox = impactInfo.collider ? impactInfo.collider.GetComponent<HurtBox>() : null;
            // Hitting an ally's hurt box does not burst it; anything else, walls included, does.
            if ((bool)hurtBox && (bool)hurtBox.healthComponent && (bool)controller.teamFilter && hurtBox.healthComponent.body && hurtBox.healthComponent.body.teamComponent.teamIndex == controller.teamFilter.teamIndex)
            {
                return;
            }
            this.Burst(impactInfo.estimatedPointOfImpact);
        }

        private void FixedUpdate()
        {
            if (!NetworkServer.active)
            {
                return;
            }
            if (!burst)
            {
                age += Time.fixedDeltaTime;
	        if (BladesTouchEnemy(out Vector3 hit))
	        {
	            Burst(hit);
	            return;
	        }
                // If nothing has touched it after one second, it bursts where it is.
                if (age >= 1f)
                {
                    Burst(transform.position);
                }
                return;
            }
	    // The duration is fixed; speed scales the RATE of the ticks, not how long they run.
	    // Otherwise a faster-attacking player finishes early and the real burst fires too soon.
	    burstAge += Time.fixedDeltaTime;
            // Ten ticks are spaced 1.5 / 11 ≈ 0.136 apart, so the last tick falls before the final
            // burst at 1.5.
            float step = 1.5f / (ticks + 1);
            // Dividing by ticks keeps the total pull the same at any attack speed; a negative
            // force pulls inward.
            float pull = tickPullForce * pullBoost * radius * 0.125f * 10f / ticks;
            // With more than 10 ticks the sound plays only on every ticks/10-th tick, about ten
            // times in all.
            int every = Mathf.Max(1, ticks / 10);
            // The loop fires every tick now due, so a long frame does not skip ticks.
            while (ticksDone < ticks && burstAge >= (ticksDone + 1) * step)
            {
                ticksDone++;
                Blast(1f, 0.5f, pull);
                if (ticksDone % every == 0)
                {
                    EffectManager.SimpleSoundEffect(SageAssets.rasenShurikenTickSoundEvent.index, center, true);
                }
            }
            if (burstAge >= 1.5f)
            {
                // The final blast deals five times the damage and has no pull.
                Blast(5f, 1f, 0f);
                EffectManager.SpawnEffect(SageAssets.rasenganBlastEffect, new EffectData
                {
                    origin = center,
                    scale = radius * 0.6f,
                }, true);
                GameObject.Destroy(gameObject);
            }
        }

	/// <summary>
	/// Checked against the blades' own reach rather than the burst's sphere.
	/// </summary>
	private bool BladesTouchEnemy(out Vector3 point)
	{
	    point = transform.position;
	    return EnemyWithin(point, reach);
	}

	private bool EnemyWithin(Vector3 point, float reach)
	{
		TeamIndex ownTeam = (bool)controller.teamFilter ? controller.teamFilter.teamIndex : TeamIndex.None;
		Collider[] hits = Physics.OverlapSphere(point, reach, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide);
		foreach (Collider collider in hits)
		{
			HurtBox component = collider.GetComponent<HurtBox>();
			if ((bool)component && (bool)component.healthComponent && component.healthComponent.alive)
			{
				// The owner is skipped by name, since team filtering alone might still let the
				// owner through.
				if ((bool)controller.owner && component.healthComponent.gameObject == controller.owner)
				{
					continue;
				}
				if (FriendlyFireManager.ShouldDirectHitProceed(component.healthComponent, ownTeam))
				{
					return true;
				}
			}
		}
		return false;
	}

        private void Burst(Vector3 point)
        {
            burst = true;
            center = point;
            CharacterBody owner = controller.owner ? controller.owner.GetComponent<CharacterBody>() : null;
            // Attack speed 1.5 gives 15 ticks; there is always at least one.
            ticks = Mathf.Max(1, Mathf.RoundToInt(10f * (owner ? owner.attackSpeed : 1f)));
            if ((bool)simple)
            {
                simple.enabled = false;
            }
            if ((bool)body)
            {
                body.velocity = Vector3.zero;
                // It stops and stays in place for the whole burst; with colliders off it cannot be
                // hit again.
                body.isKinematic = true;
            }
            transform.position = point;
            Collider[] componentsInChildren = GetComponentsInChildren<Collider>();
            foreach (Collider collider in componentsInChildren)
            {
                collider.enabled = false;
            }
            EffectManager.SpawnEffect(SageAssets.rasenShurikenBurstEffect, new EffectData
            {
                origin = center,
                scale = radius,
            }, true);
            if (pullBoost > 1f)
            {
                ShakeEmitter.CreateSimpleShakeEmitter(center, new Wave
                {
                    amplitude = 4f,
                    frequency = 20f,
                    cycleOffset = 0f,
                }, 1.5f, radius * 2.5f, true);
            }
        }

        /// <summary>
        /// Once, when an enemy is inside the sphere, spends the owner's senjutsu on an extra burst.
        /// </summary>
	private void Cash()
	{
	    if (cashed)
	    {
	        return;
	    }
	    // Checked before every blast until an enemy is inside, so senjutsu is spent at most once
	    // per shot.
	    if (!EnemyWithin(center, radius))
	    {
	        return;
	    }
	    cashed = true;
	    int stacks = Senjutsu.Spend(controller.owner ? controller.owner.GetComponent<CharacterBody>() : null, true);
	    if (stacks > 0)
	    {
	        Senjutsu.Burst(controller.owner, gameObject, controller.teamFilter ? controller.teamFilter.teamIndex : TeamIndex.None, projectileDamage.damage, projectileDamage.crit, center, radius, stacks, DamageTypeCombo.GenericSpecial);
	    }
	}

	private void Blast(float damageCoefficient, float procCoefficient, float force)
	{
	    Cash();
            Vector3 targetPosition = center;
            BlastAttack blastAttack = new BlastAttack();
            blastAttack.attacker = controller.owner;
            blastAttack.inflictor = gameObject;
            blastAttack.teamIndex = (bool)controller.teamFilter ? controller.teamFilter.teamIndex : TeamIndex.None;
            blastAttack.attackerFiltering = AttackerFiltering.NeverHitSelf;
            blastAttack.position = targetPosition;
            blastAttack.radius = radius;
            blastAttack.falloffModel = BlastAttack.FalloffModel.None;
            // Each point poured adds 35% damage: 2 points gives 1.7×.
            float senjutsu = 1f + poured * 0.35f;
            blastAttack.baseDamage = projectileDamage.damage * damageCoefficient * senjutsu;
            blastAttack.crit = projectileDamage.crit;
            blastAttack.damageType = projectileDamage.damageType;
            blastAttack.damageColorIndex = projectileDamage.damageColorIndex;
            blastAttack.procCoefficient = procCoefficient;
            blastAttack.baseForce = force;
            KizunaMarks.Mark(blastAttack, KizunaMarks.wind);
            blastAttack.Fire();
        }
    }
}
