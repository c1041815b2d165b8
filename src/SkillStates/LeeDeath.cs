/*
 * Death keeps the body in place and plays the Death clip on the full-body layer.
 */
using EntityStates;
using UnityEngine;

namespace RockLeeMod.Survivors.Lee.SkillStates
{
    // Death plays the Death clip; the body is not destroyed automatically.
    public class LeeDeath : GenericCharacterDeath
    {
        public override bool shouldAutoDestroy { get { return false; } }

        public override void PlayDeathAnimation(float crossfadeDuration = 0.1f)
        {
            var anim = GetModelAnimator();
            // No animator, or no such layer, means no death clip plays.
            if (!anim) return;

            var layer = anim.GetLayerIndex("FullBody, Override");
            if (layer >= 0)
            {
                anim.CrossFadeInFixedTime("Death", 0.1f, layer);
            }
        }
    }
}
