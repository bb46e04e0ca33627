using System;
using System.Collections.Generic;
using OpenTK.Audio.OpenAL;

namespace TorvoTro.OFE.Audio
{
	/// <summary>
	/// Samples played on an OpenAL source: a whole clip (QueueClip) or a stream whose parts
	/// OnFreeBuffer hands over as AL buffers come free. The source and the AL buffers are taken
	/// when it plays and given back when it stops or ends. Float samples go to AL as 16-bit PCM.
	/// </summary>
	public class AudioBuffer
	{
		private int bufferCount;
		private int[] alBuffers;
		private List<int> freeBuffers = new List<int>();
		private AudioFormat format;
		private AudioClip clip;
		/// <summary>
		/// The clip has been queued since the last rewind, so it ends there unless looped.
		/// </summary>
		private bool clipIsQueued;
		/// <summary>
		/// The last part is queued: nothing more is asked for.
		/// </summary>
		private bool hasEnded;
		private bool isPaused;
		private float volume = 1;

		private bool isFading;
		private bool stopAfterFade;
		private float fadeFrom;
		private float fadeTarget;
		private float fadeSeconds;
		private float fadeTime;

		///<param name="bufferCount">How many AL buffers are queued on the source at most.</param>
		public AudioBuffer(int bufferCount, int sampleRate, AudioFormat format)
		{
			this.bufferCount = bufferCount;
			SetBuffers(sampleRate, format);
		}

		/// <summary>
		/// Called for the next part of a stream when an AL buffer is free; null means the stream
		/// has ended. While it is null, the queued clip is played.
		/// </summary>
		public Func<AudioClip> OnFreeBuffer { get; set; }

		///<summary>The channel whose source plays this buffer, or null. Channel sets it.</summary>
		public Channel Channel { get; internal set; }

		public int SampleRate { get; private set; }

		///<summary>Whether the queued clip starts again at its end.</summary>
		public bool IsLooped { get; set; }

		public bool IsPlaying
		{
			get { return Channel != null && !isPaused; }
		}

		public float Volume
		{
			get { return volume; }
			set
			{
				lock(Sound.threadLock)
				{
					volume = value;
					if(Channel != null) AL.Source(Channel.alSource, ALSourcef.Gain, value);
				}
			}
		}

		///<summary>Sets the sample rate and format of the parts to come.</summary>
		public void SetBuffers(int sampleRate, AudioFormat format)
		{
			SampleRate = sampleRate;
			this.format = format;
		}

		///<summary>Sets the whole clip to play (a sound effect).</summary>
		public void QueueClip(AudioClip clip)
		{
			lock(Sound.threadLock)
			{
				this.clip = clip;
				clipIsQueued = false;
			}
		}

		///<summary>Starts, or resumes after Pause. Nothing plays when no channel is free.</summary>
		public void Play()
		{
			lock(Sound.threadLock)
			{
				// A channel given by Channel.AttachToFree has no AL buffers yet: it starts here.
				if(Channel != null && alBuffers != null)
				{
					if(isPaused) AL.SourcePlay(Channel.alSource);
					isPaused = false;
					return;
				}

				// Channel checks the AL error state right after making a source.
				Sound.LogErrors();
				if(Channel == null && Channel.AttachToFree(this) == null) return;

				alBuffers = AL.GenBuffers(bufferCount);
				freeBuffers.AddRange(alBuffers);
				AL.Source(Channel.alSource, ALSourcef.Gain, volume);
				Sound.active.Add(this);
				hasEnded = false;
				refill();
				playOrFree();
			}
		}

		public void Pause()
		{
			lock(Sound.threadLock)
			{
				if(Channel != null && !isPaused)
				{
					AL.SourcePause(Channel.alSource);
					isPaused = true;
				}
			}
		}

		///<summary>Stops and gives the channel back; the clip plays from its start next time.</summary>
		public void Stop()
		{
			lock(Sound.threadLock)
			{
				FreeChannel();
				clipIsQueued = false;
			}
		}

		public void RewindAndPlay()
		{
			lock(Sound.threadLock)
			{
				Stop();
				Play();
			}
		}

		///<summary>Drops the parts already queued (after the stream has moved): as Stop does.</summary>
		public void ResetBuffers()
		{
			Stop();
		}

