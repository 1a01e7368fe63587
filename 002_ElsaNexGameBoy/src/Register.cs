/*
 * Models a set of byte-wide registers, each reached through an int-addressed byte indexer that
 * masks the address down to a small internal array. Writes carry side effects: palette registers
 * rebuild packed colour tables, copy registers move blocks through Console.Memory, and several
 * registers set bits in Console.InterruptMask. Registers that depend on one another fetch each
 * other with Console.GetRegister in their constructors (IE needs IF, LCDC needs IE, HDMA needs
 * LCDC), so each of those constructors relies on GetRegister supplying that register at that
 * moment. TMR derives its counters from the elapsed time reported by the console's timer instead
 * of counting cycles. A small Size struct holding a width and a height closes the file.
 */
using ElsaNex.Core;
using System;

namespace ElsaNex.GameBoy
{
    /// <summary>
    /// Holds a single byte and ignores the address, so every address reads and writes the same
    /// Value. Subclasses that override only the setter keep this getter.
    /// </summary>
    public class Register : IRegister, IIndexer
    {
        /// <summary>
        /// Subclasses read and assign this field directly, which skips any side effects in their
        /// own setters.
        /// </summary>
        protected byte Value;

        public Register() { }

        public Register(byte Value)
        {
            this.Value = Value;
        }

        public virtual byte this[int Address]
        {
            get 
            {
                return Value;
            }
            set
            {
                Value = (byte)value;
            }
        }

        /// <summary>
        /// Pairs an index byte (even addresses) with a data port (odd addresses) over 32
        /// sixteen-bit entries. Index bits 1-5 pick the entry, bit 0 picks its byte, and bit 7
        /// turns on auto-increment. ColorArray mirrors each entry as a packed 24-bit colour.
        /// </summary>
        public class BCP : IRegister, IIndexer, IPalette
        {
            public uint[] ColorArray
            {
                get
                {
                    return ColorArrayProperty;
                }
            }

            public int Entries
            {
                get
                {
                    return ColorArray.Length;
                }
            }

            private bool HighByte
            {
                get
                {
                    return ((DataArray[0] & 1) != 0);
                }
            }

            private int PaletteIndex
            {
                get
                {
                    return (DataArray[0] >> 1) & 31;
                }
            }

            private readonly uint[] ColorArrayProperty = new uint[32];
            /// <summary>
            /// Both bytes start at 192 (0xC0): index 0 with bit 7 set, so auto-increment is on
            /// until the index byte is rewritten.
            /// </summary>
            private readonly byte[] DataArray = { 192, 192 };
            private readonly ushort[] PaletteArray = new ushort[32];

