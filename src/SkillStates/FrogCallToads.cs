/*
 * Summons two toads that land in front of the caster, croak once, and then vanish. Summon builds a
 * new controller object, stores the caster and a unit aim direction, and calls Place. Place spawns
 * the toads on the ground to the left and right of the horizontal aim, and records their midpoint
 * as origin. Update counts time, fires Croak once when frogCallDelay is reached, and removes
 * everything at 1.4 s. Croak plays the sound, effect and camera shake at origin on every instance
 * that runs it, but Wave deals the cone of damage only on the server.
 */
using NarutoSageMod.Modules;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.SkillStates
{
    // The summoned toad pair lands in front of the caster, croaks a wave, and leaves again.
    public class FrogCallToads : MonoBehaviour
    {
        public static void Summon(CharacterBody body, Vector3 direction)
        {
            if (!body) return;
            // A direction of nearly zero length cannot be normalized, so the caster's aim is used
            // instead, or the body's forward when there is no input bank.
            if (direction.sqrMagnitude < 0.001f) direction = body.inputBank ? body.inputBank.aimDirection : body.transform.forward;
            FrogCallToads call = new GameObject("SageFrogCall").AddComponent<FrogCallToads>();
            call.body = body;
            // The direction is stored normalized because Wave uses it as the search direction and
            // multiplies it by frogCallForce for knockback.
            call.direction = direction.normalized;
            // Place reads body and direction, so both are assigned before it is called.
            call.Place();
        }

        private void Place()
        {
            Vector3 flat = direction;
            flat.y = 0f;
            // When the aim points almost straight up or down, its horizontal part is close to
            // zero, so the toads face the body's forward instead and LookRotation gets a usable
            // vector.
            flat = flat.sqrMagnitude > 0.001f ? flat.normalized : body.transform.forward;
            // Cross(up, flat) is horizontal and at right angles to the aim: for flat = (0,0,1) it
            // gives (1,0,0). Toad 0 therefore lands at -side (left) and toad 1 at +side (right).
            Vector3 side = Vector3.Cross(Vector3.up, flat);
            Vector3 feet = body.footPosition;
            GameObject[] prefabs = { SageAssets.fukasakuPrefab, SageAssets.shimaPrefab };
            Vector3 center = Vector3.zero;
            // The toads array and the prefab array both hold two entries, so i indexes both.
            for (int i = 0; i < toads.Length; i++)
            {
                Vector3 spot = Ground(feet + flat * SageStaticValues.frogCallToadsAhead + side * (i == 0 ? -SageStaticValues.frogCallToadsApart : SageStaticValues.frogCallToadsApart), feet);
                // Each spot is added to center before the missing-prefab check, so origin stays at
                // the midpoint even if a prefab is absent. For spots at x = -2 and x = 2, center
                // has x = 0.
                center += spot / toads.Length;
                // A missing prefab leaves its slot null and also skips its smoke puff; Update and
                // OnDestroy both step over null slots.
                if (!prefabs[i]) continue;
                toads[i] = Instantiate(prefabs[i], spot, Quaternion.LookRotation(flat));
                toads[i].transform.localScale = Vector3.one * SageStaticValues.frogCallToadScale;
                Animator animator = toads[i].GetComponentInChildren<Animator>();
                if (animator)
                {
                    animator.speed = 1.6675f;
                    animator.Play("Land", 0, 0f);
                    // Evaluating the animator with a zero time step applies the Land pose at once,
                    // so the toad does not first appear in its default pose.
                    animator.Update(0f);
                }
                // A puff of smoke as each toad pops into place.
                Puff(spot + Vector3.up * 2.4f, 0.5f);
            }
            // origin sits 0.8 above the midpoint, and Croak uses it for the sound, the effect, the
            // shake and the damage search.
            origin = center + Vector3.up * 0.8f;
            // The controller is moved before the summon sound plays on it, so the sound comes from
            // the toads and not from the world origin.
            transform.position = origin;
            Util.PlaySound(SageSounds.summonPuff, gameObject);
        }

        // The ground under a spot; falls back to the feet's height when there's nothing
        // within reach.
        private static Vector3 Ground(Vector3 spot, Vector3 feet)
        {
            // The ray starts 2 units above the feet at the spot's x and z and runs 5 units down.
            // It only finds world-layer ground between feet.y + 2 and feet.y - 3, and ignores
            // triggers.
            if (Physics.Raycast(new Vector3(spot.x, feet.y + 2f, spot.z), Vector3.down, out RaycastHit hit, 5f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                return hit.point;
            }
            return new Vector3(spot.x, feet.y, spot.z);
        }

        private static void Puff(Vector3 at, float radius)
        {
            // Without the smoke asset the puff is skipped. The radius is passed as the effect's
            // scale, and the last argument false keeps the effect local rather than sending it
            // over the network.
            if (SageAssets.summonSmokeEffect)
            {
                EffectManager.SpawnEffect(SageAssets.summonSmokeEffect, new EffectData { origin = at, scale = radius }, false);
            }
        }

        private CharacterBody body;
        // The toads leave on their own, 1.4 s after summoning.
        private readonly GameObject[] toads = new GameObject[2];
        private Vector3 direction;
        private Vector3 origin;
        private float age;
        private bool croaked;

        private void Update()
        {
            age += Time.deltaTime;
            // The croaked flag makes the croak fire only once. It is checked before the 1.4 s
            // exit, so a frame that passes both times still croaks before the toads are removed.
            if (!croaked && age >= SageStaticValues.frogCallDelay)
            {
                croaked = true;
                Croak();
            }
            if (age >= 1.4f)
            {
                foreach (GameObject toad in toads)
                {
                    if (!toad) continue;
                    Puff(toad.transform.position + Vector3.up * 0.6f, 0.6f);
                    Destroy(toad);
                }
                Util.PlaySound(SageSounds.summonPuff, gameObject);
                // The toads are destroyed before the controller. OnDestroy then skips slots that
                // are already gone.
                Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            // If the controller is destroyed by anything other than the timer, this loop makes
            // sure the toads do not outlive it.
            foreach (GameObject toad in toads)
            {
                if (toad) Destroy(toad);
            }
        }

        private void Croak()
        {
            // The croak plays from its own short-lived object at origin, which is destroyed after
            // frogCallLength, so the sound does not depend on this controller's 1.4 s lifetime.
            GameObject croakSource = new GameObject("SageFrogCallCroak");
            croakSource.transform.position = origin;
            Util.PlaySound(SageSounds.frogCall, croakSource);
            Destroy(croakSource, SageSounds.frogCallLength);
            if (SageAssets.frogCallEffect)
            {
                EffectManager.SpawnEffect(SageAssets.frogCallEffect, new EffectData
                {
                    origin = origin,
                    rotation = Util.QuaternionSafeLookRotation(direction)
                }, false);
            }
            ShakeEmitter.CreateSimpleShakeEmitter(origin, new Wave
            {
                amplitude = 1.2f,
                frequency = 30f,
                cycleOffset = 0f
            }, 0.3f, 20f, true);
            // Damage is applied only on the server and only while the caster still exists, because
            // Wave reads the caster's team, damage stat and crit roll.
            if (NetworkServer.active && body)
            {
                Wave();
            }
        }

        // The croak damages and knocks back foes in a cone ahead of the toads.
        private void Wave()
        {
            // A caster with no team component is treated as being on the Player team.
            TeamIndex team = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.Player;
            // The search starts 2 units behind origin so foes pressed against the toads still fall
            // inside the cone, and the 27-unit range is measured from that point.
            // filterByDistinctEntity means each foe is hit only once.
            BullseyeSearch search = new BullseyeSearch
            {
                teamMaskFilter = TeamMask.GetEnemyTeams(team),
                filterByLoS = true,
                filterByDistinctEntity = true,
                searchOrigin = origin - direction * 2f,
                searchDirection = direction,
                maxDistanceFilter = 27f,
                maxAngleFilter = SageStaticValues.frogCallAngle,
                sortMode = BullseyeSearch.SortMode.Distance
            };
            search.RefreshCandidates();
            search.FilterOutGameObject(body.gameObject);
            foreach (HurtBox box in search.GetResults())
            {
                HealthComponent health = box ? box.healthComponent : null;
                // Hurtboxes without a health component, or whose owner is already dead, are
                // skipped.
                if (!health || !health.alive) continue;
                DamageInfo info = new DamageInfo
                {
                    attacker = body.gameObject,
                    inflictor = body.gameObject,
                    damage = SageStaticValues.frogCallDamageCoefficient * body.damage,
                    crit = body.RollCrit(),
                    position = box.transform.position,
                    force = direction * SageStaticValues.frogCallForce,
                    procCoefficient = 1f,
                    damageType = DamageTypeCombo.GenericUtility,
                    damageColorIndex = DamageColorIndex.Default,
                    inflictedHurtbox = box
                };
                health.TakeDamage(info);
                // After the damage, the on-hit and on-hit-all events are raised with proc
                // coefficient 1, so on-hit item effects can trigger from the croak.
                GlobalEventManager.instance.OnHitEnemy(info, health.gameObject);
                GlobalEventManager.instance.OnHitAll(info, health.gameObject);
                if (health.alive)
                {
                    CharacterBody target = health.body;
                    SetStateOnHurt hurt = health.GetComponent<SetStateOnHurt>();
                    // A champion or boss is never stunned, even if it can be stunned. A normal foe
                    // is stunned only if it has a SetStateOnHurt that allows stuns; otherwise it
                    // gets Slow50 for frogCallSlowDuration.
                    if (!(target && (target.isChampion || target.isBoss)) && hurt && hurt.canBeStunned)
                    {
                        hurt.SetStun(SageStaticValues.frogCallStunDuration);
                    }
                    else if (target)
                    {
                        // Bosses and unstunnable targets are slowed instead.
                        target.AddTimedBuff(RoR2Content.Buffs.Slow50, SageStaticValues.frogCallSlowDuration);
                    }
                }
            }
        }
    }
}
