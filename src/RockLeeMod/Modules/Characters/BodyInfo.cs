using UnityEngine;

namespace RockLeeMod.Modules.Characters
{
    // What a survivor sets on its body. Stats not listed here (attack speed, crit, jump power,
    // acceleration) keep the values of the game body the prefab is cloned from.
    public class BodyInfo
    {
        public string bodyName;
        public string bodyNameToken;
        public string subtitleNameToken;

        public Texture characterPortrait;
        public Color bodyColor;
        public float sortPosition;

        public GameObject crosshair;
        public GameObject podPrefab;

        public float maxHealth;
        public float healthGrowth;
        public float healthRegen;
        public float regenGrowth;
        public float damage;
        public float damageGrowth;
        public float moveSpeed;
        public float armor;
        public int jumpCount;

        // The survivor leaves it false, so the growth values above are used as they are.
        public bool autoCalculateLevelStats;
    }

    public class CustomRendererInfo
    {
        public string childName;
        public Material material;
    }
}
