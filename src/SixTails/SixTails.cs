using NarutoSageMod.Modules;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.SixTails;

/// <summary>
/// The numbers below also feed the skill text in SixTailsTokens, so a change here changes both the
/// behaviour and the description.
/// </summary>
public static class SixTailsStaticValues
{
    public const float gaugeMax = 100f;
    /// <summary>
    /// The values here are read as percentages of gaugeMax in the text.
    /// </summary>
    public const float enterThreshold = 25f;
    public const float drainPerSecond = 5f;
    public const float furyPerHit = 0.5f;
    public const float leftoverSenjutsuPerPercent = 0.5f;
    public const float furyPerHealthPercent = 1f;
    public const float furyPerKill = 3f;
    public const float furyPerEliteKill = 10f;
    public const float furyPerBossKill = 25f;

    public const float armorBonus = 40f;
    public const float moveSpeedBonus = 0.3f;

    public const float modelScale = 1.3f;
    public const float hitboxScaleBefore = 1.15f;

    public const float roarDuration = 0.5f;
    public const float roarBlastTime = 0.22f;
    public const float roarRadius = 10f;
    public const float roarDamageCoefficient = 3f;
    public const float roarForce = 2800f;
    public const float roarInvulnerability = 0.6f;
    public const float exitDuration = 0.35f;

    public const float clawSlamDamageCoefficient = 4f;
    public const float clawSlamRadius = 5f;

    /// <summary>
    /// The skill text shows entries 0 and 1, so these arrays need at least two entries.
    /// </summary>
    public static readonly float[] clawDamageCoefficients = { 2.5f, 2.5f, 2.5f };
    public static readonly float[] clawDurations = { 0.5f, 0.5f, 0.65f };

    public const float clawLungeRange = 7f;
    public const float clawLungeAngle = 30f;
    public const float clawLungeStop = 2.2f;
    public const float clawLungeMax = 3.5f;

    public const float airClawDamageCoefficient = 2.5f;
    public const float airClawDuration = 0.45f;

    public const float diveClawAimAngle = 35f;
    public const float diveClawDamageCoefficient = 4f;
    public const float diveClawRadius = 5f;
    public const float diveClawSpeed = 40f;
    public const float diveClawMaxDuration = 2.5f;

    public const float cannonCooldown = 4f;
    public const float cannonDuration = 0.6f;

    public const float cannonDamageCoefficient = 3f;
    public const float cannonRadius = 4f;
    public const float cannonAirDuration = 0.4f;
    public const float cannonAirShotTime = 0.44f;
    public const float cannonAirDamageCoefficient = 5f;
    public const float cannonAirRadius = 6f;

    public const float cannonSpeed = 110f;
    public const float cannonMoveSpeed = 0.4f;
    /// <summary>
    /// Three shot times here go with the description's fixed "3 blasts".
    /// </summary>
    public static readonly float[] cannonShotTimes = { 0.35f, 0.58f, 0.81f };

    public const float rampageCooldown = 6f;
    public const float rampageDuration = 3f;
    public const float rampageSpeedCoefficient = 1.7f;
    public const float rampageTurnRate = 240f;
    public const float rampageDamageCoefficient = 3f;
    public const float rampageRehitInterval = 0.5f;
    public const float rampageForce = 1800f;
    public const float rampageRunGroundSpeed = 12.33f;
    public const float rampageRoarDamageCoefficient = 1f;
    public const float rampageRoarRadius = 12f;
    public const float rampageStompInterval = 0.25f;
    public const float rampageCrashDamageCoefficient = 4f;
    public const float rampageCrashRadius = 7f;
    public const float rampageCrashForce = 2200f;

    public const float bijuudamaCooldown = 10f;
    /// <summary>
    /// Seconds from the start of the charge before the orb reaches full size and pouring or firing
    /// can begin.
    /// </summary>
    public const float bijuudamaFormDuration = 0.3f;
    public const float bijuudamaPourInterval = 0.4f;
    public const int bijuudamaMaxPours = 3;
    public const float bijuudamaFuryPerPour = 10f;
    /// <summary>
    /// Fury that must remain after a pour. See the pour check in SixBijuudamaCharge.
    /// </summary>
    public const float bijuudamaFuryReserve = 2f;

    public const float bijuudamaDamageCoefficient = 15f;
    public const float bijuudamaDamagePerPour = 5f;
    public const float bijuudamaRadius = 12f;
    public const float bijuudamaRadiusPerPour = 3f;
    public const float bijuudamaSpeed = 45f;
    public const float bijuudamaFireDuration = 0.45f;
    public const float bijuudamaReleasePercent = 0.3f;
    public const float bijuudamaOrbScale = 1.4f;
    public const float bijuudamaOrbScalePerPour = 0.6f;
    public const float bijuudamaMoveSpeed = 0.3f;
}

