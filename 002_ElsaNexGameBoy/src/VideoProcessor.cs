using ElsaNex.Core;
using System;
using System.Collections.Generic;

namespace ElsaNex.GameBoy
{
    public class VideoProcessor : IVideoProcessor, IReset
    {
        private enum States
        {
            HBlank = 0,
            VBlank = 1,
            OAM = 2,
            RAM = 3
        }

        private const string OptionsCategory = "VideoProcessor";

        private const string OptionFrameSkip = "FrameSkip";

        public int FPS { get { return FPS_Property; } private set { FPS_Property = value; } }

        public ISize ScreenSize { get { return new Size(160, 144); } }

        /// <summary>
        /// The mode lives in the LCDC register's mode flag, not in a field, and the enum values
        /// match flag values 0 to 3.
        /// </summary>
        private States State
        {
            get { return (States)LCDC.ModeFlag; }
            set { LCDC.ModeFlag = (int)value; }
        }

        public VideoProcessor(IConsole Console)
        {
            this.Console = Console;
            Options = Console.Interface.Options;

            if (Options != null)
            {
                // FrameSkip is read here and again on every options change.
                Options.Get(OptionsCategory, OptionFrameSkip, ref FrameSkip);
                Options.ValueChanged += OptionsChangedEvent;
            }

            IE = Console.GetRegister<Register.IE>();
            LCDC = Console.GetRegister<Register.LCDC>();
            SCR = Console.GetRegister<Register.SCR>();
            WIN = Console.GetRegister<Register.WIN>();
            HDMA = Console.GetRegister<Register.HDMA>();
            PaletteArray = Console.VideoMemory.GetPalettes();

            // Sprites are drawn in list order, so a later sprite overwrites an earlier one at the
            // same pixel.
            SpriteList.AddRange(Console.VideoMemory.GetSprites());

            NameTableArray = Console.VideoMemory.GetNameTables();
            AttributeTableArray = Console.VideoMemory.GetAttributeTables();

            MapArray = Console.VideoMemory.GetMaps();
            PatternTableArray = Console.VideoMemory.GetPatternTables();
        }

        private void DrawBackground()
        {
            if (LCDC.DisplayEnabled)
            {
                if (LCDC.BackgroundEnabled)
                {
                    // 21 tile columns (i = 0 to 160) are drawn, so a tile pushed right by the fine
                    // scroll still fills the last columns. Example: SCR.X = 13, ScanLine 0 and i =
                    // 0 give map column 1 drawn at X = -5. + binds tighter than &, so the column
                    // sum wraps at 32.
                    for (int i = 0; i <= 160; i += 8)
                    {
                        int Index = (i >> 3) + (SCR.X >> 3) & 31;
                        Index += ((LCDC.ScanLine + SCR.Y >> 3) & 31) * MapArray[LCDC.Map].Size.Width;
                        MapArray[LCDC.Map].DrawTile(Index, i - (SCR.X & 7), LCDC.ScanLine, (LCDC.ScanLine + SCR.Y & 7), PatternTableArray, IndexArray, ColorArray);
                    }
                }

                // The window is drawn after the background, so it overwrites it from column WIN.X
                // on. Its map row counts from WIN.Y and its map column from 0, without scrolling.
                if (LCDC.WindowEnabled && LCDC.ScanLine >= WIN.Y)
                {
                    for (int i = WIN.X, j = 0; i <= 160; i += 8, j++)
                    {
                        int Index = j & 31;
                        Index += ((LCDC.ScanLine - WIN.Y >> 3) & 31) * MapArray[LCDC.Window].Size.Width;
                        MapArray[LCDC.Window].DrawTile(Index, i, LCDC.ScanLine, (LCDC.ScanLine - WIN.Y & 7), PatternTableArray, IndexArray, ColorArray);
                    }
                }
            }
            else
            {
                // With the display off, the line is filled with background palette entry 0, and
                // IndexArray is left as it was.
                for (int i = 0; i < 160; i++)
                {
                    ColorArray[LCDC.ScanLine << 8 | i] = PaletteArray[0].ColorArray[0];
                }
            }
        }

