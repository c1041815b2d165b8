namespace RockLeeMod.Modules
{
    public static class Language
    {
        // LanguageAPI keeps the text and serves it to the game's language lookup, so tokens can
        // be added before the game has loaded its languages.
        public static void Add(string token, string text)
        {
            R2API.LanguageAPI.Add(token, text);
        }
    }
}
