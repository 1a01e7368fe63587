/*
 * Maps video-memory addresses onto pattern, name and attribute tables, and hands these, with
 * palettes and sprites, to the renderer. ReadU8 and WriteU8 pick a 1 KB block from bits 10 to 13
 * of the address and pass the full address on to that block's table. Bytes in the two overlapping
 * pattern-table ranges are written into both tables, so either table reads the same data. Each map
 * pairs a name table with an attribute table, and DrawTile chooses one of four pattern tables
 * before Tile.Draw writes one 8-pixel row into index and color buffers that hold 256 entries per
 * scanline.
 */
using ElsaNex.Core;
using System;
using System.Collections.Generic;

namespace ElsaNex.GameBoy
{
    public class VideoMemory : IVideoMemory, ISerializable
    {
        /// <summary>
        /// A 32 by 32 grid of attribute bytes, one for each map cell.
        /// </summary>
        private class AttributeTable : Bank, IAttributeTable
        {
            public int Address { get; private set; }

            public ISize Size { get { return SizeProperty; } }

            private static readonly Size SizeProperty = new Size(32, 32);

            public AttributeTable(IVideoMemory VideoMemory, int Address)
                : base(32 * 32) // 1 KB
            {
                this.VideoMemory = VideoMemory;
                this.Address = Address;

                // Entry i decodes byte value i, so a stored attribute byte can index this shared
                // static array directly without creating an object on each lookup.
                for (int i = 0; i < TileAttributesArray.Length; i++)
                {
                    TileAttributesArray[i] = new TileAttributes((byte)i);
                }
            }

            public ITileAttributes GetTileAttributes(int Index) 
            {
                // The cell index wraps with & 1023 into the 1024 entries, e.g. 1025 reads cell 1,
                // and the byte found there selects its decoder.
                return TileAttributesArray[this[Index & 1023]];
            }

            private readonly IVideoMemory VideoMemory;

            private static readonly TileAttributes[] TileAttributesArray = new TileAttributes[256];
        }

        /// <summary>
        /// Joins a tile number from the name table with the attribute byte for the same cell, so a
        /// background or window cell is drawn from both.
        /// </summary>
        private class Map : IMap
        {
            public ISize Size { get { return SizeProperty; } }

            private static readonly Size SizeProperty = new Size(32, 32);

            public Map(IConsole Console, INameTable NameTable, IAttributeTable AttributeTable)
            {
                LCDC = Console.GetRegister<Register.LCDC>();
                this.NameTable = NameTable;
                this.AttributeTable = AttributeTable;
            }

            public void DrawTile(int Index, int X, int ScanLine, int Offset, IPatternTable[] PatternTableArray, int[] IndexArray, uint[] ColorArray)
            {
                ITileAttributes TileAttributes = AttributeTable.GetTileAttributes(Index);
                // Bank << 1 adds 0 or 2 to the table number from LCDC.PatternTable.
                // PatternTableArray holds the 8000 and 8800 tables at 0 and 1 and the A000 and
                // A800 tables at 2 and 3, so bank 1 selects the matching table in the A000 area.
                IPatternTable PatternTable = PatternTableArray[LCDC.PatternTable + (TileAttributes.Bank << 1)];
                // The name table gives the raw tile number, and GetTile applies the table's own
                // index mapping before the tile draws one row.
                PatternTable.GetTile(NameTable.GetTileIndex(Index)).Draw(X, ScanLine, Offset, TileAttributes, IndexArray, ColorArray);
            }

            private readonly IAttributeTable AttributeTable;

            private readonly Register.LCDC LCDC;

            private readonly INameTable NameTable;
        }

        /// <summary>
        /// Holds 1024 tile numbers for a 32 by 32 map. GetTileIndex wraps the cell index with &amp;
        /// 1023, so 1030 reads cell 6.
        /// </summary>
        private class NameTable : Bank, INameTable
        {
            public int Address { get; private set; }

            public ISize Size { get { return SizeProperty; } }

            private static readonly Size SizeProperty = new Size(32, 32);

            public NameTable(IVideoMemory VideoMemory, int Address)
                : base(32 * 32) // 1 KB
            {
                this.VideoMemory = VideoMemory;
                this.Address = Address;
            }

            public int GetTileIndex(int Index)
            {
                return this[Index & 1023];
            }

            private readonly IVideoMemory VideoMemory;
        }

        /// <summary>
        /// A 4 KB table of 256 tiles of 16 bytes each; tile i starts at Address + i * 16.
        /// </summary>
        private class PatternTable : Bank, IPatternTable
        {
            public int Address { get; private set; }

