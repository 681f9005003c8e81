/*
 * Tests the survivor's unlock conditions for two skills and two skins, and checks that skins dress
 * the body and its clones and that texts exist in three languages. Each test builds its own driver
 * with Sage.Ready or Sage.Start. It then runs the game by spawning bodies, stepping time, pressing
 * buttons or dealing damage, and finally checks the user profile's unlockables and coins or the
 * loadout choices. The static helpers wrap those repeated steps, and only the constants are shared
 * between tests.
 */
using System.Linq;
using Host;
using NarutoSageMod.Survivors.NarutoSage;
using NarutoSageMod.Survivors.NarutoSage.Components;
using RoR2;
using UnityEngine;
using Xunit;

public class UnlockTests
{
    /// <summary>
    /// Unlockable identifiers that the tests pass to HasUnlockable and Unlock.
    /// </summary>
    const string Odama = "Skills.Quanenia.NarutoSage.Odama", Frog = "Skills.Quanenia.NarutoSage.FrogCall";
    const string Poncho = "Skins.Quanenia.NarutoSage.Mastery", School = "Skins.Quanenia.NarutoSage.FalseSon";

    static UserProfile Profile(Driver d) => d.user.userProfile;

    /// <summary>Kills from the player's blows of this source, on monsters far away.</summary>
    static void Kill(Driver d, DamageSource source, int n = 1)
    {
        // Monsters are spawned in a row 2 units apart on x, starting at (30, 0, 30), so n = 3 puts
        // them at x = 30, 32 and 34. Each takes one 1e6 hit attributed to the player's object.
        for (int i = 0; i < n; i++)
        {
            var m = d.SpawnMonster(new Vector3(30 + 2 * i, 0, 30), "LemurianBody", 1f);
            m.healthComponent.TakeDamage(new DamageInfo
            {
                attacker = d.player.gameObject, damage = 1e6f, position = m.corePosition,
                damageType = new DamageTypeCombo(DamageType.Generic, source),
            });
        }
    }

    /// <summary>
    /// Holds the button for one 0.02 s step, releases it, then steps 0.8 s so the skill plays out
    /// before any assertion.
    /// </summary>
    static void Tap(Driver d, string button)
    {
        d.SetButton(button, true);
        d.Step(0.02f);
        d.SetButton(button, false);
        d.Step(0.8f);
    }

    [Fact]
    public void SixPaths_SixKilledByOneBigBall_UnlocksOdama_FiveDoNot()
    {
        var d = Sage.Ready();
        // Five monsters in two rows in front of the player; the second run adds (1.5, 4), making
        // six.
        Sage.Monsters(d, 1f, (-1.5f, 2.5f), (0, 2.5f), (1.5f, 2.5f), (-1.5f, 4), (0, 4));
        Tap(d, "secondary");
        Assert.False(Profile(d).HasUnlockable(Odama));
        // While the unlock is missing, choosing variant 1 of the Special slot is refused.
        Assert.False(d.Choose("Special", 1, "NarutoSageBody"));

        d = Sage.Ready();
        Sage.Monsters(d, 1f, (-1.5f, 2.5f), (0, 2.5f), (1.5f, 2.5f), (-1.5f, 4), (0, 4), (1.5f, 4));
        Tap(d, "secondary");
        Assert.True(Profile(d).HasUnlockable(Odama));
        // After the unlock the profile holds 3 coins.
        Assert.Equal(3u, Profile(d).coins);
        Assert.True(d.Choose("Special", 1, "NarutoSageBody"));
        Assert.Equal("NarutoSageOdamaRasengan", d.SpawnPlayer("NarutoSageBody").skillLocator.special.skillDef.skillName);
    }

