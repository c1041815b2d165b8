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

namespace Example
{
    // The host's part and no more: start the plug-in like BepInEx, load the content like the game, build a stage
    // with the player's survivor, then play the commands read from standard input, one a line.
    public static class Program
    {
        private const float StepTime = 0.02f;

        private static readonly string[] Buttons = { "primary", "secondary", "utility", "special", "jump" };
        private static readonly SkillSlot[] Slots = { SkillSlot.Primary, SkillSlot.Secondary, SkillSlot.Utility, SkillSlot.Special };
        // Labels are kept by body, so a destroyed body still has its name.
        private static readonly Dictionary<UnityEngine.Object, string> labels = new Dictionary<UnityEngine.Object, string>(ReferenceEqualityComparer.Instance);
        private static readonly List<CharacterBody> leeBodies = new List<CharacterBody>();
        private static readonly List<CharacterBody> enemies = new List<CharacterBody>();
        private static readonly Dictionary<EntityStateMachine, EntityState> lastStates = new Dictionary<EntityStateMachine, EntityState>();
        private static readonly Dictionary<CharacterBody, HashSet<BuffDef>> buffsSeen = new Dictionary<CharacterBody, HashSet<BuffDef>>();
        private static readonly HashSet<string> held = new HashSet<string>();
        private static CharacterBody lee;
        private static HUD hud;
        private static Vector3 move, aim = Vector3.forward;
        private static bool sprint;

        public static void Main()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            GlobalEventManager.onServerDamageDealt += r => Print($"dmg {Label(r.attackerBody)} -> {Label(r.victimBody)} {r.damageDealt:0.#} [{r.damageInfo.damageType.damageType}] hp {r.victim.health:0.#}");
            CharacterBody.onBuffChanged += (body, buff, gained) =>
            {
                if (!buffsSeen.TryGetValue(body, out var seen))
                    buffsSeen[body] = seen = new HashSet<BuffDef>();
                seen.Add(buff);
                Print($"buff {(gained ? "+" : "-")}{buff.name} {Label(body)} x{body.GetBuffCount(buff)}");
            };
            Util.onPlaySound += (sound, source) => Print($"sound {sound} {Label(source)}");

            // BepInEx finds the [BepInPlugin] class in the mod's DLL and starts it; the game then loads the
            // content packs, which also fires RoR2Application.onLoad.
            BepInEx.Bootstrap.Chainloader.Start(Path.Combine(AppContext.BaseDirectory, "RockLeeMod.dll"));
            ContentManager.LoadContent();

            // The stage: a ground plane whose top is y = 0; `wall` adds more boxes.
            AddBox("Ground", new Vector3(0f, -5f, 0f), new Vector3(2000f, 10f, 2000f));

