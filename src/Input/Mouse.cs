using TorvoTro.OFE.Graphics;
using TorvoTro.OFE.Graphics.OFE2D;

namespace TorvoTro.OFE.Input
{
	/// <summary>
	/// The mouse pointer over the window, and the engine's cursor, a small box on Stage.System that
	/// follows it.
	/// </summary>
	public class Mouse
	{
		/// <summary>
		/// The window's mouse.
		/// </summary>
		public static Mouse Default { get; } = new Mouse();

		/// <summary>
		/// The pointer's distance from the window's left edge in pixels, as of the last logic step.
		/// </summary>
		public int X { get; private set; }

		/// <summary>
		/// The pointer's distance from the window's top edge in pixels, as of the last logic step.
		/// </summary>
		public int Y { get; private set; }

		/// <summary>
		/// Whether mouse input is on. The cursor is drawn only while it is.
		/// </summary>
		public bool IsActive = true;

		/// <summary>
		/// True while the pointer is inside the window, where GLCore hides the system cursor.
		/// </summary>
		public bool ShouldBeVisible { get; internal set; }

		private Shape cursor;

		/// <summary>
		/// Makes the cursor on the System stage, so Stage.Init must have run.
		/// </summary>
		internal static void Init()
		{
			Default.cursor = Shape.Box(Stage.System, 1, Color.Gray, null, 1, 0, 0, 0, 8, 8);
		}

		/// <summary>
		/// Reads the pointer and moves the cursor, centred, onto it.
		/// </summary>
		internal void Update()
		{
			X = Core.glWindow.Mouse.X;
			Y = Core.glWindow.Mouse.Y;
			cursor.Position = Stage.System.Mouse;
			cursor.IsVisible = ShouldBeVisible && IsActive;
		}
	}
}
