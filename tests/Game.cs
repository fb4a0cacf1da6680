/*
 * Test helpers: the plug-in is started once per test run through the example host's own routine
 * (its hooks and statics are global, so tests never run in parallel), and every test begins in a
 * fresh scene with a karma manager, a phase counter and a run, then builds the characters it needs.
 */
using System;
using System.IO;
using RoR2;
using RoR2.Projectile;
using RoR2BepInExPack.GameAssetPathsBetter;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Game
{
    private static Host.Started started;

    public static Host.Started Started
    {
        get
        {
            if (started == null)
            {
                string folder = Path.Combine(Path.GetTempPath(), "PrimordialMithrixTests");
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
                started = Host.Start(folder);
            }
            return started;
        }
    }

    public static KarmaManager karmaManager;

    /// <summary>
    /// Starts the plug-in if needed and clears everything a previous test left in the scene.
    /// </summary>
    public static void NewScene(int karma = 0, int phase = 1)
    {
        _ = Started;
        StandInEngine.UnloadScene();
        Physics.ground.Clear();
        ProjectileManager.instance.fired.Clear();
        EffectManager.spawned.Clear();
        BlastAttack.fired.Clear();
        NetworkServer.spawned.Clear();
        NetworkServer.active = true;
        karmaManager = new GameObject("KarmaManager").AddComponent<KarmaManager>();
        karmaManager.Start();
        karmaManager.karma = karma;
        new GameObject("PhaseCounter").AddComponent<PhaseCounter>().phase = phase;
        new GameObject("Run").AddComponent<Run>();
    }

    /// <summary>
    /// A master with a body spawned from a fresh body prefab of that name.
    /// </summary>
    public static CharacterBody Spawn(string bodyName, Vector3 position, TeamIndex team = TeamIndex.Monster, bool player = false)
    {
        GameObject masterObject = new GameObject(bodyName.Replace("Body", "Master"));
        CharacterMaster master = masterObject.AddComponent<CharacterMaster>();
        masterObject.AddComponent<Inventory>();
        if (player)
        {
            masterObject.AddComponent<PlayerCharacterMasterController>();
        }
        master.teamIndex = team;
        master.bodyPrefab = StandInCatalog.Body(bodyName);
        CharacterBody body = master.SpawnBody(position, Quaternion.identity);
        body.isPlayerControlled = player;
        return body;
    }

    /// <summary>
    /// The boss spawned as the game spawns it, from the catalog's master prefab, whose body's model
    /// holds the children its states aim from.
    /// </summary>
    public static CharacterBody Boss(string masterAddress = RoR2_Base_Brother.BrotherMaster_prefab)
    {
        return UnityEngine.Object.Instantiate(StandInCatalog.Get<GameObject>(masterAddress)).GetComponent<CharacterMaster>().SpawnBody(Vector3.zero, Quaternion.identity);
    }

    public static T Enter<T>(CharacterBody body, T state) where T : EntityStates.EntityState
    {
        body.GetComponent<EntityStateMachine>().SetState(state);
        return state;
    }

    public static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-3f)
    {
        Assert.True(Vector3.Distance(expected, actual) < tolerance, "expected " + expected + ", got " + actual);
    }

    public static CharacterBody Player(Vector3 position)
    {
        return Spawn("PlayerBody", position, TeamIndex.Player, true);
    }
}
