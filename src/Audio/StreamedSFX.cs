/*
 * Streams an Ogg Vorbis file through an audio buffer that calls update whenever it needs more
 * samples. The constructor queues the object with Grunt, and LoadNow does the loading. LoadNow
 * opens the file with NVorbis, applies any position PlayFrom asked for earlier, sets the buffer's
 * rate and format, and starts playback if Play or PlayFrom ran before loading finished. Each
 * update decodes one refill into an AudioClip and seeks back to LoopPoint when a looped stream
 * ends. threadLock guards the loaded and queued flags, and the static vorbisLock guards the reader
 * while it is created, while it decodes, and during the seeks made by PlayFrom, Stop and update.
 */
using System;

namespace TorvoTro.OFE.Audio
{
	public class StreamedSFX : IDisposable, TorvoTro.OFE.Data.ILoadable
	{
		protected bool disposed = false;
		/// <summary>
		/// Multiplied by the buffer's sample rate to give the float count each refill asks for, so
		/// 1.0 at 44100 Hz requests 44100 floats.
		/// </summary>
		private const float bufferLength = 1.0f;
		/// <summary>
		/// Set when the file is missing or cannot be opened; update then returns only empty clips.
		/// </summary>
		private bool fileWasBad = false;
		private bool isLoaded = false;
		/// <summary>
		/// Records a Play or PlayFrom made before loading; LoadNow plays it and then clears it.
		/// </summary>
		private bool isQueued = false;
		private AudioFormat audioFormat;
		private AudioBuffer buffer;
		private NVorbis.VorbisReader vorbisReader;
		private object onLoadedLock;
		private EventHandler onLoaded;
		/// <summary>
		/// Start position from a PlayFrom made before loading; stays zero if none was made.
		/// </summary>
		private TimeSpan queuedFrom;
		private object threadLock = new object();

		public StreamedSFX(string filename)
		{
			// These rate and format values apply until resetBuffers sets the file's own values
			// after loading.
			buffer = new AudioBuffer(3, 44100, AudioFormat.Stereo16);
			// The buffer pulls its audio through update, so the decoder is driven by playback and
			// not by a loop here.
			buffer.OnFreeBuffer = update;

			PathAndFilename = filename;

			isLoaded = false;
			IsLooped = false;
			
			onLoadedLock = new object();

			TorvoTro.OFE.Data.Grunt.Enqueue(this);
		}

