// Stand-in for SlimDX (Direct3D 9), which cannot run here: only the members that ElsaNex.Win32
// calls, written from those callers, drawing with System.Drawing into the device window.
namespace SlimDX
{
    public class DataRectangle
    {
        public DataStream Data { get; private set; }

        public int Pitch { get; private set; }

        public DataRectangle(int Pitch, DataStream Data)
        {
            this.Pitch = Pitch;
            this.Data = Data;
        }
    }
}
