// Stand-in for Microsoft XNA Framework 3.1, which cannot run here: only the members that
// ElsaNex.XNA calls, written from those callers, on Windows Forms.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Input
{
    public static class Keyboard
    {
        /// <summary>
        /// The keys held in the game's window.
        /// </summary>
        public static KeyboardState GetState()
        {
            return new KeyboardState(HeldKeys);
        }

        internal static readonly HashSet<Keys> HeldKeys = new HashSet<Keys>();
    }
}
