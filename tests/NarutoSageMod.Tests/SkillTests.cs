/*
 * Checks the Sage's base kit on the host in three classes: the intro and primary combos, the
 * charged arts and locked variants, and movement. Each test spawns the Sage through the Sage
 * helpers, places idle monsters, holds buttons while stepping time, and reads the traced states of
 * a machine, buff counts, log lines and the DamageReports from Sage.Hits. Charge levels are read
 * by probes that append a state's poured or swingIndex field to its name. Damage is asserted as
 * products such as (9 + 4.5 × 4) × 12.
 */
using System.Linq;
using Host;
using NarutoSageMod.Survivors.NarutoSage.SkillStates;
using RoR2;
using UnityEngine;
using Xunit;

public class SkillTests
{
    [Fact]
    public void Intro_SkippedByInputAfterItsFirstSecondAndAQuarter_GamakichiFullSizeUnderAHighRoof_NoDropThroughAWall()
    {
        // With move held from spawn, the body is still in SageIntro at 1.0 s and in SageMain by
        // 1.4 s.
        var driver = Sage.Start();
        driver.Move(Vector3.forward);
        driver.Step(1f);
        Assert.Equal(nameof(SageIntro), Sage.StateOf(driver.player));
        driver.Step(0.4f);
        Assert.Equal(nameof(SageMain), Sage.StateOf(driver.player));

        // A roof above the reach of a full-size Gamakichi leaves him full size.
        driver = Sage.Start(false);
        // HeadTop on the shared Gamakichi prefab is moved for this check and put back to zero in
        // finally, so the change cannot leak into other spawns.
        var head = NarutoSageMod.Survivors.NarutoSage.SageAssets.gamakichiPrefab.transform.Find("HeadTop");
        head.localPosition = new Vector3(0f, 3.5f, 1.5f);
        try
        {
            // A wall placed 6.8 above the spawn serves as the roof; smoke logged at scale 6.50
            // shows Gamakichi stayed full size under it.
            driver.Wall(new Vector3(0f, 6.8f, -0.5f), 20f, 0.2f);
            driver.SpawnPlayer("NarutoSageBody");
            driver.Step(6f);
        }
        finally { head.localPosition = Vector3.zero; }
        Assert.Contains(driver.Log, l => l.StartsWith("[Effect] SageSummonSmoke") && l.EndsWith("scale 6.50"));

        // A wall just in front: he drops where he stands, not through it.
        driver = Sage.Start(false);
        // A wall 0.38 ahead: after the drop his feet stay on the near side, below z 0.38.
        driver.Wall(new Vector3(0f, 0f, 0.38f), 20f, 10f);
        driver.SpawnPlayer("NarutoSageBody");
        driver.Step(6f);
        Assert.True(driver.player.footPosition.z < 0.38f);
    }

