// Stand-in for BepInEx's BaseUnityPlugin (the BepInEx assembly, not available here).
using System;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        /// <summary>
        /// Missing BepInPlugin attribute: the stub falls back to type names, whereas BepInEx
        /// throws.
        /// </summary>
        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            string guid = metadata != null ? metadata.GUID : GetType().FullName;
            Logger = new ManualLogSource(metadata != null ? metadata.Name : GetType().Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, guid + ".cfg"), false);
        }

        public ConfigFile Config { get; }

        protected ManualLogSource Logger { get; }
    }
}
