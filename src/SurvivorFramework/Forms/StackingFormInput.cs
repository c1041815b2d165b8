using System;
using UnityEngine;

namespace SurvivorFramework.Forms
{
    // One key for stacking forms: holding it opens the next form, one per hold, and a double tap
    // closes them all.
    public class StackingFormInput : MonoBehaviour
    {
        public Func<bool> keyHeld;
        public Func<int, bool> isUnlocked;
        public float openHoldSeconds;
        // The second tap must end within this many seconds of the first.
        private const float DoubleTapSeconds = 0.35f;
        public event Action<int> onRequested;

        // True while the key is held toward an opening that has not happened yet.
        public bool IsCharging { get; private set; }

        private FormController forms;
        private float pressedAt = -1f;
        private float lastTap = -1f;
        private bool opened;

        private void Awake() => forms = GetComponent<FormController>();

        private void Update()
        {
            bool down = keyHeld();
            if (down)
            {
                if (pressedAt < 0f) pressedAt = Time.time;
                // A refused opening is tried again while the key stays held, so a hold that
                // waits for chakra still opens once it can be paid.
                if (!opened && Time.time - pressedAt >= openHoldSeconds)
                {
                    int next = forms.ActiveForm + 1;
                    if (next < forms.forms.Count && !forms.Locked && isUnlocked(next))
                    {
                        opened = true;
                        onRequested?.Invoke(next);
                        forms.Request(next);
                    }
                }
            }
            else if (pressedAt >= 0f)
            {
                // A release before the hold time is a tap; two close together close every form. A
                // longer hold that was refused is no tap.
                if (Time.time - pressedAt < openHoldSeconds)
                {
                    if (lastTap >= 0f && Time.time - lastTap <= DoubleTapSeconds)
                    {
                        lastTap = -1f;
                        forms.Request(0);
                    }
                    else
                    {
                        lastTap = Time.time;
                    }
                }
                pressedAt = -1f;
                opened = false;
            }
            IsCharging = down && !opened && forms.ActiveForm + 1 < forms.forms.Count;
        }
    }
}
