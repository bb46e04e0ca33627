namespace TorvoTro.OFE.Graphics
{
	/// <summary>
	/// Four vertex indices in order round a quad, sent as two triangles.
	/// </summary>
	public struct Quad
	{
		private int a, b, c, d;

		/// <summary>
		/// Create a quad from four indices into a vertex array, in order round its edge.
		/// </summary>
		public Quad(int a, int b, int c, int d)
		{
			this.a = a;
			this.b = b;
			this.c = c;
			this.d = d;
		}

		/// <summary>
		/// Send the quad's triangles (a, b, c) and (a, c, d) to the draw cycle.
		/// </summary>
		public void Out(Vertex[] vertices)
		{
			DrawCycle.Add(vertices[a], vertices[b], vertices[c]);
			DrawCycle.Add(vertices[a], vertices[c], vertices[d]);
		}
	}
}
