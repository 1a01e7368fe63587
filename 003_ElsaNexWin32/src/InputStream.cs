/*
 * A BinaryReader over a file opened for reading that also exposes the underlying stream's Length
 * and Position for the core's stream interfaces.
 */
using System.IO; 
using ElsaNex.Core; 

namespace ElsaNex.Win32 
{ 
	public sealed class InputStream : BinaryReader, IInputStream, IStream 
	{ 
		public long Length 
		{ 
			get { return BaseStream.Length; } 
		} 
		
		public long Position 
		{ 
			get { return BaseStream.Position; } 
			set { BaseStream.Position = value; } 
		} 
		
		public InputStream(string Path) : base(System.IO.File.OpenRead(Path)) 
		{ 
		} 
	} 
}