            public int Tiles { get { return 256; } }

            public PatternTable(IVideoMemory VideoMemory, int Address)
                : base(4096)    // 4 KB
            {
                this.Address = Address;

                // 8800 (34816) and A800 (43008) contain every bit of 34816, while 8000 and A000
                // lack bit 11, so only the two upper tables get Mask 128. GetTile then flips bit 7
                // of the requested number: in the 8800 table, number 0 maps to tile 128 at 9000
                // and number 128 maps to tile 0 at 8800.
                if ((Address & 34816) == 34816)
                {
                    Mask = 128;
                }

                for (int i = 0; i < TileArray.Length; i++)
                {
                    TileArray[i] = new Tile(VideoMemory, this, Address + i * 16);
                }
            }

            public ITile GetTile(int Index)
            {
                // % Tiles folds larger numbers back into 0 to 255, e.g. 300 with Mask 0 gives tile
                // 44.
                return TileArray[(Index ^ Mask) % Tiles];
            }

            private readonly int Mask;
            private readonly ITile[] TileArray = new ITile[256];
        }

        /// <summary>
        /// One four-byte sprite entry: byte 0 is Y plus 16, byte 1 is X plus 8, byte 2 is the tile
        /// number and byte 3 holds the flags. Bit 3 of the flags is the tile bank, bit 4 the
        /// palette bank, bits 5 and 6 the flips and bit 7 the priority.
        /// </summary>
        private class Sprite : ISprite, IComparer<Sprite>
        {
            public int Address { get; private set; }

            public bool FlippedHorizontally { get { return (DataArray[3] & 32) != 0; } }

            public bool FlippedVertically { get { return (DataArray[3] & 64) != 0; } }

            public int Height { get { return LCDC.SpriteHeight; } }

            public int PaletteBank { get { return (DataArray[3] >> 4) & 1; } }

            /// <summary>
            /// A palette of at most four entries holds only one color set, so 0 is returned;
            /// otherwise bits 0 to 2 choose a set of four entries.
            /// </summary>
            public int PaletteIndex { get { return PaletteArray[0].Entries <= 4 ? 0 : DataArray[3] & 7; } }

            /// <summary>
            /// Sprites taller than 8 clear bit 0, so rows 0 to 7 come from the even tile and rows 8
            /// to 15 run into the next tile 16 bytes later; e.g. number 5 becomes 4.
            /// </summary>
            public int PatternNumber { get { return Height > 8 ? DataArray[2] & 254 : DataArray[2]; } }

            public int Priority { get { return DataArray[3] >> 7; } }

            public int TileBank { get { return (DataArray[3] >> 3) & 1; } }

            /// <summary>
            /// The stored byte is X plus 8, so byte 8 puts the sprite at column 0 and byte 0 puts
            /// it entirely left of the screen.
            /// </summary>
            public int X { get { return DataArray[1] - 8; } }

            public int Y { get { return DataArray[0] - 16; } }

            public int Width { get { return 8; } }

            public Sprite(IConsole Console, IVideoMemory VideoMemory, int Address)
            {
                this.VideoMemory = VideoMemory;
                this.Address = Address;

                // Palette bank 0 uses palette 1. Palette bank 1 uses palette 2 when it exists and
                // otherwise falls back to palette 1. GetPalette returns null past the end of the
                // array, which is what happens in the two-palette layout chosen when a BNK
                // register exists.
                PaletteArray[0] = VideoMemory.GetPalette(1);
                PaletteArray[1] = VideoMemory.GetPalette(2) ?? PaletteArray[0];
                LCDC = Console.GetRegister<Register.LCDC>();
            }

            /// <summary>
            /// Orders sprites by descending X. When X is equal it orders them by descending
            /// Address.
            /// </summary>
            public int Compare(Sprite FirstSprite, Sprite SecondSprite)
            {
                if (FirstSprite.X == SecondSprite.X)
                {
                    return FirstSprite.Address >= SecondSprite.Address ? -1 : 1;
                }

                return FirstSprite.X >= SecondSprite.X ? -1 : 1;
            }

