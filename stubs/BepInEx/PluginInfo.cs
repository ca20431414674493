// Stand-in for BepInEx's PluginInfo (the BepInEx assembly, not available here).
namespace BepInEx
{
    public class PluginInfo
    {
    }
}
