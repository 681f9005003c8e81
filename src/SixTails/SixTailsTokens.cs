/*
 * Registers English text for the Six-Tails form and its four skills, then the same keys in Spanish
 * under two language codes. Init builds every string when it runs, reading its numbers from
 * SixTailsStaticValues. Damage coefficients pass through P to become whole percentages, while
 * radii and durations are formatted with no decimals.
 */
using RoR2;

namespace NarutoSageMod.Survivors.NarutoSage.SixTails
{
    public static class SixTailsTokens
    {
        /// <summary>
        /// Turns a damage coefficient into a whole-number percentage: 2.5 gives "250" and 0.3 gives
        /// "30"; any fraction of a percent is rounded away.
        /// </summary>
        static string P(float coefficient)
        {
            return (100f * coefficient).ToString("0");
        }

        public static void Init()
        {
            // Every key gets this prefix, so the full key is, for example,
            // QUANENIA_NARUTOSAGE_SIXTAILS_NAME.
            string prefix = "QUANENIA_NARUTOSAGE_";
            // Keys are the prefix plus a section name; name entries carry no numbers.
            Modules.Language.Add(prefix + "SIXTAILS_NAME", "Six-Tails");
            // moveSpeedBonus is multiplied by 100 inline here rather than passed through P, so 0.3
            // shows as 30.
            Modules.Language.Add(
                prefix + "SIXTAILS_DESCRIPTION",
                $"<style=cIsDamage>Fury</style> fills as you fight. From <style=cIsUtility>{SixTailsStaticValues.enterThreshold:0}%</style>, become the Six-Tails with a roar for <style=cIsDamage>{P(SixTailsStaticValues.roarDamageCoefficient)}%</style> in {SixTailsStaticValues.roarRadius:0}m. " +
                $"<style=cIsUtility>+{SixTailsStaticValues.armorBonus:0} armor</style>, <style=cIsUtility>+{SixTailsStaticValues.moveSpeedBonus * 100f:0}% speed</style>, no stuns; fury drains {SixTailsStaticValues.drainPerSecond:0}% a second. " +
                $"Turn back with X: the fury left becomes <style=cIsDamage>natural energy</style>. If it <style=cIsHealth>runs out</style>, you <style=cIsHealth>lose Sage Mode</style>.");
            Modules.Language.Add(prefix + "SIXTAILS_CLAWS_NAME", "Chakra Claws");
            // Reads only indices 0 and 1 of the claw coefficients; the third value does not appear
            // in the text.
            Modules.Language.Add(
                prefix + "SIXTAILS_CLAWS_DESCRIPTION",
                "<style=cIsUtility>Agile.</style>" +
                $" Spring at the enemy and tear into it: <style=cIsDamage>{P(SixTailsStaticValues.clawDamageCoefficients[0])}%</style>, <style=cIsDamage>{P(SixTailsStaticValues.clawDamageCoefficients[1])}%</style> throwing it up, then a slam for <style=cIsDamage>{P(SixTailsStaticValues.clawSlamDamageCoefficient)}%</style> in {SixTailsStaticValues.clawSlamRadius:0}m. " +
                $"In the air, claws for <style=cIsDamage>{P(SixTailsStaticValues.airClawDamageCoefficient)}%</style>; looking down, a dive for <style=cIsDamage>{P(SixTailsStaticValues.diveClawDamageCoefficient)}%</style>.");
            Modules.Language.Add(prefix + "SIXTAILS_CANNON_NAME", "Chakra Cannon");
            // The blast count is written as 3 here, not read from cannonShotTimes.
            Modules.Language.Add(
                prefix + "SIXTAILS_CANNON_DESCRIPTION",
                $"<style=cIsDamage>3 homing blasts</style>: <style=cIsDamage>{P(SixTailsStaticValues.cannonDamageCoefficient)}%</style> in {SixTailsStaticValues.cannonRadius:0}m each. In the air, one for <style=cIsDamage>{P(SixTailsStaticValues.cannonAirDamageCoefficient)}%</style>.");
            Modules.Language.Add(
                prefix + "SIXTAILS_RAMPAGE_NAME",
                "Rampage");
            Modules.Language.Add(
                prefix + "SIXTAILS_RAMPAGE_DESCRIPTION",
                $"Roar (<style=cIsDamage>{P(SixTailsStaticValues.rampageRoarDamageCoefficient)}%</style>, slowing) and run with rage for up to {SixTailsStaticValues.rampageDuration:0}s: <style=cIsDamage>{P(SixTailsStaticValues.rampageDamageCoefficient)}%</style> and a <style=cIsDamage>stun</style> to everything you trample. " +
                $"Press again to <style=cIsDamage>crash down</style>: <style=cIsDamage>{P(SixTailsStaticValues.rampageCrashDamageCoefficient)}%</style> in {SixTailsStaticValues.rampageCrashRadius:0}m.");
            Modules.Language.Add(
                prefix + "SIXTAILS_BIJUUDAMA_NAME",
                "Tailed Beast Ball");
            // Base damage and radius, then the per-pour increments and the pour cap, all come from
            // the bijuudama constants.
            Modules.Language.Add(
                prefix + "SIXTAILS_BIJUUDAMA_DESCRIPTION",
                $"Explodes for <style=cIsDamage>{P(SixTailsStaticValues.bijuudamaDamageCoefficient)}%</style> in {SixTailsStaticValues.bijuudamaRadius:0}m. " +
                $"Hold to <style=cIsDamage>pour fury</style> in: <style=cIsDamage>+{P(SixTailsStaticValues.bijuudamaDamagePerPour)}%</style> and +{SixTailsStaticValues.bijuudamaRadiusPerPour:0}m each, up to {SixTailsStaticValues.bijuudamaMaxPours}.");

            // Each Spanish entry reuses an English key and goes through AddSpanish, so both
            // Spanish codes receive it.
            AddSpanish(prefix + "SIXTAILS_NAME", "Seis Colas");
            // Spanish places a space before % in the threshold and speed figures, but not after
            // the P values.
            AddSpanish(
                prefix + "SIXTAILS_DESCRIPTION",
                $"La <style=cIsDamage>furia</style> se llena peleando. Desde el <style=cIsUtility>{SixTailsStaticValues.enterThreshold:0} %</style>, te conviertes en el Seis Colas con un rugido de <style=cIsDamage>{P(SixTailsStaticValues.roarDamageCoefficient)}%</style> en {SixTailsStaticValues.roarRadius:0} m. " +
                $"<style=cIsUtility>+{SixTailsStaticValues.armorBonus:0} de armadura</style>, <style=cIsUtility>+{SixTailsStaticValues.moveSpeedBonus * 100f:0} % de velocidad</style>, sin aturdimientos; la furia baja un {SixTailsStaticValues.drainPerSecond:0} % por segundo. " +
                $"Vuelve con X: la furia que quede se convierte en <style=cIsDamage>energía natural</style>. Si <style=cIsHealth>se agota</style>, <style=cIsHealth>pierdes el Modo Sabio</style>.");
            AddSpanish(prefix + "SIXTAILS_CLAWS_NAME", "Garras de chakra");
            // The Spanish wording is separate from the English, so only the numbers stay in step
            // automatically.
            AddSpanish(
                prefix + "SIXTAILS_CLAWS_DESCRIPTION",
                "<style=cIsUtility>Ágil.</style>" +
                $" Saltas sobre el enemigo y lo desgarras: <style=cIsDamage>{P(SixTailsStaticValues.clawDamageCoefficients[0])}%</style>, <style=cIsDamage>{P(SixTailsStaticValues.clawDamageCoefficients[1])}%</style> lanzándolo arriba, y un golpe de cuerpo de <style=cIsDamage>{P(SixTailsStaticValues.clawSlamDamageCoefficient)}%</style> en {SixTailsStaticValues.clawSlamRadius:0} m. " +
                $"En el aire, zarpazos de <style=cIsDamage>{P(SixTailsStaticValues.airClawDamageCoefficient)}%</style>; mirando abajo, un picado de <style=cIsDamage>{P(SixTailsStaticValues.diveClawDamageCoefficient)}%</style>.");
            AddSpanish(prefix + "SIXTAILS_CANNON_NAME", "Cañón de chakra");
            AddSpanish(
                prefix + "SIXTAILS_CANNON_DESCRIPTION",
                $"<style=cIsDamage>3 ráfagas</style> que buscan a los enemigos: <style=cIsDamage>{P(SixTailsStaticValues.cannonDamageCoefficient)}%</style> en {SixTailsStaticValues.cannonRadius:0} m cada una. En el aire, una de <style=cIsDamage>{P(SixTailsStaticValues.cannonAirDamageCoefficient)}%</style>.");
            AddSpanish(
                prefix + "SIXTAILS_RAMPAGE_NAME",
                "Carrera furiosa");
            AddSpanish(
                prefix + "SIXTAILS_RAMPAGE_DESCRIPTION",
                $"Ruges (<style=cIsDamage>{P(SixTailsStaticValues.rampageRoarDamageCoefficient)}%</style>, ralentiza) y corres con rabia hasta {SixTailsStaticValues.rampageDuration:0} s: <style=cIsDamage>{P(SixTailsStaticValues.rampageDamageCoefficient)}%</style> y <style=cIsDamage>aturdimiento</style> a todo lo que arrollas. " +
                $"Pulsa otra vez para <style=cIsDamage>estrellarte</style>: <style=cIsDamage>{P(SixTailsStaticValues.rampageCrashDamageCoefficient)}%</style> en {SixTailsStaticValues.rampageCrashRadius:0} m.");
            AddSpanish(
                prefix + "SIXTAILS_BIJUUDAMA_NAME",
                "Bijūdama");
            AddSpanish(
                prefix + "SIXTAILS_BIJUUDAMA_DESCRIPTION",
                $"Explota con <style=cIsDamage>{P(SixTailsStaticValues.bijuudamaDamageCoefficient)}%</style> en {SixTailsStaticValues.bijuudamaRadius:0} m. " +
                $"Mantén para <style=cIsDamage>verterle furia</style>: <style=cIsDamage>+{P(SixTailsStaticValues.bijuudamaDamagePerPour)}%</style> y +{SixTailsStaticValues.bijuudamaRadiusPerPour:0} m cada vez, hasta {SixTailsStaticValues.bijuudamaMaxPours}.");
        }

        // The same text fills both Spanish languages.
        static readonly string[] spanishLanguages = { "es-419", "es-ES" };

        /// <summary>
        /// spanishLanguages is declared after Init but is a static initializer, so it is filled
        /// before this method first reads it.
        /// </summary>
        static void AddSpanish(string token, string text)
        {
            foreach (string language in spanishLanguages)
            {
                // The three-argument Add names the language; the two-argument calls above name
                // none.
                Modules.Language.Add(token, text, language);
            }
        }
    }
}
