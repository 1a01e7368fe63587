// Stand-in for Microsoft XNA Framework 3.1, which cannot run here: only the members that
// ElsaNex.XNA calls, written from those callers, on Windows Forms.
namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// The tint of a sprite; White leaves its colours as they are, the only one drawn here.
    /// </summary>
    public struct Color
    {
        public static Color White
        {
            get { return new Color(); }
        }
    }
}
