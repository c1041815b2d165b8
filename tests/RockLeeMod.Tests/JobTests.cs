/*
 * Drives Rock Lee through the example host that the tests inherit from Game: Play sends host
 * commands and returns the text of what happened, which the tests search for entries such as "Lee
 * Body -> NinjaMain". They then read Lee, Enemy(), components through Get<T>(), the hits list and
 * the HUD. Calls to Play within one test build on each other, since each goes on from the state
 * the previous one left. The expected numbers follow the defaults of 8.5 move speed and 12 base
 * damage.
 */
using System;
using System.Linq;
using RockLeeMod.Survivors.Lee;
using RockLeeMod.Survivors.Lee.Components;
using RoR2;
using SurvivorFramework.Forms;
using SurvivorFramework.Mastery;
using SurvivorFramework.Ninja;
using SurvivorFramework.Resources;
using UnityEngine;
using Xunit;

namespace RockLeeMod.Tests
{
    // One test a job of the mod, each played from the example host's commands.
    public class JobTests : Game
    {
        [Fact]
        public void Load_RegistersRockLeeWithHisSkillsStatesBuffsAndEffects()
        {
            var survivor = SurvivorCatalog.allSurvivorDefs.Single(s => s.bodyPrefab.name == "RockLeeBody");
            // The name is compared without the "(Clone)" suffix that an instantiated copy may
            // carry.
            Assert.Equal("RockLeeDisplay", survivor.displayPrefab.name.Replace("(Clone)", ""));
            Assert.Equal(survivor.bodyPrefab, MasterCatalog.FindMasterPrefab("RockLeeMonsterMaster").GetComponent<CharacterMaster>().bodyPrefab);
            var skills = survivor.bodyPrefab.GetComponent<SkillLocator>();
            // The order matters: variant 1 is Flip Dodge, which "loadout utility 1" picks in the
            // Flip Dodge test.
            Assert.Equal(new[] { "LeeDancingLeaf", "LeeFlipDodge" }, skills.utility.skillFamily.variants.Select(v => v.skillDef.skillName));
            Assert.Equal(new[] { "LeeStrongFist", "LeeLeafHurricane", "LeeDynamicEntry" },
                new[] { skills.primary, skills.secondary, skills.special }.Select(s => s.skillFamily.variants[0].skillDef.skillName));
            Assert.True(skills.passiveSkill.enabled);
            Assert.Contains(typeof(NinjaMain), EntityStateCatalog.stateTypes);
            // 15 counts the states of both the mod and the framework, so adding or removing any
            // state changes it.
            Assert.Equal(15, EntityStateCatalog.stateTypes.Count(t => t.Namespace.StartsWith("RockLeeMod") || t.Namespace.StartsWith("SurvivorFramework")));
            Assert.Equal(9, BuffCatalog.buffDefs.Count(b => b.name.StartsWith("bdLee")));
            Assert.Equal(new[] { "RockLeeSmokePuff", "RockLeeSpeedLines" }, EffectCatalog.effectDefs.Select(e => e.prefab.name).Where(n => n.StartsWith("RockLee")).OrderBy(n => n));
            Assert.Single(Lee.modelLocator.modelTransform.GetComponent<ModelSkinController>().skins);
        }

        [Fact]
        public void Texts_EveryTokenResolvesWithTheKeyLabels()
        {
            Assert.Equal("Rock Lee", Language.GetString(LeeSurvivor.LEE_PREFIX + "NAME"));
            Assert.Contains("<style=cIsUtility>F</style> to open the next gate", Language.GetString(LeeSurvivor.LEE_PREFIX + "PASSIVE_DESCRIPTION"));
            Assert.Contains("Hold <style=cIsUtility>C</style> to charge chakra", Language.GetString(LeeSurvivor.LEE_PREFIX + "DESCRIPTION"));
            foreach (var def in SkillCatalog.allSkillDefs.Where(d => d.skillName.StartsWith("Lee")))
                Assert.NotEqual(def.skillNameToken, Language.GetString(def.skillNameToken));
            Assert.Equal("Default", Language.GetString("LEE_DEFAULT_SKIN"));
        }

        [Fact]
        public void Spawn_ArrivesInASmokePuffWithTheBaseLook()
        {
            var events = Play("wait 1");
            Assert.Contains("Lee Body -> NinjaSpawnSmoke", events);
            Assert.Contains("Lee Body -> NinjaMain", events);
            var model = Lee.modelLocator.modelTransform.GetComponent<ChildLocator>();
            // Spawning shows the base body and keeps the gate-form body hidden.
            Assert.True(model.FindChild("LeeBody").gameObject.activeSelf);
            Assert.False(model.FindChild("LeeGateBody").gameObject.activeSelf);
        }

