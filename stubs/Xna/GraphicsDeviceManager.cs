// Stand-in for Microsoft XNA Framework 3.1, which cannot run here: only the members that
// ElsaNex.XNA calls, written from those callers, on Windows Forms.
using System.Drawing;

namespace Microsoft.Xna.Framework
{
    public class GraphicsDeviceManager
    {
        public int PreferredBackBufferHeight { get; set; }

        public int PreferredBackBufferWidth { get; set; }

        public bool PreferMultiSampling { get; set; }

        public bool SynchronizeWithVerticalRetrace { get; set; }

        public GraphicsDeviceManager(Game Game)
        {
            this.Game = Game;
        }

        /// <summary>
        /// Sizes the window's client area to the back buffer.
        /// </summary>
        public void ApplyChanges()
        {
            Game.Form.ClientSize = new Size(PreferredBackBufferWidth, PreferredBackBufferHeight);
        }

        private readonly Game Game;
    }
}
