using BepInEx;
using RockLeeMod.Survivors.Lee;

namespace RockLeeMod
{
    // The mod's start: the loader creates this class and calls Awake, which builds Rock Lee and
    // hands everything he adds to the game as one content pack.
    [BepInPlugin(MODUID, MODNAME, MODVERSION)]
    public class RockLeePlugin : BaseUnityPlugin
    {
        public const string MODUID = "com.brilerel.RockLeeMod";
        public const string MODNAME = "RockLeeMod";
        public const string MODVERSION = "1.0.0";

        // Asset finds the bundle beside this plug-in's file.
        public static RockLeePlugin instance;

        private void Awake()
        {
            instance = this;
            // The logger and config file go to the Modules first: the survivor binds its config
            // and may log while it is built.
            Log.Init(Logger);
            Modules.Config.MyConfig = Config;
            new LeeSurvivor().Initialize();
            new Modules.ContentPacks().Initialize();
        }
    }
}
