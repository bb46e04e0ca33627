using System.Collections.Generic;

namespace TorvoTro.OFE.Graphics.OFE3D
{
	/// <summary>
	/// A set of triangles in model space that moves with its parent bone.
	/// </summary>
	public class Mesh
	{
		public Entity ParentBone;

		public Vector[] Vertices;

		public List<Polygon> Polygons = new List<Polygon>();
	}

	/// <summary>
	/// One triangle of a mesh, given as three indices into the mesh's Vertices.
	/// </summary>
	public struct Polygon
	{
		public int V1;
		public int V2;
		public int V3;

		public Polygon(int v1, int v2, int v3)
		{
			V1 = v1;
			V2 = v2;
			V3 = v3;
		}
	}
}
