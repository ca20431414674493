// Stand-in for Unity UI's ContentSizeFitter (the engine's UI package, not available here).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { PreferredSize = 2 }

        public FitMode verticalFit { get; set; }
    }
}
