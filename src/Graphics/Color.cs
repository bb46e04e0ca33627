using OpenTK.Graphics;

namespace TorvoTro.OFE.Graphics
{
	/// <summary>
	/// A colour with red, green, blue and alpha (opacity) from 0 to 1.
	/// </summary>
	public struct Color
	{
		public float R;
		public float G;
		public float B;
		public float A;

		/// <summary>
		/// Opaque black.
		/// </summary>
		public static readonly Color Black = new Color(0, 0, 0, 1);
		/// <summary>
		/// Opaque red.
		/// </summary>
		public static readonly Color Red = new Color(1, 0, 0, 1);
		/// <summary>
		/// Opaque blue.
		/// </summary>
		public static readonly Color Blue = new Color(0, 0, 1, 1);
		/// <summary>
		/// Opaque mid gray.
		/// </summary>
		public static readonly Color Gray = new Color(0.5f, 0.5f, 0.5f, 1);
		/// <summary>
		/// No colour: all four parts 0, the same as default(Color).
		/// </summary>
		public static readonly Color None = new Color();

		/// <summary>
		/// Construct a colour from its four parts, each 0 to 1.
		/// </summary>
		public Color(float r, float g, float b, float a)
		{
			R = r;
			G = g;
			B = b;
			A = a;
		}

		/// <summary>
		/// The colour as OpenTK's Color4, for calls such as GL.ClearColor.
		/// </summary>
		public Color4 glColorFetcher { get { return new Color4(R, G, B, A); } }

		/// <summary>
		/// True when all four parts are equal.
		/// </summary>
		public static bool operator ==(Color a, Color b)
		{
			return a.R == b.R && a.G == b.G && a.B == b.B && a.A == b.A;
		}

		/// <summary>
		/// True when any part differs.
		/// </summary>
		public static bool operator !=(Color a, Color b)
		{
			return !(a == b);
		}

		/// <summary>
		/// True for a Color with the same four parts.
		/// </summary>
		public override bool Equals(object obj)
		{
			return obj is Color && this == (Color)obj;
		}

		/// <summary>
		/// Hash of the four parts.
		/// </summary>
		public override int GetHashCode()
		{
			return R.GetHashCode() ^ G.GetHashCode() * 3 ^ B.GetHashCode() * 7 ^ A.GetHashCode() * 13;
		}
	}
}