public static class SixTailsTokens
{
    private static readonly string[] spanishLanguages = { "es-419", "es-ES" };

    /// <summary>
    /// Turns a coefficient into a whole percent: 2.5 gives "250".
    /// </summary>
    private static string P(float coefficient) => (100f * coefficient).ToString("0");

    public static void Init()
    {
        // Every token key carries this prefix. Keys have to match what the skills and forms look
        // up.
        const string p = "QUANENIA_NARUTOSAGE_";

        Language.Add(p + "SIXTAILS_NAME", "Six-Tails");
        Language.Add(p + "SIXTAILS_DESCRIPTION",
            $"<style=cIsDamage>Fury</style> fills as you fight. From <style=cIsUtility>{SixTailsStaticValues.enterThreshold:0}%</style>, become the Six-Tails with a roar for <style=cIsDamage>{P(SixTailsStaticValues.roarDamageCoefficient)}%</style> in {SixTailsStaticValues.roarRadius:0}m. " +
            $"<style=cIsUtility>+{SixTailsStaticValues.armorBonus:0} armor</style>, <style=cIsUtility>+{SixTailsStaticValues.moveSpeedBonus * 100f:0}% speed</style>, no stuns; fury drains {SixTailsStaticValues.drainPerSecond:0}% a second. " +
            $"Turn back with X: the fury left becomes <style=cIsDamage>natural energy</style>. If it <style=cIsHealth>runs out</style>, you <style=cIsHealth>lose Sage Mode</style>.");

        Language.Add(p + "SIXTAILS_CLAWS_NAME", "Chakra Claws");
        Language.Add(p + "SIXTAILS_CLAWS_DESCRIPTION",
            "<style=cIsUtility>Agile.</style>" +
            $" Spring at the enemy and tear into it: <style=cIsDamage>{P(SixTailsStaticValues.clawDamageCoefficients[0])}%</style>, <style=cIsDamage>{P(SixTailsStaticValues.clawDamageCoefficients[1])}%</style> throwing it up, then a slam for <style=cIsDamage>{P(SixTailsStaticValues.clawSlamDamageCoefficient)}%</style> in {SixTailsStaticValues.clawSlamRadius:0}m. " +
            $"In the air, claws for <style=cIsDamage>{P(SixTailsStaticValues.airClawDamageCoefficient)}%</style>; looking down, a dive for <style=cIsDamage>{P(SixTailsStaticValues.diveClawDamageCoefficient)}%</style>.");
        Language.Add(p + "SIXTAILS_CANNON_NAME", "Chakra Cannon");
        Language.Add(p + "SIXTAILS_CANNON_DESCRIPTION",
            $"<style=cIsDamage>3 homing blasts</style>: <style=cIsDamage>{P(SixTailsStaticValues.cannonDamageCoefficient)}%</style> in {SixTailsStaticValues.cannonRadius:0}m each. In the air, one for <style=cIsDamage>{P(SixTailsStaticValues.cannonAirDamageCoefficient)}%</style>.");

        Language.Add(p + "SIXTAILS_RAMPAGE_NAME", "Rampage");
        Language.Add(p + "SIXTAILS_RAMPAGE_DESCRIPTION",
            $"Roar (<style=cIsDamage>{P(SixTailsStaticValues.rampageRoarDamageCoefficient)}%</style>, slowing) and run with rage for up to {SixTailsStaticValues.rampageDuration:0}s: <style=cIsDamage>{P(SixTailsStaticValues.rampageDamageCoefficient)}%</style> and a <style=cIsDamage>stun</style> to everything you trample. " +
            $"Press again to <style=cIsDamage>crash down</style>: <style=cIsDamage>{P(SixTailsStaticValues.rampageCrashDamageCoefficient)}%</style> in {SixTailsStaticValues.rampageCrashRadius:0}m.");

        Language.Add(p + "SIXTAILS_BIJUUDAMA_NAME", "Tailed Beast Ball");
        Language.Add(p + "SIXTAILS_BIJUUDAMA_DESCRIPTION",
            $"Explodes for <style=cIsDamage>{P(SixTailsStaticValues.bijuudamaDamageCoefficient)}%</style> in {SixTailsStaticValues.bijuudamaRadius:0}m. " +
            $"Hold to <style=cIsDamage>pour fury</style> in: <style=cIsDamage>+{P(SixTailsStaticValues.bijuudamaDamagePerPour)}%</style> and +{SixTailsStaticValues.bijuudamaRadiusPerPour:0}m each, up to {SixTailsStaticValues.bijuudamaMaxPours}.");

        AddSpanish(p + "SIXTAILS_NAME", "Seis Colas");
        AddSpanish(p + "SIXTAILS_DESCRIPTION",
            $"La <style=cIsDamage>furia</style> se llena peleando. Desde el <style=cIsUtility>{SixTailsStaticValues.enterThreshold:0} %</style>, te conviertes en el Seis Colas con un rugido de <style=cIsDamage>{P(SixTailsStaticValues.roarDamageCoefficient)}%</style> en {SixTailsStaticValues.roarRadius:0} m. " +
            $"<style=cIsUtility>+{SixTailsStaticValues.armorBonus:0} de armadura</style>, <style=cIsUtility>+{SixTailsStaticValues.moveSpeedBonus * 100f:0} % de velocidad</style>, sin aturdimientos; la furia baja un {SixTailsStaticValues.drainPerSecond:0} % por segundo. " +
            $"Vuelve con X: la furia que quede se convierte en <style=cIsDamage>energía natural</style>. Si <style=cIsHealth>se agota</style>, <style=cIsHealth>pierdes el Modo Sabio</style>.");

        AddSpanish(p + "SIXTAILS_CLAWS_NAME", "Garras de chakra");
        AddSpanish(p + "SIXTAILS_CLAWS_DESCRIPTION",
            "<style=cIsUtility>Ágil.</style>" +
            $" Saltas sobre el enemigo y lo desgarras: <style=cIsDamage>{P(SixTailsStaticValues.clawDamageCoefficients[0])}%</style>, <style=cIsDamage>{P(SixTailsStaticValues.clawDamageCoefficients[1])}%</style> lanzándolo arriba, y un golpe de cuerpo de <style=cIsDamage>{P(SixTailsStaticValues.clawSlamDamageCoefficient)}%</style> en {SixTailsStaticValues.clawSlamRadius:0} m. " +
            $"En el aire, zarpazos de <style=cIsDamage>{P(SixTailsStaticValues.airClawDamageCoefficient)}%</style>; mirando abajo, un picado de <style=cIsDamage>{P(SixTailsStaticValues.diveClawDamageCoefficient)}%</style>.");

        AddSpanish(p + "SIXTAILS_CANNON_NAME", "Cañón de chakra");
        AddSpanish(p + "SIXTAILS_CANNON_DESCRIPTION",
            $"<style=cIsDamage>3 ráfagas</style> que buscan a los enemigos: <style=cIsDamage>{P(SixTailsStaticValues.cannonDamageCoefficient)}%</style> en {SixTailsStaticValues.cannonRadius:0} m cada una. En el aire, una de <style=cIsDamage>{P(SixTailsStaticValues.cannonAirDamageCoefficient)}%</style>.");

        AddSpanish(p + "SIXTAILS_RAMPAGE_NAME", "Carrera furiosa");
        AddSpanish(p + "SIXTAILS_RAMPAGE_DESCRIPTION",
            $"Ruges (<style=cIsDamage>{P(SixTailsStaticValues.rampageRoarDamageCoefficient)}%</style>, ralentiza) y corres con rabia hasta {SixTailsStaticValues.rampageDuration:0} s: <style=cIsDamage>{P(SixTailsStaticValues.rampageDamageCoefficient)}%</style> y <style=cIsDamage>aturdimiento</style> a todo lo que arrollas. " +
            $"Pulsa otra vez para <style=cIsDamage>estrellarte</style>: <style=cIsDamage>{P(SixTailsStaticValues.rampageCrashDamageCoefficient)}%</style> en {SixTailsStaticValues.rampageCrashRadius:0} m.");

        AddSpanish(p + "SIXTAILS_BIJUUDAMA_NAME", "Bijūdama");
        AddSpanish(p + "SIXTAILS_BIJUUDAMA_DESCRIPTION",
            $"Explota con <style=cIsDamage>{P(SixTailsStaticValues.bijuudamaDamageCoefficient)}%</style> en {SixTailsStaticValues.bijuudamaRadius:0} m. " +
            $"Mantén para <style=cIsDamage>verterle furia</style>: <style=cIsDamage>+{P(SixTailsStaticValues.bijuudamaDamagePerPour)}%</style> y +{SixTailsStaticValues.bijuudamaRadiusPerPour:0} m cada vez, hasta {SixTailsStaticValues.bijuudamaMaxPours}.");
    }

    /// <summary>
    /// Registers one Spanish text under each listed locale code, so both Spanish variants show it.
    /// </summary>
    private static void AddSpanish(string token, string text)
    {
        foreach (string language in spanishLanguages)
            Language.Add(token, text, language);
    }
}
