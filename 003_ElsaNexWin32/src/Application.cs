/*
 * Hosts the emulator in a WinForms window, draws its frames with Direct3D 9 through SlimDX, and
 * turns keyboard and menu input into console calls. The constructor builds the form, menus, status
 * bar, rendering device and texture. Main hooks IdleEvent, which runs Console.Update whenever the
 * message queue is empty and the window is active. Loading a ROM creates or reuses a console,
 * resizes the window, sets the projection and rebuilds the key map. Present uploads a frame into
 * the texture and draws it. Focus, move and resize events pause or resume the shared timer.
 */
using System; 
using System.IO; 
using System.Drawing; 
using System.Windows.Forms; 
using System.Threading; 
using System.Runtime.InteropServices; 
using System.Security; 
using SlimDX; 
using SlimDX.Direct3D9; 
using ElsaNex.Core; 
using ElsaNex.GameBoy; 
using Size = System.Drawing.Size; 

namespace ElsaNex.Win32 
{ 
	public sealed class Application : IInterface 
	{ 
		/// <summary>
		/// Sequential layout lets the marshaller fill the fields in order from the native message
		/// that PeekMessage writes.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)] 
		private struct Message 
		{ 
			public IntPtr Handle, WindowMessage, wParam, lParam; 
			public uint Time; public Point Point; 
		} 
		
		/// <summary>
		/// SuppressUnmanagedCodeSecurity skips the per-call security stack walk, which matters
		/// because Idle calls this in a tight loop.
		/// </summary>
		[DllImport("User32.dll", CharSet =  CharSet.Auto), SuppressUnmanagedCodeSecurity] 
		private static extern bool PeekMessage(out Message Message, IntPtr Handle, uint MessageFilterMinimum, uint MessageFilterMaximum, uint Flags); 
		/// <summary>
		/// The trailing backslash lets file names be appended directly, as with the GameBoy.ini
		/// path in the constructor.
		/// </summary>
		private static readonly string Directory = System.IO.Directory.GetCurrentDirectory() + @"\"; 
		/// <summary>
		/// A 256×256 quad with its texture u mirrored: x=0 takes u=1 and x=256 takes u=0. The
		/// projection set in LoadMenuItemEvent mirrors x again, so the image comes out the right
		/// way round.
		/// </summary>
		private static readonly CustomVertex[] VertexArray = new CustomVertex[] 
		{ 
			new CustomVertex(0.0F, 000.0F, 1.0F, 0.0F), 
			new CustomVertex(256.0F, 000.0F, 0.0F, 0.0F), 
			new CustomVertex(0.0F, 256.0F, 1.0F, 1.0F), 
			new CustomVertex(256.0F, 256.0F, 0.0F, 1.0F), 
		}; 
		private ElsaNex.Core.IConsole Console 
		{ 
			get { return ConsoleProperty; } 
			set { ConsoleProperty = value; } 
		} 
		
		/// <summary>
		/// With flags 0, PeekMessage looks at the queue without removing anything, so this is true
		/// only while no message is waiting for any window of the thread.
		/// </summary>
		private static bool Idle 
		{ 
			get 
			{ 
				Message MessageObject; 
				return !PeekMessage(out MessageObject, IntPtr.Zero, 0, 0, 0); 
			} 
		} 
		
		private ElsaNex.Core.IConsole ConsoleProperty = null; 
		private bool Active = true; 
		private readonly ConfigFile ConfigFile = null; 
		private readonly Device DrawDevice = null; 
		private readonly Panel DrawPanel = new Panel(); 
		private readonly Form Form = new Form(); 
		private int FPS = 0; 
		private readonly StatusBarPanel FPS_Panel = new StatusBarPanel(); 
		private readonly System.Windows.Forms.Timer FrameUpdateTimer = new System.Windows.Forms.Timer(); 
		private InputDevice InputDevice = null; 
		private readonly MenuStrip MenuStrip = new MenuStrip(); 
		private readonly System.Windows.Forms.Timer MessageTimer = new System.Windows.Forms.Timer(); 
		private readonly PresentParameters PresentParameters = new PresentParameters(); 
		private int StateIndex = 1; 
		private readonly StatusBarPanel StatePanel = new StatusBarPanel(); 
		private readonly StatusBar StatusBar = new StatusBar(); 
		private readonly Texture Texture = null; 
		private readonly Timer TimerProperty = new Timer(); 
		
		public IOptions Options 
		{ 
			get { return ConfigFile; } 
		} 
		
