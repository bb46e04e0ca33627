namespace TorvoTro.OFE.Graphics
{
	/// <summary>
	/// Which way a graphic or tile is mirrored.
	/// </summary>
	public enum Flip
	{
		None,
		Horizontal,
		Vertical,
		Both
	}
}
