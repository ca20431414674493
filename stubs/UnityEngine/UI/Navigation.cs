// Stand-in for Unity UI's Navigation (the engine's UI package, not available here).
using System;

namespace UnityEngine.UI
{
    public struct Navigation
    {
        [Flags]
        public enum Mode { None = 0 }

        public Mode mode { get; set; }
    }
}
