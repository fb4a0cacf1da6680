/*
 * Starts the plugin. Awake first records the plugin info and points the static Log wrapper at the
 * plugin's logger. It then builds the content packs, hands the config file to the static Config
 * holder and runs the gameplay changes. The dependency attribute stops the loader from starting
 * this plugin when R2API is absent.
 */
using BepInEx;
using MonoMod.RuntimeDetour;
using UnityEngine;
using BepInEx.Configuration;
using PrimordialMithrix.Modules;

namespace PrimordialMithrix
{
    internal static class Log
    {
        /// <summary>
        /// Stays null until Init runs, so every Log call before then throws a
        /// NullReferenceException.
        /// </summary>
        private static BepInEx.Logging.ManualLogSource _logSource;

        internal static void Init(BepInEx.Logging.ManualLogSource logSource)
        {
            _logSource = logSource;
        }

        internal static void Debug(object data) => _logSource.LogDebug(data);
        internal static void Error(object data) => _logSource.LogError(data);
        internal static void Fatal(object data) => _logSource.LogFatal(data);
        internal static void Info(object data) => _logSource.LogInfo(data);
        internal static void Message(object data) => _logSource.LogMessage(data);
        internal static void Warning(object data) => _logSource.LogWarning(data);
    }

    [BepInDependency("com.bepis.r2api", BepInDependency.DependencyFlags.HardDependency)]
    [BepInPlugin("com.Renvirix.PrimordialMithrix", "PrimordialMithrix", "0.2.0")]
    public class PrimordialMithrixPlugin : BaseUnityPlugin
    {
        public static PluginInfo PInfo { get; private set; }

        public void Awake()
        {
            // PInfo is set before anything else, so later readers such as Assets.AssetBundlePath
            // find it already filled.
            PInfo = Info;
            // Logging is wired up before content setup, so messages from that setup have a
            // destination.
            Log.Init(Logger);

            new ContentPacks().Initialize();

            // cfg has to be assigned before SetupConfig, which reads the static field rather than
            // taking a parameter.
            PrimordialMithrix.Config.cfg = Config;
            PrimordialMithrix.Config.SetupConfig();

            new Changes.Main().Initialize();
        }
    }
    
    public static class Config
    {
        public static ConfigFile cfg;
        
        public static void SetupConfig()
        {
        }
    }
}
