/*
 * Tests the rival Sage boss spawned beside the player, steered entirely through `sgboss_` console
 * commands. `Spawn` first sets the pattern to None so that later `sgboss_pattern` commands choose
 * each move. Damage is applied as fractions of the 3300-health bar and checked through the health
 * value and the status lines that commands write to the log. The tests cover the entrance, each
 * bar, guard charges, the toad and heart weak points, the change between bars, and the rewards on
 * death.
 */
using System.Linq;
using Host;
using KizunaMod;
using NarutoSageMod.Survivors.NarutoSage.Boss;
using NarutoSageMod.Survivors.NarutoSage.Items;
using RoR2;
using UnityEngine;
using Xunit;

public class BossTests
{
    /// <summary>
    /// Crit is turned off right after spawning, so the health values worked out below are exact.
    /// </summary>
    static CharacterBody Spawn(Driver d, float ahead = 20f)
    {
        d.Command("sgboss_pattern None");
        var boss = d.SpawnRival("Sage", d.player.footPosition + Vector3.forward * ahead);
        boss.baseCrit = 0f;
        d.Step(0.02f);
        return boss;
    }

    /// <summary>
    /// Searches only the log lines written after index `from`, so lines from before a command do
    /// not count.
    /// </summary>
    static bool Saw(Driver d, int from, string s) => d.Log.Skip(from).Any(l => l.Contains(s));
    static float Hp(CharacterBody b) => b.healthComponent.health;
    static KizunaRivalBoss Bar(CharacterBody b) => b.GetComponent<KizunaRivalBoss>();

    [Fact]
    public void Spawn_TheEntrance_TheBodyIndexIsBossUses_AndTheTarget()
    {
        var d = Sage.Ready();
        var boss = Spawn(d, 15f);
        Assert.Equal("BossEntrance", Sage.StateOf(boss));
        Assert.True(SageBoss.IsBoss(boss));
        Assert.False(SageBoss.IsBoss(d.player));
        Assert.Equal(BodyCatalog.FindBodyIndex("QuaneniaNarutoSageBossBody"), boss.bodyIndex);
        // Damage of half a bar during the entrance leaves health at 3300/3300, so the boss cannot
        // be hurt in its entrance.
        d.Command("sgboss_hurt 0.5");
        Assert.Contains("[NarutoSage] the rival: 3300/3300, charges 0", d.Log);
        // After 4 s the entrance is over and the boss hops between stations with the player as its
        // target.
        d.Step(4f);
        Assert.Equal("BossStationHop", Sage.StateOf(boss));
        Assert.Same(d.player, boss.GetComponent<SageBossBrain>().Target);
    }

    [Fact]
    public void FirstBar_Meditation_FrogCroak_GiantRasengan_AndTheHops()
    {
        var d = Sage.Ready();
        var boss = Spawn(d, 15f);
        d.Command("sgboss_pattern Meditate");
        d.Step(4f);
        Assert.Equal("BossMeditate", Sage.StateOf(boss));
        // About 7 s of meditation builds 2 guard charges.
        d.Step(7.2f);
        Assert.Equal(2, SageBoss.Charges(boss));
        d.Command("sgboss_pattern Frog");
        d.Step(0.8f);
        Assert.Equal("BossFrogCall", Sage.StateOf(boss));
        int from = d.Log.Count;
        d.Command("sgboss_pattern Giant");
        d.Step(1.3f);
        // Within 1.3 s of choosing Giant, the boss deals a 37.5-damage hit to the player.
        Assert.True(Saw(d, from, "QuaneniaNarutoSageBossBody -> NarutoSageBody: 37.5"));
        d.Step(1.4f);
        Assert.Equal("BossGiantRasengan", Sage.StateOf(boss));
        // The Giant Rasengan uses both charges, as the "(2 charges)" line shows, and leaves none.
        Assert.Equal(0, SageBoss.Charges(boss));
        Assert.True(Saw(d, from, "(2 charges)"));
        d.Step(5f);
        Assert.True(Saw(d, from, "goes to a station"));
    }

