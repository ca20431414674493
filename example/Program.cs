// The host's part of starting the plugin, as BepInEx's chainloader does it in the game: a BepInEx root folder,
// a GameObject with FenvoBexPlugin added (Awake binds the config and applies the Harmony patches), frames run
// without and then with a local player, and then the application quits.
using System;
using System.IO;
using BepInEx;
using FenvoBex;
using UnityEngine;

internal static class Program
{
    private static void Main(string[] args)
    {
        Paths.BepInExRootPath = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "BepInEx");
        System.Console.WriteLine("BepInEx root: " + Paths.BepInExRootPath);

        var host = new GameObject("BepInEx_Manager");
        host.AddComponent<FenvoBexPlugin>();
        EngineLoop.RunFor(1f);

        var playerObject = new GameObject("Player");
        Player.m_localPlayer = playerObject.AddComponent<Player>();
        EngineLoop.RunFor(1f);

        EngineLoop.Quit();
        System.Console.WriteLine("Config written to " + Path.Combine(Paths.ConfigPath, "com.fenvobex.cfg"));
    }
}
