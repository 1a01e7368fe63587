/*
 * A tile map of Size whose DrawTile draws one tile's part of a scan line.
 */
namespace ElsaNex.Core
{
    public interface IMap
    {
        ISize Size { get; }

        void DrawTile(int Index, int X, int ScanLine, int Offset, IPatternTable[] PatternTableArray, int[] IndexArray, uint[] ColorArray);
    }
}
