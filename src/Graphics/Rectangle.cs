namespace TorvoTro.OFE.Graphics
{
	/// <summary>
	/// An area given by its four sides, with y counted down from the top.
	/// </summary>
	public struct Rectangle
	{
		public float Left;
		public float Top;
		public float Right;
		public float Bottom;

		/// <summary>
		/// Construct a rectangle of the given size with its top-left corner at (0, 0).
		/// </summary>
		public Rectangle(float width, float height)
		{
			Left = 0;
			Top = 0;
			Right = width;
			Bottom = height;
		}

		/// <summary>
		/// Construct a rectangle from its four sides.
		/// </summary>
		public Rectangle(float left, float top, float right, float bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		/// <summary>
		/// Right minus Left.
		/// </summary>
		public float Width { get { return Right - Left; } }

		/// <summary>
		/// Bottom minus Top.
		/// </summary>
		public float Height { get { return Bottom - Top; } }

		/// <summary>
		/// Shifts all four sides by the offset.
		/// </summary>
		public void Move(Coord offset)
		{
			Left += offset.X;
			Right += offset.X;
			Top += offset.Y;
			Bottom += offset.Y;
		}
	}
}
