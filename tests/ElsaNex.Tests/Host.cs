using System;
using System.IO;
using System.Linq;
using ElsaNex.Core;

namespace ElsaNex.Tests
{
    /// <summary>
    /// The program's side of a console in the tests: the XNA program's options and timer, a ROM
    /// written to a file and loaded through the Win32 program's InputStream, and the frames that
    /// reach Present. Run advances the timer a frame at a time and updates the console, as the
    /// programs do.
    /// </summary>
    internal sealed class Host : IInterface
    {
        public readonly ElsaNex.GameBoy.Console Console;

        public uint[] Frame;

        public int Frames = 0;

        public IOptions Options { get; private set; }

        public ITimer Timer
        {
            get { return Clock; }
        }

        public Host()
        {
            Options = new ElsaNex.XNA.Options();
            Console = new ElsaNex.GameBoy.Console(this);
        }

        public byte this[int Address]
        {
            get { return Console.Memory.ReadU8(Address); }
        }

        public void Error(object Sender, string Message)
        {
        }

        public void Load(byte[] ROM)
        {
            string Path = System.IO.Path.GetTempFileName();
            File.WriteAllBytes(Path, ROM);
            Console.Load(new ElsaNex.Win32.InputStream(Path));
            File.Delete(Path);
            Clock.Reset(Console);
        }

        public uint Pixel(int X, int Y)
        {
            return Frame[Y << 8 | X];
        }

        public void Present(uint[] ColorArray)
        {
            Frame = (uint[])ColorArray.Clone();
            Frames++;
        }

        /// <summary>
        /// A 32 KB ROM, or Size bytes, with each part's bytes at its address.
        /// </summary>
        public static byte[] Rom(int Size, params (int Address, byte[] Bytes)[] Parts)
        {
            byte[] ROM = new byte[Size];

            foreach (var Part in Parts)
            {
                Part.Bytes.CopyTo(ROM, Part.Address);
            }

            return ROM;
        }

        public void Run(double Seconds)
        {
            for (double Time = 0; Time < Seconds - 1e-9; Time += 1 / 60.0)
            {
                Clock.TimePassed += Math.Min(1 / 60.0, Seconds - Time);
                Console.Update();
            }
        }

        /// <summary>
        /// Loads Code at 0100 with a loop after it, each part at its address, and runs a frame.
        /// </summary>
        public static Host Start(byte[] Code, params (int Address, byte[] Bytes)[] Parts)
        {
            Host Host = new Host();
            Host.Load(Rom(0x8000, Parts.Concat(new[] { (0x100, Code.Concat(new byte[] { 0x18, 0xFE }).ToArray()) }).ToArray()));
            Host.Run(1 / 60.0);
            return Host;
        }

        private readonly ElsaNex.XNA.Timer Clock = new ElsaNex.XNA.Timer();
    }
}
