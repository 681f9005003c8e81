namespace NarutoSageMod.Modules
{
    /// <summary>The mod's texts, added to the game's language by token.</summary>
    public static class Language
    {
        public static void Add(string token, string text) => R2API.LanguageAPI.Add(token, text);

        public static void Add(string token, string text, string language) => R2API.LanguageAPI.Add(token, text, language);
    }
}
