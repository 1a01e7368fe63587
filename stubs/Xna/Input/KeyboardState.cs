// Stand-in for Microsoft XNA Framework 3.1, which cannot run here: only the members that
// ElsaNex.XNA calls, written from those callers, on Windows Forms.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Input
{
    public struct KeyboardState
    {
        internal KeyboardState(IEnumerable<Keys> HeldKeys)
        {
            this.HeldKeys = new HashSet<Keys>(HeldKeys);
        }

        public bool IsKeyDown(Keys Key)
        {
            return HeldKeys.Contains(Key);
        }

        private readonly HashSet<Keys> HeldKeys;
    }
}
