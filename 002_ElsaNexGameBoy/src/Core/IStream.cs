/*
 * A stream's Length and Position; Console.Load reads Length bytes in one call.
 */
namespace ElsaNex.Core
{
    public interface IStream
    {
        long Length { get; }

        long Position { get; set; }
    }
}
