/*
 * Builds the survivor's display strings in English and Spanish, each keyed by a shared prefix plus
 * a suffix such as NAME or PASSIVE_DESCRIPTION. Both methods register the same 24 keys. English
 * goes through Language.Add and Spanish through the two-argument AddSpanish overload, so a key
 * renamed in one method must be renamed in the other. Damage figures are not typed in: each is
 * read from SageStaticValues when the method runs and turned into a percentage by P. Radii, counts
 * and most durations are literal text. Because values are read at call time, the strings reflect
 * SageStaticValues as it stood when these methods ran.
 */
using Environment = System.Environment;
using NarutoSageMod.Modules;

namespace NarutoSageMod.Survivors.NarutoSage
{
    public static partial class SageTokens
    {
        /// <summary>
        /// Turns a damage coefficient into the whole-number percentage shown in tooltips. The value
        /// is scaled by 100 and formatted with "0", which keeps no decimals, so 1.5 gives "150" and
        /// 1.234 gives "123" (123.4 rounded).
        /// </summary>
        private static string P(float coefficient)
        {
            // Rounding through the "0" format also absorbs float error from the multiply, so a
            // product a hair off a whole number still prints as that whole number. A negative
            // coefficient keeps its minus sign.
            return (100f * coefficient).ToString("0");
        }

