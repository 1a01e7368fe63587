/*
 * Gives the tile index stored at a position of a name table.
 */
namespace ElsaNex.Core
{
    public interface INameTable
    {
        int GetTileIndex(int Index);
    }
}
