// Stand-in for SlimDX (Direct3D 9), which cannot run here: only the members that ElsaNex.Win32
// calls, written from those callers, drawing with System.Drawing into the device window.
using System;

namespace SlimDX.Direct3D9
{
    public class PresentParameters
    {
        public int BackBufferCount { get; set; }

        public IntPtr DeviceWindowHandle { get; set; }

        public bool EnableAutoDepthStencil { get; set; }

        public PresentInterval PresentationInterval { get; set; }

        public SwapEffect SwapEffect { get; set; }

        public bool Windowed { get; set; }
    }
}
