// Stand-in for Microsoft XNA Framework 3.1, which cannot run here: only the members that
// ElsaNex.XNA calls, written from those callers, on Windows Forms.
namespace Microsoft.Xna.Framework.Input
{
    /// <summary>
    /// XNA's values, which are those of Windows Forms' Keys.
    /// </summary>
    public enum Keys
    {
        Enter = 13,
        Space = 32,
        A = 65,
        D = 68,
        S = 83,
        W = 87,
        NumPad4 = 100,
        NumPad6 = 102
    }
}
