// Stand-in for Microsoft XNA Framework 3.1, which cannot run here: only the members that
// ElsaNex.XNA calls, written from those callers, on Windows Forms.
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    public class SpriteBatch
    {
        public SpriteBatch(GraphicsDevice GraphicsDevice)
        {
            this.GraphicsDevice = GraphicsDevice;
        }

        public void Begin(SpriteBlendMode BlendMode)
        {
        }

        /// <summary>
        /// Paints the texture's pixels, 0xRRGGBB each, at Position in the window.
        /// </summary>
        public void Draw(Texture2D Texture, Vector2 Position, Color Color)
        {
            using (Bitmap Bitmap = new Bitmap(Texture.Width, Texture.Height, PixelFormat.Format32bppRgb))
            using (System.Drawing.Graphics Graphics = GraphicsDevice.Form.CreateGraphics())
            {
                BitmapData Data = Bitmap.LockBits(new Rectangle(0, 0, Texture.Width, Texture.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
                Marshal.Copy(Texture.PixelArray, 0, Data.Scan0, Texture.PixelArray.Length);
                Bitmap.UnlockBits(Data);
                Graphics.DrawImageUnscaled(Bitmap, (int)Position.X, (int)Position.Y);
            }
        }

        public void End()
        {
        }

        private readonly GraphicsDevice GraphicsDevice;
    }
}
