// Stand-in for BepInEx's Paths (the BepInEx assembly, not available here); the root setter is stand-in-only so a host can choose it.
using System;
using System.IO;

namespace BepInEx
{
    public static class Paths
    {
        public static string BepInExRootPath { get; set; } = Path.Combine(Environment.CurrentDirectory, "BepInEx");

        public static string ConfigPath => Path.Combine(BepInExRootPath, "config");
    }
}