        /// <summary>
        /// Registers the English text; AddSpanish registers the same suffixes, so the two methods
        /// together give every key both languages.
        /// </summary>
        private static void AddEnglish()
        {
            // Every key is this prefix plus a suffix. It matches the prefix in AddSpanish
            // character for character, which is what makes each suffix name one key carrying both
            // languages.
            string prefix = "QUANENIA_NARUTOSAGE_";
            // Environment is the System.Environment alias from the top of the file. NewLine is the
            // platform line break ("\r\n" on Windows, "\n" elsewhere); each tip ends with two of
            // them, so a blank line separates tips.
            string newLine = Environment.NewLine;
            // The colour tag opened after the first sentence has no closing tag in this string, so
            // in rich text every tip line after it is drawn in that colour. The string also ends
            // with two line breaks.
            string desc = "Sage Naruto fights with the patience of the toads: calm gathers natural energy, and natural energy makes his jutsu enormous.<color=#CCD3E0>" + newLine + newLine
                + "< ! > Keep still to meditate and fill your four charges of natural energy; your hidden clones bring charges too." + newLine + newLine
                + "< ! > Every Frog Kumite blow gives you a point of natural energy, with no limit. Your next Sage Art spends them all." + newLine + newLine
                + "< ! > Tap a Sage Art to use it at once, or hold it to pour charges in: bigger, it catches more enemies." + newLine + newLine
                + "< ! > Clone Catapult, then Big Ball Rasengan aimed down: a meteor onto the crowd." + newLine + newLine
                + "< ! > Chakra control: hold Jump against a wall to run on it." + newLine + newLine
                + "< ! > Fighting fills your fury: from a quarter, press X to become the Six-Tails. Let it run out and Sage Mode breaks." + newLine + newLine;

            // NAME, SUBTITLE, LORE and the two outro lines are plain literals with no computed
            // values.
            Language.Add(prefix + "NAME", "Sage Naruto");
            Language.Add(prefix + "DESCRIPTION", desc);
            Language.Add(prefix + "SUBTITLE", "The Toad Sage's Disciple");
            Language.Add(prefix + "LORE", "He learned to stand as still as a toad on Mount Myoboku, until nature itself flowed into him. Now the orange round his eyes means the fight is already decided.");
            Language.Add(prefix + "OUTRO_FLAVOR", "..and so he left, at one with the world around him.");
            Language.Add(prefix + "OUTRO_FAILURE", "..and so he vanished, the toads' teachings unfinished.");

            // Skin names get their own keys under the same prefix and are fixed text.
            Language.Add(prefix + "SKIN_PONCHO_NAME", "Poncho");
            Language.Add(prefix + "SKIN_SCHOOL_NAME", "School");

            // The one computed figure in the passive is P(senjutsuDamagePerPoint), the same term
            // that all three Sage Art descriptions add after a "+".
            Language.Add(prefix + "PASSIVE_NAME", "Sage Mode");
            // The counts and times here are written out, so they follow the skill code by hand.
            Language.Add(prefix + "PASSIVE_DESCRIPTION",
                "Up to <style=cIsUtility>4 charges of natural energy</style>, full every stage: "
                + "<style=cIsUtility>meditating</style> (still, on the ground) gives 1 a second, your hidden clones 1 every 8s. "
                + "Every Frog Kumite blow that lands gives <style=cIsDamage>1 point of natural energy</style> (15s, no limit) and reaches 50% farther. "
                + "<style=cIsUtility>Sage Arts</style>: your Secondary and Special spend every point as they land, <style=cIsDamage>" + P(SageStaticValues.senjutsuDamagePerPoint) + "% damage a point</style>; hold them to pour charges in and make them bigger.");

            // Five coefficients feed this text, each through P: base blow, clone, finisher, air
            // blow and dive. The "Four blows" and "2nd and 3rd" are literal words, not derived
            // from any value.
            Language.Add(prefix + "PRIMARY_KUMITE_NAME", "Frog Kumite");
            // The coefficients render as 150, 80, 320 and 300.
            // The 5m radius is plain text and is not derived from any value.
            Language.Add(prefix + "PRIMARY_KUMITE_DESCRIPTION",
                "<style=cIsUtility>Agile.</style> Four blows for <style=cIsDamage>" + P(SageStaticValues.kumiteDamageCoefficient) + "%</style> (a clone joins the 2nd and 3rd for <style=cIsDamage>" + P(SageStaticValues.kumiteCloneDamageCoefficient) + "%</style>) and a finisher for <style=cIsDamage>" + P(SageStaticValues.kumiteFinisherDamageCoefficient) + "%</style> that knocks back. "
                + "In the air, blows for <style=cIsDamage>" + P(SageStaticValues.airKumiteDamageCoefficient) + "%</style>; looking down, a diving Rasengan Barrage: <style=cIsDamage>" + P(SageStaticValues.diveKickDamageCoefficient) + "%</style> in 5m.");

            // This description mixes three kinds of value. P percentages cover base, per-point and
            // per-charge damage. The radius per charge uses "0.##", which keeps up to two decimals
            // and drops trailing zeros, so 2 prints "2" and 2.256 prints "2.26".
            Language.Add(prefix + "SECONDARY_RASENGAN_NAME", "Sage Art: Big Ball Rasengan");
            // ToString("0.##") gives "2.25", but it uses the current culture. Under a
            // culture with a decimal comma it prints "2,25" in the English text too. The 12m and
            // 6m figures are fixed literals.
            Language.Add(prefix + "SECONDARY_RASENGAN_DESCRIPTION",
                "Charge up to 12m with a Big Ball Rasengan: <style=cIsDamage>" + P(SageStaticValues.rasenganDamageCoefficient) + "%</style> in 6m, <style=cIsDamage>stunning</style>. "
                + "<style=cIsUtility>Sage Art</style>: <style=cIsDamage>+" + P(SageStaticValues.senjutsuDamagePerPoint) + "%</style> a point; each charge poured, <style=cIsDamage>+" + P(SageStaticValues.rasenganDamagePerCharge) + "%</style> and +" + SageStaticValues.rasenganRadiusPerCharge.ToString("0.##") + "m.");

            // The catapult text has no P value. Its duration uses ToString with no format, so
            // unlike the "0.##" radii no limit is put on the digits shown.
            Language.Add(prefix + "UTILITY_CATAPULT_NAME", "Clone Catapult");
            // The invulnerability's ToString() also follows the current culture, so it may print "0,5". The 6m stun
            // radius is literal text.
            Language.Add(prefix + "UTILITY_CATAPULT_DESCRIPTION", "Two clones <style=cIsUtility>throw you</style> toward the crosshair. <style=cIsUtility>Invulnerable</style> for " + SageStaticValues.catapultInvulnerability.ToString() + "s; <style=cIsDamage>stuns</style> enemies within 6m.");

            Language.Add(prefix + "UTILITY_FROGCALL_NAME", "Sage Art: Frog Call");
            // Damage goes through P, but the stun duration uses unformatted ToString like the
            // catapult's invulnerability, so it prints whatever digits the default format gives.
            // The 25m reach is literal.
            Language.Add(prefix + "UTILITY_FROGCALL_DESCRIPTION", "Fukasaku and Shima croak a sound wave toward the crosshair: <style=cIsDamage>" + P(SageStaticValues.frogCallDamageCoefficient) + "%</style> in 25m, <style=cIsDamage>stunning</style> for " + SageStaticValues.frogCallStunDuration.ToString() + "s. Bosses are <style=cIsUtility>slowed</style> instead.");

            Language.Add(prefix + "SPECIAL_RASENSHURIKEN_NAME", "Sage Art: Rasen-Shuriken");
            // The "10x" tick count and the 8m size are literal and tied to no value here. Only the
            // tick and burst percentages, the per-point and per-charge bonuses and the radius
            // growth are computed.
            Language.Add(prefix + "SPECIAL_RASENSHURIKEN_DESCRIPTION",
                "A 8m sphere of wind blades that <style=cIsUtility>pulls enemies in</style>: <style=cIsDamage>10x" + P(SageStaticValues.rasenShurikenTickDamageCoefficient) + "%</style>, then <style=cIsDamage>" + P(SageStaticValues.rasenShurikenFinalDamageCoefficient) + "%</style> as it bursts. "
                + "<style=cIsUtility>Sage Art</style>: <style=cIsDamage>+" + P(SageStaticValues.senjutsuDamagePerPoint) + "%</style> a point; each charge poured, <style=cIsDamage>+" + P(SageStaticValues.rasenShurikenDamagePerCharge) + "%</style> and +" + SageStaticValues.rasenShurikenRadiusPerCharge.ToString("0.##") + "m.");

            Language.Add(prefix + "SPECIAL_ODAMA_NAME", "Sage Art: Twin Big Ball Rasengan");
            // The "2x" and the 7m are literal. The text presents odamaDamagePerCharge as a
            // per-ball figure, and the radius growth uses the same "0.##" format as the other Sage
            // Arts.
            Language.Add(prefix + "SPECIAL_ODAMA_DESCRIPTION",
                "Two clones plunge onto the crosshair with a giant Rasengan each: <style=cIsDamage>2x" + P(SageStaticValues.odamaDamageCoefficient) + "%</style> in 7m, one blow each. "
                + "<style=cIsUtility>Sage Art</style>: <style=cIsDamage>+" + P(SageStaticValues.senjutsuDamagePerPoint) + "%</style> a point; each charge poured, <style=cIsDamage>+" + P(SageStaticValues.odamaDamagePerCharge) + "%</style> per ball and +" + SageStaticValues.odamaRadiusPerCharge.ToString("0.##") + "m.");
        }

