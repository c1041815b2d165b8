using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RockLeeMod.Example;
using RoR2;
using UnityEngine;
using Xunit;

// The game world is one static scene, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RockLeeMod.Tests
{
    // Each test plays a fresh Rock Lee through the example host, typing its commands as a user does. The mod
    // is loaded once per run, as the game loads it once; the scene is cleared between tests.
    public abstract class Game : IDisposable
    {
        private static readonly StringWriter errors = new StringWriter();
        // Every hit dealt since the test began.
        protected static readonly List<DamageReport> hits = new List<DamageReport>();
        private readonly StringWriter output = new StringWriter();
        protected readonly Host host;

        static Game() => GlobalEventManager.onServerDamageDealt += hits.Add;

        protected Game()
        {
            Console.SetError(errors);
            foreach (var t in UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => !t.parent && !t.GetComponent<BepInEx.BaseUnityPlugin>()))
                UnityEngine.Object.Destroy(t.gameObject);
            foreach (var key in new[] { KeyCode.F, KeyCode.V, KeyCode.C })
                Input.SetKey(key, false);
            errors.GetStringBuilder().Clear();
            hits.Clear();
            host = new Host(output);
        }

        // A test fails on any exception the engine caught inside the mod's messages. A test that turns
        // Unlock All Gates on leaves it off for the next.
        public void Dispose()
        {
            if (Survivors.Lee.LeeConfig.UnlockAllGates.Value)
                Survivors.Lee.LeeConfig.UnlockAllGates.Value = false;
            Assert.DoesNotContain("Exception", errors.ToString());
        }

        protected CharacterBody Lee => host.lee;

        protected CharacterBody Enemy(int i = 0) => host.enemies[i];

        protected T Get<T>() where T : Component => Lee.GetComponent<T>();

        // Runs the commands and returns what the host printed meanwhile.
        protected string Play(params string[] lines)
        {
            var start = output.GetStringBuilder().Length;
            foreach (var line in lines)
                host.Run(line);
            return output.ToString().Substring(start);
        }

        protected string State(string machine, CharacterBody body = null) =>
            EntityStateMachine.FindByCustomName((body ?? Lee).gameObject, machine).state?.GetType().Name;

        // The clip last played on Lee's full-body animator layer.
        protected string Clip()
        {
            var animator = Lee.modelLocator.modelTransform.GetComponent<Animator>();
            return animator.GetPlayedState(animator.GetLayerIndex("FullBody, Override"));
        }

        // Holds the gate key long enough to open the next gate.
        protected void OpenGate() => Play("down F", "wait 0.6", "up F", "wait 0.1");
    }
}
