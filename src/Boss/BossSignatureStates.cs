/*
 * Four boss attacks, each an entity state that times its phases from fixedAge: a charged sphere
 * dash, a thrown spinning sphere, two sphere dives started from clones, and a croak from two
 * summoned toads. Each OnEnter faces the current target and spawns its clones, spheres or toads,
 * and FixedUpdate holds the boss during the wind-up until a release time. Damage, knockback and
 * stuns run only on the server, often inside callbacks handed to BossStrike.After. The three
 * SageArtState classes scale size, radius, damage or pull by the inherited charges count. Each
 * OnExit removes whatever clones, spheres or toads it still holds, so an interrupted state leaves
 * none of them behind.
 */
using System.Collections.Generic;
using EntityStates;
using KinematicCharacterController;
using NarutoSageMod.Survivors.NarutoSage;
using NarutoSageMod.Survivors.NarutoSage.Components;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.Boss;

// The Sage's four signature jutsus as boss states.

// ——— Rasengan: the long charge, a short dash, a blast. ———
public class BossGiantRasengan : SageArtState
{
    /// <summary>
    /// Clones shown during the charge. The list is emptied in Dash, so OnExit only vanishes clones
    /// that are still around.
    /// </summary>
    private readonly List<SageClone> helpers = new List<SageClone>();
    private Vector3 start;
    /// <summary>
    /// The direction is fixed at entry. The dash path, the contact probe and the blast point all
    /// use it, so later turning cannot bend the dash.
    /// </summary>
    private Vector3 way;
    /// <summary>
    /// The farthest the dash may travel, from BossStrike.Reach. It is assigned only on the server.
    /// </summary>
    private float run;
    /// <summary>
    /// Sphere size grows with charges. It also sets the probe offset and the blast point.
    /// </summary>
    private float ball;
    private bool dashing;
    private bool burst;
    private float dashStart;
    private GameObject orb;

    private float Radius => SageBossValues.giantRadius + SageBossValues.giantRadiusPerCharge * charges;

    public override void OnEnter()
    {
        base.OnEnter();
        ball = SageBossValues.giantBall + SageBossValues.giantBallPerCharge * charges;
        var target = TargetBody;
        if (target) Face(target.footPosition);
        start = characterBody.footPosition;
        way = Forward;

        Play("RasenganForm", 0.2f, 0.05f, "BufferEmpty");
        var model = GetModelTransform();
        foreach (var pose in new[] { "RasenganFormClone1", "RasenganFormClone2" })
        {
            var copy = SageClone.Spawn(model, pose, 0f, 1f, true, 0f);
            if (!copy) continue;
            // Swaps "Form" for "Charge" in the pose, so RasenganFormClone1 plays
            // RasenganChargeClone1 after 0.18 seconds.
            copy.PlayAfter(pose.Replace("Form", "Charge"), 0.18f);
            helpers.Add(copy);
        }
        orb = Orb("RasenganPoint", ball * 0.3f);
        Util.PlaySound(SageSounds.rasenganForm, gameObject);
        // Three or more charges use the bigger voice line.
        Say(charges >= 3 ? SageVoiceLines.JutsuBig : SageVoiceLines.Jutsu);

        if (NetworkServer.active) run = BossStrike.Reach(start, way, SageBossValues.giantMaxRun);
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();

        if (!dashing)
        {
            Hold();
            // A 0.05-second window, so the loop is requested only on the frames just after 0.2
            // seconds instead of every frame.
            if (fixedAge >= 0.2f && fixedAge < 0.25f) Loop("RasenganCharge", 0.1f);
            if (orb)
            {
                // The sphere swells through the whole charge.
                var grow = Mathf.Lerp(ball * 0.3f, ball, Mathf.Clamp01(fixedAge / SageBossValues.giantForm));
                var point = orb.transform.parent;
                // Dividing by the parent's world scale keeps the socket's scale from multiplying
                // the size. The 0.01 floor avoids dividing by zero, and 1 is used when the orb has
                // no parent.
                orb.transform.localScale = Vector3.one * (grow / 0.16f) / Mathf.Max(0.01f, point ? point.lossyScale.x : 1f);
            }
            if (fixedAge >= SageBossValues.giantForm) Dash();
            return;
        }

        if (burst) return;
        // Distance covered since Dash at giantSpeed. The next line caps it at run so the boss
        // stops at the reach limit.
        var reach = (fixedAge - dashStart) * SageBossValues.giantSpeed;
        // Grounding each step makes the dash follow the terrain.
        if (isAuthority) PlaceFeet(BossVfx.Ground(start + way * Mathf.Min(reach, run), 3f, 8f));

        if (!NetworkServer.active) return;
        // The probe centre sits one unit beyond the sphere's size along way.
        var center = characterBody.corePosition + way * (ball + 1f);
        var team = characterBody.teamComponent ? characterBody.teamComponent.teamIndex : TeamIndex.Monster;
        var met = false;
        foreach (var foe in SageBossBrain.Foes(team))
            if ((foe.corePosition - center).sqrMagnitude < (ball + 2f + foe.radius) * (ball + 2f + foe.radius)) { met = true; break; }
        // The dash ends on contact or when it reaches run. The burst flag makes every later frame
        // return early.
        if (met || reach >= run) Burst(met);
    }

