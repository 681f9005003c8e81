/*
 * Checks the Sage's passives on a player in a simulated run: the natural-energy gauge, Senjutsu
 * points, two stat and damage hooks, the energy HUD and voice lines. `SetCharges` writes the
 * energy buff count directly to set up each case. Time is advanced with `Step`, and results are
 * read from buff counts, HUD elements and the driver's log.
 */
using System.Linq;
using NarutoSageMod.Survivors.NarutoSage;
using NarutoSageMod.Survivors.NarutoSage.Components;
using RoR2;
using UnityEngine;
using Xunit;

public class PassiveTests
{
    /// <summary>
    /// Writes the buff count straight to the body, skipping the normal gain path, so no
    /// `EnergyGained` or meditation event fires.
    /// </summary>
    static void SetCharges(Host.Driver driver, int n) => driver.player.SetBuffCount(SageBuffs.naturalEnergyBuff.buffIndex, n);

    [Fact]
    public void NaturalEnergy_FullAtSpawn_MeditationAChargeASecond_GatheringAChargeEvery8s()
    {
        var driver = Sage.Ready();
        Assert.Equal(4, Sage.Buff(driver, "NarutoSageNaturalEnergy"));
        int meditated = 0;
        System.Action<CharacterBody> count = b => meditated++;
        // The counter is detached in `finally`, so a failed assert does not leave it on the shared
        // static event for other tests.
        NaturalEnergy.onMeditationCharge += count;
        try
        {
            SetCharges(driver, 0);
            // With no charges and standing still, meditation has begun within 0.6 s, and 1 s later
            // it has given a charge through the meditation event.
            driver.Step(0.6f);
            Assert.Equal(1, Sage.Buff(driver, "NarutoSageMeditating"));
            driver.Step(1f);
            Assert.Equal(1, Sage.Buff(driver, "NarutoSageNaturalEnergy"));
            Assert.Equal(1, meditated);

            SetCharges(driver, 1);
            // Moving ends meditation. After 4.1 s energy progress is 5, and about 8 s in all
            // yields a charge without meditation, so `meditated` stays at 1.
            driver.Move(Vector3.right);
            driver.Step(4.1f);
            Assert.Equal(0, Sage.Buff(driver, "NarutoSageMeditating"));
            Assert.Equal(5, Sage.Buff(driver, "NarutoSageEnergyProgress"));
            driver.Step(4f);
            Assert.Equal(2, Sage.Buff(driver, "NarutoSageNaturalEnergy"));
            Assert.Equal(1, meditated);
        }
        finally { NaturalEnergy.onMeditationCharge -= count; }
    }

    [Fact]
    public void NaturalEnergy_CapsAtFour()
    {
        var driver = Sage.Ready();
        // At the full 4 charges `AddCharge` returns false, and progress stays at 0 over time.
        Assert.False(NaturalEnergy.AddCharge(driver.player));
        driver.Step(10f);
        Assert.Equal(4, Sage.Buff(driver, "NarutoSageNaturalEnergy"));
        Assert.Equal(0, Sage.Buff(driver, "NarutoSageEnergyProgress"));
    }

    /// <summary>
    /// Primary blow from the player with proc coefficient 1, so it can gain Senjutsu. `chain` marks
    /// it as part of a proc chain when given.
    /// </summary>
    static DamageInfo Blow(Host.Driver driver, float damage, Vector3 force, ProcChainMask chain = default) => new DamageInfo
    {
        attacker = driver.player.gameObject, damage = damage, force = force, procCoefficient = 1f,
        damageType = DamageTypeCombo.GenericPrimary, procChainMask = chain, position = driver.player.corePosition,
    };

    [Fact]
    public void Senjutsu_LandedPrimaryBlowsGatherPoints_ThatLast15s()
    {
        var driver = Sage.Ready();
        var monsters = Sage.Monsters(driver, 5000f, (0, 2.5f), (1, 3));
        driver.Step(1.5f);
        driver.SetButton("primary", true);
        driver.Step(0.7f);
        driver.SetButton("primary", false);
        int points = Sage.Buff(driver, "NarutoSageSenjutsu");
        // Holding the primary for 0.7 s against two monsters within reach lands at least 2 blows,
        // and each gives a point.
        Assert.True(points >= 2);
        Assert.Equal(points, Senjutsu.Known(driver.player));
        // Points run out 15 s after they are gained.
        driver.Step(15.5f);
        Assert.Equal(0, Sage.Buff(driver, "NarutoSageSenjutsu"));
    }

