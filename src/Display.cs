using System;
using System.ComponentModel;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using TorvoTro.OFE.Graphics;
using TorvoTro.OFE.Graphics.OFE2D;

namespace TorvoTro.OFE
{
	/// <summary>
	/// The game's window as the engine draws to it: its size in pixels, with (0, 0) at the top left
	/// and y going down.
	/// </summary>
	public static class Display
	{
		/// <summary>
		/// The colour each frame is cleared to.
		/// </summary>
		public static Color BackgroundColor = Color.Black;

		/// <summary>
		/// The window's size against its first size; (1, 1) until it is resized.
		/// </summary>
		public static Coord Scale = new Coord(1);

		/// <summary>
		/// Inset of the action safe area from each edge, in percent of the width or height.
		/// </summary>
		public static float ActionSafePercentage = 5;

		/// <summary>
		/// Inset of the title safe area from each edge, in percent of the width or height.
		/// </summary>
		public static float TitleSafePercentage = 10;

		/// <summary>
		/// When true, GLCore keeps the window at LockedAspectRatio as it is resized.
		/// </summary>
		public static bool AspectRatioIsLocked = false;
		public static float LockedAspectRatio = 16f / 9f;

		/// <summary>
		/// Called by the window after each resize.
		/// </summary>
		public static EventHandler OnResize;

		/// <summary>
		/// Called by the window when it is asked to close, in place of the engine's shutdown.
		/// </summary>
		public static CancelEventHandler OnClose;

		private static float aspectRatio = 4f / 3f;
		private static int firstWidth, firstHeight;

		/// <summary>
		/// The window's client width in pixels, or -1 when there is no window.
		/// </summary>
		public static int Width
		{
			get { return Core.glWindow == null ? -1 : Core.glWindow.ClientSize.Width; }
		}

		/// <summary>
		/// The window's client height in pixels, or -1 when there is no window.
		/// </summary>
		public static int Height
		{
			get { return Core.glWindow == null ? -1 : Core.glWindow.ClientSize.Height; }
		}

		public static int Left { get { return 0; } }
		public static int Top { get { return 0; } }
		public static int Right { get { return Width; } }
		public static int Bottom { get { return Height; } }

		/// <summary>
		/// The centre of the window in pixels.
		/// </summary>
		public static Coord Center
		{
			get { return new Coord(Width / 2f, Height / 2f); }
		}

		/// <summary>
		/// Width over height of the viewport, as last set by SetViewportAspect.
		/// </summary>
		public static float AspectRatio
		{
			get { return aspectRatio; }
		}

		public static bool IsFullScreen
		{
			get { return Core.glWindow != null && Core.glWindow.WindowState == WindowState.Fullscreen; }
		}

		/// <summary>
		/// Switches the window between full screen and a normal window.
		/// </summary>
		public static void SetFullScreen(bool fullScreen)
		{
			WindowState state = fullScreen ? WindowState.Fullscreen : WindowState.Normal;
			if (Core.glWindow != null && Core.glWindow.WindowState != state)
				Core.glWindow.WindowState = state;
		}

		/// <summary>
		/// Records the viewport's aspect ratio and the window's scale, and recentres the centred
		/// stages.
		/// </summary>
		public static void SetViewportAspect(float ratio)
		{
			aspectRatio = ratio;
			if (firstWidth <= 0)
			{
				firstWidth = Width;
				firstHeight = Height;
			}
			Scale = new Coord((float)Width / firstWidth, (float)Height / firstHeight);
			if (Stage.Default != null)
				Stage.RecenterAll();
		}

		/// <summary>
		/// Logs each pending OpenGL error. Returns true when there was one.
		/// </summary>
		public static bool LogErrors()
		{
			bool hadError = false;
			ErrorCode error;
			while ((error = GL.GetError()) != ErrorCode.NoError)
			{
				Debug.LogFailure("OpenGL error: " + error);
				hadError = true;
			}
			return hadError;
		}

		/// <summary>
		/// True when any part of the rectangle from (x1, y1) to (x2, y2) lies in the window.
		/// </summary>
		public static bool IsOnScreen(int x1, int y1, int x2, int y2)
		{
			return Math.Max(x1, x2) >= Left && Math.Min(x1, x2) <= Right && Math.Max(y1, y2) >= Top && Math.Min(y1, y2) <= Bottom;
		}
	}
}
