/*
 * A fixed-size dialog with one tab page per controller of the console and an OK button that closes
 * it. Bindings are saved as each key is pressed, so OK does no further work.
 */
using System; 
using System.Drawing; 
using System.Windows.Forms; 
using ElsaNex.Core; 

namespace ElsaNex.Win32 
{ 
	public sealed class ControllerDialog : Form 
	{ 
		private readonly Button OK_Button = new Button(); 
		private readonly TabControl TabControl = new TabControl(); 
		
		public ControllerDialog(IConsole Console, InputDevice InputDevice, ConfigFile ConfigFile) 
		{ 
			Text = "Control Setup"; ClientSize = new Size(420, 340); 
			FormBorderStyle = FormBorderStyle.FixedDialog; 
			MinimizeBox = false; 
			MaximizeBox = false; 
			// The tab control fills the client area with small margins and leaves 36 px at the
			// bottom for the button.
			TabControl.Bounds = new Rectangle(ClientRectangle.Left + 6, ClientRectangle.Top + 4, ClientRectangle.Width - 10, ClientRectangle.Height - 36); 
			Controls.Add(TabControl); 
			OK_Button.Text = "OK";
			// The button is anchored 4 px in from the bottom-right corner.
			OK_Button.Bounds = new Rectangle(ClientRectangle.Right - 84, ClientRectangle.Bottom - 28, 80, 24); 
			OK_Button.Click += new EventHandler(OK_ButtonClickEvent); 
			Controls.Add(OK_Button);
			 
			foreach (IController Controller in Console.ControllerArray) 
			{ 
				// The program's input device maps the first controller; each other controller gets
				// a map of its own.
				TabControl.TabPages.Add(new ControllerTabPage(TabControl, Controller == Console.ControllerArray[0] ? InputDevice : new InputDevice(Controller, ConfigFile), Controller)); 
			} 
		} 
		
		private void OK_ButtonClickEvent(object Sender, EventArgs Arguments) 
		{ 
			Close(); 
		} 
	} 
}
