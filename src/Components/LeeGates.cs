using RoR2;
using SurvivorFramework.Forms;
using SurvivorFramework.Mastery;
using SurvivorFramework.Resources;
using UnityEngine;
using UnityEngine.Networking;

namespace RockLeeMod.Survivors.Lee.Components
{
    // The eight gates as stacking forms: each gate adds damage, speed and attack speed and
    // drains health. Opening costs chakra, gates unlock by total mastery, and gate VIII
    // requires gate VII to have been open for a while.
    public class LeeGates : MonoBehaviour
    {
        /// <summary>
        /// The per-gate arrays below have Count + 1 entries; index 0 is "no gate" and 1..8 are the
        /// gate numbers.
        /// </summary>
        public const int Count = 8;
        public const int GatedModelFrom = 3;
        public static readonly float[] Damage = { 0f, 0.10f, 0.05f, 0.10f, 0.10f, 0.15f, 0.20f, 0.30f, 1.00f };
        public static readonly float[] Speed = { 0f, 0.10f, 0.05f, 0.05f, 0.10f, 0.05f, 0.10f, 0.10f, 0.15f };
        public static readonly float[] AttackSpeed = { 0f, 0.05f, 0.05f, 0.05f, 0.05f, 0.05f, 0.10f, 0.10f, 0.15f };
        public static readonly float[] Drain = { 0f, 0.005f, 0.005f, 0.01f, 0.015f, 0.02f, 0.03f, 0.04f, 0.10f };
        // Chakra spent when a gate opens.
        public static readonly float[] ChakraCost = { 0f, 10f, 10f, 15f, 15f, 20f, 25f, 30f, 40f };
        // Total mastery needed to open each gate.
        public static readonly int[] UnlockAtTotalMastery = { 0, 0, 0, 0, 5, 7, 9, 12, 15 };
        public static float gate8NeedsGate7Seconds = 3f;     // gate VII must have been open this long before gate VIII
        /// <summary>
        /// For example, mastery level 5 gives 1 − 0.06 × 4 = 0.76 of the base drain. Levels 0 and 1
        /// both give the full drain.
        /// </summary>
        public static float masteryDrainCut = 0.06f;         // each mastery level of a gate trims its health drain
        /// <summary>
        /// From level 14, 1 − 0.06 × 13 = 0.22 is raised to 0.25.
        /// </summary>
        public static float drainFloor = 0.25f;              // the drain never falls below this share
        public static string[] GateNames = { "", "Opening", "Healing", "Life", "Pain", "Limit", "View", "Wonder", "Death" };
        public static readonly Color[] GateColors = { Color.white, new Color(0.55f, 0.80f, 1f), new Color(0.60f, 0.85f, 1f), new Color(1f, 0.62f, 0.50f), new Color(1f, 0.50f, 0.40f), new Color(1f, 0.38f, 0.30f), new Color(0.35f, 1f, 0.45f), new Color(0.30f, 0.75f, 1f), new Color(1f, 0.15f, 0.15f) };
        public static float openHold = 0.5f;

        public static BuffDef[] gateBuffs;          // 1..8 — indexed directly
        public static BuffDef tornMuscles;

        // One hidden buff per gate, plus the torn-muscles debuff applied after the gates close.
        public static void InitContent()
        {
            // Slot 0 stays empty so a gate number indexes its buff directly.
            gateBuffs = new BuffDef[Count + 1];
            for (int i = 1; i <= Count; i++)
            {
                gateBuffs[i] = Modules.Content.CreateAndAddBuff("bdLeeGate" + i, null, Color.white, false, false);
                gateBuffs[i].isHidden = true;
            }
            tornMuscles = Modules.Content.CreateAndAddBuff("bdLeeTornMuscles", null, new Color(0.85f, 0.30f, 0.30f), false, true);
            // The icon is borrowed once game content has loaded.
            RoR2Application.onLoad += () =>
            {
                // This runs after content loads, so both buffs are checked before use.
                if (tornMuscles && RoR2Content.Buffs.Slow50) tornMuscles.iconSprite = RoR2Content.Buffs.Slow50.iconSprite;
            };

            // Torn muscles: slower movement and reduced attack speed.
            R2API.RecalculateStatsAPI.GetStatCoefficients += (sender, args) =>
            {
                // The handler runs for every body's stat recalculation, not only Lee's.
                if (sender && tornMuscles && sender.HasBuff(tornMuscles))
                {
                    // Move speed is divided by 1.43, leaving about 70%.
                    args.moveSpeedReductionMultAdd += 0.43f;
                    args.attackSpeedMultAdd -= 0.30f;
                }
            };
        }