    [Fact]
    public void SixPaths_TheWindowTheSlotAndTheForm()
    {
        var d = Sage.Ready();
        // One kill followed by a 2.1 s gap and then five more makes six, yet nothing unlocks. So
        // the six kills must fall within a window shorter than 2.1 s.
        Kill(d, DamageSource.Secondary);
        d.Step(2.1f);
        Kill(d, DamageSource.Secondary, 5);
        Assert.False(Profile(d).HasUnlockable(Odama));
        Kill(d, DamageSource.Special);
        // A Primary kill sits between one and four Special kills, and those five still do not
        // unlock.
        Kill(d, DamageSource.Primary);
        Kill(d, DamageSource.Special, 4);
        Assert.False(Profile(d).HasUnlockable(Odama));

        // Six Special kills while the form is entered do not count. The same six after ServerExit
        // do, so Special kills count as well as Secondary ones.
        NarutoSageMod.Forms.FormController.ServerEnter(d.player);
        Kill(d, DamageSource.Special, 6);
        Assert.False(Profile(d).HasUnlockable(Odama));
        NarutoSageMod.Forms.FormController.ServerExit(d.player);
        Kill(d, DamageSource.Special, 6);
        Assert.True(Profile(d).HasUnlockable(Odama));
    }

    static void Meditate(Driver d, int charges)
    {
        // Spends the charges, then steps 4.5 s so the meditation finishes before the next call.
        NaturalEnergy.Spend(d.player, charges);
        d.Step(4.5f);
    }

    [Fact]
    public void Myoboku_TwentyMeditationChargesInARun_UnlockFrogCall_ANewRunStartsOver()
    {
        var d = Sage.Ready();
        // Twelve charges in the first run are discarded by StartRun. After it, 16 + 3 = 19 charges
        // fall short and the 20th unlocks.
        for (int i = 0; i < 3; i++) Meditate(d, 4);
        d.StartRun();
        d.Step(0.02f);
        for (int i = 0; i < 4; i++) Meditate(d, 4);
        Meditate(d, 3);
        Assert.False(Profile(d).HasUnlockable(Frog));
        Meditate(d, 1);
        Assert.True(Profile(d).HasUnlockable(Frog));
        Assert.True(d.Choose("Utility", 1, "NarutoSageBody"));
        Assert.Equal("NarutoSageFrogCall", d.SpawnPlayer("NarutoSageBody").skillLocator.utility.skillDef.skillName);
    }

    [Theory]
    [InlineData(DifficultyIndex.Hard, "MainEnding", true)]
    [InlineData(DifficultyIndex.Hard, "ObliterationEnding", true)]
    [InlineData(DifficultyIndex.Normal, "MainEnding", false)]
    [InlineData(DifficultyIndex.Hard, "StandardLoss", false)]
    public void Mastery_AWinOrObliterationAtTheRequiredDifficulty_UnlocksThePoncho(DifficultyIndex difficulty, string ending, bool unlocked)
    {
        // The player is spawned only after the run starts at the chosen difficulty. Only a Hard
        // win or obliteration unlocks; a Normal win and a Hard loss do not.
        var d = Sage.Start(spawn: false);
        d.StartRun(difficulty);
        d.SpawnPlayer("NarutoSageBody");
        d.Step(0.02f);
        d.EndRun(ending);
        Assert.Equal(unlocked, Profile(d).HasUnlockable(Poncho));
    }

    static void FalseSonDies(Driver d)
    {
        // Spawns the boss 15 units ahead and kills it at once with Suicide.
        d.SpawnMonster(new Vector3(0, 0, 15), "FalseSonBossBody", 1f).healthComponent.Suicide();
    }

    [Fact]
    public void School_TheFalseSonsDeathWhileOnTheSage_UnlocksIt()
    {
        var d = Sage.Start(spawn: false);
        d.Step(0.1f);
        // The first death happens before any Sage body is spawned and does not unlock the skin.
        FalseSonDies(d);
        Assert.False(Profile(d).HasUnlockable(School));
        d.SpawnPlayer("NarutoSageBody");
        d.Step(0.02f);
        FalseSonDies(d);
        Assert.True(Profile(d).HasUnlockable(School));
        // After this unlock the profile holds 5 coins.
        Assert.Equal(5u, Profile(d).coins);
    }

    /// <summary>
    /// Lists, in SageSkins.all order, the part names whose child in the model's ChildLocator is
    /// active. For the default skin this gives "NarutoSageBody,NarutoSageMantle,NarutoSageEyes".
    /// </summary>
    static string Shown(Transform model) =>
        string.Join(",", SageSkins.all.Where(n => model.GetComponent<ChildLocator>().FindChild(n).gameObject.activeSelf));

