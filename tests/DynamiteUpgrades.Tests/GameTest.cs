using System;
using System.IO;
using BepInEx;
using Xunit;

// The game's state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DynamiteUpgrades.Tests
{
    // The plugin is loaded once for the whole run through the stand-in loader, as the game does.
    // Each test then starts a round: a player on island 3 with $100 and €100 holds a stick of
    // dynamite at a bullet upgrade counter.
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

        protected readonly Player Player = new Player { SteamName = "Tester" };
        protected readonly Explosive Stick = new Explosive();
        protected readonly BulletPurchasable Counter = new BulletPurchasable();

        protected GameTest()
        {
            Assert.NotNull(LoadLog);
            Player.LocalPlayer = Player;
            Player.PickUp(Stick);
            Server.Instance = new Server();
            OnlineIslandManager.Instance = new OnlineIslandManager();
            OnlineIslandManager.CurIsland = 2;
            MoneyManager.Balance[Currency.Dollar] = 100;
            MoneyManager.Balance[Currency.Euro] = 100;
        }

        protected static int Dollars => MoneyManager.Balance[Currency.Dollar];
    }
}