		public ITimer Timer 
		{ 
			get { return TimerProperty; } 
		} 
		
		public Application() 
		{ 
			ConfigFile = new ConfigFile(Directory + "GameBoy.ini", true); Form.Text = "ElsaNex"; 
			
			// These handlers set Active and pause or resume the timer, so emulation stops while
			// the window is unfocused. Moving and resizing call both the pausing and the resuming
			// handlers.
			Form.Activated += new EventHandler(FormActivatedEvent); 
			Form.LocationChanged += new EventHandler(FormActivatedEvent); 
			Form.SizeChanged += new EventHandler(FormActivatedEvent); 
			
			Form.Deactivate += new EventHandler(FormDeactivateEvent); 
			Form.Move += new EventHandler(FormDeactivateEvent); 
			Form.Resize += new EventHandler(FormDeactivateEvent); 
			
			Form.Resize += new EventHandler(FormResizeEvent); 
			Form.KeyDown += new KeyEventHandler(FormKeyDownEvent); 
			Form.KeyUp += new KeyEventHandler(FormKeyUpEvent); 
			
			Form.Controls.Add(MenuStrip); 
			Form.Controls.Add(DrawPanel); 
			Form.Controls.Add(StatusBar); 
			// 320×288 leaves the draw area at twice 160×144 before the menu and status bar heights
			// are added.
			Form.ClientSize = new Size(320, 288 + MenuStrip.Height + StatusBar.Height); 
			
			MenuStrip.Items.Add(new FileMenu
			( 
				new EventHandler(LoadMenuItemEvent), 
				new EventHandler(ResetMenuItemEvent), 
				new EventHandler(ExitMenuItemEvent) 
			)); 
			
			MenuStrip.Items.Add(new OptionsMenu
			( 
				new EventHandler(InputMenuItemEvent), 
				new EventHandler(FrameSkipMenuItemEvent) 
			)); 
			
			StatusBar.ShowPanels = true; 
			StatusBar.Panels.Add(StatePanel); 
			StatusBar.Panels.Add(FPS_Panel); 
			
			Direct3D.Initialize(); 
			PresentParameters.BackBufferCount = 1; 
			PresentParameters.EnableAutoDepthStencil = false; 
			// Immediate presentation does not wait for vertical sync, so the frame rate is set by
			// the emulation loop.
			PresentParameters.PresentationInterval = PresentInterval.Immediate; 
			PresentParameters.Windowed = true; 
			PresentParameters.DeviceWindowHandle = DrawPanel.Handle; 
			PresentParameters.SwapEffect = SwapEffect.Discard; 
			// The device renders into DrawPanel's window. FpuPreserve stops Direct3D from lowering
			// the FPU precision that the managed code relies on.
			DrawDevice = new Device(0, DeviceType.Hardware, PresentParameters.DeviceWindowHandle, CreateFlags.MixedVertexProcessing | CreateFlags.FpuPreserve, PresentParameters); 
			DrawDevice.SetTransform(TransformState.World, Matrix.Identity); 
			DrawDevice.SetTransform(TransformState.View, Matrix.Identity); 
			// Turning off all filtering samples the nearest texel, so the scaled-up pixels stay
			// sharp.
			DrawDevice.SetSamplerState(0, SamplerState.MipFilter, TextureFilter.None); 
			DrawDevice.SetSamplerState(0, SamplerState.MinFilter, TextureFilter.None); 
			DrawDevice.SetSamplerState(0, SamplerState.MagFilter, TextureFilter.None); 
			DrawDevice.SetRenderState(RenderState.AlphaTestEnable, false); 
			DrawDevice.SetRenderState(RenderState.Lighting, false); 
			DrawDevice.SetRenderState(RenderState.ZEnable, false); 
			DrawDevice.SetRenderState(RenderState.CullMode, Cull.Clockwise); 
			// The texture is fixed at 256×256, so Present expects rows of 256 texels whatever the
			// console's screen size.
			Texture = new Texture(DrawDevice, 256, 256, 1, Usage.None, Format.A8R8G8B8, Pool.Managed); 
			
			// The status text stays up for 4 s; MessageTimerTickEvent then clears it and stops the
			// timer.
			MessageTimer.Interval = 4000; 
			MessageTimer.Tick += new EventHandler(MessageTimerTickEvent); 
			
			// The FPS panel is refreshed once a second.
			FrameUpdateTimer.Interval = 1000; 
			FrameUpdateTimer.Tick += new EventHandler(FrameUpdateTimerTickEvent); 
			FrameUpdateTimer.Start(); 
			Form.Show(); 
		} 
		
