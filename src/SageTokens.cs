using System;
using RoR2;
using RoR2.Skills;
using R2API;

namespace NarutoSageMod.Survivors.NarutoSage
{
    /// <summary>
    /// Registers every display string for this survivor under shared token keys, once in English
    /// and once per Spanish locale. Both methods must register the same keys, or one language lacks
    /// that text.
    /// </summary>
    public static class SageTokens
    {
        /// <summary>
        /// Language codes that receive the identical Spanish text. To cover another Spanish locale,
        /// add its code here.
        /// </summary>
        private static readonly string[] spanishLanguages = { "es-419", "es-ES" };

        /// <summary>
        /// Turns a damage coefficient into a whole percentage with no sign, e.g. 0.7 gives "70" and
        /// 3.2 gives "320". Fractions round to the nearest integer, so 0.467 gives "47".
        /// </summary>
        static string P(float coefficient) { return (100f * coefficient).ToString("0"); }

        public static void Init()
        {
            AddEnglish();
            AddSpanish();
        }

        static void AddEnglish()
        {
            // Token prefix. It must match AddSpanish and every place that looks these tokens up,
            // or the game shows the raw key.
            string p = "QUANENIA_NARUTOSAGE_";
            // Platform line break: "\r\n" on Windows, "\n" elsewhere.
            string n = Environment.NewLine;
            // Unity rich text. The colour tag tints every line that follows it in this string.
            string desc =
                "Sage Naruto fights with the patience of the toads: calm gathers natural energy, " +
                "and natural energy makes his jutsu enormous." +
                "<color=#CCD3E0>" + n + n +
                "< ! > Spend your three charges of natural energy freely: once the last is gone, a hidden clone comes " +
                "back from Mount Myoboku and hands you all three. Your Frog Kumite brings it sooner; keeping still " +
                "gathers charges too." + n + n +
                "< ! > Every Frog Kumite blow gives you a point of natural energy, with no limit. Your next Sage " +
                "Art spends them all." + n + n +
                "< ! > Tap a Sage Art to use it at once, or hold it to pour your charges in, one right after another: " +
                "bigger and stronger with each." + n + n +
                "< ! > Clone Catapult, then Big Ball Rasengan aimed down: a meteor onto the crowd." + n + n +
                "< ! > Chakra control: hold Jump against a wall to run on it." + n + n +
                "< ! > Fighting fills your fury: from a quarter, press X to become the Six-Tails. Let it run out and " +
                "Sage Mode breaks." + n + n;

            Modules.Language.Add(p + "NAME", "Sage Naruto");
            Modules.Language.Add(p + "DESCRIPTION", desc);
            Modules.Language.Add(p + "SUBTITLE", "The Toad Sage's Disciple");
            Modules.Language.Add(p + "LORE",
                "He learned to stand as still as a toad on Mount Myoboku, until nature itself flowed into him. " +
                "Now the orange round his eyes means the fight is already decided.");
            Modules.Language.Add(p + "OUTRO_FLAVOR", "..and so he left, at one with the world around him.");
            Modules.Language.Add(p + "OUTRO_FAILURE", "..and so he vanished, the toads' teachings unfinished.");
            Modules.Language.Add(p + "SKIN_PONCHO_NAME", "Poncho");
            Modules.Language.Add(p + "SKIN_SCHOOL_NAME", "School");

            Modules.Language.Add(p + "PASSIVE_NAME", "Sage Mode");
            // The numbers are literals, not read from the skill code. A balance change must be
            // made here and again in the Spanish text. ":0" prints whole numbers only, so {12f:0}
            // gives "12".
            Modules.Language.Add(p + "PASSIVE_DESCRIPTION",
                $"Up to <style=cIsUtility>{3} charges of natural energy</style>, full every " +
                $"stage. <style=cIsUtility>Clone relay</style>: once your last charge is spent, a hidden clone hands " +
                $"you all {3} (ready every {12f:0}s, sooner with each blow that " +
                $"lands). <style=cIsUtility>Meditating</style> (still, on the ground) gives 1 a second. " +
                $"Every Frog Kumite blow that lands gives <style=cIsDamage>1 point of natural energy</style> " +
                $"({15f:0}s, no limit) and reaches {50f:0}% " +
                $"farther. " +
                $"<style=cIsUtility>Sage Arts</style>: your Secondary and Special spend every point as they land, " +
                $"<style=cIsDamage>{P(0.7f)}% damage a point</style>; hold them to " +
                $"pour your charges in (each bigger and stronger). " +
                $"<style=cIsHealing>Sage Body</style>: a hit over {P(0.15f)}% of your health is halved " +
                $"(once every {10f:0}s).");

            Modules.Language.Add(p + "PRIMARY_KUMITE_NAME", "Frog Kumite");
            Modules.Language.Add(p + "PRIMARY_KUMITE_DESCRIPTION",
                $"<style=cIsUtility>Agile.</style> Four blows for <style=cIsDamage>{P(1.5f)}%" +
                $"</style> (a clone joins the 2nd and 3rd for <style=cIsDamage>{P(0.8f)}%" +
                $"</style>) and a finisher for <style=cIsDamage>{P(3.2f)}%</style> that " +
                $"knocks back. " +
                $"Each sends a <style=cIsUtility>wave of natural energy</style> over the ground " +
                $"({6f:0}m) that strikes everything again for " +
                $"<style=cIsDamage>{P(0.5f)}%</style> (the finisher's, " +
                $"{8f:0}m and <style=cIsDamage>{P(1f)}" +
                $"%</style>). " +
                $"In the air, blows for <style=cIsDamage>{P(1.5f)}%</style>; looking down, " +
                $"a diving Rasengan Barrage: <style=cIsDamage>{P(3f)}%</style> " +
                $"in {5f:0}m.");

            Modules.Language.Add(p + "SECONDARY_RASENGAN_NAME", "Sage Art: Big Ball Rasengan");
            Modules.Language.Add(p + "SECONDARY_RASENGAN_DESCRIPTION",
                $"Charge up to {12f:0}m with a Big Ball Rasengan: <style=cIsDamage>" +
                $"{P(9f)}%</style> in {6f:0}m, <style=cIsDamage>stunning" +
                $"</style>. " +
                $"<style=cIsUtility>Sage Art</style>: <style=cIsDamage>+{P(0.7f)}%" +
                $"</style> a point; each charge poured, <style=cIsDamage>+{P(6f)}%" +
                $"</style> and +{3f:0.##}m.");

            Modules.Language.Add(p + "UTILITY_CATAPULT_NAME", "Clone Catapult");
            Modules.Language.Add(p + "UTILITY_CATAPULT_DESCRIPTION",
                $"Two clones <style=cIsUtility>throw you</style> toward the crosshair. " +
                $"<style=cIsUtility>Invulnerable</style> for {0.5f}s; " +
                $"<style=cIsDamage>stuns</style> enemies within {6f:0}m.");

            Modules.Language.Add(p + "UTILITY_FROGCALL_NAME", "Sage Art: Frog Call");
            Modules.Language.Add(p + "UTILITY_FROGCALL_DESCRIPTION",
                $"Summon Fukasaku and Shima ahead of you (you keep moving). They croak " +
                $"<style=cIsDamage>{3} times</style>, each at the enemy nearest them: a sound " +
                $"wave for <style=cIsDamage>{P(2f)}%</style> in {25f:0}m, " +
                $"<style=cIsDamage>stunning</style> for {1.5f}s. Bosses are " +
                $"<style=cIsUtility>slowed</style> instead.");

            Modules.Language.Add(p + "SPECIAL_RASENSHURIKEN_NAME", "Sage Art: Rasen-Shuriken");
            Modules.Language.Add(p + "SPECIAL_RASENSHURIKEN_DESCRIPTION",
                $"A {8f:0}m sphere of wind blades that " +
                $"<style=cIsUtility>pulls enemies in</style>: <style=cIsDamage>{10}x" +
                $"{P(1f)}%</style>, then <style=cIsDamage>{P(5f)}" +
                $"%</style> as it bursts. " +
                $"<style=cIsUtility>Sage Art</style>: <style=cIsDamage>+{P(0.7f)}%" +
                $"</style> a point; each charge poured, <style=cIsDamage>+{P(0.467f)}%" +
                $"</style> and +{2.5f:0.##}m.");

            Modules.Language.Add(p + "SPECIAL_ODAMA_NAME", "Sage Art: Twin Big Ball Rasengan");
            Modules.Language.Add(p + "SPECIAL_ODAMA_DESCRIPTION",
                $"Two clones plunge onto the crosshair with a giant Rasengan each: <style=cIsDamage>2x" +
                $"{P(10f)}%</style> in {7f:0}m, one blow each. " +
                $"Held, your <style=cIsUtility>chakra sense locks</style> the enemies near the crosshair " +
                $"(up to {4}): the balls chase them, one each, and ricochet on to the next for " +
                $"<style=cIsDamage>{P(0.6f)}%</style>. " +
                $"<style=cIsUtility>Sage Art</style>: <style=cIsDamage>+{P(0.7f)}%" +
                $"</style> a point; each charge poured, <style=cIsDamage>+{P(4.2f)}%" +
                $"</style> per ball and +{2f:0.##}m.");
        }

