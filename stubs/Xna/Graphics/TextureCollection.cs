// Stand-in for Microsoft XNA Framework 3.1, which cannot run here: only the members that
// ElsaNex.XNA calls, written from those callers, on Windows Forms.
namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// The textures bound to the device's samplers.
    /// </summary>
    public class TextureCollection
    {
        public Texture2D this[int Index]
        {
            set { TextureArray[Index] = value; }
        }

        private readonly Texture2D[] TextureArray = new Texture2D[16];
    }
}
