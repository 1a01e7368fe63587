/*
 * Binds keyboard keys to the controls of one emulated controller. A static table maps control
 * names to XNA keys, with defaults set once in the static constructor. The instance registers each
 * control of its controller, and Update writes 1 or 0 into the controller for each control
 * depending on whether its key is held. GetValue and SetValue read and rebind keys by control
 * name.
 */
using System;
using System.Collections.Generic;
using ElsaNex.Core;
using Microsoft.Xna.Framework.Input;

namespace ElsaNex.XNA
{
    public sealed class InputDevice
    {
        /// <summary>
        /// Static, so constructing a second InputDevice over the same control objects makes Add
        /// throw on the duplicate key.
        /// </summary>
        private static readonly Dictionary<IControl, String> ControlMappingList = new Dictionary<IControl, String>();
        private static readonly Dictionary<String, Keys> KeyMappingList = new Dictionary<String, Keys>();
        private readonly IController Controller = null;

        static InputDevice()
        {
            KeyMappingList.Add("Button A", Keys.NumPad6);
            KeyMappingList.Add("Button B", Keys.NumPad4);
            KeyMappingList.Add("Select", Keys.Space);
            KeyMappingList.Add("Start", Keys.Enter);
            KeyMappingList.Add("Right", Keys.D);
            KeyMappingList.Add("Left", Keys.A);
            KeyMappingList.Add("Up", Keys.W);
            KeyMappingList.Add("Down", Keys.S);
        }

        public InputDevice(IController Controller)
        {
            this.Controller = Controller;

            foreach (var Control in Controller.ControlArray)
            {
                ControlMappingList.Add(Control, Control.Name);
            }
        }

        public Int32 GetValue(IControl Control)
        {
            // Throws KeyNotFoundException when no key is mapped to the control's name.
            return (Int32)KeyMappingList[Control.Name];
        }

        public void SetValue(IControl Control, Int32 Value)
        {
            // The indexer replaces an existing binding or adds a new one for an unmapped name.
            KeyMappingList[Control.Name] = (Keys)Value;
        }

        public void Update()
        {
            var KeyboardState = Keyboard.GetState();

            foreach (var Control in ControlMappingList)
            {
                if (Control.Key != null)
                {
                    // The name lookup throws when a control's name has no key binding, for example
                    // any name outside the eight defaults that SetValue never bound.
                    Control.Key.Controller[Control.Key] = Convert.ToInt32(KeyboardState.IsKeyDown(KeyMappingList[Control.Value]));
                }
            }
        }
    }
}
