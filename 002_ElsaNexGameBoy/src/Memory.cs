using ElsaNex.Core;

namespace ElsaNex.GameBoy
{
    /// <summary>
    /// The Game Boy memory map over the loaded ROM. Writes to 2000-3FFF choose the ROM bank at
    /// 4000-7FFF and writes to 4000-5FFF the cartridge RAM bank at A000-BFFF, one rule for ROM
    /// only, MBC1, MBC3 and MBC5 cartridges.
    /// </summary>
    public class Memory : IMemory
    {
        private int WorkBank
        {
            get { return BNK != null ? BNK.WorkBank : 1; }
        }

        public Memory(IConsole Console, byte[] ROM)
        {
            this.Console = Console;
            this.ROM = ROM;
            BNK = Console.GetRegister<Register.BNK>();
            IE = Console.GetRegister<Register.IE>();

            // Addresses that no register below takes (serial, sound) keep a plain register.
            for (int i = 0; i < RegisterArray.Length; i++)
            {
                RegisterArray[i] = new Register();
            }

            Map(Console.GetRegister<Register.P1>(), 0xFF00);
            Map(Console.GetRegister<Register.TMR>(), 0xFF04, 0xFF05, 0xFF06, 0xFF07);
            Map(Console.GetRegister<Register.IF>(), 0xFF0F);
            Map(Console.GetRegister<Register.LCDC>(), 0xFF40, 0xFF41, 0xFF44, 0xFF45);
            Map(Console.GetRegister<Register.SCR>(), 0xFF42, 0xFF43);
            Map(Console.GetRegister<Register.DMA>(), 0xFF46);
            Map(Console.GetRegister<Register.BGP>(), 0xFF47);
            Map(Console.GetRegister<Register.OBP0>(), 0xFF48);
            Map(Console.GetRegister<Register.OBP1>(), 0xFF49);
            Map(Console.GetRegister<Register.WIN>(), 0xFF4A, 0xFF4B);
            Map(Console.GetRegister<Register.KEY1>(), 0xFF4D);
            Map(BNK, 0xFF4F, 0xFF70);
            Map(Console.GetRegister<Register.HDMA>(), 0xFF51, 0xFF52, 0xFF53, 0xFF54, 0xFF55);
            Map(Console.GetRegister<Register.BCP>(), 0xFF68, 0xFF69);
            Map(Console.GetRegister<Register.OCP>(), 0xFF6A, 0xFF6B);
        }

        public void Copy(int Source, int Destination, int Count)
        {
            for (int i = 0; i < Count; i++)
            {
                WriteU8(Destination + i, ReadU8(Source + i));
            }
        }

        /// <summary>
        /// A register the console lacks leaves the plain register at its addresses.
        /// </summary>
        private void Map(IIndexer Register, params int[] AddressArray)
        {
            if (Register != null)
            {
                foreach (int Address in AddressArray)
                {
                    RegisterArray[Address & 0x7F] = Register;
                }
            }
        }

        /// <summary>
        /// A000-BFFF is cartridge RAM, C000-FDFF work RAM with its echo, FF80-FFFE high RAM.
        /// C000-CFFF (echo E000-EFFF) is work bank 0, D000-DFFF (echo F000-FDFF) the bank BNK
        /// chooses on a colour ROM.
        /// </summary>
        private ref byte RAM(int Address)
        {
            if (Address < 0xC000)
                return ref CartridgeRAM[RAMBank << 13 | Address & 0x1FFF];
            if (Address >= 0xFF80)
                return ref HighRAM[Address & 0x7F];
            return ref WorkRAM[((Address & 0x1000) == 0 ? 0 : WorkBank) << 12 | Address & 0x0FFF];
        }

        public byte ReadU8(int Address)
        {
            Address &= 0xFFFF;

            if (Address < 0x4000)
                return ROM[Address];
            if (Address < 0x8000)
                return ROM[(ROMBank << 14 | Address & 0x3FFF) % ROM.Length];
            if (Address < 0xA000)
                return Console.VideoMemory.ReadU8(VideoAddress(Address));
            if (Address < 0xFE00 || Address >= 0xFF80 && Address < 0xFFFF)
                return RAM(Address);
            if (Address < 0xFEA0)
                return Console.VideoMemory.GetSprites()[(Address - 0xFE00) >> 2][Address];
            if (Address < 0xFF00)
                return 0;
            if (Address < 0xFF80)
                return RegisterArray[Address & 0x7F][Address];
            return IE[Address];
        }

        public sbyte ReadS8(int Address)
        {
            return (sbyte)ReadU8(Address);
        }

        public ushort ReadU16(int Address)
        {
            return (ushort)(ReadU8(Address) | ReadU8(Address + 1) << 8);
        }

        /// <summary>
        /// Video memory lays bank 1 out at +2000, so 8000-9FFF of bank 1 is A000-BFFF there.
        /// </summary>
        private int VideoAddress(int Address)
        {
            return Address + (BNK != null ? BNK.VideoBank << 13 : 0);
        }

        public void WriteU8(int Address, byte Value)
        {
            Address &= 0xFFFF;

            if (Address < 0x8000)
            {
                // Bank 0 reads as 1; writes to 0000-1FFF and 6000-7FFF change nothing here.
                if ((Address & 0x6000) == 0x2000)
                    ROMBank = Value == 0 ? 1 : Value;
                else if ((Address & 0x6000) == 0x4000)
                    RAMBank = Value & 0x0F;
            }
            else if (Address < 0xA000)
                Console.VideoMemory.WriteU8(VideoAddress(Address), Value);
            else if (Address < 0xFE00 || Address >= 0xFF80 && Address < 0xFFFF)
                RAM(Address) = Value;
            else if (Address < 0xFEA0)
                Console.VideoMemory.GetSprites()[(Address - 0xFE00) >> 2][Address] = Value;
            else if (Address >= 0xFF00 && Address < 0xFF80)
                RegisterArray[Address & 0x7F][Address] = Value;
            else if (Address == 0xFFFF)
                IE[Address] = Value;
        }

        public void WriteU16(int Address, ushort Value)
        {
            WriteU8(Address, (byte)Value);
            WriteU8(Address + 1, (byte)(Value >> 8));
        }

        private readonly Register.BNK BNK;

        /// <summary>
        /// Sixteen banks of 8 KB.
        /// </summary>
        private readonly byte[] CartridgeRAM = new byte[131072];

        private readonly IConsole Console;

        private readonly byte[] HighRAM = new byte[128];

        private readonly Register.IE IE;

        private int RAMBank = 0;

        private readonly IIndexer[] RegisterArray = new IIndexer[128];

        private readonly byte[] ROM;

        private int ROMBank = 1;

        /// <summary>
        /// Eight banks of 4 KB.
        /// </summary>
        private readonly byte[] WorkRAM = new byte[32768];
    }
}