        private CharacterBody body;
        private FormController forms;
        private MasteryTracker mastery;
        private ResourcePool chakra;
        /// <summary>
        /// A value below zero means gate VII is not currently open.
        /// </summary>
        private float gate7Since = -1f;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            mastery = GetComponent<MasteryTracker>();
            chakra = GetComponent<ResourcePool>();
            forms = GetComponent<FormController>() ?? gameObject.AddComponent<FormController>();
            forms.mode = FormMode.Stacking;
            forms.lockoutBuff = tornMuscles;
            // Recovery: 2 s plus the peak gate plus 15% of the seconds held, capped at 25 s,
            // and 10 s more after gate VIII. Nothing when no gate was open.
            forms.lockoutDuration = (peak, secs) => peak <= 0 ? 0f : Mathf.Min(25f, 2f + peak + secs * 0.15f) + (peak >= 8 ? 10f : 0f);
            // Gates are appended only while the list holds at most one entry, so running this
            // again does not add them twice.
            if (forms.forms.Count <= 1)
            {
                for (int i = 1; i <= Count; i++)
                {
                    // Each lambda needs its own copy; capturing i would see 9 after the loop and
                    // index past the arrays.
                    int g = i;
                    forms.forms.Add(new FormDef
                    {
                        id = "Gate" + g, displayName = "Gate " + g + " · " + GateNames[g], color = GateColors[g],
                        buff = gateBuffs != null ? gateBuffs[g] : null,
                        damage = () => Damage[g], speed = () => Speed[g], attackSpeed = () => AttackSpeed[g],
                        healthDrainPerSecond = () => Drain[g] * DrainMult(g),
                        // Only the last gate's drain may kill.
                        healthCostCanKill = g == Count,
                    });
                }
            }
            forms.onFormChanged += OnGateChanged;

            // Gates are opened by holding the configured gate key.
            var input = gameObject.GetComponent<StackingFormInput>() ?? gameObject.AddComponent<StackingFormInput>();
            input.keyHeld = () => UiFree() && Input.GetKey(LeeConfig.GateKey.Value.MainKey);
            input.isUnlocked = CanOpen;
            input.openHoldSeconds = openHold;
            // CanOpen has already checked affordability before a request is raised.
            input.onRequested += g => { if (chakra) chakra.TrySpend(ChakraCost[g]); };
        }

        private void Start()
        {
            // The no-gate form is given level 1 so mastery can track time spent with the gates
            // closed.
            if (mastery && !mastery.IsUnlocked(LeeGateTechnique.None)) mastery.Unlock(LeeGateTechnique.None, 1);
            ApplyModel(forms ? forms.ActiveForm : LeeGateTechnique.None);
        }

        // Each gate's drain is scaled down by its own mastery level.
        private float DrainMult(int g) => Mathf.Max(drainFloor, 1f - masteryDrainCut * ((mastery ? Mathf.Max(1, mastery.GetLevel(g)) : 1) - 1));

        private bool CanOpen(int g)
        {
            if (g < 1 || g > Count) return false;
            if (chakra && !chakra.CanAfford(ChakraCost[g])) return false;
            // Gate VIII needs gate VII to be open now and to have been open at least 3 s.
            if (g == 8) { if (gate7Since < 0f || Time.time - gate7Since < gate8NeedsGate7Seconds) return false; }
            if (LeeConfig.UnlockAllGates.Value) return true;
            // Without a tracker, total mastery counts as 1. Gates I–III (threshold 0) are then
            // open to use, and gate IV needs 5.
            return (mastery ? mastery.totalMastery : 1) >= UnlockAtTotalMastery[g];
        }

        private void OnGateChanged(int from, int to)
        {
            ApplyModel(to);
            LeeTechFx.AuraFor(GetComponent<SurvivorFramework.Ninja.NinjaChakraAura>(), to);
            (GetComponent<LeeGateSteam>() ?? gameObject.AddComponent<LeeGateSteam>()).SetGate(to);
            // Only the authority's copy writes mastery.
            if (body && body.hasEffectiveAuthority && mastery)
            {
                if (to > 0 && !mastery.IsUnlocked(to)) mastery.Unlock(to, 1);
                mastery.SetActiveForm(to);
            }
            // Entering VII starts the timer, moving to VIII keeps it, and any other gate clears
            // it. Returning to VII from VIII restarts the count.
            gate7Since = to == 7 ? Time.time : to == 8 ? gate7Since : -1f;
        }

        private void Update()
        {
            // The name is reapplied every frame.
            if (chakra) chakra.displayName = "Chakra";
        }

        // Base parts and gated parts sit under the model's child locator; the active gate
        // decides which set shows.
        private static readonly string[] BaseLook = { "LeeBody", "LeeFace", "LeeHair", "LeeEyeL", "LeeEyeR" };
        private static readonly string[] GateLook = { "LeeGateBody", "LeeGateFace", "LeeGateHair", "LeeGateEyeL", "LeeGateEyeR" };

        private void ApplyModel(int gate)
        {
            var ml = GetComponent<ModelLocator>();
            var loc = ml && ml.modelTransform ? ml.modelTransform.GetComponent<ChildLocator>() : null;
            if (!loc) return;
            // The gated look starts at gate III.
            bool gated = gate >= GatedModelFrom;
            foreach (var n in BaseLook) { var t = loc.FindChild(n); if (t) t.gameObject.SetActive(!gated); }
            foreach (var n in GateLook) { var t = loc.FindChild(n); if (t) t.gameObject.SetActive(gated); }
        }

        // Ignore the key while a menu has focus, another body is controlled, or the game is paused.
        private bool UiFree()
        {
            var u = LocalUserManager.GetFirstLocalUser();
            // A local user with no cached body yet is not blocked.
            if (u == null || u.isUIFocused || (u.cachedBody && u.cachedBody != body)) return false;
            return !PauseManager.isPaused;
        }
    }
}
