// Stand-in for Microsoft XNA Framework 3.1, which cannot run here: only the members that
// ElsaNex.XNA calls, written from those callers, on Windows Forms.
namespace Microsoft.Xna.Framework.Graphics
{
    public enum SetDataOptions
    {
        Discard
    }
}