		public void Error(object Sender, string Message) 
		{ 
		} 
		
		private void ExitMenuItemEvent(object Sender, EventArgs Arguments) 
		{ 
			Form.Close(); 
		} 
		
		private void FormActivatedEvent(object Sender, EventArgs Arguments) 
		{ 
			Active = true; TimerProperty.Resume(); 
		} 
		
		private void FormDeactivateEvent(object Sender, EventArgs Arguments) 
		{ 
			Active = false; TimerProperty.Pause(); 
		} 
		
		private void FormKeyDownEvent(object Sender, KeyEventArgs Arguments) 
		{ 
			switch (Arguments.KeyCode) 
			{ 
				case Keys.D0: 
				case Keys.D1: 
				case Keys.D2: 
				case Keys.D3: 
				case Keys.D4: 
				case Keys.D5: 
				case Keys.D6: 
				case Keys.D7: 
				case Keys.D8: 
				case Keys.D9: 
				if (Console != null) 
				{ 
					// Digit keys are consecutive key codes, so D3 minus D0 gives slot 3.
					StateIndex = ((int)Arguments.KeyCode) - ((int)Keys.D0); 
					StatePanel.Text = string.Format("Save state slot: {0}", StateIndex);
					// Restarting the timer makes the slot text stay 4 s after the latest press,
					// not the first one.
					MessageTimer.Stop(); MessageTimer.Start(); 
				} 
				break; 
				default: 
				if (Console != null) 
				{ 
					// InputDevice is only created once a ROM is loaded, and this null check on
					// Console guards its use.
					InputDevice[Arguments.KeyCode] = true; 
				} 
				break; 
			} 
		} 
		
		private void FormKeyUpEvent(object Sender, KeyEventArgs Arguments) 
		{ 
			switch (Arguments.KeyCode) 
			{ 
				case Keys.D0: 
				case Keys.D1: 
				case Keys.D2: 
				case Keys.D3: 
				case Keys.D4: 
				case Keys.D5: 
				case Keys.D6: 
				case Keys.D7: 
				case Keys.D8: 
				case Keys.D9: 
				// Digit keys only select slots, so their release is not passed to the controller.
				break; 
				default: 
				if (Console != null) 
				{ 
					InputDevice[Arguments.KeyCode] = false; 
				} 
				break; 
			} 
		} 
		
		private void FormResizeEvent(object Sender, EventArgs Arguments) 
		{ 
			// A minimized form has a client width of 0, and the layout is then left as it is.
			if (Form.ClientRectangle.Width > 0) 
			{ 
				// The FPS panel gets the last 100 px. For example, a width of 320 gives the state
				// panel 220 and the FPS panel 100.
				StatePanel.Width = Form.ClientRectangle.Width - 100; 
				FPS_Panel.Width = Form.ClientRectangle.Width - StatePanel.Width; 
				DrawPanel.Bounds = Rectangle.FromLTRB(0, MenuStrip.Bottom, Form.ClientRectangle.Width, StatusBar.Top); 
			} 
		} 
		
		private void FrameSkipMenuItemEvent(object Sender, EventArgs Arguments) 
		{ 
			if (Console != null) 
			{ 
				// A ToolStripMenuItem's ToString returns its text, so the frame-skip digit "0"–"9"
				// is what gets stored.
				ConfigFile.Set("VideoProcessor", "FrameSkip", Sender.ToString()); 
			} 
		} 
		
		private void FrameUpdateTimerTickEvent(object Sender, EventArgs Arguments) 
		{ 
			if (Console == null) 
			{ 
				FPS_Panel.Text = ""; 
			} 
			else 
			{ 
				FPS_Panel.Text = Console.VideoProcessor.FPS.ToString() + " FPS"; 
			} 
			
			FPS = 0; 
		} 
		
		private void IdleEvent(object Sender, EventArgs Arguments) 
		{ 
			// The loop ends as soon as a message arrives, which hands control back to the WinForms
			// loop. Application.Idle is raised again once the queue empties.
			while (Idle) 
			{ 
				if (Active && Console != null) 
				{ 
					Console.Update();
				} 
				else 
				{ 
					// Sleeping while paused or without a ROM keeps the loop from spinning a core.
					Thread.Sleep(50); 
				} 
			} 
		} 
		
