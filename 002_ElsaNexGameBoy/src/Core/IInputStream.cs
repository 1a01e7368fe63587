/*
 * Console.Load reads Length bytes with ReadBytes, then calls Close.
 */
namespace ElsaNex.Core
{
    public interface IInputStream : IStream
    {
        byte[] ReadBytes(int Count);

        void Close();
    }
}
