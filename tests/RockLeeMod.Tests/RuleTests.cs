/*
 * These tests drive the game through the `Game` base class. `Play` runs scripted input and wait
 * steps, and `Get`, `Lee`, `State`, `Clip` and `Enemy` read back the outcome. Most tests first
 * wait 0.6 s and then act through `OpenGate`, the V, utility, primary and jump keys, or by setting
 * the `ResourcePool` (chakra) directly. The assertions check `FormController.ActiveForm`, mastery
 * effects, lockout buffs, technique tiers, and which state or animation clip each input picks.
 * `LeeConfig.UnlockAllGates` is set to true in two tests so that gates past IV are tested on
 * chakra and timing alone.
 */
using System;
using System.Linq;
using RockLeeMod.Survivors.Lee;
using RockLeeMod.Survivors.Lee.Components;
using RoR2;
using SurvivorFramework.Forms;
using SurvivorFramework.Mastery;
using SurvivorFramework.Resources;
using UnityEngine;
using Xunit;

namespace RockLeeMod.Tests
{
    // The rules the jobs rest on: when a gate opens, what it costs, how techniques and moves are chosen.
    public class RuleTests : Game
    {
        /// <summary>
        /// Fetched through `Get` on every use, so each assertion reads the controller as it is at
        /// that moment.
        /// </summary>
        private FormController Forms => Get<FormController>();

        [Fact]
        public void GateOpening_NeedsMasteryChakraAndGateSevenHeldBeforeEightWithTheGateLookFromThree()
        {
            Play("wait 0.6");
            var chakra = Get<ResourcePool>();
            // Chakra is refilled before each of the four attempts, so cost never blocks here and
            // only mastery can stop the fourth.
            for (var g = 0; g < 4; g++)
            {
                chakra.current = 100f;
                OpenGate();
            }
            // Gates I to III and the closed form stand at level 1: total mastery 4 of the 5 gate IV needs.
            Assert.Equal(3, Forms.ActiveForm);
            // From gate III the gate body model is shown in place of the normal one.
            var model = Lee.modelLocator.modelTransform.GetComponent<ChildLocator>();
            Assert.True(model.FindChild("LeeGateBody").gameObject.activeSelf);
            Assert.False(model.FindChild("LeeBody").gameObject.activeSelf);
            // Raising form 1 from level 1 to 2 brings the total to the 5 that gate IV needs.
            Get<MasteryTracker>().Unlock(1, 2);
            OpenGate();
            Assert.Equal(4, Forms.ActiveForm);

            LeeConfig.UnlockAllGates.Value = true;
            // Holding the key charges 18 chakra meanwhile, short of gate V's 20.
            chakra.current = 0f;
            OpenGate();
            Assert.Equal(4, Forms.ActiveForm);
            // Four more openings from gate IV step through V, VI, VII.
            for (var g = 0; g < 4; g++)
            {
                chakra.current = 100f;
                OpenGate();
            }
            Assert.Equal(7, Forms.ActiveForm);
            // Gate VII has to be held for a while before VIII will open; 2.5 s is long enough.
            Play("wait 2.5");
            chakra.current = 100f;
            OpenGate();
            Assert.Equal(8, Forms.ActiveForm);
        }

        [Fact]
        public void Drain_OnlyGateEightsShareKills()
        {
            LeeConfig.UnlockAllGates.Value = true;
            Play("wait 0.6");
            for (var g = 0; g < 7; g++)
            {
                Get<ResourcePool>().current = 100f;
                OpenGate();
            }
            // After ten seconds at gate VII the drain has left Lee alive but under 2 health, so
            // VII alone does not kill.
            Play("wait 10");
            Assert.Equal(7, Forms.ActiveForm);
            Assert.True(Lee.healthComponent.alive);
            Assert.True(Lee.healthComponent.health < 2f);
            // Opening VIII from that low health ends in death within a second, and the body
            // machine enters LeeDeath.
            Get<ResourcePool>().current = 100f;
            OpenGate();
            Play("wait 1");
            Assert.False(Lee.healthComponent.alive);
            Assert.Equal("LeeDeath", State("Body"));
        }

        [Fact]
        public void GateMastery_CutsTheGatesDrainDownToItsFloor()
        {
            Play("wait 0.6");
            // `healthDrainPerSecond` is a delegate, so each call reads the current mastery. At
            // level 1 it gives 0.005, at level 5 it gives 0.0038, and at level 20 it stops at
            // 0.00125, a quarter of the base.
            var drain = Forms.forms[1].healthDrainPerSecond;
            Assert.Equal(0.005f, drain(), 5);
            Get<MasteryTracker>().Unlock(1, 5);
            Assert.Equal(0.005f * 0.76f, drain(), 5);
            Get<MasteryTracker>().Unlock(1, 20);
            Assert.Equal(0.005f * 0.25f, drain(), 5);
        }

        [Fact]
        public void Lockout_LastsByPeakAndTimeHeldAndBlocksOpening()
        {
            Play("wait 0.6");
            OpenGate();
            var opened = Time.time;
            Play("wait 2", "tap F", "wait 0.1", "tap F");
            // Peak gate I: 2 s + 1 + 15% of the seconds held.
            var ends = Time.time + 3f + 0.15f * (Time.time - opened);
            // Opening is refused during the lockout, and the form stays at 0.
            OpenGate();
            Assert.Equal(0, Forms.ActiveForm);
            // The buff is checked 0.3 s before the computed end and again 0.3 s after it, which
            // allows for timing slack.
            Play("wait " + (ends - Time.time - 0.3f).ToString(System.Globalization.CultureInfo.InvariantCulture));
            Assert.True(Lee.HasBuff(LeeGates.tornMuscles));
            Play("wait 0.6");
            Assert.False(Lee.HasBuff(LeeGates.tornMuscles));
            // Gate VIII held 200 s gives a 35 s lockout, and a peak of 0 gives no lockout at all.
            Assert.Equal(35f, Forms.lockoutDuration(8, 200f));
            Assert.Equal(0f, Forms.lockoutDuration(0, 5f));
        }