            var survivor = SurvivorCatalog.allSurvivorDefs.FirstOrDefault(s => s.bodyPrefab && s.bodyPrefab.name == "RockLeeBody");
            if (!survivor)
            {
                Print("no survivor with the body RockLeeBody");
                return;
            }
            var masterObject = new GameObject("PlayerMaster");
            var master = masterObject.AddComponent<CharacterMaster>();
            masterObject.AddComponent<PlayerCharacterMasterController>();
            master.bodyPrefab = survivor.bodyPrefab;
            master.teamIndex = TeamIndex.Player;
            lee = master.SpawnBody(Vector3.zero, Quaternion.identity);
            labels[lee] = labels[lee.gameObject] = "Lee";
            leeBodies.Add(lee);
            LocalUserManager.SetFirstLocalUser(new LocalUser { cachedMaster = master, cachedBody = lee });
            // The game's HUD builds its container and skill icons when it wakes; it follows the master's body.
            hud = new GameObject("HUD").AddComponent<HUD>();
            hud.targetMaster = master;
            Print($"spawned {Language.GetString(survivor.displayNameToken)} ({survivor.bodyPrefab.name})");
            PollStates();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try
                {
                    Run(line);
                }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
                {
                    Print($"? cannot read '{line.Trim()}': {e.Message}");
                }
            }
        }

        private static void Run(string line)
        {
            var hash = line.IndexOf('#');
            var a = (hash >= 0 ? line.Substring(0, hash) : line).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0)
                return;
            float F(int i) => float.Parse(a[i], CultureInfo.InvariantCulture);
            switch (a[0])
            {
                case "enemy":
                    var body = Spawn(LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/LemurianBody"), F(1), F(2), "E");
                    if (a.Length > 3)
                    {
                        body.baseMaxHealth = F(3);
                        body.levelMaxHealth = 0f;
                        body.RecalculateStats();
                        body.healthComponent.health = body.healthComponent.fullHealth;
                    }
                    Print($"{Label(body)} at {V(body.transform.position)} hp {body.healthComponent.health:0.#}");
                    break;
                case "ai":
                    var aiMaster = UnityEngine.Object.Instantiate(MasterCatalog.FindMasterPrefab("RockLeeMonsterMaster")).GetComponent<CharacterMaster>();
                    aiMaster.teamIndex = TeamIndex.Monster;
                    var ai = aiMaster.SpawnBody(new Vector3(F(1), 0f, F(2)), Quaternion.identity);
                    labels[ai] = labels[ai.gameObject] = "AI" + (enemies.Count + 1);
                    enemies.Add(ai);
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
                    Press(a[1], true);
                    Step();
                    Press(a[1], false);
                    break;
                case "wait":
                    for (var n = Mathf.RoundToInt(F(1) / StepTime); n > 0; n--)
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
        private static void Press(string key, bool down)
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

        private static void Step()
        {
            if (lee)
            {
                // The player's controller would fill the bank from the device; the state behind justPressed needs a
                // push every step.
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
        private static void PollStates()
        {
            foreach (var body in leeBodies.Where(b => b))
            {
                foreach (var machine in body.GetComponents<EntityStateMachine>())
                {
                    if (lastStates.TryGetValue(machine, out var last) && last == machine.state)
                        continue;
                    lastStates[machine] = machine.state;
                    Print($"{Label(body)} {machine.customName} -> {machine.state?.GetType().Name}");
                }
            }
        }

        private static void Status()
        {
            if (lee)
            {
                var h = lee.healthComponent;
                Print($"Lee pos {V(lee.transform.position)} vel {V(lee.characterMotor.velocity)} grounded {lee.characterMotor.isGrounded} hp {h.health:0.#}/{h.fullHealth:0.#}");
                Print($"  stats damage {lee.damage:0.##} move {lee.moveSpeed:0.##} attack {lee.attackSpeed:0.##} armor {lee.armor:0.##} sprinting {lee.isSprinting}");
                Print($"  buffs {Buffs(lee)}");
                Print($"  states {States(lee)}");
                foreach (var s in lee.skillLocator.allSkills)
                {
                    var slot = Slots.Where(x => lee.skillLocator.GetSkill(x) == s).Select(x => x.ToString()).FirstOrDefault() ?? s.skillName;
                    Print($"  skill {slot} {s.skillDef?.skillName} stock {s.stock}/{s.maxStock} cd {s.cooldownRemaining:0.##}");
                }
            }
            else
                Print("Lee is gone");
            if (hud)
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
        private static void PrintHud(Transform parent, string indent)
        {
            for (var i = 0; i < parent.childCount; i++)
            {
                var child = parent.GetChild(i);
                var parts = new List<string> { child.name };
                var icon = child.GetComponent<SkillIcon>();
                var image = child.GetComponent<Image>();
                var text = child.GetComponent<Text>();
                if (icon)
                    parts.Add($"skill {icon.targetSkill?.skillDef?.skillName ?? "-"} icon {(icon.iconImage && icon.iconImage.sprite ? icon.iconImage.sprite.name : "-")}");
                if (image)
                    parts.Add($"fill {image.fillAmount:0.##}");
                if (text)
                    parts.Add($"'{text.text}'");
                if (!child.gameObject.activeSelf)
                    parts.Add("(hidden)");
                Print(indent + string.Join(" ", parts));
                PrintHud(child, indent + "  ");
            }
        }

        private static string States(CharacterBody body) =>
            string.Join(" ", body.GetComponents<EntityStateMachine>().Select(m => $"{m.customName}={m.state?.GetType().Name}"));

        private static string Buffs(CharacterBody body) =>
            !buffsSeen.TryGetValue(body, out var seen) ? "-" :
            string.Join(" ", seen.Where(b => body.GetBuffCount(b) > 0).Select(b => $"{b.name}x{body.GetBuffCount(b)}").DefaultIfEmpty("-"));

        private static CharacterBody Spawn(GameObject template, float x, float z, string prefix)
        {
            var body = UnityEngine.Object.Instantiate(template, new Vector3(x, 0f, z), Quaternion.identity).GetComponent<CharacterBody>();
            body.teamComponent.teamIndex = TeamIndex.Monster;
            labels[body] = labels[body.gameObject] = prefix + (enemies.Count + 1);
            enemies.Add(body);
            return body;
        }

        private static void AddBox(string name, Vector3 center, Vector3 size)
        {
            var box = new GameObject(name) { layer = 11 };
            box.transform.position = center;
            box.AddComponent<BoxCollider>().size = size;
        }

        private static string Label(Component c) => c ? Label(c.gameObject) : c is null ? "-" : labels.GetValueOrDefault(c, "-");

        private static string Label(GameObject go) => !go ? "-" : labels.TryGetValue(go, out var label) ? label : go.name.Replace("(Clone)", "");

        private static string V(Vector3 v) => $"({v.x:0.##}, {v.y:0.##}, {v.z:0.##})";

        private static void Print(string text) => Console.WriteLine($"[t={Time.time:0.00}] {text}");
    }
}
