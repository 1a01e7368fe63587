using System.Linq;
using ElsaNex.Core;
using ElsaNex.GameBoy;
using Xunit;

namespace ElsaNex.Tests
{
    /// <summary>
    /// The emulator's jobs through Console, with ROMs that the tests write.
    /// </summary>
    public class ConsoleTests
    {
        /// <summary>
        /// LD A,E4; LDH (47),A; LD HL,TileAddress; LD B,16; LD A,FF; loop: LDI (HL),A; DEC B;
        /// JR NZ,loop: tile 1 black.
        /// </summary>
        private static byte[] BlackTile(int TileAddress)
        {
            return new byte[] { 0x3E, 0xE4, 0xE0, 0x47, 0x21, (byte)TileAddress, (byte)(TileAddress >> 8), 0x06, 0x10, 0x3E, 0xFF, 0x22, 0x05, 0x20, 0xFC };
        }

        [Theory]
        [InlineData(0x91, 0x8010)]
        [InlineData(0x81, 0x9010)]
        public void TilesAndMapReachTheFrame(int LCDC, int TileAddress)
        {
            // LD A,1; LD (9800),A; LD A,LCDC; LDH (40),A
            Host Host = Host.Start(BlackTile(TileAddress).Concat(new byte[] { 0x3E, 0x01, 0xEA, 0x00, 0x98, 0x3E, (byte)LCDC, 0xE0, 0x40 }).ToArray());
            Host.Run(1 / 30.0);

            Assert.Equal(0x000000u, Host.Pixel(0, 0));
            Assert.Equal(0x000000u, Host.Pixel(7, 7));
            Assert.Equal(0xFFFFFFu, Host.Pixel(8, 0));
            Assert.Equal(0xFFFFFFu, Host.Pixel(0, 8));
        }

        [Fact]
        public void ButtonIsReadThroughP1AndRaisesTheJoypadInterrupt()
        {
            // LD A,10; LDH (FF),A; LDH (00),A; EI; loop: LDH A,(00); LDH (80),A; JR loop. At 0060:
            // LD A,42; LDH (81),A; RETI.
            Host Host = Host.Start(new byte[] { 0x3E, 0x10, 0xE0, 0xFF, 0xE0, 0x00, 0xFB, 0xF0, 0x00, 0xE0, 0x80, 0x18, 0xFA }, (0x60, new byte[] { 0x3E, 0x42, 0xE0, 0x81, 0xD9 }));
            Assert.Equal(0x1F, Host[0xFF80]);
            Assert.Equal(0x00, Host[0xFF81]);

            IController Controller = Host.Console.ControllerArray[0];
            Controller[Controller.ControlArray[0]] = 1;
            Host.Run(1 / 60.0);

            Assert.Equal(0x1E, Host[0xFF80]);
            Assert.Equal(0x42, Host[0xFF81]);
        }

        [Fact]
        public void VideoBlankAndTimerInterruptsReachTheirVectors()
        {
            // LD A,05; LDH (FF),A; LDH (07),A; EI. At 0040 and 0050: LDH A,(n); INC A; LDH (n),A;
            // RETI.
            Host Host = Host.Start(new byte[] { 0x3E, 0x05, 0xE0, 0xFF, 0xE0, 0x07, 0xFB }, (0x40, new byte[] { 0xF0, 0x82, 0x3C, 0xE0, 0x82, 0xD9 }), (0x50, new byte[] { 0xF0, 0x83, 0x3C, 0xE0, 0x83, 0xD9 }));
            Host.Run(0.1);

            Assert.InRange(Host[0xFF82], 6, 8);
            Assert.NotEqual(0, Host[0xFF83]);
        }

        [Fact]
        public void DmaFillsObjectMemoryAndTheSpriteIsDrawn()
        {
            // OBP0 E4; at C100 the sprite Y 24, X 16, tile 1, attributes 0; LD A,C1; LDH (46),A;
            // LCDC 93.
            Host Host = Host.Start(BlackTile(0x8010).Concat(new byte[] { 0x3E, 0xE4, 0xE0, 0x48, 0x21, 0x00, 0xC1, 0x3E, 0x18, 0x22, 0x3E, 0x10, 0x22, 0x3E, 0x01, 0x22, 0xAF, 0x22, 0x3E, 0xC1, 0xE0, 0x46, 0x3E, 0x93, 0xE0, 0x40 }).ToArray());
            Host.Run(1 / 30.0);

            Assert.Equal(new byte[] { 24, 16, 1, 0 }, Enumerable.Range(0xFE00, 4).Select(Address => Host[Address]));
            Assert.Equal(0x000000u, Host.Pixel(8, 8));
            Assert.Equal(0x000000u, Host.Pixel(15, 15));
            Assert.Equal(0xFFFFFFu, Host.Pixel(7, 8));
            Assert.Equal(0xFFFFFFu, Host.Pixel(16, 8));
        }

