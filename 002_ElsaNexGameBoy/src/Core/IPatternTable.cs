/*
 * Tile pattern data, read as single bytes or as whole tiles by index.
 */
namespace ElsaNex.Core
{
    public interface IPatternTable
    {
        ITile GetTile(int Index);

        byte this[int Address] { get; }
    }
}