    private void Dash()
    {
        dashing = true;
        dashStart = fixedAge;
        foreach (var helper in helpers) if (helper) helper.Vanish();
        // Clearing the list keeps OnExit from vanishing the same clones a second time.
        helpers.Clear();
        Play("RasenganStart", 0.1f, 0.03f, "BufferEmpty");
        Util.PlaySound(SageSounds.rasenganDash, gameObject);
        if (isAuthority && characterMotor) characterMotor.Motor.ForceUnground();
    }

    private void Burst(bool met)
    {
        burst = true;
        // The blast is centred one ball length ahead of the core, a little behind the probe
        // centre.
        var at = characterBody.corePosition + way * ball;
        BossStrike.Blast(characterBody, at, Radius, SageBossValues.giantDamage + SageBossValues.giantDamagePerCharge * charges, SageBossValues.giantForce, SageBossValues.giantLift, DamageTypeCombo.GenericSecondary);
        if (SageAssets.rasenganBlastEffect)
            EffectManager.SpawnEffect(SageAssets.rasenganBlastEffect, new EffectData { origin = at, scale = Radius }, true);
        if (SageAssets.rasenganBlastSoundEvent) EffectManager.SimpleSoundEffect(SageAssets.rasenganBlastSoundEvent.index, at, true);
        // Shake strength rises by one for each charge.
        BossStrike.Shake(at, 3f + charges, 0.6f, 100f);

        // The rest pose depends on whether a foe was met.
        outer.SetNextState(new BossRest { duration = SageBossValues.giantRest, pose = met ? "RasenganHit" : "RasenganMiss" });
    }

    public override void OnExit()
    {
        foreach (var helper in helpers) if (helper) helper.Vanish();
        if (orb) Object.Destroy(orb);
        base.OnExit();
    }

    public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
}

// ——— Rasen-Shuriken: the sphere is thrown at the target and, where it
//     lands, keeps running and pulls. ———
public class BossRasenShuriken : SageArtState
{
    private readonly List<SageClone> helpers = new List<SageClone>();
    private bool thrown;
    /// <summary>
    /// Time in the air. It is set at entry when a target exists, otherwise in Throw.
    /// </summary>
    private float flight;
    private GameObject orb;

    private float Radius => SageBossValues.rasenShurikenRadius + SageBossValues.rasenShurikenRadiusPerCharge * charges;