    [Fact]
    public void Senjutsu_NothingFromAProcChain_OrInSixTails()
    {
        var driver = Sage.Ready();
        var monster = Sage.Monsters(driver, 5000f, (0, 3))[0];
        var chain = new ProcChainMask();
        chain.AddProc(ProcType.Missile);
        // A blow from a proc chain gives no point, while the same blow without a chain gives one.
        monster.healthComponent.TakeDamage(Blow(driver, 10f, Vector3.zero, chain));
        driver.Step(0.1f);
        Assert.Equal(0, Sage.Buff(driver, "NarutoSageSenjutsu"));
        monster.healthComponent.TakeDamage(Blow(driver, 10f, Vector3.zero));
        driver.Step(0.1f);
        Assert.Equal(1, Sage.Buff(driver, "NarutoSageSenjutsu"));
        // With the six-tails form buff on, further blows give nothing.
        driver.player.AddBuff(NarutoSageMod.Survivors.NarutoSage.SixTails.SixTailsContent.formBuff);
        monster.healthComponent.TakeDamage(Blow(driver, 10f, Vector3.zero));
        driver.Step(0.1f);
        Assert.Equal(1, Sage.Buff(driver, "NarutoSageSenjutsu"));
    }

    [Fact]
    public void Hooks_SlowedCostsMoveSpeed_AndAKilling800BlowIsThrownThreeTimesAsHard()
    {
        var driver = Sage.Ready();
        float speed = driver.player.moveSpeed;
        driver.player.AddTimedBuff(SageBuffs.slowedBuff, 1f);
        driver.Step(0.1f);
        // The slowed buff divides move speed by 1.18.
        Assert.Equal(speed / 1.18f, driver.player.moveSpeed, 3);

        var monsters = Sage.Monsters(driver, 100f, (0, 3), (2, 3));
        driver.Step(1.5f);
        // A 50-damage blow leaves the 100-health monster alive, and its vertical velocity stays 0.
        monsters[0].healthComponent.TakeDamage(Blow(driver, 50f, Vector3.down * 800f));
        Assert.Equal(0f, monsters[0].characterMotor.velocity.y, 2);
        monsters[1].healthComponent.TakeDamage(Blow(driver, 500f, Vector3.down * 800f));
        // A 500-damage killing blow throws the body at 3 × 800 = 2400 force divided by its mass.
        Assert.Equal(-2400f / monsters[1].characterMotor.mass, monsters[1].characterMotor.velocity.y, 2);
    }

    [Fact]
    public void EnergyHud_FourMarks_TheNextPartlyFilled_TheSenjutsuCount_HiddenInForm()
    {
        var driver = Sage.Ready();
        var hud = Object.FindObjectOfType<RoR2.UI.HUD>();
        Assert.NotNull(hud.GetComponent<SageEnergyHud>());
        SetCharges(driver, 2);
        driver.Move(Vector3.right);
        // Two full charges plus about 4.1 s of moving, half of the 8 s gathering, show as fills of
        // 1, 1, 0.5 and 0.
        driver.Step(4.1f);
        var fills = Enumerable.Range(0, 4).Select(i => hud.GetComponentsInChildren<UnityEngine.UI.Image>(true).First(img => img.name == "Fill" + i)).ToArray();
        Assert.Equal(new[] { 1f, 1f, 0.5f, 0f }, fills.Select(f => f.fillAmount));
        // Over the skill icons: centred on the top edges of the first and third, 14 above, scaled 2.2.
        var strip = fills[0].transform.parent;
        // The strip sits under the same parent as the skill icons.
        Assert.Same(hud.skillIcons[1].transform.parent, strip.parent);
        Assert.Equal(new Vector3(-36f, 78f, 0f), strip.localPosition);
        Assert.Equal(2.2f, strip.localScale.x, 3);
        Senjutsu.Add(driver.player, 3f);
        driver.Step(0.1f);
        var label = hud.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true).First(t => t.name == "SageSenjutsuLabel");
        // The label shows a multiplication sign and the point count, here "×3".
        Assert.Equal("\u00d73", label.text);
        // Showing the form hides the Senjutsu label.
        NarutoSageMod.Forms.FormController.ShowNow(driver.player.gameObject);
        driver.Step(0.1f);
        Assert.False(label.gameObject.activeInHierarchy);
    }

    [Fact]
    public void Voice_HurtMeditationEnergyFullAndDeath_AndTheLobbyGreeting()
    {
        var driver = Sage.Ready();
        // 40 damage with no attacker is enough to play one of the hurt lines.
        driver.player.healthComponent.TakeDamage(new DamageInfo { damage = 40f, position = driver.player.corePosition });
        driver.Step(0.1f);
        Assert.Contains(driver.Log, l => l.StartsWith("[Sound] Play_NarutoSage_Hurt_"));
        // Meditation starts while the hurt line still plays: its line waits for it.
        SetCharges(driver, 2);
        driver.Step(5f);
        // Meditation and a full gauge each play their line within 5 s.
        Assert.Contains("[Sound] Play_NarutoSage_Meditate_0", driver.Log);
        Assert.Contains("[Sound] Play_NarutoSage_EnergyFull_0", driver.Log);
        driver.player.healthComponent.Suicide();
        driver.Step(0.1f);
        Assert.Contains("[Sound] Play_NarutoSage_Death_0", driver.Log);

        driver.ShowLobby("NarutoSageBody");
        driver.Step(0.3f);
        // The lobby plays either one of the lobby lines or the "BelieveIt" line.
        Assert.Contains(driver.Log, l => l.StartsWith("[Sound] Play_NarutoSage_Lobby_") || l == "[Sound] Play_NarutoSage_BelieveIt_0");
    }
}
