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
        public Color bodyColor = Color.white;
        public float sortPosition = 100f;

        public GameObject crosshair;
        public GameObject podPrefab;

        public float maxHealth = 100f;
        public float healthGrowth;
        public float healthRegen = 1f;
        public float regenGrowth;
        public float damage = 12f;
        public float damageGrowth;
        public float moveSpeed = 7f;
        public float armor;
        public int jumpCount = 1;

        // When set, the growth values above are replaced by the usual share of the base values.
        public bool autoCalculateLevelStats = true;
    }

    public class CustomRendererInfo
    {
        public string childName;
        public Material material;
    }
}
