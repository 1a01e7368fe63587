/*
 * Builds the File menu with Load, Reset and Exit, split by separators, and passes each click to
 * the handler given. The & marks each entry's access key.
 */
using System; 
using System.Windows.Forms; 

namespace ElsaNex.Win32 
{ 
	public sealed class FileMenu : ToolStripMenuItem 
	{ 
		public FileMenu(EventHandler LoadEvent, EventHandler ResetEvent, EventHandler ExitEvent) : base("&File") 
		{ 
			DropDownItems.Add(new ToolStripMenuItem("&Load", null, new EventHandler(LoadEvent))); 
			DropDownItems.Add(new ToolStripSeparator()); 
			DropDownItems.Add(new ToolStripMenuItem("&Reset", null, new EventHandler(ResetEvent))); 
			DropDownItems.Add(new ToolStripSeparator()); 
			DropDownItems.Add(new ToolStripMenuItem("E&xit", null, new EventHandler(ExitEvent))); 
		} 
	} 
}
