// Stand-in for the game's masters and run: CharacterMaster, the plain AI, Run.FixedTimeStamp, the local user and pause.
using System.Linq;
using RoR2.CharacterAI;
using UnityEngine;

namespace RoR2
{
    /// <summary>
    /// A master spawns its body from a prefab and copies its team onto it, and the AI drives that
    /// body by writing aim, move and skill buttons into its input bank on every fixed step.
    /// </summary>
    public class CharacterMaster : MonoBehaviour
    {
        public GameObject bodyPrefab;
        public TeamIndex teamIndex;
        public GameObject bodyInstanceObject { get; private set; }

        public GameObject GetBodyObject() => bodyInstanceObject;
        public CharacterBody GetBody() => bodyInstanceObject ? bodyInstanceObject.GetComponent<CharacterBody>() : null;

        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            // Spawning here only instantiates the body locally; the game's SpawnBody also spawns
            // it on the network.
            bodyInstanceObject = Instantiate(bodyPrefab, position, rotation);
            bodyInstanceObject.GetComponent<TeamComponent>().teamIndex = teamIndex;
            var body = bodyInstanceObject.GetComponent<CharacterBody>();
            body.masterObject = gameObject;
            return body;
        }
    }

    // Marks the master a player drives.
    public class PlayerCharacterMasterController : MonoBehaviour { }

    public class Run : MonoBehaviour
    {
        public struct FixedTimeStamp
        {
            public readonly float t;
            public FixedTimeStamp(float t) { this.t = t; }
            /// <summary>
            /// Stamps here read Time.time, while the game's FixedTimeStamp counts the run's own
            /// fixed time.
            /// </summary>
            public static FixedTimeStamp now => new FixedTimeStamp(Time.time);
            public static float operator -(FixedTimeStamp a, FixedTimeStamp b) => a.t - b.t;
        }
    }

    public class LocalUser
    {
        public bool isUIFocused;
        public CharacterMaster cachedMaster;

        // It follows the master's current body, as the game's does.
        public CharacterBody cachedBody => cachedMaster ? cachedMaster.GetBody() : null;
    }

    public static class LocalUserManager
    {
        private static LocalUser firstLocalUser;
        public static LocalUser GetFirstLocalUser() => firstLocalUser;
        public static void SetFirstLocalUser(LocalUser user) => firstLocalUser = user;
    }

    public static class PauseManager { public static bool isPaused; }
}

namespace RoR2.CharacterAI
{
    public class AISkillDriver : MonoBehaviour
    {
        public enum MovementType { Stop, ChaseMoveTarget }

        public SkillSlot skillSlot = SkillSlot.None;
        public float minDistance, maxDistance = float.PositiveInfinity;
        public MovementType movementType = MovementType.ChaseMoveTarget;
    }

    // Chases the nearest living enemy body, aims at it and presses the skill of the first driver that fits.
    public class BaseAI : MonoBehaviour
    {
        public CharacterMaster master;
        public AISkillDriver[] skillDrivers;

        private void Awake()
        {
            master = GetComponent<CharacterMaster>();
            skillDrivers = GetComponents<AISkillDriver>();
        }

        private void FixedUpdate()
        {
            var body = master.GetBody();
            if (!body || !body.healthComponent.alive) return;
            var bank = body.inputBank;
            var currentEnemy = FindEnemy(body);
            var toEnemy = currentEnemy ? currentEnemy.corePosition - body.corePosition : Vector3.zero;
            var driver = currentEnemy ? PickDriver(body, toEnemy.magnitude) : null;
            if (currentEnemy) bank.aimDirection = toEnemy;
            toEnemy.y = 0f;
            bank.moveVector = driver && driver.movementType == AISkillDriver.MovementType.ChaseMoveTarget ? toEnemy.normalized : Vector3.zero;
            var slot = driver ? driver.skillSlot : SkillSlot.None;
            bank.skill1.PushState(slot == SkillSlot.Primary);
            bank.skill2.PushState(slot == SkillSlot.Secondary);
            bank.skill3.PushState(slot == SkillSlot.Utility);
            bank.skill4.PushState(slot == SkillSlot.Special);
        }

        // A driver whose skill is not ready is passed over, so the next one in order gets its turn.
        private AISkillDriver PickDriver(CharacterBody body, float distance) => skillDrivers.FirstOrDefault(d =>
            distance >= d.minDistance && distance <= d.maxDistance && (d.skillSlot == SkillSlot.None || (body.skillLocator.GetSkill(d.skillSlot)?.IsReady() ?? false)));

        private static CharacterBody FindEnemy(CharacterBody body)
        {
            var team = TeamComponent.GetObjectTeam(body.gameObject);
            return CharacterBody.readOnlyInstancesList.Where(o => o.healthComponent && o.healthComponent.alive && TeamComponent.GetObjectTeam(o.gameObject) != team)
                .OrderBy(o => (o.corePosition - body.corePosition).sqrMagnitude).FirstOrDefault();
        }
    }
}

// Placeholders, so these namespaces exist for the code that imports them.
namespace RoR2.Networking { public class NetworkManagerSystem { } }
namespace RoR2.Orbs { public class OrbManager { } }
