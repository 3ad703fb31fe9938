using System;
using System.IO;
using BepInEx;
using Xunit;

// The game's state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DynamiteUpgrades.Tests
{
    // The plugin is loaded once for the whole run through the stand-in loader, as the game does.
    public abstract class GameTest
    {
        protected static readonly string LoadLog = Load();

        static string Load()
        {
            var console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try { PluginLoader.Load(Path.Combine(AppContext.BaseDirectory, "DynamiteUpgrades.dll")); }
            finally { Console.SetOut(console); }
            return log.ToString();
        }

        protected GameTest()
        {
            Assert.NotNull(LoadLog);
        }
    }
}
