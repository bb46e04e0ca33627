using OpenTK;

namespace TorvoTro.OFE.Graphics
{
	/// <summary>
	/// A 4x4 transform read with row vectors (v' = v * M), so A * B applies A first, then B; the
	/// translation sits in M41, M42, M43. Rotations given to it are in revolutions.
	/// </summary>
	public struct Matrix
	{
		public float M11, M12, M13, M14;
		public float M21, M22, M23, M24;
		public float M31, M32, M33, M34;
		public float M41, M42, M43, M44;

		/// <summary>
		/// The matrix that changes nothing.
		/// </summary>
		public static readonly Matrix Identity = from(Matrix4.Identity);

		private static Matrix from(Matrix4 m)
		{
			Matrix r;
			r.M11 = m.M11; r.M12 = m.M12; r.M13 = m.M13; r.M14 = m.M14;
			r.M21 = m.M21; r.M22 = m.M22; r.M23 = m.M23; r.M24 = m.M24;
			r.M31 = m.M31; r.M32 = m.M32; r.M33 = m.M33; r.M34 = m.M34;
			r.M41 = m.M41; r.M42 = m.M42; r.M43 = m.M43; r.M44 = m.M44;
			return r;
		}

		private Matrix4 toGL()
		{
			return new Matrix4(M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44);
		}

		private static Vector3 toGL(Vector v)
		{
			return new Vector3(v.X, v.Y, v.Z);
		}

		/// <summary>
		/// Applies a first, then b.
		/// </summary>
		public static Matrix operator *(Matrix a, Matrix b)
		{
			return from(a.toGL() * b.toGL());
		}

		/// <summary>
		/// Scales by x, y and z along the axes.
		/// </summary>
		public static Matrix CreateScale(float x, float y, float z)
		{
			return from(Matrix4.CreateScale(x, y, z));
		}

		/// <summary>
		/// Moves by (x, y, z).
		/// </summary>
		public static Matrix CreateTranslation(float x, float y, float z)
		{
			return from(Matrix4.CreateTranslation(x, y, z));
		}

		/// <summary>
		/// Scales X and Y by the same factor; Z is left as it is.
		/// </summary>
		public static Matrix Create2dScale(float scale)
		{
			return CreateScale(scale, scale, 1);
		}

		/// <summary>
		/// Moves by (x, y) in the plane.
		/// </summary>
		public static Matrix Create2dTranslation(float x, float y)
		{
			return CreateTranslation(x, y, 0);
		}

		/// <summary>
		/// Turns about the Z axis by the given revolutions, from +X towards +Y: 0.25 takes (1, 0)
		/// to (0, 1), as GL.Rotate does with 90 degrees about +Z.
		/// </summary>
		public static Matrix Create2dRotation(float revolutions)
		{
			return from(Matrix4.CreateRotationZ(Mather.RevolutionsToRadians(revolutions)));
		}

		/// <summary>
		/// Turns by roll about Y (forward), then pitch about X, then yaw about Z (up), each in
		/// revolutions.
		/// </summary>
		public static Matrix CreateFromYawPitchRoll(float yaw, float pitch, float roll)
		{
			return from(Matrix4.CreateRotationY(Mather.RevolutionsToRadians(roll)) *
				Matrix4.CreateRotationX(Mather.RevolutionsToRadians(pitch)) *
				Matrix4.CreateRotationZ(Mather.RevolutionsToRadians(yaw)));
		}

		/// <summary>
		/// A perspective projection; fieldOfView is the vertical angle in degrees.
		/// </summary>
		public static Matrix CreatePerspectiveFOV(float fieldOfView, float aspectRatio, float near, float far)
		{
			return from(Matrix4.CreatePerspectiveFieldOfView(Mather.DegreesToRadians(fieldOfView), aspectRatio, near, far));
		}

		/// <summary>
		/// A view from eye towards target, with up giving which way is up; the eye looks down -Z
		/// of the result.
		/// </summary>
		public static Matrix CreateLookAt(Vector eye, Vector target, Vector up)
		{
			return from(Matrix4.LookAt(toGL(eye), toGL(target), toGL(up)));
		}

		/// <summary>
		/// The matrix that undoes this one. A matrix with no inverse comes back unchanged, or OpenTK
		/// throws InvalidOperationException for it.
		/// </summary>
		public static Matrix Invert(Matrix matrix)
		{
			return from(Matrix4.Invert(matrix.toGL()));
		}

		/// <summary>
		/// The translation: where the origin ends up.
		/// </summary>
		public Vector GetTranslation()
		{
			return new Vector(M41, M42, M43);
		}

		/// <summary>
		/// The scale along each axis of a scale-rotation-translation product: the length of each
		/// of the first three rows.
		/// </summary>
		public Vector GetScale()
		{
			return new Vector(Mather.Sqrt(M11 * M11 + M12 * M12 + M13 * M13),
				Mather.Sqrt(M21 * M21 + M22 * M22 + M23 * M23),
				Mather.Sqrt(M31 * M31 + M32 * M32 + M33 * M33));
		}

		/// <summary>
		/// The rotation in degrees about X, Y and Z, for GL.Rotate: turning about Z first, then Y,
		/// then X gives this matrix's rotation. Z alone is the 2D rotation, from +X towards +Y.
		/// </summary>
		public Vector GetRotation()
		{
			Vector s = GetScale();
			float y = Mather.Asin(Mather.Clamp(M31 / s.Z, -1, 1));
			float x = Mather.Atan2(-M32 / s.Z, M33 / s.Z);
			float z = Mather.Atan2(-M21 / s.Y, M11 / s.X);
			return new Vector(Mather.RadiansToDegrees(x), Mather.RadiansToDegrees(y), Mather.RadiansToDegrees(z));
		}
	}
}
