// Stand-in for Unity's UnityEngine.EventSystems.IPointerEnterHandler (the engine's UI package, not available here).
namespace UnityEngine.EventSystems
{
    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }
}
