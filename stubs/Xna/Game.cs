// Stand-in for Microsoft XNA Framework 3.1, which cannot run here: only the members that
// ElsaNex.XNA calls, written from those callers, on Windows Forms.
using System;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Keys = Microsoft.Xna.Framework.Input.Keys;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Run opens the window, calls Initialize, then loops Update and Draw with the real elapsed
    /// and total time until the window is closed.
    /// </summary>
    public class Game : IDisposable
    {
        public GraphicsDevice GraphicsDevice { get; private set; }

        public bool IsFixedTimeStep { get; set; }

        public GameWindow Window { get; private set; }

        public Game()
        {
            Form.KeyPreview = true;
            Form.KeyDown += (Sender, Arguments) => Keyboard.HeldKeys.Add((Keys)Arguments.KeyCode);
            Form.KeyUp += (Sender, Arguments) => Keyboard.HeldKeys.Remove((Keys)Arguments.KeyCode);
            Form.FormClosed += (Sender, Arguments) => Closed = true;
            GraphicsDevice = new GraphicsDevice(Form);
            Window = new GameWindow(Form);
        }

        public void Dispose()
        {
            Form.Dispose();
        }

        protected virtual void Draw(GameTime GameTime)
        {
        }

        protected virtual void Initialize()
        {
            LoadContent();
        }

        protected virtual void LoadContent()
        {
        }

        public void Run()
        {
            Form.Show();
            Initialize();
            Stopwatch Clock = Stopwatch.StartNew();
            TimeSpan LastTime = TimeSpan.Zero;

            while (true)
            {
                System.Windows.Forms.Application.DoEvents();

                if (Closed)
                {
                    break;
                }

                TimeSpan Time = Clock.Elapsed;
                GameTime GameTime = new GameTime(Time, Time - LastTime);
                LastTime = Time;
                Update(GameTime);
                Draw(GameTime);
            }
        }

        protected virtual void Update(GameTime GameTime)
        {
        }

        private bool Closed = false;

        internal readonly Form Form = new Form();
    }
}