		///<summary>Moves the volume to the given one over the given seconds of logic steps.</summary>
		public void FadeTo(float volume, float seconds)
		{
			lock(Sound.threadLock)
			{
				fadeFrom = this.volume;
				fadeTarget = volume;
				fadeSeconds = seconds;
				fadeTime = 0;
				stopAfterFade = false;
				isFading = true;

				// Nothing is heard: the volume is set at once.
				if(Channel == null) endFade();
			}
		}

		///<summary>Fades to silence, then stops and takes back the volume it had before.</summary>
		public void FadeOut(float seconds)
		{
			lock(Sound.threadLock)
			{
				if(Channel == null) return;
				FadeTo(0, seconds);
				stopAfterFade = true;
			}
		}

		private void endFade()
		{
			if(!isFading) return;
			isFading = false;
			Volume = stopAfterFade ? fadeFrom : fadeTarget;
		}

		///<summary>Stops the source, deletes it and the AL buffers, and frees the channel.</summary>
		public void FreeChannel()
		{
			lock(Sound.threadLock)
			{
				if(Channel == null) return;

				endFade();
				int source = Channel.alSource;
				AL.SourceStop(source);
				AL.Source(source, ALSourcei.Buffer, 0);
				AL.DeleteSource(source);
				if(alBuffers != null) AL.DeleteBuffers(alBuffers);
				alBuffers = null;
				// Its source is gone: the channel's finalizer must not delete a later source that
				// gets the same name.
				GC.SuppressFinalize(Channel);

				Sound.active.Remove(this);
				freeBuffers.Clear();
				isPaused = false;
				Channel.Free();
			}
		}

		public void Dispose()
		{
			Stop();
		}

		///<summary>One logic step: the fade, then the buffers that AL has played, then the end.</summary>
		internal void Update()
		{
			if(isFading)
			{
				fadeTime += 1f / Core.SetLPS;

				if(fadeTime < fadeSeconds)
					Volume = Mather.Lerp(fadeFrom, fadeTarget, fadeTime / fadeSeconds);
				else if(stopAfterFade)
					Stop();
				else
					endFade();
			}

			if(Channel == null || isPaused) return;

			int source = Channel.alSource;
			// Read before the processed count: a source stopped here has played all it holds.
			bool stopped = AL.GetSourceState(source) == ALSourceState.Stopped;
			int processed;
			AL.GetSource(source, ALGetSourcei.BuffersProcessed, out processed);

			if(processed > 0)
			{
				freeBuffers.AddRange(AL.SourceUnqueueBuffers(source, processed));
				refill();
			}

			if(stopped) playOrFree();
		}

		///<summary>Fills the free AL buffers with the next parts and queues them.</summary>
		private void refill()
		{
			while(freeBuffers.Count > 0 && !hasEnded)
			{
				AudioClip part = OnFreeBuffer != null ? OnFreeBuffer() : nextClip();

				if(part == null)
				{
					hasEnded = true;
				}
				else if(part.Length == 0)
				{
					// Nothing for now; asked again next step.
					return;
				}
				else
				{
					short[] samples = new short[part.Length];

					for(int i = 0; i < samples.Length; i++)
						samples[i] = (short)(Mather.Clamp(part.Audio[i], -1f, 1f) * short.MaxValue);

					ALFormat alFormat = (format == AudioFormat.Mono8 || format == AudioFormat.Mono16) ? ALFormat.Mono16 : ALFormat.Stereo16;
					AL.BufferData(freeBuffers[0], alFormat, samples, samples.Length * 2, SampleRate);
					AL.SourceQueueBuffer(Channel.alSource, freeBuffers[0]);
					freeBuffers.RemoveAt(0);
				}
			}
		}

		private AudioClip nextClip()
		{
			if(clip == null || (clipIsQueued && !IsLooped)) return null;
			clipIsQueued = true;
			return clip;
		}

		///<summary>Plays what is queued, or gives the channel back when nothing is left.</summary>
		private void playOrFree()
		{
			int queued;
			AL.GetSource(Channel.alSource, ALGetSourcei.BuffersQueued, out queued);

			if(queued > 0)
				AL.SourcePlay(Channel.alSource);
			else
				FreeChannel();
		}
	}
}
