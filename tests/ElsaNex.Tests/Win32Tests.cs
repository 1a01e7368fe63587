/*
 * Tests the Win32 program's settings file, key bindings, controller dialog and timer without
 * opening its main window. Each settings test writes a temporary file, builds a ConfigFile from it
 * and reads typed values with Get, which leaves the ref argument as it was when the key is missing
 * or its text does not convert. The binding test drives a controller from a console started
 * through Host. The timer test measures real sleeps, so its ranges leave room for scheduling
 * delays.
 */
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ElsaNex.Core;
using ElsaNex.Win32;
using Xunit;
using Timer = ElsaNex.Win32.Timer;

namespace ElsaNex.Tests
{
    /// <summary>
    /// The Win32 program's parts that run without its window: settings, key bindings and timer.
    /// </summary>
    public class Win32Tests
    {
        [Fact]
        public void ConfigFileReadsSectionsKeysAndValues()
        {
            string Path = System.IO.Path.GetTempFileName();
            // Exercises parsing: a key before any header lands in "root", leading whitespace
            // before a key or header is ignored, and text around the first '=' is kept as written.
            File.WriteAllLines(Path, new[] { "top=1", "[Video]", "  FrameSkip=2", "a = b", "x=y=z", "=skipped", "Count=abc", "Scale=1", "[Keys]", "Jump=space", "\t[Video]", "Scale=2.5" });
            ConfigFile ConfigFile = new ConfigFile(Path);
            File.Delete(Path);

            string Text = "unchanged";
            ConfigFile.Get("root", "top", ref Text);
            Assert.Equal("1", Text);
            // The key keeps its trailing space and the value its leading one, so "a " matches and
            // plain "a" does not.
            ConfigFile.Get("Video", "a ", ref Text);
            Assert.Equal(" b", Text);
            // Only the first '=' splits, so the value keeps its own "=".
            ConfigFile.Get("Video", "x", ref Text);
            Assert.Equal("y=z", Text);
            ConfigFile.Get("Video", "a", ref Text);
            ConfigFile.Get("Video", "", ref Text);
            // Neither "a" nor the empty key matched, so Text keeps "y=z" from the previous read.
            Assert.Equal("y=z", Text);

            int Number = 7;
            ConfigFile.Get("Video", "FrameSkip", ref Number);
            Assert.Equal(2, Number);
            // "abc" does not parse as an int, so Number stays 2.
            ConfigFile.Get("Video", "Count", ref Number);
            Assert.Equal(2, Number);

            // A repeated header adds to the section it names, and a repeated key keeps its last
            // value.
            double Scale = 0;
            // "Scale=1" comes first, and the second [Video] block later gives "Scale=2.5".
            ConfigFile.Get("Video", "Scale", ref Scale);
            Assert.Equal(2.5, Scale);

            // Enums match ignoring case; other types are left as they are.
            Keys Key = Keys.None;
            ConfigFile.Get("Keys", "Jump", ref Key);
            Assert.Equal(Keys.Space, Key);
            ConfigFile.Get("Keys", "Missing", ref Key);
            Assert.Equal(Keys.Space, Key);
            object Other = "unchanged";
            ConfigFile.Get("root", "top", ref Other);
            Assert.Equal("unchanged", Other);

            Assert.False(ConfigFile.Empty);
            // The file was deleted after the first read, so a fresh ConfigFile finds nothing.
            Assert.True(new ConfigFile(Path).Empty);
        }

