// Stand-in for the MonoMod hook class On.RoR2.HealthComponent: the TakeDamage hook chain.
namespace On.RoR2
{
    public static class HealthComponent
    {
        public delegate void orig_TakeDamage(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        public delegate void hook_TakeDamage(orig_TakeDamage orig, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);

        public static event hook_TakeDamage TakeDamage;

        // The hook added last runs first and reaches the original through the ones before it.
        internal static void Invoke(orig_TakeDamage original, global::RoR2.HealthComponent self, global::RoR2.DamageInfo info)
        {
            orig_TakeDamage call = original;
            if (TakeDamage != null)
            {
                foreach (hook_TakeDamage hook in TakeDamage.GetInvocationList())
                {
                    orig_TakeDamage inner = call;
                    call = (s, i) => hook(inner, s, i);
                }
            }
            call(self, info);
        }
    }
}
