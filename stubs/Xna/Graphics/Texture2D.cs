// Stand-in for Microsoft XNA Framework 3.1, which cannot run here: only the members that
// ElsaNex.XNA calls, written from those callers, on Windows Forms.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Keeps its pixels, four bytes each as SurfaceFormat.Color has them.
    /// </summary>
    public class Texture2D
    {
        public int Height { get; private set; }

        public int Width { get; private set; }

        public Texture2D(GraphicsDevice GraphicsDevice, int Width, int Height, int NumberLevels, TextureUsage Usage, SurfaceFormat Format)
        {
            this.Width = Width;
            this.Height = Height;
            PixelArray = new int[Width * Height];
        }

        public void SetData<T>(T[] Data, int StartIndex, int ElementCount, SetDataOptions Options) where T : struct
        {
            Buffer.BlockCopy(Data, StartIndex * 4, PixelArray, 0, ElementCount * 4);
        }

        internal readonly int[] PixelArray;
    }
}