    public override void OnEnter()
    {
        base.OnEnter();
        var target = TargetBody;
        if (target) Face(target.footPosition);
        Play("RasenShurikenForm", 0.4f, 0.05f, "BufferEmpty");

        var model = GetModelTransform();
        foreach (var pose in new[] { "RasenShurikenFormClone1", "RasenShurikenFormClone2" })
        {
            var copy = SageClone.Spawn(model, pose, 0f, 1f, true, 0f);
            if (!copy) continue;
            copy.PlayAfter(pose.Replace("Form", "Hold"), 0.4f);
            helpers.Add(copy);
        }
        var point = Child("ShurikenPoint");
        if (SageAssets.rasenShurikenOrbPrefab && point)
        {
            orb = Object.Instantiate(SageAssets.rasenShurikenOrbPrefab, point);
            orb.transform.localPosition = Vector3.zero;
            // Size is 4 × (1 + 0.25 × charges), so 2 charges give 6. Throw uses the same formula,
            // so the flying sphere matches the held one.
            orb.transform.localScale = Vector3.one * (4f * (1f + 0.25f * charges)) / Mathf.Max(0.01f, point.lossyScale.x);
            // Caps particle size on every renderer, inactive ones included.
            foreach (var layer in orb.GetComponentsInChildren<ParticleSystemRenderer>(true)) layer.maxParticleSize = 3f;
        }
        Util.PlaySound(SageSounds.rasenShurikenForm, gameObject);
        Say(SageVoiceLines.RasenShuriken);

        if (NetworkServer.active && target)
        {
            flight = FlightTo(target.footPosition, SageBossValues.rasenShurikenFlight);
            // The warning lasts through the forming time plus the flight, so it covers the moment
            // the sphere lands.
            BossVfx.Warn(BossVfx.Shape.Circle, target.footPosition, Forward, Radius, SageBossValues.rasenShurikenForm + flight, BossVfx.blue, 0f, target.gameObject, flight);
        }
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();
        Hold();
        // The same narrow window as in the Rasengan charge, so the hold loop is requested only
        // briefly.
        if (!thrown && fixedAge >= 0.4f && fixedAge < 0.45f) Loop("RasenShurikenHold", 0.1f);

        var target = TargetBody;
        // The boss tracks the target only until the throw.
        if (!thrown && target) Turn(target.footPosition, 90f * Time.fixedDeltaTime);
        if (!thrown && fixedAge >= SageBossValues.rasenShurikenForm) Throw();
        // The exit time is a fixed 2.7 seconds whatever the flight. The delayed callback captures
        // only the body and locals, not this state.
        if (thrown && isAuthority && fixedAge >= 2.7f) outer.SetNextStateToMain();
    }

    private void Throw()
    {
        thrown = true;
        Play("RasenShurikenThrow", 0.8f, 0.05f, "BufferEmpty");
        Util.PlaySound(SageSounds.rasenShurikenThrow, gameObject);

        foreach (var helper in helpers) if (helper) helper.Vanish();
        helpers.Clear();
        // The held sphere's position is read before it is destroyed, so the flight starts where
        // the sphere was shown.
        var from = orb ? orb.transform.position : characterBody.corePosition + Vector3.up * 3f;
        if (orb) Object.Destroy(orb);
        // Clients stop here, after the local visuals.
        if (!NetworkServer.active) return;

        var target = TargetBody;
        // Without a target, the landing is 20 units ahead of the boss's feet.
        var landing = target ? BossVfx.Ground(target.footPosition, 2f, 40f) : characterBody.footPosition + Forward * 20f;
        var size = 4f * (1f + 0.25f * charges);
        // This covers the case where there was no target at entry.
        if (flight <= 0f) flight = FlightTo(landing, SageBossValues.rasenShurikenFlight);
        // The flight ends 1.5 units above the ground, the same point where RasenSphereRun later
        // begins.
        BossVfx.Fly(BossVfx.Look.RasenShuriken, from, landing + Vector3.up * 1.5f, flight, size, Mathf.Max(4f, flight * 8f));

        var self = characterBody;
        var radius = Radius;
        // Pull grows linearly: each charge adds rasenShurikenPullPerCharge times the base pull.
        var pull = SageBossValues.rasenShurikenPull * (1f + SageBossValues.rasenShurikenPullPerCharge * charges);
        BossStrike.After(flight, () =>
        {
            if (self) BossStrike.RasenSphereRun.Begin(self, landing + Vector3.up * 1.5f, radius, pull);
        });
    }

