/*
 * Each frame on the controlling client, this maps the active form from FormController to a
 * technique tier and mirrors that tier's icon and cooldown onto the GenericSkill named
 * "GateTechnique". When the configured key is pressed, it starts that tier's entity state on the
 * "Body" state machine. While a launched ILeeTechnique state runs, every cooldown is frozen, and
 * the tier's cooldown restarts only once the machine leaves that state. Chakra is checked before
 * the state is built and spent just before it is set.
 */
using EntityStates;
using RockLeeMod.Survivors.Lee.Components;
using RockLeeMod.Survivors.Lee.SkillStates;
using RoR2;
using RoR2.Skills;
using SurvivorFramework.Forms;
using SurvivorFramework.Ninja;
using SurvivorFramework.Resources;
using System.Linq;
using UnityEngine;

namespace RockLeeMod.Survivors.Lee.Components
{
    // One technique slot whose technique depends on the open gate: the lotus moves for the
    // early gates, then peacock, tiger and night moth. Each tier has its own chakra cost and
    // cooldown, and the skill icon shows the current tier and its cooldown.
    public class LeeGateTechnique : MonoBehaviour
    {
        public const string SkillName = "GateTechnique";
        /// <summary>
        /// These constants double as indexes into Keys, Cost, Cooldown, SkillDefs and the per-tier
        /// cooldown array, so their order must match.
        /// </summary>
        public const int None = 0, FrontLotus = 1, ReverseLotus = 2, Peacock = 3, Tiger = 4, NightMoth = 5;
        public static readonly string[] Keys = { "NONE", "FRONTLOTUS", "REVERSELOTUS", "PEACOCK", "TIGER", "NIGHTMOTH" };
        public static readonly float[] Cost = { 0f, 20f, 30f, 35f, 45f, 0f };
        public static readonly float[] Cooldown = { 0f, 8f, 12f, 10f, 14f, 1f };
        public static float lotusRange = 25f;
        public static float lotusAngle = 25f;

        public static SkillDef[] SkillDefs;            // 0..5

        private CharacterBody body;
        private FormController forms;
        private ResourcePool chakra;
        private EntityStateMachine bodyMachine;
        private GenericSkill skill;
        /// <summary>
        /// Seconds left per tier. Index 0 is never counted down because the loop in Update starts
        /// at 1.
        /// </summary>
        private readonly float[] cooldown = new float[6];
        private bool active;
        private int activeTier;
        private int shownTier = -1;                    // the def currently on the slot; -1 = none yet

        /// <summary>
        /// For example, gates 1–2 give FrontLotus, 3–5 ReverseLotus, 6 Peacock, 7 Tiger, and 8 or
        /// above NightMoth. Zero or negative gives None.
        /// </summary>
        public static int TierFor(int gate) => gate <= 0 ? None : gate <= 2 ? FrontLotus : gate <= 5 ? ReverseLotus
            : gate == 6 ? Peacock : gate == 7 ? Tiger : NightMoth;

        public GenericSkill Skill => skill;
        /// <summary>
        /// Without a FormController, this is always None.
        /// </summary>
        public int Tier => TierFor(forms ? forms.ActiveForm : None);

        private void Start()
        {
            body = GetComponent<CharacterBody>();
            forms = GetComponent<FormController>();
            chakra = GetComponent<ResourcePool>();
            bodyMachine = EntityStateMachine.FindByCustomName(gameObject, "Body");
            // Stays null when no slot has this name, and DriveSkill then does nothing.
            skill = GetComponents<GenericSkill>().FirstOrDefault(g => g.skillName == SkillName);
        }

        // Ignore the key while a menu has focus, another body is controlled, or the game is paused.
        private bool KeyDown()
        {
            var u = LocalUserManager.GetFirstLocalUser();
            if (u == null || u.isUIFocused || (u.cachedBody && u.cachedBody != body) || PauseManager.isPaused) return false;
            return Input.GetKeyDown(LeeConfig.TechniqueKey.Value.MainKey);
        }

