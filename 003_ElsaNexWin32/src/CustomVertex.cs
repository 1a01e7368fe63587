/*
 * A vertex made of a position and one 2D texture coordinate. Its field order matches the
 * fixed-function format Position | Texture1 that Present sets.
 */
using System.Runtime.InteropServices; 
using SlimDX; 
using SlimDX.Direct3D9; 

namespace ElsaNex.Win32 
{ 
	[StructLayout(LayoutKind.Sequential)] 
	public struct CustomVertex 
	{ 
		public static int SizeBytes 
		{ 
			get { return Marshal.SizeOf(typeof(CustomVertex)); } 
		} 
		
		public static VertexFormat Format 
		{ 
			get { return VertexFormat.Position | VertexFormat.Texture1; } 
		} 
		
		public Vector3 Position; 
		public Vector2 TextureCoordinates; 
		
		public CustomVertex(float X, float Y, float Tu, float Tv) 
		{ 
			// Z is fixed at 0.5, which lies inside the 0.1–100 near and far range of the
			// projection.
			Position = new Vector3(X, Y, 0.5F); 
			TextureCoordinates = new Vector2(Tu, Tv); 
		} 
	} 
}
