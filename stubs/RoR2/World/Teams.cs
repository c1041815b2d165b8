// Stand-in for the game's teams: TeamIndex, TeamMask, TeamComponent and TeamFilter.
using UnityEngine;

namespace RoR2
{
    /// <summary>
    /// Only two teams exist here, with Player at 0; the game also has Neutral, Lunar and Void, with
    /// Neutral at 0.
    /// </summary>
    public enum TeamIndex : sbyte { None = -1, Player, Monster, Count }

    public struct TeamMask
    {
        public byte a;

        public static TeamMask all => new TeamMask { a = (byte)((1 << (int)TeamIndex.Count) - 1) };
        public bool HasTeam(TeamIndex teamIndex) => teamIndex >= 0 && teamIndex < TeamIndex.Count && (a & (1 << (int)teamIndex)) != 0;
        public void RemoveTeam(TeamIndex teamIndex) { if (teamIndex >= 0) a &= (byte)~(1 << (int)teamIndex); }

        public static TeamMask GetEnemyTeams(TeamIndex teamIndex)
        {
            TeamMask mask = all;
            mask.RemoveTeam(teamIndex);
            return mask;
        }
    }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;

        public static TeamIndex GetObjectTeam(GameObject gameObject)
        {
            TeamComponent t = gameObject ? gameObject.GetComponent<TeamComponent>() : null;
            return t ? t.teamIndex : TeamIndex.None;
        }
    }

    public class TeamFilter : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;
    }
}
