// Stand-in for SlimDX (Direct3D 9), which cannot run here: only the members that ElsaNex.Win32
// calls, written from those callers, drawing with System.Drawing into the device window.
using System;

namespace SlimDX
{
    /// <summary>
    /// Writes into the locked memory from its start onwards.
    /// </summary>
    public class DataStream
    {
        internal DataStream(byte[] Buffer)
        {
            this.Buffer = Buffer;
        }

        public void WriteRange<T>(T[] Data) where T : struct
        {
            int Count = System.Buffer.ByteLength(Data);
            System.Buffer.BlockCopy(Data, 0, Buffer, Position, Count);
            Position += Count;
        }

        private readonly byte[] Buffer;

        private int Position = 0;
    }
}