        /// <summary>
        /// Mirrors AddEnglish key for key and number for number. Edit both together so the
        /// languages agree.
        /// </summary>
        static void AddSpanish()
        {
            string p = "QUANENIA_NARUTOSAGE_";
            string n = Environment.NewLine;
            string desc =
                "Naruto en Modo Sabio pelea con la paciencia de los sapos: la calma reúne energía natural, " +
                "y la energía natural hace enormes sus jutsus." +
                "<color=#CCD3E0>" + n + n +
                "< ! > Gasta tus tres cargas de energía natural sin miedo: al gastar la última, un clon oculto " +
                "vuelve del monte Myōboku y te las devuelve todas. El Kumite de la Rana lo trae antes; " +
                "quedarte quieto también te da cargas." + n + n +
                "< ! > Cada golpe del Kumite de la Rana te da un punto de energía natural, sin límite. Tu siguiente " +
                "Arte Sabio los gasta todos." + n + n +
                "< ! > Pulsa un Arte Sabio para usarlo al momento, o mantenlo para verterle tus cargas, una tras " +
                "otra: más grande y fuerte con cada una." + n + n +
                "< ! > Catapulta de Clones y luego el Rasengan Gigante apuntando abajo: un meteorito contra el " +
                "grupo." + n + n +
                "< ! > Control del chakra: mantén Saltar contra una pared para correr por ella." + n + n +
                "< ! > Pelear llena tu furia: desde un cuarto, pulsa X para convertirte en el Seis Colas. Si la " +
                "dejas agotarse, pierdes el Modo Sabio." + n + n;

            // This overload writes each entry to every code in spanishLanguages. It does not touch
            // the default text.
            AddSpanish(p + "NAME", "Naruto (Modo Sabio)");
            AddSpanish(p + "DESCRIPTION", desc);
            AddSpanish(p + "SUBTITLE", "Discípulo del Sabio de los Sapos");
            AddSpanish(p + "LORE",
                "Aprendió a quedarse tan quieto como un sapo en el monte Myōboku, hasta que la naturaleza misma " +
                "fluyó en él. Ahora, el naranja alrededor de sus ojos significa que la pelea ya está decidida.");
            AddSpanish(p + "OUTRO_FLAVOR", "..y así se fue, en armonía con el mundo que lo rodea.");
            AddSpanish(p + "OUTRO_FAILURE", "..y así desapareció, con las enseñanzas de los sapos a medias.");
            AddSpanish(p + "SKIN_PONCHO_NAME", "Poncho");
            AddSpanish(p + "SKIN_SCHOOL_NAME", "Escuela");

            AddSpanish(p + "PASSIVE_NAME", "Modo Sabio");
            // These numbers repeat the English literals. Keep them equal when tuning.
            AddSpanish(p + "PASSIVE_DESCRIPTION",
                $"Hasta <style=cIsUtility>{3} cargas de energía natural</style>, llenas en " +
                $"cada fase. <style=cIsUtility>Relevo de clones</style>: al gastar la última, un clon oculto te " +
                $"devuelve las {3} (listo cada {12f:0} s, antes con cada golpe que " +
                $"acierta). <style=cIsUtility>Meditando</style> (quieto en el suelo) ganas 1 por segundo. " +
                $"Cada golpe del Kumite de la Rana que acierta te da <style=cIsDamage>1 punto de energía natural" +
                $"</style> ({15f:0} s, sin límite) y llega un " +
                $"{50f:0}% más lejos. " +
                $"<style=cIsUtility>Artes Sabias</style>: tu secundaria y tu especial gastan todos los puntos al " +
                $"acertar, <style=cIsDamage>{P(0.7f)}% de daño por punto</style>; " +
                $"mantenlas para verterles tus cargas (cada una, más grandes y fuertes). " +
                $"<style=cIsHealing>Cuerpo Sabio</style>: un golpe de más del {P(0.15f)}% de tu vida se " +
                $"queda en la mitad (una vez cada {10f:0} s).");

            AddSpanish(p + "PRIMARY_KUMITE_NAME", "Kumite de la Rana");
            AddSpanish(p + "PRIMARY_KUMITE_DESCRIPTION",
                $"<style=cIsUtility>Ágil.</style> Cuatro golpes de <style=cIsDamage>{P(1.5f)}%" +
                $"</style> (un clon se suma al 2.º y al 3.º con <style=cIsDamage>{P(0.8f)}" +
                $"%</style>) y un remate de <style=cIsDamage>{P(3.2f)}%</style> que " +
                $"empuja. " +
                $"Cada uno lanza una <style=cIsUtility>onda de energía natural</style> por el suelo " +
                $"({6f:0} m) que vuelve a golpear a todos con <style=cIsDamage>" +
                $"{P(0.5f)}%</style> (la del remate, {8f:0} m y " +
                $"<style=cIsDamage>{P(1f)}%</style>). " +
                $"En el aire, golpes de <style=cIsDamage>{P(1.5f)}%</style>; mirando abajo, " +
                $"un Rasengan doble en picado: <style=cIsDamage>{P(3f)}%" +
                $"</style> en {5f:0} m.");

            AddSpanish(p + "SECONDARY_RASENGAN_NAME", "Arte Sabio: Rasengan Gigante");
            AddSpanish(p + "SECONDARY_RASENGAN_DESCRIPTION",
                $"Embistes hasta {12f:0} m con un Rasengan Gigante: <style=cIsDamage>" +
                $"{P(9f)}%</style> en {6f:0} m, <style=cIsDamage>aturde" +
                $"</style>. " +
                $"<style=cIsUtility>Arte Sabio</style>: <style=cIsDamage>+{P(0.7f)}%" +
                $"</style> por punto; cada carga vertida, <style=cIsDamage>+{P(6f)}%" +
                $"</style> y +{3f:0.##} m.");

            AddSpanish(p + "UTILITY_CATAPULT_NAME", "Catapulta de Clones");
            AddSpanish(p + "UTILITY_CATAPULT_DESCRIPTION",
                $"Dos clones te <style=cIsUtility>lanzan</style> hacia la mira. " +
                $"<style=cIsUtility>Invulnerable</style> {0.5f} s; " +
                $"<style=cIsDamage>aturde</style> a los enemigos a {6f:0} m.");

            AddSpanish(p + "UTILITY_FROGCALL_NAME", "Arte Sabio: Canto de la Rana");
            AddSpanish(p + "UTILITY_FROGCALL_DESCRIPTION",
                $"Invocas a Fukasaku y Shima delante de ti (puedes seguir moviéndote). Croan " +
                $"<style=cIsDamage>{3} veces</style>, cada vez hacia el enemigo que tengan más " +
                $"cerca: una onda sónica de <style=cIsDamage>{P(2f)}%</style> en " +
                $"{25f:0} m que <style=cIsDamage>aturde</style> {1.5f} s. A los " +
                $"jefes los <style=cIsUtility>ralentiza</style>.");

            AddSpanish(p + "SPECIAL_RASENSHURIKEN_NAME", "Arte Sabio: Rasen-Shuriken");
            AddSpanish(p + "SPECIAL_RASENSHURIKEN_DESCRIPTION",
                $"Una esfera de cuchillas de viento de {8f:0} m que <style=cIsUtility>atrae" +
                $" a los enemigos</style>: <style=cIsDamage>{10}x{P(1f)}" +
                $"%</style> y <style=cIsDamage>{P(5f)}%</style> al estallar. " +
                $"<style=cIsUtility>Arte Sabio</style>: <style=cIsDamage>+{P(0.7f)}%" +
                $"</style> por punto; cada carga vertida, <style=cIsDamage>+{P(0.467f)}%" +
                $"</style> y +{2.5f:0.##} m.");

            AddSpanish(p + "SPECIAL_ODAMA_NAME", "Arte Sabio: Gran Bola Espiral");
            AddSpanish(p + "SPECIAL_ODAMA_DESCRIPTION",
                $"Dos clones caen sobre la mira con un Rasengan gigante cada uno: <style=cIsDamage>2x" +
                $"{P(10f)}%</style> en {7f:0} m, un solo golpe cada " +
                $"uno. " +
                $"Mantenido, tu <style=cIsUtility>sentido del chakra fija</style> a los enemigos cerca de la mira " +
                $"(hasta {4}): las bolas los persiguen, una a cada uno, y rebotan al siguiente " +
                $"por <style=cIsDamage>{P(0.6f)}%</style>. " +
                $"<style=cIsUtility>Arte Sabio</style>: <style=cIsDamage>+{P(0.7f)}%" +
                $"</style> por punto; cada carga vertida, <style=cIsDamage>+{P(4.2f)}%" +
                $"</style> por bola y +{2f:0.##} m.");
        }

        /// <summary>
        /// An overload of the parameterless AddSpanish, told apart by its parameters. One text is
        /// copied to each Spanish locale.
        /// </summary>
        static void AddSpanish(string token, string text)
        {
            foreach (string lang in spanishLanguages)
            {
                // Adds the same token and text for each code in spanishLanguages, one call per
                // code.
                Modules.Language.Add(token, text, lang);
            }
        }
    }
}
