/*
 * Checks the two boss items, the Myoboku Scroll and the Chakra Cannon, on a Sage player in a
 * simulated run. It covers their registration and translations, how the scroll charges while the
 * player stands still and pours charges into a skill, the cannon's volleys, and how each item's
 * behaviour component follows the inventory stack. `Still` gives a player with no crit who has
 * stood still for 1.5 s, and `Press` taps a skill button for one 0.02 s step.
 */
using System.Linq;
using Host;
using NarutoSageMod.Survivors.NarutoSage.Items;
using RoR2;
using UnityEngine;
using Xunit;

public class ItemTests
{
    const string Scroll = "NarutoSageMyobokuScroll", Cannon = "NarutoSageChakraCannon";
    /// <summary>
    /// Log line for one cannon shot at 66 damage; volleys are counted by exact matches of it.
    /// </summary>
    const string Shot = "[Projectile] NarutoSageSixCannonShot damage 66.0";

    static Driver Still()
    {
        var driver = Sage.Ready();
        driver.player.baseCrit = 0f;
        // The opening 1.5 s of standing still happens before any item is given.
        driver.Step(1.5f);
        return driver;
    }

    static void Press(Driver driver, string button)
    {
        driver.SetButton(button, true);
        driver.Step(0.02f);
        driver.SetButton(button, false);
    }

    [Fact]
    public void Registration_BothItems_TheirTokens_AndTheDropTableRollsOneOfThem()
    {
        Sage.Start(spawn: false);
        // Every token exists in English, differs between Latin-American Spanish and English, and
        // is the same in both Spanish locales.
        foreach (var (name, token) in new[] { (Scroll, "SCROLL"), (Cannon, "CANNON") })
        {
            var item = ItemCatalog.FindItemDef(name);
            Assert.Equal(new[] { ItemTag.Damage, ItemTag.AIBlacklist }, item.tags);
            Assert.Equal(ItemTier.Boss, item.tier);
            Assert.Same(KizunaMod.KizunaExpansion.def, item.requiredExpansion);
            Assert.NotNull(item.pickupModelPrefab.GetComponent<ModelPanelParameters>());
            foreach (var part in new[] { "NAME", "PICKUP", "DESC", "LORE" })
            {
                string t = "QUANENIA_NARUTOSAGE_ITEM_" + token + "_" + part;
                Assert.NotEqual(t, Language.GetString(t, "en"));
                Assert.NotEqual(Language.GetString(t, "en"), Language.GetString(t, "es-419"));
                Assert.Equal(Language.GetString(t, "es-419"), Language.GetString(t, "es-ES"));
            }
        }
        Assert.Equal("Mount Myoboku Scroll", Language.GetString(SageItems.scroll.nameToken));
        var rng = new Xoroshiro128Plus(1);
        // Rolls the drop table 200 times from seed 1. Every result must be one of the two items,
        // and both must appear.
        var drops = Enumerable.Range(0, 200).Select(_ => SageItems.dropTable.GenerateDrop(rng)).ToList();
        Assert.All(drops, d => Assert.True(d == SageItems.scroll || d == SageItems.cannon));
        Assert.Contains(SageItems.scroll, drops);
        Assert.Contains(SageItems.cannon, drops);
    }

    [Fact]
    public void Scroll_StillnessCharges_ASkillPoursThem_ThreeStacksThreePouredFireTheBigBlast()
    {
        var driver = Still();
        Sage.Monsters(driver, 5000f, (-2, 5), (2, 5));
        driver.Give(Scroll, 3);
        // 3 s of stillness fills the 3 scroll charges, and 8 more seconds keep them at 3.
        driver.Step(3f);
        Assert.Equal(3, Sage.Buff(driver, "NarutoSageScrollCharge"));
        driver.Step(8f);
        Assert.Equal(3, Sage.Buff(driver, "NarutoSageScrollCharge"));
        var secondary = driver.player.skillLocator.secondary;
        // The secondary pours all 3 charges into 3 poured stacks. Because three were poured, a big
        // blast hits both monsters for 240 each, with no skill source.
        var hits = Sage.Hits(() => Press(driver, "secondary"));
        Assert.Equal(0, Sage.Buff(driver, "NarutoSageScrollCharge"));
        Assert.Equal(3, Sage.Buff(driver, "NarutoSageScrollPoured"));
        Assert.Equal(2, hits.Count(h => h.damageDealt == 240f && h.damageInfo.damageType.damageSource == DamageSource.NoneSpecified));
        // Right after the press, the secondary's recharge stopwatch stands at 3 to 3.05 s.
        Assert.InRange(secondary.rechargeStopwatch, 3f, 3.05f);
        driver.Step(2.1f);
        // The poured stacks are gone within 2.1 s.
        Assert.Equal(0, Sage.Buff(driver, "NarutoSageScrollPoured"));
    }

