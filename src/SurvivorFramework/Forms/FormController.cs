using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace SurvivorFramework.Forms
{
    // Single: only the active form is in effect. Stacking: forms 1..active are all in effect.
    public enum FormMode
    {
        Single,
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
        public FormMode mode = FormMode.Single;
        public BuffDef lockoutBuff;
        public Func<int, float, float> lockoutDuration;   // (peak form, seconds held) -> seconds
        // Index 0 is the base entry, "no form". It is filled here rather than in Awake so that a
        // component that runs its Awake first still finds it.
        public List<FormDef> forms = new List<FormDef> { new FormDef { id = "None", displayName = "None", color = Color.white } };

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
                var f = sender ? sender.GetComponent<FormController>() : null;
                if (!f || f.ActiveForm <= 0) return;
                for (int i = f.First; i <= f.ActiveForm; i++)
                {
                    var d = f.forms[i];
                    args.damageMultAdd += d.damage != null ? d.damage() : 0f;
                    args.moveSpeedMultAdd += d.speed != null ? d.speed() : 0f;
                    args.attackSpeedMultAdd += d.attackSpeed != null ? d.attackSpeed() : 0f;
                }
            };
        }

        // The lowest form in effect while one is active.
        private int First => mode == FormMode.Stacking ? 1 : ActiveForm;

        private CharacterBody Body => body ? body : body = GetComponent<CharacterBody>();

        // True while the lockout buff is on; nothing opens then.
        public bool Locked => lockoutBuff && Body && Body.HasBuff(lockoutBuff);

        public void Request(int form)
        {
            if (form < 0 || form >= forms.Count || form == ActiveForm) return;
            if (form > 0 && Locked) return;
            int from = ActiveForm;
            if (from == 0)
            {
                peak = 0;
                openedAt = Time.time;
            }
            ActiveForm = form;
            peak = Mathf.Max(peak, form);
            if (Body)
            {
                // Closing after a form was open puts the lockout on, timed by the peak form and
                // the seconds since the first one opened.
                if (form == 0 && lockoutBuff && lockoutDuration != null)
                {
                    float secs = lockoutDuration(peak, Time.time - openedAt);
                    if (secs > 0f) Body.AddTimedBuff(lockoutBuff, secs);
                }
                for (int i = 1; i < forms.Count; i++)
                {
                    var buff = forms[i].buff;
                    bool on = form > 0 && i >= First && i <= form;
                    if (!buff || on == Body.HasBuff(buff)) continue;
                    if (on) Body.AddBuff(buff);
                    else Body.RemoveBuff(buff);
                }
                Body.RecalculateStats();
            }
            onFormChanged?.Invoke(from, form);
        }

        private void FixedUpdate()
        {
            var hc = Body ? Body.healthComponent : null;
            if (ActiveForm <= 0 || !hc || !hc.alive) return;
            // Each form drains its share of max health per second. Only the shares of forms whose
            // cost can kill may take the last point; the others stop at 1 HP.
            float safe = 0f, lethal = 0f;
            for (int i = First; i <= ActiveForm; i++)
            {
                var d = forms[i];
                float cost = (d.healthDrainPerSecond != null ? d.healthDrainPerSecond() : 0f) * hc.fullHealth * Time.fixedDeltaTime;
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
                position = Body.corePosition,
                procCoefficient = 0f,
                damageType = DamageType.BypassArmor | DamageType.BypassBlock,
            });
        }
    }
}
