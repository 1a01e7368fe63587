using ElsaNex.Core;
using System.Collections.Generic;

namespace ElsaNex.GameBoy
{
    /// <summary>
    /// The Game Boy, or the Game Boy Color when bit 7 of the ROM's header byte 0x143 is set. Load
    /// builds the machine for a ROM; Update runs it for the time the interface's timer gives.
    /// </summary>
    public class Console : IConsole
    {
        public IController[] ControllerArray { get; private set; }

        public IInterface Interface { get; private set; }

        public int InterruptMask { get; set; }

        public IMemory Memory { get; private set; }

        public IVideoMemory VideoMemory { get; private set; }

        public IVideoProcessor VideoProcessor { get; private set; }

        public Console(IInterface Interface)
        {
            this.Interface = Interface;
        }

        /// <summary>
        /// Looks up the exact type, since OCP derives from BCP, OBP0 from BGP and WIN from SCR.
        /// </summary>
        public T GetRegister<T>() where T : class, IRegister
        {
            foreach (IRegister Register in RegisterList)
            {
                if (Register.GetType() == typeof(T))
                {
                    return (T)Register;
                }
            }

            return null;
        }

        /// <summary>
        /// Reads the whole ROM and builds the machine for it, each register after those its
        /// constructor looks up.
        /// </summary>
        public void Load(IInputStream InputStream)
        {
            byte[] ROM = InputStream.ReadBytes((int)InputStream.Length);
            InputStream.Close();

            RegisterList.Clear();
            InterruptMask = 0;
            RegisterList.Add(new Register.IF(this));
            RegisterList.Add(new Register.IE(this));
            RegisterList.Add(new Register.LCDC(this));
            RegisterList.Add(new Register.SCR());
            RegisterList.Add(new Register.WIN());
            RegisterList.Add(new Register.DMA(this));
            RegisterList.Add(new Register.TMR(this));
            RegisterList.Add(new Register.P1(this));

            if ((ROM[0x143] & 0x80) != 0)
            {
                RegisterList.Add(new Register.BNK());
                RegisterList.Add(new Register.HDMA(this));
                RegisterList.Add(new Register.KEY1());
                RegisterList.Add(new Register.BCP());
                RegisterList.Add(new Register.OCP());
            }
            else
            {
                RegisterList.Add(new Register.BGP());
                RegisterList.Add(new Register.OBP0());
                RegisterList.Add(new Register.OBP1());
            }

            Memory = new Memory(this, ROM);
            VideoMemory = new VideoMemory(this);
            VideoProcessor = new VideoProcessor(this);
            Processor = new Processor(this);
            ControllerArray = new IController[] { GetRegister<Register.P1>() };
            TMR = GetRegister<Register.TMR>();
        }

        /// <summary>
        /// Restarts the loaded ROM from power-on.
        /// </summary>
        public void Reset()
        {
            InterruptMask = 0;
            ((IReset)Processor).Reset();
            ((IReset)VideoProcessor).Reset();
        }

        /// <summary>
        /// The video processor changes mode at most once a call, so the time is run in slices
        /// shorter than its shortest mode, processor, timer and video each with the same slice.
        /// </summary>
        public void Update()
        {
            double TimePassed = Interface.Timer.GetInterval(this);

            while (TimePassed > 0)
            {
                double Slice = TimePassed < SliceTime ? TimePassed : SliceTime;
                Processor.Run(Slice);
                TMR.Update();
                VideoProcessor.Run(Slice);
                TimePassed -= Slice;
            }
        }

        private IProcessor Processor;

        private readonly List<IRegister> RegisterList = new List<IRegister>();

        private const double SliceTime = 0.00001;

        private Register.TMR TMR;
    }
}
