// Stand-in for SlimDX (Direct3D 9), which cannot run here: only the members that ElsaNex.Win32
// calls, written from those callers, drawing with System.Drawing into the device window.

namespace SlimDX.Direct3D9
{
    public enum Usage
    {
        None
    }
}
