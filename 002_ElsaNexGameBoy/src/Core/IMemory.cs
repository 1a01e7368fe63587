/*
 * The Game Boy Memory masks addresses to 16 bits, reads and writes 16-bit values low byte first,
 * and copies byte by byte.
 */
namespace ElsaNex.Core
{
    /// <summary>
    /// The processor's address space.
    /// </summary>
    public interface IMemory
    {
        byte ReadU8(int Address);

        sbyte ReadS8(int Address);

        ushort ReadU16(int Address);

        void WriteU8(int Address, byte Value);

        void WriteU16(int Address, ushort Value);

        void Copy(int Source, int Destination, int Count);
    }
}
