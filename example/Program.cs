// The start: the stand-in BepInEx loads the plugin from the built DLL, as in the game.
using System;
using System.IO;

BepInEx.PluginLoader.Load(Path.Combine(AppContext.BaseDirectory, "DynamiteUpgrades.dll"));
