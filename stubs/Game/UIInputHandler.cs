// Stand-in for the game's UIInputHandler pointer event relay (the host game's assembly, not available here).
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class UIInputHandler : MonoBehaviour, IPointerEnterHandler
{
    public Action<UIInputHandler> m_onPointerEnter;

    public void OnPointerEnter(PointerEventData eventData)
    {
        m_onPointerEnter?.Invoke(this);
    }
}
