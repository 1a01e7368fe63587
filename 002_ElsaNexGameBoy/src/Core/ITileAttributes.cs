/*
 * A tile's video bank, horizontal and vertical flips, and palette index.
 */
namespace ElsaNex.Core
{
    public interface ITileAttributes
    {
        int Bank { get; }

        bool FlippedHorizontally { get; }

        bool FlippedVertically { get; }

        int PaletteIndex { get; }
    }
}
