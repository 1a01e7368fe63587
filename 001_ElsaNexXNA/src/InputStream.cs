/*
 * Reads binary data from a file opened read-only, exposing the underlying stream's length and a
 * settable position so callers can seek.
 */
using System;
using System.IO;
using ElsaNex.Core;

namespace ElsaNex.XNA
{
    public sealed class InputStream : BinaryReader, IInputStream, IStream
    {
        public Int64 Length
        {
            get
            {
                return BaseStream.Length;
            }
        }

        public Int64 Position
        {
            get
            {
                return BaseStream.Position;
            }

            set
            {
                BaseStream.Position = value;
            }
        }

        /// <summary>
        /// File.OpenRead throws if the path cannot be opened.
        /// </summary>
        public InputStream(String Path) : base(System.IO.File.OpenRead(Path))
        {
        }
    }
}