        [Fact]
        public void NinjaMovement_SprintsSidewaysRunsWallsAndFallsUnhurt()
        {
            Play("wait 0.6", "aim 0 0 1", "wall 2 4 0 1 8 40", "move 1 0", "tap jump", "wait 0.3", "move 0 1", "wait 0.5");
            Assert.True(Get<SurvivorFramework.Movement.SurfaceWalker>().onWall);
            Assert.True(Lee.characterMotor.velocity.z > 5f);

            Play("move -1 0", "wait 0.5", "sprint on", "wait 0.8");
            Assert.True(Lee.isSprinting);
            // Sideways sprint: -8.5 × 1.45 = -12.325, which rounds to -12.3 at one decimal; moving
            // left makes x negative.
            Assert.Equal(-8.5f * 1.45f, Lee.characterMotor.velocity.x, 1);

            Play("move 0 0", "wall 30 -1 0 4 1 4");
            // Dropped from a height of 60 with no input; after 4 s Lee must be grounded at full
            // health, so the fall does no damage.
            Lee.transform.position = new Vector3(30f, 60f, 0f);
            Play("wait 4");
            Assert.True(Lee.characterMotor.isGrounded);
            Assert.Equal(Lee.healthComponent.fullHealth, Lee.healthComponent.health);
        }

        [Fact]
        public void StrongFist_FourHitGroundCombo()
        {
            Play("wait 0.6", "enemy 0 2.5 3000", "down primary", "wait 2.2", "up primary");
            var dealt = hits.Where(h => h.victimBody == Enemy()).Select(h => h.damageDealt).ToArray();
            // With base damage 12 the four hits are 2, 2, 2.6 and 3.6 times it; Close allows 0.05
            // of error and Take(4) ignores later hits.
            Assert.Equal(new[] { 24f, 24f, 31.2f, 43.2f }, dealt.Take(4), new Close());
        }

        [Fact]
        public void LeafHurricane_TwoStunningBlastsTheLowOneLaunchesAndTwoWindRings()
        {
            Play("wait 0.6", "enemy 3 0 3000", "tap secondary", "wait 0.3");
            // One ring at the high height over Lee's feet at 0.3 s, then one at the low height at
            // 0.8 s; Single also checks that only one ring exists each time.
            Assert.Equal(Lee.footPosition.y + Survivors.Lee.SkillStates.LeeHurricane.ringHighHeight, Rings().Single().position.y, 1);
            Play("wait 0.5");
            Assert.Equal(Lee.footPosition.y + Survivors.Lee.SkillStates.LeeHurricane.ringLowHeight, Rings().Single().position.y, 1);
            Play("wait 0.2");
            // Exactly two hits carry the stun flag, one per blast, and the low one lifts the enemy
            // above 1.5.
            Assert.Equal(2, hits.Count(h => h.victimBody == Enemy() && (h.damageInfo.damageType.damageType & DamageType.Stun1s) != 0));
            Assert.Equal("StunState", State("Body", Enemy()));
            Assert.True(Enemy().transform.position.y > 1.5f);
        }

        private static Transform[] Rings() => UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name == "LeeWindRing").ToArray();

        [Fact]
        public void DancingLeaf_ReadyOnlyWithATargetThenKicksItSkyward()
        {
            Play("wait 0.6", "aim 0 0 1", "wait 0.2");
            // With nothing ahead the utility is not ready; an enemy 12 units ahead makes it ready.
            Assert.False(Lee.skillLocator.utility.IsReady());
            Play("enemy 0 12 3000", "wait 0.2");
            Assert.True(Lee.skillLocator.utility.IsReady());
            var events = Play("tap utility", "wait 0.4");
            Assert.Contains("Lee Body -> LeeDancingLeaf", events);
            Assert.True(Lee.transform.position.z > 8f);
            Assert.True(Enemy().transform.position.y > 2f);
        }

