using KizunaMod;
using NarutoSageMod.Survivors.NarutoSage.Bonds;
using NarutoSageMod.Survivors.NarutoSage.SixTails;
using RoR2;
using RoR2.Orbs;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.Components
{
    /// <summary>
    /// Radius, reach and pull strength are all read from poured in Awake, so they reflect whatever
    /// poured holds when the component wakes.
    /// </summary>
    [RequireComponent(typeof(ProjectileController))]
    public class RasenShurikenController : MonoBehaviour, IProjectileImpactBehavior
    {
        const float tickPullForce = -500f;
        const float bladeReach = 0.75f;
        public int poured;
        float radius;
        float reach;
        ProjectileController controller;
        ProjectileDamage projectileDamage;
        ProjectileSimple simple;
        Rigidbody body;
        float age;
        bool burst;
        bool leapt;
        float burstAge;
        int ticksDone;
        int ticks = SageStaticValues.rasenShurikenTicks;
        Vector3 center;
        //Black Shuriken: Sasuke's mark on the target pops it into a longer field, fuller bite.
        float pullBoost = 1f;
        float sphereDuration = SageStaticValues.rasenShurikenSphereDuration;
        const float blackLonger = 1.3f;
        const float blackDamage = 1.6f;
        bool black;
        bool cashed;

        void Awake()
        {
            controller = GetComponent<ProjectileController>();
            projectileDamage = GetComponent<ProjectileDamage>();
            simple = GetComponent<ProjectileSimple>();
            body = GetComponent<Rigidbody>();
            radius = SkillStates.RasenShurikenCharge.SphereRadius(poured);
            // Blade reach is 0.75 × ScaleFactor × 1.6; for example, a ScaleFactor of 1 gives a
            // reach of 1.2.
            reach = bladeReach * SkillStates.RasenShurikenCharge.ScaleFactor(poured) * 1.6f;
            if (SkillStates.RasenShurikenCharge.Full(poured)) pullBoost = SageStaticValues.rasenShurikenFullPull;
        }

        void Start()
        {
            Util.PlaySound("Play_merc_R_slicingBlades_flight_loop", gameObject);
        }

        void OnDestroy()
        {
            Util.PlaySound("Stop_merc_R_slicingBlades_flight_loop", gameObject);
        }

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            // Only the server decides bursts, and once the shuriken has burst, further impacts are
            // ignored.
            if (!NetworkServer.active || burst) return;
            //The cast's own team never stops it; only a real impact bursts.
            HurtBox hurtBox = impactInfo.collider ? impactInfo.collider.GetComponent<HurtBox>() : null;
            // A hurtbox on the caster's own team is passed through without bursting.
            if (hurtBox && hurtBox.healthComponent && controller.teamFilter
                  && hurtBox.healthComponent.body && hurtBox.healthComponent.body.teamComponent
                     .teamIndex == controller.teamFilter.teamIndex)
                return;
            Burst(impactInfo.estimatedPointOfImpact);
        }

        //The pipeline's contact path is skipped while a controller is attached, and raw trigger hitboxes
        //do not always wake the rigidbody. So once the shuriken is field size, the shuriken itself reports
        //when it runs into an enemy, rather than waiting for the timeout.
        void FixedUpdate()
        {
            if (!NetworkServer.active) return;
            if (!burst)
            {
                age += Time.fixedDeltaTime;
                //Sage leaps only when the shuriken is actually about to take a target; otherwise it just
                //flies on to wherever it was pointed. Never from the start of flight.
                CharacterBody leapTarget = leapt ? null : Bonds.SageKizuna.HiraishinLeap(controller.owner, transform.position);
                if (leapTarget) { leapt = true; Burst(leapTarget.corePosition); return; }
                Vector3 hit;
                if (BladesTouchEnemy(out hit)) { Burst(hit); return; }
                // If nothing was reached within one second of flight, the shuriken bursts wherever
                // it is.
                if (age >= 1f) Burst(transform.position);
                return;
            }
            burstAge += Time.fixedDeltaTime;
            // Ticks are spread over ticks + 1 slots, so the last tick lands before the field ends;
            // for example, 1.5 s and 10 ticks give 0.136 s per slot, and the last tick falls at
            // 1.36 s.
            float perTick = sphereDuration / (ticks + 1);
            // Negative force pulls inward. Dividing by ticks keeps the total pull the same at any
            // attack speed; for example, radius 8 with 10 ticks gives −500 per tick (or −1500 when
            // fully charged).
            float pull = tickPullForce * pullBoost * radius / SageStaticValues.rasenShurikenRadius * SageStaticValues.rasenShurikenTicks / ticks;
            //Mobs judder, but they fly a few inches and stay in the field; all ten hits are already sure.
            int rumbleEvery = Mathf.Max(1, ticks / SageStaticValues.rasenShurikenTicks);
            // This is a loop rather than an if, so one long frame still fires every tick it
            // covered.
            while (ticksDone < ticks && burstAge >= (ticksDone + 1) * perTick)
            {
                ticksDone++;
                Blast(SageStaticValues.rasenShurikenTickDamageCoefficient, SageStaticValues.rasenShurikenTickProcCoefficient, pull);
                // One rumble for every whole second's worth of ticks.
                if (ticksDone % rumbleEvery == 0)
                    EffectManager.SimpleSoundEffect(SageAssets.rasenShurikenTickSoundEvent.index, center, true);
            }
            if (burstAge >= sphereDuration)
            {
                //Sasuke's Enton gets one last check here; if it turns the shuriken black, the field starts over longer.
                Enton();
                //Black Shuriken holds its field a beat longer and ends in the Enton blast.
                if (burstAge < sphereDuration) return;
                // The closing blast uses five times the tick coefficient, a full proc and no pull.
                Blast(SageStaticValues.rasenShurikenFinalDamageCoefficient, 1f, 0f);
                EffectManager.SpawnEffect(black && SageAssets.entonBlastEffect
                      ? SageAssets.entonBlastEffect : SageAssets.rasenganBlastEffect,
                      new EffectData { origin = center, scale = radius * 0.6f }, true);
                Destroy(gameObject);
            }
        }

        //A target already carrying Sasuke's Enton turns the whole shuriken black: a longer field
        //and fuller damage.
        void Enton()
        {
            // Once the shuriken is black, it is never checked again, so the lengthened field is
            // granted only once.
            if (black) return;
            CharacterBody owner = controller.owner ? controller.owner.GetComponent<CharacterBody>() : null;
            if (Kizuna.CharacterOf(owner) != "NarutoSageBody") return;
            //Whoever else has the shuriken in its radius is what matters.
            CharacterBody mark = null;
            foreach (Collider hit in Physics.OverlapSphere(center, radius,
                         LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide))
            {
                HurtBox zone = hit.GetComponent<HurtBox>();
                CharacterBody target = zone && zone.healthComponent ? zone.healthComponent.body : null;
                if (!target || !zone.healthComponent.alive) continue;
                GameObject src = Kizuna.SourceOf("SasukeMangekyou.Burning", target);
                CharacterBody sasuke = src ? src.GetComponent<CharacterBody>() : null;
                if (!Kizuna.Is(sasuke, "SasukeMangekyouBody") || !Kizuna.AreBonded(sasuke, owner)) continue;
                mark = sasuke;
                break;
            }
            NetworkIdentity ident = GetComponent<NetworkIdentity>();
            // Without a NetworkIdentity, the caster id passed on is 0.
            uint caster = ident ? ident.netId.Value : 0;
            if (!mark || !KizunaMod.KizunaReactions.Fire("TeamUp.BlackShuriken", mark, owner, center, 0u, caster, radius)) return;
            black = true;
            // For example, 1.5 s × 1.3 = 1.95 s.
            sphereDuration = sphereDuration * blackLonger;
            // Resetting the age and tick count runs a full set of ticks again across the longer
            // field.
            burstAge = 0f;
            ticksDone = 0;
            if (pullBoost > 1f)
                ShakeEmitter.CreateSimpleShakeEmitter(center, new Wave { amplitude = 4f, frequency = 20f, cycleOffset = 0f }, sphereDuration, radius * 2.5f, true);
        }

        //The sphere's own wall: anywhere a blade touches an enemy is already a burst, not just the radius.
        bool BladesTouchEnemy(out Vector3 point)
        {
            point = transform.position;
            return EnemyWithin(point, reach);
        }

        //Anything hostile that can be hurt from there - a wall of death passes through everyone on its team.
        bool EnemyWithin(Vector3 point, float reach)
        {
            TeamIndex team = controller.teamFilter ? controller.teamFilter.teamIndex : TeamIndex.None;
            Collider[] inside = Physics.OverlapSphere(point, reach, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide);
            for (int i = 0; i < inside.Length; i++)
            {
                HurtBox box = inside[i].GetComponent<HurtBox>();
                if (!box || !box.healthComponent || !box.healthComponent.alive) continue;
                // The owner never counts as an enemy, even if the friendly-fire rules would let
                // the hit proceed.
                if (controller.owner && box.healthComponent.gameObject == controller.owner) continue;
                if (!FriendlyFireManager.ShouldDirectHitProceed(box.healthComponent, team)) continue;
                return true;
            }
            return false;
        }

        void Burst(Vector3 point)
        {
            burst = true;
            center = point;
            CharacterBody owner = controller.owner ? controller.owner.GetComponent<CharacterBody>() : null;
            // The tick count follows attack speed at burst time: 1.5 gives 15 ticks, and the count
            // never drops below 1.
            ticks = Mathf.Max(1, Mathf.RoundToInt(SageStaticValues.rasenShurikenTicks * (owner ? owner.attackSpeed : 1f)));
            // Flight is stopped and the colliders are switched off, so the field stays put and
            // raises no further impacts.
            if (simple) simple.enabled = false;
            if (body)
            {
                body.velocity = Vector3.zero;
                body.isKinematic = true;
            }
            transform.position = point;
            foreach (Collider c in GetComponentsInChildren<Collider>()) c.enabled = false;
            //The filled sphere that will be the battlefield's surface.
            EffectManager.SpawnEffect(SageAssets.rasenShurikenBurstEffect,
                new EffectData { origin = center, scale = radius }, true);
            // Only a fully charged throw sets pullBoost above 1, so only that throw shakes the
            // screen.
            if (pullBoost > 1f)
                ShakeEmitter.CreateSimpleShakeEmitter(center, new Wave { amplitude = 4f, frequency = 20f, cycleOffset = 0f }, SageStaticValues.rasenShurikenSphereDuration, radius * 2.5f, true);
        }

        //One detonation for everything Senjutsu, not once per tick.
        void Cash()
        {
            // Cashing happens at most once per shuriken, and only after an enemy is inside the
            // field; until then, every blast tries again.
            if (cashed || !EnemyWithin(center, radius)) return;
            cashed = true;
            CharacterBody owner = controller.owner ? controller.owner.GetComponent<CharacterBody>() : null;
            int n = Senjutsu.Spend(owner, true);
            // An empty bank leaves no extra blast, but the shuriken still counts as cashed.
            if (n <= 0) return;
            Senjutsu.Burst(controller.owner, gameObject, controller.teamFilter ? controller.teamFilter.teamIndex : TeamIndex.None,
                projectileDamage.damage, projectileDamage.crit, center, radius, n, DamageTypeCombo.GenericSpecial);
        }

        void Blast(float damageCoefficient, float procCoefficient, float force)
        {
            Cash();
            // Enton runs before the multiplier, so the tick that turns the shuriken black already
            // deals the fuller damage.
            Enton();
            if (black) damageCoefficient *= blackDamage;
            BlastAttack blast = new BlastAttack
            {
                attacker = controller.owner, inflictor = gameObject,
                teamIndex = controller.teamFilter ? controller.teamFilter.teamIndex : TeamIndex.None,
                //The field only fights enemies; its owner is standing in it.
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = center, radius = radius, falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = projectileDamage.damage * damageCoefficient * (1f + poured * SageStaticValues.rasenShurikenDamagePerCharge),
                crit = projectileDamage.crit, damageType = projectileDamage.damageType,
                damageColorIndex = projectileDamage.damageColorIndex, procCoefficient = procCoefficient,
                baseForce = force
            };
            KizunaMod.KizunaMarks.Mark(blast, KizunaMod.KizunaMarks.wind);
            blast.Fire();
        }
    }
}
