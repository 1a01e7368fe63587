/*
 * Lays out one ControlPanel per control in two columns. Column c, row r shows control r + c·(n/2),
 * so with 8 controls column 1, row 0 holds control 4.
 */
using System.Windows.Forms;
using ElsaNex.Core;

namespace ElsaNex.Win32 
{ 
	public sealed class ControllerTabPage : TabPage 
	{ 
		public ControllerTabPage(TabControl TabControl, InputDevice InputDevice, IController Controller) 
		{ 
			Text = Controller.Name; 
			
			for (int ColumnIndex = 0; ColumnIndex < 2; ColumnIndex++) 
			{ 
				for (int RowIndex = 0; RowIndex < Controller.ControlArray.Length / 2; RowIndex++) 
				{ 
					IControl Control = Controller.ControlArray[RowIndex + ColumnIndex * (Controller.ControlArray.Length / 2)]; 
					ControlPanel ControlPanelObject = new ControlPanel(InputDevice, Control); 
					// The second column starts halfway across the tab control's client width.
					ControlPanelObject.Left = 8 + ColumnIndex * (TabControl.ClientSize.Width / 2); 
					// Panels are 32 px high, so rows sit at 32, 96, 160, … with a 32 px gap
					// between them.
					ControlPanelObject.Top = ControlPanelObject.Height + RowIndex * ControlPanelObject.Height * 2; 
					Controls.Add(ControlPanelObject); 
				} 
			} 
		} 
	} 
}
