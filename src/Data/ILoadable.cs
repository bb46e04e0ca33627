using System;

namespace TorvoTro.OFE.Data
{
	///<summary>Something that Grunt loads on its background thread.</summary>
	public interface ILoadable
	{
		///<summary>The file to load.</summary>
		string PathAndFilename { get; }

		///<summary>True once the load has finished.</summary>
		bool IsLoaded { get; }

		///<summary>Called by Grunt once LoadNow has finished and IsLoaded is true.</summary>
		EventHandler OnLoaded { get; set; }

		///<summary>Loads the file at once, on the calling thread.</summary>
		void LoadNow();
	}
}