            /// <summary>
            /// Draws the sprite's row for ScanLine into the shared buffers. VideoProcessor checks
            /// that ScanLine lies within the sprite's rows before it calls this.
            /// </summary>
            public void Draw(int ScanLine, int[] IndexArray, uint[] ColorArray)
            {
                int Bank;
                int Index = 0;
                int Offset = 0;
                int SpriteY = ScanLine - Y;
                int SpritePriority = Priority;
                int SpritePaletteIndex = PaletteIndex << 2;
                // 32768 is 8000, and TileBank adds 8192 to reach A000; each tile is 16 bytes and
                // each row 2 bytes, with the low byte first. Example: bank 0, tile 4, row 3 reads
                // 32768 + 64 + 6 = 32838. With a vertical flip, row 3 of an 8-high sprite becomes
                // row 4.
                ushort Pattern = VideoMemory.ReadU16(32768 + (TileBank << 13) + (PatternNumber << 4) + (FlippedVertically ? ((Height - 1 - SpriteY) << 1) : (SpriteY << 1)));
                IPalette Palette = PaletteArray[PaletteBank];

                for (int i = 0; i < 8; i++)
                {
                    // Bit i of the low byte supplies pixel bit 0, and bit i + 8 supplies pixel bit
                    // 1. Bit 0 of each byte is the rightmost pixel, so i counts from the right
                    // unless the sprite is flipped horizontally. Pixel value 0 is transparent and
                    // is skipped.
                    Offset = ((Pattern >> i) & 1) | ((Pattern >> i + 7) & 2);

                    if (Offset != 0)
                    {
                        // The palette set times 4 picks the color entry, e.g. set 2 with pixel 3
                        // gives entry 11.
                        Offset |= SpritePaletteIndex;

                        Index = FlippedHorizontally ? X + i : X + (7 - i);
                        Bank = ScanLine << 8;

                        // Negative columns, from sprites that stick out past the left edge, are
                        // rejected before the scanline is added to form Index | ScanLine << 8.
                        if (Index >= 0 && Index < ColorArray.Length)
                        {
                            Index |= Bank;

                            // With the priority bit set, the sprite pixel shows only where the
                            // background or window left raw pixel value 0 in IndexArray on this
                            // line. Otherwise the sprite overwrites the pixel.
                            if (SpritePriority != 0)
                            {
                                if (IndexArray[Index] == 0)
                                {
                                    ColorArray[Index] = Palette.ColorArray[Offset];
                                }
                            }
                            else
                            {
                                ColorArray[Index] = Palette.ColorArray[Offset];
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Index &amp; 3 wraps any index into the four data bytes.
            /// </summary>
            public byte this[int Index]
            {
                get { return DataArray[Index & 3]; }
                set { DataArray[Index & 3] = value; }
            }

            private byte[] DataArray = new byte[4];

            private readonly Register.LCDC LCDC;

            private readonly IPalette[] PaletteArray = new IPalette[2];

            private readonly IVideoMemory VideoMemory;
        }

        /// <summary>
        /// One 8 by 8 tile of 16 bytes, two bytes per row, drawn with palette 0.
        /// </summary>
        private class Tile : ITile
        {
            public int Address { get; private set; }

            public int Height { get { return 8; } }

            public int Width { get { return 8; } }

            /// <summary>
            /// Precomputes, for every 16-bit row pattern (low byte | high byte &lt;&lt; 8), its
            /// eight 2-bit pixel values from left to right. Pixel 7 - j takes bit j of the low byte
            /// as bit 0 and bit j of the high byte as bit 1. Example: low 0x01 with high 0x80 gives
            /// a leftmost pixel of 2 and a rightmost pixel of 1.
            /// </summary>
            static Tile()
            {
                DataArray = new byte[65536][];

                for (int i = 0; i < DataArray.Length; i++)
                {
                    DataArray[i] = new byte[8];

                    for (int j = 0; j < 8; j++)
                    {
                        DataArray[i][7 - j] = (byte)((i >> j & 1) | (i >> j + 7 & 2));
                    }
                }
            }

            public Tile(IVideoMemory VideoMemory, IPatternTable PatternTable, int Address)
            {
                this.VideoMemory = VideoMemory;
                this.PatternTable = PatternTable;
                Palette = VideoMemory.GetPalette(0);
                this.Address = Address;
            }

            public void Draw(int X, int ScanLine, int Offset, ITileAttributes TileAttributes, int[] IndexArray, uint[] ColorArray)
            {
                int Index = 0;
                // Offset is the row inside the tile (0 to 7), and each row is two bytes. A
                // vertical flip reads row 7 - Offset instead. The table is indexed by absolute
                // address, the same way ReadU8 passes it.
                int IndexInternal = Address + (TileAttributes.FlippedVertically ? (7 - Offset) << 1 : Offset << 1);
                int Pattern = PatternTable[IndexInternal] | PatternTable[IndexInternal + 1] << 8;
                int PaletteIndex = TileAttributes.PaletteIndex << 2;

                // A tile that starts left of the screen skips its first -X pixels and begins at
                // column 0; e.g. X = -5 draws pixels 5 to 7 into columns 0 to 2.
                if (X < 0)
                {
                    Index = -X;
                    X = 0;
                }

                // Both buffers use 256 entries per scanline, so the index is ScanLine * 256 +
                // column.
                X |= ScanLine << 8;

                if (TileAttributes.FlippedHorizontally)
                {
                    while (Index < 8)
                    {
                        // IndexArray keeps the raw 2-bit pixel before the palette is applied, and
                        // sprite priority later tests it against 0. The color entry is the pixel |
                        // palette set * 4.
                        IndexArray[X] = DataArray[Pattern][7 - Index];
                        ColorArray[X] = Palette.ColorArray[IndexArray[X] | PaletteIndex];
                        Index++;
                        X++;
                    }
                }
                else
                {
                    while (Index < 8)
                    {
                        IndexArray[X] = DataArray[Pattern][Index];
                        ColorArray[X] = Palette.ColorArray[IndexArray[X] | PaletteIndex];
                        Index++;
                        X++;
                    }
                }
            }

            private readonly IPatternTable PatternTable;

            private readonly IPalette Palette;

            private readonly IVideoMemory VideoMemory;

            private static readonly byte[][] DataArray;
        }

        /// <summary>
        /// Decodes one attribute byte: bits 0 to 2 give the palette set, bit 3 the pattern bank,
        /// bit 5 the horizontal flip, bit 6 the vertical flip and bit 7 the priority.
        /// </summary>
        private class TileAttributes : ITileAttributes
        {
            public int Bank { get { return (Value & 8) >> 3; } }

            public bool FlippedHorizontally { get { return (Value & 32) != 0; } }

            public bool FlippedVertically { get { return (Value & 64) != 0; } }

            public int PaletteIndex { get { return Value & 7; } }

            public int Priority { get { return Value >> 7; } }

            public TileAttributes(byte Value)
            {
                this.Value = Value;
            }

            private byte Value;
        }

        public IAttributeTable[] GetAttributeTables() 
        {
            return AttributeTableArray;
        }

        public IMap[] GetMaps()
        {
            return MapArray;
        }

        public INameTable[] GetNameTables()
        {
            return NameTableArray;
        }

        /// <summary>
        /// Returns null for any index outside the palette array; Sprite relies on this to fall back
        /// to palette 1.
        /// </summary>
        public IPalette GetPalette(int Index)
        {
            return Index >= 0 && Index < PaletteArray.Length ? PaletteArray[Index] : null;
        }

        public IPalette[] GetPalettes()
        {
            return PaletteArray;
        }

        public IPatternTable GetPatternTable(int Index)
        {
            return Index >= 0 && Index < PatternTableArray.Length ? PatternTableArray[Index] : null;
        }

        public IPatternTable[] GetPatternTables()
        {
            return PatternTableArray;
        }

        /// <summary>
        /// Returns a new array of references to the first 40 of the 64 sprites. Callers work on the
        /// live sprite objects but cannot replace entries in SpriteArray.
        /// </summary>
        public ISprite[] GetSprites()
        {
            ISprite[] Sprites = new ISprite[40];
            Array.Copy(SpriteArray, Sprites, Sprites.Length);
            return Sprites;
        }

        public byte ReadU8(int Address)
        {
            // Masking with 15360 keeps bits 10 to 13 and drops the higher bits, so 8000 and 0000
            // both fall in block 0. Example: 9800 & 15360 = 6144, which is name table 0, and B800
            // gives 14336, which is attribute table 0.
            switch (Address & 15360)
            {
                case 0:     // Pattern Tables
                case 1024:
                // Blocks 2048 and 3072 (8800 to 8FFF) also lie in pattern table 1, but writes keep
                // both tables equal, so reading table 0 is enough.
                case 2048:
                case 3072:
                    return PatternTableArray[0][Address];
                case 4096:
                case 5120:
                    return PatternTableArray[1][Address];

                case 6144:  // Name Tables
                    return NameTableArray[0][Address];
                case 7168:
                    return NameTableArray[1][Address];

                case 8192:  // Pattern Tables
                case 9216:
                case 10240:
                case 11264:
                    return PatternTableArray[2][Address];
                case 12288:
                case 13312:
                    return PatternTableArray[3][Address];

                case 14336: // Attribute Tables
                    return AttributeTableArray[0][Address];
                case 15360:
                    return AttributeTableArray[1][Address];
            }

            return 0;
        }

        public ushort ReadU16(int Address)
        {
            // Little-endian: the byte at Address is the low byte.
            return (ushort)(ReadU8(Address) | ReadU8(Address + 1) << 8);
        }

        public void WriteU8(int Address, byte Value)
        {
            switch (Address & 15360)
            {
                case 0:     // Pattern Tables
                case 1024:
                    PatternTableArray[0][Address] = Value;
                    break;
                case 2048:
                case 3072:
                    // 8800 to 8FFF belongs to both the 8000 and the 8800 pattern tables, so the
                    // byte is stored in each to keep both copies of the tile data identical.
                    PatternTableArray[0][Address] = PatternTableArray[1][Address] = Value;
                    break;
                case 4096:
                case 5120:
                    PatternTableArray[1][Address] = Value;
                    break;

                case 6144:  // Name Tables
                    NameTableArray[0][Address] = Value;
                    break;
                case 7168:
                    NameTableArray[1][Address] = Value;
                    break;

                case 8192:  // Pattern Tables
                case 9216:
                    PatternTableArray[2][Address] = Value;
                    break;
                case 10240:
                case 11264:
                    // The same overlap applies to A800 to AFFF, which is shared by pattern tables
                    // 2 and 3.
                    PatternTableArray[2][Address] = PatternTableArray[3][Address] = Value;
                    break;
                case 12288:
                case 13312:
                    PatternTableArray[3][Address] = Value;
                    break;

                case 14336: // Attribute Tables
                    AttributeTableArray[0][Address] = Value;
                    break;
                case 15360:
                    AttributeTableArray[1][Address] = Value;
                    break;
            }
        }

        public void WriteU16(int Address, ushort Value)
        {
            // Writes the low byte at Address and the high byte at Address + 1, matching ReadU16.
            WriteU8(Address, (byte)Value);
            WriteU8(Address + 1, (byte)(Value >> 8));
        }

        public VideoMemory(IConsole Console)
        {
            BNK = Console.GetRegister<Register.BNK>();

            // A BNK register selects the two-palette layout (BCP, OCP); without it, three palettes
            // (BGP, OBP0, OBP1) are used.
            if (BNK != null)
            {
                PaletteArray = new IPalette[2];
                PaletteArray[0] = Console.GetRegister<Register.BCP>();
                PaletteArray[1] = Console.GetRegister<Register.OCP>();
            }
            else
            {
                PaletteArray = new IPalette[3];
                PaletteArray[0] = Console.GetRegister<Register.BGP>();
                PaletteArray[1] = Console.GetRegister<Register.OBP0>();
                PaletteArray[2] = Console.GetRegister<Register.OBP1>();
            }

            // The palettes must be in place before the tables and sprites below are built, because
            // the Tile and Sprite constructors read them.
            NameTableArray[0] = new NameTable(this, 38912);     // 9800
            NameTableArray[1] = new NameTable(this, 39936);     // 9C00
            AttributeTableArray[0] = new AttributeTable(this, 47104);     // B800
            AttributeTableArray[1] = new AttributeTable(this, 48128);     // BC00
            PatternTableArray[0] = new PatternTable(this, 32768);   // 8000 - 8FFF
            PatternTableArray[1] = new PatternTable(this, 34816);   // 8800 - 97FF
            PatternTableArray[2] = new PatternTable(this, 40960);   // A000 - AFFF
            PatternTableArray[3] = new PatternTable(this, 43008);   // A800 - B7FF
            MapArray[0] = new Map(Console, NameTableArray[0], AttributeTableArray[0]);
            MapArray[1] = new Map(Console, NameTableArray[1], AttributeTableArray[1]);

            for (int i = 0; i < SpriteArray.Length; i++)
            {
                // Sprite addresses are 65024 | i, which is 65024 + i for i below 64; Compare uses
                // them to break ties.
                SpriteArray[i] = new Sprite(Console, this, 65024 | i);
            }
        }

        private readonly AttributeTable[] AttributeTableArray = new AttributeTable[2];
        private readonly Register.BNK BNK;
        private readonly Map[] MapArray = new Map[2];
        private readonly NameTable[] NameTableArray = new NameTable[2];

        private readonly IPalette[] PaletteArray;
        private readonly PatternTable[] PatternTableArray = new PatternTable[4];

        /// <summary>
        /// 64 sprites are built, but GetSprites exposes only the first 40.
        /// </summary>
        private readonly Sprite[] SpriteArray = new Sprite[64];
    }
}
