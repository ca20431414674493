// Stand-in for the game's BuildUiPieceButton build menu button (the host game's assembly, not available here).
using UnityEngine;

public class BuildUiPieceButton : MonoBehaviour
{
    public Piece Piece { get; set; }
}
