using EntityStates;
using NarutoSageMod.Forms;
using NarutoSageMod.Modules;
using NarutoSageMod.Survivors.NarutoSage;
using NarutoSageMod.Survivors.NarutoSage.Components;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.SixTails;

/// <summary>
/// Releases the charged ball. The poured count, handed over from the charge state, sets the
/// projectile, its damage and its size.
/// </summary>
public class SixBijuudamaFire : BaseSkillState, IFormState, ISixBijuudamaCast
{
    private const float aimDistance = 1000f;

    public int poured;

    private float duration;
    private bool fired;
    private SixBijuudamaCast cast;

    public override void OnEnter()
    {
        base.OnEnter();
        cast = SixBijuudamaCast.Get(base.gameObject);
        // With a fire duration of 0.45 at attack speed 1.5, the state lasts 0.3 s and the release
        // comes at 0.09 s.
        duration = SixTailsStaticValues.bijuudamaFireDuration / attackSpeedStat;

        PlayCrossfade("FullBody, Override", "SixBijuuFire", "Roll.playbackRate", duration, 0.05f);
        StartAimMode(duration + 1f, false);
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();

        if (characterDirection)
            characterDirection.moveVector = GetAimRay().direction;

        if (isAuthority && characterMotor)
        {
            characterMotor.moveDirection = Vector3.zero;

            if (!characterMotor.isGrounded)
            {
                Vector3 v = characterMotor.velocity;
                v.y = Mathf.Max(v.y, -3f);
                characterMotor.velocity = v;
            }
        }

        // Runs on every peer so the orb is removed and the sounds play everywhere. Only the
        // authority goes on to spawn the projectile.
        if (!fired && fixedAge >= duration * SixTailsStaticValues.bijuudamaReleasePercent)
            Fire();

        if (isAuthority && fixedAge >= duration)
            outer.SetNextStateToMain();
    }

    private void Fire()
    {
        fired = true;
        Transform mouth = FindModelChild("SixMouth");
        // The start point falls back from the orb, to the mouth bone, to the aim origin, depending
        // on what still exists.
        Vector3 from = cast && cast.orb ? cast.orb.transform.position : (mouth ? mouth.position : GetAimRay().origin);

        // The orb's position has to be read before Clear destroys it.
        if (cast)
            cast.Clear();

        Util.PlaySound(SixTailsSounds.bijuudamaFire, base.gameObject);
        Util.PlaySound("Stop_item_use_BFG_loop", base.gameObject);

        GameObject prefab = SixTailsContent.BijuudamaProjectile(poured);

        if (!isAuthority || !prefab)
            return;

        Vector3 body = characterBody.corePosition;
        Vector3 rest = from - body;

        // Sweeps from the body core out to the start point. If a wall lies between them, the start
        // is pulled back to the wall, so the ball cannot spawn on the far side of geometry.
        if (rest.sqrMagnitude > 0.0001f && Physics.SphereCast(body, 0.5f, rest.normalized, out RaycastHit cover, rest.magnitude, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            from = body + rest.normalized * cover.distance;

        Quaternion rotation = SixLaunch.Aim(base.gameObject, characterBody, GetAimRay(), ref from, 0.6f, aimDistance);

        ProjectileManager.instance.FireProjectile(new FireProjectileInfo
        {
            projectilePrefab = prefab,
            position = from,
            rotation = rotation,
            owner = base.gameObject,
            damage = SixTailsContent.BijuudamaDamageCoefficient(poured) * damageStat,
            force = 3000f,
            crit = RollCrit()
        });
    }

    /// <summary>
    /// Once the shot is out, any state may interrupt the recovery.
    /// </summary>
    public override InterruptPriority GetMinimumInterruptPriority() => fired ? InterruptPriority.Any : InterruptPriority.PrioritySkill;

    public override void OnSerialize(NetworkWriter writer)
    {
        base.OnSerialize(writer);
        writer.Write(poured);
    }

    public override void OnDeserialize(NetworkReader reader)
    {
        base.OnDeserialize(reader);
        poured = reader.ReadInt32();
    }
}
