/*
 * A streamed sound that sets itself to loop when it is built.
 */
namespace TorvoTro.OFE.Audio
{
	public class Song : StreamedSFX
	{
		public Song(string filename) : base(filename)
		{
			IsLooped = true;
		}
	}
}