    [Fact]
    public void FrogKumite_FourStepsOnTheWeaponMachine_CloneHitsAndSelfSlow()
    {
        var driver = Sage.Ready();
        // Two idle monsters in front; hits on the first, 2.5 ahead, are the ones tagged by step.
        var monsters = Sage.Monsters(driver, 5000f, (0, 2.5f), (1, 3));
        driver.Step(0.5f);
        var weapon = EntityStateMachine.FindByCustomName(driver.player.gameObject, "Weapon");
        var byStep = new System.Collections.Generic.List<(object state, int step, float damage)>();
        // For each hit on monsters[0] while Weapon runs a FrogKumite, tag records the state
        // instance, its swingIndex and the damage; it is unsubscribed in finally.
        System.Action<DamageReport> tag = r => { if (weapon.state is FrogKumite k && r.victimBody == monsters[0]) byStep.Add((k, k.swingIndex, r.damageDealt)); };
        GlobalEventManager.onServerDamageDealt += tag;
        System.Collections.Generic.List<string> steps;
        try
        {
            driver.SetButton("primary", true);
            steps = Sage.Trace(driver, 2.2f, "Weapon", s => s is FrogKumite k ? k.swingIndex.ToString() : "");
        }
        finally { GlobalEventManager.onServerDamageDealt -= tag; }
        Assert.Equal(1, Sage.Buff(driver, "NarutoSageSlowed"));
        // Holding primary for 2.2 s runs SagePrimary then FrogKumite for swingIndex 0 to 3, and
        // leaves one NarutoSageSlowed stack.
        Assert.Equal(new[] { "SagePrimary", "FrogKumite0", "SagePrimary", "FrogKumite1", "SagePrimary", "FrogKumite2", "SagePrimary", "FrogKumite3" }, steps.Take(8));
        // The combo loops while held, so only the first four distinct FrogKumite instances count;
        // Of joins their damages for one step, e.g. step 1 reads 18.0,9.6.
        var firstPass = byStep.Select(h => h.state).Distinct().Take(4).ToList();
        string Of(int step) => string.Join(",", byStep.Where(h => h.step == step && firstPass.Contains(h.state)).Select(h => h.damage.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture)));
        Assert.Equal("18.0", Of(0));
        // Steps 1 and 2 land a 9.6 hit beside the 18.0 one; step 3 lands a single 38.4.
        Assert.Equal("18.0,9.6", Of(1));
        Assert.Equal("18.0,9.6", Of(2));
        Assert.Equal("38.4", Of(3));
    }

    [Fact]
    public void AirKumite_InTheAir_ThenDiveKickOncePerAirtime_WithItsLandingBlast()
    {
        var driver = Sage.Ready();
        var monster = Sage.Monsters(driver, 5000f, (0, 4))[0];
        // 0.3 s of jump puts him in the air, where primary runs AirKumite.
        driver.SetButton("jump", true);
        driver.Step(0.3f);
        driver.SetButton("jump", false);
        driver.SetButton("primary", true);
        var air = Sage.Trace(driver, 0.3f, "Weapon");
        Assert.Contains("AirKumite", air);
        driver.SetButton("primary", false);
        driver.Step(0.2f);
        // Aiming down and ahead with primary held brings DiveKick, whose landing blast hits the
        // monster 4 ahead exactly once for 36 as Primary.
        driver.Aim(new Vector3(0, -1, 0.6f));
        driver.SetButton("primary", true);
        var hits = Sage.Hits(() => Sage.Trace(driver, 1.5f, "Body"));
        Assert.Contains(driver.Log, l => l == "[State] NarutoSageBody/Body: DiveKick");
        var blast = hits.Single(h => h.victimBody == monster && h.damageDealt == 36f);
        Assert.Equal(DamageSource.Primary, blast.damageInfo.damageType.damageSource);
    }

    class Approx : System.Collections.Generic.IEqualityComparer<float>
    {
        /// <summary>
        /// Floats within 0.01 compare equal; every hash is 0, so hashed collections fall back on
        /// Equals.
        /// </summary>
        public bool Equals(float a, float b) => Mathf.Abs(a - b) < 0.01f;
        public int GetHashCode(float f) => 0;
    }
}

public class SageArtTests
{
    [Fact]
    public void MonsterMaster_TheAiPlaysTheSage_TheRasenShurikenFromAfar_ThenTheBigBall_ThenTheKumite()
    {
        var driver = Sage.Ready();
        // Raised max health, applied by RecalculateStats, keeps the player standing through ten
        // seconds of the AI's attacks.
        driver.player.baseMaxHealth = 1e5f;
        driver.player.RecalculateStats();
        var ai = driver.SpawnMonster(driver.player.footPosition + new Vector3(0, 0, 30), "NarutoSageBody");
        // Distinct keeps first-appearance order, so the list is the order the AI spawned 30 ahead
        // first used each slot: Special, Secondary, then Primary.
        var sources = Sage.Hits(() => driver.Step(10f)).Where(h => h.attackerBody == ai).Select(h => h.damageInfo.damageType.damageSource).Distinct();
        Assert.Equal(new[] { DamageSource.Special, DamageSource.Secondary, DamageSource.Primary }, sources);
    }

