using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using NarutoSageMod;
using NarutoSageMod.Survivors.NarutoSage.SkillStates;
using RoR2;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The host as the tests use it: the plugin loaded, a run, the player spawned as the Sage.</summary>
static class Sage
{
    public static Driver Start(bool spawn = true)
    {
        World.Rethrow = true;
        var driver = Driver.Load(typeof(NarutoSagePlugin));
        driver.StartRun();
        if (spawn) driver.SpawnPlayer("NarutoSageBody");
        return driver;
    }

    public static string StateOf(CharacterBody body, string machine = "Body") =>
        EntityStateMachine.FindByCustomName(body.gameObject, machine).state?.GetType().Name;

    /// <summary>Out of the intro, standing in the main state.</summary>
    public static Driver Ready(bool spawn = true)
    {
        var driver = Start(spawn);
        if (spawn) driver.Step(6f);
        return driver;
    }

    /// <summary>Monsters with this much health, standing still (their AI off), at these places from the player's feet (x right, z ahead).</summary>
    public static List<CharacterBody> Monsters(Driver driver, float health, params (float x, float z)[] at) =>
        at.Select(p =>
        {
            var m = driver.SpawnMonster(driver.player.footPosition + new Vector3(p.x, 0, p.z), "LemurianBody", health);
            m.master.GetComponent<RoR2.CharacterAI.BaseAI>().enabled = false;
            return m;
        }).ToList();

    /// <summary>The damage the server dealt while the action ran.</summary>
    public static List<DamageReport> Hits(Action act)
    {
        var hits = new List<DamageReport>();
        Action<DamageReport> add = hits.Add;
        GlobalEventManager.onServerDamageDealt += add;
        try { act(); } finally { GlobalEventManager.onServerDamageDealt -= add; }
        return hits;
    }

    /// <summary>The states a machine of the body went through, tick by tick, with what the probe reads of each.</summary>
    public static List<string> Trace(Driver driver, float seconds, string machine, Func<EntityStates.EntityState, string> probe = null)
    {
        var seen = new List<string>();
        var esm = EntityStateMachine.FindByCustomName(driver.player.gameObject, machine);
        object last = esm.state;
        for (float t = 0; t < seconds; t += Time.fixedDeltaTime)
        {
            driver.Step(Time.fixedDeltaTime);
            if (esm.state == last) continue;
            last = esm.state;
            seen.Add(esm.state.GetType().Name + (probe == null ? "" : probe(esm.state)));
        }
        return seen;
    }

    public static int Buff(Driver driver, string name) => driver.Buffs().TryGetValue(name, out int n) ? n : 0;
}

public class StartTests
{
    [Fact]
    public void HostLoadsThePluginAndItsAwakeRuns()
    {
        var driver = Driver.Load(typeof(NarutoSagePlugin));
        Assert.Same(driver.plugin, NarutoSagePlugin.instance);
        Assert.Contains(SurvivorCatalog.allSurvivorDefs, s => s.bodyPrefab == BodyCatalog.FindBodyPrefab("NarutoSageBody"));
    }

    [Fact]
    public void SageSpawnsWithItsSkillsAndPassive_IntroThenMain_AMinutePasses()
    {
        var driver = Sage.Start();
        var skills = driver.player.skillLocator;
        Assert.Equal("NarutoSageFrogKumite", skills.primary.skillDef.skillName);
        Assert.Equal("NarutoSageBigBallRasengan", skills.secondary.skillDef.skillName);
        Assert.Equal("NarutoSageCloneCatapult", skills.utility.skillDef.skillName);
        Assert.Equal("NarutoSageRasenShuriken", skills.special.skillDef.skillName);
        Assert.True(skills.passiveSkill.enabled);
        Assert.Equal("Sage Mode", Language.GetString(skills.passiveSkill.skillNameToken));
        Assert.Equal(nameof(SageIntro), Sage.StateOf(driver.player));

        driver.Step(60f);

        Assert.Equal(nameof(SageMain), Sage.StateOf(driver.player));
        // The landing dust where the drop put him, not where he spawned.
        Assert.Contains($"[Effect] SageImpact at {driver.player.footPosition} scale 1.50", driver.Log);
        Assert.True(driver.player.healthComponent.alive);
    }
}
