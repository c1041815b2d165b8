using System;
using EntityStates;
using UnityEngine;

namespace SurvivorFramework.Ninja
{
    // What the shared ninja states need to know about one survivor. The survivor fills it in when
    // its body wakes.
    public class NinjaBody : MonoBehaviour
    {
        public class Settings
        {
            // Each is asked about the Weapon machine's current state.
            public Func<EntityState, bool> isPrimaryAttack;
            public Func<EntityState, bool> primarySlowActive;
            public Func<EntityState, bool> ownsFullBody;
            // Lee leaves it null, which keeps the default air jump; nothing else is asked of it.
            public Action<EntityState> airJump;
            public GameObject spawnSmoke;
        }

        public Settings settings = new Settings();
        public Func<int> totalMastery;
        // Set by a state that ends in the air; the main state plays the fall pose and clears it.
        public bool fallPoseRequested;
    }
}