        [Fact]
        public void TechniqueTier_FollowsTheOpenGate()
        {
            Assert.Equal(new[] { 0, 1, 1, 2, 2, 2, 3, 4, 5 }, Enumerable.Range(0, 9).Select(LeeGateTechnique.TierFor));
        }

        [Fact]
        public void Technique_IsRefusedWithoutTargetChakraOrCooldown()
        {
            Play("wait 0.6", "aim 0 0 1");
            OpenGate();
            // With no target the technique is refused with the insufficient-funds sound, and the
            // body stays in NinjaMain.
            var events = Play("tap V", "wait 0.1");
            Assert.Contains("sound Play_UI_insufficient_funds", events);
            Assert.Equal("NinjaMain", State("Body"));

            Play("enemy 0 5 3000", "wait 0.1");
            Get<ResourcePool>().current = 5f;
            events = Play("tap V", "wait 0.1");
            Assert.Contains("sound Play_UI_insufficient_funds", events);
            // Below 6 after the refused tap shows the 5 chakra was not spent.
            Assert.True(Get<ResourcePool>().current < 6f);

            Get<ResourcePool>().current = 100f;
            // With full chakra the technique runs and returns to NinjaMain within 4 s.
            Play("tap V", "wait 4");
            Assert.Equal("NinjaMain", State("Body"));
            events = Play("tap V", "wait 0.1");
            // A second tap during the cooldown starts no LeeFrontLotus.
            Assert.DoesNotContain("LeeFrontLotus", events);
        }

        [Fact]
        public void Combo_ChoosesGroundStepAirSwingDashAttackOrAirChase()
        {
            Play("wait 0.6", "tap primary", "wait 0.1");
            Assert.Equal("Combo1", Clip());
            Play("wait 1", "tap jump", "wait 0.4", "tap primary", "wait 0.1");
            Assert.Equal("AirCombo1", Clip());
            Play("wait 1.5", "move 0 1", "sprint on", "wait 0.3", "tap primary", "wait 0.05");
            Assert.Equal("LeeDashAttack", State("Weapon"));
            Play("sprint off", "move 0 0", "wait 1");
            var p = Lee.transform.position;
            // Invariant formatting keeps the decimal point in the script whatever the culture. The
            // enemy stands 4 units ahead of Lee, and primary pressed 0.8 s after utility becomes
            // the air chase.
            Play(FormattableString.Invariant($"enemy {p.x} {p.z + 4f} 3000"), "aim 0 0 1", "wait 0.1", "tap utility", "wait 0.8", "tap primary", "wait 0.1");
            Assert.Equal("LeeAirChase", State("Weapon"));
        }

        [Fact]
        public void Jumps_HoldingJumpGoesHigherAndASecondJumpWorksInTheAir()
        {
            // Plays the jump inputs and samples height every 0.02 s for 1.2 s, then waits 1 s so
            // the next jump starts from the ground.
            float Peak(params string[] jump)
            {
                Play(jump);
                var peak = Lee.transform.position.y;
                for (var i = 0; i < 60; i++)
                {
                    Play("wait 0.02");
                    peak = Mathf.Max(peak, Lee.transform.position.y);
                }
                Play("wait 1");
                return peak;
            }
            Play("wait 0.6");
            var tapped = Peak("tap jump");
            Assert.True(Peak("down jump", "wait 0.5", "up jump") > tapped + 1f);
            // The second jump is pressed 0.4 s into the first and must add more than 10 to the
            // vertical speed.
            Play("tap jump", "wait 0.4");
            var falling = Lee.characterMotor.velocity.y;
            Play("tap jump");
            Assert.True(Lee.characterMotor.velocity.y > falling + 10f);
        }

        [Fact]
        public void Dodge_FlipsByTheMoveInputAndBackWithNone()
        {
            // With no move input the dodge goes backward.
            Play("wait 0.6", "loadout utility 1", "aim 0 0 1", "tap utility", "wait 0.1");
            Assert.Equal("DodgeB", Clip());
            Play("wait 1", "move 1 0", "tap utility", "wait 0.1");
            Assert.Equal("DodgeR", Clip());
            // 10 chakra is too little to dodge, so the body stays in NinjaMain.
            Get<ResourcePool>().current = 10f;
            Play("wait 1", "tap utility", "wait 0.1");
            Assert.Equal("NinjaMain", State("Body"));
        }

        [Fact]
        public void DancingLeaf_NeedsATargetInsideItsCone()
        {
            // The enemy is 8 units behind while Lee aims forward, so it is outside the cone.
            Play("wait 0.6", "enemy 0 -8 3000", "aim 0 0 1", "wait 0.2");
            Assert.False(Lee.skillLocator.utility.IsReady());
            Play("aim 0 0 -1", "wait 0.2");
            Assert.True(Lee.skillLocator.utility.IsReady());
            // Killing the first enemy leaves only the one 40 units away, which the cone does not
            // reach.
            Play("enemy 0 -40 3000", "aim 0 0 -1", "wait 0.2");
            Enemy(0).healthComponent.TakeDamage(new DamageInfo { damage = 1e6f, position = Enemy(0).corePosition });
            Play("wait 0.2");
            Assert.False(Lee.skillLocator.utility.IsReady());
        }
    }
}
