using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;

namespace FenvoBex.FireFuel
{
    /// <summary>
    /// Kinds of wood that can serve as fire fuel.
    /// </summary>
    internal enum WoodFuel
    {
        Wood,
        CoreWood,
        AncientBark,
        // Tint markers for WoodFireTint only (Oak neutralises, Pine leaves untinted); never stored or sent.
        Oak,
        Pine
    }
}