            public byte this[int Address]
            {
                get 
                {
                    // Even addresses reach the index byte and odd addresses reach the data port.
                    return DataArray[Address & 1];
                }
                set 
                {
                    DataArray[Address & 1] = (byte)value;

                    switch (Address & 1)
                    {
                        case 0:
                            // A new index refreshes the data port, so a following read returns the
                            // selected byte of the chosen entry.
                            if (HighByte)
                            {
                                DataArray[1] = (byte)(PaletteArray[PaletteIndex] >> 8);
                            }
                            else
                            {
                                DataArray[1] = (byte)PaletteArray[PaletteIndex];
                            }
                            break;

                        case 1:
                            if (HighByte)
                            {
                                // Only 7 bits of the high byte are kept, so bit 15 of an entry is
                                // always clear; the low byte is preserved.
                                PaletteArray[PaletteIndex] = (ushort)(((value & 127) << 8) | (PaletteArray[PaletteIndex] & 255));
                            }
                            else
                            {
                                // 32512 is 0x7F00, which keeps bits 8-14 of the entry and replaces
                                // the low byte.
                                PaletteArray[PaletteIndex] = (ushort)((PaletteArray[PaletteIndex] & 32512) | value);
                            }

                            // Each 5-bit field lands in the top of its own byte: bits 0-4 go to
                            // bits 19-23, bits 5-9 to bits 11-15 and bits 10-14 to bits 3-7. For
                            // example 0x001F gives 0xF80000 and 0x7FFF gives 0xF8F8F8.
                            ColorArray[PaletteIndex] = (uint)(((PaletteArray[PaletteIndex] & 31) << 19) | ((PaletteArray[PaletteIndex] & 992) << 6) | ((PaletteArray[PaletteIndex] & 31744) >> 7));

                            // With bit 7 set, the 6-bit index advances by one and wraps from 63 to
                            // 0, keeping bit 7 but clearing bit 6. For example 0xBF becomes 0x80,
                            // and the initial 0xC0 becomes 0x81 after the first data write.
                            if ((DataArray[0] & 128) != 0)
                            {
                                int i = ((DataArray[0] & 63) + 1) & 63;
                                DataArray[0] = (byte)((DataArray[0] & 128) | i);

                                // The data port is reloaded from the new position so reads stay in
                                // step with the index.
                                if ((i & 1) != 0)
                                {
                                    DataArray[1] = (byte)(PaletteArray[i >> 1] >> 8);
                                }
                                else
                                {
                                    DataArray[1] = (byte)PaletteArray[i >> 1];
                                }
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Four 2-bit fields, from the low bits upward, each pick one of four grey shades for
        /// ColorArray. The base constructor sets Value to 252, and reads use the inherited getter.
        /// </summary>
        public class BGP : Register, IPalette
        {
            public uint[] ColorArray
            {
                get
                {
                    return ColorArrayProperty;
                }
            }

            public int Entries
            {
                get
                {
                    return ColorArray.Length;
                }
            }

            /// <summary>
            /// Field value 0 maps to white and 3 to black.
            /// </summary>
            private uint[] GreyscaleTable = {0xffffff, 0xaaaaaa, 0x666666, 0x000000};
            private readonly uint[] ColorArrayProperty = new uint[4];

            public BGP() : base(252) { }

            public override byte this[int Address]
            {
                set
                {
                    Value = (byte)value;

                    for (int i = 0; i < ColorArray.Length; i++)
                    {
                        // Entry i takes bits 2i and 2i+1 of Value. For example 0xE4 (11 10 01 00)
                        // gives 0xffffff, 0xaaaaaa, 0x666666 and 0x000000 for entries 0 to 3.
                        ColorArray[i] = GreyscaleTable[(Value >> (i << 1)) & 3];
                    }
                }
            }
        }

        /// <summary>
        /// Holds two bank numbers: the work bank at even addresses and the video bank at odd ones.
        /// They start at 1 and 0.
        /// </summary>
        public class BNK : IRegister, IIndexer
        {
            public int VideoBank
            {
                get
                {
                    return DataArray[1];
                }
            }

            public int WorkBank
            {
                get
                {
                    return DataArray[0];
                }
            }

            private readonly byte[] DataArray = { 1, 0 };

            public byte this[int Address]
            {
                get
                {
                    return DataArray[Address & 1];
                }
                set
                {
                    switch (Address & 1)
                    {
                        case 0:
                            // Only the low 3 bits count and 0 becomes 1, so the work bank is
                            // always 1-7. For example 8 stores 1 and 0x0A stores 2.
                            DataArray[0] = (byte)((value & 7) == 0 ? 1 : value & 7);
                            break;

                        case 1:
                            // The video bank is only bit 0, so it is 0 or 1.
                            DataArray[1] = (byte)(value & 1);
                            break;
                    }
                }
            }
        }
        
        /// <summary>
        /// Writing a byte v copies 0xA0 (160) bytes from v&lt;&lt;8 to 0xFE00-0xFE9F within the
        /// same write. Reads return the written byte through the base getter.
        /// </summary>
        public class DMA : Register
        {
            private readonly IConsole Console;

            public DMA(IConsole Console)
            {
                this.Console = Console;
            }

            public override byte this[int Address]
            {
                set
                {
                    Value = (byte)value;
                    // The incoming address is not used; the parameter is reused as the source
                    // cursor. For example 0xC1 copies 0xC100-0xC19F.
                    Address = value << 8;

                    for (int i = 0; i < 0xa0; i++)
                    {
                        Console.Memory.WriteU8(0xfe00 | i, Console.Memory.ReadU8(Address));
                        ++Address;
                    }
                }
            }
        }

        /// <summary>
        /// Offsets 1-2 hold the source, 3-4 the destination and 5 the length and control byte. A
        /// write to offset 5 either copies everything at once or starts a transfer of one 16-byte
        /// block per Transfer call.
        /// </summary>
        public class HDMA : IRegister, IIndexer
        {
            private readonly IConsole Console;
            private int Count;
            private bool EnabledProperty;
            private readonly LCDC LCDC;
            private int Source;
            /// <summary>
            /// Set after an immediate full copy; nothing in this class clears it.
            /// </summary>
            public bool HaltFlag;

            public bool Enabled
            {
                get
                {
                    return EnabledProperty;
                }
                private set
                {
                    EnabledProperty = value;
                }
            }

            /// <summary>
            /// Offset 5 starts at 0xFF, the value that also marks an idle or finished transfer.
            /// </summary>
            private readonly byte[] DataArray = { 0x00, 0x00, 0x00, 0x00, 0x00, 0xff };
            private int Destination = 0x8000;

            public HDMA(IConsole Console)
            {
                this.Console = Console;
                LCDC = Console.GetRegister<LCDC>();
            }

            public byte this[int Address]
            {
                get
                {
                    return DataArray[Address & 7];
                }
                set
                {
                    switch (Address & 7)
                    {
                        case 1:
                            // A source high byte from 0x80 to 0x9F is stored as 0.
                            if (value > 0x7f && value < 0xa0)
                            {
                                value = 0;
                            }

                            DataArray[1] = value;
                            Source = (DataArray[1] << 8) | DataArray[2];
                            break;

                        case 2:
                            // Clearing the low nibble keeps the source aligned to 16 bytes.
                            DataArray[2] = (byte)(value & 0xf0);
                            Source = (DataArray[1] << 8) | DataArray[2];
                            break;

                        case 3:
                            DataArray[3] = (byte)(value & 0x1f);
                            // The destination is a 13-bit offset ORed with 0x8000, so it stays
                            // within 0x8000-0x9FF0 once aligned.
                            Destination = 0x8000 | ((DataArray[3] << 8) | DataArray[4]);
                            break;

                        case 4:
                            DataArray[4] = (byte)(value & 0xf0);
                            Destination = 0x8000 | ((DataArray[3] << 8) | DataArray[4]);
                            break;

                        case 5:
                            // The length is (n + 1) * 16 for n = value & 0x7F: 0x00 gives 16 bytes
                            // and 0x7F gives 2048.
                            Count = 0x10 + ((value & 0x7f) << 4);

                            // While a block transfer runs, bit 7 only replaces the remaining block
                            // count; a write without bit 7 stops the transfer and shows 0xFF.
                            if (Enabled)
                            {
                                if ((value & 0x80) != 0)
                                {
                                    DataArray[5] = (byte)(value & 0x7f);
                                }
                                else
                                {
                                    DataArray[5] = 0xff;
                                    Enabled = false;
                                }
                            }
                            else
                            {
                                if ((value & 0x80) != 0)
                                {
                                    // One block is copied right away when LCDC is in mode 0; the
                                    // remaining blocks need later Transfer calls.
                                    Enabled = true;
                                    DataArray[5] = (byte)(value & 0x7f);

                                    if (LCDC.ModeFlag == 0)
                                    {
                                        Transfer();
                                    }
                                }
                                else
                                {
                                    // Without bit 7 the whole length is copied in one go, and
                                    // offsets 1-4 are rewritten to point just past the copied
                                    // data.
                                    HaltFlag = true;
                                    Console.Memory.Copy(Source, Destination, Count);
                                    Destination += Count;
                                    Source += Count;

                                    DataArray[1] = (byte)((Source >> 8) & 0xFF);
                                    DataArray[2] = (byte)(Source & 0xF0);
                                    DataArray[3] = (byte)((Destination & 0x1FFF) >> 8);
                                    DataArray[4] = (byte)(Destination & 0xF0);
                                }
                            }
                            break;
                    }
                }
            }

            /// <summary>
            /// Copies one 16-byte block and advances both addresses. The visible low bytes carry
            /// into the high bytes when they wrap to 0.
            /// </summary>
            public void Transfer()
            {
                Console.Memory.Copy(Source, Destination, 0x10);
                Destination += 0x10;
                Source += 0x10;
                DataArray[2] += 0x10;

                if (DataArray[2] == 0)
                {
                    ++DataArray[1];
                }

                DataArray[4] += 0x10;
                
                if (DataArray[4] == 0)
                {
                    ++DataArray[3];
                }

                Count -= 0x10;
                // The remaining count goes down each block and ends the transfer when it wraps
                // from 0 to 0xFF. For example writing 0x82 stores 2, giving three blocks (2, 1, 0,
                // then 0xFF) of 48 bytes in all.
                --DataArray[5];

                if (DataArray[5] == 0xff)
                {
                    Enabled = false;
                }
            }
        }

        /// <summary>
        /// Holds the enable mask. A write also ANDs IF's pending bits with the new mask, so
        /// requests whose enable bit is cleared are dropped.
        /// </summary>
        public sealed class IE : IRegister, IIndexer
        {
            public byte Value = 0x00;
            private readonly IF IF;

            public IE(IConsole Console)
            {
                IF = Console.GetRegister<IF>();
            }

            public byte this[int Address]
            {
                get
                {
                    return Value;
                }
                set
                {
                    Value = (byte)value;
                    // This writes IF's field directly, so IF's setter and its
                    // Console.InterruptMask update do not run.
                    IF.Value &= (byte)value;
                }
            }
        }

        /// <summary>
        /// Holds pending request bits. Reads always show bits 5-7 set, and writes are copied into
        /// Console.InterruptMask as well.
        /// </summary>
        public sealed class IF : IRegister, IIndexer
        {
            private readonly IConsole Console;
            public byte Value = 0x01;

            public IF(IConsole Console)
            {
                this.Console = Console;
            }

            public byte this[int Address]
            {
                get
                {
                    return (byte)(Value | 0xe0);
                }
                set
                {
                    Value = (byte)value;
                    Console.InterruptMask = (int)value;
                }
            }
        }

        /// <summary>
        /// Bit 7 holds the current speed and bit 0 is the prepare flag set by writes.
        /// </summary>
        public class KEY1 : Register
        {
            public int Speed
            {
                get
                {
                    // Bit 7 holds the current speed, so the result is 1 for normal and 2 for
                    // double. The constructor starts with 0x00, which makes it 1.
                    return (Value >> 7) + 1;
                }
            }

            public KEY1() : base(0x00) { }

            public override byte this[int Address]
            {
                set
                {
                    // Only bit 0 is writable; bit 7 keeps its value until SpeedSwitch runs.
                    Value = (byte)((Value & 0x80) | (value & 1));
                }
            }

            /// <summary>
            /// Toggles the speed only when a switch has been prepared, and clears the prepare bit.
            /// </summary>
            public void SpeedSwitch()
            {
                if ((Value & 1) != 0)
                {
                    // Since bit 0 is known to be set, XOR with 0x81 flips bit 7 and clears bit 0:
                    // 0x01 becomes 0x80 and 0x81 becomes 0x00.
                    Value ^= 0x81;
                }
            }
        }

        /// <summary>
        /// Offset 0 is a control byte, offset 1 a status byte, offset 4 the scan line and offset 5
        /// the compare line; the other offsets are plain storage. Status bits 0-1 hold the mode,
        /// bit 2 the coincidence flag, bits 3-5 per-mode selections and bit 6 the coincidence
        /// enable.
        /// </summary>
        public class LCDC : IRegister, IIndexer
        {
            private readonly IConsole Console;
            private readonly IE IE;

            public bool BackgroundEnabled
            {
                get
                {
                    return ((DataArray[0] & 1) != 0);
                }
            }

            public bool Coincidence
            {
                get
                {
                    return ((DataArray[1] & 0x40) != 0);
                }
            }

            public bool CoincidenceFlag
            {
                get
                {
                    return ((DataArray[1] & 4) != 0);
                }
                set
                {
                    DataArray[1] = (byte)(value ? DataArray[1] | 4 : DataArray[1] & ~4);
                }
            }

            public bool DisplayEnabled
            {
                get
                {
                    return ((DataArray[0] & 0x80) != 0);
                }
            }

            public int InterruptSelection
            {
                get
                {
                    return (DataArray[1] >> 3) & 7;
                }
            }

            public int Map
            {
                get
                {
                    return (DataArray[0] >> 3) & 1;
                }
            }

            public int ModeFlag
            {
                get
                {
                    return DataArray[1] & 3;
                }
                // Mode 1 always sets InterruptMask bit 0 while the display is on. Other modes set
                // bit 1 when their selection bit is on and the coincidence flag is clear, where
                // mode 0 uses status bit 3 and mode 2 uses bit 5. For example status 0x20 gives
                // selection 4, which matches mode 2 only. Mode 3 maps to selection bit 3, outside
                // the 3-bit range, so it only runs the scan-line check.
                set
                {
                    DataArray[1] &= 0xfc;
                    DataArray[1] |= (byte)(value & 3);

                    if (DisplayEnabled)
                    {
                        if (ModeFlag == 1)
                        {
                            Console.InterruptMask |= 1;
                        }
                        else if (((InterruptSelection & (1 << ModeFlag)) != 0) && !CoincidenceFlag)
                        {
                            Console.InterruptMask |= 2;
                        }

                        if (ModeFlag == 3)
                        {
                            CheckScanLineInterrupt();
                        }
                    }
                }
            }

            public int PatternTable
            {
                get
                {
                    // Bit 4 set selects table 0, and clear selects table 1.
                    if ((DataArray[0] & 0x10) != 0)
                    {
                        return 0;
                    }
                    else
                    {
                        return 1;
                    }
                }
            }

            public int ScanLine
            {
                get
                {
                    return DataArray[4];
                }
                set
                {
                    // Values wrap at 154, so writing 154 stores 0. Writes through the indexer at
                    // offset 4 skip this wrap.
                    DataArray[4] = (byte)(value % 154);
                }
            }

            public bool SpritesEnabled
            {
                get
                {
                    return ((DataArray[0] & 2) != 0);
                }
            }

            public int SpriteHeight
            {
                get
                {
                    if ((DataArray[0] & 4) != 0)
                    {
                        return 16;
                    }
                    else
                    {
                        return 8;
                    }
                }
            }

            public int Window
            {
                get
                {
                    return (DataArray[0] >> 6) & 1;
                }
            }

            public bool WindowEnabled
            {
                get
                {
                    return ((DataArray[0] & 0x20) != 0);
                }
            }

            /// <summary>
            /// 0x91 sets bits 7, 4 and 0: display on, pattern table 0 and background on.
            /// </summary>
            private byte[] DataArray = { 0x91, 0, 0, 0, 0, 0 };

            public LCDC(IConsole Console)
            {
                this.Console = Console;
                IE = Console.GetRegister<IE>();
            }

            public byte this[int Address]
            {
                get
                {
                    var Index = Address & 7;

                    if (Index == 1)
                    {
                        // Status reads always show bit 7 set.
                        return (byte)(0x80 | DataArray[1]);
                    }

                    return DataArray[Address & 7];
                }
                set
                {
                    switch (Address & 7)
                    {
                        case 1:
                            // The low three status bits (mode and coincidence flag) cannot be
                            // written here.
                            DataArray[1] = (byte)((value & 0xf8) | (DataArray[1] & 7));

                            // A status write while the display is on in mode 0 or 1 sets
                            // InterruptMask bit 1.
                            if (DisplayEnabled && ModeFlag <= 1)
                            {
                                Console.InterruptMask |= 2;
                            }
                            break;

                        case 5:
                            DataArray[5] = (byte)value;
                            // A new compare value is checked against the current scan line
                            // straight away.
                            CheckScanLineInterrupt();
                            break;

                        default:
                            DataArray[Address & 7] = (byte)value;
                            break;
                    }
                }
            }

            /// <summary>
            /// Refreshes the coincidence flag from offsets 4 and 5. It sets InterruptMask bit 1
            /// only when the display is on, the lines match, status bit 6 is set and IE bit 1 is
            /// set.
            /// </summary>
            private void CheckScanLineInterrupt()
            {
                CoincidenceFlag = (DataArray[4] == DataArray[5]);

                if (DisplayEnabled && CoincidenceFlag && Coincidence && ((IE.Value & 2) != 0))
                {
                    Console.InterruptMask |= 2;
                }
            }
        }

        /// <summary>
        /// Same as BGP but starts at 0xFF; the base constructor sets 252 first and this overwrites
        /// it, bypassing the setter.
        /// </summary>
        public class OBP0 : BGP
        {
            public OBP0()
            {
                Value = 0xFF;
            }
        }

        /// <summary>
        /// Both types add no members and behave like their base types.
        /// </summary>
        public class OBP1 : OBP0 { }
        public class OCP : BCP { }

        /// <summary>
        /// Status bits 4-5 of Value choose which row of buttons a read reports. DataArray holds the
        /// pressed bits of two rows: row 0 for A, B, Select and Start, and row 1 for the
        /// directions.
        /// </summary>
        public sealed class P1 : Register, IController
        {
            private IConsole ConsoleProperty;
            private IControl[] ControlArrayProperty;

            public IConsole Console
            {
                get 
                {
                    return ConsoleProperty;
                }
                private set 
                { 
                    ConsoleProperty = value;
                }
            }

            public IControl[] ControlArray
            {
                get
                {
                    return ControlArrayProperty;
                }
                private set
                {
                    ControlArrayProperty = value;
                }
            }

            public bool Enabled
            {
                // Always reports enabled, and assignments are ignored.
                get { return true; }
                set { }
            }

            public string Name
            {
                get { return "Player 1"; }
            }
            
            private readonly byte[] DataArray = new byte[2];

            public P1(IConsole Console)
            {
                this.Console = Console;
                // Each mask has the row in its high nibble and the column bit in its low nibble:
                // 0x11 is row 1, column 1.
                ControlArray = new IControl[] 
                { 
                    new Button(this, 0x01, "Button A"), 
                    new Button(this, 0x02, "Button B"), 
                    new Button(this, 0x04, "Select"), 
                    new Button(this, 0x08, "Start"), 
                    new Button(this, 0x11, "Right"), 
                    new Button(this, 0x12, "Left"),
                    new Button(this, 0x14, "Up"),
                    new Button(this, 0x18, "Down"),
                };
            }

            public override byte this[int Address]
            {
                get
                {
                    // Pressed bits are inverted, so a pressed button reads 0. For example Value
                    // 0x10 with A and Start held (row 0 = 0x09) returns 0x16. Any other selection
                    // reports all four low bits as 1.
                    if (Value == 0x10 || Value == 0x20)
                    {
                        return (byte)(Value | (~DataArray[(Value >> 4) - 1] & 0x0f));
                    }
                    else
                    {
                        return (byte)(Value | 0x0f);
                    }
                }
                set
                {
                    // Only bits 4-5 of a write are kept.
                    Value = (byte)((Value & 0xcf) | (value & 0x30));
                }
            }

            /// <summary>
            /// Each control must be a Button, since the cast throws InvalidCastException otherwise.
            /// Reads return 1 when pressed and 0 when not.
            /// </summary>
            public int this[IControl Control]
            {
                get
                {
                    int Row = ((Button)Control).Mask >> 4, Column = ((Button)Control).Mask & 15;
                    return Convert.ToInt32((DataArray[Row] & Column) != 0);
                }
                set
                {
                    int Row = ((Button)Control).Mask >> 4, Column = ((Button)Control).Mask & 15;

                    if (value != 0)
                    {
                        // InterruptMask bit 4 is set only on a change from released to pressed,
                        // not while a button is held.
                        if ((DataArray[Row] & Column) == 0)
                        {
                            Console.InterruptMask |= 0x10;
                        }

                        DataArray[Row] |= (byte)Column;
                    }
                    else
                    {
                        DataArray[Row] &= (byte)~Column;
                    }
                }
            }
        }

        /// <summary>
        /// Offset 0 holds Y and offset 1 holds X.
        /// </summary>
        public class SCR : IRegister, IIndexer
        {
            public virtual byte X
            {
                get
                {
                    return DataArray[1];
                }
            }

            public byte Y
            {
                get
                {
                    return DataArray[0];
                }
            }

            protected readonly byte[] DataArray = new byte[2];

            public byte this[int Address]
            {
                get
                {
                    return DataArray[Address & 1];
                }
                set
                {
                    DataArray[Address & 1] = (byte)value;
                }
            }
        }

        /// <summary>
        /// Offset 0 is the divider, 1 the counter, 2 the reload value and 3 the control byte, whose
        /// bit 2 enables counting and bits 0-1 choose the rate.
        /// </summary>
        public class TMR : IRegister, IIndexer
        {
            private bool Active
            {
                get
                {
                    return ((DataArray[3] & 4) != 0);
                }
            }

            private double Cycles = CycleArray[0];
            private readonly IConsole Console;

            private double Count, Divider, LastCount;
            private readonly byte[] DataArray = new byte[4];
            private int Ticks;
            private readonly ITimer Timer;

            public TMR(IConsole Console)
            {
                this.Console = Console;
                Timer = Console.Interface.Timer;
            }

            public byte this[int Address]
            {
                get 
                {
                    switch (Address & 3)
                    {
                        case 0:
                            // The divider counts the time since it was last written at 16384 per
                            // unit, truncated to a byte.
                            Divider += Timer.GetInterval(this);
                            // The cast to long then byte wraps: a Divider of 0.01 gives 163, and
                            // 0.02 gives 327, stored as 71.
                            DataArray[0] = (byte)(long)(16384 * Divider);
                            return DataArray[0];

                        case 1:
                            // The counter is brought up to date before it is returned.
                            Update();
                            break;

                        case 3:
                            // Control reads always show bits 3-7 set.
                            return (byte)(0xf8 | DataArray[3]);
                    }

                    return DataArray[Address & 3];
                }
                set 
                {
                    switch (Address & 3)
                    {
                        case 0:
                            // Resetting skips the store below, so the divider always reads from 0
                            // after a write.
                            DataArray[0] = 0;
                            Divider = 0;
                            Timer.Reset(this);
                            return;

                        case 1:
                            // Writing the counter replaces the running tick total; the byte is
                            // stored below.
                            Ticks = value;
                            break;

                        case 2:
                            Cycles = CycleArray[value & 3];
                            break;

                        case 3:
                            // The count goes on from this moment at the new rate.
                            LastCount = CycleArray[value & 3] * Timer.TimePassed;
                            break;
                    }

                    DataArray[Address & 3] = (byte)value;
                }
            }

            /// <summary>
            /// Converts elapsed time into whole ticks at the current rate and adds the change since
            /// LastCount. It runs on each counter read.
            /// </summary>
            public void Update()
            {
                if (Active)
                {
                    Count = CycleArray[DataArray[3] & 3] * Timer.TimePassed;

                    // Less than one whole tick leaves LastCount unchanged, so the fraction builds
                    // up until a later call.
                    if ((int)(Count - LastCount) > 0)
                    {
                        Ticks += (int)(Count - LastCount);
                        LastCount = Count;

                        // On passing 0xFF the counter restarts from the reload value plus the
                        // leftover and sets InterruptMask bit 2. For example 0xFE plus 3 ticks
                        // with reload 0x80 gives 0x81.
                        if (Ticks >= 0x100)
                        {
                            Ticks = DataArray[2] + (Ticks & 0xff);
                            Console.InterruptMask |= 4;
                        }
                    }
                }

                // Runs even when counting is off, so a counter written earlier still shows.
                DataArray[1] = (byte)Ticks;
            }

            /// <summary>
            /// Control bits 0-1 pick the rate: 0 gives 4096, 1 gives 262144, 2 gives 65536 and 3
            /// gives 16384.
            /// </summary>
            private static readonly double[] CycleArray = { 4096, 262144, 65536, 16384 };
        }
        
        public class WIN : SCR 
        {
            public override byte X
            {
                get
                {
                    // The stored value is reported minus 7 and wraps as a byte: 7 gives 0 and 3
                    // gives 252.
                    return (byte)(DataArray[1] - 7);
                }
            }
        }
    }

    /// <summary>
    /// Holds a width and height that are set only by the constructor; a default instance has both
    /// at 0.
    /// </summary>
    public struct Size : ISize
    {
        private int HeightProperty;
        private int WidthProperty;

        public int Height
        {
            get
            {
                return HeightProperty;
            }
        }

        public int Width
        {
            get
            {
                return WidthProperty;
            }
        }

        public Size(int Width, int Height)
        {
            WidthProperty = Width;
            HeightProperty = Height;
        }
    }
}
