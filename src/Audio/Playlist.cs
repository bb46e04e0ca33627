/*
 * Holds playlist items in a private list; the filename constructor runs Load, which reads that
 * file into a DataTree through DataTree.LoadFrom.
 */
using System.Collections.Generic;

namespace TorvoTro.OFE.Audio
{
	public class Playlist
	{
		private List<PlaylistItem>			all
		{
			get; set;
		}
		
		public Playlist()
		{

		}

		public Playlist(string filename)
		{
			this.Load(filename);
		}
		
		public void Add(PlaylistItem item)
		{
			
		}

		public void Load(string filename)
		{
			var data = TorvoTro.OFE.Data.DataTree.LoadFrom(filename);
		}
	}

}