        private void DrawSprites()
        {
            if (LCDC.DisplayEnabled && LCDC.SpritesEnabled)
            {
                for (int i = 0; i < SpriteList.Count; i++)
                {
                    // Draws a sprite only if this line falls in rows Y to Y + SpriteHeight - 1 and
                    // part of the sprite can fall in columns 0 to 159.
                    if (LCDC.ScanLine >= SpriteList[i].Y && LCDC.ScanLine < SpriteList[i].Y + LCDC.SpriteHeight && SpriteList[i].X > -8 && SpriteList[i].X < 160)
                    {
                        SpriteList[i].Draw(LCDC.ScanLine, IndexArray, ColorArray);
                    }
                }
            }
        }
        
        private void OptionsChangedEvent(object Sender, EventArgs Arguments)
        {
            Options.Get(OptionsCategory, OptionFrameSkip, ref FrameSkip);
        }

        public void Reset()
        {
            for (int i = 0; i < ColorArray.Length; i++)
            {
                ColorArray[i] = 0;
            }

            State = States.HBlank;
            Time = 0;
        }

        public double Run(double TimePassed)
        {
            Time += TimePassed;
            FrameTime += TimePassed;

            if (Time >= StateTimingArray[LCDC.ModeFlag])
            {
                // At most one mode change happens per call, and the leftover time carries into the
                // next mode. When a change happens, the method returns the finished mode's full
                // duration instead of the TimePassed it was given.
                Time -= StateTimingArray[LCDC.ModeFlag];
                TimePassed = StateTimingArray[LCDC.ModeFlag];

                switch (State)
                {
                    case States.HBlank:
                        State = States.OAM;
                        break;

                    case States.VBlank:
                        LCDC.ScanLine++;

                        if (LCDC.ScanLine == 0)
                        {
                            State = States.HBlank;
                        }

                        break;

                    case States.OAM:
                        State = States.RAM;
                        break;

                    case States.RAM:
                        if (Frame >= FrameSkip)
                        {
                            DrawBackground();
                            DrawSprites();
                        }

                        LCDC.ScanLine++;

                        if (LCDC.ScanLine >= 144)
                        {
                            // CurrentFPS counts every completed frame, whether it was drawn or
                            // skipped.
                            CurrentFPS++;
                            State = States.VBlank;

                            if (Frame >= FrameSkip)
                            {
                                Frame = 0;
                                Console.Interface.Present(ColorArray);
                            }
                            else
                            {
                                Frame++;
                            }
                        }
                        else
                        {
                            State = States.HBlank;
                        }

                        // Runs one HDMA transfer after each visible line's RAM mode, when that
                        // register exists and is enabled.
                        if (HDMA != null && HDMA.Enabled)
                        {
                            HDMA.Transfer();
                        }

                        break;
                }
            }

            // Each time FrameTime reaches 1, the frames completed in that span become FPS, and any
            // time beyond 1 is kept.
            if (FrameTime >= 1)
            {
                FrameTime--;
                FPS = CurrentFPS;
                CurrentFPS = 0;
            }

            return TimePassed;
        }
        
        private readonly IConsole Console;

        private readonly List<ISprite> SpriteList = new List<ISprite>();
        private readonly IAttributeTable[] AttributeTableArray;

        /// <summary>
        /// Static buffer of 65536 entries in 256 rows of 256, shared by every instance; the screen
        /// uses columns 0 to 159 of rows 0 to 143.
        /// </summary>
        private static readonly uint[] ColorArray = new uint[65536];

        private int CurrentFPS = 0;

        private int FPS_Property = 0;

        private int Frame = 0;

        private int FrameSkip = 0;

        private double FrameTime = 0;

        private readonly Register.IE IE;

        /// <summary>
        /// Raw 2-bit background and window pixels for each buffer position, used by sprite
        /// priority.
        /// </summary>
        private static readonly int[] IndexArray = new int[65536];

        private readonly IOptions Options;

        private readonly Register.HDMA HDMA;

        private readonly Register.LCDC LCDC;

        private readonly IMap[] MapArray;

        private readonly INameTable[] NameTableArray;

        private readonly IPalette[] PaletteArray;

        private readonly IPatternTable[] PatternTableArray;

        private readonly Register.SCR SCR;

        /// <summary>
        /// Mode durations indexed by the mode flag, in the order HBlank, VBlank, OAM, RAM. One
        /// visible line costs OAM + RAM + HBlank = 0.0001087.
        /// </summary>
        private static readonly double[] StateTimingArray = new double[] { 4.802e-05, 0.000114, 1.931e-05, 4.137e-05 };

        private double Time = 0;

        private readonly Register.WIN WIN;
    }
}
