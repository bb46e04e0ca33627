using System.Collections.Generic;

namespace TorvoTro.OFE.Audio
{
	/// <summary>
	/// A group of sound effects: each SFX joins the soundscape it is made with, and SetSoundscape
	/// moves it to another.
	/// </summary>
	public class Soundscape
	{
		/// <summary>
		/// The sounds in this soundscape.
		/// </summary>
		internal List<SFX> sounds = new List<SFX>();

		public void AddSound(SFX sound)
		{
			sounds.Add(sound);
		}

		public void RemoveSound(SFX sound)
		{
			sounds.Remove(sound);
		}
	}
}