    public override void OnExit()
    {
        foreach (var helper in helpers) if (helper) helper.Vanish();
        if (orb) Object.Destroy(orb);
        Release(0.2f);
        base.OnExit();
    }

    public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
}

// ——— Odama Rasengan: two clones hold giant spheres beside him, then dive
//     onto both sides of the target. ———
public class BossOdama : SageArtState
{
    private readonly List<SageClone> helpers = new List<SageClone>();
    private bool launched;
    /// <summary>
    /// The sphere size, used for the clone spheres, the dive visuals and nothing else.
    /// </summary>
    private float orb;
    /// <summary>
    /// Set on the server in Launch. It also pushes back the exit time.
    /// </summary>
    private float flight;

    private float Radius => SageBossValues.odamaRadius + SageBossValues.odamaRadiusPerCharge * charges;

    public override void OnEnter()
    {
        base.OnEnter();
        orb = SageBossValues.odamaOrb + SageBossValues.odamaOrbPerCharge * charges;
        var target = TargetBody;
        if (target) Face(target.footPosition);
        Play("Meditate", 0.3f, 0.1f, "BufferEmpty");

        // Two clones stand at his sides, each holding a sphere.
        var model = GetModelTransform();
        if (model)
        {
            // Clip length over odamaForm is the rate at which the clip would last exactly the
            // forming time.
            var length = SageAnimator.ClipLength("OdamaFormClone") / SageBossValues.odamaForm;
            // side takes -1 and then +1, so the left clone is spawned before the right.
            for (var side = -1; side <= 1; side += 2)
            {
                var copy = SageClone.Spawn(model, "OdamaFormClone", 0f, length);
                if (!copy) continue;
                copy.PlayAfter("OdamaHoldClone", SageBossValues.odamaForm);
                // Each clone stands 2.4 × scale to its side and 2.5 units ahead of the model,
                // snapped to the ground.
                copy.transform.position = BossVfx.Ground(model.position + model.right * side * 2.4f * SageBossValues.scale + model.forward * 2.5f, 4f, 10f);
                var point = copy.GetComponent<ChildLocator>()?.FindChild("ShurikenPoint");
                if (SageAssets.rasenganOrbPrefab && point)
                {
                    var white = Object.Instantiate(SageAssets.rasenganOrbPrefab, point);
                    // Raised by half its size above the hand point. Both values are divided by the
                    // point's world scale, so orb acts as a world-space size.
                    white.transform.localPosition = Vector3.up * orb * 0.5f / Mathf.Max(0.01f, point.lossyScale.x);
                    white.transform.localScale = Vector3.one * (orb / 0.16f) / Mathf.Max(0.01f, point.lossyScale.x);
                    foreach (var layer in white.GetComponentsInChildren<ParticleSystemRenderer>(true)) layer.maxParticleSize = 3f;
                }
                BossState.Puff(copy.transform.position + Vector3.up * 2f, 1.5f);
                helpers.Add(copy);
            }
        }

        Util.PlaySound(SageSounds.rasenganForm, gameObject);
        Say(SageVoiceLines.JutsuBig);
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();
        Hold();
        if (fixedAge >= 0.3f && fixedAge < 0.35f) Loop("MeditateLoop", 0.1f);
        if (!launched && fixedAge >= SageBossValues.odamaForm) Launch();
        // The exit comes 0.8 seconds after the second, staggered blast.
        if (launched && isAuthority && fixedAge >= SageBossValues.odamaForm + flight + SageBossValues.odamaStagger + 0.8f) outer.SetNextStateToMain();
    }

