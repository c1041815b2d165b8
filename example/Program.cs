using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using EntityStates;
using RoR2;
using RoR2.ContentManagement;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;

namespace RockLeeMod.Example
{
    // Reads the commands from standard input, one a line, and plays them on the host.
    public static class Program
    {
        public static void Main()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            var host = new Host(Console.Out);
            string line;
            while ((line = Console.ReadLine()) != null)
                host.Run(line);
        }
    }

    // The host's part and no more: start the plug-in like BepInEx, load the content like the game, build a stage
    // with the player's survivor, then play commands. The plug-in and the content load once per process, as in
    // the game; each new host builds its own stage and player.
    public class Host
    {
        private static readonly string[] Buttons = { "primary", "secondary", "utility", "special", "jump" };
        private static readonly SkillSlot[] Slots = { SkillSlot.Primary, SkillSlot.Secondary, SkillSlot.Utility, SkillSlot.Special };
        // The events print on the newest host.
        private static Host current;
        // Labels are kept by body too, so a destroyed body still has its name.
        private readonly Dictionary<UnityEngine.Object, string> labels = new Dictionary<UnityEngine.Object, string>(ReferenceEqualityComparer.Instance);
        private readonly List<CharacterBody> leeBodies = new List<CharacterBody>();
        public readonly List<CharacterBody> enemies = new List<CharacterBody>();
        private readonly Dictionary<EntityStateMachine, EntityState> lastStates = new Dictionary<EntityStateMachine, EntityState>();
        private readonly Dictionary<CharacterBody, HashSet<BuffDef>> buffsSeen = new Dictionary<CharacterBody, HashSet<BuffDef>>();
        private readonly HashSet<string> held = new HashSet<string>();
        private readonly TextWriter output;
        public CharacterBody lee;
        public HUD hud;
        private Vector3 move, aim = Vector3.forward;
        private bool sprint;

        static Host()
        {
            GlobalEventManager.onServerDamageDealt += r => current.Print($"dmg {current.Label(r.attackerBody)} -> {current.Label(r.victimBody)} {r.damageDealt:0.#} [{r.damageInfo.damageType.damageType}] hp {r.victim.health:0.#}");
            CharacterBody.onBuffChanged += (body, buff, gained) =>
            {
                if (!current.buffsSeen.TryGetValue(body, out var seen))
                    current.buffsSeen[body] = seen = new HashSet<BuffDef>();
                seen.Add(buff);
                current.Print($"buff {(gained ? "+" : "-")}{buff.name} {current.Label(body)} x{body.GetBuffCount(buff)}");
            };
            Util.onPlaySound += (sound, source) => current.Print($"sound {sound} {current.Label(source)}");

            // BepInEx finds the [BepInPlugin] class in the mod's DLL and starts it; the game then loads the
            // content packs, which also fires RoR2Application.onLoad.
            BepInEx.Bootstrap.Chainloader.Start(Path.Combine(AppContext.BaseDirectory, "RockLeeMod.dll"));
            ContentManager.LoadContent();
        }

        public Host(TextWriter output)
        {
            this.output = output;
            current = this;
            // The stage: a ground plane whose top is y = 0; `wall` adds more boxes.
            AddBox("Ground", new Vector3(0f, -5f, 0f), new Vector3(2000f, 10f, 2000f));

            var survivor = SurvivorCatalog.allSurvivorDefs.FirstOrDefault(s => s.bodyPrefab && s.bodyPrefab.name == "RockLeeBody");
            if (!survivor)
                throw new InvalidOperationException("no survivor with the body RockLeeBody");
            var masterObject = new GameObject("PlayerMaster");
            var master = masterObject.AddComponent<CharacterMaster>();
            masterObject.AddComponent<PlayerCharacterMasterController>();
            master.bodyPrefab = survivor.bodyPrefab;
            master.teamIndex = TeamIndex.Player;
            lee = master.SpawnBody(Vector3.zero, Quaternion.identity);
            labels[lee] = labels[lee.gameObject] = "Lee";
            leeBodies.Add(lee);
            LocalUserManager.SetFirstLocalUser(new LocalUser { cachedMaster = master });
            // The game's HUD builds its container and skill icons when it wakes; it follows the master's body.
            hud = new GameObject("HUD").AddComponent<HUD>();
            hud.targetMaster = master;
            Print($"spawned {Language.GetString(survivor.displayNameToken)} ({survivor.bodyPrefab.name})");
            PollStates();
        }

        // One command line; a line it cannot read prints why, and the run goes on.
        public void Run(string line)
        {
            try
            {
                Do(line);
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                Print($"? cannot read '{line.Trim()}': {(e is IndexOutOfRangeException ? "a value is missing or out of range" : e.Message)}");
            }
        }

        private void Do(string line)
        {
            var hash = line.IndexOf('#');
            var a = (hash >= 0 ? line.Substring(0, hash) : line).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0)
                return;
            float F(int i) => float.Parse(a[i], CultureInfo.InvariantCulture);
            switch (a[0])
            {
                case "enemy":
                    var body = Track(UnityEngine.Object.Instantiate(LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/LemurianBody"), new Vector3(F(1), 0f, F(2)), Quaternion.identity).GetComponent<CharacterBody>(), "E");
                    body.teamComponent.teamIndex = TeamIndex.Monster;
                    if (a.Length > 3)
                    {
                        body.baseMaxHealth = F(3);
                        body.levelMaxHealth = 0f;
                    }
                    body.RecalculateStats();
                    body.healthComponent.health = body.healthComponent.fullHealth;
                    Print($"{Label(body)} at {V(body.transform.position)} hp {body.healthComponent.health:0.#}");
                    break;
                case "ai":
                    var aiMaster = UnityEngine.Object.Instantiate(MasterCatalog.FindMasterPrefab("RockLeeMonsterMaster")).GetComponent<CharacterMaster>();
                    aiMaster.teamIndex = TeamIndex.Monster;
                    var ai = Track(aiMaster.SpawnBody(new Vector3(F(1), 0f, F(2)), Quaternion.identity), "AI");
                    leeBodies.Add(ai);
                    Print($"{Label(ai)} at {V(ai.transform.position)}");
                    PollStates();
                    break;
                case "wall":
                    AddBox("Wall", new Vector3(F(1), F(2), F(3)), new Vector3(F(4), F(5), F(6)));
                    break;
                case "aim":
                    aim = new Vector3(F(1), F(2), F(3)).normalized;
                    break;
                case "move":
                    move = Vector3.ClampMagnitude(new Vector3(F(1), 0f, F(2)), 1f);
                    break;
                case "sprint":
                    sprint = a[1] == "on" ? true : a[1] == "off" ? false : throw new FormatException("sprint takes on or off");
                    break;
                case "down":
                case "up":
                    Press(a[1], a[0] == "down");
                    break;
                case "tap":
                    // A step with the key down and one with it up, so two taps in a row are two presses.
                    Press(a[1], true);
                    Step();
                    Press(a[1], false);
                    Step();
                    break;
                case "wait":
                    for (var n = Mathf.RoundToInt(F(1) / 0.02f); n > 0; n--)
                        Step();
                    break;
                case "loadout":
                    // The pick the character select makes before a run: variant N of the slot's family.
                    var skill = lee.skillLocator.GetSkill(Slots[Array.IndexOf(Buttons, a[1])]);
                    skill.SetBaseSkill(skill.skillFamily.variants[int.Parse(a[2])].skillDef);
                    Print($"{a[1]} is {skill.skillDef.skillName}");
                    break;
                case "status":
                    Status();
                    break;
                default:
                    Print($"? unknown command '{a[0]}'");
                    break;
            }
        }

        // Buttons go to the player's input bank each step; any other name must be a key of the key table.
        private void Press(string key, bool down)
        {
            if (Buttons.Contains(key))
            {
                if (down)
                    held.Add(key);
                else
                    held.Remove(key);
            }
            else if (Enum.TryParse<KeyCode>(key, true, out var code) && !char.IsDigit(key[0]))
                Input.SetKey(code, down);
            else
                throw new FormatException($"unknown key '{key}'");
        }

        private void Step()
        {
            if (lee)
            {
                // As the player's controller does: each button is pushed every step, so justPressed works.
                var bank = lee.inputBank;
                bank.moveVector = move;
                bank.aimDirection = aim;
                bank.skill1.PushState(held.Contains("primary"));
                bank.skill2.PushState(held.Contains("secondary"));
                bank.skill3.PushState(held.Contains("utility"));
                bank.skill4.PushState(held.Contains("special"));
                bank.jump.PushState(held.Contains("jump"));
                bank.sprint.PushState(sprint);
            }
            UnityEngine.Engine.Step();
            PollStates();
        }

        // Entered states are seen by polling each machine of every Rock Lee body once a step.
        private void PollStates()
        {
            foreach (var body in leeBodies.Where(b => b))
            {
                foreach (var machine in body.GetComponents<EntityStateMachine>())
                {
                    // A machine has no state until its first step.
                    if (machine.state == null || lastStates.TryGetValue(machine, out var last) && last == machine.state)
                        continue;
                    lastStates[machine] = machine.state;
                    Print($"{Label(body)} {machine.customName} -> {machine.state.GetType().Name}");
                }
            }
        }

        private void Status()
        {
            // Lee's body stays after his death, so it is always there.
            var h = lee.healthComponent;
            Print($"Lee pos {V(lee.transform.position)} vel {V(lee.characterMotor.velocity)} grounded {lee.characterMotor.isGrounded} hp {h.health:0.#}/{h.fullHealth:0.#}");
            Print($"  stats damage {lee.damage:0.##} move {lee.moveSpeed:0.##} attack {lee.attackSpeed:0.##} armor {lee.armor:0.##} sprinting {lee.isSprinting}");
            Print($"  buffs {Buffs(lee)}");
            Print($"  states {States(lee)}");
            // The model parts showing, and the clip last played on each animator layer.
            var model = lee.modelLocator.modelTransform;
            Print($"  model {string.Join(" ", model.GetComponent<CharacterModel>().baseRendererInfos.Where(r => r.renderer && r.renderer.gameObject.activeInHierarchy).Select(r => r.renderer.name))}");
            var animator = model.GetComponent<Animator>();
            Print($"  clips {string.Join(" ", animator.layerNames.Select((l, i) => $"[{l}]={animator.GetPlayedState(i) ?? "-"}"))}");
            foreach (var s in lee.skillLocator.allSkills)
            {
                var slot = Slots.Where(x => lee.skillLocator.GetSkill(x) == s).Select(x => x.ToString()).FirstOrDefault() ?? s.skillName;
                Print($"  skill {slot} {s.skillDef?.skillName} stock {s.stock}/{s.maxStock} cd {s.cooldownRemaining:0.##}");
            }
            PrintHud(hud.mainContainer.transform, "  hud ");
            foreach (var e in enemies)
            {
                if (!e)
                    Print($"{labels[e]} is gone");
                else
                    Print($"{Label(e)} pos {V(e.transform.position)} hp {e.healthComponent.health:0.#}/{e.healthComponent.fullHealth:0.#} alive {e.healthComponent.alive} buffs {Buffs(e)} states {States(e)}");
            }
        }

        // Every element under the HUD's main container: skill icons, bars and hint texts.
        private void PrintHud(Transform parent, string indent)
        {
            for (var i = 0; i < parent.childCount; i++)
            {
                var child = parent.GetChild(i);
                var line = indent + child.name;
                var icon = child.GetComponent<SkillIcon>();
                var image = child.GetComponent<Image>();
                var text = child.GetComponent<Text>();
                if (icon)
                    line += $" skill {icon.targetSkill?.skillDef?.skillName ?? "-"} icon {(icon.iconImage.sprite ? icon.iconImage.sprite.name : "-")}";
                else if (image)
                    line += $" fill {image.fillAmount:0.##}";
                if (text)
                    line += $" '{text.text}'";
                Print(line + (child.gameObject.activeSelf ? "" : " (hidden)"));
                PrintHud(child, indent + "  ");
            }
        }

        private string States(CharacterBody body) =>
            string.Join(" ", body.GetComponents<EntityStateMachine>().Select(m => $"{m.customName}={m.state?.GetType().Name}"));

        private string Buffs(CharacterBody body) =>
            !buffsSeen.TryGetValue(body, out var seen) ? "-" :
            string.Join(" ", seen.Where(b => body.GetBuffCount(b) > 0).Select(b => $"{b.name}x{body.GetBuffCount(b)}").DefaultIfEmpty("-"));

        private CharacterBody Track(CharacterBody body, string prefix)
        {
            labels[body] = labels[body.gameObject] = prefix + (enemies.Count + 1);
            enemies.Add(body);
            return body;
        }

        private void AddBox(string name, Vector3 center, Vector3 size)
        {
            var box = new GameObject(name) { layer = 11 };
            box.transform.position = center;
            box.AddComponent<BoxCollider>().size = size;
        }

        private string Label(Component c) => c ? Label(c.gameObject) : "-";

        private string Label(GameObject go) => !go ? "-" : labels.TryGetValue(go, out var label) ? label : go.name.Replace("(Clone)", "");

        private string V(Vector3 v) => $"({v.x:0.##}, {v.y:0.##}, {v.z:0.##})";

        private void Print(string text) => output.WriteLine($"[t={Time.time:0.00}] {text}");
    }
}
