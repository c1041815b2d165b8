// Stand-in for R2API's LanguageAPI: registers token texts with the game's language.
namespace R2API
{
    public static class LanguageAPI
    {
        public static void Add(string key, string value) => RoR2.Language.strings[key] = value;
    }
}
