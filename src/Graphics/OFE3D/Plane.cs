/*
 * A plane stored as a normal and a distance, with a transform that treats those four values as a
 * row vector multiplied by a 4x4 matrix.
 */
namespace TorvoTro.OFE.Graphics.OFE3D
{
	public struct Plane
	{
		public float Distance;

		public Vector Normal;

		public Plane(Vector normal, float distance)
		{
			this.Normal = normal;
			this.Distance = distance;
		}

		/// <summary>
		/// Each output value is the dot product of (Nx, Ny, Nz, D) with one matrix column. With the
		/// identity matrix the plane comes back unchanged.
		/// </summary>
		public static Plane Transform(Plane plane, Matrix matrix)
		{
			Plane result = new Plane();
			result.Normal.X = plane.Normal.X * matrix.M11 + plane.Normal.Y * matrix.M21 + plane.Normal.Z * matrix.M31 + plane.Distance * matrix.M41;
			result.Normal.Y = plane.Normal.X * matrix.M12 + plane.Normal.Y * matrix.M22 + plane.Normal.Z * matrix.M32 + plane.Distance * matrix.M42;
			result.Normal.Z = plane.Normal.X * matrix.M13 + plane.Normal.Y * matrix.M23 + plane.Normal.Z * matrix.M33 + plane.Distance * matrix.M43;
			result.Distance = plane.Normal.X * matrix.M14 + plane.Normal.Y * matrix.M24 + plane.Normal.Z * matrix.M34 + plane.Distance * matrix.M44;
			return result;
		}
	}
}
