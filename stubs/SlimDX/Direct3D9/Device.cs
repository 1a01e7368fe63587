// Stand-in for SlimDX (Direct3D 9), which cannot run here: only the members that ElsaNex.Win32
// calls, written from those callers, drawing with System.Drawing into the device window.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SlimDX.Direct3D9
{
    /// <summary>
    /// Keeps the states set and the quad drawn in a scene; Present paints that textured quad,
    /// placed by the World, View and Projection transforms, on the device window's client area.
    /// </summary>
    public class Device
    {
        public VertexFormat VertexFormat { get; set; }

        public Device(int Adapter, DeviceType DeviceType, IntPtr ControlHandle, CreateFlags CreateFlags, PresentParameters PresentParameters)
        {
            this.PresentParameters = PresentParameters;
        }

        public void BeginScene()
        {
        }

        /// <summary>
        /// Keeps the position and texture coordinates of each vertex, read as VertexFormat lays
        /// them out: three floats of position, then two of texture coordinates.
        /// </summary>
        public void DrawUserPrimitives<T>(PrimitiveType PrimitiveType, int PrimitiveCount, T[] Data) where T : struct
        {
            int Stride = Marshal.SizeOf(typeof(T)) / 4;
            float[] FloatArray = new float[Data.Length * Stride];
            GCHandle Handle = GCHandle.Alloc(Data, GCHandleType.Pinned);
            Marshal.Copy(Handle.AddrOfPinnedObject(), FloatArray, 0, FloatArray.Length);
            Handle.Free();
            VertexList.Clear();

            for (int i = 0; i < Data.Length; i++)
            {
                VertexList.Add(new float[] { FloatArray[i * Stride], FloatArray[i * Stride + 1], FloatArray[i * Stride + 2], FloatArray[i * Stride + 3], FloatArray[i * Stride + 4] });
            }
        }

        public void EndScene()
        {
        }

        /// <summary>
        /// The first and last vertex of the strip lie across the quad from each other; between
        /// them each window coordinate follows one texture coordinate, X with U and Y with V.
        /// </summary>
        public void Present()
        {
            Control Window = Control.FromHandle(PresentParameters.DeviceWindowHandle);
            Matrix Transform = TransformList[TransformState.World] * TransformList[TransformState.View] * TransformList[TransformState.Projection];
            float[] First = VertexList[0], Last = VertexList[VertexList.Count - 1];
            Vector3 FirstPoint = Transform.TransformCoordinate(new Vector3(First[0], First[1], First[2]));
            Vector3 LastPoint = Transform.TransformCoordinate(new Vector3(Last[0], Last[1], Last[2]));
            // Clip space runs from -1 to 1, Y upwards; the window from 0 to its size, Y downwards.
            float FirstX = (FirstPoint.X + 1) / 2 * Window.ClientSize.Width, LastX = (LastPoint.X + 1) / 2 * Window.ClientSize.Width;
            float FirstY = (1 - FirstPoint.Y) / 2 * Window.ClientSize.Height, LastY = (1 - LastPoint.Y) / 2 * Window.ClientSize.Height;
            float Left = FirstX - First[3] * (LastX - FirstX) / (Last[3] - First[3]), Right = Left + (LastX - FirstX) / (Last[3] - First[3]);
            float Top = FirstY - First[4] * (LastY - FirstY) / (Last[4] - First[4]), Bottom = Top + (LastY - FirstY) / (Last[4] - First[4]);

            using (Bitmap Bitmap = new Bitmap(Texture.Width, Texture.Height, PixelFormat.Format32bppRgb))
            using (Graphics Graphics = Window.CreateGraphics())
            {
                BitmapData BitmapData = Bitmap.LockBits(new Rectangle(0, 0, Texture.Width, Texture.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
                Marshal.Copy(Texture.PixelArray, 0, BitmapData.Scan0, Texture.PixelArray.Length);
                Bitmap.UnlockBits(BitmapData);
                Graphics.InterpolationMode = SamplerStateList[SamplerState.MagFilter] == TextureFilter.None ? InterpolationMode.NearestNeighbor : InterpolationMode.Bilinear;
                Graphics.PixelOffsetMode = PixelOffsetMode.Half;
                Graphics.DrawImage(Bitmap, new PointF[] { new PointF(Left, Top), new PointF(Right, Top), new PointF(Left, Bottom) }, new RectangleF(0, 0, Texture.Width, Texture.Height), GraphicsUnit.Pixel);
            }
        }

        public void SetRenderState<T>(RenderState State, T Value)
        {
            RenderStateList[State] = Value;
        }

        public void SetSamplerState(int Sampler, SamplerState State, TextureFilter Value)
        {
            SamplerStateList[State] = Value;
        }

        public void SetTexture(int Sampler, Texture Texture)
        {
            this.Texture = Texture;
        }

        public void SetTransform(TransformState State, Matrix Value)
        {
            TransformList[State] = Value;
        }

        private readonly PresentParameters PresentParameters;

        private readonly Dictionary<RenderState, object> RenderStateList = new Dictionary<RenderState, object>();

        private readonly Dictionary<SamplerState, TextureFilter> SamplerStateList = new Dictionary<SamplerState, TextureFilter>();

        private Texture Texture;

        private readonly Dictionary<TransformState, Matrix> TransformList = new Dictionary<TransformState, Matrix>();

        private readonly List<float[]> VertexList = new List<float[]>();
    }
}
