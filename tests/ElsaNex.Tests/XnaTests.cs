/*
 * Exercises parts of the XNA front end that need no window: Options storing and reading values by
 * section and key, Timer summing elapsed game time per item, and InputDevice mapping controller
 * controls to keyboard keys. The binding test starts a host from an empty byte array and puts back
 * the binding it changes.
 */
using System;
using ElsaNex.Core;
using ElsaNex.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace ElsaNex.Tests
{
    /// <summary>
    /// The XNA program's parts that run without its window: options, timer and key bindings.
    /// </summary>
    public class XnaTests
    {
        /// <summary>
        /// Gives Options an enum value to store and read back.
        /// </summary>
        private enum Mode
        {
            Normal,
            Fast
        }

        [Fact]
        public void OptionsGetAndSetRules()
        {
            Options Options = new Options();
            int Changes = 0;
            Options.ValueChanged += (Sender, Arguments) => Changes++;

            int FrameSkip = 5;
            Options.Get("VideoProcessor", "FrameSkip", ref FrameSkip);
            // The Get replaces the 5 passed in with 0.
            Assert.Equal(0, FrameSkip);

            Options.Set("Video", "Scale", "2.5");
            Options.Set("Video", "Count", "3000000000");
            Options.Set("Video", "Mode", Mode.Fast);
            Options.Set("Video", "Other", new object());
            Options.Set("root", "Name", "refused");
            Options.Set("", "Name", "refused");
            Options.Set("Video", "", "no name");
            // Only the first four sets raise ValueChanged; the "root" section, an empty section
            // and an empty key raise nothing.
            Assert.Equal(4, Changes);

            double Scale = 0;
            int Count = 7;
            Mode Value = Mode.Normal;
            string Text = "unchanged";
            Options.Get("Video", "Scale", ref Scale);
            Options.Get("Video", "Count", ref Count);
            Options.Get("Video", "Mode", ref Value);
            Options.Get("Video", "Other", ref Text);
            Options.Get("root", "Name", ref Text);
            Options.Get("Video", "", ref Text);
            // "3000000000" is beyond int range, so Count keeps 7; the "Other" key and the refused
            // keys leave Text untouched.
            Assert.Equal(new object[] { 2.5, 7, Mode.Fast, "unchanged" }, new object[] { Scale, Count, Value, Text });
        }

        [Fact]
        public void TimerCountsIntervalsFromGameTime()
        {
            Timer Timer = new Timer();
            object Item = new object();
            Assert.Equal(0, Timer.GetInterval(Item));

            Timer.Update(new GameTime(TimeSpan.FromSeconds(1.25), TimeSpan.FromSeconds(1.25)));
            Timer.Update(new GameTime(TimeSpan.FromSeconds(1.75), TimeSpan.FromSeconds(0.5)));
            // Item was first queried at time 0, so elapsed times of 1.25 and 0.5 seconds add up to
            // 1.75.
            Assert.Equal(1.75, Timer.GetInterval(Item), 6);
            Timer.Update(new GameTime(TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(0.25)));
            Timer.Reset(Item);
            // Resetting the item zeroes its interval although total time is now 2 seconds.
            Assert.Equal(0, Timer.GetInterval(Item));

            Timer.Reset();
            Assert.Equal(0, Timer.TimePassed);
        }

        [Fact]
        public void InputDeviceGetsAndSetsBindings()
        {
            IController Controller = Host.Start(new byte[0]).Console.ControllerArray[0];
            InputDevice InputDevice = new InputDevice(Controller);
            IControl Start = Controller.ControlArray[3];

            Assert.Equal((int)Keys.Enter, InputDevice.GetValue(Start));
            InputDevice.SetValue(Start, (int)Keys.Space);
            Assert.Equal((int)Keys.Space, InputDevice.GetValue(Start));
            // Sets the Start control back to Enter, its binding before the test.
            InputDevice.SetValue(Start, (int)Keys.Enter);
        }
    }
}
