// Loads the plugin once for the whole test run, the way the example host does: a BepInEx root in a temp
// folder, a GameObject with FenvoBexPlugin (Awake binds the config and applies every Harmony patch).
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx;
using FenvoBex;
using HarmonyLib;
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

        // Runs before any code of this assembly, so every test class, run alone or all together, finds the plugin loaded.
        [ModuleInitializer]
        internal static void Load() => GC.KeepAlive(Plugin);
    }

    // Reflection helpers the test classes share: members are found on the target's type or any base type, public or
    // not; a Type as the target stands for its static members.
    internal static class Reflect
    {
        public const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        public static object Call(object target, string method, params object[] args) =>
            AccessTools.Method(target as Type ?? target.GetType(), method).Invoke(target is Type ? null : target, args);

        public static T Get<T>(object target, string field) => (T)AccessTools.Field(target.GetType(), field).GetValue(target);

        public static void Set(object target, string field, object value) => AccessTools.Field(target.GetType(), field).SetValue(target, value);
    }
}
