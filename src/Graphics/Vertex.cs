namespace TorvoTro.OFE.Graphics
{
	/// <summary>
	/// One corner of a polygon sent through the draw cycle.
	/// </summary>
	public class Vertex
	{
		/// <summary>
		/// Position of the vertex.
		/// </summary>
		public Vector Position;

		/// <summary>
		/// Color of the vertex; a texture is tinted by it.
		/// </summary>
		public Color Color;

		/// <summary>
		/// Texture coordinates, 0 to 1 across the texture.
		/// </summary>
		public Coord TextureCoords;

		/// <summary>
		/// Create a white vertex at (0, 0, 0), which shows a texture as it is.
		/// </summary>
		public Vertex()
		{
			Color = new Color(1, 1, 1, 1);
		}

		/// <summary>
		/// Create a vertex of a color at a position.
		/// </summary>
		public Vertex(float x, float y, float z, Color color)
		{
			Position = new Vector(x, y, z);
			Color = color;
		}

		/// <summary>
		/// X coordinate of the position.
		/// </summary>
		public float X
		{
			get { return Position.X; }
		}

		/// <summary>
		/// Y coordinate of the position.
		/// </summary>
		public float Y
		{
			get { return Position.Y; }
		}

		/// <summary>
		/// Z coordinate of the position.
		/// </summary>
		public float Z
		{
			get { return Position.Z; }
		}

		/// <summary>
		/// Set the position and the texture coordinates.
		/// </summary>
		public void Set(float x, float y, float z, float u, float v)
		{
			Position = new Vector(x, y, z);
			TextureCoords = new Coord(u, v);
		}

		/// <summary>
		/// Copy the position, color and texture coordinates of another vertex.
		/// </summary>
		public void CopyFrom(Vertex vertex)
		{
			Position = vertex.Position;
			Color = vertex.Color;
			TextureCoords = vertex.TextureCoords;
		}
	}
}
