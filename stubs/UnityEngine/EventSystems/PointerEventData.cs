// Stand-in for Unity's UnityEngine.EventSystems.PointerEventData (the engine's UI package, not available here).
namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
    }
}
