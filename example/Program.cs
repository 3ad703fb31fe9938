// The start: the stand-in BepInEx loads the plugin from the built DLL, as in the game, and one
// short round is played in the stand-in game.
using System;
using System.IO;
using UnityEngine;

BepInEx.PluginLoader.Load(Path.Combine(AppContext.BaseDirectory, "DynamiteUpgrades.dll"));

// A player on island 3 with $100 holds a stick of dynamite at the bullet upgrade counter.
var player = new Player { SteamName = "Player" };
Player.LocalPlayer = player;
Server.Instance = new Server();
OnlineIslandManager.Instance = new OnlineIslandManager();
OnlineIslandManager.CurIsland = 2;
MoneyManager.Balance[Currency.Dollar] = 100;
var stick = new Explosive();
player.PickUp(stick);
var counter = new BulletPurchasable();
counter.Hover();
counter.Interact(player);
Console.WriteLine($"Money left: ${MoneyManager.Balance[Currency.Dollar]}; stick weight {stick._syncedRandomWeight.Value} is {stick.GetName()}");
counter.Hover();

// The engine's next frame runs the stick's Update, which gives it the tier's color.
void PrintMainTexture(string when)
{
    var texture = (Texture2D)stick._renderers[0].materials[0].GetTexture("_MainTex");
    var red = texture.GetPixels32()[0];
    Console.WriteLine($"{when}: main texture {texture.name}, red pixel ({red.r}, {red.g}, {red.b}, {red.a})");
}
PrintMainTexture("Before the frame");
stick.Update();
PrintMainTexture("After the frame");

// The game is saved, and loading it brings the upgraded stick back in a new stick.
var saved = SaveManager.ItemToSavedItem(stick);
var loaded = new Explosive();
loaded.LoadFromSave(saved);
Console.WriteLine($"Saved weight {saved.Weight}; loaded as {loaded.GetName()}");

// The stick goes off: the server applies the blast, and this machine, as an observer, plays its effects.
ExplosionManager.Instance = new ExplosionManager();
stick.Explode();