    [Fact]
    public void BigBall_TapAndFullCharge_PoursOneChargeEach04sUpToFour_AndTheBlastGrows()
    {
        var driver = Sage.Ready();
        Sage.Monsters(driver, 5000f, (0, 8), (2, 9));
        driver.Step(1.5f);
        driver.SetButton("secondary", true);
        System.Collections.Generic.List<string> poured = null;
        var hits = Sage.Hits(() =>
        {
            // Held for 2.4 s, the charge pours once per new state, from 0 up to 4, and then fires;
            // the pours use up all Natural Energy.
            poured = Sage.Trace(driver, 2.4f, "Body", s => s is BigBallRasenganCharge c ? c.poured.ToString() : "");
            driver.SetButton("secondary", false);
            driver.Step(1f);
        });
        Assert.Equal(new[] { "BigBallRasenganCharge0", "BigBallRasenganCharge1", "BigBallRasenganCharge2", "BigBallRasenganCharge3", "BigBallRasenganCharge4", "BigBallRasengan" }, poured.Take(6));
        Assert.Equal(0, Sage.Buff(driver, "NarutoSageNaturalEnergy"));
        Assert.Equal(2, hits.Count);
        // Each of the two monsters is hit once for (9 + 4.5 × 4) × 12 = 324, as Secondary and with
        // a stun.
        Assert.All(hits, h => Assert.Equal((9f + 4.5f * 4) * 12f, h.damageDealt, 2));
        Assert.All(hits, h => Assert.Equal(DamageSource.Secondary, h.damageInfo.damageType.damageSource));
        Assert.All(hits, h => Assert.True(h.damageInfo.damageType.damageType.HasFlag(DamageType.Stun1s)));

        // Six seconds later a fresh monster 4 ahead takes a tap cast with no pours: 9 × 12 = 108.
        driver.Step(6f);
        Sage.Monsters(driver, 5000f, (0, 4));
        driver.SetButton("secondary", true);
        driver.Step(0.1f);
        driver.SetButton("secondary", false);
        var tap = Sage.Hits(() => driver.Step(1f));
        Assert.Contains(tap, h => h.damageDealt == 9f * 12f);
    }

    [Fact]
    public void SageArt_ChargeWithNoEnergyLeft_PoursNothing()
    {
        var driver = Sage.Ready();
        // With one Natural Energy the held special pours once, then throws, though it is held for
        // 2 s.
        driver.player.SetBuffCount(NarutoSageMod.Survivors.NarutoSage.SageBuffs.naturalEnergyBuff.buffIndex, 1);
        driver.Move(Vector3.forward);
        driver.SetButton("special", true);
        var poured = Sage.Trace(driver, 2f, "Body", s => s is RasenShurikenCharge c ? c.poured.ToString() : "");
        Assert.Equal(new[] { "RasenShurikenCharge0", "RasenShurikenCharge1", "RasenShurikenThrow" }, poured.Take(3));
    }

    [Fact]
    public void RasenShuriken_ThrowFieldOfTicksAndFinalBlast()
    {
        var driver = Sage.Ready();
        Sage.Monsters(driver, 5000f, (0, 10), (1.5f, 10));
        driver.Step(1.5f);
        driver.SetButton("special", true);
        var hits = Sage.Hits(() => driver.Step(6f));
        // The thrown projectile logs as variant 4 with 12 damage.
        Assert.Contains(driver.Log, l => l == "[Projectile] NarutoSageRasenShurikenProjectile4 damage 12.0");
        Assert.All(hits, h => Assert.Equal(DamageSource.Special, h.damageInfo.damageType.damageSource));
        // Hits under 100 are field ticks, the rest final blasts: 10 ticks of 28.8 (12 × 2.4) per
        // monster and one 144 (12 × 12) each.
        var ticks = hits.Where(h => h.damageDealt < 100f).ToList();
        var finals = hits.Where(h => h.damageDealt >= 100f).ToList();
        Assert.Equal(2, finals.Count);
        Assert.Equal(2 * 10, ticks.Count);
        Assert.All(ticks, h => Assert.Equal(28.8f, h.damageDealt, 2));
        Assert.All(finals, h => Assert.Equal(144f, h.damageDealt, 2));
    }

