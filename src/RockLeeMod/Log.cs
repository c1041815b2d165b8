using BepInEx.Logging;

namespace RockLeeMod
{
    // Kept in the root namespace so that an unqualified Log wins over any host type of that name.
    internal static class Log
    {
        private static ManualLogSource logSource;

        internal static void Init(ManualLogSource source)
        {
            logSource = source;
        }

        internal static void Warning(object data)
        {
            logSource.LogWarning(data);
        }
    }
}