        // The skill icon shows the current tier's technique and its cooldown.
        private void DriveSkill()
        {
            if (!skill || SkillDefs == null) return;
            int t = Tier;
            // The def is swapped only when the tier changes, and only if that tier has a def.
            if (t != shownTier && SkillDefs[t])
            {
                shownTier = t;
                skill.SetBaseSkill(SkillDefs[t]);
            }
            if (t <= None) { skill.stock = 1; return; }
            // The floor of 0.01 avoids a zero-length cooldown. For example, with FrontLotus (8 s)
            // and 3 s left, stock is 0 and rechargeStopwatch is 8 − 3 = 5. While a move is active,
            // rem equals cd, so the stopwatch shows 0.
            float cd = Mathf.Max(0.01f, Cooldown[t]);
            float rem = active ? cd : cooldown[t];
            bool ready = !active && rem <= 0f;
            skill.stock = ready ? 1 : 0;
            skill.rechargeStopwatch = ready ? 0f : Mathf.Clamp(cd - rem, 0f, cd);
        }

        private void Update()
        {
            if (!body || !body.hasEffectiveAuthority || !body.isPlayerControlled) return;
            DriveSkill();
            if (active)
            {
                // Once the body machine has left the technique state, the cooldown starts counting
                // from the end of the move rather than from the key press.
                if (!bodyMachine || !(bodyMachine.state is ILeeTechnique)) { active = false; cooldown[activeTier] = Cooldown[activeTier]; }
                return;
            }
            for (int i = 1; i < cooldown.Length; i++) cooldown[i] = Mathf.Max(0f, cooldown[i] - Time.deltaTime);
            if (!KeyDown()) return;
            int tier = Tier;
            // A tier still cooling down, or a body state that cannot be interrupted at skill
            // priority, ignores the press silently.
            if (tier <= None || cooldown[tier] > 0f || !bodyMachine || !bodyMachine.CanInterruptState(InterruptPriority.PrioritySkill)) return;
            if (!body.healthComponent || !body.healthComponent.alive) return;
            // With no ResourcePool the cost is skipped entirely.
            if (chakra && !chakra.CanAfford(Cost[tier])) { Deny(); return; }

            EntityState next;
            switch (tier)
            {
                case FrontLotus: case ReverseLotus:
                    var target = FindTarget();
                    // A lotus with no target plays the deny sound and spends no chakra.
                    if (!target) { Deny(); return; }
                    next = tier == FrontLotus ? new LeeFrontLotus { target = target } : new LeeReverseLotus { target = target };
                    break;
                case Peacock: next = new LeeMorningPeacock(); break;
                case Tiger: next = new LeeDaytimeTiger(); break;
                default: next = new LeeNightMoth(); break;
            }
            // Chakra is spent only after every check has passed and the state is built.
            if (chakra) chakra.TrySpend(Cost[tier]);
            bodyMachine.SetInterruptState(next, InterruptPriority.PrioritySkill);
            active = true;
            activeTier = tier;
        }

        private void Deny() => Util.PlaySound("Play_UI_insufficient_funds", gameObject);

        // The lotus target: the enemy nearest the aim within range and cone.
        private HurtBox FindTarget()
        {
            // Without an input bank, it aims from the body's core along the transform's forward.
            var aim = body.inputBank ? body.inputBank.GetAimRay() : new Ray(body.corePosition, transform.forward);
            var search = new BullseyeSearch
            {
                teamMaskFilter = TeamMask.GetEnemyTeams(body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.Player),
                filterByLoS = true, searchOrigin = aim.origin, searchDirection = aim.direction, sortMode = BullseyeSearch.SortMode.DistanceAndAngle,
                maxDistanceFilter = lotusRange, maxAngleFilter = lotusAngle,
            };
            search.RefreshCandidates();
            // This removes Lee's own body from the candidates.
            search.FilterOutGameObject(gameObject);
            // Returns the best by distance and angle, or null when nothing is within 25 units, 25
            // degrees and line of sight.
            return search.GetResults().FirstOrDefault();
        }
    }
}