        /// <summary>
        /// Registers the Spanish text under the same suffixes and in the same order as AddEnglish.
        /// The calls inside resolve to the two-argument AddSpanish overload, because each passes a
        /// key and a value, not to this parameterless method.
        /// </summary>
        private static void AddSpanish()
        {
            // Must stay equal to the English prefix so both languages land on the same keys.
            string prefix = "QUANENIA_NARUTOSAGE_";
            string newLine = Environment.NewLine;
            // Same shape as the English description: an unclosed colour tag after the first
            // sentence, then six tips, each followed by two line breaks.
            string desc = "Naruto en Modo Sabio pelea con la paciencia de los sapos: la calma reúne energía natural, y la energía natural hace enormes sus jutsus.<color=#CCD3E0>" + newLine + newLine
                + "< ! > Quédate quieto para meditar y llenar tus cuatro cargas de energía natural; tus clones ocultos también te traen cargas." + newLine + newLine
                + "< ! > Cada golpe del Kumite de la Rana te da un punto de energía natural, sin límite. Tu siguiente Arte Sabio los gasta todos." + newLine + newLine
                + "< ! > Pulsa un Arte Sabio para usarlo al momento, o mantenlo para verterle cargas: más grande, alcanza a más enemigos." + newLine + newLine
                + "< ! > Catapulta de Clones y luego el Rasengan Gigante apuntando abajo: un meteorito contra el grupo." + newLine + newLine
                + "< ! > Control del chakra: mantén Saltar contra una pared para correr por ella." + newLine + newLine
                + "< ! > Pelear llena tu furia: desde un cuarto, pulsa X para convertirte en el Seis Colas. Si la dejas agotarse, pierdes el Modo Sabio." + newLine + newLine;

            // Identity, lore and outro keys mirror the English literals one for one.
            AddSpanish(prefix + "NAME", "Naruto (Modo Sabio)");
            AddSpanish(prefix + "DESCRIPTION", desc);
            AddSpanish(prefix + "SUBTITLE", "Discípulo del Sabio de los Sapos");
            AddSpanish(prefix + "LORE", "Aprendió a quedarse tan quieto como un sapo en el monte Myōboku, hasta que la naturaleza misma fluyó en él. Ahora, el naranja alrededor de sus ojos significa que la pelea ya está decidida.");
            AddSpanish(prefix + "OUTRO_FLAVOR", "..y así se fue, en armonía con el mundo que lo rodea.");
            AddSpanish(prefix + "OUTRO_FAILURE", "..y así desapareció, con las enseñanzas de los sapos a medias.");

            AddSpanish(prefix + "SKIN_PONCHO_NAME", "Poncho");
            AddSpanish(prefix + "SKIN_SCHOOL_NAME", "Escuela");

            AddSpanish(prefix + "PASSIVE_NAME", "Modo Sabio");
            // The numbers must match the English passive: 4 charges, 1 per second, 1 every 8s,
            // 15s, 50% and the per-point bonus.
            AddSpanish(prefix + "PASSIVE_DESCRIPTION",
                "Hasta <style=cIsUtility>4 cargas de energía natural</style>, llenas en cada fase: "
                + "<style=cIsUtility>meditando</style> (quieto en el suelo) ganas 1 por segundo y tus clones ocultos traen 1 cada 8 s. "
                + "Cada golpe del Kumite de la Rana que acierta te da <style=cIsDamage>1 punto de energía natural</style> (15 s, sin límite) y llega un 50% más lejos. "
                + "<style=cIsUtility>Artes Sabias</style>: tu secundaria y tu especial gastan todos los puntos al acertar, <style=cIsDamage>" + P(SageStaticValues.senjutsuDamagePerPoint) + "% de daño por punto</style>; mantenlas para verterles cargas y hacerlas más grandes.");

            AddSpanish(prefix + "PRIMARY_KUMITE_NAME", "Kumite de la Rana");
            // Same five P calls as the English Kumite. Spanish writes distances with a space, "5
            // m", where English writes "5m".
            AddSpanish(prefix + "PRIMARY_KUMITE_DESCRIPTION",
                "<style=cIsUtility>Ágil.</style> Cuatro golpes de <style=cIsDamage>" + P(SageStaticValues.kumiteDamageCoefficient) + "%</style> (un clon se suma al 2.º y al 3.º con <style=cIsDamage>" + P(SageStaticValues.kumiteCloneDamageCoefficient) + "%</style>) y un remate de <style=cIsDamage>" + P(SageStaticValues.kumiteFinisherDamageCoefficient) + "%</style> que empuja. "
                + "En el aire, golpes de <style=cIsDamage>" + P(SageStaticValues.airKumiteDamageCoefficient) + "%</style>; mirando abajo, un Rasengan doble en picado: <style=cIsDamage>" + P(SageStaticValues.diveKickDamageCoefficient) + "%</style> en 5 m.");

            AddSpanish(prefix + "SECONDARY_RASENGAN_NAME", "Arte Sabio: Rasengan Gigante");
            // The same three computed terms as the English Rasengan, with " m" after the "0.##"
            // radius.
            AddSpanish(prefix + "SECONDARY_RASENGAN_DESCRIPTION",
                "Embistes hasta 12 m con un Rasengan Gigante: <style=cIsDamage>" + P(SageStaticValues.rasenganDamageCoefficient) + "%</style> en 6 m, <style=cIsDamage>aturde</style>. "
                + "<style=cIsUtility>Arte Sabio</style>: <style=cIsDamage>+" + P(SageStaticValues.senjutsuDamagePerPoint) + "%</style> por punto; cada carga vertida, <style=cIsDamage>+" + P(SageStaticValues.rasenganDamagePerCharge) + "%</style> y +" + SageStaticValues.rasenganRadiusPerCharge.ToString("0.##") + " m.");

            AddSpanish(prefix + "UTILITY_CATAPULT_NAME", "Catapulta de Clones");
            // The invulnerability follows "Invulnerable" directly, using the same unformatted
            // ToString as the English text.
            AddSpanish(prefix + "UTILITY_CATAPULT_DESCRIPTION", "Dos clones te <style=cIsUtility>lanzan</style> hacia la mira. <style=cIsUtility>Invulnerable</style> " + SageStaticValues.catapultInvulnerability.ToString() + " s; <style=cIsDamage>aturde</style> a los enemigos a 6 m.");

            AddSpanish(prefix + "UTILITY_FROGCALL_NAME", "Arte Sabio: Canto de la Rana");
            // The stun duration again uses unformatted ToString, so both languages print the same
            // digits for it.
            AddSpanish(prefix + "UTILITY_FROGCALL_DESCRIPTION", "Fukasaku y Shima croan una onda sónica hacia la mira: <style=cIsDamage>" + P(SageStaticValues.frogCallDamageCoefficient) + "%</style> en 25 m, <style=cIsDamage>aturde</style> " + SageStaticValues.frogCallStunDuration.ToString() + " s. A los jefes los <style=cIsUtility>ralentiza</style>.");

            AddSpanish(prefix + "SPECIAL_RASENSHURIKEN_NAME", "Arte Sabio: Rasen-Shuriken");
            // Tick, burst, per-point and per-charge values and the radius growth match the English
            // Rasen-Shuriken; the 10x and 8 m are literal here too.
            AddSpanish(prefix + "SPECIAL_RASENSHURIKEN_DESCRIPTION",
                "Una esfera de cuchillas de viento de 8 m que <style=cIsUtility>atrae a los enemigos</style>: <style=cIsDamage>10x" + P(SageStaticValues.rasenShurikenTickDamageCoefficient) + "%</style> y <style=cIsDamage>" + P(SageStaticValues.rasenShurikenFinalDamageCoefficient) + "%</style> al estallar. "
                + "<style=cIsUtility>Arte Sabio</style>: <style=cIsDamage>+" + P(SageStaticValues.senjutsuDamagePerPoint) + "%</style> por punto; cada carga vertida, <style=cIsDamage>+" + P(SageStaticValues.rasenShurikenDamagePerCharge) + "%</style> y +" + SageStaticValues.rasenShurikenRadiusPerCharge.ToString("0.##") + " m.");

            AddSpanish(prefix + "SPECIAL_ODAMA_NAME", "Arte Sabio: Gran Bola Espiral");
            // Last key. Both methods end on the SPECIAL_ODAMA pair, so the two lists line up one
            // to one, 24 keys each.
            AddSpanish(prefix + "SPECIAL_ODAMA_DESCRIPTION",
                "Dos clones caen sobre la mira con un Rasengan gigante cada uno: <style=cIsDamage>2x" + P(SageStaticValues.odamaDamageCoefficient) + "%</style> en 7 m, un solo golpe cada uno. "
                + "<style=cIsUtility>Arte Sabio</style>: <style=cIsDamage>+" + P(SageStaticValues.senjutsuDamagePerPoint) + "%</style> por punto; cada carga vertida, <style=cIsDamage>+" + P(SageStaticValues.odamaDamagePerCharge) + "%</style> por bola y +" + SageStaticValues.odamaRadiusPerCharge.ToString("0.##") + " m.");
        }
    }
}
