using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace SurvivorFramework.Forms
{
    // Stacking: forms 1..active are all in effect. It is the only mode asked for.
    public enum FormMode
    {
        Stacking,
    }

    // A form's stats are read through delegates on every use, so a bonus or drain that depends on
    // something live (mastery, for one) stays current. It is deliberately not serializable: the
    // delegates would not survive a clone anyway.
    public class FormDef
    {
        public string id;
        public string displayName;
        public Color color;
        public BuffDef buff;
        public Func<float> damage;
        public Func<float> speed;
        public Func<float> attackSpeed;
        public Func<float> healthDrainPerSecond;   // a share of max health per second
        public bool healthCostCanKill;
    }

    // Holds the body's forms and which one is active, applies the stats, buffs and health drain of
    // the forms in effect, and puts the lockout on after they close.
    public class FormController : MonoBehaviour
    {
        public FormMode mode;
        public BuffDef lockoutBuff;
        public Func<int, float, float> lockoutDuration;   // (peak form, seconds held) -> seconds
        // Index 0 is the base entry, "no form". It is filled here rather than in Awake so that a
        // component that runs its Awake first still finds it.
        public List<FormDef> forms = new List<FormDef> { new FormDef() };

        public int ActiveForm { get; private set; }
        public event Action<int, int> onFormChanged;

        private CharacterBody body;
        private int peak;
        private float openedAt;

        // The stat bonuses go through the game's stat recalculation, subscribed once for every
        // body; bodies without forms are skipped.
        static FormController()
        {
            R2API.RecalculateStatsAPI.GetStatCoefficients += (sender, args) =>
            {
                var f = sender.GetComponent<FormController>();
                if (!f) return;
                for (int i = 1; i <= f.ActiveForm; i++)
                {
                    var d = f.forms[i];
                    args.damageMultAdd += d.damage();
                    args.moveSpeedMultAdd += d.speed();
                    args.attackSpeedMultAdd += d.attackSpeed();
                }
            };
        }

        private void Awake() => body = GetComponent<CharacterBody>();

        // True while the lockout buff is on; the form input opens nothing then.
        public bool Locked => body.HasBuff(lockoutBuff);

        // The form input checks the range and the lockout before it asks for a form.
        public void Request(int form)
        {
            if (form == ActiveForm) return;
            int from = ActiveForm;
            if (from == 0)
            {
                peak = 0;
                openedAt = Time.time;
            }
            ActiveForm = form;
            peak = Mathf.Max(peak, form);
            // Closing after a form was open puts the lockout on, timed by the peak form and the
            // seconds since the first one opened.
            if (form == 0)
            {
                float secs = lockoutDuration(peak, Time.time - openedAt);
                if (secs > 0f) body.AddTimedBuff(lockoutBuff, secs);
            }
            for (int i = 1; i < forms.Count; i++)
            {
                var buff = forms[i].buff;
                bool on = i <= form;
                if (on == body.HasBuff(buff)) continue;
                if (on) body.AddBuff(buff);
                else body.RemoveBuff(buff);
            }
            body.RecalculateStats();
            onFormChanged?.Invoke(from, form);
        }

        private void FixedUpdate()
        {
            var hc = body.healthComponent;
            if (ActiveForm <= 0 || !hc.alive) return;
            // Each form drains its share of max health per second. Only the shares of forms whose
            // cost can kill may take the last point; the others stop at 1 HP.
            float safe = 0f, lethal = 0f;
            for (int i = 1; i <= ActiveForm; i++)
            {
                var d = forms[i];
                float cost = d.healthDrainPerSecond() * hc.fullHealth * Time.fixedDeltaTime;
                if (d.healthCostCanKill) lethal += cost;
                else safe += cost;
            }
            hc.health -= Mathf.Min(safe, Mathf.Max(0f, hc.health - 1f));
            if (lethal <= 0f) return;
            if (hc.health > lethal)
            {
                hc.health -= lethal;
                return;
            }
            // The killing share goes through damage so the body dies the game's way.
            hc.TakeDamage(new DamageInfo
            {
                damage = lethal,
                position = body.corePosition,
                procCoefficient = 0f,
                damageType = DamageType.BypassArmor | DamageType.BypassBlock,
            });
        }
    }
}
