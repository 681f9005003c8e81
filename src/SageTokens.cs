/*
 * Init calls AddEnglish and then AddSpanish; the two-argument AddSpanish overload registers one
 * Spanish string under every listed locale.
 */
using System;
using RoR2;
using RoR2.Skills;
using R2API;

namespace NarutoSageMod.Survivors.NarutoSage
{
    public static partial class SageTokens
    {
        private static readonly string[] spanishLanguages = { "es-419", "es-ES" };

        public static void Init()
        {
            AddEnglish();
            AddSpanish();
        }

        /// <summary>
        /// A single call makes two Modules.Language.Add calls, one for es-419 and one for es-ES.
        /// </summary>
        static void AddSpanish(string token, string text)
        {
            foreach (string lang in spanishLanguages)
            {
                Modules.Language.Add(token, text, lang);
            }
        }
    }
}
