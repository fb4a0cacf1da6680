/*
 * Checks that starting the mod in the shared Game fixture yields the expected content pack,
 * installs every Harmony patch and logs no errors. Distinct counts targets, because several hooks
 * may patch the same method.
 */
using System.Linq;
using HarmonyLib;
using MonoMod.RuntimeDetour;
using PrimordialMithrix.Changes;
using RoR2;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartingBuildsTheContentPackAndInstallsEveryDetourWithoutErrors()
    {
        Host.Started started = Game.Started;

        Assert.Equal(11, started.contentPack.effectDefs.Length);
        Assert.Equal(4, started.contentPack.buffDefs.Length);
        Assert.Equal(7, started.contentPack.projectilePrefabs.Length);
        Assert.Equal(49, Main.hooks.Select(h => h.Method).Distinct().Count());
        // Every plain hook must have a Harmony prefix on its target.
        Assert.All(Main.hooks, h => Assert.NotEmpty(Harmony.GetPatchInfo(h.Method).Prefixes));
        Assert.Equal(5, Main.ILhooks.Select(h => h.Method).Distinct().Count());
        // IL hooks are checked for transpilers instead.
        Assert.All(Main.ILhooks, h => Assert.NotEmpty(Harmony.GetPatchInfo(h.Method).Transpilers));
        Assert.NotEmpty(Harmony.GetPatchInfo(AccessTools.Method(typeof(SetStateOnHurt), "SetFrozen")).Prefixes);
        // Any log line starting with Error or Fatal, or containing failed, fails the start.
        Assert.DoesNotContain(started.log, line => line.StartsWith("Error") || line.StartsWith("Fatal") || line.Contains("failed"));
    }
}
