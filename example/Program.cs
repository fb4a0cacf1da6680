/*
 * Plays the host's part and no more: what the mod loader and the game do to start the plug-in, in
 * their order. The loader checks the plug-in's hard dependencies, creates the plug-in with its Info,
 * Logger and a settings file under BepInEx/config, and calls Awake; the game's content manager then
 * loads the content packs and the game raises RoR2Application.onLoad. Main prints the summary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using PrimordialMithrix;
using R2API;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;

public static class Host
{
    public class Started
    {
        public BaseUnityPlugin plugin;
        public ContentPack contentPack;
        public string configPath;
        public List<string> log = new List<string>();
    }

    /// <summary>
    /// Starts the plug-in with its settings file under folder, or returns null when a hard
    /// dependency is missing.
    /// </summary>
    public static Started Start(string folder)
    {
        Type pluginType = typeof(PrimordialMithrixPlugin);
        BepInPlugin metadata = pluginType.GetCustomAttribute<BepInPlugin>();
        List<string> loaded = new[] { typeof(R2APIPlugin), pluginType }.Select(t => t.GetCustomAttribute<BepInPlugin>().GUID).ToList();
        foreach (BepInDependency dependency in pluginType.GetCustomAttributes<BepInDependency>())
        {
            if ((dependency.Flags & BepInDependency.DependencyFlags.HardDependency) != 0 && !loaded.Contains(dependency.DependencyGUID))
            {
                Console.WriteLine("[Error  :BepInEx] " + metadata.Name + " needs " + dependency.DependencyGUID + ", which is missing");
                return null;
            }
        }

        Started started = new Started { configPath = Path.Combine(folder, "BepInEx", "config", metadata.GUID + ".cfg") };
        ManualLogSource logger = new ManualLogSource(metadata.Name);
        logger.LogEvent += (level, data) => started.log.Add(level + ": " + data);
        GameObject manager = new GameObject("BepInEx_Manager");
        manager.SetActive(false);
        UnityEngine.Object.DontDestroyOnLoad(manager);
        started.plugin = (BaseUnityPlugin)manager.AddComponent(pluginType);
        started.plugin.Info = new PluginInfo { Metadata = metadata, Location = pluginType.Assembly.Location };
        started.plugin.Logger = logger;
        started.plugin.Config = new ConfigFile(started.configPath, true);
        pluginType.GetMethod("Awake").Invoke(started.plugin, null);

        started.contentPack = ContentManager.LoadContentPacks().Single();
        RoR2Application.onLoad?.Invoke();
        return started;
    }

    public static void Main()
    {
        Started started = Start(Directory.GetCurrentDirectory());
        if (started == null)
        {
            Environment.Exit(1);
        }
        Console.WriteLine();
        Console.WriteLine("Detours installed:   " + PrimordialMithrix.Changes.Main.hooks.Count + " hooks, " + PrimordialMithrix.Changes.Main.ILhooks.Count + " IL hooks");
        Console.WriteLine("Content pack:        " + started.contentPack.identifier + ": " + started.contentPack.effectDefs.Length + " effect defs, "
            + started.contentPack.buffDefs.Length + " buff defs, " + started.contentPack.projectilePrefabs.Length + " projectile prefabs");
        Console.WriteLine("Karma triggers:      " + KarmaManager.karmaTriggers.Count + " in KarmaManager after load");
        Console.WriteLine("Settings file:       " + started.configPath);
    }
}
