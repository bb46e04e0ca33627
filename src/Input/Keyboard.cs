/*
 * Tracks keyboard state from frame to frame. Update copies the previous frame's states and then
 * polls the OpenTK window keyboard for each mapped key. The states go into a 256-entry table
 * indexed by the engine's Key values. Held reports whether any listed key is down now, and Pressed
 * reports a key that is down now but was up at the previous Update. Update must run once per frame
 * before these queries, or Pressed goes on reporting the same press.
 */
using System;
using System.Collections.Generic;
using OpenTK.Input;

namespace TorvoTro.OFE.Input
{
	public class Keyboard
	{
		/// <summary>
		/// Indexed by (int)Key; a Key value of 256 or more would throw IndexOutOfRangeException.
		/// </summary>
		private static bool[] keyDown = new bool[256];
		/// <summary>
		/// Snapshot of keyDown taken at the start of the latest Update.
		/// </summary>
		private static bool[] wasHeldLastFrame = new bool[256];

		/// <summary>
		/// True if any listed key is down; an empty list gives false.
		/// </summary>
		public static bool Held(params Key[] keyToCheck)
		{
			foreach(Key k in keyToCheck)
			{
				if (keyDown[(int)k]) return true;
			}

			return false;
		}

		public static bool Held(List<Key> keysToCheck)
		{
			foreach (Key k in keysToCheck)
			{
				if (keyDown[(int)k]) return true;
			}

			return false;
		}

		/// <summary>
		/// True only on the first Update in which a key is seen down. A key held across three
		/// Updates returns true after the first and false after the other two.
		/// </summary>
		public static bool Pressed(params Key[] keyToCheck)
		{
			foreach (Key k in keyToCheck)
			{
				if (keyDown[(int)k] && !wasHeldLastFrame[(int)k]) return true;
			}

			return false;
		}

		public static bool Pressed(List<Key> keysToCheck)
		{
			foreach (Key k in keysToCheck)
			{
				if (keyDown[(int)k] && !wasHeldLastFrame[(int)k]) return true;
			}

			return false;
		}
		
