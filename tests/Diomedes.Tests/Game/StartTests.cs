/*
 * Checks how the plug-in starts. In the shared game it must load after DawnLib, write its config
 * and log, and register its challenges, generators and moon pricing and tags. In a second game it
 * must be refused when DawnLib is absent. That second game lives in its own collectible
 * AssemblyLoadContext, so its chainloader type and static plug-in list are separate from the
 * running game's, and the context is unloaded at the end.
 */
using System.Reflection;
using System.Runtime.Loader;
using BepInEx;
using BepInEx.Bootstrap;
using Dawn;
using Diomedes.Client;
using Diomedes.Client.API;
using Diomedes.Client.Providers;

namespace Diomedes.Tests.Game;

[Collection(GameCollection.Name)]
public class StartTests(GameFixture game)
{
    [Fact]
    public void ThePluginStartsAfterDawnLibAndSetsItselfUp()
    {
        // Exactly two plug-ins are expected, in this order: DawnLib first, then this plug-in.
        Assert.Equal(["com.github.teamxiaolan.dawnlib", "me.valmetia.diomedes"], Chainloader.Plugins.Select(p => p.Info.Metadata.GUID));
        Assert.Contains("Max Saves = 5", File.ReadAllText(Path.Combine(Paths.ConfigPath, "me.valmetia.diomedes.cfg")));
        // At least one full log must have been written to the plug-in's folder under the BepInEx
        // root.
        Assert.True(Directory.EnumerateFiles(Path.Combine(Paths.BepInExRootPath, "Diomedes"), "full*.log").Any());
        Assert.StartsWith(game.GameRoot, DiomedesPlugin.RootInstancePath);

        // Only the challenges in the plug-in's own namespace are counted. This number must change
        // whenever a built-in challenge is added or removed.
        Assert.Equal(41, DiomedesContent.Challenges.Values.Count(it => it.Key.Namespace == "diomedes"));
        Assert.NotNull(DiomedesClientAPI.currentKnockoutGenerator);
        Assert.NotNull(DiomedesClientAPI.currentRaceGenerator);
        // Every moon known to Dawn must have its cost replaced by the free moon provider, not just
        // the vanilla moons.
        Assert.All(LethalContent.Moons.Values, moon => Assert.IsType<DiomedesFreeMoonProvider>(moon.DawnPurchaseInfo.Cost));
        Assert.True(LethalContent.Moons[MoonKeys.Titan].HasTag(DiomedesTags.Lategame));
        Assert.False(LethalContent.Moons[MoonKeys.Rend].HasTag(DiomedesTags.Earlygame));
    }

    [Fact]
    public void ThePluginIsRefusedWithoutDawnLib()
    {
        // A game of its own (its engine, chainloader and plug-in loaded apart), where only the plug-in is in the plugins folder.
        var context = new SeparateGame(Path.GetDirectoryName(typeof(DiomedesPlugin).Assembly.Location)!);
        // The chainloader type is taken from the Engine assembly as loaded in the separate
        // context, so its static state starts empty.
        var chainloader = context.LoadFromAssemblyName(new AssemblyName("Engine")).GetType("BepInEx.Bootstrap.Chainloader")!;
        var from = game.Mark();

        // Only the plug-in assembly is passed in. DawnLib is therefore not among the plug-ins
        // being loaded.
        chainloader.GetMethod("LoadPlugins")!.Invoke(null, [new[] { context.LoadFromAssemblyName(new AssemblyName("Diomedes.Client")) }]);

        Assert.True(game.Printed("Could not load [Diomedes.Client 0.9.1] because it has missing dependencies: com.github.teamxiaolan.dawnlib", from, 0));
        // An empty PluginInfos means the refused plug-in was not registered at all.
        Assert.Empty((System.Collections.IDictionary)chainloader.GetProperty("PluginInfos")!.GetValue(null)!);
        context.Unload();
    }

    private sealed class SeparateGame(string pluginFolder) : AssemblyLoadContext("without DawnLib", isCollectible: true)
    {
        /// <summary>
        /// Looks in the plug-in folder first and then the test's base directory. The first existing
        /// file wins, and because LINQ is lazy only that one is loaded. Returning null for a name
        /// found in neither place lets the runtime fall back to the default context.
        /// </summary>
        protected override Assembly? Load(AssemblyName name) => new[] { pluginFolder, AppContext.BaseDirectory }
            .Select(dir => Path.Combine(dir, name.Name + ".dll")).Where(File.Exists).Select(LoadFromAssemblyPath).FirstOrDefault();
    }
}
