/*
 * On Awake, this finds or adds the shared ninja components and fills their settings with
 * delegates. The delegates test Lee's skill states and read the config keys when they are called,
 * not when they are set. The chakra component provides mastery to the body, and the gate input's
 * charging state feeds the chakra charge key.
 */
using RockLeeMod.Survivors.Lee.SkillStates;
using SurvivorFramework.Forms;
using SurvivorFramework.Ninja;
using SurvivorFramework.Resources;
using UnityEngine;

namespace RockLeeMod.Survivors.Lee.Components
{
    // Wires Lee into the shared ninja components: which states are primary attacks or own the
    // full body, smoke, wall-feet glow bones, the chakra aura and the chakra charge key.
    public class LeeNinja : MonoBehaviour
    {
        private void Awake()
        {
            var nb = gameObject.GetComponent<NinjaBody>() ?? gameObject.AddComponent<NinjaBody>();
            nb.settings.isPrimaryAttack = s => s is LeeCombo || s is LeeDashAttack;
            // Slowing applies only while a combo or dash attack is in its strike phase.
            nb.settings.primarySlowActive = s => s is LeeCombo c && c.InStrike || s is LeeDashAttack a && a.InStrike;
            nb.settings.ownsFullBody = s => s is LeeHurricane || s is LeeAirChase;
            nb.settings.airJump = null;
            nb.settings.spawnSmoke = LeeSurvivor.SpawnSmoke;

            var chakra = gameObject.GetComponent<NinjaChakra>() ?? gameObject.AddComponent<NinjaChakra>();
            // Read from the chakra component's mastery tracker on each call, falling back to 1
            // when there is none.
            nb.totalMastery = () => chakra.mastery ? chakra.mastery.totalMastery : 1;

            var glow = gameObject.GetComponent<NinjaWallFeetGlow>() ?? gameObject.AddComponent<NinjaWallFeetGlow>();
            glow.glowMaterial = LeeSurvivor.GlowMaterial;
            // These bone names are looked up exactly as written.
            glow.headBone = "2roc00t0 head";
            glow.footL = "2roc00t0 l foot"; glow.toeL = "2roc00t0 l toe0";
            glow.footR = "2roc00t0 r foot"; glow.toeR = "2roc00t0 r toe0";
            glow.solePrefixL = new[] { "2roc00t0 l foot", "2roc00t0 l toe" };
            glow.solePrefixR = new[] { "2roc00t0 r foot", "2roc00t0 r toe" };

            var aura = gameObject.GetComponent<NinjaChakraAura>() ?? gameObject.AddComponent<NinjaChakraAura>();
            // The aura shows while any gate is open. The FormController is fetched on each call,
            // so a controller added after this Awake is still found.
            aura.passive = () => { var f = GetComponent<FormController>(); return f && f.ActiveForm > 0; };
            aura.flameMat = LeeSurvivor.AuraFlameMaterial; aura.glowMat = LeeSurvivor.GlowMaterial; aura.bodyMat = LeeSurvivor.AuraBodyMaterial;

            chakra.chargeKeyHeld = () =>
            {
                var input = GetComponent<StackingFormInput>();
                // Charging continues while the stacking-form input reports it is charging, even
                // without the charge key.
                return Input.GetKey(LeeConfig.ChakraChargeKey.Value.MainKey) || (input && input.IsCharging);
            };
            chakra.chargeLayer = "Arms, Override";
            // The key is read on each call, so config changes take effect without restarting.
            chakra.hintKey = () => LeeConfig.ChakraChargeKey.Value.MainKey;
        }
    }
}