        [Fact]
        public void ConfigFileSavesEachSetAndReadsItBack()
        {
            string Path = System.IO.Path.GetTempFileName();
            // Deleting the temporary file makes the constructor start from no file; with true, Set
            // saves to the path.
            File.Delete(Path);
            ConfigFile ConfigFile = new ConfigFile(Path, true);
            int Changes = 0;
            ConfigFile.ValueChanged += (Sender, Arguments) => Changes++;

            ConfigFile.Set("VideoProcessor", "FrameSkip", "3");
            ConfigFile.Set("root", "Version", 2);
            ConfigFile.Set("Player 1", "Start", Keys.Enter);
            ConfigFile.Set("Player 1", "Other", new object());
            ConfigFile.Set("", "Name", "refused");
            ConfigFile.Set("Empty", "", "no name");
            ConfigFile.Set("VideoProcessor", "FrameSkip", 4);
            // Seven calls raise only five changes, so two of them are refused.
            Assert.Equal(5, Changes);

            ConfigFile ReadBack = new ConfigFile(Path);
            int FrameSkip = 0, Version = 0;
            Keys Start = Keys.None;
            string Text = "unchanged";
            ReadBack.Get("VideoProcessor", "FrameSkip", ref FrameSkip);
            ReadBack.Get("root", "Version", ref Version);
            ReadBack.Get("Player 1", "Start", ref Start);
            ReadBack.Get("Player 1", "Other", ref Text);
            ReadBack.Get("", "Name", ref Text);
            // FrameSkip reads 4, so the second Set replaced "3", and the Text reads found nothing
            // to put in it.
            Assert.Equal(new object[] { 4, 2, Keys.Enter, "unchanged" }, new object[] { FrameSkip, Version, Start, Text });

            // A file that is there but cannot be read is not overwritten.
            File.WriteAllLines(Path, new[] { "[Player 1]", "Start=Enter" });
            // FileShare.None makes the constructor's read fail while the stream is open.
            using (new FileStream(Path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                ConfigFile = new ConfigFile(Path, true);
            }
            ConfigFile.Set("VideoProcessor", "FrameSkip", 1);
            Assert.Equal(new[] { "[Player 1]", "Start=Enter" }, File.ReadAllLines(Path));
            File.Delete(Path);
        }

        [Fact]
        public void InputDeviceWritesBindingsAndPressesTheBoundButton()
        {
            string Path = System.IO.Path.GetTempFileName();
            File.WriteAllLines(Path, new[] { "[Player 1]", "Button A=Z" });
            ConfigFile ConfigFile = new ConfigFile(Path, true);
            // Index 0 is the control that the "Button A" line binds and index 3 the one that
            // "Start" binds, as the asserts below show.
            IController Controller = Host.Start(new byte[0]).Console.ControllerArray[0];
            InputDevice InputDevice = new InputDevice(Controller, ConfigFile);
            IControl ButtonA = Controller.ControlArray[0], Start = Controller.ControlArray[3];

            Assert.Equal(Keys.Z, InputDevice[ButtonA]);
            Assert.Equal(Keys.None, InputDevice[Start]);
            // Setting a key's state presses or releases the control it is bound to, as 1 or 0.
            InputDevice[Keys.Z] = true;
            Assert.Equal(1, Controller[ButtonA]);
            InputDevice[Keys.Z] = false;
            Assert.Equal(0, Controller[ButtonA]);

            // A new binding is written to the file straight away.
            InputDevice[Start] = Keys.Enter;
            InputDevice[Keys.Enter] = true;
            Assert.Equal(1, Controller[Start]);
            Assert.Contains("Start=Enter", File.ReadAllLines(Path));

            // A console with two controllers gets a tab for each in the setup dialog.
            typeof(ElsaNex.GameBoy.Console).GetProperty("ControllerArray").SetValue(Controller.Console, new[] { Controller, Host.Start(new byte[0]).Console.ControllerArray[0] });
            // The console's ControllerArray now holds two controllers, replaced through
            // reflection.
            using (ControllerDialog ControllerDialog = new ControllerDialog(Controller.Console, InputDevice, ConfigFile))
            {
                Assert.Equal(2, ControllerDialog.Controls.OfType<TabControl>().Single().TabPages.Count);
            }
            File.Delete(Path);
        }

        [Fact]
        public void TimerCountsIntervalsAndNothingWhilePaused()
        {
            Timer Timer = new Timer();
            object Item = new object();
            // The first call starts Item's interval; later calls return the seconds since the
            // previous call.
            Timer.GetInterval(Item);
            Thread.Sleep(100);
            Assert.InRange(Timer.GetInterval(Item), 0.09, 0.5);

            Timer.Pause();
            Thread.Sleep(100);
            // Time spent paused is not counted.
            Assert.Equal(0, Timer.GetInterval(Item));
            Timer.Resume();
            Thread.Sleep(100);
            // Only the 100 ms since Resume count; the upper bound of 0.19 s would be broken if the
            // paused sleep were added.
            Assert.InRange(Timer.GetInterval(Item), 0.09, 0.19);

            Thread.Sleep(100);
            Timer.Reset(Item);
            Assert.InRange(Timer.GetInterval(Item), 0, 0.05);
            // Three unpaused sleeps give about 0.3 s; the upper bound leaves slack for late
            // wake-ups.
            Assert.InRange(Timer.TimePassed, 0.29, 0.6);
        }
    }
}
