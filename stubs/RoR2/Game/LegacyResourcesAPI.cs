// Stand-in for the game's resource loading: the template prefabs the mod clones, built in code.
using System;
using System.Collections.Generic;
using EntityStates;
using RoR2.CharacterAI;
using UnityEngine;
using Object = UnityEngine.Object;

namespace RoR2
{
    /// <summary>
    /// Load caches each path's result. On the first request it builds body, master, crosshair and
    /// effect templates under the inactive prefab root, and any other path is cached as null.
    /// </summary>
    public static class LegacyResourcesAPI
    {
        private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        // Each path is built once; a path the game does not have gives null.
        public static T Load<T>(string path) where T : Object
        {
            if (!loaded.TryGetValue(path, out var asset)) loaded[path] = asset = Build(path);
            return asset as T;
        }

        private static Object Build(string path)
        {
            var name = path.Substring(path.LastIndexOf('/') + 1);
            switch (path)
            {
                case "Prefabs/CharacterBodies/CommandoBody":
                    // Only these few paths are built here, while the game's Load returns real
                    // assets, with their full component sets, for far more paths.
                    return Body(name, 110f, 7f, TeamIndex.Player, typeof(SpawnTeleporterState));
                case "Prefabs/CharacterBodies/LemurianBody":
                    return Body(name, 480f, 11f, TeamIndex.Monster, typeof(GenericCharacterMain));
                case "Prefabs/CharacterMasters/MercMonsterMaster":
                    return MercMaster(name);
            }
            if (path.StartsWith("Prefabs/Crosshair/")) return Prefab(name);
            if (!path.StartsWith("Prefabs/Effects/")) return null;
            var effect = Prefab(name);
            effect.AddComponent<EffectComponent>();
            return effect;
        }

        // Made under the inactive prefab root before any component is added, so nothing of it runs.
        private static GameObject Prefab(string name, Transform parent = null)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent ? parent : Engine.PrefabRoot, false);
            return go;
        }

        // A body centred on its capsule, with its model at the feet and one hurt box around it.
        private static GameObject Body(string name, float maxHealth, float moveSpeed, TeamIndex team, Type initialState)
        {
            var go = Prefab(name);
            Capsule(go, 0f);
            go.AddComponent<Rigidbody>();
            var body = go.AddComponent<CharacterBody>();
            body.baseMaxHealth = maxHealth;
            body.baseMoveSpeed = moveSpeed;
            var health = go.AddComponent<HealthComponent>();
            go.AddComponent<CharacterMotor>();
            go.AddComponent<CharacterDirection>();
            go.AddComponent<InputBankTest>();
            go.AddComponent<TeamComponent>().teamIndex = team;
            go.AddComponent<SkillLocator>();

            var modelBase = Prefab("ModelBase", go.transform);
            modelBase.transform.localPosition = new Vector3(0f, -0.9f, 0f);
            var model = Prefab("mdl" + name.Replace("Body", ""), modelBase.transform);
            model.AddComponent<Animator>().layerNames = new[] { "Body" };
            var hurtObject = Prefab("MainHurtbox", model.transform);
            hurtObject.layer = LayerIndex.entityPrecise.intVal;
            Capsule(hurtObject, 0.9f);
            var hurtBox = hurtObject.AddComponent<HurtBox>();
            hurtBox.healthComponent = health;
            model.AddComponent<HurtBoxGroup>().mainHurtBox = hurtBox;
            var modelLocator = go.AddComponent<ModelLocator>();
            modelLocator.modelBaseTransform = modelBase.transform;
            modelLocator.modelTransform = model.transform;

            var bodyMachine = Machine(go, "Body", initialState, typeof(GenericCharacterMain));
            var weaponMachine = Machine(go, "Weapon", typeof(Idle), typeof(Idle));
            go.AddComponent<NetworkStateMachine>().stateMachines = new[] { bodyMachine, weaponMachine };
            var death = go.AddComponent<CharacterDeathBehavior>();
            death.deathStateMachine = bodyMachine;
            death.deathState = new SerializableEntityStateType(typeof(GenericCharacterDeath));
            go.AddComponent<SetStateOnHurt>().targetStateMachine = bodyMachine;
            return go;
        }

        private static void Capsule(GameObject go, float centerY)
        {
            var capsule = go.AddComponent<CapsuleCollider>();
            capsule.center = new Vector3(0f, centerY, 0f);
            capsule.radius = 0.5f;
            capsule.height = 1.8f;
        }

        private static EntityStateMachine Machine(GameObject go, string customName, Type initialState, Type mainState)
        {
            var machine = go.AddComponent<EntityStateMachine>();
            machine.customName = customName;
            machine.initialStateType = new SerializableEntityStateType(initialState);
            machine.mainStateType = new SerializableEntityStateType(mainState);
            return machine;
        }

        // Drivers in the order the AI tries them: the spin up close, the slash, the leap from afar, the dash, then a plain chase.
        private static GameObject MercMaster(string name)
        {
            var go = Prefab(name);
            go.AddComponent<CharacterMaster>().teamIndex = TeamIndex.Monster;
            go.AddComponent<BaseAI>();
            Driver(go, SkillSlot.Secondary, 0f, 6f, AISkillDriver.MovementType.Stop);
            Driver(go, SkillSlot.Primary, 0f, 4f, AISkillDriver.MovementType.Stop);
            Driver(go, SkillSlot.Special, 8f, 30f, AISkillDriver.MovementType.ChaseMoveTarget);
            Driver(go, SkillSlot.Utility, 0f, 25f, AISkillDriver.MovementType.ChaseMoveTarget);
            Driver(go, SkillSlot.None, 0f, float.PositiveInfinity, AISkillDriver.MovementType.ChaseMoveTarget);
            return go;
        }

        private static void Driver(GameObject go, SkillSlot slot, float min, float max, AISkillDriver.MovementType movement)
        {
            var driver = go.AddComponent<AISkillDriver>();
            driver.skillSlot = slot;
            driver.minDistance = min;
            driver.maxDistance = max;
            driver.movementType = movement;
        }
    }
}
