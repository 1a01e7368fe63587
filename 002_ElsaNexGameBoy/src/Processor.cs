/*
 * Interprets the Game Boy CPU instruction set against the console's memory bus. Run turns elapsed
 * time into a cycle budget. It then keeps fetching an opcode at PC, looks it up in Opcode.Table
 * (or, after a 0xCB prefix byte, in Opcode.TableCB) and calls the entry's static handler, which
 * reads operands through PC and changes registers, flags and memory. Each handler returns extra
 * cycles on top of the entry's base count, and Run subtracts both before refreshing IF and
 * checking for an interrupt to dispatch. The registers live in five overlaid RegisterPair structs,
 * while IFF packs the enable, pending-EI, halted and re-fetch states that EI, DI, RETI, HALT and
 * Run hand between them.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace ElsaNex.GameBoy
{
    /// <summary>
    /// Keeps the CPU state and runs instructions for the console it was built with. The console
    /// supplies the memory bus, the interrupt mask and the IE, IF, HDMA and KEY1 registers. The
    /// nested Opcode class holds the handlers, which reach straight into this instance's private
    /// registers and flags.
    /// </summary>
    public class Processor : Core.IProcessor, Core.IReset, Core.ISerializable
    {
        #region Constructor

        /// <summary>
        /// Caches the memory bus and four registers from Console, then resets. KEY1 and HDMA may
        /// come back null, and both Run and STOP test for that; IE and IF are used in Run without a
        /// null check.
        /// </summary>
        public Processor(Core.IConsole Console)
            : base()
        {
            this.Console = Console;
            // Memory is the same bus object the console exposes; every fetch, operand read and
            // (HL) access goes through it.
            this.Memory = Console.Memory;
            IE = Console.GetRegister<Register.IE>();
            IF = Console.GetRegister<Register.IF>();
            HDMA = Console.GetRegister<Register.HDMA>();
            KEY1 = Console.GetRegister<Register.KEY1>();
            // Reset runs last because it tests KEY1 to choose the start values. Called before KEY1
            // is assigned, it would always load the values used when KEY1 is absent.
            Reset();
        }

        #endregion

        #region Constants



        #endregion

        #region Delegates



        #endregion

        #region Enumerations



        #endregion

        #region Fields

        /// <summary>
        /// Source of InterruptMask, which Run copies into IF after each instruction and from which
        /// it clears a bit when it dispatches that interrupt.
        /// </summary>
        private readonly Core.IConsole Console;
        /// <summary>
        /// Cycle budget. Run adds credit from elapsed time and each instruction subtracts its cost.
        /// The last instruction of a call can push it below zero, and that debt carries into the
        /// next Run because Run adds to the value instead of overwriting it. Example: at speed 1
        /// with Cycles at -3, TimePassed 0.001 leaves 4191.304 to spend.
        /// </summary>
        private double Cycles;
        private readonly Register.IE IE;
        private readonly Register.IF IF;
        private readonly Register.HDMA HDMA;
        private readonly Register.KEY1 KEY1;
        private readonly Core.IMemory Memory;
        /// <summary>
        /// Interrupt state bits. 0x01 enables dispatch: RETI sets it, Run sets it one pass after
        /// EI, and DI and dispatch clear it. 0x20 marks an EI waiting to take effect. 0x80 marks a
        /// HALT in progress. 0x100 tells Run to leave PC on the byte it just fetched so it is read
        /// again. Reset sets it to 0.
        /// </summary>
        private ushort IFF;

        #endregion

        #region Flag Handling

        /// <summary>
        /// F keeps the four flags in its upper nibble: Z is 0x80, N 0x40, H 0x20 and C 0x10. Each
        /// setter either ORs its bit in or ANDs with the complement, so the other flags and the low
        /// nibble keep their values.
        /// </summary>
        private bool CarryFlag
        {
            get { return (F & 0x10) != 0; }
            set
            {
                if (value)
                    F |= 0x10;
                else
                    F &= 0xEF;
            }
        }
        /// <summary>
        /// Half carry: the carry or borrow between bit 3 and bit 4 for byte results, and between
        /// bit 11 and bit 12 in ADD HL.
        /// </summary>
        private bool HalfCarryFlag
        {
            get { return (F & 0x20) != 0; }
            set
            {
                if (value)
                    F |= 0x20;
                else
                    F &= 0xDF;
            }
        }
        /// <summary>
        /// Set to true by SUB, SBC, CP, DEC8 and CPL. Among the handlers only DAA reads it back, to
        /// decide whether to add or subtract its correction.
        /// </summary>
        private bool NegativeFlag
        {
            get { return (F & 0x40) != 0; }
            set
            {
                if (value)
                    F |= 0x40;
                else
                    F &= 0xBF;
            }
        }
        /// <summary>
        /// Zero flag; the conditional jumps, calls and returns test it for the NZ and Z conditions.
        /// </summary>
        private bool ZeroFlag
        {
            get { return (F & 0x80) != 0; }
            set
            {
                if (value)
                    F |= 0x80;
                else
                    F &= 0x7F;
            }
        }

        /// <summary>
        /// Clears Z, N, H and C at once and keeps the low nibble of F. Handlers call it first and
        /// then set only the flags that can become 1, which leaves the rest at 0.
        /// </summary>
        private void ClearFlags()
        {
            F &= 0x0F;
        }

        #endregion

        #region Program Counter

        /// <summary>
        /// Starts at 0x0100, the same value Reset loads. Handlers advance it past operands as they
        /// read them.
        /// </summary>
        private ushort PC = 0x0100;

        #endregion

        #region Base Layout

        /// <summary>
        /// Names for the 3-bit register field used in disassembly. Index 6 is the memory byte at
        /// HL, matching GetRegisterValue.
        /// </summary>
        protected readonly string[] RegisterNameArray = new string[] { "B", "C", "D", "E", "H", "L", "(HL)", "A" };
        /// <summary>
        /// Register pairs in the order BC, DE, HL, SP, AF. The 2-bit pair field in bits 4-5 of an
        /// opcode indexes the first four directly, and only PUSH and POP remap that field to AF at
        /// index 4. The start values equal the ones Reset assigns when KEY1 is absent.
        /// </summary>
        private readonly RegisterPair[] RegisterPairArray = new RegisterPair[]
        {
            new RegisterPair((ushort) 0x0013),
            new RegisterPair((ushort) 0x00D8),
            new RegisterPair((ushort) 0x014D),
            new RegisterPair((ushort) 0xFFFE),
            new RegisterPair((ushort) 0x01B0)
        };
        /// <summary>
        /// Names for pair indexes 0 to 4. %R uses the first four, and %P swaps SP for AF.
        /// </summary>
        protected readonly string[] RegisterPairNameArray = new string[] { "BC", "DE", "HL", "SP", "AF" };

        /// <summary>
        /// Register pair layout
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 1)]
        private struct RegisterPair
        {
            /// <summary>
            /// Value shares its two bytes with LowerByte and UpperByte, so writing one view changes
            /// the others. On a little-endian host LowerByte is bits 0-7 of Value and UpperByte
            /// bits 8-15, which is how A and F map to the high and low bytes of AF.
            /// </summary>
            [FieldOffset(0)]
            public byte LowerByte;
            [FieldOffset(1)]
            public byte UpperByte;
            [FieldOffset(0)]
            public ushort Value;

            /// <summary>
            /// Creates a new register pair with the specified value
            /// </summary>
            /// <param name="Value"></param>
            public RegisterPair(ushort Value)
            {
                // A struct constructor must assign every field. The two bytes are zeroed first,
                // and Value then overwrites both, so the result depends only on the argument.
                LowerByte = 0;
                UpperByte = 0;
                this.Value = Value;
            }
        }

        #endregion

        #region Opcode Layout

        /// <summary>
        /// One decoded instruction: its opcode value, the static handler that carries it out, its
        /// base cycle cost and a mnemonic template for disassembly. Handlers receive the Opcode so
        /// they can decode register, pair, bit and condition fields from Value.
        /// </summary>
        protected class Opcode
        {
            /// <summary>
            /// Which immediate operand follows the opcode. The constructor sets it from the
            /// mnemonic placeholders, and Size adds 1 or 2 bytes for it.
            /// </summary>
            [Flags]
            public enum AddressModes
            {
                None = 0b_00,
                Immediate = 0b_01,
                ImmediateExtended = 0b_10
            }

            /// <summary>
            /// Handler signature. The return value is extra cycles added to the entry's base cost,
            /// and it is nonzero only when a conditional CALL, RET or JR is taken.
            /// </summary>
            public delegate int Delegate(Processor Processor, Opcode Opcode);
            /// <summary>
            /// The order matches the 2-bit condition field in bits 3-4. So 0xC4 gives 0 (NZ), 0xCC
            /// gives 1 (Z), 0xD4 gives 2 (NC) and 0xDC gives 3 (C).
            /// </summary>
            public enum Conditions
            {
                NZ,
                Z,
                NC,
                C
            }

            private readonly AddressModes AddressMode;
            /// <summary>
            /// Static scratch pair shared by the arithmetic handlers. A byte sum or difference
            /// stored in Value leaves the result in LowerByte and any carry or borrow in UpperByte.
            /// </summary>
            private static RegisterPair Temp = new RegisterPair(0);
            /// <summary>
            /// Base cost in cycles that Run subtracts on every execution, before adding whatever
            /// the handler returns.
            /// </summary>
            public readonly int Cycles;
            public readonly Delegate Function;
            private readonly string Mnemonic = "";
            /// <summary>
            /// Either a single opcode byte or 0xCBxx for prefixed entries; handlers mask out the
            /// fields they need.
            /// </summary>
            public readonly int Value;
            /// <summary>
            /// Instruction length in bytes, counting the prefix and any immediate. Example: 0xCD
            /// with "CALL %N" gives 1 + 0 + 2 = 3. 0x18 with "JR %e" gives 2, and 0xCB46 with no
            /// placeholder gives 1 + 1 = 2.
            /// </summary>
            public int Size
            {
                get
                {
                    int Size = 1;
                    Size += Value < 0x100 ? 0 : 1;
                    Size += (AddressMode & AddressModes.Immediate) == AddressModes.None ? 0 : 1;
                    Size += (AddressMode & AddressModes.ImmediateExtended) == AddressModes.None ? 0 : 2;
                    return Size;
                }
            }

            /// <summary>
            /// Private, so entries come only from the two static tables. A mnemonic without any
            /// operand placeholder leaves AddressMode at None.
            /// </summary>
            private Opcode(int Value, Opcode.Delegate Function, int Cycles, string Mnemonic)
            {
                this.Value = Value;
                this.Function = Function;
                this.Cycles = Cycles;
                this.Mnemonic = Mnemonic;
                // %n, %e and %o stand for one operand byte, and %N for two.
                if (Mnemonic.Contains("%n") || Mnemonic.Contains("%e") || Mnemonic.Contains("%o"))
                    AddressMode = AddressModes.Immediate;
                else if (Mnemonic.Contains("%N"))
                    AddressMode = AddressModes.ImmediateExtended;
            }

            /// <summary>
            /// Returns only the base count and ignores the handler's return value. Run does not
            /// call this method; it calls Function directly so that taken branches are charged
            /// their extra cycles.
            /// </summary>
            public int Execute(Processor Processor)
            {
                Function(Processor, this);
                return Cycles;
            }

            /// <summary>
            /// Builds disassembly text for the instruction whose first byte is at Address, filling
            /// each placeholder from memory or from Value. It changes no registers and leaves PC
            /// alone.
            /// </summary>
            public string ToString(Processor Processor, int Address)
            {
                // Moves Address from the opcode to its first operand byte. It skips one byte for a
                // plain opcode and two for a 0xCB-prefixed one.
                Address += Value < 0x100 ? 1 : 2;
                StringBuilder Disassembly = new StringBuilder(Mnemonic);
                // %n and %o both print the raw operand byte. %o is the signed offset of ADD SP and
                // LD HL, SP, shown without its sign.
                Disassembly.Replace("%n", String.Format("{0:X2}h", Processor.Memory.ReadU8(Address)));
                Disassembly.Replace("%o", String.Format("{0:X2}h", Processor.Memory.ReadU8(Address)));
                // Relative jump target: operand address + 1 + signed offset. Example: a JR at
                // 0x0150 with operand 0xFE gives 0x0151 + 1 - 2 = 0x0150, a jump back onto itself.
                Disassembly.Replace("%e", String.Format("{0:X4}h", Address + 1 + Processor.Memory.ReadS8(Address)));
                // %b is the bit number from bits 3-5, 0 to 7.
                Disassembly.Replace("%b", ((Value >> 3) & 7).ToString());
                // RST vector taken from bits 3-5, left in place; for example, 0xEF gives 28h.
                Disassembly.Replace("%t", String.Format("{0:X2}h", Value & 0x38));
                Disassembly.Replace("%r0", Processor.RegisterNameArray[Value & 0x07]);
                // %r0 reads the source register field in bits 0-2 and %r3 the field in bits 3-5,
                // so 0x78 prints "LD A, B".
                Disassembly.Replace("%r3", Processor.RegisterNameArray[(Value >> 3) & 0x07]);
                // Two-byte operand, read as one 16-bit value at the operand address.
                Disassembly.Replace("%N", String.Format("{0:X4}h", Processor.Memory.ReadU16(Address)));
                Disassembly.Replace("%R", Processor.RegisterPairNameArray[(Value >> 4) & 0x03]);
                // Same pair field as %R, except that field 3 prints AF instead of SP, matching the
                // remap in PUSH and POP.
                Disassembly.Replace("%P", Processor.RegisterPairNameArray[((Value >> 4) & 0x03) != 3 ? (Value >> 4) & 0x03 : 4]);
                // Condition name from bits 3-4, printed through the Conditions enum's member
                // names.
                Disassembly.Replace("%C", ((Conditions)((Value >> 3) & 0x03)).ToString());
                return Disassembly.ToString();
            }

            /// <summary>
            /// Affected
            /// </summary>
            /// <param name="Processor"></param>
            /// <param name="Opcode"></param>
            /// <returns>ADD HL, nn</returns>
            public static int ADD_HL_R16(Processor Processor, Opcode Opcode)
            {
                // Bits 4-5 pick BC, DE, HL or SP. For 0x29 the source is HL itself, read here
                // before HL is overwritten.
                ushort Word = Processor.RegisterPairArray[(Opcode.Value >> 4) & 0x03].Value;
                ushort Result = (ushort)(Processor.HL + Word);
                Processor.NegativeFlag = false;
                // Flags use the old HL, which is why the result is stored last. H is the carry
                // into bit 12: HL 0x0FFF plus 0x0001 gives 0x1000, which sets H and leaves C
                // clear. Z is not touched.
                Processor.HalfCarryFlag = ((Processor.HL ^ Word ^ Result) & 0x1000) != 0;
                // The sum is taken in int, so bit 16 holds the carry out of the 16-bit add: 0xFFFF
                // + 0x0001 = 0x10000 sets C.
                Processor.CarryFlag = (Processor.HL + Word & 0x10000) != 0;
                Processor.HL = Result;
                return 0;
            }

            /// <summary>
            /// Affected
            /// </summary>
            /// <param name="Processor"></param>
            /// <param name="Opcode"></param>
            /// <returns>ADD SP, e</returns>
            public static int ADD_SP_N8(Processor Processor, Opcode Opcode)
            {
                // Reading the operand advances PC past it. The signed byte widens to int, so SP
                // 0xFFFE plus -2 gives 0xFFFC.
                sbyte Byte = Processor.Memory.ReadS8(Processor.PC++);
                ushort Result = (ushort)(Processor.SP + Byte);
                Processor.ClearFlags();
                // H and C are the carries out of bits 3 and 7 of the low byte sum, for example SP
                // = 0xC0FF with e = +1 sets both. ClearFlags has already cleared Z and N.
                Processor.CarryFlag = ((Processor.SP ^ Byte ^ Result) & 0x100) != 0;
                Processor.HalfCarryFlag = ((Processor.SP ^ Byte ^ Result) & 0x10) != 0;
                Processor.SP = Result;
                return 0;
            }

            /// <summary>
            /// DEC BC, DEC DE, DEC HL, DEC SP
            /// </summary>
            /// <param name="Processor"></param>
            /// <param name="Opcode"></param>
            /// <returns></returns>
            public static int DEC16(Processor Processor, Opcode Opcode)
            {
                // A ref local is needed because RegisterPair is a struct; decrementing a copy
                // would leave the array unchanged. No flags change, and 0x0000 wraps to 0xFFFF.
                ref RegisterPair RegisterPair = ref Processor.RegisterPairArray[(Opcode.Value >> 4) & 0x03];
                RegisterPair.Value--;
                return 0;
            }

            /// <summary>
            /// INC BC, INC DE, INC HL, INC SP
            /// </summary>
            /// <param name="Processor"></param>
            /// <param name="Opcode"></param>
            /// <returns></returns>
            public static int INC16(Processor Processor, Opcode Opcode)
            {
                // Takes a ref for the same reason as DEC16, so the increment lands in the array.
                // 0xFFFF wraps to 0x0000, and no flags change.
                ref RegisterPair RegisterPair = ref Processor.RegisterPairArray[(Opcode.Value >> 4) & 0x03];
                RegisterPair.Value++;
                return 0;
            }

            /// <summary>
            /// Affected
            /// </summary>
            /// <param name="Processor"></param>
            /// <param name="Opcode"></param>
            /// <returns>LD HL, SP+e</returns>
            public static int LD_HL_SPN8(Processor Processor, Opcode Opcode)
            {
                // Same operand read and carry rule as ADD SP, e, but the sum goes to HL and SP
                // keeps its value.
                sbyte Byte = Processor.Memory.ReadS8(Processor.PC++);
                ushort Result = (ushort)(Processor.SP + Byte);
                Processor.ClearFlags();
                Processor.CarryFlag = ((Processor.SP ^ Byte ^ Result) & 0x100) != 0;
                Processor.HalfCarryFlag = ((Processor.SP ^ Byte ^ Result) & 0x10) != 0;
                Processor.HL = Result;
                return 0;
            }

            /// <summary>
            /// LD (nn), SP
            /// </summary>
            /// <param name="Processor"></param>
            /// <param name="Opcode"></param>
            /// <returns></returns>
            public static int LD_mN16_SP(Processor Processor, Opcode Opcode)
            {
                // The target address is the 16-bit operand at PC. Reading it does not move PC, so
                // PC is stepped by 2 afterwards.
                Processor.Memory.WriteU16(Processor.Memory.ReadU16(Processor.PC), Processor.SP);
                Processor.PC += 2;
                return 0;
            }

            /// <summary>
            /// LD PC, HL
            /// </summary>
            /// <param name="Processor"></param>
            /// <param name="Opcode"></param>
            /// <returns></returns>
            public static int LD_PC_HL(Processor Processor, Opcode Opcode)
            {
                // Jumps to the address held in HL, not to a value read from memory at HL.
                Processor.PC = Processor.HL;
                return 0;
            }

            /// <summary>
            /// Affected
            /// </summary>
            /// <param name="Processor"></param>
            /// <param name="Opcode"></param>
            /// <returns>LD BC, nn, LD DE, nn, LD HL, nn</returns>
            public static int LD_R16_N16(Processor Processor, Opcode Opcode)
            {
                // Field 3 here is SP, so 0x31 loads the stack pointer. The operand read leaves PC
                // on the operand until the += 2.
                Processor.RegisterPairArray[(Opcode.Value >> 4) & 0x03].Value = Processor.Memory.ReadU16(Processor.PC);
                Processor.PC += 2;
                return 0;
            }

            /// <summary>
            /// LD SP, HL
            /// </summary>
            /// <param name="Processor"></param>
            /// <param name="Opcode"></param>
            /// <returns></returns>
            public static int LD_SP_HL(Processor Processor, Opcode Opcode)
            {
                // Copies all 16 bits of HL into SP; no flags change.
                Processor.SP = Processor.HL;
                return 0;
            }

            /// <summary>
            /// POP BC, POP DE, POP HL, POP AF
            /// </summary>
            /// <param name="Processor"></param>
            /// <param name="Opcode"></param>
            /// <returns></returns>
            public static int POP(Processor Processor, Opcode Opcode)
            {
                // Field 3 is remapped to 4 so that 0xF1 pops into AF rather than SP. 0xC1 stays at
                // index 0, which is BC. The low four bits of F always read 0.
                int Index = (Opcode.Value >> 4) & 0x03;
                if (Index >= 3)
                    Index++;
                Processor.RegisterPairArray[Index].Value = (ushort)(Processor.Memory.ReadU16(Processor.SP) & (Index == 4 ? 0xFFF0 : 0xFFFF));
                Processor.SP += 2;
                return 0;
            }

            /// <summary>
            /// PUSH BC, PUSH DE, PUSH HL, PUSH AF
            /// </summary>
            /// <param name="Processor"></param>
            /// <param name="Opcode"></param>
            /// <returns></returns>
            public static int PUSH(Processor Processor, Opcode Opcode)
            {
                // Same field remap as POP, so 0xF5 pushes AF.
                int Index = (Opcode.Value >> 4) & 0x03;
                if (Index >= 3)
                    Index++;
                // SP is lowered before the write so the pair lands in the two new stack bytes; SP
                // 0xFFFE stores at 0xFFFC.
                Processor.SP -= 2;
                Processor.Memory.WriteU16(Processor.SP, Processor.RegisterPairArray[Index].Value);
                return 0;
            }

            /// <summary>
            /// Affected
            /// </summary>
            /// <param name="Processor"></param>
            /// <param name="Opcode"></param>
            /// <returns>ADC r8</returns>
            public static int ADC(Processor Processor, Opcode Opcode)
            {
                // Opcodes 0xC0 and up are the immediate forms (0xCE here), and their register
                // field is 6. UsePC then reads the operand byte at PC and advances PC, instead of
                // reading memory at HL.
                byte Byte = Processor.GetRegisterValue(Opcode.Value & 0x07, Opcode.Value >= 0xC0);
                // The old carry is added here, before CarryFlag is overwritten. Example: A 0xFF,
                // operand 0x00 and carry 1 give Value 0x100. C and Z are set, and H is set because
                // bit 4 of 0xFF ^ 0x00 ^ 0x00 is 1.
                Temp.Value = (ushort)(Processor.A + Byte + (Processor.CarryFlag ? 1 : 0));
                Processor.NegativeFlag = false;
                Processor.CarryFlag = Temp.UpperByte != 0;
                // Bit 4 of A ^ operand ^ result is the carry into bit 4. A must still hold its old
                // value here, which is why A is assigned last.
                Processor.HalfCarryFlag = ((Processor.A ^ Byte ^ Temp.LowerByte) & 0x10) != 0;
                Processor.ZeroFlag = Temp.LowerByte == 0;
                Processor.A = Temp.LowerByte;
                return 0;
            }

            /// <summary>
            /// Affected
            /// </summary>
            /// <param name="Processor"></param>
            /// <param name="Opcode"></param>
            /// <returns>ADD r8</returns>
            public static int ADD(Processor Processor, Opcode Opcode)
            {
                // Same operand selection as ADC: 0xC6 reads the immediate byte and 0x86 the byte
                // at HL.
                byte Byte = Processor.GetRegisterValue(Opcode.Value & 0x07, Opcode.Value >= 0xC0);
                // Example: A 0x3A plus 0xC6 gives Value 0x100. C and Z are set, and H is set
                // because 0x3A ^ 0xC6 ^ 0x00 = 0xFC has bit 4 set.
                Temp.Value = (ushort)(Processor.A + Byte);
                Processor.NegativeFlag = false;
                Processor.CarryFlag = Temp.UpperByte != 0;
                Processor.HalfCarryFlag = ((Processor.A ^ Byte ^ Temp.LowerByte) & 0x10) != 0;
                Processor.ZeroFlag = Temp.LowerByte == 0;
                Processor.A = Temp.LowerByte;
                return 0;
            }

            /// <summary>
            /// AND r8
            /// </summary>
            /// <param name="Processor"></param>
            /// <param name="Opcode"></param>
            /// <returns></returns>
            public static int AND(Processor Processor, Opcode Opcode)
            {
                // The result is stored before the flags so that ZeroFlag sees it. AND always
                // leaves H set and N and C clear; 0xE6 takes the immediate byte.
                Processor.A &= Processor.GetRegisterValue(Opcode.Value & 0x07, Opcode.Value >= 0xC0);
                Processor.ClearFlags();
                Processor.HalfCarryFlag = true;
                Processor.ZeroFlag = Processor.A == 0;
                return 0;
            }

            /// <summary>
            /// Affected
            /// </summary>
            /// <param name="Processor"></param>
            /// <param name="Opcode"></param>
            /// <returns>CP r8</returns>
            public static int CP(Processor Processor, Opcode Opcode)
            {
                // Computed like SUB, but A is left unchanged. A negative difference wraps in the
                // ushort cast, so UpperByte becomes 0xFF and signals the borrow. Example: A 0x10
                // and operand 0x20 give 0xFFF0, so C is set and Z clear. H is clear because 0x10 ^
                // 0x20 ^ 0xF0 = 0xC0 has bit 4 clear.
                byte Byte = Processor.GetRegisterValue(Opcode.Value & 0x07, Opcode.Value >= 0xC0);
                Temp.Value = (ushort)(Processor.A - Byte);
                Processor.NegativeFlag = true;
                Processor.CarryFlag = Temp.UpperByte != 0;
                Processor.HalfCarryFlag = ((Processor.A ^ Byte ^ Temp.LowerByte) & 0x10) != 0;
                Processor.ZeroFlag = Temp.LowerByte == 0;
                return 0;
            }

            /// <summary>
            /// Affected
            /// </summary>
            /// <param name="Processor"></param>
            /// <param name="Opcode"></param>
            /// <returns>DEC B, DEC C, DEC D, DEC E, DEC H, DEC L, DEC (HL), DEC A</returns>
            public static int DEC8(Processor Processor, Opcode Opcode)
            {
                // The register field is in bits 3-5 here, not bits 0-2. Index 6 decrements the
                // byte at HL in place, and C keeps its value.
                int Index = (Opcode.Value >> 3) & 0x07;
                byte Byte = (byte)(Processor.GetRegisterValue(Index) - 1);
                Processor.NegativeFlag = true;
                // A result whose low nibble is 0xF means a borrow from bit 4: 0x10 becomes 0x0F
                // and sets H. By contrast, 0x01 becomes 0x00 and sets only Z.
                Processor.HalfCarryFlag = (Byte & 0x0F) == 0x0F;
                Processor.ZeroFlag = Byte == 0;
                Processor.SetRegisterValue(Index, Byte);
                return 0;
            }

            /// <summary>
            /// Affected
            /// </summary>
            /// <param name="Processor"></param>
            /// <param name="Opcode"></param>
            /// <returns>INC B, INC C, INC D, INC E, INC H, INC L, INC (HL), INC A</returns>
            public static int INC8(Processor Processor, Opcode Opcode)
            {
                // Same field decoding as DEC8; C is not touched.
                int Index = (Opcode.Value >> 3) & 0x07;
                byte Byte = (byte)(Processor.GetRegisterValue(Index) + 1);
                Processor.NegativeFlag = false;
                // A low nibble of 0 after adding 1 means bit 3 carried: 0x0F gives 0x10 and sets
                // H. 0xFF wraps to 0x00 and sets both H and Z.
                Processor.HalfCarryFlag = (Byte & 0x0F) == 0;
                Processor.ZeroFlag = Byte == 0;
                Processor.SetRegisterValue(Index, Byte);
                return 0;
            }

            /// <summary>
            /// OR r8
            /// </summary>
            /// <param name="Processor"></param>
            /// <param name="Opcode"></param>
            /// <returns></returns>
            public static int OR(Processor Processor, Opcode Opcode)
            {
                // 0xF6 takes the immediate byte through UsePC. After OR, only Z can be set.
                Processor.A |= Processor.GetRegisterValue(Opcode.Value & 0x07, Opcode.Value >= 0xC0);
                Processor.ClearFlags();
                Processor.ZeroFlag = Processor.A == 0;
                return 0;
            }

            /// <summary>
            /// Affected
            /// </summary>
            /// <param name="Processor"></param>
            /// <param name="Opcode"></param>
            /// <returns>SBC r8</returns>
            public static int SBC(Processor Processor, Opcode Opcode)
            {
                // The old carry is subtracted as an extra borrow before CarryFlag is replaced.
                // Example: A 0x00, operand 0x00 and carry 1 give 0xFFFF. A becomes 0xFF with C and
                // H set and Z clear.
                byte Byte = Processor.GetRegisterValue(Opcode.Value & 0x07, Opcode.Value >= 0xC0);
                Temp.Value = (ushort)(Processor.A - Byte - (Processor.CarryFlag ? 1 : 0));
                Processor.NegativeFlag = true;
                Processor.CarryFlag = Temp.UpperByte != 0;
                Processor.HalfCarryFlag = ((Processor.A ^ Byte ^ Temp.LowerByte) & 0x10) != 0;
                Processor.ZeroFlag = Temp.LowerByte == 0;
                Processor.A = Temp.LowerByte;
                return 0;
            }

            /// <summary>
            /// Affected
            /// </summary>
            /// <param name="Processor"></param>
            /// <param name="Opcode"></param>
            /// <returns>SUB r8</returns>
            public static int SUB(Processor Processor, Opcode Opcode)
            {
                // 0xD6 reads the immediate byte. 0x97 subtracts A from itself, giving 0 with Z and
                // N set and C and H clear.
                byte Byte = Processor.GetRegisterValue(Opcode.Value & 0x07, Opcode.Value >= 0xC0);
                Temp.Value = (ushort)(Processor.A - Byte);
                Processor.NegativeFlag = true;
                Processor.CarryFlag = Temp.UpperByte != 0;
                Processor.HalfCarryFlag = ((Processor.A ^ Byte ^ Temp.LowerByte) & 0x10) != 0;
                Processor.ZeroFlag = Temp.LowerByte == 0;
                Processor.A = Temp.LowerByte;
                return 0;
            }

            /// <summary>
            /// 
            /// </summary>
            /// <param name="Processor"></param>
            /// <param name="Opcode"></param>
            /// <returns>XOR r8, n8</returns>
            public static int XOR(Processor Processor, Opcode Opcode)
            {
                // 0xEE reads the immediate byte. 0xAF XORs A with itself, which zeroes A and
                // leaves only Z set.
                Processor.A ^= Processor.GetRegisterValue(Opcode.Value & 0x07, Opcode.Value >= 0xC0);
                Processor.ClearFlags();
                Processor.ZeroFlag = Processor.A == 0;
                return 0;
            }

            public static int LD_A_mFFC(Processor Processor, Opcode Opcode)
            {
                // High-page read: the address is 0xFF00 OR C, so C 0x44 reads 0xFF44.
                Processor.A = Processor.Memory.ReadU8(0xFF00 | Processor.C);
                return 0;
            }

            public static int LD_A_mFFN8(Processor Processor, Opcode Opcode)
            {
                // The operand byte at PC becomes the low byte of the address, and PC steps past
                // it.
                Processor.A = Processor.Memory.ReadU8(0xFF00 | Processor.Memory.ReadU8(Processor.PC++));
                return 0;
            }

            public static int LD_A_mN16(Processor Processor, Opcode Opcode)
            {
                // Reads from the 16-bit operand address, then moves PC past the two operand bytes.
                Processor.A = Processor.Memory.ReadU8(Processor.Memory.ReadU16(Processor.PC));
                Processor.PC += 2;
                return 0;
            }

            public static int LD_A_mR16(Processor Processor, Opcode Opcode)
            {
                // Only bit 4 is used, so 0x0A reads through BC and 0x1A through DE. The HL forms,
                // 0x2A and 0x3A, use the LDI and LDD handlers.
                Processor.A = Processor.Memory.ReadU8(Processor.RegisterPairArray[(Opcode.Value >> 4) & 0x01].Value);
                return 0;
            }

            public static int LD_mFFC_A(Processor Processor, Opcode Opcode)
            {
                // Store counterpart of 0xF2: writes A to 0xFF00 OR C.
                Processor.Memory.WriteU8(0xFF00 | Processor.C, Processor.A);
                return 0;
            }

            public static int LD_mFFN8_A(Processor Processor, Opcode Opcode)
            {
                // Store counterpart of 0xF0: the address is 0xFF00 OR the operand byte, and PC
                // steps past that byte.
                Processor.Memory.WriteU8(0xFF00 | Processor.Memory.ReadU8(Processor.PC++), Processor.A);
                return 0;
            }

            public static int LD_mHL_N8(Processor Processor, Opcode Opcode)
            {
                // The operand byte is read and PC advanced before the store to (HL).
                Processor.Memory.WriteU8(Processor.HL, Processor.Memory.ReadU8(Processor.PC++));
                return 0;
            }

            /// <summary>
            /// LD (HL), B - LD (HL), C - LD (HL), D - LD (HL), E - LD (HL), H - LD (HL), L - LD (HL), A
            /// </summary>
            /// <param name="Processor"></param>
            /// <param name="Opcode"></param>
            /// <returns></returns>
            public static int LD_mHL_R8(Processor Processor, Opcode Opcode)
            {
                // The source is bits 0-2. Field 6 would be (HL) itself, but that slot, 0x76, is
                // HALT in the table, so this handler only ever sees registers.
                Processor.Memory.WriteU8(Processor.HL, Processor.GetRegisterValue(Opcode.Value & 0x07));
                return 0;
            }

            public static int LD_mN16_A(Processor Processor, Opcode Opcode)
            {
                // Same operand handling as 0xFA, but it writes A instead of loading it.
                Processor.Memory.WriteU8(Processor.Memory.ReadU16(Processor.PC), Processor.A);
                Processor.PC += 2;
                return 0;
            }

            public static int LD_mR16_A(Processor Processor, Opcode Opcode)
            {
                // Bit 4 selects BC (0x02) or DE (0x12) as the address.
                Processor.Memory.WriteU8(Processor.RegisterPairArray[(Opcode.Value >> 4) & 0x01].Value, Processor.A);
                return 0;
            }

            /// <summary>
            /// LD B, (HL) - LD C, (HL) - LD D, (HL) - LD E, (HL) - LD H, (HL) - LD L, (HL) - LD A, (HL)
            /// </summary>
            /// <param name="Processor"></param>
            /// <param name="Opcode"></param>
            /// <returns></returns>
            public static int LD_R8_mHL(Processor Processor, Opcode Opcode)
            {
                // The destination is bits 3-5; for 0x7E that is A. Field 6 never arrives here
                // because 0x76 is HALT.
                Processor.SetRegisterValue((Opcode.Value >> 3) & 0x07, Processor.Memory.ReadU8(Processor.HL));
                return 0;
            }

            /// <summary>
            /// LD B, n8 - LD C, n8 - LD D, n8 - LD E, n8 - LD H, n8 - LD L, n8 - LD A, n8
            /// </summary>
            /// <param name="Processor"></param>
            /// <param name="Opcode"></param>
            /// <returns></returns>
            public static int LD_R8_N8(Processor Processor, Opcode Opcode)
            {
                // A destination of field 6 is handled by LD_mHL_N8 at 0x36, so this handler sees
                // only registers.
                Processor.SetRegisterValue((Opcode.Value >> 3) & 0x07, Processor.Memory.ReadU8(Processor.PC++));
                return 0;
            }

            /// <summary>
            /// LD r8, r8
            /// </summary>
            /// <param name="Processor"></param>
            /// <param name="Opcode"></param>
            /// <returns></returns>
            public static int LD_R8_R8(Processor Processor, Opcode Opcode)
            {
                // The destination comes from bits 3-5 and the source from bits 0-2, so 0x78 copies
                // B into A. Entries such as 0x40 copy a register onto itself and change nothing.
                Processor.SetRegisterValue((Opcode.Value >> 3) & 0x07, Processor.GetRegisterValue(Opcode.Value & 0x07));
                return 0;
            }

            public static int LDD_A_mHL(Processor Processor, Opcode Opcode)
            {
                // Post-decrement on the HL property: the read uses the old HL, and only then is HL
                // lowered. So HL 0xC000 reads 0xC000 and leaves HL at 0xBFFF.
                Processor.A = Processor.Memory.ReadU8(Processor.HL--);
                return 0;
            }

            public static int LDD_mHL_A(Processor Processor, Opcode Opcode)
            {
                // Same post-decrement order for the store: the write goes to the old HL.
                Processor.Memory.WriteU8(Processor.HL--, Processor.A);
                return 0;
            }

            public static int LDI_A_mHL(Processor Processor, Opcode Opcode)
            {
                // Post-increment: HL 0xDFFF reads 0xDFFF and leaves 0xE000; at 0xFFFF it wraps to
                // 0x0000.
                Processor.A = Processor.Memory.ReadU8(Processor.HL++);
                return 0;
            }

            public static int LDI_mHL_A(Processor Processor, Opcode Opcode)
            {
                // Same post-increment order for the store: the write goes to the old HL.
                Processor.Memory.WriteU8(Processor.HL++, Processor.A);
                return 0;
            }

            /// <summary>
            /// Affected
            /// </summary>
            /// <param name="Processor"></param>
            /// <param name="Opcode"></param>
            /// <returns></returns>
            public static int BIT(Processor Processor, Opcode Opcode)
            {
                // C is left untouched. The shift binds tighter than &, so the register is masked
                // with a single bit. 0xCB7C tests bit 7 of H, and Z is set when that bit is 0.
                Processor.NegativeFlag = false;
                Processor.HalfCarryFlag = true;
                Processor.ZeroFlag = (Processor.GetRegisterValue(Opcode.Value & 0x07) & 1 << ((Opcode.Value >> 3) & 0x07)) == 0;
                return 0;
            }

            public static int RES(Processor Processor, Opcode Opcode)
            {
                // Read, clear one bit, write back; field 6 does this to the byte at HL. Flags are
                // unchanged. Example: 0xCB87 clears bit 0 of A.
                int Index = Opcode.Value & 0x07;
                byte Byte = Processor.GetRegisterValue(Index);
                Byte &= (byte)~(1 << ((Opcode.Value >> 3) & 0x07));
                Processor.SetRegisterValue(Index, Byte);
                return 0;
            }

            public static int SET(Processor Processor, Opcode Opcode)
            {
                // Like RES, but ORs the bit in: 0xCBFF sets bit 7 of A.
                int Index = Opcode.Value & 0x07;
                byte Byte = Processor.GetRegisterValue(Index);
                Byte |= (byte)(1 << ((Opcode.Value >> 3) & 0x07));
                Processor.SetRegisterValue(Index, Byte);
                return 0;
            }

            public static int CALL(Processor Processor, Opcode Opcode)
            {
                // On entry PC points at the operand, so the pushed return address is PC + 2, the
                // byte after the instruction. Example: a CALL at 0x0150 pushes 0x0153, then loads
                // the target from 0x0151.
                Processor.SP -= 2;
                Processor.Memory.WriteU16(Processor.SP, (ushort)(Processor.PC + 2));
                Processor.PC = Processor.Memory.ReadU16(Processor.PC);
                return 0;
            }

            public static int CALL_CC(Processor Processor, Opcode Opcode)
            {
                // The operand is read and PC moved past it first. A failed condition therefore
                // returns with PC already on the next instruction and no extra cycles.
                ushort Word = Processor.Memory.ReadU16(Processor.PC);
                Processor.PC += 2;
                switch ((Conditions)((Opcode.Value >> 3) & 0x03))
                {
                    case Conditions.NZ:
                        if (Processor.ZeroFlag)
                            return 0;
                        break;
                    case Conditions.Z:
                        if (!Processor.ZeroFlag)
                            return 0;
                        break;
                    case Conditions.NC:
                        if (Processor.CarryFlag)
                            return 0;
                        break;
                    case Conditions.C:
                        if (!Processor.CarryFlag)
                            return 0;
                        break;
                }
                Processor.SP -= 2;
                Processor.Memory.WriteU16(Processor.SP, Processor.PC);
                Processor.PC = Word;
                // A taken call costs 7 cycles on top of the entry's 10.
                return 7;
            }

            public static int RET(Processor Processor, Opcode Opcode)
            {
                // Pops the return address, then raises SP by 2.
                Processor.PC = Processor.Memory.ReadU16(Processor.SP);
                Processor.SP += 2;
                return 0;
            }

            public static int RET_CC(Processor Processor, Opcode Opcode)
            {
                // The condition comes from bits 3-4 as in CALL_CC. A failed condition costs only
                // the base 5 cycles.
                switch ((Conditions)((Opcode.Value >> 3) & 0x03))
                {
                    case Conditions.NZ:
                        if (Processor.ZeroFlag)
                            return 0;
                        break;
                    case Conditions.Z:
                        if (!Processor.ZeroFlag)
                            return 0;
                        break;
                    case Conditions.NC:
                        if (Processor.CarryFlag)
                            return 0;
                        break;
                    case Conditions.C:
                        if (!Processor.CarryFlag)
                            return 0;
                        break;
                }
                Processor.PC = Processor.Memory.ReadU16(Processor.SP);
                Processor.SP += 2;
                // A taken return adds 6 to the base 5.
                return 6;
            }

            public static int RETI(Processor Processor, Opcode Opcode)
            {
                Processor.PC = Processor.Memory.ReadU16(Processor.SP);
                Processor.SP += 2;
                // Enables dispatch at once, without EI's one-instruction delay, so Run can
                // dispatch at the end of this same pass.
                Processor.IFF |= 1;
                return 0;
            }

            public static int RST(Processor Processor, Opcode Opcode)
            {
                Processor.SP -= 2;
                // PC is already past the one-byte opcode, so that is the return address. The
                // target is the vector in bits 3-5; 0xEF jumps to 0x0028.
                Processor.Memory.WriteU16(Processor.SP, Processor.PC);
                Processor.PC = (ushort)(Opcode.Value & 0x38);
                return 0;
            }

            /// <summary>
            /// Affected
            /// </summary>
            /// <param name="Processor"></param>
            /// <param name="Opcode"></param>
            /// <returns></returns>
            public static int CCF(Processor Processor, Opcode Opcode)
            {
                // Flips C and clears N and H; Z keeps its value.
                Processor.NegativeFlag = false;
                Processor.HalfCarryFlag = false;
                Processor.CarryFlag = !Processor.CarryFlag;
                return 0;
            }

            public static int CPL(Processor Processor, Opcode Opcode)
            {
                // Inverts every bit of A; Z and C keep their values.
                Processor.A ^= 0xFF;
                Processor.NegativeFlag = true;
                Processor.HalfCarryFlag = true;
                return 0;
            }

            /// <summary>
            /// A = (Adjusted) A, increment clock cycles
            /// </summary>
            /// <param name="Processor"></param>
            /// <param name="Opcode"></param>
            /// <returns></returns>
            public static int DAA(Processor Processor, Opcode Opcode)
            {
                // After an addition 0x60 is added when C was set or A > 0x99, and 0x06 when H was
                // set or the low nibble > 9; after a subtraction 0x60 is subtracted when C was set
                // and 0x06 when H was set. C is set when 0x60 was used, H cleared, N kept.
                int Correction = 0;
                // Example after an ADD: 0x99 + 0x01 left A at 0x9A with N, H and C clear. A > 0x99
                // selects 0x60, and the low nibble 0xA > 9 adds 0x06, so A becomes 0x00 with C and
                // Z set.
                if (Processor.CarryFlag || (!Processor.NegativeFlag && Processor.A > 0x99))
                    Correction = 0x60;
                if (Processor.HalfCarryFlag || (!Processor.NegativeFlag && (Processor.A & 0x0F) > 9))
                    Correction |= 0x06;
                // The byte cast drops any carry out of the correction. C is therefore taken from
                // Correction rather than from the arithmetic.
                Processor.A = (byte)(Processor.NegativeFlag ? Processor.A - Correction : Processor.A + Correction);
                Processor.CarryFlag = Correction >= 0x60;
                Processor.HalfCarryFlag = false;
                Processor.ZeroFlag = Processor.A == 0;
                return 0;
            }

            public static int DI(Processor Processor, Opcode Opcode)
            {
                // The mask clears the enable bit 0x01 and the pending bit 0x20, and keeps the
                // halted bit 0x80.
                Processor.IFF &= 0xDE;
                return 0;
            }

            public static int EI(Processor Processor, Opcode Opcode)
            {
                // Only marks the enable as pending. Dispatch becomes possible at the end of the
                // instruction after this one.
                Processor.IFF |= 0x20;
                return 0;
            }

            /// <summary>
            /// HALT has three outcomes. With bit 0 set, or with no enabled interrupt pending in
            /// 0xFF0F &amp; 0xFFFF &amp; 0x1F, PC is rewound onto HALT and the halted bit is set,
            /// so Run re-executes HALT at 4 cycles each time. With bit 0 set a dispatch steps PC
            /// past it; with bit 0 clear the first pass that finds an interrupt pending clears the
            /// halted bit and goes on after HALT without a dispatch. With bit 0 clear, an interrupt
            /// already pending and no halt under way, the core does not halt; 0x100 is set
            /// instead, so Run fetches the following byte twice.
            /// </summary>
            public static int HALT(Processor Processor, Opcode Opcode)
            {
                if ((Processor.IFF & 1) != 0 || (Processor.Memory.ReadU8(0xFF0F) & Processor.Memory.ReadU8(0xFFFF) & 0x1F) == 0)
                {
                    Processor.PC--;
                    Processor.IFF |= 0x80;
                }
                else if ((Processor.IFF & 0x80) != 0)
                {
                    Processor.IFF &= 0xFF7F;
                }
                else
                {
                    // Run clears this again on the very next fetch, so it affects one instruction
                    // only.
                    Processor.IFF |= 0x0100;
                }
                return 0;
            }

            public static int ILLEGAL(Processor Processor, Opcode Opcode)
            {
                // The opcode byte has already been consumed, so this acts as a 4-cycle no-op.
                // Table[0xCB] is also ILLEGAL, but Run never reaches it because it treats 0xCB as
                // the prefix.
                return 0;
            }

            public static int NOP(Processor Processor, Opcode Opcode)
            {
                // Nothing to do; the whole cost comes from the table entry.
                return 0;
            }

            public static int SCF(Processor Processor, Opcode Opcode)
            {
                // Sets C and clears N and H; Z keeps its value.
                Processor.CarryFlag = true;
                Processor.HalfCarryFlag = false;
                Processor.NegativeFlag = false;
                return 0;
            }

            /// <summary>
            /// Only the opcode byte is consumed; no following byte is skipped. When KEY1 is absent
            /// it does nothing.
            /// </summary>
            public static int STOP(Processor Processor, Opcode Opcode)
            {
                // A prepared speed switch takes place here.
                if (Processor.KEY1 != null)
                    Processor.KEY1.SpeedSwitch();
                return 0;
            }

            public static int JP(Processor Processor, Opcode Opcode)
            {
                // The 16-bit target is read at PC. PC needs no stepping because it is replaced.
                Processor.PC = Processor.Memory.ReadU16(Processor.PC);
                return 0;
            }

            public static int JP_CC(Processor Processor, Opcode Opcode)
            {
                // As in CALL_CC, the operand is consumed first, so a failed test falls through to
                // the next instruction. Taken and not taken both cost the table's 10 cycles.
                ushort Word = Processor.Memory.ReadU16(Processor.PC);
                Processor.PC += 2;
                switch ((Conditions)((Opcode.Value >> 3) & 0x03))
                {
                    case Conditions.NZ:
                        if (Processor.ZeroFlag)
                            return 0;
                        break;
                    case Conditions.Z:
                        if (!Processor.ZeroFlag)
                            return 0;
                        break;
                    case Conditions.NC:
                        if (Processor.CarryFlag)
                            return 0;
                        break;
                    case Conditions.C:
                        if (!Processor.CarryFlag)
                            return 0;
                        break;
                }
                Processor.PC = Word;
                return 0;
            }

            public static int JR(Processor Processor, Opcode Opcode)
            {
                // Adds 1 to skip the operand byte, plus the signed offset; the ushort cast wraps,
                // so negative sums subtract. Example: an operand at 0x0201 holding 0xFE gives 1 -
                // 2 = -1, that is 0xFFFF. PC becomes 0x0200, the JR opcode itself.
                Processor.PC += (ushort)(1 + Processor.Memory.ReadS8(Processor.PC));
                return 0;
            }

            public static int JR_CC(Processor Processor, Opcode Opcode)
            {
                // PC is advanced past the operand first, so the offset counts from the next
                // instruction and a failed test needs no further change.
                sbyte Byte = Processor.Memory.ReadS8(Processor.PC++);
                switch ((Conditions)((Opcode.Value >> 3) & 0x03))
                {
                    case Conditions.NZ:
                        if (!Processor.ZeroFlag)
                        {
                            Processor.PC += (ushort)Byte;
                            // A taken jump adds 5 to the base 7 for 12 in all, the same as the
                            // unconditional JR.
                            return 5;
                        }
                        break;
                    case Conditions.Z:
                        if (Processor.ZeroFlag)
                        {
                            Processor.PC += (ushort)Byte;
                            return 5;
                        }
                        break;
                    case Conditions.NC:
                        if (!Processor.CarryFlag)
                        {
                            Processor.PC += (ushort)Byte;
                            return 5;
                        }
                        break;
                    case Conditions.C:
                        if (Processor.CarryFlag)
                        {
                            Processor.PC += (ushort)Byte;
                            return 5;
                        }
                        break;
                }
                return 0;
            }

            /// <summary>
            /// Affected
            /// </summary>
            /// <param name="Processor"></param>
            /// <param name="Opcode"></param>
            /// <returns></returns>
            public static int RL(Processor Processor, Opcode Opcode)
            {
                // Rotates through carry: bit 7 is saved before the shift, and the old C enters bit
                // 0. Example: 0x80 with C clear gives 0x00 with C and Z set.
                int Index = Opcode.Value & 0x07;
                byte Byte = Processor.GetRegisterValue(Index);
                int Value = Byte & 0x80;
                // C is read here, before ClearFlags clears it; with the two steps reversed, the
                // old carry would always enter as 0.
                Byte = (byte)((Byte << 1) | (Processor.CarryFlag ? 1 : 0));
                Processor.ClearFlags();
                Processor.CarryFlag = Value != 0;
                Processor.ZeroFlag = Byte == 0;
                Processor.SetRegisterValue(Index, Byte);
                return 0;
            }

            /// <summary>
            /// Affected
            /// </summary>
            /// <param name="Processor"></param>
            /// <param name="Opcode"></param>
            /// <returns></returns>
            public static int RLA(Processor Processor, Opcode Opcode)
            {
                // Unlike RL, RLA always clears Z.
                int Value = Processor.A & 0x80;
                // The old carry is read before ClearFlags, as in RL. Example: A 0x80 with C clear
                // gives 0x00 with C set and Z still clear.
                Processor.A = (byte)((Processor.A << 1) | (Processor.CarryFlag ? 1 : 0));
                Processor.ClearFlags();
                Processor.CarryFlag = Value != 0;
                return 0;
            }

            /// <summary>
            /// Affected
            /// </summary>
            /// <param name="Processor"></param>
            /// <param name="Opcode"></param>
            /// <returns></returns>
            public static int RLC(Processor Processor, Opcode Opcode)
            {
                // Plain rotate: bit 7 wraps to bit 0, and C is copied from the result. Example:
                // 0x85 gives 0x0B with C set.
                int Index = Opcode.Value & 0x07;
                byte Byte = Processor.GetRegisterValue(Index);
                Byte = (byte)((Byte << 1) | (Byte >> 7));
                Processor.ClearFlags();
                Processor.CarryFlag = (Byte & 1) != 0;
                Processor.ZeroFlag = Byte == 0;
                Processor.SetRegisterValue(Index, Byte);
                return 0;
            }

            /// <summary>
            /// Affected
            /// </summary>
            /// <param name="Processor"></param>
            /// <param name="Opcode"></param>
            /// <returns></returns>
            public static int RLCA(Processor Processor, Opcode Opcode)
            {
                // C is read back from bit 0 after the rotate, and Z is cleared.
                Processor.A = (byte)((Processor.A << 1) | (Processor.A >> 7));
                Processor.ClearFlags();
                Processor.CarryFlag = (Processor.A & 1) != 0;
                return 0;
            }

            /// <summary>
            /// Affected
            /// </summary>
            /// <param name="Processor"></param>
            /// <param name="Opcode"></param>
            /// <returns></returns>
            public static int RR(Processor Processor, Opcode Opcode)
            {
                // Bit 0 is saved before the shift, and the old C becomes bit 7. Example: 0x01 with
                // C clear gives 0x00 with C and Z set.
                int Index = Opcode.Value & 0x07;
                byte Byte = Processor.GetRegisterValue(Index);
                int Value = Byte & 0x01;
                Byte = (byte)((Byte >> 1) | (Processor.CarryFlag ? 0x80 : 0));
                Processor.ClearFlags();
                Processor.CarryFlag = Value != 0;
                Processor.ZeroFlag = Byte == 0;
                Processor.SetRegisterValue(Index, Byte);
                return 0;
            }

            /// <summary>
            /// Affected
            /// </summary>
            /// <param name="Processor"></param>
            /// <param name="Opcode"></param>
            /// <returns></returns>
            public static int RRA(Processor Processor, Opcode Opcode)
            {
                // Unlike RR, RRA always clears Z.
                int Value = Processor.A & 0x01;
                // The old carry is read before ClearFlags, as in RR. Example: A 0x01 with C set
                // gives 0x80 with C set.
                Processor.A = (byte)((Processor.A >> 1) | (Processor.CarryFlag ? 0x80 : 0));
                Processor.ClearFlags();
                Processor.CarryFlag = Value != 0;
                return 0;
            }

            /// <summary>
            /// Affected
            /// </summary>
            /// <param name="Processor"></param>
            /// <param name="Opcode"></param>
            /// <returns></returns>
            public static int RRC(Processor Processor, Opcode Opcode)
            {
                int Index = Opcode.Value & 0x07;
                byte Byte = Processor.GetRegisterValue(Index);
                // The << 7 part can exceed a byte, and the cast keeps only old bit 0 moved to bit
                // 7. Example: 0x01 gives 0x80 with C set.
                Byte = (byte)((Byte >> 1) | (Byte << 7));
                Processor.ClearFlags();
                Processor.CarryFlag = (Byte & 0x80) != 0;
                Processor.ZeroFlag = Byte == 0;
                Processor.SetRegisterValue(Index, Byte);
                return 0;
            }

            /// <summary>
            /// Affected
            /// </summary>
            /// <param name="Processor"></param>
            /// <param name="Opcode"></param>
            /// <returns></returns>
            public static int RRCA(Processor Processor, Opcode Opcode)
            {
                // C is read back from bit 7 after the rotate, and Z is cleared.
                Processor.A = (byte)((Processor.A >> 1) | (Processor.A << 7));
                Processor.ClearFlags();
                Processor.CarryFlag = (Processor.A & 0x80) != 0;
                return 0;
            }

            /// <summary>
            /// Affected
            /// </summary>
            /// <param name="Processor"></param>
            /// <param name="Opcode"></param>
            /// <returns></returns>
            public static int SLA(Processor Processor, Opcode Opcode)
            {
                int Index = Opcode.Value & 0x07;
                byte Byte = Processor.GetRegisterValue(Index);
                // C is taken from bit 7 before the shift, and bit 0 fills with 0. Example: 0x80
                // gives 0x00 with C and Z set.
                Processor.ClearFlags();
                Processor.CarryFlag = (Byte & 0x80) != 0;
                Byte <<= 1;
                Processor.ZeroFlag = Byte == 0;
                Processor.SetRegisterValue(Index, Byte);
                return 0;
            }

            /// <summary>
            /// Affected
            /// </summary>
            /// <param name="Processor"></param>
            /// <param name="Opcode"></param>
            /// <returns></returns>
            public static int SRA(Processor Processor, Opcode Opcode)
            {
                int Index = Opcode.Value & 0x07;
                byte Byte = Processor.GetRegisterValue(Index);
                Processor.ClearFlags();
                Processor.CarryFlag = (Byte & 0x01) != 0;
                // Arithmetic shift: bit 7 is kept, so 0x81 gives 0xC0, with C set from the old bit
                // 0.
                Byte = (byte)((Byte >> 1) | (Byte & 0x80));
                Processor.ZeroFlag = Byte == 0;
                Processor.SetRegisterValue(Index, Byte);
                return 0;
            }

            /// <summary>
            /// Affected
            /// </summary>
            /// <param name="Processor"></param>
            /// <param name="Opcode"></param>
            /// <returns></returns>
            public static int SRL(Processor Processor, Opcode Opcode)
            {
                int Index = Opcode.Value & 0x07;
                byte Byte = Processor.GetRegisterValue(Index);
                Processor.ClearFlags();
                Processor.CarryFlag = (Byte & 0x01) != 0;
                // Logical shift: bit 7 fills with 0, so 0x01 gives 0x00 with C and Z set.
                Byte >>= 1;
                Processor.ZeroFlag = Byte == 0;
                Processor.SetRegisterValue(Index, Byte);
                return 0;
            }

            /// <summary>
            /// Affected
            /// </summary>
            /// <param name="Processor"></param>
            /// <param name="Opcode"></param>
            /// <returns></returns>
            public static int SWAP(Processor Processor, Opcode Opcode)
            {
                int Index = Opcode.Value & 0x07;
                byte Byte = Processor.GetRegisterValue(Index);
                // Exchanges the nibbles, so 0xF0 becomes 0x0F. C, N and H all end clear, and only
                // Z can be set.
                Byte = (byte)(((Byte & 0xF0) >> 4) | ((Byte & 0x0F) << 4));
                Processor.ClearFlags();
                Processor.ZeroFlag = Byte == 0;
                Processor.SetRegisterValue(Index, Byte);
                return 0;
            }

            /// <summary>
            /// Opcode Table, please do not modify this.
            /// </summary>
            public static readonly Opcode[] Table = new Opcode[256]
            {
                new Opcode(0x00, NOP, 4, "NOP"),
                new Opcode(0x01, LD_R16_N16, 10, "LD %R, %N"),
                new Opcode(0x02, LD_mR16_A, 7, "LD (%R), A"),
                new Opcode(0x03, INC16, 6, "INC %R"),
                new Opcode(0x04, INC8, 4, "INC %r3"),
                new Opcode(0x05, DEC8, 4, "DEC %r3"),
                new Opcode(0x06, LD_R8_N8, 7, "LD %r3, %n"),
                new Opcode(0x07, RLCA, 4, "RLCA"),
                new Opcode(0x08, LD_mN16_SP, 15, "LD (%N), SP"),
                new Opcode(0x09, ADD_HL_R16, 11, "ADD HL, %R"),
                new Opcode(0x0A, LD_A_mR16, 7, "LD A, (%R)"),
                new Opcode(0x0B, DEC16, 6, "DEC %R"),
                new Opcode(0x0C, INC8, 4, "INC %r3"),
                new Opcode(0x0D, DEC8, 4, "DEC %r3"),
                new Opcode(0x0E, LD_R8_N8, 7, "LD %r3, %n"),
                new Opcode(0x0F, RRCA, 4, "RRCA"),

                new Opcode(0x10, STOP, 4, "STOP"),
                new Opcode(0x11, LD_R16_N16, 10, "LD %R, %N"),
                new Opcode(0x12, LD_mR16_A, 7, "LD (%R), A"),
                new Opcode(0x13, INC16, 6, "INC %R"),
                new Opcode(0x14, INC8, 4, "INC %r3"),
                new Opcode(0x15, DEC8, 4, "DEC %r3"),
                new Opcode(0x16, LD_R8_N8, 7, "LD %r3, %n"),
                new Opcode(0x17, RLA, 4, "RLA"),
                new Opcode(0x18, JR, 12, "JR %e"),
                new Opcode(0x19, ADD_HL_R16, 11, "ADD HL, %R"),
                new Opcode(0x1A, LD_A_mR16, 7, "LD A, (%R)"),
                new Opcode(0x1B, DEC16, 6, "DEC %R"),
                new Opcode(0x1C, INC8, 4, "INC %r3"),
                new Opcode(0x1D, DEC8, 4, "DEC %r3"),
                new Opcode(0x1E, LD_R8_N8, 7, "LD %r3, %n"),
                new Opcode(0x1F, RRA, 4, "RRA"),

                new Opcode(0x20, JR_CC, 7, "JR %C, %e"),
                new Opcode(0x21, LD_R16_N16, 10, "LD %R, %N"),
                new Opcode(0x22, LDI_mHL_A, 7, "LDI (HL), A"),
                new Opcode(0x23, INC16, 6, "INC %R"),
                new Opcode(0x24, INC8, 4, "INC %r3"),
                new Opcode(0x25, DEC8, 4, "DEC %r3"),
                new Opcode(0x26, LD_R8_N8, 7, "LD %r3, %n"),
                new Opcode(0x27, DAA, 4, "DAA"),
                new Opcode(0x28, JR_CC, 7, "JR %C, %e"),
                new Opcode(0x29, ADD_HL_R16, 11, "ADD HL, %R"),
                new Opcode(0x2A, LDI_A_mHL, 7, "LDI A, (HL)"),
                new Opcode(0x2B, DEC16, 6, "DEC %R"),
                new Opcode(0x2C, INC8, 4, "INC %r3"),
                new Opcode(0x2D, DEC8, 4, "DEC %r3"),
                new Opcode(0x2E, LD_R8_N8, 7, "LD %r3, %n"),
                new Opcode(0x2F, CPL, 4, "CPL"),

                new Opcode(0x30, JR_CC, 7, "JR %C, %e"),
                new Opcode(0x31, LD_R16_N16, 10, "LD %R, %N"),
                new Opcode(0x32, LDD_mHL_A, 7, "LDD (HL), A"),
                new Opcode(0x33, INC16, 6, "INC %R"),
                new Opcode(0x34, INC8, 11, "INC (HL)"),
                new Opcode(0x35, DEC8, 11, "DEC (HL)"),
                new Opcode(0x36, LD_mHL_N8, 10, "LD (HL), %n"),
                new Opcode(0x37, SCF, 4, "SCF"),
                new Opcode(0x38, JR_CC, 7, "JR %C, %e"),
                new Opcode(0x39, ADD_HL_R16, 11, "ADD HL, %R"),
                new Opcode(0x3A, LDD_A_mHL, 7, "LDD A, (HL)"),
                new Opcode(0x3B, DEC16, 6, "DEC %R"),
                new Opcode(0x3C, INC8, 4, "INC %r3"),
                new Opcode(0x3D, DEC8, 4, "DEC %r3"),
                new Opcode(0x3E, LD_R8_N8, 7, "LD %r3, %n"),
                new Opcode(0x3F, CCF, 4, "CCF"),

                new Opcode(0x40, LD_R8_R8, 4, "LD %r3, %r0"),
                new Opcode(0x41, LD_R8_R8, 4, "LD %r3, %r0"),
                new Opcode(0x42, LD_R8_R8, 4, "LD %r3, %r0"),
                new Opcode(0x43, LD_R8_R8, 4, "LD %r3, %r0"),
                new Opcode(0x44, LD_R8_R8, 4, "LD %r3, %r0"),
                new Opcode(0x45, LD_R8_R8, 4, "LD %r3, %r0"),
                new Opcode(0x46, LD_R8_mHL, 7, "LD %r3, (HL)"),
                new Opcode(0x47, LD_R8_R8, 4, "LD %r3, %r0"),
                new Opcode(0x48, LD_R8_R8, 4, "LD %r3, %r0"),
                new Opcode(0x49, LD_R8_R8, 4, "LD %r3, %r0"),
                new Opcode(0x4A, LD_R8_R8, 4, "LD %r3, %r0"),
                new Opcode(0x4B, LD_R8_R8, 4, "LD %r3, %r0"),
                new Opcode(0x4C, LD_R8_R8, 4, "LD %r3, %r0"),
                new Opcode(0x4D, LD_R8_R8, 4, "LD %r3, %r0"),
                new Opcode(0x4E, LD_R8_mHL, 7, "LD %r3, (HL)"),
                new Opcode(0x4F, LD_R8_R8, 4, "LD %r3, %r0"),

                new Opcode(0x50, LD_R8_R8, 4, "LD %r3, %r0"),
                new Opcode(0x51, LD_R8_R8, 4, "LD %r3, %r0"),
                new Opcode(0x52, LD_R8_R8, 4, "LD %r3, %r0"),
                new Opcode(0x53, LD_R8_R8, 4, "LD %r3, %r0"),
                new Opcode(0x54, LD_R8_R8, 4, "LD %r3, %r0"),
                new Opcode(0x55, LD_R8_R8, 4, "LD %r3, %r0"),
                new Opcode(0x56, LD_R8_mHL, 7, "LD %r3, (HL)"),
                new Opcode(0x57, LD_R8_R8, 4, "LD %r3, %r0"),
                new Opcode(0x58, LD_R8_R8, 4, "LD %r3, %r0"),
                new Opcode(0x59, LD_R8_R8, 4, "LD %r3, %r0"),
                new Opcode(0x5A, LD_R8_R8, 4, "LD %r3, %r0"),
                new Opcode(0x5B, LD_R8_R8, 4, "LD %r3, %r0"),
                new Opcode(0x5C, LD_R8_R8, 4, "LD %r3, %r0"),
                new Opcode(0x5D, LD_R8_R8, 4, "LD %r3, %r0"),
                new Opcode(0x5E, LD_R8_mHL, 7, "LD %r3, (HL)"),
                new Opcode(0x5F, LD_R8_R8, 4, "LD %r3, %r0"),

                new Opcode(0x60, LD_R8_R8, 4, "LD %r3, %r0"),
                new Opcode(0x61, LD_R8_R8, 4, "LD %r3, %r0"),
                new Opcode(0x62, LD_R8_R8, 4, "LD %r3, %r0"),
                new Opcode(0x63, LD_R8_R8, 4, "LD %r3, %r0"),
                new Opcode(0x64, LD_R8_R8, 4, "LD %r3, %r0"),
                new Opcode(0x65, LD_R8_R8, 4, "LD %r3, %r0"),
                new Opcode(0x66, LD_R8_mHL, 7, "LD %r3, (HL)"),
                new Opcode(0x67, LD_R8_R8, 4, "LD %r3, %r0"),
                new Opcode(0x68, LD_R8_R8, 4, "LD %r3, %r0"),
                new Opcode(0x69, LD_R8_R8, 4, "LD %r3, %r0"),
                new Opcode(0x6A, LD_R8_R8, 4, "LD %r3, %r0"),
                new Opcode(0x6B, LD_R8_R8, 4, "LD %r3, %r0"),
                new Opcode(0x6C, LD_R8_R8, 4, "LD %r3, %r0"),
                new Opcode(0x6D, LD_R8_R8, 4, "LD %r3, %r0"),
                new Opcode(0x6E, LD_R8_mHL, 7, "LD %r3, (HL)"),
                new Opcode(0x6F, LD_R8_R8, 4, "LD %r3, %r0"),

                new Opcode(0x70, LD_mHL_R8, 7, "LD (HL), %r0"),
                new Opcode(0x71, LD_mHL_R8, 7, "LD (HL), %r0"),
                new Opcode(0x72, LD_mHL_R8, 7, "LD (HL), %r0"),
                new Opcode(0x73, LD_mHL_R8, 7, "LD (HL), %r0"),
                new Opcode(0x74, LD_mHL_R8, 7, "LD (HL), %r0"),
                new Opcode(0x75, LD_mHL_R8, 7, "LD (HL), %r0"),
                new Opcode(0x76, HALT, 4, "HALT"),
                new Opcode(0x77, LD_mHL_R8, 7, "LD (HL), %r0"),
                new Opcode(0x78, LD_R8_R8, 4, "LD %r3, %r0"),
                new Opcode(0x79, LD_R8_R8, 4, "LD %r3, %r0"),
                new Opcode(0x7A, LD_R8_R8, 4, "LD %r3, %r0"),
                new Opcode(0x7B, LD_R8_R8, 4, "LD %r3, %r0"),
                new Opcode(0x7C, LD_R8_R8, 4, "LD %r3, %r0"),
                new Opcode(0x7D, LD_R8_R8, 4, "LD %r3, %r0"),
                new Opcode(0x7E, LD_R8_mHL, 7, "LD %r3, (HL)"),
                new Opcode(0x7F, LD_R8_R8, 4, "LD %r3, %r0"),

                new Opcode(0x80, ADD, 4, "ADD %r0"),
                new Opcode(0x81, ADD, 4, "ADD %r0"),
                new Opcode(0x82, ADD, 4, "ADD %r0"),
                new Opcode(0x83, ADD, 4, "ADD %r0"),
                new Opcode(0x84, ADD, 4, "ADD %r0"),
                new Opcode(0x85, ADD, 4, "ADD %r0"),
                new Opcode(0x86, ADD, 7, "ADD (HL)"),
                new Opcode(0x87, ADD, 4, "ADD %r0"),
                new Opcode(0x88, ADC, 4, "ADC %r0"),
                new Opcode(0x89, ADC, 4, "ADC %r0"),
                new Opcode(0x8A, ADC, 4, "ADC %r0"),
                new Opcode(0x8B, ADC, 4, "ADC %r0"),
                new Opcode(0x8C, ADC, 4, "ADC %r0"),
                new Opcode(0x8D, ADC, 4, "ADC %r0"),
                new Opcode(0x8E, ADC, 7, "ADC (HL)"),
                new Opcode(0x8F, ADC, 4, "ADC %r0"),

                new Opcode(0x90, SUB, 4, "SUB %r0"),
                new Opcode(0x91, SUB, 4, "SUB %r0"),
                new Opcode(0x92, SUB, 4, "SUB %r0"),
                new Opcode(0x93, SUB, 4, "SUB %r0"),
                new Opcode(0x94, SUB, 4, "SUB %r0"),
                new Opcode(0x95, SUB, 4, "SUB %r0"),
                new Opcode(0x96, SUB, 7, "SUB (HL)"),
                new Opcode(0x97, SUB, 4, "SUB %r0"),
                new Opcode(0x98, SBC, 4, "SBC %r0"),
                new Opcode(0x99, SBC, 4, "SBC %r0"),
                new Opcode(0x9A, SBC, 4, "SBC %r0"),
                new Opcode(0x9B, SBC, 4, "SBC %r0"),
                new Opcode(0x9C, SBC, 4, "SBC %r0"),
                new Opcode(0x9D, SBC, 4, "SBC %r0"),
                new Opcode(0x9E, SBC, 7, "SBC (HL)"),
                new Opcode(0x9F, SBC, 4, "SBC %r0"),

                new Opcode(0xA0, AND, 4, "AND %r0"),
                new Opcode(0xA1, AND, 4, "AND %r0"),
                new Opcode(0xA2, AND, 4, "AND %r0"),
                new Opcode(0xA3, AND, 4, "AND %r0"),
                new Opcode(0xA4, AND, 4, "AND %r0"),
                new Opcode(0xA5, AND, 4, "AND %r0"),
                new Opcode(0xA6, AND, 7, "AND (HL)"),
                new Opcode(0xA7, AND, 4, "AND %r0"),
                new Opcode(0xA8, XOR, 4, "XOR %r0"),
                new Opcode(0xA9, XOR, 4, "XOR %r0"),
                new Opcode(0xAA, XOR, 4, "XOR %r0"),
                new Opcode(0xAB, XOR, 4, "XOR %r0"),
                new Opcode(0xAC, XOR, 4, "XOR %r0"),
                new Opcode(0xAD, XOR, 4, "XOR %r0"),
                new Opcode(0xAE, XOR, 7, "XOR (HL)"),
                new Opcode(0xAF, XOR, 4, "XOR %r0"),

                new Opcode(0xB0, OR, 4, "OR %r0"),
                new Opcode(0xB1, OR, 4, "OR %r0"),
                new Opcode(0xB2, OR, 4, "OR %r0"),
                new Opcode(0xB3, OR, 4, "OR %r0"),
                new Opcode(0xB4, OR, 4, "OR %r0"),
                new Opcode(0xB5, OR, 4, "OR %r0"),
                new Opcode(0xB6, OR, 7, "OR (HL)"),
                new Opcode(0xB7, OR, 4, "OR %r0"),
                new Opcode(0xB8, CP, 4, "CP %r0"),
                new Opcode(0xB9, CP, 4, "CP %r0"),
                new Opcode(0xBA, CP, 4, "CP %r0"),
                new Opcode(0xBB, CP, 4, "CP %r0"),
                new Opcode(0xBC, CP, 4, "CP %r0"),
                new Opcode(0xBD, CP, 4, "CP %r0"),
                new Opcode(0xBE, CP, 7, "CP (HL)"),
                new Opcode(0xBF, CP, 4, "CP %r0"),

                new Opcode(0xC0, RET_CC, 5, "RET %C"),
                new Opcode(0xC1, POP, 10, "POP %P"),
                new Opcode(0xC2, JP_CC, 10, "JP %C, %N"),
                new Opcode(0xC3, JP, 10, "JP %N"),
                new Opcode(0xC4, CALL_CC, 10, "CALL %C, %N"),
                new Opcode(0xC5, PUSH, 11, "PUSH %P"),
                new Opcode(0xC6, ADD, 7, "ADD %n"),
                new Opcode(0xC7, RST, 11, "RST %t"),
                new Opcode(0xC8, RET_CC, 5, "RET %C"),
                new Opcode(0xC9, RET, 10, "RET"),
                new Opcode(0xCA, JP_CC, 10, "JP %C, %N"),
                new Opcode(0xCB, ILLEGAL, 4, "ILLEGAL"),
                new Opcode(0xCC, CALL_CC, 10, "CALL %C, %N"),
                new Opcode(0xCD, CALL, 17, "CALL %N"),
                new Opcode(0xCE, ADC, 7, "ADC %n"),
                new Opcode(0xCF, RST, 11, "RST %t"),

                new Opcode(0xD0, RET_CC, 5, "RET %C"),
                new Opcode(0xD1, POP, 10, "POP %P"),
                new Opcode(0xD2, JP_CC, 10, "JP %C, %N"),
                new Opcode(0xD3, ILLEGAL, 4, "ILLEGAL"),
                new Opcode(0xD4, CALL_CC, 10, "CALL %C, %N"),
                new Opcode(0xD5, PUSH, 11, "PUSH %P"),
                new Opcode(0xD6, SUB, 7, "SUB %n"),
                new Opcode(0xD7, RST, 11, "RST %t"),
                new Opcode(0xD8, RET_CC, 5, "RET %C"),
                new Opcode(0xD9, RETI, 14, "RETI"),
                new Opcode(0xDA, JP_CC, 10, "JP %C, %N"),
                new Opcode(0xDB, ILLEGAL, 4, "ILLEGAL"),
                new Opcode(0xDC, CALL_CC, 10, "CALL %C, %N"),
                new Opcode(0xDD, ILLEGAL, 4, "ILLEGAL"),
                new Opcode(0xDE, SBC, 7, "SBC %n"),
                new Opcode(0xDF, RST, 11, "RST %t"),

                new Opcode(0xE0, LD_mFFN8_A, 10, "LD (FF00h+%n), A"),
                new Opcode(0xE1, POP, 10, "POP %P"),
                new Opcode(0xE2, LD_mFFC_A, 7, "LD (FF00h+C), A"),
                new Opcode(0xE3, ILLEGAL, 4, "ILLEGAL"),
                new Opcode(0xE4, ILLEGAL, 4, "ILLEGAL"),
                new Opcode(0xE5, PUSH, 11, "PUSH %P"),
                new Opcode(0xE6, AND, 7, "AND %n"),
                new Opcode(0xE7, RST, 11, "RST %t"),
                new Opcode(0xE8, ADD_SP_N8, 11, "ADD SP, %o"),
                new Opcode(0xE9, LD_PC_HL, 6, "LD PC, HL"),
                new Opcode(0xEA, LD_mN16_A, 13, "LD (%N), A"),
                new Opcode(0xEB, ILLEGAL, 4, "ILLEGAL"),
                new Opcode(0xEC, ILLEGAL, 4, "ILLEGAL"),
                new Opcode(0xED, ILLEGAL, 4, "ILLEGAL"),
                new Opcode(0xEE, XOR, 7, "XOR %n"),
                new Opcode(0xEF, RST, 11, "RST %t"),

                new Opcode(0xF0, LD_A_mFFN8, 10, "LD A, (FF00h+%n)"),
                new Opcode(0xF1, POP, 10, "POP %P"),
                new Opcode(0xF2, LD_A_mFFC, 7, "LD A, (FF00h+C)"),
                new Opcode(0xF3, DI, 4, "DI"),
                new Opcode(0xF4, ILLEGAL, 4, "ILLEGAL"),
                new Opcode(0xF5, PUSH, 11, "PUSH %P"),
                new Opcode(0xF6, OR, 7, "OR %n"),
                new Opcode(0xF7, RST, 11, "RST %t"),
                new Opcode(0xF8, LD_HL_SPN8, 15, "LD HL, SP+%o"),
                new Opcode(0xF9, LD_SP_HL, 6, "LD SP, HL"),
                new Opcode(0xFA, LD_A_mN16, 13, "LD A, (%N)"),
                new Opcode(0xFB, EI, 4, "EI"),
                new Opcode(0xFC, ILLEGAL, 4, "ILLEGAL"),
                new Opcode(0xFD, ILLEGAL, 4, "ILLEGAL"),
                new Opcode(0xFE, CP, 7, "CP %n"),
                new Opcode(0xFF, RST, 11, "RST %t")
            };

            /// <summary>
            /// Opcode TableCB, please do not modify this.
            /// </summary>
            public static readonly Opcode[] TableCB = new Opcode[256]
            {
                new Opcode(0xCB00, RLC, 8, "RLC %r0"),
                new Opcode(0xCB01, RLC, 8, "RLC %r0"),
                new Opcode(0xCB02, RLC, 8, "RLC %r0"),
                new Opcode(0xCB03, RLC, 8, "RLC %r0"),
                new Opcode(0xCB04, RLC, 8, "RLC %r0"),
                new Opcode(0xCB05, RLC, 8, "RLC %r0"),
                new Opcode(0xCB06, RLC, 15, "RLC (HL)"),
                new Opcode(0xCB07, RLC, 8, "RLC %r0"),
                new Opcode(0xCB08, RRC, 8, "RRC %r0"),
                new Opcode(0xCB09, RRC, 8, "RRC %r0"),
                new Opcode(0xCB0A, RRC, 8, "RRC %r0"),
                new Opcode(0xCB0B, RRC, 8, "RRC %r0"),
                new Opcode(0xCB0C, RRC, 8, "RRC %r0"),
                new Opcode(0xCB0D, RRC, 8, "RRC %r0"),
                new Opcode(0xCB0E, RRC, 15, "RRC (HL)"),
                new Opcode(0xCB0F, RRC, 8, "RRC %r0"),

                new Opcode(0xCB10, RL, 8, "RL %r0"),
                new Opcode(0xCB11, RL, 8, "RL %r0"),
                new Opcode(0xCB12, RL, 8, "RL %r0"),
                new Opcode(0xCB13, RL, 8, "RL %r0"),
                new Opcode(0xCB14, RL, 8, "RL %r0"),
                new Opcode(0xCB15, RL, 8, "RL %r0"),
                new Opcode(0xCB16, RL, 15, "RL (HL)"),
                new Opcode(0xCB17, RL, 8, "RL %r0"),
                new Opcode(0xCB18, RR, 8, "RR %r0"),
                new Opcode(0xCB19, RR, 8, "RR %r0"),
                new Opcode(0xCB1A, RR, 8, "RR %r0"),
                new Opcode(0xCB1B, RR, 8, "RR %r0"),
                new Opcode(0xCB1C, RR, 8, "RR %r0"),
                new Opcode(0xCB1D, RR, 8, "RR %r0"),
                new Opcode(0xCB1E, RR, 15, "RR (HL)"),
                new Opcode(0xCB1F, RR, 8, "RR %r0"),

                new Opcode(0xCB20, SLA, 8, "SLA %r0"),
                new Opcode(0xCB21, SLA, 8, "SLA %r0"),
                new Opcode(0xCB22, SLA, 8, "SLA %r0"),
                new Opcode(0xCB23, SLA, 8, "SLA %r0"),
                new Opcode(0xCB24, SLA, 8, "SLA %r0"),
                new Opcode(0xCB25, SLA, 8, "SLA %r0"),
                new Opcode(0xCB26, SLA, 15, "SLA (HL)"),
                new Opcode(0xCB27, SLA, 8, "SLA %r0"),
                new Opcode(0xCB28, SRA, 8, "SRA %r0"),
                new Opcode(0xCB29, SRA, 8, "SRA %r0"),
                new Opcode(0xCB2A, SRA, 8, "SRA %r0"),
                new Opcode(0xCB2B, SRA, 8, "SRA %r0"),
                new Opcode(0xCB2C, SRA, 8, "SRA %r0"),
                new Opcode(0xCB2D, SRA, 8, "SRA %r0"),
                new Opcode(0xCB2E, SRA, 15, "SRA (HL)"),
                new Opcode(0xCB2F, SRA, 8, "SRA %r0"),

                new Opcode(0xCB30, SWAP, 8, "SWAP %r0"),
                new Opcode(0xCB31, SWAP, 8, "SWAP %r0"),
                new Opcode(0xCB32, SWAP, 8, "SWAP %r0"),
                new Opcode(0xCB33, SWAP, 8, "SWAP %r0"),
                new Opcode(0xCB34, SWAP, 8, "SWAP %r0"),
                new Opcode(0xCB35, SWAP, 8, "SWAP %r0"),
                new Opcode(0xCB36, SWAP, 15, "SWAP (HL)"),
                new Opcode(0xCB37, SWAP, 8, "SWAP %r0"),
                new Opcode(0xCB38, SRL, 8, "SRL %r0"),
                new Opcode(0xCB39, SRL, 8, "SRL %r0"),
                new Opcode(0xCB3A, SRL, 8, "SRL %r0"),
                new Opcode(0xCB3B, SRL, 8, "SRL %r0"),
                new Opcode(0xCB3C, SRL, 8, "SRL %r0"),
                new Opcode(0xCB3D, SRL, 8, "SRL %r0"),
                new Opcode(0xCB3E, SRL, 15, "SRL (HL)"),
                new Opcode(0xCB3F, SRL, 8, "SRL %r0"),

                new Opcode(0xCB40, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB41, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB42, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB43, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB44, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB45, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB46, BIT, 12, "BIT %b, (HL)"),
                new Opcode(0xCB47, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB48, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB49, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB4A, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB4B, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB4C, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB4D, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB4E, BIT, 12, "BIT %b, (HL)"),
                new Opcode(0xCB4F, BIT, 8, "BIT %b, %r0"),

                new Opcode(0xCB50, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB51, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB52, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB53, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB54, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB55, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB56, BIT, 12, "BIT %b, (HL)"),
                new Opcode(0xCB57, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB58, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB59, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB5A, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB5B, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB5C, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB5D, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB5E, BIT, 12, "BIT %b, (HL)"),
                new Opcode(0xCB5F, BIT, 8, "BIT %b, %r0"),

                new Opcode(0xCB60, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB61, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB62, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB63, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB64, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB65, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB66, BIT, 12, "BIT %b, (HL)"),
                new Opcode(0xCB67, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB68, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB69, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB6A, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB6B, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB6C, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB6D, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB6E, BIT, 12, "BIT %b, (HL)"),
                new Opcode(0xCB6F, BIT, 8, "BIT %b, %r0"),

                new Opcode(0xCB70, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB71, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB72, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB73, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB74, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB75, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB76, BIT, 12, "BIT %b, (HL)"),
                new Opcode(0xCB77, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB78, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB79, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB7A, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB7B, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB7C, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB7D, BIT, 8, "BIT %b, %r0"),
                new Opcode(0xCB7E, BIT, 12, "BIT %b, (HL)"),
                new Opcode(0xCB7F, BIT, 8, "BIT %b, %r0"),

                new Opcode(0xCB80, RES, 8, "RES %b, %r0"),
                new Opcode(0xCB81, RES, 8, "RES %b, %r0"),
                new Opcode(0xCB82, RES, 8, "RES %b, %r0"),
                new Opcode(0xCB83, RES, 8, "RES %b, %r0"),
                new Opcode(0xCB84, RES, 8, "RES %b, %r0"),
                new Opcode(0xCB85, RES, 8, "RES %b, %r0"),
                new Opcode(0xCB86, RES, 15, "RES %b, (HL)"),
                new Opcode(0xCB87, RES, 8, "RES %b, %r0"),
                new Opcode(0xCB88, RES, 8, "RES %b, %r0"),
                new Opcode(0xCB89, RES, 8, "RES %b, %r0"),
                new Opcode(0xCB8A, RES, 8, "RES %b, %r0"),
                new Opcode(0xCB8B, RES, 8, "RES %b, %r0"),
                new Opcode(0xCB8C, RES, 8, "RES %b, %r0"),
                new Opcode(0xCB8D, RES, 8, "RES %b, %r0"),
                new Opcode(0xCB8E, RES, 15, "RES %b, (HL)"),
                new Opcode(0xCB8F, RES, 8, "RES %b, %r0"),

                new Opcode(0xCB90, RES, 8, "RES %b, %r0"),
                new Opcode(0xCB91, RES, 8, "RES %b, %r0"),
                new Opcode(0xCB92, RES, 8, "RES %b, %r0"),
                new Opcode(0xCB93, RES, 8, "RES %b, %r0"),
                new Opcode(0xCB94, RES, 8, "RES %b, %r0"),
                new Opcode(0xCB95, RES, 8, "RES %b, %r0"),
                new Opcode(0xCB96, RES, 15, "RES %b, (HL)"),
                new Opcode(0xCB97, RES, 8, "RES %b, %r0"),
                new Opcode(0xCB98, RES, 8, "RES %b, %r0"),
                new Opcode(0xCB99, RES, 8, "RES %b, %r0"),
                new Opcode(0xCB9A, RES, 8, "RES %b, %r0"),
                new Opcode(0xCB9B, RES, 8, "RES %b, %r0"),
                new Opcode(0xCB9C, RES, 8, "RES %b, %r0"),
                new Opcode(0xCB9D, RES, 8, "RES %b, %r0"),
                new Opcode(0xCB9E, RES, 15, "RES %b, (HL)"),
                new Opcode(0xCB9F, RES, 8, "RES %b, %r0"),

                new Opcode(0xCBA0, RES, 8, "RES %b, %r0"),
                new Opcode(0xCBA1, RES, 8, "RES %b, %r0"),
                new Opcode(0xCBA2, RES, 8, "RES %b, %r0"),
                new Opcode(0xCBA3, RES, 8, "RES %b, %r0"),
                new Opcode(0xCBA4, RES, 8, "RES %b, %r0"),
                new Opcode(0xCBA5, RES, 8, "RES %b, %r0"),
                new Opcode(0xCBA6, RES, 15, "RES %b, (HL)"),
                new Opcode(0xCBA7, RES, 8, "RES %b, %r0"),
                new Opcode(0xCBA8, RES, 8, "RES %b, %r0"),
                new Opcode(0xCBA9, RES, 8, "RES %b, %r0"),
                new Opcode(0xCBAA, RES, 8, "RES %b, %r0"),
                new Opcode(0xCBAB, RES, 8, "RES %b, %r0"),
                new Opcode(0xCBAC, RES, 8, "RES %b, %r0"),
                new Opcode(0xCBAD, RES, 8, "RES %b, %r0"),
                new Opcode(0xCBAE, RES, 15, "RES %b, (HL)"),
                new Opcode(0xCBAF, RES, 8, "RES %b, %r0"),

                new Opcode(0xCBB0, RES, 8, "RES %b, %r0"),
                new Opcode(0xCBB1, RES, 8, "RES %b, %r0"),
                new Opcode(0xCBB2, RES, 8, "RES %b, %r0"),
                new Opcode(0xCBB3, RES, 8, "RES %b, %r0"),
                new Opcode(0xCBB4, RES, 8, "RES %b, %r0"),
                new Opcode(0xCBB5, RES, 8, "RES %b, %r0"),
                new Opcode(0xCBB6, RES, 15, "RES %b, (HL)"),
                new Opcode(0xCBB7, RES, 8, "RES %b, %r0"),
                new Opcode(0xCBB8, RES, 8, "RES %b, %r0"),
                new Opcode(0xCBB9, RES, 8, "RES %b, %r0"),
                new Opcode(0xCBBA, RES, 8, "RES %b, %r0"),
                new Opcode(0xCBBB, RES, 8, "RES %b, %r0"),
                new Opcode(0xCBBC, RES, 8, "RES %b, %r0"),
                new Opcode(0xCBBD, RES, 8, "RES %b, %r0"),
                new Opcode(0xCBBE, RES, 15, "RES %b, (HL)"),
                new Opcode(0xCBBF, RES, 8, "RES %b, %r0"),

                new Opcode(0xCBC0, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBC1, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBC2, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBC3, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBC4, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBC5, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBC6, SET, 15, "SET %b, (HL)"),
                new Opcode(0xCBC7, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBC8, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBC9, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBCA, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBCB, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBCC, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBCD, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBCE, SET, 15, "SET %b, (HL)"),
                new Opcode(0xCBCF, SET, 8, "SET %b, %r0"),

                new Opcode(0xCBD0, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBD1, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBD2, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBD3, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBD4, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBD5, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBD6, SET, 15, "SET %b, (HL)"),
                new Opcode(0xCBD7, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBD8, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBD9, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBDA, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBDB, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBDC, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBDD, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBDE, SET, 15, "SET %b, (HL)"),
                new Opcode(0xCBDF, SET, 8, "SET %b, %r0"),

                new Opcode(0xCBE0, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBE1, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBE2, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBE3, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBE4, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBE5, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBE6, SET, 15, "SET %b, (HL)"),
                new Opcode(0xCBE7, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBE8, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBE9, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBEA, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBEB, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBEC, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBED, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBEE, SET, 15, "SET %b, (HL)"),
                new Opcode(0xCBEF, SET, 8, "SET %b, %r0"),

                new Opcode(0xCBF0, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBF1, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBF2, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBF3, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBF4, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBF5, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBF6, SET, 15, "SET %b, (HL)"),
                new Opcode(0xCBF7, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBF8, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBF9, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBFA, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBFB, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBFC, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBFD, SET, 8, "SET %b, %r0"),
                new Opcode(0xCBFE, SET, 15, "SET %b, (HL)"),
                new Opcode(0xCBFF, SET, 8, "SET %b, %r0")
            };
        }

        #endregion

        #region Functions

        /// <summary>
        /// These are the same values as the RegisterPairArray initializers, then the KEY1 start
        /// values where KEY1 exists. Setting IFF to 0 turns off dispatch, any pending EI and the
        /// halt.
        /// </summary>
        public void Reset()
        {
            IFF = 0x00;
            PC = 0x0100;
            BC = 0x0013;
            DE = 0x00D8;
            HL = 0x014D;
            SP = 0xFFFE;
            AF = 0x01B0;
            // Zeroing Cycles discards any debt or credit left by an earlier Run.
            Cycles = 0;
            if (KEY1 != null)
            {
                // When KEY1 exists, these start values replace AF, BC, DE and HL. SP and PC keep
                // theirs.
                AF = 0x11B0;
                BC = 0x0000;
                DE = 0xFF56;
                HL = 0x000D;
            }
        }

        /// <summary>
        /// Executes whole instructions until the cycle budget is spent, and one instruction may
        /// overrun it. Example: at speed 1, TimePassed 0.001 adds 4194.304 cycles. That runs 1049
        /// NOPs, the last one starting with 2.304 left and ending at -1.696.
        /// </summary>
        public void Run(double TimePassed)
        {
            // DoubleSpeed bit needs to run at 8.388608 MHz, but the time passed is in reference to 4.194304 MHz
            Cycles += 4194304.0 * (KEY1 != null ? KEY1.Speed : 1) * TimePassed;
            // Loops while any credit remains, so an instruction can start with as little as a
            // fraction of a cycle left.
            while (Cycles > 0)
            {
                Opcode Instruction = null;
                // The opcode is fetched and PC stepped past it before any handler runs, so
                // handlers find PC on their first operand byte.
                byte Byte = Memory.ReadU8(PC++);
                // The byte just fetched still executes, but PC is moved back onto it, so the next
                // fetch reads it again. Example: HALT followed by 0x3C runs INC A twice. Masking
                // IFF with 0xFF drops the flag, so this happens once.
                if ((IFF & 0x100) != 0)
                {
                    IFF &= 0xFF;
                    PC--;
                }
                // 0xCB is a prefix, not an instruction: the next byte is fetched and indexes
                // TableCB, whose entries carry 0xCBxx values.
                if (Byte != 0xCB)
                {
                    Instruction = Opcode.Table[Byte];
                }
                else
                {
                    Byte = Memory.ReadU8(PC++);
                    Instruction = Opcode.TableCB[Byte];
                }
                // Function is called directly, not through Execute, so the extra cycles a taken
                // conditional returns are charged with the base cost. Example: a taken JR NZ costs
                // 7 + 5 = 12.
                Cycles -= Instruction.Cycles + Instruction.Function(this, Instruction);
                // When HDMA reports HaltFlag, the flag is cleared so the charge is made only once.
                // Cycles then loses 231 plus 16 times the low seven bits of HDMA[5]; HDMA[5] =
                // 0x03 costs 231 + 48 = 279.
                if (HDMA != null && HDMA.HaltFlag)
                {
                    HDMA.HaltFlag = false;
                    Cycles -= 231 + ((HDMA[5] & 0x7F) << 4);
                }
                // IF is rewritten from the console's mask after every instruction, before the
                // enable and dispatch checks below.
                IF.Value = (byte)Console.InterruptMask;
                // The pending check comes first and excludes dispatch, so the pass that turns 0x20
                // into 0x01 never dispatches.
                if ((IFF & 0x20) != 0)
                {
                    IFF &= 0xDF;
                    IFF |= 1;
                }
                else if ((IFF & 1) != 0 && Console.InterruptMask != 0 && IE.Value != 0)
                {
                    // Bits 0-4 are checked from the lowest up, and only the first bit set in both
                    // InterruptMask and IE is served per pass. Example: mask 0x05 with IE 0x04
                    // serves bit 2 and jumps to 0x50. When no bit overlaps, nothing happens and
                    // the enable stays set.
                    for (int i = 0; i < 5; i++)
                    {
                        if (((Console.InterruptMask & (1 << i)) != 0) && ((IE.Value & (1 << i)) != 0))
                        {
                            // HALT left PC on its own opcode. Stepping PC forward makes the pushed
                            // return address the instruction after HALT, and clearing 0x80 ends
                            // the halt.
                            if ((IFF & 0x80) != 0)
                            {
                                PC++;
                                IFF &= 0x7F;
                            }
                            // Dispatch turns the enable off, so a further interrupt waits for EI
                            // or RETI. The served request is cleared in both the console mask and
                            // IF.
                            IFF &= 0xFE;
                            Console.InterruptMask &= (byte)~(1 << i);
                            IF.Value &= (byte)~(1 << i);
                            // PC is pushed the same way as in CALL and RST, then set to 0x40 + 8 *
                            // i. Bits 0 to 4 therefore map to 0x40, 0x48, 0x50, 0x58 and 0x60.
                            SP -= 2;
                            Memory.WriteU16(SP, PC);
                            PC = (ushort)(0x40 + (i << 3));
                            break;
                        }
                    }
                }
            }
        }

        #endregion

        #region Timer

        #endregion

        #region Register Routing

        /// <summary>
        /// A is the high byte of AF and F the low byte, through the overlay in RegisterPair.
        /// </summary>
        private byte A
        {
            get { return RegisterPairArray[4].UpperByte; }
            set { RegisterPairArray[4].UpperByte = value; }
        }

        /// <summary>
        /// Writing AF replaces A and F together; Reset sets both this way.
        /// </summary>
        private ushort AF
        {
            get { return RegisterPairArray[4].Value; }
            set { RegisterPairArray[4].Value = value; }
        }

        private ushort BC
        {
            get { return RegisterPairArray[0].Value; }
            set { RegisterPairArray[0].Value = value; }
        }

        /// <summary>
        /// C is the low byte of BC. Only A, C and F have byte properties; the other 8-bit registers
        /// go through the indexed helpers.
        /// </summary>
        private byte C
        {
            get { return RegisterPairArray[0].LowerByte; }
            set { RegisterPairArray[0].LowerByte = value; }
        }

        private ushort DE
        {
            get { return RegisterPairArray[1].Value; }
            set { RegisterPairArray[1].Value = value; }
        }

        private byte F
        {
            get { return RegisterPairArray[4].LowerByte; }
            set { RegisterPairArray[4].LowerByte = value; }
        }

        /// <summary>
        /// Post-increment and post-decrement on this property, as in LDI and LDD, read it once and
        /// write it back once.
        /// </summary>
        private ushort HL
        {
            get { return RegisterPairArray[2].Value; }
            set { RegisterPairArray[2].Value = value; }
        }

        /// <summary>
        /// Pushes, pops, calls, returns and dispatch all move SP by 2 through this property, which
        /// wraps within 16 bits.
        /// </summary>
        private ushort SP
        {
            get { return RegisterPairArray[3].Value; }
            set { RegisterPairArray[3].Value = value; }
        }

        /// <summary>
        /// Maps the 3-bit register field. Even indexes take the upper byte and odd ones the lower
        /// byte of pair Index / 2, so 0 is B, 3 is E and 5 is L. Index 6 reads memory at HL, and 7
        /// returns A, the upper byte of pair 4 rather than pair 3.
        /// </summary>
        protected byte GetRegisterValue(int Index)
        {
            switch (Index)
            {
                case 0x06:
                    return Memory.ReadU8(HL);
                case 0x07:
                    return A;
                default:
                    if ((Index & 0x1) == 0)
                        return RegisterPairArray[Index >> 1].UpperByte;
                    return RegisterPairArray[Index >> 1].LowerByte;
            }
        }

        /// <summary>
        /// Variant for the ALU handlers. With UsePC true, field 6 means an immediate byte at PC,
        /// which is read and PC advanced. Other fields behave exactly as in the one-argument form.
        /// </summary>
        protected byte GetRegisterValue(int Index, bool UsePC)
        {
            switch (Index)
            {
                case 0x06:
                    if (UsePC)
                        return Memory.ReadU8(PC++);
                    return Memory.ReadU8(HL);
                case 0x07:
                    return A;
                default:
                    if ((Index & 0x1) == 0)
                        return RegisterPairArray[Index >> 1].UpperByte;
                    return RegisterPairArray[Index >> 1].LowerByte;
            }
        }

        /// <summary>
        /// Inverse of GetRegisterValue. Field 6 writes memory at HL, so read-modify-write handlers
        /// access that byte twice: once to read and once to write.
        /// </summary>
        protected void SetRegisterValue(int Index, byte Value)
        {
            switch (Index)
            {
                case 0x06:
                    Memory.WriteU8(HL, Value);
                    break;
                case 0x07:
                    A = Value;
                    break;
                default:
                    if ((Index & 0x1) == 0)
                        RegisterPairArray[Index >> 1].UpperByte = Value;
                    else
                        RegisterPairArray[Index >> 1].LowerByte = Value;
                    break;
            }
        }

        #endregion
    }
}