    private void Launch()
    {
        launched = true;

        // The dives start where the clones stood.
        var landings = new List<Vector3>();
        // Positions are read before Vanish. The clones were added left then right, matching i in
        // the loop below.
        foreach (var helper in helpers) if (helper) { landings.Add(helper.transform.position); helper.Vanish(); }
        helpers.Clear();
        if (!NetworkServer.active) return;

        var target = TargetBody;
        var aim = target ? BossVfx.Ground(target.footPosition, 2f, 40f) : characterBody.footPosition + Forward * 20f;
        var origin = characterBody.footPosition;
        flight = FlightTo(aim, SageBossValues.odamaFlight);
        // A horizontal perpendicular to the aim line. When it is shorter than 0.1, as with a
        // target at the boss's feet, it falls back to Vector3.right.
        var across = Vector3.Cross(Vector3.up, aim - origin);
        across = across.sqrMagnitude > 0.01f ? across.normalized : Vector3.right;
        var model = GetModelTransform();
        // The model's world scale is handed to each dive visual.
        var size = model ? model.lossyScale.x : 1f;

        var self = characterBody;
        var radius = Radius;
        var damage = SageBossValues.odamaDamage + SageBossValues.odamaDamagePerCharge * charges;
        for (var i = 0; i < 2; i++)
        {
            var side = i == 0 ? -1f : 1f;
            // The two landings sit odamaSpread to either side of the aim point.
            var landing = BossVfx.Ground(aim + across * side * SageBossValues.odamaSpread, 4f, 20f);
            // If a clone failed to spawn, the dive starts 6 units to that side of the boss
            // instead.
            var from = i < landings.Count ? landings[i] : origin + across * side * 6f;
            var stagger = i * SageBossValues.odamaStagger;   // the second lands a beat after the first.
            // Each warning lasts until its own blast, so the second one stays up one stagger
            // longer.
            BossVfx.Warn(BossVfx.Shape.Circle, landing, across, radius, flight + stagger, BossVfx.red);
            BossVfx.Dive(from, landing, flight, orb, size, stagger);
            BossStrike.After(flight + stagger, () =>
            {
                if (!self) return;
                BossStrike.Blast(self, landing, radius, damage, SageBossValues.odamaForce, 900f, DamageTypeCombo.GenericSpecial);
                if (SageAssets.rasenganBlastEffect)
                    EffectManager.SpawnEffect(SageAssets.rasenganBlastEffect, new EffectData { origin = landing, scale = radius }, true);
                if (SageAssets.rasenganBlastSoundEvent) EffectManager.SimpleSoundEffect(SageAssets.rasenganBlastSoundEvent.index, landing, true);
                BossStrike.Shake(landing, 3f, 0.5f, 90f);
            });
        }
    }

    public override void OnExit()
    {
        foreach (var helper in helpers) if (helper) helper.Vanish();
        Release(0.25f);
        base.OnExit();
    }

    public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
}

// ——— Summon Frog: two toads land in front of him and croak together; whoever
//     stands in the cone ahead is thrown back and stunned. ———
public class BossFrogCall : BossState
{
    /// <summary>
    /// Exactly two toads, filled in parallel with the two prefabs below.
    /// </summary>
    private readonly GameObject[] toads = new GameObject[2];
    private Vector3 way;
    private Vector3 origin;
    private bool croaked;
    private bool gone;

