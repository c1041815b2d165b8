// Stand-in for the Unity engine: AssetBundle, reading placeholder art from a plain text file.
// Format: one asset or prefab object a line ('#' starts a comment line), fields separated by '|', the first
// a kind and a name (names may hold spaces):
//   texture NAME: a blank 1 x 1 Texture2D. sprite NAME: a Sprite and its blank Texture2D, both named NAME.
//   material NAME | color R G B A: a Material.
//   prefab NAME | FIELDS: a prefab's root object. object NAME | in PARENT | FIELDS: an object of the last
//   prefab, under its object named PARENT (under the root without 'in').
// Object fields, all optional: pos X Y Z; scale X Y Z; layer N; skinned MAT (a SkinnedMeshRenderer);
//   capsule CX CY CZ R H (an upright CapsuleCollider: centre, radius, height);
//   animator LAYER; LAYER; ... (an Animator with these layer names); locate [KEY] (listed in the root's
//   ChildLocator under KEY, or under its own name).
// Prefabs are built under Engine.PrefabRoot, so none of their components runs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine;

public class AssetBundle : Object
{
    private readonly List<Object> assets = new List<Object>();

    public static AssetBundle LoadFromFile(string path)
    {
        var bundle = new AssetBundle { m_Name = Path.GetFileName(path) };
        GameObject root = null;
        foreach (string line in File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0 && l[0] != '#'))
        {
            string[] fields = line.Split('|');
            var (kind, name) = Split(fields[0]);
            var o = fields.Skip(1).Select(Split).ToDictionary(f => f.key, f => f.rest);
            if (kind == "texture" || kind == "sprite")
            {
                var tex = new Texture2D(1, 1) { m_Name = name };
                bundle.assets.Add(tex);
                if (kind == "sprite")
                {
                    bundle.assets.Add(new Sprite { m_Name = name });
                }
            }
            else if (kind == "material")
            {
                float[] c = Numbers(o["color"]);
                bundle.assets.Add(new Material { m_Name = name, color = new Color(c[0], c[1], c[2], c[3]) });
            }
            else
            {
                var g = new GameObject(name);
                if (kind == "prefab")
                {
                    bundle.assets.Add(root = g);
                }
                g.transform.Place(kind == "prefab" ? Engine.PrefabRoot
                    : o.TryGetValue("in", out string parent) ? root.GetComponentsInChildren<Transform>(true).First(t => t.name == parent) : root.transform);
                bundle.Build(g, o, root);
            }
        }
        return bundle;
    }

    private void Build(GameObject g, Dictionary<string, string> o, GameObject root)
    {
        foreach (var f in o)
        {
            float[] n = new[] { "pos", "scale", "layer", "capsule" }.Contains(f.Key) ? Numbers(f.Value) : null;
            Vector3 v = n?.Length > 2 ? new Vector3(n[0], n[1], n[2]) : default;
            switch (f.Key)
            {
                case "pos": g.transform.localPosition = v; break;
                case "scale": g.transform.localScale = v; break;
                case "layer": g.layer = (int)n[0]; break;
                case "skinned": g.AddComponent<SkinnedMeshRenderer>().sharedMaterial = LoadAsset<Material>(f.Value); break;
                case "animator": g.AddComponent<Animator>().layerNames = f.Value.Split(';').Select(s => s.Trim()).ToArray(); break;
                case "capsule":
                    var c = g.AddComponent<CapsuleCollider>();
                    (c.center, c.radius, c.height) = (v, n[3], n[4]);
                    break;
                case "locate":
                    ChildLocator loc = root.GetComponent<ChildLocator>() ?? root.AddComponent<ChildLocator>();
                    var pair = new ChildLocator.NameTransformPair { name = f.Value.Length > 0 ? f.Value : g.name, transform = g.transform };
                    loc.transformPairs = loc.transformPairs.Append(pair).ToArray();
                    break;
            }
        }
    }

    private static (string key, string rest) Split(string field)
    {
        string[] w = field.Trim().Split(new[] { ' ' }, 2);
        return (w[0], w.Length > 1 ? w[1].Trim() : "");
    }

    private static float[] Numbers(string s) => s.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();

    // One name may hold several assets (a sprite and its texture); the first of the asked type is given.
    public T LoadAsset<T>(string name) where T : Object => assets.OfType<T>().FirstOrDefault(a => a.name.Equals(name, StringComparison.OrdinalIgnoreCase));
}
