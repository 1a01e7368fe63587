// Stand-in for Microsoft XNA Framework 3.1, which cannot run here: only the members that
// ElsaNex.XNA calls, written from those callers, on Windows Forms.
using System.Windows.Forms;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Draws into the game's window.
    /// </summary>
    public class GraphicsDevice
    {
        public TextureCollection Textures { get; private set; }

        internal GraphicsDevice(Form Form)
        {
            this.Form = Form;
            Textures = new TextureCollection();
        }

        internal readonly Form Form;
    }
}
