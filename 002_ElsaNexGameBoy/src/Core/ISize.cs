/*
 * A width and height, such as the video processor's screen size.
 */
namespace ElsaNex.Core
{
    public interface ISize
    {
        int Width { get; }

        int Height { get; }
    }
}
