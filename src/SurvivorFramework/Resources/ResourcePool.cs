using SurvivorFramework.UI;
using UnityEngine;

namespace SurvivorFramework.Resources
{
    // A spendable pool (chakra, mana, ...) that regenerates over time and shows as a bar on the
    // HUD that follows its body.
    public class ResourcePool : MonoBehaviour
    {
        public string displayName = "Resource";
        // A pool of 100 that starts full and regenerates 5 per second.
        private const float Max = 100f;
        private const float Regeneration = 5f;
        public float current = Max;

        private GameObject bar;
        private UnityEngine.UI.Image fill;
        private UnityEngine.UI.Text label;

        public bool CanAfford(float amount) => current >= amount;

        // Spends nothing unless the whole amount can be paid.
        public void TrySpend(float amount)
        {
            if (CanAfford(amount)) current -= amount;
        }

        public void Add(float amount) => current = Mathf.Clamp(current + amount, 0f, Max);

        private void FixedUpdate() => Add(Regeneration * Time.fixedDeltaTime);

        private void Update()
        {
            // The HUD may appear after the body, so the bar is added once there is one.
            if (!bar)
            {
                bar = HudLines.Add(gameObject, displayName);
                if (!bar) return;
                fill = bar.AddComponent<UnityEngine.UI.Image>();
                // The label has its own child object, as Unity allows one graphic per object.
                var text = new GameObject("Label");
                text.transform.SetParent(bar.transform, false);
                label = text.AddComponent<UnityEngine.UI.Text>();
            }
            bar.name = displayName;
            fill.fillAmount = current / Max;
            label.text = displayName + " " + Mathf.FloorToInt(current) + "/" + Mathf.FloorToInt(Max);
        }
    }
}
