// Stand-in for SlimDX (Direct3D 9), which cannot run here: only the members that ElsaNex.Win32
// calls, written from those callers, drawing with System.Drawing into the device window.

namespace SlimDX.Direct3D9
{
    /// <summary>
    /// Keeps its pixels, four bytes each in A8R8G8B8.
    /// </summary>
    public class Texture
    {
        public int Height { get; private set; }

        public int Width { get; private set; }

        public Texture(Device Device, int Width, int Height, int LevelCount, Usage Usage, Format Format, Pool Pool)
        {
            this.Width = Width;
            this.Height = Height;
            PixelArray = new byte[Width * Height * 4];
        }

        public DataRectangle LockRectangle(int Level, LockFlags Flags)
        {
            return new DataRectangle(new DataStream(PixelArray));
        }

        public void UnlockRectangle(int Level)
        {
        }

        internal readonly byte[] PixelArray;
    }
}
