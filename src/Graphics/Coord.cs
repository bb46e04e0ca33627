namespace TorvoTro.OFE.Graphics
{
	/// <summary>
	/// A 2D point, offset or size.
	/// </summary>
	public struct Coord
	{
		public float X;
		public float Y;

		/// <summary>
		/// (1, 1).
		/// </summary>
		public static readonly Coord One = new Coord(1);

		/// <summary>
		/// Construct a coordinate with both parts set to one value.
		/// </summary>
		public Coord(float v)
		{
			X = v;
			Y = v;
		}

		/// <summary>
		/// Construct a coordinate from its two parts.
		/// </summary>
		public Coord(float x, float y)
		{
			X = x;
			Y = y;
		}

		/// <summary>
		/// Negates both parts.
		/// </summary>
		public static Coord operator -(Coord c)
		{
			return new Coord(-c.X, -c.Y);
		}
	}
}
