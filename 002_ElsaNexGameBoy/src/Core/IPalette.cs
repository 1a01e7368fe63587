/*
 * A palette's colours in ColorArray, with its count of Entries.
 */
namespace ElsaNex.Core
{
    public interface IPalette
    {
        uint[] ColorArray { get; }

        int Entries { get; }
    }
}