    [Theory]
    [InlineData(0, null, "NarutoSageBody,NarutoSageMantle,NarutoSageEyes")]
    [InlineData(1, Poncho, "NarutoSageEyes,NarutoSageSkinBody,NarutoSageSkinPoncho,NarutoSageSkinPonchoLining")]
    public void Skins_ChoosingOneDressesTheBodyAndItsClones(int skin, string unlock, string shown)
    {
        var d = Sage.Start(spawn: false);
        if (unlock != null)
        {
            // A locked skin is refused until Unlock grants it.
            Assert.False(d.ChooseSkin("NarutoSageBody", skin));
            d.Unlock(unlock);
        }
        Assert.True(d.ChooseSkin("NarutoSageBody", skin));
        var model = d.SpawnPlayer("NarutoSageBody").modelLocator.modelTransform;
        // The 6 s step lets the model settle before its skin index and parts are read.
        d.Step(6f);
        Assert.Equal(skin, model.GetComponent<ModelSkinController>().currentSkinIndex);
        Assert.Equal(shown, Shown(model));
        // Holding secondary for 0.2 s must leave exactly two SageClone objects, each showing the
        // same parts as the body.
        d.SetButton("secondary", true);
        d.Step(0.2f);
        var clones = Object.FindObjectsOfType<SageClone>();
        Assert.Equal(2, clones.Length);
        Assert.All(clones, c => Assert.Equal(shown, Shown(c.transform)));
    }

    [Fact]
    public void Texts_InEnglishAndBothSpanishLanguages()
    {
        Sage.Start(spawn: false);
        var texts = new[]
        {
            ("QUANENIA_NARUTOSAGE_NAME", "Sage Naruto", "Naruto (Modo Sabio)"),
            ("QUANENIA_NARUTOSAGE_SKIN_SCHOOL_NAME", "School", "Escuela"),
            ("QUANENIA_NARUTOSAGE_SECONDARY_RASENGAN_DESCRIPTION",
        "Charge up to 12m with a Big Ball Rasengan: <style=cIsDamage>900%</style> in 6m, <style=cIsDamage>stunning</style>. <style=cIsUtility>Sage Art</style>: <style=cIsDamage>+70%</style> a point; each charge poured, <style=cIsDamage>+450%</style> and +2.25m.",
        "Embistes hasta 12 m con un Rasengan Gigante: <style=cIsDamage>900%</style> en 6 m, <style=cIsDamage>aturde</style>. <style=cIsUtility>Arte Sabio</style>: <style=cIsDamage>+70%</style> por punto; cada carga vertida, <style=cIsDamage>+450%</style> y +2.25 m."),
            ("QUANENIA_NARUTOSAGE_SIXTAILS_BIJUUDAMA_DESCRIPTION",
        "Explodes for <style=cIsDamage>1500%</style> in 12m. Hold to <style=cIsDamage>pour fury</style> in: <style=cIsDamage>+500%</style> and +3m each, up to 3.",
        "Explota con <style=cIsDamage>1500%</style> en 12 m. Mantén para <style=cIsDamage>verterle furia</style>: <style=cIsDamage>+500%</style> y +3 m cada vez, hasta 3."),
            ("ACHIEVEMENT_QUANENIANARUTOSAGESIXPATHS_NAME", "Sage Naruto: The Six Paths", "Naruto (Modo Sabio): Los Seis Caminos"),
            ("ACHIEVEMENT_QUANENIANARUTOSAGECLEARGAMEMONSOON_NAME", "Sage Naruto: Mastery", "Naruto (Modo Sabio): Maestría"),
            ("ACHIEVEMENT_QUANENIANARUTOSAGECLEARMERIDIANEVENT_DESCRIPTION", "As Sage Naruto, defeat the False Son.", "Con Naruto (Modo Sabio), derrota al Falso Hijo."),
        };
        // Both Spanish locales, es-419 and es-ES, must return the same string.
        foreach (var (token, english, spanish) in texts)
        {
            Assert.Equal(english, Language.GetString(token, "en"));
            Assert.Equal(spanish, Language.GetString(token, "es-419"));
            Assert.Equal(spanish, Language.GetString(token, "es-ES"));
        }
    }
}
