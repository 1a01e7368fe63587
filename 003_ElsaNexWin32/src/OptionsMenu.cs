/*
 * Builds the Options menu with an Input entry and a Frame Skip submenu of items "0" to "9". All of
 * these items share one handler, which reads the value from the clicked item's text.
 */
using System; 
using System.Windows.Forms; 

namespace ElsaNex.Win32 
{ 
	public sealed class OptionsMenu : ToolStripMenuItem 
	{ 
		public OptionsMenu(EventHandler InputEvent, EventHandler FrameSkipEvent) : base("&Options") 
		{ 
			DropDownItems.Add(new ToolStripMenuItem("&Input", null, new EventHandler(InputEvent))); 
			ToolStripMenuItem FrameSkipMenuItem = new ToolStripMenuItem("&Frame Skip"); 
			
			for (int FrameSkip = 0; FrameSkip < 10; FrameSkip++) 
			{ 
				FrameSkipMenuItem.DropDownItems.Add(new ToolStripMenuItem(FrameSkip.ToString(), null, new EventHandler(FrameSkipEvent))); 
			} 
			
			DropDownItems.Add(FrameSkipMenuItem); 
		} 
	} 
}
