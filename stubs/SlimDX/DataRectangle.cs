// Stand-in for SlimDX (Direct3D 9), which cannot run here: only the members that ElsaNex.Win32
// calls, written from those callers, drawing with System.Drawing into the device window.
namespace SlimDX
{
    public class DataRectangle
    {
        public DataStream Data { get; private set; }

        public DataRectangle(DataStream Data)
        {
            this.Data = Data;
        }
    }
}
