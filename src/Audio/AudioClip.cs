/*
 * Holds a block of float audio samples with index access and a shared empty instance, and copies
 * between clips only up to the shorter clip's length.
 */
using System;
using OpenTK.Audio.OpenAL;
using TorvoTro.OFE;
using TorvoTro.OFE.Graphics.OFE3D;

namespace TorvoTro.OFE.Audio
{
	public class AudioClip
	{
		public float[] Audio;

		public AudioClip(long length)
		{
			Audio = new float[length];
		}

		public float this[int index]
		{
			get { return Audio[index]; }
			set { Audio[index] = value; }
		}

		public long Length
		{
			get { return Audio.Length; }
		}

		public static readonly AudioClip Empty = new AudioClip(0);

		/// <summary>
		/// Duration is sample count divided by rate, so 88200 samples at 44100 gives 2 seconds.
		/// </summary>
		public TimeSpan LengthAtRate(int sampleRate)
		{
			return TimeSpan.FromSeconds((double)Length / sampleRate);
		}

		public void CopyFrom(AudioClip clip)
		{
			for (int i = 0; i < Length; i++)
			{
				if (i >= clip.Length) return;
				Audio[i] = clip.Audio[i];
			}
		}

		public void CopyTo(AudioClip clip)
		{
			clip.CopyFrom(this);
		}
		
	}
}