    public override void OnEnter()
    {
        base.OnEnter();
        var target = TargetBody;
        if (target) Face(target.footPosition);
        way = Forward;
        Loop("ArmsCrossed", 0.12f);

        // The toads land in front of him before the croak starts.
        var side = Vector3.Cross(Vector3.up, way);
        var paw = characterBody.footPosition;
        var prefabs = new[] { SageAssets.fukasakuPrefab, SageAssets.shimaPrefab };
        origin = Vector3.zero;
        for (var i = 0; i < toads.Length; i++)
        {
            // Each toad lands 6 units ahead and 2.5 units to one side.
            var spot = BossVfx.Ground(paw + way * 6f + side * (i == 0 ? -2.5f : 2.5f), 3f, 8f);
            // Adding each spot divided by the count gives their midpoint: sideways offsets of -2.5
            // and 2.5 average to 0.
            origin += spot / toads.Length;
            toads[i] = BossState.Toad(prefabs[i], spot, way, SageBossValues.frogToadScale, "Land", 0.5558333f);
            BossState.Puff(spot + Vector3.up * 4f, 1.2f);
        }
        origin += Vector3.up * 1.5f;
        Util.PlaySound(SageSounds.summonPuff, gameObject);
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();
        Hold();

        // Order in time: the croak at frogWarning, the toads removed at 2.2 seconds, and the
        // authority exits at 2.5.
        if (!croaked && fixedAge >= SageBossValues.frogWarning) Croak();
        if (croaked && !gone && fixedAge >= 2.2f)
        {
            gone = true;
            foreach (var toad in toads)
                if (toad) { BossState.Puff(toad.transform.position + Vector3.up, 1.2f); Object.Destroy(toad); }
            Util.PlaySound(SageSounds.summonPuff, gameObject);
        }
        if (isAuthority && fixedAge >= 2.5f) outer.SetNextStateToMain();
    }

    private void Croak()
    {
        croaked = true;
        // An empty object serves as the sound source at the toads' midpoint and is destroyed after
        // 2.2 seconds.
        var burst = new GameObject("SageBossCroak");
        burst.transform.position = origin;
        Util.PlaySound(SageSounds.frogCall, burst);
        Object.Destroy(burst, 2.2f);
        if (SageAssets.frogCallEffect)
        {
            // Instantiated directly on every machine that runs Croak, so its EffectData is filled
            // in by hand here.
            var shout = Object.Instantiate(SageAssets.frogCallEffect, origin, Util.QuaternionSafeLookRotation(way));
            shout.transform.localScale = Vector3.one;
            var data = shout.GetComponent<EffectComponent>();
            if (data) data.effectData = new EffectData { origin = origin, rotation = Util.QuaternionSafeLookRotation(way) };
        }
        BossStrike.Shake(origin, 2f, 0.4f, 50f);
        // The sound, effect and shake run everywhere. Only the server deals damage and stuns.
        if (!NetworkServer.active) return;

        // The cone's apex sits 2 units behind the midpoint and reaches 27 units along way.
        var apex = origin - way * 2f;
        var forward = way;
        // Knockback pushes forward at frogForce with an extra 300 upward.
        BossStrike.Hit(characterBody, body => BossStrike.InSector(apex, forward, 27f, SageBossValues.frogHalfAngle, body, 10f), SageBossValues.frogDamage,
            body => forward * SageBossValues.frogForce + Vector3.up * 300f, DamageTypeCombo.GenericUtility);
        var team = characterBody.teamComponent ? characterBody.teamComponent.teamIndex : TeamIndex.Monster;
        // The stun is a separate pass over foes using the same sector test. Without a team
        // component, Monster is assumed.
        foreach (var foe in SageBossBrain.Foes(team))
            if (BossStrike.InSector(apex, forward, 27f, SageBossValues.frogHalfAngle, foe, 10f)) BossStrike.Stun(foe, SageBossValues.frogStun);
    }

    public override void OnExit()
    {
        // Toads may still exist if the state is interrupted before 2.2 seconds.
        foreach (var toad in toads) if (toad) Object.Destroy(toad);
        Release(0.2f);
        base.OnExit();
    }

    public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
}
