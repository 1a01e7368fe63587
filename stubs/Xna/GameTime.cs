// Stand-in for Microsoft XNA Framework 3.1, which cannot run here: only the members that
// ElsaNex.XNA calls, written from those callers, on Windows Forms.
using System;

namespace Microsoft.Xna.Framework
{
    public class GameTime
    {
        public TimeSpan ElapsedGameTime { get; private set; }

        public TimeSpan TotalGameTime { get; private set; }

        public GameTime(TimeSpan TotalGameTime, TimeSpan ElapsedGameTime)
        {
            this.TotalGameTime = TotalGameTime;
            this.ElapsedGameTime = ElapsedGameTime;
        }
    }
}
