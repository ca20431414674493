// Loads the plugin once for the whole test run, the way the example host does: a BepInEx root in a temp
// folder, a GameObject with FenvoBexPlugin (Awake binds the config and applies every Harmony patch).
using System;
using System.IO;
using BepInEx;
using FenvoBex;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FenvoBex.Tests
{
    internal static class PluginHost
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "fenvobex-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly FenvoBexPlugin Plugin;

        static PluginHost()
        {
            Paths.BepInExRootPath = Root;
            Plugin = new GameObject("BepInEx_Manager").AddComponent<FenvoBexPlugin>();
            EngineLoop.Step();
        }

        public static string ConfigPath => Path.Combine(Paths.ConfigPath, "com.fenvobex.cfg");
    }
}
