/*
 * Draws a tile's pixels on one scan line into the index and colour arrays.
 */
namespace ElsaNex.Core
{
    public interface ITile
    {
        void Draw(int X, int ScanLine, int Offset, ITileAttributes TileAttributes, int[] IndexArray, uint[] ColorArray);
    }
}