    [Fact]
    public void FrogSong_TheToadsAreWeakPoints_DamageCutsTheSong_AndTheDownWindow()
    {
        var d = Sage.Ready();
        var boss = Spawn(d);
        // `sgboss_toad 0` prints the toads' state. The helper reads whether the first toad box is
        // switched on from the last such line.
        bool ToadsOn() { d.Command("sgboss_toad 0"); return d.Log.Last(l => l.StartsWith("[NarutoSage] toad box 1")).EndsWith("on True"); }
        // Outside the song, the toads are off.
        Assert.False(ToadsOn());
        d.Command("sgboss_charges 3");
        d.Command("sgboss_pattern Song");
        d.Step(4f);
        Assert.Equal("BossFrogSong", Sage.StateOf(boss));
        d.Step(0.7f);
        Assert.True(ToadsOn());
        d.Command("sgboss_toad");
        // Each toad strike cuts 0.4 from the song, so two strikes leave 0.20 and the third cuts
        // it.
        d.Command("sgboss_toad");
        Assert.Contains("[NarutoSage] the song: 0.20 left, cut False", d.Log);
        d.Command("sgboss_toad");
        Assert.Contains("[NarutoSage] the song: 0.00 left, cut True", d.Log);
        // The three toad strikes took 198 in all, leaving 3300 - 198 = 3102.
        Assert.Equal(3102f, Hp(boss), 1);
        d.Step(0.04f);
        Assert.Equal("BossSongBroken", Sage.StateOf(boss));
        // Breaking the song also clears the 3 charges set before it.
        Assert.Equal(0, SageBoss.Charges(boss));
        Assert.True(SageBossMechanics.Down(boss));
        d.Command("sgboss_hurt 0.1");
        // In the down window a tenth of the bar, 330, lands as 495, which is 1.5 times as much.
        Assert.Equal(3102f - 495f, Hp(boss), 1);
        // Within 2.6 s the down window has ended.
        d.Step(2.6f);
        Assert.False(SageBossMechanics.Down(boss));
    }

    [Fact]
    public void BarChange_TheCloakAndItsStats_ThenTheSecondBarWithTheHeartAsWeakPoint()
    {
        var d = Sage.Ready();
        var boss = Spawn(d, 20f);
        d.Command("sgboss_pattern Frog");
        d.Step(4f);
        // A full-bar hit in the first bar stops at 1 health and starts the change to the second
        // bar.
        d.Command("sgboss_hurt 1");
        Assert.Contains("[NarutoSage] the rival: 1/3300, charges 0", d.Log);
        Assert.True(Bar(boss).changing);
        Assert.Equal("BossAwaken", Sage.StateOf(boss));
        // While the bar is changing, further damage does not lower health below 1.
        d.Command("sgboss_hurt 0.5");
        Assert.Equal(1f, Hp(boss));
        d.Command("sgboss_pattern Arms");
        d.Step(4.4f);
        Assert.Equal(2, Bar(boss).phase);
        Assert.False(Bar(boss).changing);
        // The second bar starts at full health with the six-tails stats: armor 40 and damage 21.6.
        Assert.Equal(3300f, Hp(boss));
        Assert.True(SageBoss.IsSixTails(boss));
        Assert.Equal(40f, boss.armor);
        Assert.Equal(21.6f, boss.damage, 3);
        Assert.Equal("BossArms", Sage.StateOf(boss));
        // Half a bar of damage (1650) in the second bar leads into the Bijuu state within 3.3 s.
        d.Command("sgboss_hurt 0.5");
        d.Step(3.3f);
        Assert.Equal("BossBijuu", Sage.StateOf(boss));
        d.Command("sgboss_heart");
        d.Command("sgboss_heart");
        // Three heart strikes take 297 more and knock the boss into its rest state.
        d.Command("sgboss_heart");
        d.Step(0.04f);
        Assert.Equal("BossRest", Sage.StateOf(boss));
        Assert.Equal(1650f - 297f, Hp(boss), 1);
    }

    [Fact]
    public void Death_GoldExperienceAndTheRivalItemsDrop()
    {
        var d = Sage.Ready();
        var boss = Spawn(d);
        var rewards = boss.GetComponent<DeathRewards>();
        // The gold reward is 160, and the boss item drop table is the Sage items table.
        Assert.Equal(160u, rewards.goldReward);
        Assert.Same(SageItems.dropTable, rewards.bossDropTable);
        d.Command("sgboss_pattern Frog");
        d.Step(4f);
        // The first full hit only takes the boss into its second bar; the second one, after the
        // change, kills it.
        d.Command("sgboss_hurt 1");
        d.Step(4.4f);
        uint gold = d.player.master.money;
        d.Command("sgboss_hurt 1");
        Assert.Contains("[Death] QuaneniaNarutoSageBossBody killed by NarutoSageBody", d.Log);
        Assert.Equal(gold + 160u, d.player.master.money);
        Assert.Contains("[Reward] 160 gold, 160 experience", d.Log);
        var drop = d.Log.Single(l => l.StartsWith("[Drop] "));
        // Exactly one drop is logged, and it is one of the two Sage items.
        Assert.True(drop == "[Drop] NarutoSageMyobokuScroll" || drop == "[Drop] NarutoSageChakraCannon");
        d.Step(4.2f);
        // About 4 s after death the boss object is destroyed.
        Assert.False(boss);
    }

