// Stand-in for the game's ChildLocator: named transforms of a model.
using System;
using UnityEngine;

public class ChildLocator : MonoBehaviour
{
    [Serializable]
    public struct NameTransformPair
    {
        public string name;
        public Transform transform;
    }

    public NameTransformPair[] transformPairs = new NameTransformPair[0];

    public Transform FindChild(string childName) => Array.Find(transformPairs, p => p.name == childName).transform;
}
