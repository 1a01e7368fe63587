using System.Linq;
using Xunit;

namespace ElsaNex.Tests
{
    /// <summary>
    /// Instructions and registers against the Game Boy's results, through Console, with ROMs that
    /// the tests write.
    /// </summary>
    public class ProcessorTests
    {
        /// <summary>
        /// PUSH AF; POP BC; LD A,C; LDH (81),A; LD A,B; LDH (80),A: A to FF80, F to FF81.
        /// </summary>
        private static readonly byte[] StoreAF = { 0xF5, 0xC1, 0x79, 0xE0, 0x81, 0x78, 0xE0, 0x80 };

        [Theory]
        [InlineData(new byte[] { 0x01, 0xFF, 0x12, 0xC5, 0xF1 }, 0x12, 0xF0)]                // LD BC,12FF; PUSH BC; POP AF
        [InlineData(new byte[] { 0x31, 0xFF, 0xC0, 0xE8, 0x01 }, 0x01, 0x30)]                // LD SP,C0FF; ADD SP,+1
        [InlineData(new byte[] { 0x31, 0x01, 0xC0, 0xF8, 0xFF, 0x7D }, 0x00, 0x30)]          // LD SP,C001; LD HL,SP-1; LD A,L
        [InlineData(new byte[] { 0x37, 0x3F }, 0x01, 0x80)]                                  // SCF; CCF
        [InlineData(new byte[] { 0x3E, 0x80, 0x07 }, 0x01, 0x10)]                            // LD A,80; RLCA
        [InlineData(new byte[] { 0x3E, 0x01, 0x0F }, 0x80, 0x10)]                            // LD A,01; RRCA
        [InlineData(new byte[] { 0x3E, 0x80, 0x17 }, 0x01, 0x10)]                            // LD A,80; RLA
        [InlineData(new byte[] { 0x3E, 0x01, 0x1F }, 0x80, 0x10)]                            // LD A,01; RRA
        [InlineData(new byte[] { 0x3E, 0x0B, 0xD6, 0x01, 0x27 }, 0x0A, 0x40)]                // LD A,0B; SUB 1; DAA
        [InlineData(new byte[] { 0x3E, 0x10, 0xD6, 0x01, 0x27 }, 0x09, 0x40)]                // LD A,10; SUB 1; DAA
        [InlineData(new byte[] { 0x3E, 0x15, 0xC6, 0x27, 0x27 }, 0x42, 0x00)]                // LD A,15; ADD 27; DAA
        [InlineData(new byte[] { 0x3E, 0x90, 0xC6, 0x90, 0x27 }, 0x80, 0x10)]                // LD A,90; ADD 90; DAA
        public void InstructionGivesTheGameBoysResultAndFlags(byte[] Code, int A, int F)
        {
            // Starts with AF = 01B0: Z, H and C set.
            Host Host = Host.Start(Code.Concat(StoreAF).ToArray());

            Assert.Equal(A, Host[0xFF80]);
            Assert.Equal(F, Host[0xFF81]);
        }

        [Fact]
        public void HaltWithInterruptsDisabledWaitsAndGoesOnWithoutDispatch()
        {
            // DI; LD A,E1; LDH (FF),A; XOR A; LDH (0F),A; HALT; LD A,11; LDH (80),A; LDH A,(44);
            // LDH (82),A. At 0040: LD A,22; LDH (81),A; RETI.
            Host Host = Host.Start(new byte[] { 0xF3, 0x3E, 0xE1, 0xE0, 0xFF, 0xAF, 0xE0, 0x0F, 0x76, 0x3E, 0x11, 0xE0, 0x80, 0xF0, 0x44, 0xE0, 0x82 }, (0x40, new byte[] { 0x3E, 0x22, 0xE0, 0x81, 0xD9 }));
            Host.Run(1 / 30.0);

            Assert.Equal(0x11, Host[0xFF80]);
            Assert.Equal(0x00, Host[0xFF81]);
            Assert.Equal(144, Host[0xFF82]);
        }

        [Fact]
        public void ColourRomStartsAtNormalSpeedSwitchesOnStopAndResetsToItsStartValues()
        {
            // PUSH AF; POP BC; LD A,B; LDH (80),A; LDH A,(4D); LDH (81),A; LD A,1; LDH (4D),A;
            // STOP; LDH A,(4D); LDH (82),A
            Host Host = Host.Start(new byte[] { 0xF5, 0xC1, 0x78, 0xE0, 0x80, 0xF0, 0x4D, 0xE0, 0x81, 0x3E, 0x01, 0xE0, 0x4D, 0x10, 0x00, 0xF0, 0x4D, 0xE0, 0x82 }, (0x143, new byte[] { 0x80 }));
            Assert.Equal(0x11, Host[0xFF80]);
            Assert.Equal(0x00, Host[0xFF81]);
            Assert.Equal(0x80, Host[0xFF82]);

            Host.Console.Memory.WriteU8(0xFF80, 0);
            Host.Console.Reset();
            Host.Run(1 / 60.0);
            Assert.Equal(0x11, Host[0xFF80]);
        }

        [Fact]
        public void TimerCountsFromItsWritesAndDividerBetweenReads()
        {
            // loop: LDH A,(80); OR A; JR Z,loop; LD A,04; LDH (07),A; LDH A,(05); LDH (81),A;
            // LD A,10; LDH (05),A; LDH A,(05); LDH (82),A; loop: LDH A,(04); LDH (83),A; JR loop
            Host Host = Host.Start(new byte[] { 0xF0, 0x80, 0xB7, 0x28, 0xFB, 0x3E, 0x04, 0xE0, 0x07, 0xF0, 0x05, 0xE0, 0x81, 0x3E, 0x10, 0xE0, 0x05, 0xF0, 0x05, 0xE0, 0x82, 0xF0, 0x04, 0xE0, 0x83, 0x18, 0xFA });
            Host.Run(0.5);
            Host.Console.Memory.WriteU8(0xFF80, 1);
            Host.Run(1 / 60.0);

            // Enabled through TAC it counts from then on, and a write to TIMA sets the count.
            Assert.Equal(0x00, Host[0xFF81]);
            Assert.Equal(0x10, Host[0xFF82]);
            Assert.Equal(0, Host.Console.InterruptMask & 4);

            // Read all the time, the divider still counts 16384 a second: 273 a frame.
            int First = Host[0xFF83];
            Host.Run(1 / 60.0);
            int Second = Host[0xFF83];
            Host.Run(1 / 60.0);
            Assert.InRange((Second - First) & 0xFF, 16, 18);
            Assert.InRange((Host[0xFF83] - Second) & 0xFF, 16, 18);
        }
    }
}
