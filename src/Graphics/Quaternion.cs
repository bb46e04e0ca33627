namespace TorvoTro.OFE.Graphics
{
	/// <summary>
	/// A rotation stored as four components; (0, 0, 0, 1) is no rotation.
	/// </summary>
	public struct Quaternion
	{
		public float X;
		public float Y;
		public float Z;
		public float W;

		/// <summary>
		/// Construct a quaternion from its four components.
		/// </summary>
		public Quaternion(float x, float y, float z, float w)
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}
	}
}