        [Fact]
        public void FlipDodge_SpendsTwentyChakraAndIsInvulnerable()
        {
            // "loadout utility 1" swaps in Flip Dodge, the second utility variant.
            Play("wait 0.6", "loadout utility 1", "tap utility");
            var chakra = Get<ResourcePool>();
            Assert.Equal("LeeDodge", State("Body"));
            Assert.True(chakra.current < 81f);
            Assert.True(Lee.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
            Play("wait 0.4");
            Assert.True(Lee.transform.position.z < -2f);

            // On a wall it dashes along the wall.
            var p = Lee.transform.position;
            // Invariant formatting keeps a dot as the decimal separator in the command whatever
            // the machine's culture.
            Play("wait 1", FormattableString.Invariant($"wall {p.x + 2f} 4 {p.z} 1 8 40"), "move 1 0", "tap jump", "wait 0.3", "move 0 1", "wait 0.3", "tap utility", "wait 0.06");
            Assert.True(Get<SurvivorFramework.Movement.SurfaceWalker>().onWall);
            // Along the wall the dodge drives Lee at 30 on z, checked to the nearest whole unit.
            Assert.Equal(30f, Lee.characterMotor.velocity.z, 0);
        }

        [Fact]
        public void DynamicEntry_HomingKickBlastsTheTarget()
        {
            var events = Play("wait 0.6", "enemy 6 8 3000", "aim 0.5 0 1", "tap special", "wait 1");
            Assert.Contains("Lee Body -> LeeDynamicEntry", events);
            Assert.Contains(hits, h => h.victimBody == Enemy() && h.attackerBody == Lee);
            // The kick moves the enemy more than 1 unit away from (6, 0.9, 8).
            Assert.True(Vector3.Distance(Enemy().transform.position, new Vector3(6f, 0.9f, 8f)) > 1f);
        }

        [Fact]
        public void Chakra_RegeneratesChargesFasterOnCWithTheAuraAndHudBar()
        {
            Play("wait 0.6");
            var chakra = Get<ResourcePool>();
            chakra.current = 10f;
            Play("wait 1");
            var regen = chakra.current - 10f;
            var events = Play("down C", "wait 1");
            // chakra − 10 − regen is the gain during the charged second; it must exceed twice the
            // plain gain, e.g. over 4 if one second of regeneration gave 2.
            Assert.True(chakra.current - 10f - regen > 2f * regen);
            Assert.True(Get<NinjaChakra>().isCharging);
            Assert.Equal(1f, Get<NinjaChakraAura>().opacity);
            Play("up C", "wait 0.1");
            Assert.Equal(0f, Get<NinjaChakraAura>().opacity);
            Assert.Contains("Chakra", string.Join(" ", host.hud.mainContainer.GetComponentsInChildren<UnityEngine.UI.Text>().Select(t => t.text)));
            Assert.Contains(host.hud.mainContainer.GetComponentsInChildren<UnityEngine.UI.Text>(), t => t.text.Contains("C") && t.text.Contains("charge"));
        }

        [Fact]
        public void EightGates_HoldOpensTheNextGateDoubleTapClosesThemIntoTornMuscles()
        {
            Play("wait 0.6");
            var speed = Lee.moveSpeed;
            Get<ResourcePool>().current = 50f;
            OpenGate();
            var forms = Get<FormController>();
            Assert.Equal(1, forms.ActiveForm);
            // The hold charged about 16 and the gate took its 10.
            Assert.Equal(56f, Get<ResourcePool>().current, 0);
            Assert.True(Lee.HasBuff(LeeGates.gateBuffs[1]));
            // Gate 1 adds 10% to move speed and damage (12 → 13.2) and sets attack speed to 1.05.
            Assert.Equal(speed * 1.1f, Lee.moveSpeed, 2);
            Assert.Equal(12f * 1.1f, Lee.damage, 2);
            Assert.Equal(1.05f, Lee.attackSpeed, 2);
            // Two taps of F 0.1 s apart close the gates back to form 0 and leave torn muscles,
            // which slows Lee below the starting speed.
            Play("tap F", "wait 0.1", "tap F", "wait 0.1");
            Assert.Equal(0, forms.ActiveForm);
            Assert.True(Lee.HasBuff(LeeGates.tornMuscles));
            Assert.True(Lee.moveSpeed < speed);
        }

        [Fact]
        public void GateTechnique_FrontLotusAtGateOneOnV()
        {
            Play("wait 0.6", "enemy 0 5 3000", "aim 0 0 1");
            OpenGate();
            Assert.Equal("LeeGateTechniqueFRONTLOTUS", Get<LeeGateTechnique>().Skill.skillDef.skillName);
            var chakra = Get<ResourcePool>().current;
            var events = Play("tap V", "wait 0.1");
            Assert.Contains("Lee Body -> LeeFrontLotus", events);
            Assert.True(Get<ResourcePool>().current < chakra - 19f);
            Play("wait 3");
            // Some hit must reach 144, twelve times the base damage of 12.
            Assert.Contains(hits, h => h.victimBody == Enemy() && h.damageDealt >= 12f * 12f);
            // The HUD's technique icon shows the tier's technique and counts its cooldown down.
            var icon = host.hud.mainContainer.GetComponentsInChildren<RoR2.UI.SkillIcon>().Single(i => i.targetSkill == Get<LeeGateTechnique>().Skill);
            Assert.Equal("texLeeFrontLotusIcon", icon.iconImage.sprite.name);
            // After the 3 s wait the icon's cooldown text is a whole number from 6 to 8.
            Assert.InRange(int.Parse(icon.cooldownText.text), 6, 8);
        }

        [Fact]
        public void Mastery_TimeInAFormRaisesItsLevel()
        {
            Play("wait 0.6");
            var mastery = Get<MasteryTracker>();
            // Total mastery starts at 1; 15 s in form 0 raises that form to level 2.
            Assert.Equal(1, mastery.totalMastery);
            Play("wait 15");
            Assert.Equal(2, mastery.GetLevel(0));
        }

        [Fact]
        public void Guard_MorningPeacockStopsProjectilesFromTheFrontThroughTheDamageHook()
        {
            // Unlocking all gates lets six open in a row; the pool is refilled to 100 before each
            // so every opening can pay.
            LeeConfig.UnlockAllGates.Value = true;
            Play("wait 0.6", "aim 0 0 1");
            for (var g = 0; g < 6; g++)
            {
                Get<ResourcePool>().current = 100f;
                OpenGate();
            }
            var events = Play("tap V", "wait 0.3");
            Assert.Contains("Lee Body -> LeeMorningPeacock", events);
            // Facing +z after "aim 0 0 1", a shot from 2 ahead is fully stopped while one from
            // behind still hurts.
            Assert.Equal(0f, ShotFrom(2f));
            Assert.True(ShotFrom(-2f) > 0f);
        }

        // An enemy projectile hitting Lee from that far ahead (behind, when negative); the health it took.
        private float ShotFrom(float z)
        {
            var shot = new GameObject("Shot");
            shot.transform.position = Lee.corePosition + new Vector3(0f, 0f, z);
            // The ProjectileController on the inflictor is what makes this hit a projectile for
            // the guard.
            shot.AddComponent<RoR2.Projectile.ProjectileController>();
            var health = Lee.healthComponent.health;
            Lee.healthComponent.TakeDamage(new DamageInfo { damage = 20f, inflictor = shot, position = shot.transform.position });
            return health - Lee.healthComponent.health;
        }

        [Fact]
        public void Death_PlaysTheDeathClipAndTheBodyStays()
        {
            Play("wait 0.6");
            Lee.healthComponent.TakeDamage(new DamageInfo { damage = 10000f, position = Lee.corePosition });
            // Past the 4 s after which the game removes a dead body that its death state lets go.
            Play("wait 5");
            Assert.Equal("LeeDeath", State("Body"));
            Assert.Equal("Death", Clip());
            // Unity's bool conversion of an object is false once it is destroyed, so this checks
            // the body still exists.
            Assert.True(Lee);
        }

        [Fact]
        public void AI_MonsterMasterRockLeeFightsThePlayer()
        {
            var events = Play("ai 6 0", "wait 0.6");
            // Holding C charges the player's chakra only; the AI's pool just regenerates.
            var aiChakra = Enemy().GetComponent<ResourcePool>();
            aiChakra.current = 10f;
            Play("down C", "wait 1");
            Assert.True(Get<NinjaChakra>().isCharging);
            // Starting from 10 with only regeneration, the AI's pool stays at most 15.1 after a
            // second while the player's C hold charges.
            Assert.InRange(aiChakra.current, 0f, 15.1f);
            // The events are added up so the check below sees both stretches of play.
            events += Play("up C", "wait 7.4");
            Assert.Contains("AI1 Body -> NinjaMain", events);
            Assert.Contains(hits, h => h.attackerBody == Enemy() && h.victimBody == Lee);
        }

        private class Close : System.Collections.Generic.IEqualityComparer<float>
        {
            /// <summary>
            /// Two floats count as equal within 0.05, so an expected 31.2 matches a dealt 31.21.
            /// </summary>
            public bool Equals(float a, float b) => Mathf.Abs(a - b) < 0.05f;
            /// <summary>
            /// A constant hash puts every value in one bucket, so Equals alone decides; a real hash
            /// could split values that Equals calls close.
            /// </summary>
            public int GetHashCode(float f) => 0;
        }
    }
}