        [Fact]
        public void WriteTo2000SwitchesTheRomBank()
        {
            // LD A,(4000); LDH (80),A; LD A,2; LD (2000),A; LD A,(4000); LDH (81),A; XOR A;
            // LD (2000),A; LD A,(4000); LDH (82),A; loop.
            Host Host = new Host();
            Host.Load(Host.Rom(0x10000, (0x4000, new byte[] { 0x11 }), (0x8000, new byte[] { 0x22 }), (0xC000, new byte[] { 0x33 }), (0x100, new byte[] { 0xFA, 0x00, 0x40, 0xE0, 0x80, 0x3E, 0x02, 0xEA, 0x00, 0x20, 0xFA, 0x00, 0x40, 0xE0, 0x81, 0xAF, 0xEA, 0x00, 0x20, 0xFA, 0x00, 0x40, 0xE0, 0x82, 0x18, 0xFE })));
            Host.Run(1 / 60.0);

            Assert.Equal(new byte[] { 0x11, 0x22, 0x11 }, new[] { Host[0xFF80], Host[0xFF81], Host[0xFF82] });
        }

        [Fact]
        public void ColourRomPaletteReachesTheFrame()
        {
            // LD A,80; LDH (68),A; LD A,1F; LDH (69),A; XOR A; LDH (69),A: colour 0 is 0x001F.
            Host Host = Host.Start(new byte[] { 0x3E, 0x80, 0xE0, 0x68, 0x3E, 0x1F, 0xE0, 0x69, 0xAF, 0xE0, 0x69 }, (0x143, new byte[] { 0x80 }));
            Host.Run(1 / 30.0);

            Assert.Equal(0xF80000u, Host.Pixel(0, 0));
            Assert.Equal(0xF80000u, Host.Pixel(159, 143));
        }

        [Fact]
        public void FrameSkipIsReadFromTheOptionsAndOnChange()
        {
            Host Host = new Host();
            Host.Options.Set("VideoProcessor", "FrameSkip", 2);
            Host.Load(Host.Rom(0x8000, (0x100, new byte[] { 0x18, 0xFE })));
            Host.Run(1);
            Assert.InRange(Host.Frames, 18, 22);

            Host.Frames = 0;
            Host.Options.Set("VideoProcessor", "FrameSkip", 0);
            Host.Run(1);
            Assert.InRange(Host.Frames, 58, 62);
        }

        [Fact]
        public void FramesPerSecondIsAboutSixty()
        {
            Host Host = Host.Start(new byte[0]);
            Host.Run(2);

            Assert.InRange(Host.Console.VideoProcessor.FPS, 58, 61);
        }

        [Fact]
        public void ResetRestartsTheRom()
        {
            // LD HL,C000; INC (HL)
            Host Host = Host.Start(new byte[] { 0x21, 0x00, 0xC0, 0x34 });
            Assert.Equal(1, Host[0xC000]);

            Host.Console.Reset();
            Host.Run(1 / 60.0);

            Assert.Equal(2, Host[0xC000]);
        }

        [Fact]
        public void MemoryMapBanksAndMirrors()
        {
            Host Colour = Host.Start(new byte[0], (0x143, new byte[] { 0x80 }));
            IMemory Memory = Colour.Console.Memory;
            Memory.WriteU8(0xC000, 0x11);
            Memory.WriteU8(0xFF70, 2);
            Memory.WriteU8(0xD000, 0x22);
            Memory.WriteU8(0xFF70, 0);
            Memory.WriteU8(0xD000, 0x33);
            Memory.WriteU8(0x4000, 1);
            Memory.WriteU8(0xA000, 0x44);
            Memory.WriteU8(0x4000, 0);
            Memory.WriteU8(0xFF4F, 1);
            Memory.WriteU8(0x9800, 0x55);
            Memory.WriteU8(0xFF4F, 0);
            Memory.WriteU8(0xFF01, 0x66);

            // Work bank 0 written through FF70 reads as bank 1; E000 and F000 echo C000 and D000.
            Assert.Equal(0x11, Memory.ReadU8(0xE000));
            Assert.Equal(0x33, Memory.ReadU8(0xF000));
            Memory.WriteU8(0xFF70, 2);
            Assert.Equal(0x22, Memory.ReadU8(0xD000));
            Assert.Equal(0x00, Memory.ReadU8(0xA000));
            Memory.WriteU8(0x4000, 1);
            Assert.Equal(0x44, Memory.ReadU8(0xA000));
            Assert.Equal(0x00, Memory.ReadU8(0x9800));
            Assert.Equal(0x55, Colour.Console.VideoMemory.ReadU8(0xB800));
            Assert.Equal(0x66, Memory.ReadU8(0xFF01));

            // A monochrome ROM has no BNK: FF4F is a plain register and video memory stays bank 0.
            Host Monochrome = Host.Start(new byte[0]);
            Assert.Null(Monochrome.Console.GetRegister<Register.BNK>());
            Monochrome.Console.Memory.WriteU8(0xFF4F, 1);
            Monochrome.Console.Memory.WriteU8(0x9800, 0x55);
            Assert.Equal(0x55, Monochrome.Console.VideoMemory.ReadU8(0x9800));
            Assert.Equal(1, Monochrome.Console.Memory.ReadU8(0xFF4F));
        }
    }
}
