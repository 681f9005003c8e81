/*
 * Runs the Chakra Cannon item on the server. Init registers the ready buff, and each body's
 * Behavior subscribes to server-side skill activations in Start. A secondary use while the buff is
 * up removes the buff and loads a volley count into pending. FixedUpdate then spends that count
 * one blast per gap, and separately re-adds the buff once it has been missing for recharge
 * seconds. Init must run before any Behavior ticks, because FixedUpdate does nothing while
 * readyBuff is null.
 */
using NarutoSageMod.Survivors.NarutoSage.SixTails;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.Items
{
    // Chakra Cannon item. A ready buff recharges every few seconds; using
    // the secondary while it is up spends it and fires a fan of cannon
    // blasts, more with stacks. At three stacks, every second volley also
    // fires a bijuudama.
    public static class ChakraCannonItem
    {
        /// <summary>
        /// Seconds the body must go without the buff before it is given back; the timer only
        /// advances while the buff is absent.
        /// </summary>
        public const float recharge = 4f;
        /// <summary>
        /// Blasts per volley, indexed by tier minus one; tiers two and three both fire five.
        /// </summary>
        static readonly int[] shots = { 3, 5, 5 };
        const float damage = 5.5f;
        const float bijuuDamage = 55f;
        const int bijuuEvery = 2;
        /// <summary>
        /// Seconds between blasts, so a five-blast volley ends 4 × 0.12 = 0.48 s after its first
        /// shot.
        /// </summary>
        const float gap = 0.12f;
        /// <summary>
        /// Sideways offset per step from the middle of the fan, measured against a forward length
        /// of 40, so neighbouring blasts sit about 3.6 degrees apart.
        /// </summary>
        const float spread = 2.5f;

        public static BuffDef readyBuff;

        public static void Init(AssetBundle bundle)
        {
            readyBuff = Modules.Content.CreateAndAddBuff("NarutoSageCannonReady",
                bundle.LoadAsset<Sprite>("texNarutoSageCannonReadyBuffIcon"),
                new Color(1f, 0.3f, 0.1f), false, false);
        }

        public class Behavior : CharacterBody.ItemBehavior
        {
            float charging;
            /// <summary>
            /// True only where Start subscribed, which is on the server; it gates FixedUpdate and
            /// the unsubscribe in OnDestroy, so both do nothing on clients.
            /// </summary>
            bool listening;
            /// <summary>
            /// pending counts blasts still to fire and volley is the size of the current fan; Fire
            /// uses both to place each blast.
            /// </summary>
            int pending;
            int volley;
            /// <summary>
            /// Counts tier-three activations toward the next bijuudama.
            /// </summary>
            int uses;
            float nextShot;

            void Start()
            {
                if (!NetworkServer.active || !body)
                {
                    return;
                }
                body.onSkillActivatedServer += OnSkillActivated;
                listening = true;
            }

            void OnDestroy()
            {
                if (!listening || !body)
                {
                    return;
                }
                // Unsubscribes, then takes the buff away so it does not stay on a body that has
                // lost the item.
                body.onSkillActivatedServer -= OnSkillActivated;
                if (NetworkServer.active && readyBuff && body.HasBuff(readyBuff))
                {
                    body.RemoveBuff(readyBuff);
                }
            }

            void FixedUpdate()
            {
                if (!listening || !body || !readyBuff)
                {
                    return;
                }
                if (pending > 0)
                {
                    nextShot -= Time.fixedDeltaTime;
                    if (nextShot <= 0f)
                    {
                        nextShot = gap;
                        pending--;
                        // pending is decremented first, so a three-blast volley gives indices 3 -
                        // 2 - 1 = 0, then 1, then 2, sweeping the fan from left to right.
                        Fire(volley - pending - 1);
                    }
                }
                // Blasts keep firing while the buff recharges; this early return only skips the
                // recharge when the buff is already up.
                if (body.HasBuff(readyBuff))
                {
                    return;
                }
                charging += Time.fixedDeltaTime;
                if (charging < recharge)
                {
                    return;
                }
                // Resetting to zero makes the next recharge a full wait once this buff is spent.
                charging = 0f;
                body.AddBuff(readyBuff);
            }

            void OnSkillActivated(GenericSkill skill)
            {
                SkillLocator locator = body.skillLocator;
                // Other skills, uses without the buff and a missing cannon prefab all return here
                // before anything is spent.
                if (!locator || skill != locator.secondary || !body.HasBuff(readyBuff) || !SixTailsContent.cannonProjectile)
                {
                    return;
                }
                body.RemoveBuff(readyBuff);
                // Stacks above three act as three, so five stacks still fire five blasts.
                int tier = Mathf.Clamp(stack, 1, 3);
                pending = volley = shots[tier - 1];
                // A zero countdown makes FixedUpdate fire the first blast on its next tick.
                nextShot = 0f;
                Util.PlaySound(SixTailsSounds.cannonShot, gameObject);
                // Because of the short-circuit, uses only counts at tier three. With bijuuEvery 2,
                // the ball comes on the second, fourth and later such uses, alongside that use's
                // volley.
                if (tier >= 3 && ++uses >= bijuuEvery)
                {
                    uses = 0;
                    FireBall();
                }
            }

            // One bijūdama along the aim.
            void FireBall()
            {
                GameObject prefab = SixTailsContent.BijuudamaProjectile(99);
                if (!prefab)
                {
                    return;
                }
                InputBankTest input = body.inputBank;
                // Falls back to the body's core and facing when there is no input bank.
                Ray aim = input ? new Ray(input.aimOrigin, input.aimDirection) : new Ray(body.corePosition, body.transform.forward);
                ProjectileManager.instance.FireProjectile(new FireProjectileInfo
                {
                    projectilePrefab = prefab,
                    position = aim.origin,
                    rotation = Util.QuaternionSafeLookRotation(aim.direction),
                    owner = gameObject,
                    damage = body.damage * bijuuDamage,
                    force = 2000f,
                    crit = Util.CheckRoll(body.crit, body.master),
                    damageColorIndex = DamageColorIndex.Bleed
                });
            }

            void Fire(int index)
            {
                InputBankTest input = body.inputBank;
                Ray aim = input ? new Ray(input.aimOrigin, input.aimDirection) : new Ray(body.corePosition, body.transform.forward);
                // Horizontal right-hand axis of the aim. When aiming straight up or down it is
                // zero, so every blast then flies along the aim.
                Vector3 side = Vector3.Cross(Vector3.up, aim.direction).normalized;
                // The step is index minus the middle index: in a volley of five, indices 0..4 give
                // -2..2 steps of 2.5, up to 5 units sideways per 40 forward.
                Vector3 direction = (aim.direction * 40f + side * (index - (volley - 1) * 0.5f) * spread).normalized;
                ProjectileManager.instance.FireProjectile(new FireProjectileInfo
                {
                    projectilePrefab = SixTailsContent.cannonProjectile,
                    position = aim.origin,
                    rotation = Util.QuaternionSafeLookRotation(direction),
                    owner = gameObject,
                    damage = body.damage * damage,
                    force = 800f,
                    crit = Util.CheckRoll(body.crit, body.master),
                    damageColorIndex = DamageColorIndex.Bleed
                });
            }
        }
    }
}
