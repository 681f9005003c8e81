/*
 * Throws the big ball as two twin clones. OdamaRasengan picks the landing point, summons the twins
 * with their balls while the charge forms, and on release turns each twin into an OdamaStrike.
 * Each strike flies its twin in a staggered arc to its own spot beside the target and blasts
 * there, but only a strike that was given an attacker deals damage, so copies on other clients
 * play only the motion. OdamaOrb keeps each twin's ball over its head and then ahead of its palm
 * in the dive. The one OdamaPair shared by a launch lets only one connecting blast pay out the
 * Senjutsu burst.
 */
using System.Collections.Generic;
using EntityStates;
using KizunaMod;
using NarutoSageMod.Survivors.NarutoSage.Components;
using RoR2;
using RoR2.Orbs;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.SkillStates
{
    internal static class OdamaRasengan
    {
        // Four channelled pips make the full ball.
        public static bool Full(int poured) => poured >= SageStaticValues.maxCharges;

        // Bigger ball, bigger explosion: the size in the hands and the blast both scale with the pips.
        public static float OrbScale(int poured) => SageStaticValues.odamaOrbScale + poured * SageStaticValues.odamaOrbScalePerCharge;
        /// <summary>
        /// Example of the linear growth: with a base of 6 and 1 per pip, four pips would give a
        /// radius of 10; OrbScale and Damage follow the same pattern.
        /// </summary>
        public static float Radius(int poured) => SageStaticValues.odamaRadius + poured * SageStaticValues.odamaRadiusPerCharge;
        // Damage coefficient of the blast where a twin lands.
        public static float Damage(int poured) => SageStaticValues.odamaDamageCoefficient + poured * SageStaticValues.odamaDamagePerCharge;

        // Where it lands: the point under the aim, and never closer than a few metres ahead of the feet.
        public static Vector3 Target(CharacterBody body, Ray aim)
        {
            RaycastHit hit;
            Vector3 target;
            // First tries the aim ray itself out to odamaRange, stopping on terrain or on a
            // precise hitbox, so aiming at an enemy lands on it.
            if (Util.CharacterRaycast(body.gameObject, aim, out hit, SageStaticValues.odamaRange,
                              LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Ignore))
            {
                target = hit.point;
            }
            else
            {
                // Nothing hit: takes the far end of the aim and drops it straight down up to 40 m,
                // so a shot into open air still lands on the ground below; if that also misses,
                // the point stays where it is at full range.
                target = aim.GetPoint(SageStaticValues.odamaRange);
                if (Physics.Raycast(target, Vector3.down, out hit, 40f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                {
                    target = hit.point;
                }
            }
            Vector3 flat = target - body.footPosition;
            flat.y = 0f;
            // Compared on the flat only, so a point far below but close horizontally still counts
            // as too near.
            if (flat.magnitude < SageStaticValues.odamaMinRange)
            {
                Vector3 forward = aim.direction;
                forward.y = 0f;
                // Aiming straight up or down leaves no flat direction, so the body's facing is
                // used instead.
                forward = forward.sqrMagnitude > 0.001f ? forward.normalized : body.transform.forward;
                target = body.footPosition + forward * SageStaticValues.odamaMinRange;
                // Re-snaps the pushed-out point to the ground, searching from 3 m above it down to
                // 7 m below it.
                if (Physics.Raycast(target + Vector3.up * 3f, Vector3.down, out hit, 10f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                {
                    target = hit.point;
                }
            }
            return target;
        }

        // One twin on each side of the caster, forming the ball alongside it and then holding it.
        public static void Summon(SageCast cast, Transform model, float formTime, float startScale)
        {
            if (!model)
            {
                return;
            }
            float age = cast.age;
            // Sets the form clip's rate so it fits into formTime, e.g. a 1.2 s clip over a 0.6 s
            // form runs at 2x; the 0.05 floor keeps a tiny formTime from blowing up the rate.
            float speed = SageAnimator.ClipLength("OdamaFormClone") / Mathf.Max(0.05f, formTime);
            // side takes -1 and then 1, giving one twin on the left and one on the right.
            for (int side = -1; side <= 1; side += 2)
            {
                // A twin summoned late joins partway: past formTime it starts straight in the hold
                // clip, otherwise the form clip starts at the fraction of the form already
                // elapsed.
                SageClone clone = SageClone.Spawn(model, age >= formTime ? "OdamaHoldClone" : "OdamaFormClone",
                    0f, speed, false, Mathf.Clamp01(age / formTime));
                if (!clone)
                {
                    continue;
                }
                if (age < formTime)
                {
                    // Queues the hold clip for when the caster's form ends, so the twin switches
                    // at the same moment.
                    clone.PlayAfter("OdamaHoldClone", formTime - age);
                }
                Vector3 spot = model.position + model.right * side * SageStaticValues.odamaCloneSide + model.forward * SageStaticValues.odamaCloneAhead;
                RaycastHit hit;
                // Drops the spot onto ground found within 24 m below it, so twins stand on slopes
                // instead of floating at the caster's height.
                if (Physics.Raycast(spot + Vector3.up, Vector3.down, out hit, 25f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                {
                    spot = hit.point;
                }
                clone.transform.position = spot;
                // The twin's ball starts at the unpoured size times startScale, matching the
                // caster's ball at the start of its form.
                AddOrb(clone, OrbScale(0) * startScale);
                // Kept in the helper list so Launch can find it by the orb it carries.
                cast.helpers.Add(clone);
                PuffAt(clone.transform.position);
            }
        }

        // A Rasengan for the clone, held overhead until the dive hands it to the palm.
        static void AddOrb(SageClone clone, float scale)
        {
            if (!SageAssets.rasenganOrbPrefab)
            {
                return;
            }
            GameObject prefab = SageAssets.rasenganOrbPrefab;
            ChildLocator locator = clone.GetComponent<ChildLocator>();
            // The ball is parented to the twin, so destroying the twin when it lands removes the
            // ball too.
            GameObject ball = Object.Instantiate(prefab, clone.transform);
            OdamaOrb orb = ball.AddComponent<OdamaOrb>();
            orb.overhead = locator ? locator.FindChild("ShurikenPoint") : null;
            orb.palm = locator ? locator.FindChild("RasenganPoint") : null;
            // An unbounded step makes Grow snap straight to the given scale.
            orb.Grow(scale, float.MaxValue);
            // Particle size is capped so the particles stay with the shell.
            foreach (ParticleSystemRenderer particle in ball.GetComponentsInChildren<ParticleSystemRenderer>(true))
            {
                particle.maxParticleSize = 3f;
            }
        }

        /// <summary>
        /// Smoke puff for a twin appearing, raised 0.8 m so it sits around the body rather than at
        /// the feet.
        /// </summary>
        static void PuffAt(Vector3 position)
        {
            if (SageAssets.summonSmokeEffect)
            {
                EffectManager.SpawnEffect(SageAssets.summonSmokeEffect, new EffectData { origin = position + Vector3.up * 0.8f, scale = 0.6f }, false);
            }
        }

        /// <summary>
        /// Turns the twins into strikes at target. Twins already standing from Summon are reused,
        /// or else two are spawned on the spot with balls at the poured size. Attack data is filled
        /// only when authority is true, and a strike without an attacker lands without dealing
        /// damage.
        /// </summary>
        public static void Launch(CharacterBody body, bool authority, SageCast cast, Transform model, Vector3 target, int poured)
        {
            // Every helper already carrying an orb becomes a striker.
            List<SageClone> twins = new List<SageClone>();
            foreach (SageClone helper in cast.helpers)
            {
                if (helper && helper.GetComponentInChildren<OdamaOrb>())
                {
                    twins.Add(helper);
                }
            }
            // Fewer than two means the pair did not both form, e.g. a release before the twins
            // were summoned, so any leftovers are dismissed and a fresh pair is made.
            if (twins.Count < 2)
            {
                // Nothing stood waiting, so the twins are summoned now before anything is thrown.
                cast.DismissHelpers();
                twins.Clear();
                if (model)
                {
                    for (int side = -1; side <= 1; side += 2)
                    {
                        SageClone clone = SageClone.Spawn(model, "OdamaHoldClone", 0f, 1f, false, 0f);
                        if (clone)
                        {
                            // Placed beside the caster without the ground snap that Summon
                            // applies.
                            clone.transform.position = model.position + model.right * side * SageStaticValues.odamaCloneSide + model.forward * SageStaticValues.odamaCloneAhead;
                            AddOrb(clone, OrbScale(poured));
                            PuffAt(clone.transform.position);
                            twins.Add(clone);
                        }
                    }
                }
            }
            // The twins leave the cast's helper list before the cast is cleared; from here each
            // one is owned by its own strike.
            cast.helpers.Clear();
            cast.Clear();

            // One pair shared by both strikes, so only one of them can pay out the Senjutsu burst.
            var pair = new OdamaPair();
            Vector3 centre = Vector3.zero;
            foreach (SageClone twin in twins)
            {
                // Average position of the twins, the middle from which each side is judged.
                centre += twin.transform.position / twins.Count;
            }
            if (twins.Count == 0)
            {
                centre = body ? body.footPosition : target;
            }
            // Flat perpendicular to the line from centre to target: with the target straight ahead
            // of the centre, Cross(up, forward) points to the right.
            Vector3 across = Vector3.Cross(Vector3.up, target - centre);
            across = across.sqrMagnitude > 0.001f ? across.normalized : model ? model.right : Vector3.right;
            for (int i = 0; i < twins.Count; i++)
            {
                SageClone clone = twins[i];
                // Unparented while keeping its world position, so the flight is not dragged along
                // by the caster.
                clone.transform.SetParent(null, true);
                // A twin to the right of the centre line gets dir 1 and lands odamaSpread to the
                // right of the target, while the other lands the same distance to the left, so the
                // two blasts come down apart.
                float dir = Vector3.Dot(clone.transform.position - centre, across) >= 0f ? 1f : -1f;
                OdamaStrike strike = clone.gameObject.AddComponent<OdamaStrike>();
                strike.clone = clone;
                strike.end = target + across * dir * SageStaticValues.odamaSpread;
                // The first twin leaves at once and the second leaves odamaStagger seconds later.
                strike.delay = i * SageStaticValues.odamaStagger;
                strike.poured = poured;
                strike.pair = pair;
                // Only the authority copy gets attack data, so the blast is fired once rather than
                // on every client; each twin rolls its own crit.
                if (authority && body)
                {
                    strike.attacker = body.gameObject;
                    strike.team = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.Player;
                    strike.damageStat = body.damage;
                    strike.crit = body.RollCrit();
                }
            }
        }
    }

    // Shared by both strikes of a pair, so whichever of them makes contact pays the Senjutsu and the other cannot cash it as well.
    internal class OdamaPair
    {
        /// <summary>
        /// Set by the first blast of the pair that hits something while the caster knows Senjutsu.
        /// </summary>
        public bool cashed;
    }

    // The ball a twin carries: over the head while it holds and leaps, ahead of the palm once it dives.
    public class OdamaOrb : MonoBehaviour
    {
        public Transform overhead;   // over the head
        public Transform palm;       // handed off to
        public Vector3 lead;         // mid-flight motion, along which the ball leads the palm

        /// <summary>
        /// Moves the uniform scale toward target by at most step, reading the current size off the
        /// x axis.
        /// </summary>
        public void Grow(float target, float step)
        {
            float scale = transform.localScale.x;
            transform.localScale = Vector3.one * Mathf.MoveTowards(scale, target, step);
        }

        // Position follows the hand or the head; rotation is forced flat after.
        void LateUpdate()
        {
            // The offset scales with the ball's world size, so a bigger ball sits farther from the
            // hand or head.
            float radius = 0.16f * transform.lossyScale.x;
            // Only OdamaStrike sets lead, during the dive; until then the ball rides over the
            // head.
            if (lead.sqrMagnitude > 0.001f && palm)
            {
                transform.position = palm.position + lead.normalized * radius;
            }
            else if (overhead)
            {
                transform.position = overhead.position + Vector3.up * radius * 0.7f;
            }
            // World rotation is reset every frame so the ball does not tilt with the twin's pose.
            transform.rotation = Quaternion.identity;
        }
    }

    // One twin's throw: it leaps in an arc toward its spot, dives onto it and blasts where it lands.
    public class OdamaStrike : MonoBehaviour
    {
        public SageClone clone;
        public Vector3 end;
        public float delay;
        public int poured;
        internal OdamaPair pair;
        public GameObject attacker;
        public TeamIndex team;
        public float damageStat;
        public bool crit;
        Vector3 start;
        float flight;
        float height;
        float age;
        int phase;
        OdamaOrb orb;
        Vector3 last;

        /// <summary>
        /// Fixes the arc from where the twin stands when it starts. Example: 20 m away on level
        /// ground gives a height of 3 + 4 = 7 m, 5 m gives the floor of 4 and 50 m gives the cap of
        /// 12, plus half of any climb to a higher end.
        /// </summary>
        void Start()
        {
            start = transform.position;
            last = start;
            Vector3 flat = end - start;
            flat.y = 0f;
            float distance = flat.magnitude;
            // Flight time grows with flat distance from the minimum to the maximum, which is
            // reached at odamaRange; Lerp clamps, so any farther spot also takes the maximum.
            flight = Mathf.Lerp(SageStaticValues.odamaFlightTimeMin, SageStaticValues.odamaFlightTimeMax, distance / SageStaticValues.odamaRange);
            height = Mathf.Clamp(3f + 0.2f * distance, 4f, 12f) + Mathf.Max(0f, end.y - start.y) * 0.5f;
            orb = GetComponentInChildren<OdamaOrb>();
            if (flat.sqrMagnitude > 0.01f)
            {
                transform.rotation = Quaternion.LookRotation(flat.normalized);
            }
        }

        /// <summary>
        /// Moves the twin along its arc each frame once its stagger delay has passed.
        /// </summary>
        void Update()
        {
            age += Time.deltaTime;
            float elapsed = age - delay;
            if (elapsed < 0f)
            {
                return;
            }
            float t = Mathf.Clamp01(elapsed / flight);
            // Share of the flight spent rising to the apex.
            float apex = SageStaticValues.odamaRiseShare;
            if (phase == 0)
            {
                phase = 1;
                if (clone)
                {
                    // Rescales the leap clip so it lasts exactly the rising part of the flight.
                    clone.Play("OdamaLeapClone", SageAnimator.ClipLength("OdamaLeapClone") / (flight * apex), 0f);
                }
            }
            if (phase == 1 && t >= apex)
            {
                phase = 2;
                if (clone)
                {
                    clone.Play("OdamaDiveClone", 1f, 0f);
                }
            }
            // The height factor climbs from 0 to 1 at the apex along a quarter sine, then falls
            // back to 0 along a quarter cosine, so the arc starts and ends on the straight line
            // from start to end.
            float rise = t < apex
                ? Mathf.Sin((Mathf.PI * 0.5f) * t / apex)
                : Mathf.Cos((Mathf.PI * 0.5f) * (t - apex) / (1f - apex));
            Vector3 position = Vector3.Lerp(start, end, t) + Vector3.up * height * rise;
            transform.position = position;
            if (orb && phase == 2)
            {
                // Frame-to-frame motion during the dive, which OdamaOrb uses to put the ball ahead
                // of the palm.
                orb.lead = position - last;
            }
            last = position;
            if (t >= 1f)
            {
                Land();
            }
        }

        /// <summary>
        /// Stops further updates, fires the blast only on the copy that was given an attacker, then
        /// destroys the twin along with its ball.
        /// </summary>
        void Land()
        {
            enabled = false;
            if (attacker)
            {
                Blast();
            }
            Object.Destroy(gameObject);
        }

        /// <summary>
        /// Falloff is off, so everything in the radius takes full damage: the pip-scaled
        /// coefficient times the caster's damage stat.
        /// </summary>
        void Blast()
        {
            float radius = OdamaRasengan.Radius(poured);
            BlastAttack blast = new BlastAttack
            {
                attacker = attacker,
                inflictor = attacker,
                teamIndex = team,
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = end,
                radius = radius,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = OdamaRasengan.Damage(poured) * damageStat,
                baseForce = SageStaticValues.odamaForce,
                crit = crit,
                damageType = DamageTypeCombo.GenericSpecial,
                procCoefficient = 1f
            };
            KizunaMarks.Mark(blast, KizunaMarks.wind);
            int hits = blast.Fire().hitCount;
            CharacterBody body = attacker.GetComponent<CharacterBody>();
            int known = Senjutsu.Known(body);
            // The Senjutsu burst needs at least one hit and some known Senjutsu, and the shared
            // pair lets it fire for only one of the two blasts.
            if (hits > 0 && known > 0 && pair != null && !pair.cashed)
            {
                pair.cashed = true;
                Senjutsu.Burst(attacker, attacker, team, damageStat, body.RollCrit(), end, radius, known, DamageTypeCombo.GenericSpecial);
            }
            // Effects are sent to all clients, because this code runs only on the copy that fired
            // the blast.
            EffectManager.SpawnEffect(SageAssets.rasenganBlastEffect, new EffectData { origin = end, scale = radius }, true);
            EffectManager.SpawnEffect(SageAssets.impactEffect, new EffectData { origin = end, scale = radius * 0.5f }, true);
            EffectManager.SimpleSoundEffect(SageAssets.rasenganBlastSoundEvent.index, end, true);
            // The shake grows with the pips: four pips give an amplitude of 7 for 0.8 s, felt out
            // to three times the blast radius.
            ShakeEmitter.CreateSimpleShakeEmitter(end, new Wave { amplitude = 3f + poured, frequency = 25f, cycleOffset = 0f }, 0.4f + 0.1f * poured, radius * 3f, true);
        }
    }
}
