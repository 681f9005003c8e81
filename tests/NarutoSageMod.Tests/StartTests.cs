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
        Assert.True(driver.player.healthComponent.alive);
    }
}
