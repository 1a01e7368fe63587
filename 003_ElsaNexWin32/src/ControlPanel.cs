/*
 * Shows one control binding as a label plus a read-only text box that captures the next key
 * pressed while it has focus. Setting Key raises KeyChanged, and KeyChangedEvent then shows the
 * key name and writes the binding into the InputDevice, which saves it to the config file.
 */
using System; 
using System.Drawing; 
using System.Windows.Forms; 
using ElsaNex.Core; 

namespace ElsaNex.Win32 
{ 
	public sealed class ControlPanel : Panel 
	{ 
		private readonly IControl Control = null; 
		private readonly InputDevice InputDevice = null; 
		/// <summary>
		/// This backing delegate lets the Key setter raise the event directly.
		/// </summary>
		private EventHandler KeyChangedHandler = null;
		 
		private event EventHandler KeyChanged 
		{ 
			add { KeyChangedHandler += value; } 
			remove { KeyChangedHandler -= value; } 
		} 
		
		private Keys KeyProperty = Keys.None; 
		private readonly Label Label = new Label(); 
		private readonly TextBox TextBox = new TextBox(); 
		
		public Keys Key 
		{ 
			get { return KeyProperty; } 
			 
			private set 
			{ 
				KeyProperty = value; 
				if (KeyChangedHandler != null)
				{ 
					KeyChangedHandler(this, EventArgs.Empty);
				} 
			} 
		} 
		
		public ControlPanel(InputDevice InputDevice, IControl Control) 
		{ 
			this.InputDevice = InputDevice; 
			this.Control = Control; 
			// The handler is subscribed before Key is set, so the starting binding is shown in the
			// text box at once. It is also written back through the InputDevice.
			KeyChangedHandler += new EventHandler(KeyChangedEvent);
			Key = InputDevice[Control]; 
			Size = new Size(160, 32); 
			Label.Text = Control.Name + ":";
			Label.Bounds = new Rectangle(4, 8, 54, 24); 
			Controls.Add(Label); 
			TextBox.ReadOnly = true; 
			TextBox.TextAlign = HorizontalAlignment.Center; 
			TextBox.Bounds = new Rectangle(62, 4, 94, 24);
			TextBox.BackColor = SystemColors.Window; 
			TextBox.ForeColor = SystemColors.WindowText;
			TextBox.Enter += new EventHandler(TextBoxEnterEvent); 
			TextBox.Leave += new EventHandler(TextBoxLeaveEvent); 
			TextBox.KeyDown += new KeyEventHandler(TextBoxKeyDownEvent); 
			Controls.Add(TextBox); 
		} 
		
		private void KeyChangedEvent(object Sender, EventArgs Arguments) 
		{ 
			// Keys.ToString gives the enum name, such as "Left", or "None" for an unbound control.
			TextBox.Text = Key.ToString();
			InputDevice[Control] = Key; 
		} 
		
		private void TextBoxEnterEvent(object Sender, EventArgs Arguments) 
		{ 
			// Highlight colors show which box is waiting for a key.
			TextBox.BackColor = SystemColors.Highlight; 
			TextBox.ForeColor = SystemColors.HighlightText; 
		} 
		
		private void TextBoxKeyDownEvent(object Sender, KeyEventArgs Arguments) 
		{ 
			// Every key pressed while the box has focus becomes the new binding, whether or not it
			// changed.
			Key = Arguments.KeyCode; 
		} 
		
		private void TextBoxLeaveEvent(object Sender, EventArgs Arguments) 
		{ 
			TextBox.BackColor = SystemColors.Window; 
			TextBox.ForeColor = SystemColors.WindowText; 
		} 
	} 
}
