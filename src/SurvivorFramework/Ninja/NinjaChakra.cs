using System;
using RoR2;
using SurvivorFramework.Mastery;
using SurvivorFramework.Resources;
using SurvivorFramework.UI;
using UnityEngine;

namespace SurvivorFramework.Ninja
{
    // Chakra charging: while the charge key is held the body's pool refills faster and the charge
    // pose plays. The HUD shows which key does it.
    public class NinjaChakra : MonoBehaviour
    {
        // Charging adds 25 chakra per second on top of the pool's own regeneration.
        private const float ChargeRate = 25f;

        public Func<bool> chargeKeyHeld;
        public string chargeLayer;
        public Func<KeyCode> hintKey;
        public MasteryTracker mastery;

        public bool isCharging { get; private set; }

        private CharacterBody body;
        private ResourcePool pool;
        private UnityEngine.UI.Text hint;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            pool = GetComponent<ResourcePool>();
            mastery = GetComponent<MasteryTracker>();
        }

        private void FixedUpdate()
        {
            bool alive = body.healthComponent.alive;
            // Only the owning player's copy reads the keys.
            bool charging = alive && body.hasEffectiveAuthority && body.isPlayerControlled && chargeKeyHeld();
            if (charging) pool.Add(ChargeRate * Time.fixedDeltaTime);
            if (charging == isCharging) return;
            isCharging = charging;
            // The pose "ChargeChakra" holds while charging, and the empty state "BufferEmpty"
            // hands the layer back.
            var animator = body.modelLocator.modelTransform.GetComponent<Animator>();
            int layer = animator.GetLayerIndex(chargeLayer);
            if (layer >= 0) animator.CrossFadeInFixedTime(charging ? "ChargeChakra" : "BufferEmpty", 0.1f, layer);
        }

        private void Update()
        {
            // The HUD may appear after the body, so the hint is added once there is one.
            if (!hint)
            {
                var line = HudLines.Add(gameObject, "ChakraHint");
                if (!line) return;
                hint = line.AddComponent<UnityEngine.UI.Text>();
            }
            hint.text = "Hold " + NinjaKeyHints.KeyLabel(hintKey()) + ": charge chakra";
        }
    }
}