    [Fact]
    public void RasenShuriken_BankedSenjutsu_BurstsOnce_AndTheBurstGathersNothing()
    {
        var driver = Sage.Ready();
        Sage.Monsters(driver, 50000f, (0, 3));
        driver.Step(1.5f);
        // 1.5 s of primary on a 50000-health monster banks Senjutsu stacks.
        driver.SetButton("primary", true);
        driver.Step(1.5f);
        driver.SetButton("primary", false);
        driver.Step(0.8f);
        int banked = Sage.Buff(driver, "NarutoSageSenjutsu");
        Assert.True(banked > 0);
        driver.SetButton("special", true);
        driver.Step(0.1f);
        driver.SetButton("special", false);
        var hits = Sage.Hits(() => driver.Step(4f));
        // Senjutsu.IsBurst picks out burst hits: exactly one, and the stacks end at zero, so the
        // burst itself banks none back.
        var bursts = hits.Where(h => NarutoSageMod.Survivors.NarutoSage.Components.Senjutsu.IsBurst(h.damageInfo)).ToList();
        Assert.Single(bursts);
        Assert.Equal(0, Sage.Buff(driver, "NarutoSageSenjutsu"));
    }

    [Fact]
    public void CloneCatapult_LaunchesAndStunsEnemiesClose()
    {
        var driver = Sage.Ready();
        var near = Sage.Monsters(driver, 5000f, (0, 3))[0];
        var far = Sage.Monsters(driver, 5000f, (0, 15))[0];
        driver.Step(1.5f);
        driver.SetButton("utility", true);
        driver.Step(0.1f);
        // 0.1 s into the utility the body is in CloneCatapult, moving at 25 or more and
        // invincible; the monster 3 ahead is stunned, the one 15 ahead is not.
        Assert.Equal(nameof(CloneCatapult), Sage.StateOf(driver.player));
        Assert.True(driver.player.characterMotor.velocity.magnitude >= 25f);
        Assert.True(driver.player.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
        Assert.Equal("StunState", Sage.StateOf(near));
        Assert.NotEqual("StunState", Sage.StateOf(far));
    }

    [Fact]
    public void FrogCall_LockedUntilUnlocked_ThenToadsCroakAConeBlow()
    {
        var driver = Sage.Start(spawn: false);
        // Choose of utility variant 1 returns false while FrogCall is locked and true after
        // Unlock.
        Assert.False(driver.Choose("Utility", 1, "NarutoSageBody"));
        driver.Unlock("Skills.Quanenia.NarutoSage.FrogCall");
        Assert.True(driver.Choose("Utility", 1, "NarutoSageBody"));
        driver.SpawnPlayer("NarutoSageBody");
        driver.Step(6f);
        var ahead = Sage.Monsters(driver, 5000f, (0, 10), (2, 12));
        var behind = Sage.Monsters(driver, 5000f, (0, -8))[0];
        driver.Step(1.5f);
        driver.SetButton("utility", true);
        // Only the two monsters ahead are hit, each for 24 as Utility, and stunned; the one 8
        // behind is missed.
        var hits = Sage.Hits(() => driver.Step(1f));
        Assert.Contains(driver.Log, l => l == "[State] NarutoSageBody/Body: FrogCall");
        Assert.Equal(2, hits.Count);
        Assert.All(hits, h => Assert.Equal(24f, h.damageDealt, 2));
        Assert.All(hits, h => Assert.Equal(DamageSource.Utility, h.damageInfo.damageType.damageSource));
        Assert.DoesNotContain(hits, h => h.victimBody == behind);
        Assert.All(ahead, m => Assert.Equal("StunState", Sage.StateOf(m)));
    }

    [Fact]
    public void Odama_LockedVariant_ChargesOnTheWeaponMachine_BothStrikesBlast()
    {
        var driver = Sage.Start(spawn: false);
        driver.Unlock("Skills.Quanenia.NarutoSage.Odama");
        Assert.True(driver.Choose("Special", 1, "NarutoSageBody"));
        driver.SpawnPlayer("NarutoSageBody");
        driver.Step(6f);
        Sage.Monsters(driver, 5000f, (0, 8), (2, 9));
        driver.Step(1.5f);
        driver.SetButton("special", true);
        // The Odama charge runs on the Weapon machine, so the Body machine stays in SageMain while
        // it pours.
        var weapon = Sage.Trace(driver, 1f, "Weapon");
        Assert.Equal(nameof(SageMain), Sage.StateOf(driver.player));
        // Counts the SageRasenganBlast effects logged so far; the counts 0, 1 and 2 track the two
        // strikes.
        int Blasts() => driver.Log.Count(l => l.StartsWith("[Effect] SageRasenganBlast"));
        var hits = Sage.Hits(() =>
        {
            // The fourth pour releases; the first twin lands about 0.55 s later, the second 0.12 s after it.
            while (Sage.StateOf(driver.player, "Weapon") != nameof(OdamaRasenganRelease)) driver.Step(0.02f);
            driver.SetButton("special", false);
            driver.Step(0.5f);
            Assert.Equal(0, Blasts());
            driver.Step(0.1f);
            Assert.Equal(1, Blasts());
            driver.Step(3f);
        });
        Assert.Contains(nameof(OdamaRasenganCharge), weapon);
        Assert.Equal(2, Blasts());
        Assert.NotEmpty(hits);
        // Every hit deals (8 + 2.5 × 4) × 12 = 216, with Special as source.
        Assert.All(hits, h => Assert.Equal((8f + 2.5f * 4) * 12f, h.damageDealt, 2));
        Assert.All(hits, h => Assert.Equal(DamageSource.Special, h.damageInfo.damageType.damageSource));
    }
}

public class MovementTests
{
    [Fact]
    public void WallClimb_JumpHeldAgainstAWall_ClimbsThenVaultsTheLedge()
    {
        var driver = Sage.Ready();
        // A wall 1.2 ahead; walking into it with jump held starts the climb.
        driver.Wall(driver.player.footPosition + new Vector3(0, 0, 1.2f), 12f, 9f);
        driver.Move(Vector3.forward);
        driver.SetButton("jump", true);
        driver.Step(0.4f);
        var motor = driver.player.characterMotor;
        // While climbing he holds one channeled anti-gravity grant and rises faster than 10.
        Assert.Equal(1, motor.gravityParameters.channeledAntiGravityGranterCount);
        Assert.True(motor.velocity.y > 10f);
        float top = 0f;
        // The highest foot height over the next second is kept, since he climbs and then vaults;
        // it must pass 9, and he must end beyond z 7.1.
        for (int i = 0; i < 10; i++) { driver.Step(0.1f); top = Mathf.Max(top, driver.player.footPosition.y); }
        Assert.True(top > 9f);
        Assert.True(driver.player.transform.position.z > 4.4f + 1.7f + 1f);
    }