		private void InputMenuItemEvent(object Sender, EventArgs Arguments) 
		{ 
			if (Console != null) 
			{ 
				// The dialog edits the same InputDevice that key events use, so changes apply at
				// once.
				using (ControllerDialog ControllerDialog = new ControllerDialog(Console, InputDevice, ConfigFile)) 
				{ 
					ControllerDialog.ShowDialog(Form); 
				} 
			} 
		} 
		
		private void LoadMenuItemEvent(object Sender, EventArgs Arguments) 
		{ 
			OpenFileDialog Open = new OpenFileDialog(); 
			Open.Filter = "GameBoy ROM(*.gb,*.sgb,*.cgb,*.gbc)|*.gb;*.sgb;*.cgb;*.gbc|All Files(*.*)|*.*;"; 
			Open.ReadOnlyChecked = true; 
			Open.ShowReadOnly = true; 
			Open.Title = "Load ROM"; 
			
			if (Open.ShowDialog() == DialogResult.OK) 
			{ 
				FileInfo File = new FileInfo(Open.FileName); 
				BinaryReader Reader = new BinaryReader(System.IO.File.OpenRead(File.FullName)); 
				
				try 
				{ 
					// Files with any other extension match no case and load nothing.
					switch (File.Extension.ToLower()) 
					{ 
						case ".gb": 
						case ".sgb": 
						case ".cgb": 
						case ".gbc": 
						// An existing GameBoy console is reused, so only the ROM is replaced.
						if (!(Console is ElsaNex.GameBoy.Console)) 
						{ 
							Console = new ElsaNex.GameBoy.Console(this); 
						} 
						
						Console.Load(new InputStream(File.FullName)); 
						Form.ClientSize = new Size(Console.VideoProcessor.ScreenSize.Width * 2, Console.VideoProcessor.ScreenSize.Height * 2 + MenuStrip.Height + StatusBar.Height); 
						// Left is 256 and right is width−64, which mirrors x. For a 160-wide
						// screen, x runs from 256 (u=0) to 96 (u=0.625, texel 160), so exactly
						// screen-width texels fill the panel. Y maps 0..height to texels
						// 0..height.
						DrawDevice.SetTransform(TransformState.Projection, Matrix.OrthoOffCenterLH(256, Console.VideoProcessor.ScreenSize.Width - 64, Console.VideoProcessor.ScreenSize.Height, 0, 0.1F, 100.0F)); 
						FPS_Panel.Text = "";
						// The key map is rebuilt for the first controller of the loaded console,
						// reading its bindings from the config file.
						InputDevice = new InputDevice(Console.ControllerArray[0], ConfigFile);
						Form.Text = "ElsaNex - " + File.Name; 
						Timer.Reset(); 
						break; 
					} 
				} 
				finally 
				{ 
					Reader.Close(); 
				} 
			} 
		} 
		
		private void MessageTimerTickEvent(object Sender, EventArgs Arguments) 
		{ 
			StatePanel.Text = ""; 
			MessageTimer.Stop(); 
		} 
		
		/// <summary>
		/// Writes the frame into the texture, 256 texels a row, and draws the quad with it.
		/// </summary>
		public void Present(uint[] ColorArray) 
		{ 
			Texture.LockRectangle(0, LockFlags.Discard).Data.WriteRange(ColorArray); 
			Texture.UnlockRectangle(0); 
			DrawDevice.BeginScene(); 
			DrawDevice.SetTexture(0, Texture); 
			DrawDevice.VertexFormat = CustomVertex.Format; 
			DrawDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, 2, VertexArray); 
			DrawDevice.EndScene(); 
			DrawDevice.Present(); 
			// This counter goes up once per presented frame, and FrameUpdateTimerTickEvent sets it
			// back to zero each second.
			FPS++; 
		} 
		
		private void ResetMenuItemEvent(object Sender, EventArgs Arguments) 
		{ 
			if (Console != null) 
			{ 
				Console.Reset(); 
				// A new InputDevice reloads the bindings from the config and is built against the
				// console's first controller after the reset.
				InputDevice = new InputDevice(Console.ControllerArray[0], ConfigFile); 
			} 
		} 
		
		[STAThread] 
		private static void Main(string[] ArgumentArray) 
		{ 
			System.Windows.Forms.Application.EnableVisualStyles(); 
			Application ApplicationObject = new Application(); 
			// Idle is subscribed before Run so that emulation starts with the first empty queue.
			System.Windows.Forms.Application.Idle += new EventHandler(ApplicationObject.IdleEvent); 
			System.Windows.Forms.Application.Run(ApplicationObject.Form); 
		} 
	} 
}
