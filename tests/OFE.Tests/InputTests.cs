/*
 * Input checks under a live X display. Keyboard and mouse events come from the xdotool program
 * aimed at the engine's window. Gamepads are faked by reflection: entries in the private joystick
 * list of OpenTK's GameWindow are swapped for devices whose axes and buttons the code sets
 * directly. Inputs set in one step are checked in the next. Pressed is true only on the step an
 * input goes down; Held stays true while it is down.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using OpenTK;
using OpenTK.Input;
using TorvoTro.OFE.Graphics;
using TorvoTro.OFE.Graphics.OFE2D;
using TorvoTro.OFE.Input;
using Xunit;
using Button = TorvoTro.OFE.Input.Button;
using Key = TorvoTro.OFE.Input.Key;
using Keyboard = TorvoTro.OFE.Input.Keyboard;
using Mouse = TorvoTro.OFE.Input.Mouse;

namespace TorvoTro.OFE.Tests
{
	public class InputTests
	{
		/// <summary>
		/// Binding flags for non-public instance members, used to reach OpenTK's private driver,
		/// list, device type and setters.
		/// </summary>
		const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;

		/// <summary>
		/// Runs xdotool on the test's X display; W stands for the engine's window.
		/// </summary>
		static void Xdo(string args)
		{
			// Before a window exists the handle is empty, so "W" in the arguments is replaced by
			// nothing.
			string w = Core.glWindow == null ? "" : Core.glWindow.WindowInfo.Handle.ToString();
			// The call waits for xdotool to exit, so its events (with --sync) have been sent
			// before the step goes on.
			using (var p = Process.Start("xdotool", args.Replace("W", w))) p.WaitForExit();
		}

		/// <summary>
		/// The machine has no gamepad: puts an OpenTK joystick device of 8 axes and 12 buttons into the
		/// window's joystick list at slot i. Marked disconnected, OpenTK's poll leaves its values alone.
		/// </summary>
		static JoystickDevice Plug(int i)
		{
			// Assumes the window's list already has an entry at slot i, since its Description is
			// copied onto the new device.
			object driver = typeof(GameWindow).GetField("LegacyJoystick", Hidden).GetValue(Core.glWindow);
			var list = (List<JoystickDevice>)driver.GetType().GetField("joysticks", Hidden).GetValue(driver);
			// Builds the driver's nested device type with constructor arguments (i, 8, 12),
			// non-public constructors included.
			var pad = (JoystickDevice)System.Activator.CreateInstance(driver.GetType().GetNestedType("LegacyJoystickDevice", Hidden),
				Hidden | BindingFlags.Public, null, new object[] { i, 8, 12 }, null);
			pad.GetType().GetProperty("Description").SetValue(pad, list[i].Description);
			list[i] = pad;
			return pad;
		}

		static void Set(JoystickDevice pad, string what, int i, object value)
		{
			// Calls the device's non-public SetAxis or SetButton. The index is cast to
			// JoystickAxis or JoystickButton by name; the value is a float for axes and a bool for
			// buttons, as the callers pass.
			typeof(JoystickDevice).GetMethod(what, Hidden).Invoke(pad, new[] { what == "SetAxis" ? (object)(JoystickAxis)i : (JoystickButton)i, value });
		}

		[Fact]
		public void KeyboardHeldWhileDownPressedOnTheFirstStepOnly()
		{
			int down = -1;
			try
			{
				Engine.Run(n =>
				{
					// Step 5 gives the window focus and then holds down a and b.
					if (n == 5) Xdo("windowfocus --sync W keydown a b");
					if (down < 0 && Keyboard.Held(Key.A))
					{
						down = n;
						// Pressed with several keys, or a list of them, is true if any of them is
						// pressed, here B though Z is up.
						Assert.True(Keyboard.Pressed(Key.A) && Keyboard.Pressed(new List<Key> { Key.Z, Key.B }));
					}
					else if (down >= 0 && n == down + 1)
					{
						Assert.True(Keyboard.Held(Key.Z, Key.B) && Keyboard.Held(new List<Key> { Key.A }));
						Assert.False(Keyboard.Pressed(Key.A, Key.B) || Keyboard.Pressed(new List<Key> { Key.B }));
						// With no keys, or an empty list, Held is false.
						Assert.False(Keyboard.Held(Key.Z) || Keyboard.Held() || Keyboard.Held(new List<Key>()));
						Xdo("keyup a b");
					}
					else if (down >= 0 && n == down + 10)
					{
						Assert.False(Keyboard.Held(Key.A, Key.B));
						return true;
					}
					// Runs 200 steps at most; the finally releases a and b even if Run throws, so
					// no key stays down.
					return false;
				}, 200);
			}
			finally { Xdo("keyup a b"); }
			// down stays -1 when A is never seen held.
			Assert.True(down > 0, "the key never arrived");
		}

		[Fact]
		public void GamepadButtonsCancelAnyAndTheirRules()
		{
			JoystickDevice one = null, two = null;
			Engine.Run(n =>
			{
				switch (n)
				{
					case 0:
						one = Plug(0);
						two = Plug(1);
						// Init runs after both devices are plugged in.
						Gamepad.Init();
						Set(one, "SetButton", 1, true);		// Button.B
						break;
					case 1:
						// Cancel(true) reads true here while B has just been pressed.
						Assert.True(Gamepad.One.Pressed(Button.B) && Gamepad.One.Held(Button.A, Button.B) && Gamepad.One.Cancel(true));
						Assert.False(Gamepad.One.Held(Button.A) || Gamepad.Two.Held(Button.B));
						Assert.True(Gamepad.Any.Pressed(Button.B));
						Assert.Same(Gamepad.One, Gamepad.LastPressed);
						// Buttons out of 1 to 23 and pads that do not exist read as up.
						Assert.False(Gamepad.One.Held((Button)0, (Button)24));
						// Gamepad.None and a pad at slot 5, which is not plugged in, read every
						// button and direction as up.
						Assert.False(Gamepad.None.Held(Button.B) || new Gamepad(5).Held(Button.B) || new Gamepad(5).HeldUp);
						Set(one, "SetButton", 1, false);
						Set(two, "SetButton", 6, true);		// Button.Back
						break;
					case 2:
						Assert.False(Gamepad.One.Held(Button.B));
						Assert.True(Gamepad.Two.Pressed(Button.Back) && Gamepad.Two.Cancel(true));
						Assert.True(Gamepad.Any.Held(Button.Back));
						Assert.Same(Gamepad.Two, Gamepad.LastPressed);
						break;
					case 3:
						// In step 3 Back is still down but no longer new: Cancel(true) reads false
						// and Cancel(false) true.
						Assert.False(Gamepad.Two.Pressed(Button.Back) || Gamepad.Two.Cancel(true));
						Assert.True(Gamepad.Two.Cancel(false));
						return true;
				}
				return false;
			});
		}

		[Fact]
		public void GamepadDirectionsFromStickAndHatPressedOnTheCrossing()
		{
			JoystickDevice pad = null;
			Engine.Run(n =>
			{
				Gamepad g = Gamepad.One;
				switch (n)
				{
					case 0:
						pad = Plug(0);
						Gamepad.Init();
						// A positive axis 1 reads as up.
						Set(pad, "SetAxis", 1, 0.8f);		// left stick up
						break;
					case 1:
						Assert.True(g.PressedUp && g.HeldUp && Gamepad.Any.PressedUp);
						Assert.False(g.HeldDown || g.HeldLeft || g.HeldRight);
						break;
					case 2:
						Assert.True(g.HeldUp);
						// Still past the threshold on the second step, so it is held but no longer
						// pressed.
						Assert.False(g.PressedUp);
						Set(pad, "SetAxis", 1, 0f);
						Set(pad, "SetAxis", 0, 0.8f);
						break;
					case 3:
						Assert.True(g.PressedRight && g.HeldRight);
						// Up drops as soon as axis 1 returns to 0.
						Assert.False(g.HeldUp);
						Set(pad, "SetAxis", 0, 0f);
						Set(pad, "SetAxis", 5, -1f);		// hat left and up: the diagonal wins
						Set(pad, "SetAxis", 6, 1f);
						break;
					case 4:
						Assert.Equal(Gamepad.Direction.UpLeft, g.HatSwitchDirection);
						// Both parts of the diagonal count as newly pressed on the step the hat
						// moves.
						Assert.True(g.PressedUp && g.PressedLeft);
						Assert.False(g.HeldDown || g.HeldRight);
						break;
					case 5:
						Assert.True(g.HeldUp && g.HeldLeft);
						Assert.False(g.PressedUp || g.PressedLeft);
						// Axis 6 at -1 with axis 5 at 0 gives plain Down.
						Set(pad, "SetAxis", 6, -1f);
						Set(pad, "SetAxis", 5, 0f);
						break;
					case 6:
						Assert.Equal(Gamepad.Direction.Down, g.HatSwitchDirection);
						Assert.True(g.PressedDown);
						return true;
				}
				return false;
			});
		}

		[Fact]
		public void GamepadSticksAnglesMagnitudesAndDeadZone()
		{
			JoystickDevice pad = null;
			Engine.Run(n =>
			{
				Gamepad g = Gamepad.One;
				switch (n)
				{
					case 0:
						pad = Plug(0);
						Gamepad.Init();
						Set(pad, "SetAxis", 0, 0.05f);
						Set(pad, "SetAxis", 2, 0.6f);
						Set(pad, "SetAxis", 3, 0.8f);
						break;
					case 1:
						Assert.Equal(0.05f, g.LeftStickX(), 3);
						// The raw X still reads 0.05, but a magnitude this small is reported as 0.
						Assert.Equal(0f, g.LeftStickMagnitude());		// inside the dead zone
						Assert.Equal(0.6f, g.RightStickX(), 3);
						Assert.Equal(0.8f, g.RightStickY(), 3);
						// sqrt(0.6² + 0.8²) = 1.
						Assert.Equal(1f, g.RightStickMagnitude(), 3);
						Assert.Equal(-0.5f - 0.1024f, g.RightStickAngle(), 3);	// atan2(0.6, 0.8) = 0.1024 turns
						Set(pad, "SetAxis", 0, 0f);
						Set(pad, "SetAxis", 1, 1f);
						break;
					case 2:
						Assert.Equal(1f, g.LeftStickY(), 3);
						Assert.Equal(1f, g.LeftStickMagnitude(), 3);
						// A stick pushed straight up gives -0.5 turns.
						Assert.Equal(-0.5f, g.LeftStickAngle(), 3);
						Set(pad, "SetAxis", 1, 0f);
						break;
					case 3:
						// With both axes at zero, the angle reads -1.
						Assert.Equal(-1f, g.LeftStickAngle());		// at rest
						return true;
				}
				return false;
			});
		}

		[Fact]
		public void RumbleRunsDownByOneStepPerUpdateAndDropsWhenDisabled()
		{
			Engine.Run(n =>
			{
				Gamepad g = Gamepad.One;
				if (n == 0) g.Rumble(1, 0.5f, 0.1f);
				else if (n == 1) Assert.Equal(0.1f - 1 / Core.SetLPS, g.RumbleLength, 3);
				else if (n == 5) Assert.True(g.RumbleLength > 0);
				else if (n == 6)
				{
					// By step 6 the rumble has run out.
					Assert.Equal(0f, g.RumbleLength);
					g.RumbleEnabled = false;
					// While disabled, Rumble leaves the length at 0.
					g.Rumble(1, 1, 5);
				}
				else if (n == 7)
				{
					Assert.Equal(0f, g.RumbleLength);
					return true;
				}
				return false;
			});
		}

		[Fact]
		public void MouseFollowsThePointerIntoStageAndTileCoordinatesCursorShownInside()
		{
			TileMap map = null;
			Engine.Run(n =>
			{
				Mouse m = Mouse.Default;
				switch (n)
				{
					case 1:
						// No texture is given, and IsVisible is false, so the map only maps
						// positions to cells.
						map = new TileMap(Stage.Default, null, new Coord(32, 32), new Coord(32, 32), 10, 6, 0);
						map.IsVisible = false;
						Xdo("mousemove --sync --window W 330 250");
						break;
					case 5:
						Assert.Equal(330, m.X);
						Assert.Equal(250, m.Y);
						// The default stage has (0, 0) mid-window; the 10 by 6 map of 32-pixel tiles is centred on it.
						Assert.Equal(10f, Stage.Default.Mouse.X, 3);
						Assert.Equal(10f, Stage.Default.Mouse.Y, 3);
						// The map spans stage -160..160 by -96..96, so column (10 + 160) / 32 =
						// 5.3 rounds down to 5 and row (10 + 96) / 32 = 3.3 to 3.
						Assert.Equal(new CoordInt(5, 3), map.TileMouseIsOver);
						Assert.True(m.ShouldBeVisible);
						Assert.True(Engine.Pixel(330, 250).R > 100);
						m.IsActive = false;
						break;
					case 6:
						// With the mouse inactive, the cursor is no longer drawn at (330, 250).
						Assert.True(Engine.Pixel(330, 250).R < 50);
						m.IsActive = true;
						// "--" stops xdotool reading -20 as an option, and the pointer leaves the
						// window.
						Xdo("mousemove --sync --window W -- -20 -20");
						break;
					case 10:
						Assert.False(m.ShouldBeVisible);
						Assert.True(Engine.Pixel(m.X, m.Y).R < 50);
						return true;
				}
				return false;
			});
		}
	}
}
