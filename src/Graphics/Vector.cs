namespace TorvoTro.OFE.Graphics
{
	/// <summary>
	/// A 3D point or direction. Z is height: things move over the ground in X and Y.
	/// </summary>
	public struct Vector
	{
		public float X;
		public float Y;
		public float Z;

		/// <summary>
		/// (0, 0, 0).
		/// </summary>
		public static readonly Vector Zero = new Vector(0, 0, 0);
		/// <summary>
		/// (0, 0, 1): straight up.
		/// </summary>
		public static readonly Vector Up = new Vector(0, 0, 1);

		/// <summary>
		/// Construct a vector from its three parts.
		/// </summary>
		public Vector(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		/// <summary>
		/// The dot product: the sum of the products of the parts.
		/// </summary>
		public static float Dot(Vector a, Vector b)
		{
			return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
		}

		/// <summary>
		/// The cross product: a vector at right angles to both, by the right-hand rule.
		/// </summary>
		public static Vector Cross(Vector a, Vector b)
		{
			return new Vector(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
		}

		/// <summary>
		/// The straight-line distance between two points.
		/// </summary>
		public static float Distance(Vector a, Vector b)
		{
			Vector d = a - b;
			return Mather.Sqrt(Dot(d, d));
		}

		/// <summary>
		/// Scales each part by the factor.
		/// </summary>
		public static Vector Multiply(float factor, Vector v)
		{
			return new Vector(factor * v.X, factor * v.Y, factor * v.Z);
		}

		/// <summary>
		/// Transforms the point by the matrix as a row vector with w = 1, so the matrix's
		/// translation applies.
		/// </summary>
		public static Vector Transform(Vector v, Matrix m)
		{
			return new Vector(
				v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + m.M41,
				v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + m.M42,
				v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + m.M43);
		}

		/// <summary>
		/// Transforms the point by the matrix; the same as Transform(v, m).
		/// </summary>
		public static Vector operator *(Vector v, Matrix m)
		{
			return Transform(v, m);
		}

		/// <summary>
		/// Adds the parts one by one.
		/// </summary>
		public static Vector operator +(Vector a, Vector b)
		{
			return new Vector(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		}

		/// <summary>
		/// Subtracts the parts one by one.
		/// </summary>
		public static Vector operator -(Vector a, Vector b)
		{
			return new Vector(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		}

		/// <summary>
		/// True when all three parts are equal.
		/// </summary>
		public static bool operator ==(Vector a, Vector b)
		{
			return a.X == b.X && a.Y == b.Y && a.Z == b.Z;
		}

		/// <summary>
		/// True when any part differs.
		/// </summary>
		public static bool operator !=(Vector a, Vector b)
		{
			return !(a == b);
		}

		/// <summary>
		/// True for a Vector with the same three parts.
		/// </summary>
		public override bool Equals(object obj)
		{
			return obj is Vector && this == (Vector)obj;
		}

		/// <summary>
		/// Hash of the three parts.
		/// </summary>
		public override int GetHashCode()
		{
			return X.GetHashCode() ^ Y.GetHashCode() * 3 ^ Z.GetHashCode() * 7;
		}
	}
}
