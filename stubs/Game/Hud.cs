// Stand-in for the game's Hud heads-up display (the host game's assembly, not available here).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public class Hud : MonoBehaviour
{
    private class PieceIconData
    {
        public GameObject m_go;
    }

    public static Hud instance;

    public RectTransform m_shipWindIndicatorRoot;
    public TMP_Text m_buildSelection;
    public RectTransform m_pieceListRoot;
    public RectTransform m_statusEffectListRoot;
    public RectTransform m_statusEffectTemplate;

    private readonly List<PieceIconData> m_pieceIcons = new List<PieceIconData>();
    private readonly List<RectTransform> m_statusEffects = new List<RectTransform>();
    private Piece m_hoveredPiece;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public static void CloseBuildUi()
    {
        if (BuildUi.s_instance != null)
        {
            BuildUi.s_instance.gameObject.SetActive(false);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateStatusEffects(List<StatusEffect> statusEffects)
    {
        while (m_statusEffects.Count > statusEffects.Count)
        {
            Destroy(m_statusEffects[m_statusEffects.Count - 1].gameObject);
            m_statusEffects.RemoveAt(m_statusEffects.Count - 1);
        }
        // New entries are cloned from the template but never given an icon, name or timer in this
        // stub, unlike the game's Hud, which fills each one.
        while (m_statusEffects.Count < statusEffects.Count && m_statusEffectTemplate != null)
        {
            m_statusEffects.Add(Instantiate(m_statusEffectTemplate, m_statusEffectListRoot));
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdatePieceList(Player player)
    {
        List<Piece> pieces = player.GetBuildPieces();
        int count = pieces != null ? pieces.Count : 0;
        while (m_pieceIcons.Count > count)
        {
            Destroy(m_pieceIcons[m_pieceIcons.Count - 1].m_go);
            m_pieceIcons.RemoveAt(m_pieceIcons.Count - 1);
        }
        while (m_pieceIcons.Count < count)
        {
            var icon = new GameObject("PieceIcon", typeof(RectTransform));
            icon.transform.SetParent(m_pieceListRoot, false);
            UIInputHandler handler = icon.AddComponent<UIInputHandler>();
            handler.m_onPointerEnter = OnHoverPiece;
            m_pieceIcons.Add(new PieceIconData { m_go = icon });
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnHoverPiece(UIInputHandler ih)
    {
        List<Piece> pieces = Player.m_localPlayer != null ? Player.m_localPlayer.GetBuildPieces() : null;
        int index = m_pieceIcons.FindIndex(icon => icon.m_go == ih.gameObject);
        if (pieces != null && index >= 0 && index < pieces.Count)
        {
            OnHoverPiece(pieces[index]);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnHoverPiece(Piece piece)
    {
        m_hoveredPiece = piece;
        if (m_buildSelection != null)
        {
            m_buildSelection.text = piece != null ? Localization.instance.Localize(piece.m_name) : "";
        }
    }
}
