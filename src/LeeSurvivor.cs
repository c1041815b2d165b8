/*
 * Defines Rock Lee as a playable survivor by building stats, renderer materials, entity state
 * machines, skills, a skin and an AI master onto prefabs from the rockleebundle asset bundle.
 * InitializeCharacter drives every step, and its order matters because later steps read or
 * overwrite what earlier ones built. AddNinjaMechanics runs last: it replaces the Body machine's
 * initial state and attaches the framework and Lee components to the finished prefab. Effects and
 * materials sit in static fields, so skill states can reach them without a survivor instance. The
 * gate technique slot is built as one skill def per key, but only the first def enters the skill
 * family.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RockLeeMod.Modules.Characters;
using UnityEngine;
using RoR2;
using RoR2.CharacterAI;
using RoR2.Skills;
using RockLeeMod.Modules;
using UnityEngine.AddressableAssets;

namespace RockLeeMod.Survivors.Lee
{
    public class LeeSurvivor : SurvivorBase<LeeSurvivor>
    {
        /// <summary>
        /// Every language token for this survivor is built by appending to this prefix, for example
        /// LEE_PREFIX + "PRIMARY_NAME".
        /// </summary>
        public const string LEE_PREFIX = "BRILEREL_ROCKLEE_";

        public override string assetBundleName => "rockleebundle";

        public override string bodyName => "RockLeeBody";

        public override string masterName => "RockLeeMonsterMaster";

        public override string modelPrefabName => "mdlRockLee";

        public override string displayPrefabName => "RockLeeDisplay";

        public override string survivorTokenPrefix => LEE_PREFIX;

        /// <summary>
        /// A new BodyInfo is built on each read. The portrait falls back to texHenryIcon when
        /// texRockLeePortrait is not in the bundle. Move speed comes from config, so LeeConfig has
        /// to be initialised before this is read. autoCalculateLevelStats is false, so the growth
        /// values here are used as given and not derived from the base values.
        /// </summary>
        public override BodyInfo bodyInfo => new BodyInfo
        {
            bodyName = bodyName,
            bodyNameToken = LEE_PREFIX + "NAME",
            subtitleNameToken = LEE_PREFIX + "SUBTITLE",

            characterPortrait = assetBundle.LoadAsset<Texture>("texRockLeePortrait") ?? assetBundle.LoadAsset<Texture>("texHenryIcon"),
            bodyColor = new Color(0.25f, 0.55f, 0.30f),
            sortPosition = 101f,

            crosshair = Asset.LoadCrosshair("Standard"),
            podPrefab = null,

            maxHealth = 120f,
            healthGrowth = 36f,
            healthRegen = 1.5f,
            regenGrowth = 0.3f,

            damage = 12f,
            damageGrowth = 2.4f,

            moveSpeed = LeeConfig.MoveSpeed.Value,
            armor = 10f,

            autoCalculateLevelStats = false,
            jumpCount = 2
        };

        /// <summary>
        /// The six base parts share matLeeBody, the two eyes use matLeeEye, and the gate-form parts
        /// and eyes get their own gate materials. Each get rebuilds the list and reloads every
        /// material from the bundle.
        /// </summary>
        public override CustomRendererInfo[] customRendererInfos
        {
            get
            {
                var infos = new List<CustomRendererInfo>();
                foreach (var part in BaseParts)
                    infos.Add(new CustomRendererInfo { childName = part, material = Materials.LoadMaterial(assetBundle, "matLeeBody") });
                infos.Add(new CustomRendererInfo { childName = "LeeEyeL", material = Materials.LoadMaterial(assetBundle, "matLeeEye") });
                infos.Add(new CustomRendererInfo { childName = "LeeEyeR", material = Materials.LoadMaterial(assetBundle, "matLeeEye") });
                foreach (var part in GateParts)
                    infos.Add(new CustomRendererInfo { childName = part, material = Materials.LoadMaterial(assetBundle, "matLeeGateBody") });
                infos.Add(new CustomRendererInfo { childName = "LeeGateEyeL", material = Materials.LoadMaterial(assetBundle, "matLeeGateEye") });
                infos.Add(new CustomRendererInfo { childName = "LeeGateEyeR", material = Materials.LoadMaterial(assetBundle, "matLeeGateEye") });
                return infos.ToArray();
            }
        }

        /// <summary>
        /// Null means no unlockable is attached to the survivor.
        /// </summary>
        public override UnlockableDef characterUnlockableDef => null;

        public override ItemDisplaysBase itemDisplays => new LeeItemDisplays();

        /// <summary>
        /// These have protected setters. The methods below read the bundle and these prefabs and
        /// expect them to be assigned by the time each step runs.
        /// </summary>
        public override AssetBundle assetBundle { get; protected set; }

        public override GameObject bodyPrefab { get; protected set; }

        public override CharacterBody prefabCharacterBody { get; protected set;  }
        public override GameObject characterModelObject { get; protected set; }
        public override CharacterModel prefabCharacterModel { get; protected set; }
        public override GameObject displayPrefab { get; protected set; }

        // Per-type shared cast effects, loaded from the rock lee asset bundle.
        public static GameObject SpawnSmoke;
        public static GameObject SpeedLines;
        /// <summary>
        /// Every AddNinjaMechanics call reloads these three materials from the bundle. The two
        /// effect prefabs above are built only while they are still unset.
        /// </summary>
        public static Material GlowMaterial;
        public static Material AuraFlameMaterial;
        public static Material AuraBodyMaterial;

        /// <summary>
        /// Each of these child names gets matLeeBody in customRendererInfos.
        /// </summary>
        private static readonly string[] BaseParts =
        {
            "LeeBody", "LeeFace", "LeeHair", "LeeTeethUpper", "LeeTeethLower", "LeeTongue"
        };

        /// <summary>
        /// These names begin with LeeGate, and InitializeSkins deactivates every renderer whose
        /// name has that prefix, so the gate form starts hidden.
        /// </summary>
        private static readonly string[] GateParts =
        {
            "LeeGateBody", "LeeGateFace", "LeeGateHair"
        };

        /// <summary>
        /// LeeConfig.Init comes first because bodyInfo reads LeeConfig.MoveSpeed.Value. The state
        /// machines must exist before the skills, which name the Body and Weapon machines.
        /// AddNinjaMechanics must follow InitializeEntityStateMachines, because that method clears
        /// the machines and recreates Body with SpawnTeleporterState as its initial state.
        /// </summary>
        public override void InitializeCharacter()
        {
            LeeConfig.Init();
            base.InitializeCharacter();
            LeeStates.Init();
            Components.LeeGates.InitContent();
            LeeTokens.Init();

            InitializeEntityStateMachines();
            InitializeSkills();
            InitializeSkins();
            InitializeCharacterMaster();
            Prefabs.SetupHitBoxGroup(characterModelObject, "MeleeGroup", "MeleeHitbox");

            AddNinjaMechanics();
        }

        private void AddNinjaMechanics()
        {
            prefabCharacterBody.bodyFlags |= CharacterBody.BodyFlags.SprintAnyDirection;

            GlowMaterial = assetBundle.LoadAsset<Material>("matLeeGlow");
            AuraFlameMaterial = assetBundle.LoadAsset<Material>("matLeeAuraFlame");
            AuraBodyMaterial = assetBundle.LoadAsset<Material>("matLeeAuraBody");

            // The smoke is built only while unset, so a repeated call does not rebuild it or
            // register a second effect def. If Build returns nothing, no def is added and a
            // warning about matLeeFxDot is logged.
            if (!SpawnSmoke)
            {
                SpawnSmoke = SurvivorFramework.Ninja.NinjaSmoke.Build(assetBundle.LoadAsset<Material>("matLeeFxDot"), "RockLeeSmokePuff");
                if (SpawnSmoke) Content.CreateAndAddEffectDef(SpawnSmoke);
                else Log.Warning("matLeeFxDot missing: no spawn smoke");
            }
            // This uses the same guard as the smoke and also builds from matLeeFxDot. A failed
            // build is skipped without a warning.
            if (!SpeedLines)
            {
                SpeedLines = SurvivorFramework.Ninja.NinjaSpeedLines.Build(assetBundle.LoadAsset<Material>("matLeeFxDot"), "RockLeeSpeedLines", 0.5f, "Play_commando_shift");
                if (SpeedLines) Content.CreateAndAddEffectDef(SpeedLines);
            }

            // Every machine named Body now starts in NinjaSpawnSmoke instead of
            // SpawnTeleporterState, and the body's preferred initial state is set to match.
            var spawnState = new EntityStates.SerializableEntityStateType(typeof(SurvivorFramework.Ninja.NinjaSpawnSmoke));
            foreach (var machine in bodyPrefab.GetComponents<EntityStateMachine>())
                if (machine.customName == "Body")
                    machine.initialStateType = spawnState;
            prefabCharacterBody.preferredInitialStateType = spawnState;

            // The death state is replaced only when the prefab has a CharacterDeathBehavior;
            // otherwise nothing changes here.
            var deathBehavior = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            if (deathBehavior)
                deathBehavior.deathState = new EntityStates.SerializableEntityStateType(typeof(SkillStates.LeeDeath));

            // Config is read once while the prefab is built, so the flag reflects the value at
            // setup time.
            if (LeeConfig.NoFallDamage.Value)
                prefabCharacterBody.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;

            // Each body spawned from the prefab carries these components. The two InstallHooks
            // calls below are static and separate from the prefab.
            bodyPrefab.AddComponent<SurvivorFramework.Movement.SurfaceWalker>();
            bodyPrefab.AddComponent<SurvivorFramework.Resources.ResourcePool>();
            bodyPrefab.AddComponent<SurvivorFramework.Mastery.MasteryTracker>();
            bodyPrefab.AddComponent<Components.LeeNinja>();
            bodyPrefab.AddComponent<SurvivorFramework.Forms.FormController>();
            bodyPrefab.AddComponent<Components.LeeGates>();
            bodyPrefab.AddComponent<Components.LeeGateTechnique>();
            Components.LeeTechniqueIcon.InstallHooks();
            Components.LeeGuard.InstallHooks();
        }

        /// <summary>
        /// This clears any machines on the prefab and adds three: Body, with NinjaMain as its main
        /// state, plus Weapon and Weapon2. Skill defs pick their machine by these names: primary
        /// and secondary use Weapon, while utility, special and the technique use Body.
        /// </summary>
        public override void InitializeEntityStateMachines()
        {
            Prefabs.ClearEntityStateMachines(bodyPrefab);
            Prefabs.AddMainEntityStateMachine(bodyPrefab, "Body", typeof(SurvivorFramework.Ninja.NinjaMain), typeof(EntityStates.SpawnTeleporterState));
            Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon");
            Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon2");
        }

        /// <summary>
        /// If the named sprite is missing from the bundle, the fallback sprite is loaded instead;
        /// if both are missing, the result is null.
        /// </summary>
        private Sprite Icon(string name, string fallback = "texPrimaryIcon")
        {
            return assetBundle.LoadAsset<Sprite>(name) ?? assetBundle.LoadAsset<Sprite>(fallback);
        }

        /// <summary>
        /// Each standard slot follows the same pattern: create the GenericSkill with its family,
        /// build the def, then add the def to that slot.
        /// </summary>
        public override void InitializeSkills()
        {
            Skills.ClearGenericSkills(bodyPrefab);
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Primary);
            var comboSkillDef = Skills.CreateSkillDef<LeeComboSkillDef>(new SkillDefInfo
                (
                    "LeeStrongFist",
                    LEE_PREFIX + "PRIMARY_NAME",
                    LEE_PREFIX + "PRIMARY_DESCRIPTION",
                    Icon("texLeePrimaryIcon", "texPrimaryIcon"),
                    new EntityStates.SerializableEntityStateType(typeof(SkillStates.LeeCombo)),
                    "Weapon",
                    true
                ));
            comboSkillDef.stepCount = 4;
            comboSkillDef.stepGraceDuration = 0.6f;
            Skills.AddPrimarySkills(bodyPrefab, comboSkillDef);

            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Secondary);
            var hurricaneSkillDef = Skills.CreateSkillDef(new SkillDefInfo
                {
                    skillName = "LeeLeafHurricane",
                    skillNameToken = LEE_PREFIX + "SECONDARY_NAME",
                    skillDescriptionToken = LEE_PREFIX + "SECONDARY_DESCRIPTION",
                    skillIcon = Icon("texLeeSecondaryIcon", "texPrimaryIcon"),
                    activationState = new EntityStates.SerializableEntityStateType(typeof(SkillStates.LeeHurricane)),
                    activationStateMachineName = "Weapon",
                    interruptPriority = EntityStates.InterruptPriority.Skill,
                    baseRechargeInterval = 4f,
                    isCombatSkill = true,
                    mustKeyPress = false
                });
            Skills.AddSecondarySkills(bodyPrefab, hurricaneSkillDef);

            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Utility);
            // The utility slot offers two variants, this targeted leaf skill with a six-second
            // cooldown and the flip dodge below.
            var leafSkillDef = Skills.CreateSkillDef<LeeTargetedSkillDef>(new SkillDefInfo
                {
                    skillName = "LeeDancingLeaf",
                    skillNameToken = LEE_PREFIX + "UTILITY_NAME",
                    skillDescriptionToken = LEE_PREFIX + "UTILITY_DESCRIPTION",
                    skillIcon = Icon("texLeeUtilityIcon", "texPrimaryIcon"),
                    activationState = new EntityStates.SerializableEntityStateType(typeof(SkillStates.LeeDancingLeaf)),
                    activationStateMachineName = "Body",
                    interruptPriority = EntityStates.InterruptPriority.PrioritySkill,
                    baseRechargeInterval = 6f,
                    isCombatSkill = true,
                    mustKeyPress = true
                });

            // The dodge has a single stock and a recharge interval of zero, and carries a
            // resourceCost of 20 on ResourceSkillDef. Sprinting neither cancels it nor is
            // cancelled by it.
            var dodgeSkillDef = Skills.CreateSkillDef<SurvivorFramework.Skills.ResourceSkillDef>(new SkillDefInfo
                {
                    skillName = "LeeFlipDodge",
                    skillNameToken = LEE_PREFIX + "UTILITY_DODGE_NAME",
                    skillDescriptionToken = LEE_PREFIX + "UTILITY_DODGE_DESCRIPTION",
                    skillIcon = Icon("texLeeDodgeIcon", "texPrimaryIcon"),
                    activationState = new EntityStates.SerializableEntityStateType(typeof(SkillStates.LeeDodge)),
                    activationStateMachineName = "Body",
                    interruptPriority = EntityStates.InterruptPriority.PrioritySkill,
                    baseRechargeInterval = 0f,
                    baseMaxStock = 1,
                    rechargeStock = 1,
                    requiredStock = 1,
                    stockToConsume = 1,
                    mustKeyPress = true,
                    isCombatSkill = false,
                    canceledFromSprinting = false,
                    cancelSprintingOnActivation = false
                });
            dodgeSkillDef.resourceCost = 20f;
            // Both utility defs share one family, with the leaf listed first.
            Skills.AddUtilitySkills(bodyPrefab, leafSkillDef, dodgeSkillDef);

            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Special);
            var dynamicSkillDef = Skills.CreateSkillDef(new SkillDefInfo
                {
                    skillName = "LeeDynamicEntry",
                    skillNameToken = LEE_PREFIX + "SPECIAL_NAME",
                    skillDescriptionToken = LEE_PREFIX + "SPECIAL_DESCRIPTION",
                    skillIcon = Icon("texLeeSpecialIcon", "texPrimaryIcon"),
                    activationState = new EntityStates.SerializableEntityStateType(typeof(SkillStates.LeeDynamicEntry)),
                    activationStateMachineName = "Body",
                    interruptPriority = EntityStates.InterruptPriority.PrioritySkill,
                    baseRechargeInterval = 6f,
                    isCombatSkill = true,
                    mustKeyPress = true
                });
            Skills.AddSpecialSkills(bodyPrefab, dynamicSkillDef);

            AddTechniqueSkill();

            var skillLocator = bodyPrefab.GetComponent<SkillLocator>();
            // The passive is set only when the prefab has a SkillLocator. It uses the same icon as
            // the first technique def.
            if (skillLocator)
            {
                skillLocator.passiveSkill = new SkillLocator.PassiveSkill
                {
                    enabled = true,
                    skillNameToken = LEE_PREFIX + "PASSIVE_NAME",
                    skillDescriptionToken = LEE_PREFIX + "PASSIVE_DESCRIPTION",
                    icon = Icon("texLeePassiveIcon", "texPrimaryIcon"),
                };
            }
        }

        /// <summary>
        /// One def is built per LeeGateTechnique key, and its cooldown is read from
        /// LeeGateTechnique.Cooldown at the same index. Cooldown therefore needs at least as many
        /// entries as Keys. Only defs[0] goes into the family; the full array is handed to
        /// LeeGateTechnique.SkillDefs.
        /// </summary>
        private void AddTechniqueSkill()
        {
            var generic = Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, Components.LeeGateTechnique.SkillName, true);
            var keys = Components.LeeGateTechnique.Keys;
            var defs = new SkillDef[keys.Length];
            // The icon is picked by key index, and Mathf.Min clamps that index. With eight keys,
            // the seventh and eighth both get texLeeNightGuyIcon at index 5. A missing sprite
            // falls back to texSpecialIcon.
            var icons = new[] { "texLeePassiveIcon", "texLeeFrontLotusIcon", "texLeeReverseLotusIcon", "texLeePeacockIcon", "texLeeTigerIcon", "texLeeNightGuyIcon" };
            for (var i = 0; i < keys.Length; i++)
            {
                // Tokens follow the key, so a key K gives BRILEREL_ROCKLEE_TECH_K_NAME. Assigning
                // the def does not refill its stock, and stock never goes past one.
                defs[i] = Skills.CreateSkillDef(new SkillDefInfo
                {
                    skillName = "LeeGateTechnique" + keys[i],
                    skillNameToken = LEE_PREFIX + "TECH_" + keys[i] + "_NAME",
                    skillDescriptionToken = LEE_PREFIX + "TECH_" + keys[i] + "_DESCRIPTION",
                    skillIcon = Icon(icons[Mathf.Min(i, icons.Length - 1)], "texSpecialIcon"),
                    activationStateMachineName = "Body",
                    baseRechargeInterval = Components.LeeGateTechnique.Cooldown[i],
                    baseMaxStock = 1,
                    rechargeStock = 1,
                    requiredStock = 1,
                    stockToConsume = 1,
                    fullRestockOnAssign = false,
                    dontAllowPastMaxStocks = true,
                    mustKeyPress = true,
                    isCombatSkill = true,
                    canceledFromSprinting = false,
                    cancelSprintingOnActivation = false
                });
                // Only the first def, the one placed in the family, hides its cooldown.
                if (i == 0) defs[i].hideCooldown = true;
            }
            Skills.AddSkillsToFamily(generic.skillFamily, defs[0]);
            Components.LeeGateTechnique.SkillDefs = defs;
        }

        /// <summary>
        /// This builds the only skin. Its activation list covers each base renderer that has a
        /// renderer attached. It enables all of them except objects whose name begins with LeeGate,
        /// so the gate-form meshes start inactive.
        /// </summary>
        public override void InitializeSkins()
        {
            ModelSkinController skinController = prefabCharacterModel.gameObject.AddComponent<ModelSkinController>();
            CharacterModel.RendererInfo[] rendererInfos = prefabCharacterModel.baseRendererInfos;

            var activations = new List<SkinDefParams.GameObjectActivation>();
            foreach (var info in rendererInfos)
            {
                if (!info.renderer) continue;
                activations.Add(new SkinDefParams.GameObjectActivation
                {
                    gameObject = info.renderer.gameObject,
                    shouldActivate = !info.renderer.name.StartsWith("LeeGate")
                });
            }

            SkinDef defaultSkin = Skins.CreateSkinDef("LEE_DEFAULT_SKIN",
                Icon("texLeeSkinIcon", "texMainSkin"),
                rendererInfos,
                prefabCharacterModel.gameObject);
            // The list built above replaces the activations that CreateSkinDef assigned.
            defaultSkin.skinDefParams.gameObjectActivations = activations.ToArray();

            skinController.skins = new SkinDef[1] { defaultSkin };
        }

        /// <summary>
        /// The AI master is a clone of the Merc doppelganger master, saved under masterName.
        /// </summary>
        public override void InitializeCharacterMaster()
        {
            Prefabs.CloneDopplegangerMaster(bodyPrefab, masterName, "Merc");
        }
    }
}
