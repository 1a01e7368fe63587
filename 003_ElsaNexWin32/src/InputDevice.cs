/*
 * Keeps the key bound to each control of one controller. Bindings are read from the config section
 * named after the controller, and every change is written back to it. The bool indexer turns a key
 * press or release into a 1 or 0 for the matching control.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ElsaNex.Core; 

namespace ElsaNex.Win32 
{ 
	public sealed class InputDevice 
	{ 
		private readonly ConfigFile ConfigFile = null; 
		private readonly IController Controller = null; 
		private readonly Dictionary<IControl, Keys> KeyList = new Dictionary<IControl, Keys>(); 
		
		public Keys this[IControl Control] 
		{ 
			// Throws for a control that is not one of this controller's controls.
			get { return KeyList[Control]; } 
			
			set 
			{ 
				KeyList[Control] = value; 
				ConfigFile.Set(Controller.Name, Control.Name, value); 
			} 
		} 
		
		public bool this[Keys Key] 
		{ 
			set 
			{ 
				// Only the first control bound to the key is updated; later controls bound to the
				// same key do not react.
				foreach (var Pair in KeyList) 
				{ 
					if ((Pair.Key != null) && (Pair.Value == Key)) 
					{ 
						// Pressed gives 1 and released gives 0.
						Controller[Pair.Key] = Convert.ToInt32(value); 
						break; 
					} 
				} 
			} 
		} 
		
		public InputDevice(IController Controller, ConfigFile ConfigFile) 
		{ 
			this.Controller = Controller; 
			this.ConfigFile = ConfigFile; 
			
			foreach (IControl Control in Controller.ControlArray) 
			{ 
				// Keys.None is the starting value passed into Get for each control's binding.
				Keys Key = Keys.None; 
				ConfigFile.Get<Keys>(Controller.Name, Control.Name, ref Key); KeyList.Add(Control, Key); 
			} 
		} 
	} 
}
