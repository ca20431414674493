// Stand-in for the game's BuildUi build menu (the host game's assembly, not available here).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GUIFramework;
using UnityEngine;
using UnityEngine.UI;

public class BuildUi : MonoBehaviour
{
    internal static BuildUi s_instance;

    public BuildUiPieceButton m_pieceButtonPrefab;
    public RectTransform m_pieceButtonRoot;
    public List<IPieceList> m_pieceLists = new List<IPieceList>();
    public List<Button> m_tabButtons = new List<Button>();
    public RectTransform m_tabContainer;
    public TabHandler m_tabHandler;
    public GuiInputField m_searchField;

    private int m_currentPieceList;
    private int m_currentTagId = -1;
    private PieceTable m_currentBuildTool;
    private readonly List<BuildUiPieceButton> m_pieceButtons = new List<BuildUiPieceButton>();

    private void Awake()
    {
        s_instance = this;
    }

    private void OnDestroy()
    {
        if (s_instance == this)
        {
            s_instance = null;
        }
    }

    private void Update()
    {
        NavigationUpdate();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void NavigationUpdate()
    {
        if (ZInput.GetButtonDown("BuildMenu") || ZInput.GetKeyDown(KeyCode.Escape))
        {
            Hud.CloseBuildUi();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OpenBuildMenu()
    {
        m_currentBuildTool = Player.m_localPlayer != null ? Player.m_localPlayer.GetBuildTool() : null;
        gameObject.SetActive(true);
        if (m_currentPieceList < m_pieceLists.Count)
        {
            SelectPieceList(m_currentPieceList);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SelectPieceList(int tabIndex)
    {
        m_currentPieceList = tabIndex;
        var pieces = new List<Piece>();
        m_pieceLists[tabIndex].GetAvailablePiecesWithTag(m_currentTagId, m_currentBuildTool, pieces);
        while (m_pieceButtons.Count < pieces.Count)
        {
            BuildUiPieceButton button = m_pieceButtonPrefab != null
                ? Instantiate(m_pieceButtonPrefab, m_pieceButtonRoot)
                : new GameObject("PieceButton", typeof(RectTransform), typeof(Button)).AddComponent<BuildUiPieceButton>();
            button.GetComponent<Button>()?.onClick.AddListener(() => OnSelectPiece(button));
            m_pieceButtons.Add(button);
        }
        for (int i = 0; i < m_pieceButtons.Count; i++)
        {
            m_pieceButtons[i].Piece = i < pieces.Count ? pieces[i] : null;
            m_pieceButtons[i].gameObject.SetActive(i < pieces.Count);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnSelectPiece(BuildUiPieceButton button)
    {
        Player.m_localPlayer?.SetSelectedPiece(button.Piece);
        Hud.CloseBuildUi();
    }
}
