/*
 * Runs the emulator core inside an XNA game window. LoadContent builds the core, passing this
 * object as its IInterface, loads a cartridge file into it and binds keyboard input to its first
 * controller. Each Update polls the keyboard, advances the shared timer by the elapsed game time
 * and then steps the core. Present uploads a finished frame of 32-bit colors into a texture that
 * Draw paints at the window's top-left corner. Frames presented are counted and shown in the title
 * once per second.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ElsaNex.Core;

namespace ElsaNex.XNA
{
    public class Application : Game, IInterface
    {
        public IOptions Options
        {
            get
            {
                return OptionsProperty;
            }
        }

        public ITimer Timer
        {
            get
            {
                return TimerProperty;
            }
        }

        private IConsole Console = null;
        /// <summary>
        /// Frames presented since the title was last refreshed; Present increments it and Update
        /// resets it.
        /// </summary>
        private Int32 FPS = 0;
        private GraphicsDeviceManager GraphicsManager = null;
        private InputDevice InputDevice = null;
        /// <summary>
        /// Seconds component of total game time last seen by Update, used to detect when a new
        /// second starts.
        /// </summary>
        private Int32 LastSecond = 0;

        private IOptions OptionsProperty = new ElsaNex.XNA.Options();
        private SpriteBatch SpriteBatch = null;
        private Texture2D Texture = null;
        private Timer TimerProperty = new ElsaNex.XNA.Timer();

        /// <summary>
        /// The GraphicsDeviceManager must exist before Run starts, so XNA can create the device
        /// ahead of Initialize.
        /// </summary>
        private Application()
        {
            GraphicsManager = new GraphicsDeviceManager(this);

        }

        protected override void Draw(GameTime GameTime)
        {
            SpriteBatch.Begin(SpriteBlendMode.None);
            // The texture is 256x256 but the back buffer is 160x144, so only its top-left 160x144
            // region is visible.
            SpriteBatch.Draw(Texture, Vector2.Zero, Color.White);
            SpriteBatch.End();

            base.Draw(GameTime);
        }

        public void Error(Object Sender, String Message)
        {
        }

        protected override void Initialize()
        {
            Window.AllowUserResizing = false;
            base.Initialize();

            GraphicsManager.PreferredBackBufferHeight = 144;
            GraphicsManager.PreferredBackBufferWidth = 160;
            GraphicsManager.PreferMultiSampling = false;
            // With vsync off and IsFixedTimeStep false, Update runs as often as possible and the
            // timer uses real elapsed time.
            GraphicsManager.SynchronizeWithVerticalRetrace = false;
            GraphicsManager.ApplyChanges();

            IsFixedTimeStep = false;
        }

        protected override void LoadContent()
        {
            SpriteBatch = new SpriteBatch(GraphicsDevice);
            // Single-level color texture of 256x256 = 65,536 texels that Present overwrites each
            // frame.
            Texture = new Texture2D(GraphicsDevice, 256, 256, 1, TextureUsage.Linear, SurfaceFormat.Color);

            Console = new ElsaNex.GameBoy.Console(this);
            Console.Load(new ElsaNex.XNA.InputStream("Minesweeper (PD).gb"));
            // Must follow creation of the core, because the controller array comes from it.
            InputDevice = new ElsaNex.XNA.InputDevice(Console.ControllerArray[0]);
        }

        public void Present(UInt32[] ColorArray)
        {
            // XNA refuses SetData on a texture still bound to the device, so slot 0 is cleared
            // first.
            GraphicsDevice.Textures[0] = null;
            Texture.SetData<UInt32>(ColorArray, 0, ColorArray.Length, SetDataOptions.Discard);
            FPS++;
        }

        protected override void Update(GameTime GameTime)
        {
            // Seconds runs from 0 to 59, so any change marks a new second; going from 4 to 5 shows
            // the frames counted during second 4.
            if (GameTime.TotalGameTime.Seconds != LastSecond)
            {
                LastSecond = GameTime.TotalGameTime.Seconds;
                Window.Title = String.Format("{0} FPS", FPS);
                FPS = 0;
            }

            // Input is read first so the core steps with current keys, and the timer advances
            // before the core reads intervals.
            InputDevice.Update();
            TimerProperty.Update(GameTime);
            Console.Update();
            base.Update(GameTime);
        }

        [STAThread]
        private static void Main(String[] ArgumentArray)
        {
            using (var Application = new ElsaNex.XNA.Application())
            {
                Application.Run();
            }
        }
    }
}