		public void Dispose()
		{
			// Pausing first clears any queued start and halts the buffer before the reader and
			// buffer are released.
			Pause();
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		/// <summary>
		/// Managed members are released only when Dispose calls this; the finalizer passes false
		/// and just marks the object disposed.
		/// </summary>
		protected void Dispose(bool dispose)
		{
			if (disposed) return;
			
			if (dispose)
			{
				if (vorbisReader != null) vorbisReader.Dispose();
				buffer.Dispose();
			}

			disposed = true;
		}
		
		~StreamedSFX()
		{
			Dispose(false);
		}
		
		public bool FileWasBad
		{
			get { return fileWasBad; }
		}

		public bool IsLoaded
		{
			get { return isLoaded; }
		}

		public AudioFormat AudioFormat
		{
			get { return audioFormat; }
		}
		
		/// <summary>
		/// Picks a format from the channel count; any count other than 1 or 2 logs a failure and
		/// leaves the buffer's settings unchanged.
		/// </summary>
		private void resetBuffers()
		{
			if (vorbisReader == null) return;

			switch (vorbisReader.Channels)
			{
				case 1:
					audioFormat = vorbisReader.SampleRate == 8 ? AudioFormat.Mono8 : AudioFormat.Mono16;
					break;
				case 2:
					audioFormat = vorbisReader.SampleRate == 8 ? AudioFormat.Stereo8 : AudioFormat.Stereo16;
					break;
				default:
					Debug.LogFailure("\"" + PathAndFilename + "\" contains unsupported wave data.");
					return;
			}

			buffer.SetBuffers(vorbisReader.SampleRate, audioFormat);
		}
		
		public string PathAndFilename { get; set; }
		
		/// <summary>
		/// The setter replaces the stored handler rather than adding to it, and if loading has
		/// already finished it calls the handler at once instead of storing it.
		/// </summary>
		public EventHandler OnLoaded
		{
			get
			{
				lock (onLoadedLock)
				{
					return onLoaded;
				}
			}
			set
			{
				lock (onLoadedLock)
				{
					if (IsLoaded)
					{
						value(this, EventArgs.Empty);
					}
					else
					{
						onLoaded = value;
					}
				}
			}
		}

		/// <summary>
		/// Both failure paths still mark the sound loaded, so later Play calls reach the buffer,
		/// where update only returns empty clips.
		/// </summary>
		public void LoadNow()
		{
			if (disposed) return;
			
			HadError = false;

			if (!string.IsNullOrEmpty(PathAndFilename))
			{
				Debug.Log("Attempting to load audio file " + PathAndFilename + "...");
				
				// Make sure it's not playing
				buffer.Stop();

				// PathAndFilename is given without an extension; ".ogg" is appended to the path
				// under Grunt.FullPath.
				if (!System.IO.File.Exists(System.IO.Path.Combine(TorvoTro.OFE.Data.Grunt.FullPath, PathAndFilename) + ".ogg"))
				{
					Debug.LogFailure("The audio file " + PathAndFilename + ".ogg does not exist!");
					isLoaded = true;
					fileWasBad = true;
					isQueued = false;
					return;
				}
				
				// Load the file
				lock (vorbisLock)
				{
					try
					{
						vorbisReader = new NVorbis.VorbisReader(System.IO.Path.Combine(TorvoTro.OFE.Data.Grunt.FullPath, PathAndFilename) + ".ogg");
						fileWasBad = false;
					}
					catch
					{
						vorbisReader = null;
						Debug.LogFailure("Error on initial load of audio file " + PathAndFilename + ".ogg!");
						HadError = true;
						fileWasBad = true;
						isLoaded = true;
						isQueued = false;
						return;
					}
				}
				
				lock (threadLock)
				{
					// The flag is set under threadLock, so each Play either queues before this
					// point or plays directly after it; no call falls between the two.
					isLoaded = true;

					try
					{
						// Applies the position asked for by PlayFrom before the load finished. It
						// is zero if none was asked for, where a new reader already is.
						if (vorbisReader.DecodedTime != queuedFrom)
							vorbisReader.DecodedTime = queuedFrom;
					}
					catch
					{
						Debug.LogFailure("Audio file " + PathAndFilename + " could not assign queued time!");
						HadError = true;
					}
					
					resetBuffers();

					if (isQueued)
					{
						Play();
						isQueued = false;
					}
				}
				
				Debug.LogSuccess("Audio file " + PathAndFilename + ".ogg successfully loaded!");
			}
			else
			{
				Debug.Log("A null or empty file name was requested for audio playback. No action taken.");
			}
		}

		public float Volume
		{
			get { return buffer.Volume; }
			set { buffer.Volume = value; }
		}

		public void FadeTo(float volume, float seconds)
		{
			buffer.FadeTo(volume, seconds);
		}

		public void FadeOut()
		{
			FadeOut(2.0f);
		}

		public void FadeOut(float seconds)
		{
			// Before loading there is nothing to fade, so this falls back to Stop, which also
			// cancels a queued start.
			if (IsLoaded)
				buffer.FadeOut(seconds);
			else
				Stop();
		}
		
		public bool IsPlaying
		{
			get { return buffer.IsPlaying; }
		}
		
		public bool IsPlayingOrQueued
		{
			// True while sound is playing or while a start is waiting for the load.
			get { if (IsPlaying || isQueued) return true; else return false; }
		}
		
		public TimeSpan Location
		{
			get
			{
				// Reports the decoder's position, which is zero before loading or after a failed
				// open.
				if (vorbisReader != null)
					return vorbisReader.DecodedTime;
				else
					return TimeSpan.Zero;
			}
		}
		
		public bool HadError { get; private set; }

		public bool IsLooped { get; set; }

		public TimeSpan LoopPoint { get; set; }

		public void Play()
		{
			lock (threadLock)
			{
				// Before loading, only the wish to play is recorded; LoadNow acts on it.
				if (!isLoaded)
					isQueued = true;
				else
					buffer.Play();
			}
		}

		public void PlayFrom(TimeSpan position)
		{
			lock (threadLock)
			{
				Debug.Log("Audio queued to position " + position);

				if (!isLoaded)
				{
					isQueued = true;
					queuedFrom = position;
				}
				else
				{
					// Seeks first, under vorbisLock as a refill may be reading, then drops any
					// buffered audio decoded from the old position.
					if (vorbisReader != null)
						lock (vorbisLock)
							vorbisReader.DecodedTime = position;
					buffer.ResetBuffers();
					Play();
				}
			}
		}

		public void PlayFromBeginning()
		{
			PlayFrom(TimeSpan.Zero);
		}

		public void Pause()
		{
			lock (threadLock)
			{
				// Clearing the flag means a Pause before loading cancels a pending Play.
				isQueued = false;
				if (isLoaded)
					buffer.Pause();
			}
		}

		public void Stop()
		{
			lock (threadLock)
			{
				// Not yet loaded: drops any queued start.
				if (!isLoaded)
				{
					isQueued = false;
					buffer.Stop();
				}
				else if (vorbisReader != null)
				{
					// Loaded: halts output, rewinds the reader to zero and drops buffered audio,
					// so the next Play starts from the beginning.
					buffer.Stop();
					
					try
					{
						lock (vorbisLock)
							if (vorbisReader.DecodedTime != TimeSpan.Zero)
								vorbisReader.DecodedTime = TimeSpan.Zero;
					}
					catch
					{
						Debug.LogFailure("Audio file " + PathAndFilename + " could not reset time!");
						HadError = true;
					}

					buffer.ResetBuffers();
				}
			}
		}

		/// <summary>
		/// Static, so decoding and seeking on every StreamedSFX instance run one at a time.
		/// </summary>
		private static object vorbisLock = new object();

		/// <summary>
		/// Returns AudioClip.Empty for a bad or unopened file or a read error, null at the end of a
		/// non-looping stream, and otherwise a clip of decoded samples.
		/// </summary>
		private AudioClip update()
		{
			AudioClip myAudio;

			if (fileWasBad)
			{
				return AudioClip.Empty;
			}

			if (vorbisReader == null) return AudioClip.Empty;

			myAudio = new AudioClip(Mather.Floor(buffer.SampleRate * bufferLength));

			int samplesRead;

			lock (vorbisLock)
			{
				try
				{
					samplesRead = vorbisReader.ReadSamples(myAudio.Audio, 0, Mather.Floor(buffer.SampleRate * bufferLength));
				}
				catch
				{
					Debug.LogFailure("Audio stream reader for " + PathAndFilename + " threw an exception!");
					HadError = true;
					return AudioClip.Empty;
				}
			}

			// A short read means the stream ended. For example, if 44100 floats are requested and
			// 1000 are read, the result is a 1000-float clip.
			if (samplesRead < myAudio.Length)
			{
				AudioClip newAudio = new AudioClip(samplesRead);
				newAudio.CopyFrom(myAudio);
				myAudio = newAudio;

				// When looped, the reader seeks to LoopPoint so the next refill continues from
				// there. When not looped, the partial clip plays and null follows it.
				if (IsLooped)
					lock (vorbisLock)
						vorbisReader.DecodedTime = LoopPoint;
				else if (samplesRead == 0)
					return null;
			}

			return myAudio;
		}
	}
}
