/*
 * Builds a survivor's body and master prefabs by cloning game prefabs, rewiring the clones and
 * registering each one in the shared content pack. CreateBodyPrefab makes the body and SetupModel
 * swaps in the mod's model. The model is then fitted out through its ChildLocator with renderers,
 * a hurt box group and hit box groups. ClearEntityStateMachines must run before the Add methods,
 * because it empties the NetworkStateMachine, death and hurt machine lists that they append to.
 * CloneDopplegangerMaster makes an AI master that spawns the finished body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using R2API;
using RockLeeMod.Modules.Characters;
using RoR2;
using UnityEngine;
using Object = UnityEngine.Object;

namespace RockLeeMod.Modules
{
    public static class Prefabs
    {
        // A clone of a game survivor already has the parts every body needs; only the stats and
        // the model are ours.
        internal static GameObject CreateBodyPrefab(BodyInfo bodyInfo)
        {
            // The true argument registers the clone for networking. The clone keeps every
            // component of the template, so only the fields set below differ from Commando.
            GameObject bodyPrefab = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody"), bodyInfo.bodyName, true);
            CharacterBody body = bodyPrefab.GetComponent<CharacterBody>();
            body.baseNameToken = bodyInfo.bodyNameToken;
            body.subtitleNameToken = bodyInfo.subtitleNameToken;
            body.portraitIcon = bodyInfo.characterPortrait;
            body.bodyColor = bodyInfo.bodyColor;
            body._defaultCrosshairPrefab = bodyInfo.crosshair;
            body.preferredPodPrefab = bodyInfo.podPrefab;

            // Each level field is added per level above the first. For example, maxHealth 110 with
            // healthGrowth 33 gives 143 at level 2 and 176 at level 3.
            body.baseMaxHealth = bodyInfo.maxHealth;
            body.levelMaxHealth = bodyInfo.healthGrowth;
            body.baseRegen = bodyInfo.healthRegen;
            body.levelRegen = bodyInfo.regenGrowth;
            body.baseDamage = bodyInfo.damage;
            body.levelDamage = bodyInfo.damageGrowth;
            body.baseMoveSpeed = bodyInfo.moveSpeed;
            body.baseArmor = bodyInfo.armor;
            body.baseJumpCount = bodyInfo.jumpCount;

            // The game only sees the body once the pack is copied into the loader's output.
            Content.contentPack.bodyPrefabs.Add(new[] { bodyPrefab });
            return bodyPrefab;
        }

        // Our model replaces the template's under the same model base, which the body turns.
        internal static GameObject SetupModel(GameObject bodyPrefab, GameObject modelPrefab)
        {
            ModelLocator modelLocator = bodyPrefab.GetComponent<ModelLocator>();
            // Everything under the old model goes with it. That is why the new model needs its own
            // CharacterModel, hurt boxes and hit boxes from the Setup methods afterwards.
            Object.Destroy(modelLocator.modelTransform.gameObject);

            GameObject model = Object.Instantiate(modelPrefab, modelLocator.modelBaseTransform);
            // Instantiate gives the copy a "(Clone)" suffix, so the prefab's own name is put back.
            model.name = modelPrefab.name;
            // From here on, callers that ask the locator for the model get the new one. The
            // locator's other fields stay as the template set them.
            modelLocator.modelTransform = model.transform;
            return model;
        }

        // A child named in the infos but missing from the model is skipped rather than failing
        // the whole body; a missing material keeps the renderer's own.
        internal static CharacterModel SetupCharacterModel(GameObject model, CustomRendererInfo[] customRendererInfos)
        {
            // If the model has no ChildLocator, every info is skipped and the CharacterModel gets
            // an empty renderer list.
            ChildLocator childLocator = model.GetComponent<ChildLocator>();
            var rendererInfos = new List<CharacterModel.RendererInfo>();
            foreach (CustomRendererInfo info in customRendererInfos)
            {
                // Unity's object truth test is false for null and for destroyed objects, so a
                // missing child or renderer falls through to the skip below.
                Transform child = childLocator ? childLocator.FindChild(info.childName) : null;
                Renderer renderer = child ? child.GetComponent<Renderer>() : null;
                if (!renderer) continue;
                // For example, an info for a child with no material takes that renderer's
                // sharedMaterial, so the model keeps its imported look.
                rendererInfos.Add(new CharacterModel.RendererInfo
                {
                    renderer = renderer,
                    defaultMaterial = info.material ? info.material : renderer.sharedMaterial
                });
            }

            CharacterModel characterModel = model.AddComponent<CharacterModel>();
            characterModel.baseRendererInfos = rendererInfos.ToArray();
            return characterModel;
        }

        internal static void SetupHurtBoxGroup(GameObject bodyPrefab, GameObject model)
        {
            // The model's ChildLocator must name a "MainHurtbox" child; this method does not check
            // for it.
            HurtBox mainHurtBox = model.GetComponent<ChildLocator>().FindChild("MainHurtbox").gameObject.AddComponent<HurtBox>();
            mainHurtBox.gameObject.layer = LayerIndex.entityPrecise.intVal;
            mainHurtBox.healthComponent = bodyPrefab.GetComponent<HealthComponent>();
            mainHurtBox.isBullseye = true;

            HurtBoxGroup hurtBoxGroup = model.AddComponent<HurtBoxGroup>();
            hurtBoxGroup.hurtBoxes = new[] { mainHurtBox };
            hurtBoxGroup.mainHurtBox = mainHurtBox;
            // The links run both ways: the group lists the box as its only and main hurt box, and
            // the box points back to the group.
            mainHurtBox.hurtBoxGroup = hurtBoxGroup;
        }

        // The death, hurt and network components still point at the old machines, so their
        // references go too.
        public static void ClearEntityStateMachines(GameObject bodyPrefab)
        {
            // Every machine on the body is removed, so the body has none until the Add methods
            // below give it new ones.
            foreach (EntityStateMachine machine in bodyPrefab.GetComponents<EntityStateMachine>())
                Object.Destroy(machine);

            // Empty arrays rather than null, because the Add methods extend these with Linq's
            // Append, which throws on null.
            bodyPrefab.GetComponent<NetworkStateMachine>().stateMachines = new EntityStateMachine[0];
            CharacterDeathBehavior deathBehavior = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            deathBehavior.deathStateMachine = null;
            deathBehavior.idleStateMachine = new EntityStateMachine[0];
            SetStateOnHurt setStateOnHurt = bodyPrefab.GetComponent<SetStateOnHurt>();
            setStateOnHurt.targetStateMachine = null;
            setStateOnHurt.idleStateMachine = new EntityStateMachine[0];
        }

        // The main machine is the one that dies and is stunned; the others only go idle then.
        public static void AddMainEntityStateMachine(GameObject bodyPrefab, string machineName, Type mainStateType, Type initialStateType)
        {
            // mainStateType is the state the machine returns to through SetNextStateToMain;
            // initialStateType is only the first state it enters.
            EntityStateMachine machine = AddMachine(bodyPrefab, machineName, mainStateType, initialStateType);
            // These assignments replace any earlier main machine, so only the latest call's
            // machine is the one that dies and is stunned.
            bodyPrefab.GetComponent<CharacterDeathBehavior>().deathStateMachine = machine;
            bodyPrefab.GetComponent<SetStateOnHurt>().targetStateMachine = machine;
        }

        public static void AddEntityStateMachine(GameObject bodyPrefab, string machineName)
        {
            // Idle as both main and initial state: the machine does nothing until a skill whose
            // activationStateMachineName matches machineName sets a state on it.
            EntityStateMachine machine = AddMachine(bodyPrefab, machineName, typeof(Idle), typeof(Idle));
            CharacterDeathBehavior deathBehavior = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            // Each call builds a new array with the machine at the end. After adding "Weapon" and
            // then "Weapon2", both lists hold them in that order.
            deathBehavior.idleStateMachine = deathBehavior.idleStateMachine.Append(machine).ToArray();
            SetStateOnHurt setStateOnHurt = bodyPrefab.GetComponent<SetStateOnHurt>();
            setStateOnHurt.idleStateMachine = setStateOnHurt.idleStateMachine.Append(machine).ToArray();
        }

        private static EntityStateMachine AddMachine(GameObject bodyPrefab, string machineName, Type mainStateType, Type initialStateType)
        {
            EntityStateMachine machine = bodyPrefab.AddComponent<EntityStateMachine>();
            // Skills and FindByCustomName pick this machine by its customName.
            machine.customName = machineName;
            machine.mainStateType = new SerializableEntityStateType(mainStateType);
            machine.initialStateType = new SerializableEntityStateType(initialStateType);
            NetworkStateMachine networkMachine = bodyPrefab.GetComponent<NetworkStateMachine>();
            // Every machine added here, main or not, is listed on the NetworkStateMachine.
            networkMachine.stateMachines = networkMachine.stateMachines.Append(machine).ToArray();
            return machine;
        }

        // Each named child's transform is a hit box's volume; melee states find the group by name.
        public static void SetupHitBoxGroup(GameObject model, string groupName, params string[] hitboxChildNames)
        {
            ChildLocator childLocator = model.GetComponent<ChildLocator>();
            HitBoxGroup hitBoxGroup = model.AddComponent<HitBoxGroup>();
            hitBoxGroup.groupName = groupName;
            // Every name must be a child in the model's ChildLocator, and the boxes keep the order
            // given. For example, ("Sword", "SwordHitbox") makes a group named "Sword" with one
            // box.
            hitBoxGroup.hitBoxes = hitboxChildNames.Select(childName => childLocator.FindChild(childName).gameObject.AddComponent<HitBox>()).ToArray();
        }

        // The game's masters are named like "MercMonsterMaster"; the clone keeps its AI.
        public static void CloneDopplegangerMaster(GameObject bodyPrefab, string masterName, string masterToCopy)
        {
            // For masterToCopy "Merc" this loads "Prefabs/CharacterMasters/MercMonsterMaster". The
            // clone is registered for networking like the body.
            GameObject masterPrefab = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterMasters/" + masterToCopy + "MonsterMaster"), masterName, true);
            // Pointing the copy at our body makes the copied AI spawn and drive this body instead
            // of the template's.
            masterPrefab.GetComponent<CharacterMaster>().bodyPrefab = bodyPrefab;
            Content.contentPack.masterPrefabs.Add(new[] { masterPrefab });
        }
    }
}