		public static void Update()
		{
			// Copying before polling keeps wasHeldLastFrame one frame behind keyDown, which is
			// what Pressed compares against.
			keyDown.CopyTo(wasHeldLastFrame, 0);
			
			// Only keys listed below are ever written, so any other Key value always reads as up.
			glCheck(Key.Num0,					OpenTK.Input.Key.Number0);
			glCheck(Key.Num1,					OpenTK.Input.Key.Number1);
			glCheck(Key.Num2,					OpenTK.Input.Key.Number2);
			glCheck(Key.Num3,					OpenTK.Input.Key.Number3);
			glCheck(Key.Num4,					OpenTK.Input.Key.Number4);
			glCheck(Key.Num5,					OpenTK.Input.Key.Number5);
			glCheck(Key.Num6,					OpenTK.Input.Key.Number6);
			glCheck(Key.Num7,					OpenTK.Input.Key.Number7);
			glCheck(Key.Num8,					OpenTK.Input.Key.Number8);
			glCheck(Key.Num9,					OpenTK.Input.Key.Number9);
			
			glCheck(Key.A,						OpenTK.Input.Key.A);
			glCheck(Key.B,						OpenTK.Input.Key.B);
			glCheck(Key.C,						OpenTK.Input.Key.C);
			glCheck(Key.D,						OpenTK.Input.Key.D);
			glCheck(Key.E,						OpenTK.Input.Key.E);
			glCheck(Key.F,						OpenTK.Input.Key.F);
			glCheck(Key.G,						OpenTK.Input.Key.G);
			glCheck(Key.H,						OpenTK.Input.Key.H);
			glCheck(Key.I,						OpenTK.Input.Key.I);
			glCheck(Key.J,						OpenTK.Input.Key.J);
			glCheck(Key.K,						OpenTK.Input.Key.K);
			glCheck(Key.L,						OpenTK.Input.Key.L);
			glCheck(Key.M,						OpenTK.Input.Key.M);
			glCheck(Key.N,						OpenTK.Input.Key.N);
			glCheck(Key.O,						OpenTK.Input.Key.O);
			glCheck(Key.P,						OpenTK.Input.Key.P);
			glCheck(Key.Q,						OpenTK.Input.Key.Q);
			glCheck(Key.R,						OpenTK.Input.Key.R);
			glCheck(Key.S,						OpenTK.Input.Key.S);
			glCheck(Key.T,						OpenTK.Input.Key.T);
			glCheck(Key.U,						OpenTK.Input.Key.U);
			glCheck(Key.V,						OpenTK.Input.Key.V);
			glCheck(Key.W,						OpenTK.Input.Key.W);
			glCheck(Key.X,						OpenTK.Input.Key.X);
			glCheck(Key.Y,						OpenTK.Input.Key.Y);
			glCheck(Key.Z,						OpenTK.Input.Key.Z);
			
			// Several engine names differ from OpenTK's, such as Esc for Escape and Backspace for
			// BackSpace.
			glCheck(Key.Backspace,				OpenTK.Input.Key.BackSpace);
			glCheck(Key.Esc,					OpenTK.Input.Key.Escape);
			glCheck(Key.Enter,					OpenTK.Input.Key.Enter);
			glCheck(Key.Space,					OpenTK.Input.Key.Space);
			glCheck(Key.Tab,					OpenTK.Input.Key.Tab);

			glCheck(Key.LeftBracket,			OpenTK.Input.Key.BracketLeft);
			glCheck(Key.RightBracket,			OpenTK.Input.Key.BracketRight);

			glCheck(Key.LeftCtrl,				OpenTK.Input.Key.ControlLeft);
			glCheck(Key.RightCtrl,				OpenTK.Input.Key.ControlRight);
			glCheck(Key.LeftShift,				OpenTK.Input.Key.ShiftLeft);
			glCheck(Key.RightShift,				OpenTK.Input.Key.ShiftRight);
			glCheck(Key.LeftAlt,				OpenTK.Input.Key.AltLeft);
			glCheck(Key.RightAlt,				OpenTK.Input.Key.AltRight);
			
			glCheck(Key.F1,						OpenTK.Input.Key.F1);
			glCheck(Key.F2,						OpenTK.Input.Key.F2);
			glCheck(Key.F3,						OpenTK.Input.Key.F3);
			glCheck(Key.F4,						OpenTK.Input.Key.F4);
			glCheck(Key.F5,						OpenTK.Input.Key.F5);
			glCheck(Key.F6,						OpenTK.Input.Key.F6);
			glCheck(Key.F7,						OpenTK.Input.Key.F7);
			glCheck(Key.F8,						OpenTK.Input.Key.F8);
			glCheck(Key.F9,						OpenTK.Input.Key.F9);
			glCheck(Key.F10,					OpenTK.Input.Key.F10);
			glCheck(Key.F11,					OpenTK.Input.Key.F11);
			glCheck(Key.F12,					OpenTK.Input.Key.F12);

			glCheck(Key.Comma,					OpenTK.Input.Key.Comma);
			glCheck(Key.Period,					OpenTK.Input.Key.Period);
			glCheck(Key.SemiColon,				OpenTK.Input.Key.Semicolon);
			glCheck(Key.Quote,					OpenTK.Input.Key.Quote);

			glCheck(Key.Tilde,					OpenTK.Input.Key.Tilde);
			glCheck(Key.Minus,					OpenTK.Input.Key.Minus);
			// The engine's Equals key is read from OpenTK's Plus key.
			glCheck(Key.Equals,					OpenTK.Input.Key.Plus);

			glCheck(Key.Up,						OpenTK.Input.Key.Up);
			glCheck(Key.Down,					OpenTK.Input.Key.Down);
			glCheck(Key.Left,					OpenTK.Input.Key.Left);
			glCheck(Key.Right,					OpenTK.Input.Key.Right);

			glCheck(Key.Insert,					OpenTK.Input.Key.Insert);
			glCheck(Key.Delete,					OpenTK.Input.Key.Delete);
			glCheck(Key.Home,					OpenTK.Input.Key.Home);
			glCheck(Key.End,					OpenTK.Input.Key.End);
			glCheck(Key.PageUp,					OpenTK.Input.Key.PageUp);
			glCheck(Key.PageDown,				OpenTK.Input.Key.PageDown);
			glCheck(Key.PrintScreen,			OpenTK.Input.Key.PrintScreen);
			glCheck(Key.ScrollLock,				OpenTK.Input.Key.ScrollLock);
			glCheck(Key.Pause,					OpenTK.Input.Key.Pause);
		}

		/// <summary>
		/// The keyboard needs no setup, so this only logs.
		/// </summary>
		internal static void Init()
		{
			Debug.Log("No initialization required for the keyboard.");
		}

		/// <summary>
		/// Copies one key's current state from Core.glWindow's keyboard, so the window must exist
		/// before Update runs.
		/// </summary>
		private static void glCheck(Key ofeKey, OpenTK.Input.Key glKey)
		{
			if (Core.glWindow.Keyboard[glKey])
				keyDown[(int)ofeKey] = true;
			else
				keyDown[(int)ofeKey] = false;
		}
	}
}
