// Stand-in for R2API's RecalculateStatsAPI: the stat hook every body's RecalculateStats raises.
namespace R2API
{
    public static class RecalculateStatsAPI
    {
        public delegate void StatHookEventHandler(RoR2.CharacterBody sender, StatHookEventArgs args);

        public class StatHookEventArgs
        {
            /// <summary>
            /// Only four fields exist here; R2API's args carry many more, such as armorAdd.
            /// </summary>
            public float damageMultAdd, moveSpeedMultAdd, attackSpeedMultAdd, moveSpeedReductionMultAdd;
        }

        public static event StatHookEventHandler GetStatCoefficients;

        internal static void Raise(RoR2.CharacterBody body, StatHookEventArgs args)
        {
            GetStatCoefficients?.Invoke(body, args);
        }
    }
}
