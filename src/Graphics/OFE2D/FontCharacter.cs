namespace TorvoTro.OFE.Graphics.OFE2D
{
	/// <summary>
	/// Where one character of a font lies on the font's image, and how far it advances.
	/// </summary>
	public struct FontCharacter
	{
		/// <summary>
		/// The character's code.
		/// </summary>
		public int Index;

		/// <summary>
		/// Left edge of the character on the image, in pixels.
		/// </summary>
		public int X;

		/// <summary>
		/// Top edge of the character on the image, in pixels.
		/// </summary>
		public int Y;

		/// <summary>
		/// Width of the character on the image, in pixels.
		/// </summary>
		public int SourceWidth;

		/// <summary>
		/// How far the character advances the text, in pixels.
		/// </summary>
		public float Width;
	}
}
