using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SurvivorFramework.Mastery
{
    // Per-form mastery levels that grow with the time spent in the active form. They are kept on
    // the body for its life.
    public class MasteryTracker : MonoBehaviour
    {
        // Every 15 s spent in a form raises its level by one.
        private const float SecondsPerLevel = 15f;
        // Indexed by form; level 0 means the form is still locked.
        private readonly List<int> levels = new List<int>();
        private readonly List<float> seconds = new List<float>();

        private int activeForm;
        private RoR2.HealthComponent health;

        public int totalMastery => levels.Sum();

        public bool IsUnlocked(int form) => GetLevel(form) > 0;

        public int GetLevel(int form) => form >= 0 && form < levels.Count ? levels[form] : 0;

        // Unlocking never lowers a level already reached.
        public void Unlock(int form, int level)
        {
            while (levels.Count <= form)
            {
                levels.Add(0);
                seconds.Add(0f);
            }
            levels[form] = Mathf.Max(levels[form], level);
        }

        public void SetActiveForm(int form) => activeForm = form;

        private void Awake() => health = GetComponent<RoR2.HealthComponent>();

        private void FixedUpdate()
        {
            // A dead body learns nothing.
            if (!IsUnlocked(activeForm) || !health.alive) return;
            seconds[activeForm] += Time.fixedDeltaTime;
            if (seconds[activeForm] < SecondsPerLevel) return;
            seconds[activeForm] -= SecondsPerLevel;
            levels[activeForm]++;
        }
    }
}