    [Fact]
    public void Scroll_PouredStacksRaiseThatSlotsDamage_ButThePrimaryNeitherPoursNorGains()
    {
        var driver = Still();
        var monster = Sage.Monsters(driver, 50000f, (0, 30))[0];
        driver.Give(Scroll, 1);
        driver.Step(3.5f);
        Assert.Equal(3, Sage.Buff(driver, "NarutoSageScrollCharge"));
        // A primary activation neither uses nor pours the charges, so they stay at 3.
        driver.player.OnSkillActivated(driver.player.skillLocator.primary);
        Assert.Equal(3, Sage.Buff(driver, "NarutoSageScrollCharge"));
        driver.player.OnSkillActivated(driver.player.skillLocator.utility);
        Assert.Equal(3, Sage.Buff(driver, "NarutoSageScrollPoured"));
        // Applies 100 damage straight to the monster with the given slot's damage type and returns
        // the single damage report.
        DamageReport Hit(DamageTypeCombo type) => Sage.Hits(() => monster.healthComponent.TakeDamage(new DamageInfo
        {
            attacker = driver.player.gameObject, damage = 100f, damageType = type, position = monster.corePosition,
        })).Single();
        // With 3 poured stacks from the utility, a utility blow deals 205 instead of 100, while a
        // primary blow stays at 100.
        Assert.Equal(205f, Hit(DamageTypeCombo.GenericUtility).damageDealt, 2);
        Assert.Equal(100f, Hit(DamageTypeCombo.GenericPrimary).damageDealt, 2);
    }

    [Fact]
    public void Cannon_ReadyEvery4s_TheSecondaryFiresTheVolley_AtThreeStacksEverySecondVolleyABall()
    {
        var driver = Still();
        Sage.Monsters(driver, 5000f, (-0.6f, 0.3f), (0.6f, 0.3f));
        driver.Give(Cannon, 1);
        driver.Step(4f);
        // The cannon is not ready at 4.0 s but is at 4.1 s.
        Assert.Equal(0, Sage.Buff(driver, "NarutoSageCannonReady"));
        driver.Step(0.1f);
        Assert.Equal(1, Sage.Buff(driver, "NarutoSageCannonReady"));
        // With 1 stack, a secondary press fires a 3-shot volley, and one shot hits for 66 as
        // Secondary.
        var hits = Sage.Hits(() => { Press(driver, "secondary"); driver.Step(0.6f); });
        Assert.Equal(3, driver.Log.Count(l => l == Shot));
        Assert.Contains(hits, h => h.damageDealt == 66f && h.damageInfo.damageType.damageSource == DamageSource.Secondary);

        // Giving 2 more makes 3 stacks: each volley now has 5 shots, and every second volley adds
        // one big ball.
        driver.Give(Cannon, 2);
        for (int volley = 1; volley <= 2; volley++)
        {
            // 6.5 s is enough for the cannon to be ready again before each press.
            driver.Step(6.5f);
            int before = driver.Log.Count;
            Press(driver, "secondary");
            driver.Step(0.6f);
            var lines = driver.Log.Skip(before).ToList();
            Assert.Equal(5, lines.Count(l => l == Shot));
            Assert.Equal(volley == 2 ? 1 : 0, lines.Count(l => l.StartsWith("[Projectile] NarutoSageSixBijuudama")));
        }
    }

    [Fact]
    public void StackBehavioursFollowTheInventory()
    {
        var driver = Still();
        var body = driver.player;
        driver.Give(Scroll, 1);
        // A single behaviour component tracks the stack count; adding more of the item updates it
        // in place instead of adding a second one.
        var behavior = body.GetComponent<MyobokuScrollItem.Behavior>();
        Assert.Equal(1, behavior.stack);
        driver.Give(Scroll, 2);
        Assert.Same(behavior, body.GetComponent<MyobokuScrollItem.Behavior>());
        Assert.Equal(3, behavior.stack);
        // Removing all 3 scrolls removes the component by the next step. The cannon behaviour is
        // also absent, since no cannon was ever given.
        body.inventory.RemoveItem(SageItems.scroll, 3);
        driver.Step(0.02f);
        Assert.Null(body.GetComponent<MyobokuScrollItem.Behavior>());
        Assert.Null(body.GetComponent<ChakraCannonItem.Behavior>());
    }
}
