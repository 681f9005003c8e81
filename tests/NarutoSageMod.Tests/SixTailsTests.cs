/*
 * Exercises the Sage's fury gauge and the Six-Tails form it opens. The tests feed fury with
 * FormGauge.Add or with real damage, tap the form key and step time. They then read the outcome
 * from state names, buff counts, skill names, DamageReports, log lines and the HUD label. Enter
 * bundles the common start, so most form tests begin on the tick the roar starts. Several tests
 * zero baseCrit before any hit so that exact damage and gauge sums can be asserted.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using Host;
using NarutoSageMod.Forms;
using NarutoSageMod.Survivors.NarutoSage.SixTails;
using RoR2;
using UnityEngine;
using Xunit;

public class SixTailsTests
{
    /// <summary>
    /// Reads the gauge through the player body; the fury test shows it is the component on the
    /// body's master, so every fetch returns the same object.
    /// </summary>
    static FormGauge Gauge(Driver d) => FormGauge.Of(d.player);

    /// <summary>
    /// Presses, holds for one 0.02 s step, then releases without stepping again, which is why
    /// callers step once more before reading the result.
    /// </summary>
    static void Tap(Driver d, KeyCode key = KeyCode.X)
    {
        d.Key(key, true);
        d.Step(0.02f);
        d.Key(key, false);
    }

    /// <summary>Out of the intro with this much fury, the form key pressed: the tick the roar begins.</summary>
    static Driver Enter(float fury)
    {
        var d = Sage.Ready();
        // Zero crit keeps every later hit at its base damage, so exact sums can be compared.
        d.player.baseCrit = 0f;
        FormGauge.Add(d.player, fury);
        // One step after adding fury and one after the tap, the same sequence the entering tests
        // use before they see SixTailsRoar.
        d.Step(0.02f);
        Tap(d);
        d.Step(0.02f);
        return d;
    }

    [Fact]
    public void Fury_FromHitsDamageTakenAndKills_ScaledByMastery_MirroredAndCapped()
    {
        var d = Sage.Ready();
        var p = d.player;
        p.baseCrit = 0f;
        // Three idle monsters with 10 health each, 20 to 40 away; both 100-damage hits below also
        // kill their targets.
        var far = Sage.Monsters(d, 10f, (-20, 20), (20, 20), (0, 40));
        d.Step(0.1f);
        far[1].isChampion = true;
        // One proc-0.2 hit, one hit on the champion and 36 damage taken at proc 0 all feed the
        // gauge; the five terms asserted sum to 48.6.
        far[0].healthComponent.TakeDamage(new DamageInfo { attacker = p.gameObject, damage = 100f, procCoefficient = 0.2f });
        far[1].healthComponent.TakeDamage(new DamageInfo { attacker = p.gameObject, damage = 100f });
        p.healthComponent.TakeDamage(new DamageInfo { attacker = far[2].gameObject, damage = 36f, procCoefficient = 0f });
        Assert.Equal(0.1f + 3f + 0.5f + 25f + 20f, Gauge(d).value, 3);
        d.Step(0.02f);
        // After one step the buff count shows 48.6 truncated to 48.
        Assert.Equal(48, Sage.Buff(d, "NarutoSageFury"));
        Assert.Same(p.master.GetComponent<FormGauge>(), Gauge(d));

        // Mastery level 2 scales later gains: the 10 added here counts as 12, lifting 48.6 to
        // 60.6.
        KizunaMod.KizunaRivals.mastery["NarutoSageBody"](p, 2);
        FormGauge.Add(p, 10f);
        Assert.Equal(48.6f + 12f, Gauge(d).value, 3);
        // A gain far past the top is clamped to 100, and after a step the buff reads 100 too.
        FormGauge.Add(p, 500f);
        d.Step(0.02f);
        Assert.Equal(100f, Gauge(d).value);
        Assert.Equal(100, Sage.Buff(d, "NarutoSageFury"));
    }

    [Fact]
    public void Entering_TheGamepadsDPadDownAsTheKey()
    {
        var d = Sage.Ready();
        // Pad presses and releases D-pad down with a step after each, the gamepad counterpart of a
        // key tap.
        void Pad() { d.Pad("down", true); d.Step(0.02f); d.Pad("down", false); d.Step(0.02f); }
        // 24 fury is short of entering, so the press leaves the Sage in SageMain; 16 more makes
        // 40, and the same press starts the roar.
        FormGauge.Add(d.player, 24f);
        Pad();
        Assert.Equal("SageMain", Sage.StateOf(d.player));
        FormGauge.Add(d.player, 16f);
        Pad();
        Assert.Equal("SixTailsRoar", Sage.StateOf(d.player));
    }

    [Fact]
    public void Entering_TheFormKeyWithAQuarter_Roars_TheFormBuff_ItsBlast_AndBriefInvincibility()
    {
        // The keyboard binding is a KeyboardShortcut entry under section Six-Tails, key Form key,
        // with X as its main key.
        var entry = NarutoSageMod.Modules.Config.MyConfig.Entries.OfType<ConfigEntry<KeyboardShortcut>>()
            .Single(e => e.Section == "Six-Tails" && e.Key == "Form key");
        Assert.Equal(KeyCode.X, entry.Value.MainKey);
        var d = Sage.Ready();
        var p = d.player;
        p.baseCrit = 0f;
        var monsters = Sage.Monsters(d, 1000f, (0, 5), (3, 4));
        d.Step(0.1f);
        FormGauge.Add(p, 24f);
        d.Step(0.02f);
        Tap(d);
        d.Step(0.02f);
        Assert.Equal("SageMain", Sage.StateOf(p));
        FormGauge.Add(p, 16f);
        d.Step(0.02f);
        // Captures from the entering tap through 0.3 s of roar, so the roar's blast shows as one
        // 36-damage Special hit per monster.
        var hits = Sage.Hits(() =>
        {
            Tap(d);
            d.Step(0.02f);
            // One tick after the tap the body is in SixTailsRoar, holds one form buff and is
            // invincible.
            Assert.Equal(nameof(SixTailsRoar), Sage.StateOf(p));
            Assert.Equal(1, Sage.Buff(d, "NarutoSageSixTails"));
            Assert.True(p.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
            d.Step(0.3f);
        });
        Assert.All(monsters, m => Assert.Single(hits, h => h.victimBody == m && h.damageDealt == 36f && h.damageInfo.damageType.damageSource == DamageSource.Special));
        // 0.5 s later the roar is over: back in SageMain and no longer invincible.
        d.Step(0.5f);
        Assert.Equal("SageMain", Sage.StateOf(p));
        Assert.False(p.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
    }

    [Fact]
    public void Entering_AnAiSageEntersOnItsOwn_WithAFullGauge_InCombat()
    {
        // No player is spawned; the Sage comes with its monster master on the player team, so its
        // own AI drives it.
        var d = Sage.Start(spawn: false);
        var ai = d.SpawnWithMaster(BodyCatalog.FindBodyPrefab("NarutoSageBody"), MasterCatalog.FindMasterPrefab("NarutoSageMonsterMaster"), Vector3.zero, TeamIndex.Player);
        var foe = d.SpawnMonster(new Vector3(0, 0, 100), "LemurianBody", 1e5f);
        // The foe's AI is off, so it stands 100 ahead with 100000 health and never fights back.
        foe.master.GetComponent<RoR2.CharacterAI.BaseAI>().enabled = false;
        // Six seconds, as in Ready, lets the AI Sage's intro finish.
        d.Step(6f);
        FormGauge.Add(ai, 99f);
        // The foe's hit gives the AI a fight; 99 fury is still not enough, and the 10 more,
        // clamped to 100, makes it roar on its own.
        ai.healthComponent.TakeDamage(new DamageInfo { attacker = foe.gameObject, damage = 1f, procCoefficient = 0f });
        d.Step(0.1f);
        Assert.False(ai.HasBuff(SixTailsContent.formBuff));
        FormGauge.Add(ai, 10f);
        d.Step(0.1f);
        Assert.True(ai.HasBuff(SixTailsContent.formBuff));
        Assert.Contains("[State] NarutoSageBody/Body: SixTailsRoar", d.Log);
    }

    [Fact]
    public void TheForm_Stats_NoKnockbackNoStun_SkillsReplaced_ModelScale_Drain()
    {
        // Enter(100) plus 0.7 s puts the body past the roar, which the entering test shows is over
        // within 0.82 s.
        var d = Enter(100f);
        var p = d.player;
        var s = p.skillLocator;
        var m = Sage.Monsters(d, 1000f, (0, 20))[0];
        d.Step(0.7f);
        // Form stats: 60 armor against the 20 seen after leaving, and 9.1 move speed.
        Assert.Equal(60f, p.armor);
        Assert.Equal(9.1f, p.moveSpeed, 3);
        Assert.Equal(new[] { "NarutoSageSixTailsClaws", "NarutoSageSixTailsCannon", "NarutoSageSixTailsRampage", "NarutoSageSixTailsBijuudama" },
            new[] { s.primary, s.secondary, s.utility, s.special }.Select(x => x.skillDef.skillName));
        var model = p.modelLocator.modelTransform;
        // The model is scaled by the product 1.17 × 1.3 = 1.521, and the animator's SixTails float
        // is set to 1.
        Assert.Equal(1.17f * 1.3f, model.localScale.x, 3);
        Assert.Equal(1f, model.GetComponent<Animator>().GetFloat("SixTails"));
        // A 32-damage hit with a 3000 push and a 1 s stun flag leaves velocity at zero and the
        // body still in SageMain on the next tick.
        p.healthComponent.TakeDamage(new DamageInfo { attacker = m.gameObject, damage = 32f, force = new Vector3(0, 0, 3000f), damageType = DamageType.Stun1s });
        Assert.Equal(Vector3.zero, p.characterMotor.velocity);
        d.Step(0.02f);
        Assert.Equal("SageMain", Sage.StateOf(p));
        // One second in form drains 5 from the gauge.
        float g = Gauge(d).value;
        d.Step(1f);
        Assert.Equal(g - 5f, Gauge(d).value, 2);
    }

    [Fact]
    public void TheForm_SkillsComeBackWithTheirStockAndCooldown()
    {
        var d = Sage.Ready();
        var p = d.player;
        var secondary = p.skillLocator.secondary;
        // One secondary stock is spent before entering, so the test can see that leaving restores
        // the spent state rather than a fresh one.
        secondary.DeductStock(1);
        FormGauge.Add(p, 100f);
        d.Step(0.02f);
        Tap(d);
        d.Step(0.02f);
        // In form the slot holds the cannon with a single stock of its own.
        Assert.Equal("NarutoSageSixTailsCannon", secondary.skillDef.skillName);
        Assert.Equal(1, secondary.stock);
        d.Step(1f);
        Tap(d);
        d.Step(0.02f);
        // After leaving, the original skill returns with stock 0 and a cooldown just under 5 s;
        // the range allows for a few ticks.
        Assert.Equal("NarutoSageBigBallRasengan", secondary.skillDef.skillName);
        Assert.Equal(0, secondary.stock);
        Assert.InRange(secondary.cooldownRemaining, 4.8f, 5f);
    }

    [Fact]
    public void FormSkills_ClawsComboWithItsLaunch_TheCannonVolley_AndTheBeastBallPayingFuryEachLevel()
    {
        var d = Enter(100f);
        // 0.6 s lets the roar finish before the form skills are used.
        d.Step(0.6f);
        var p = d.player;
        var near = Sage.Monsters(d, 5000f, (-1, 3), (1, 3));
        d.Step(0.1f);
        d.SetButton("primary", true);
        List<string> steps = null;
        // The probe appends swingIndex, so the Weapon machine shows SixTailsPrimary then
        // SixClaws0, then SixTailsPrimary then SixClaws1.
        var hits = Sage.Hits(() => steps = Sage.Trace(d, 0.8f, "Weapon", st => st is SixClaws c ? c.swingIndex.ToString() : ""));
        d.SetButton("primary", false);
        Assert.Equal(new[] { "SixTailsPrimary", "SixClaws0", "SixTailsPrimary", "SixClaws1" }, steps.Take(4));
        // Each of the two monsters within reach takes exactly two 30-damage hits in the 0.8 s.
        Assert.All(near, m => Assert.Equal(2, hits.Count(h => h.victimBody == m && h.damageDealt == 30f)));

        d.Step(1f);
        // The log count taken before the press limits the check to this volley: three cannon shots
        // at 36 each.
        int before = d.Log.Count;
        d.SetButton("secondary", true);
        d.Step(0.02f);
        d.SetButton("secondary", false);
        d.Step(0.8f);
        Assert.Equal(3, d.Log.Skip(before).Count(l => l == "[Projectile] NarutoSageSixCannonShot damage 36.0"));

        d.Step(1f);
        // g0 and the fixed time are taken before the charge so the drain during it can be
        // subtracted.
        float g0 = Gauge(d).value, t0 = Time.fixedTime;
        d.SetButton("special", true);
        // The probe appends poured: the charge goes through 0 to 3 and fires with 3, giving a
        // 360-damage projectile.
        var levels = Sage.Trace(d, 1.5f, "Body", st => st is SixBijuudamaCharge c ? c.poured.ToString() : st is SixBijuudamaFire f ? f.poured.ToString() : "");
        d.SetButton("special", false);
        d.Step(1f);
        Assert.Equal(new[] { "SixBijuudamaCharge0", "SixBijuudamaCharge1", "SixBijuudamaCharge2", "SixBijuudamaCharge3", "SixBijuudamaFire3" }, levels.Take(5));
        Assert.Contains("[Projectile] NarutoSageSixBijuudama3 damage 360.0", d.Log);
        // Fury paid is 30 for the three pours plus 5 per second elapsed; e.g. 2.5 s would leave g0
        // − 42.5, checked to one decimal.
        Assert.Equal(g0 - 30f - 5f * (Time.fixedTime - t0), Gauge(d).value, 1);
    }

    [Fact]
    public void FormSkills_RampageRoarsChargesAndCrashes()
    {
        var d = Enter(100f);
        d.Step(0.6f);
        // Two 5000-health monsters 8 ahead, one on each side, so neither dies during the rampage.
        var monsters = Sage.Monsters(d, 5000f, (-1, 8), (1, 8));
        d.Step(0.1f);
        d.SetButton("utility", true);
        d.Step(0.02f);
        d.SetButton("utility", false);
        // A single tap starts SixTailsRampage, and within 0.5 s each monster takes a 12 and a 36.
        var hits = Sage.Hits(() => d.Step(0.5f));
        Assert.Equal(nameof(SixTailsRampage), Sage.StateOf(d.player));
        Assert.All(monsters, m => Assert.Contains(hits, h => h.victimBody == m && h.damageDealt == 12f));
        Assert.All(monsters, m => Assert.Contains(hits, h => h.victimBody == m && h.damageDealt == 36f));
        // A second 0.04 s press during the rampage brings the crash: a 48 hit on each monster.
        hits = Sage.Hits(() => { d.SetButton("utility", true); d.Step(0.04f); d.SetButton("utility", false); });
        Assert.All(monsters, m => Assert.Contains(hits, h => h.victimBody == m && h.damageDealt == 48f));
    }

    [Fact]
    public void Leaving_TheKeyAfter06sReverts_AndTheLeftoverFuryBecomesSenjutsu()
    {
        var d = Enter(60f);
        var p = d.player;
        // A tap right after entering does nothing; the form still holds 0.1 s later.
        Tap(d);
        d.Step(0.1f);
        Assert.Equal(1, Sage.Buff(d, "NarutoSageSixTails"));
        // 0.86 s more puts the second tap past 0.6 s in form, so it starts SixTailsRevert.
        d.Step(0.86f);
        Tap(d);
        d.Step(0.02f);
        Assert.Equal(nameof(SixTailsRevert), Sage.StateOf(p));
        Assert.Equal(0, Sage.Buff(d, "NarutoSageSixTails"));
        // Leaving empties the gauge and the leftover fury turns into 27 Senjutsu and 4 Natural
        // Energy; the base primary and 20 armor return.
        Assert.Equal(0f, Gauge(d).value);
        Assert.Equal(27, Sage.Buff(d, "NarutoSageSenjutsu"));
        Assert.Equal(4, Sage.Buff(d, "NarutoSageNaturalEnergy"));
        d.Step(0.1f);
        Assert.Equal("NarutoSageFrogKumite", p.skillLocator.primary.skillDef.skillName);
        Assert.Equal(20f, p.armor);
    }

    [Fact]
    public void Leaving_ADryGaugeEndsTheForm_AndBreaksSageMode()
    {
        var d = Enter(25f);
        // At 5 per second, 25 fury lasts 5 s: the form holds at 4.9 s and is gone at 5.0 s.
        d.Step(4.9f);
        Assert.Equal(1, Sage.Buff(d, "NarutoSageSixTails"));
        d.Step(0.1f);
        Assert.Equal(0, Sage.Buff(d, "NarutoSageSixTails"));
        // Running dry also strips Natural Energy and Senjutsu, and it skips SixTailsRevert, which
        // never appears in the log.
        Assert.Equal(0, Sage.Buff(d, "NarutoSageNaturalEnergy"));
        Assert.Equal(0, Sage.Buff(d, "NarutoSageSenjutsu"));
        Assert.DoesNotContain("[State] NarutoSageBody/Body: SixTailsRevert", d.Log);
    }

    [Fact]
    public void Gauge_NothingGainedInForm_AndSpendIsAllOrNothing()
    {
        var d = Enter(50f);
        d.Step(0.7f);
        float g = Gauge(d).value;
        // In form a positive Add is ignored and a negative one still lowers the gauge.
        FormGauge.Add(d.player, 10f);
        Assert.Equal(g, Gauge(d).value);
        FormGauge.Add(d.player, -5f);
        Assert.Equal(g - 5f, Gauge(d).value, 3);
        // Spend deducts only when the whole amount is there: 100 fails and changes nothing, while
        // 10 succeeds and takes 10.
        Assert.False(FormGauge.Spend(d.player, 100f));
        Assert.Equal(g - 5f, Gauge(d).value, 3);
        Assert.True(FormGauge.Spend(d.player, 10f));
        Assert.Equal(g - 15f, Gauge(d).value, 3);
    }

    [Fact]
    public void FormHudMeterAndHitStop()
    {
        var d = Sage.Ready();
        var p = d.player;
        p.baseCrit = 0f;
        // The HUD label is the TextMeshPro object named FormGauge; it shows the whole value over
        // 100 in the form's colour.
        var label = Object.FindObjectsOfType<TMPro.TextMeshProUGUI>().Single(t => t.gameObject.name == "FormGauge");
        Assert.Equal("0/100", label.text);
        FormGauge.Add(p, 26f);
        d.Step(0.02f);
        Assert.Equal("26/100", label.text);
        Assert.Equal(SixTailsContent.definition.color, label.color);

        var m = Sage.Monsters(d, 1000f, (0, 5))[0];
        d.Step(0.1f);
        // Flushing first clears what the meter held, so the later flush covers only this hit.
        NarutoSageMod.Modules.DamageMeter.Flush();
        var animator = p.modelLocator.modelTransform.GetComponent<Animator>();
        // A primary hit freezes the model's animator at once (speed 0); 0.1 s later it runs at 1
        // again, and the meter credits 10 to Primary.
        m.healthComponent.TakeDamage(new DamageInfo { attacker = p.gameObject, damage = 10f, damageType = DamageTypeCombo.GenericPrimary });
        Assert.Equal(0f, animator.speed);
        d.Step(0.1f);
        Assert.Equal(1f, animator.speed);
        Assert.StartsWith("Sage Naruto: Primary 10", NarutoSageMod.Modules.DamageMeter.Flush());
    }
}
