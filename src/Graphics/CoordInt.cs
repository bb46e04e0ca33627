namespace TorvoTro.OFE.Graphics
{
	/// <summary>
	/// A 2D point or size in whole numbers, such as a tile's column and row.
	/// </summary>
	public struct CoordInt
	{
		public int X;
		public int Y;

		/// <summary>
		/// (0, 0).
		/// </summary>
		public static readonly CoordInt Zero = new CoordInt(0);
		/// <summary>
		/// (1, 1).
		/// </summary>
		public static readonly CoordInt One = new CoordInt(1);

		/// <summary>
		/// Construct a coordinate with both parts set to one value.
		/// </summary>
		public CoordInt(int v)
		{
			X = v;
			Y = v;
		}

		/// <summary>
		/// Construct a coordinate from its two parts.
		/// </summary>
		public CoordInt(int x, int y)
		{
			X = x;
			Y = y;
		}

		/// <summary>
		/// Adds the parts one by one.
		/// </summary>
		public static CoordInt operator +(CoordInt a, CoordInt b)
		{
			return new CoordInt(a.X + b.X, a.Y + b.Y);
		}
	}
}