    [Fact]
    public void WallHold_ACastOnTheWallKeepsClinging()
    {
        var driver = Sage.Ready();
        driver.Wall(driver.player.footPosition + new Vector3(0, 0, 1.2f), 12f, 30f);
        driver.Move(Vector3.forward);
        driver.SetButton("jump", true);
        driver.Step(0.4f);
        // Holding special while clinging starts RasenShurikenCharge, and over the next second the
        // body sinks no more than 0.5.
        driver.SetButton("special", true);
        driver.Step(0.2f);
        float y = driver.player.transform.position.y;
        driver.Step(1f);
        Assert.Equal(nameof(RasenShurikenCharge), Sage.StateOf(driver.player));
        Assert.True(driver.player.transform.position.y >= y - 0.5f);
    }

    [Fact]
    public void SkillCancel_AReadySkillEndsARecoveryEarly()
    {
        var driver = Sage.Ready();
        Sage.Monsters(driver, 5000f, (0, 3));
        driver.Step(1.5f);
        driver.SetButton("secondary", true);
        driver.Step(0.1f);
        driver.SetButton("secondary", false);
        // Uncancelled, BigBallRasengan goes back to SageMain within a second.
        var natural = Sage.Trace(driver, 1f, "Body");
        Assert.Equal(new[] { nameof(BigBallRasengan), nameof(SageMain) }, natural);

        // After 7 s the cast is repeated with utility held during its recovery, and SageMain gives
        // way to CloneCatapult within 0.3 s.
        driver.Step(7f);
        driver.SetButton("secondary", true);
        driver.Step(0.1f);
        driver.SetButton("secondary", false);
        driver.SetButton("utility", true);
        var cancelled = Sage.Trace(driver, 0.3f, "Body");
        Assert.Equal(new[] { nameof(BigBallRasengan), nameof(SageMain), nameof(CloneCatapult) }, cancelled.Take(3));
    }
}
