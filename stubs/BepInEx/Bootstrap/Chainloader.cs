// Stand-in for BepInEx's Chainloader (the BepInEx assembly, not available here); the host fills PluginInfos.
using System.Collections.Generic;

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
    }
}
