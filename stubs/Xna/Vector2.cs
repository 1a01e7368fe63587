// Stand-in for Microsoft XNA Framework 3.1, which cannot run here: only the members that
// ElsaNex.XNA calls, written from those callers, on Windows Forms.
namespace Microsoft.Xna.Framework
{
    public struct Vector2
    {
        public float X;

        public float Y;

        public static Vector2 Zero
        {
            get { return new Vector2(); }
        }
    }
}
