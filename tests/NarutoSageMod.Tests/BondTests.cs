/*
 * Drives the Naruto Sage survivor through a simulated run to check how it works with partner
 * characters through the Kizuna layer. Each test builds a `Driver` with `Start`, places a still,
 * very tough Lemurian with `Foe`, and advances time with `Step`. It then raises partner signals,
 * fires marked blasts or projectiles, and reads results from buff counts, `Senjutsu.Known` and the
 * driver's text log. `Count` and the theory read only the log lines after a chosen index, so the
 * order of steps before each count matters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Host;
using KizunaMod;
using NarutoSageMod.Survivors.NarutoSage;
using NarutoSageMod.Survivors.NarutoSage.Bonds;
using NarutoSageMod.Survivors.NarutoSage.Components;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using Xunit;

public class BondTests
{
    /// <summary>
    /// Log line written once per accepted art hit; `Count` matches it as a substring, so one line
    /// per hit is counted.
    /// </summary>
    const string Art = "[Kizuna] NarutoSage.ArtHit from NarutoSageBody";

    /// <summary>
    /// Base crit is set to zero so no blow can crit, which keeps the exact damage values asserted
    /// below fixed.
    /// </summary>
    static Driver Start()
    {
        var d = Sage.Ready();
        d.player.baseCrit = 0f;
        return d;
    }

    /// <summary>
    /// The foe is placed relative to the player's feet with 100000 health, so no test blow kills
    /// it. Its AI is switched off so it stays where it was put and does not fight back.
    /// </summary>
    static CharacterBody Foe(Driver d, Vector3 offset, string name = "LemurianBody")
    {
        var m = d.SpawnMonster(d.player.footPosition + offset, name, 100000f);
        m.master.GetComponent<RoR2.CharacterAI.BaseAI>().enabled = false;
        m.characterMotor.mass = 0f;
        return m;
    }

    /// <summary>
    /// One blast of radius 1 centred on the victim, with 1 base damage and no falloff, so only that
    /// foe is hit. `type` chooses the skill slot, and `proc` defaults to 0. A `proc` of 1 is passed
    /// for primary blows that should gain Senjutsu.
    /// </summary>
    static void Hit(Driver d, CharacterBody victim, DamageTypeCombo type, bool wind, float proc = 0f)
    {
        var blast = new BlastAttack
        {
            attacker = d.player.gameObject, inflictor = d.player.gameObject, teamIndex = TeamIndex.Player, position = victim.corePosition,
            radius = 1f, baseDamage = 1f, procCoefficient = proc, damageType = type, falloffModel = BlastAttack.FalloffModel.None,
        };
        // Only blasts carrying the wind mark can count as art hits; unmarked blasts test the other
        // paths.
        if (wind) KizunaMarks.Mark(blast, KizunaMarks.wind);
        blast.Fire();
    }

    /// <summary>
    /// Counts log lines from index `from` onward that contain `s`. The default of 0 counts the
    /// whole log, including lines from earlier steps of the same test.
    /// </summary>
    static int Count(Driver d, string s, int from = 0) => d.Log.Skip(from).Count(l => l.Contains(s));

    /// <summary>
    /// Fires the level-0 Rasen-Shuriken prefab from the player at the given offset, with the
    /// player's own damage. The tests then let it fly and read its hits from the log.
    /// </summary>
    static GameObject Shuriken(Driver d, Vector3 offset) => ProjectileManager.instance.FireProjectile(new FireProjectileInfo
    {
        projectilePrefab = SageAssets.RasenShurikenProjectile(0), owner = d.player.gameObject,
        position = d.player.footPosition + offset, rotation = Quaternion.identity, damage = d.player.damage,
    });

    [Fact]
    public void Registration_TheCharacterItsPartsItsCheckItsSharedEffectsAndTheOrbAndShuriken()
    {
        var d = Start();
        // Exactly one loaded content pack must carry the plugin's id; `Single` throws if there are
        // none or several.
        var pack = RoR2.ContentManagement.ContentManager.loadedPacks.Single(p => p.identifier == NarutoSageMod.NarutoSagePlugin.MODUID);
        var states = pack.entityStateTypes.All.ToList();
        foreach (var part in new[] { typeof(EntonRasenShurikenSage), typeof(RasenTarenganSage), typeof(GoemonSage), typeof(HiraishinRasenShurikenSage),
                                     typeof(KuramaKumiteSage), typeof(SwapShurikenSage), typeof(IceSongSage), typeof(MistKumiteSage) })
            Assert.Contains(part, states);
        Assert.False(Kizuna.Transformed(d.player));
        Assert.False(Kizuna.Check("NarutoSage.Meditating", d.player));
        Assert.Same(SageAssets.kumiteWaveEffect, Kizuna.Shared("NarutoSage.KumiteWave"));
        Assert.NotNull(Kizuna.Shared("NarutoSage.EnergyStreak").GetComponent<EnergyStreak>());
        Assert.True(BuffCatalog.FindBuffDef("NarutoSageGuardianSpent").isHidden);
        Assert.NotNull(SageAssets.rasenShurikenBurstEffect.GetComponent<SphereSeen>());
        // Firing the reaction with a null first argument and zero values must still report true.
        Assert.True(KizunaReactions.Fire("TeamUp.BlackShuriken", null, d.player, Vector3.zero, 0, 0, 0));
        var m = Foe(d, new Vector3(0, 0, 10));
        d.Step(0.1f);
        Hit(d, m, DamageTypeCombo.GenericSpecial, true);
        // The two wind special hits are only 0.02 s apart, well inside the once-every-2 s limit
        // per slot shown in the art-hit test. Both being counted shows that a new `Stage` in
        // between clears that limit.
        new GameObject("Stage").AddComponent<Stage>();
        d.Step(0.02f);
        Hit(d, m, DamageTypeCombo.GenericSpecial, true);
        Assert.Equal(2, Count(d, Art));
    }

    [Fact]
    public void Signals_APartnerTransformingNearbyFillsCharges_ACloneGoneHastens_Chibaku_AndATransformedPartnerDoublesTheRate()
    {
        var d = Start();
        bool on = false;
        // The lambda captures `on`, so setting `on` later turns this partner into a transformed
        // one without spawning it again.
        var sasuke = d.SpawnPartner("SasukeShippudenBody", d.player.footPosition + new Vector3(10, 0, 0), b => on);
        var naruto = d.SpawnPartner("NarutoShippudenBody", d.player.footPosition + new Vector3(200, 0, 0));
        var rinne = d.SpawnPartner("SasukeRinneganBody", d.player.footPosition + new Vector3(500, 0, 0));
        var m = Foe(d, new Vector3(0, 0, 10));
        d.Step(0.1f);
        // Spending all 4 charges empties the gauge, so the refill from the transform signal can be
        // seen.
        NaturalEnergy.Spend(d.player, 4);
        // A transform signal from a partner 10 units away refills the gauge to its full 4 and also
        // grants 4 Senjutsu points.
        Kizuna.Raise("SasukeShippuden.Transformed", sasuke, sasuke.corePosition);
        Assert.Equal(4, Sage.Buff(d, "NarutoSageNaturalEnergy"));
        Assert.Equal(4, Senjutsu.Known(d.player));
        NaturalEnergy.Spend(d.player, 4);
        // The clone point is 50 units to the side, yet it still adds 3 to energy progress and 1
        // Senjutsu point, taking the total from 4 to 5.
        Kizuna.Raise("NarutoShippuden.CloneGone", new Kizuna.Signal { source = naruto, point = d.player.corePosition + Vector3.right * 50 });
        d.Step(0.02f);
        Assert.Equal(3, Sage.Buff(d, "NarutoSageEnergyProgress"));
        Assert.Equal(5, Senjutsu.Known(d.player));
        // Chibaku adds 3 points, taking the total from 5 to 8.
        Kizuna.Raise("SasukeRinnegan.ChibakuCaught", rinne, rinne.corePosition);
        Assert.Equal(8, Senjutsu.Known(d.player));
        on = true;
        // With the partner now transformed, one primary blow with proc coefficient 1 gains 2
        // points (8 to 10), double the single point a plain blow gains in `PassiveTests`.
        Hit(d, m, DamageTypeCombo.GenericPrimary, false, 1f);
        Assert.Equal(10, Senjutsu.Known(d.player));
    }

    [Fact]
    public void Signals_RangeAndPartnerFiltering()
    {
        var d = Start();
        // All three partners here report as transformed. They differ in distance (45, 5 and 35
        // units) and team.
        var far = d.SpawnPartner("SasukeShippudenBody", d.player.footPosition + new Vector3(45, 0, 0), b => true);
        var foe = d.SpawnPartner("SasukeShippudenBody", d.player.footPosition + new Vector3(5, 0, 0), b => true, TeamIndex.Monster);
        var m = Foe(d, new Vector3(0, 0, 10));
        d.Step(0.1f);
        Kizuna.Raise("SasukeShippuden.Transformed", far, far.corePosition);
        Kizuna.Raise("SasukeShippuden.Transformed", foe, foe.corePosition);
        // Neither the transform 45 units away nor the one from a monster-team partner adds
        // anything.
        Assert.Equal(0, Senjutsu.Known(d.player));
        // Even with those two signals ignored, the primary blow still gains 2 points.
        Hit(d, m, DamageTypeCombo.GenericPrimary, false, 1f);
        Assert.Equal(2, Senjutsu.Known(d.player));
        var near = d.SpawnPartner("SasukeShippudenBody", d.player.footPosition + new Vector3(35, 0, 0), b => true);
        d.Step(0.1f);
        Kizuna.Raise("SasukeShippuden.Transformed", near, near.corePosition);
        // The partner at 35 units is within reach: its transform adds 4 on top of the 2 already
        // held.
        Assert.Equal(6, Senjutsu.Known(d.player));
    }

    [Fact]
    public void ArtHit_AWindBlowOnAnEnemy_AtMostOnceEvery2sASlot_DropsTheGift_KumiteHitAndEnergyGained()
    {
        var d = Start();
        // A second Naruto Sage is spawned as a player-team ally 5 units away, the only partner in
        // this test.
        d.SpawnWithMaster(BodyCatalog.FindBodyPrefab("NarutoSageBody"), RoR2.GameAssets.Master("AllyMaster", null), d.player.footPosition + new Vector3(5, 0, 0), TeamIndex.Player);
        var m = Foe(d, new Vector3(0, 0, 20));
        d.Step(0.1f);
        // The DoT flag disqualifies the blow even though it is a wind special, so nothing is
        // logged.
        Hit(d, m, DamageTypeCombo.GenericSpecial | DamageType.DoT, true);
        Assert.Equal(0, Count(d, Art));
        // Special and secondary are separate slots, so two hits in the same instant both count.
        Hit(d, m, DamageTypeCombo.GenericSpecial, true);
        Hit(d, m, DamageTypeCombo.GenericSecondary, true);
        Assert.Equal(2, Count(d, Art));
        // The gift is logged once for the two art hits, going from the ally to the player.
        Assert.Equal(1, Count(d, "[Kizuna] gift NarutoSageBody -> NarutoSageBody"));
        d.Step(0.34f);
        // About a third of a second later, the dropped gift lands a 60-damage hit with no skill
        // source on the Lemurian.
        Assert.Equal(1, Count(d, "-> LemurianBody: 60.0 (NoneSpecified)"));
        // At roughly 1.54 s after the first special hit, a new one is still inside its 2 s window,
        // so the count stays at 2.
        d.Step(1.2f);
        Hit(d, m, DamageTypeCombo.GenericSpecial, true);
        Assert.Equal(2, Count(d, Art));
        // Another 0.6 s takes it past 2 s, so the next special hit counts again.
        d.Step(0.6f);
        Hit(d, m, DamageTypeCombo.GenericSpecial, true);
        Assert.Equal(3, Count(d, Art));
        // An unmarked primary blow with proc coefficient 1 takes the kumite path instead and
        // raises `KumiteHit` once.
        Hit(d, m, DamageTypeCombo.GenericPrimary, false, 1f);
        Assert.Equal(1, Count(d, "[Kizuna] NarutoSage.KumiteHit from NarutoSageBody"));
        // Spending a charge first makes room, since `AddCharge` returns false at the cap of 4 (see
        // `PassiveTests`). The successful add raises `EnergyGained`.
        NaturalEnergy.Spend(d.player, 1);
        Assert.True(NaturalEnergy.AddCharge(d.player));
        Assert.Equal(1, Count(d, "NarutoSage.EnergyGained"));
    }

    [Fact]
    public void RasenShuriken_LeapsToAMarkedEnemyNearAPartnersKunai()
    {
        var d = Start();
        var minato = d.SpawnPartner("MinatoBody", d.player.footPosition + new Vector3(-5, 0, 0));
        // The Lemurian 20 units to the side is the marked target. The unmarked Beetle is nearer to
        // the kunai, so choosing it would break the last assertion.
        var marked = Foe(d, new Vector3(20, 0, 8));
        Foe(d, new Vector3(10, 0, 8), "BeetleBody");
        // The check marks only this one body, so the shuriken's leap can be told apart from simply
        // picking the closest enemy.
        Kizuna.RegisterCheck("Minato.Marked", b => b == marked);
        Kizuna.Share("Minato.Flash", new GameObject("MinatoFlash"));
        var kunai = new GameObject("Kunai");
        kunai.transform.position = d.player.footPosition + new Vector3(0, 1.5f, 8);
        // The kunai is published on Minato's object 8 units ahead at shuriken height. The
        // shuriken, fired 3 units ahead, flies near it and links the two characters, as the logged
        // thread shows.
        Kizuna.Publish(minato.gameObject, "Minato.Kunai", kunai.transform);
        d.Step(0.1f);
        Shuriken(d, new Vector3(0, 1.5f, 3));
        d.Step(1.8f);
        Assert.Contains("[Kizuna] thread MinatoBody - NarutoSageBody", d.Log);
        // The leap lands ten 12-damage ticks and one 60-damage burst on the marked Lemurian, all
        // counted as Special.
        Assert.Equal(10, Count(d, "-> LemurianBody: 12.0 (Special)"));
        Assert.Equal(1, Count(d, "-> LemurianBody: 60.0 (Special)"));
        // No Special-sourced damage may reach the Beetle at all.
        Assert.Equal(0, d.Log.Count(l => l.Contains("-> BeetleBody") && l.EndsWith("(Special)")));
    }

    [Fact]
    public void RasenShuriken_TheBlackShurikenReaction()
    {
        var d = Start();
        var sasuke = d.SpawnPartner("SasukeMangekyouBody", d.player.footPosition + new Vector3(-5, 0, 0));
        var m = Foe(d, new Vector3(0, 0, 10));
        d.Step(0.1f);
        // Marking the foe as burning for 10 s, with Sasuke as the source, sets up the reaction
        // when the shuriken hits.
        Kizuna.Mark("SasukeMangekyou.Burning", m, sasuke.gameObject, 10f);
        Shuriken(d, new Vector3(0, 1.5f, 3));
        d.Step(2.6f);
        Assert.Equal(1, Count(d, "[Kizuna] reaction TeamUp.BlackShuriken"));
        Assert.Equal(2, Count(d, "[Effect] SageEntonSphere"));
        // Compared with the plain leap, each tick is 1.6 times as strong (12 to 19.2) and so is
        // the burst (60 to 96). There are also 11 ticks instead of 10.
        Assert.Equal(11, Count(d, "-> LemurianBody: 19.2 (Special)"));
        Assert.Equal(1, Count(d, "-> LemurianBody: 96.0 (Special)"));
    }

    [Fact]
    public void GuardianOrb_EatsAnEnemyShotWhenAPartnerIsNear()
    {
        var d = Start();
        var partner = d.SpawnPartner("NarutoSixPathsBody", d.player.footPosition + new Vector3(10, 0, 0));
        Kizuna.Share("NarutoSixPaths.OrbBurst", new GameObject("OrbBurst"));
        var m = Foe(d, new Vector3(0, 0, 30));
        d.Step(0.1f);
        // A Lemurian fireball owned by the monster, placed 3 units beside the player with speed 0,
        // so it reaches the orb without moving.
        GameObject Shot() => ProjectileManager.instance.FireProjectile(new FireProjectileInfo
        {
            projectilePrefab = (GameObject)RoR2.GameAssets.Get(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_LemurianBruiser.LemurianBigFireball_prefab),
            owner = m.gameObject, position = d.player.corePosition + Vector3.right * 3, rotation = Quaternion.identity, damage = 10f, speedOverride = 0f,
        });
        var shot = Shot();
        d.Step(0.02f);
        // The first shot is destroyed within one step; Unity's boolean conversion of a destroyed
        // object is false.
        Assert.False(shot);
        Assert.Equal(1, Sage.Buff(d, "NarutoSageGuardianSpent"));
        Assert.Contains("[Kizuna] thread NarutoSixPathsBody - NarutoSageBody", d.Log);
        // The spent buff is now held, so the same shot fired again is not eaten.
        var second = Shot();
        d.Step(0.02f);
        Assert.True(second);
    }

    /// <summary>
    /// Each row lists the expected hits on the Lemurian as "time damage slot", joined by '|', plus
    /// the expected number of art hits. Times are the step counter `i` times 0.02 s after the combo
    /// starts.
    /// </summary>
    [Theory]
    [InlineData("EntonRasenShuriken",
        "2.22 9.6 Special|2.42 9.6 Special|2.62 9.6 Special|2.82 9.6 Special|3.02 72.0 Special", 1)]
    [InlineData("RasenTarengan", "2.72 96.0 Secondary", 1)]
    [InlineData("Goemon",
        "2.48 12.0 Secondary|2.74 12.0 Secondary|2.98 12.0 Secondary|3.24 12.0 Secondary|3.42 72.0 Secondary", 1)]
    [InlineData("HiraishinRasenShuriken",
        "1.82 24.0 Special|2.06 24.0 Special|2.32 24.0 Special|2.56 24.0 Special|3.52 9.6 Special|3.72 9.6 Special|3.92 9.6 Special|4.12 9.6 Special|4.32 72.0 Special", 2)]
    [InlineData("KuramaKumite",
        "1.42 24.0 Primary|1.82 24.0 Primary|2.22 24.0 Primary|2.82 72.0 Primary", 0)]
    [InlineData("SwapShuriken",
        "2.22 12.0 Special|2.42 12.0 Special|2.62 12.0 Special|2.82 12.0 Special|3.02 72.0 Special", 1)]
    [InlineData("IceSong",
        "0.82 24.0 Utility|1.58 12.0 Utility|1.94 12.0 Utility|2.28 12.0 Utility|2.64 12.0 Utility|2.82 72.0 Utility", 2)]
    [InlineData("MistKumite",
        "1.22 24.0 Primary|1.62 24.0 Primary|2.02 24.0 Primary|2.82 72.0 Primary", 0)]
    public void BondPart_TheFrameworkPlaysItsBeatsInOrder_AndItsBlastsLandOnTheTarget(string name, string hits, int arts)
    {
        var d = Start();
        Foe(d, new Vector3(0, 0, 10));
        d.Step(0.1f);
        int seen = d.Log.Count;
        var got = new List<string>();
        var part = d.Combo(name);
        // Steps to 0.1 s past the combo's end in 0.02 s steps. For example, an end of 2.9 gives
        // round(3.0 / 0.02) = 150 steps.
        for (int i = 1; i <= Mathf.RoundToInt((part.combo.end + 0.1f) / 0.02f); i++)
        {
            d.Step(0.02f);
            // The Rasen-Shuriken parts form the orb in his hand and publish its place for partners.
            if (i == 50) Assert.Equal(name.EndsWith("RasenShuriken") ? 1 : 0, Kizuna.Places("RasenShuriken", d.player).Count());
            // `seen` carries over between steps, so each new log line is looked at once and tagged
            // with the step in which it appeared.
            for (; seen < d.Log.Count; seen++)
                if (d.Log[seen].StartsWith("[Damage] NarutoSageBody -> LemurianBody: "))
                    got.Add((i * 0.02f).ToString("F2", CultureInfo.InvariantCulture) + " " + d.Log[seen].Substring(41).Replace("(", "").Replace(")", ""));
        }
        // The comparison is ordered, so the beats must land in the given order as well as at the
        // given times.
        Assert.Equal(hits.Split('|'), got);
        Assert.Equal(arts, Count(d, Art));
        // After every combo the player must be back in the main state.
        Assert.Equal(nameof(NarutoSageMod.Survivors.NarutoSage.SkillStates.SageMain), Sage.StateOf(d.player));
    }
}
