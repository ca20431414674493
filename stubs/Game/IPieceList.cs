// Stand-in for the game's IPieceList build menu list interface (the host game's assembly, not available here).
using System.Collections.Generic;

public interface IPieceList
{
    string DisplayName { get; }
    bool ShowTags { get; }
    bool CanCustomizeTags { get; }
    int TagCount { get; }
    int TagSeparatorIndex { get; }
    string GetTagDisplayName(int index);
    int GetTagIdByIndex(int index);
    void UpdateAvailableTags(PieceTable table);
    void GetAvailablePiecesWithTag(int tagId, PieceTable table, IList<Piece> resultOut);
}