    [Fact]
    public void Commands_WithAndWithoutTheirArgument_AndAPatternItDoesNotKnow()
    {
        var d = Sage.Ready();
        var boss = Spawn(d);
        // Usage line that lists every known pattern. It is printed both when no argument is given
        // and when the name is unknown.
        const string list = "[NarutoSage] sgboss_pattern <None|Giant|RasenShuriken|Odama|Frog|Dive|Meditate|Hop|Arms|Rampage|Cannon|Bijuu|Song>";
        d.Command("sgboss_pattern");
        d.Command("sgboss_pattern Rasengan");
        Assert.Equal(2, d.Log.Count(l => l == list));
        // Pattern names are matched without regard to case: "odama" selects Odama.
        d.Command("sgboss_pattern odama");
        Assert.Contains("[NarutoSage] the rival's next pattern: Odama", d.Log);
        d.Step(4f);
        Assert.Equal("BossOdama", Sage.StateOf(boss));
        // Without an argument, `sgboss_hurt` takes a tenth of the bar: 3300 - 330 = 2970.
        d.Command("sgboss_hurt");
        Assert.Contains("[NarutoSage] the rival: 2970/3300, charges 0", d.Log);
        // A fifth of the bar takes 660 more, leaving 2310.
        d.Command("sgboss_hurt 0.2");
        Assert.Contains("[NarutoSage] the rival: 2310/3300, charges 0", d.Log);
        // Without an argument, charges are set to 3. Larger values are held at 3, as 9 shows.
        d.Command("sgboss_charges");
        Assert.Equal(3, SageBoss.Charges(boss));
        d.Command("sgboss_charges 1");
        Assert.Equal(1, SageBoss.Charges(boss));
        d.Command("sgboss_charges 9");
        Assert.Equal(3, SageBoss.Charges(boss));
        d.Command("sgboss_charges 0");
        // Outside the song a toad strike changes nothing: the song stays at 1.00 and is not cut.
        d.Command("sgboss_toad");
        Assert.Contains("[NarutoSage] the song: 1.00 left, cut False", d.Log);
        d.Command("sgboss_toad 0");
        Assert.Contains("[NarutoSage] the song: singing False, exposed False, 1.00 left, cut False, down False", d.Log);
        d.Command("sgboss_heart");
        Assert.Contains("[NarutoSage] the heart struck: break 0.00", d.Log);
        d.Command("sgboss_heart 0");
        Assert.Contains(d.Log, l => l.StartsWith("[NarutoSage] the heart at"));
        // The heart commands above take 132 in all, leaving 2310 - 132 = 2178.
        Assert.Equal(2178f, Hp(boss), 1);
    }

    [Fact]
    public void Guard_ABigHitIsHalvedForACharge_NotWhileMeditating()
    {
        var d = Sage.Ready();
        var boss = Spawn(d);
        d.Command("sgboss_pattern Odama");
        d.Step(4f);
        d.Command("sgboss_charges 2");
        // With a charge held, a tenth of the bar (330) is halved to 165, leaving 3135 and using
        // one charge (2 to 1).
        d.Command("sgboss_hurt 0.1");
        Assert.Equal(3135f, Hp(boss), 1);
        Assert.Equal(1, SageBoss.Charges(boss));
        // A 132 hit (0.04 of the bar) lands in full, leaving 3003, and uses no charge, so only
        // bigger hits are guarded.
        d.Command("sgboss_hurt 0.04");
        Assert.Equal(3003f, Hp(boss), 1);
        Assert.Equal(1, SageBoss.Charges(boss));
        d.Command("sgboss_pattern Meditate");
        d.Step(4.2f);
        // While meditating the guard does not act: 231 lands in full, leaving 2772.
        d.Command("sgboss_hurt 0.07");
        Assert.Equal(2772f, Hp(boss), 1);
        // `SetCharges` holds values to the range 0–3.
        SageBoss.SetCharges(boss, 7);
        Assert.Equal(3, SageBoss.Charges(boss));
        SageBoss.SetCharges(boss, -2);
        Assert.Equal(0, SageBoss.Charges(boss));
    }

    [Fact]
    public void BarChange_TheGuardHalvesBeforeTheFloor_AndThereIsNoGuardInSixTails()
    {
        var d = Sage.Ready();
        var boss = Spawn(d);
        d.Command("sgboss_pattern Frog");
        d.Step(4f);
        d.Command("sgboss_charges 1");
        // The single charge halves the full-bar hit to 1650, so the floor is not reached and the
        // bar does not change.
        d.Command("sgboss_hurt 1");
        Assert.Equal(1650f, Hp(boss), 1);
        Assert.False(Bar(boss).changing);
        d.Command("sgboss_hurt 1");
        // With no charge left, the next full hit reaches the floor of 1 and the change starts.
        Assert.Equal(1f, Hp(boss), 1);
        d.Step(4.4f);
        d.Command("sgboss_charges 3");
        d.Command("sgboss_hurt 0.1");
        // In six tails, even with 3 charges, a tenth of the bar lands in full: 3300 - 330 = 2970.
        Assert.Equal(2970f, Hp(boss), 1);
    }
}
