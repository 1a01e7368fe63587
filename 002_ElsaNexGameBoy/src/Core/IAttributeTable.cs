/*
 * Looks up the attributes (bank, flips, palette) of the tile at Index.
 */
namespace ElsaNex.Core
{
    public interface IAttributeTable
    {
        ITileAttributes GetTileAttributes(int Index);
    }
}
