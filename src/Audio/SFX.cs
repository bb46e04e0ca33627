using System;
using System.Collections.Generic;
using System.IO;

using TorvoTro.OFE.Data;

namespace TorvoTro.OFE.Audio
{
    /// <summary>
    /// A sound effect loaded on the loader thread; Play or PlayLooped before loading finishes are
    /// remembered and started once loading completes.
    /// </summary>
    public class SFX : ILoadable
    {
        private bool isDisposed;
        private AudioBuffer buffer;
        private AudioClip clip;
        private Soundscape soundscape;

        #region Loader details

        private bool isLoaded = false;
        private bool fileWasBad = false;
        private int channels;
        private int bitsPerSample;
        private int sampleRate;

        public object threadLock = new object();
        private object onLoadedLock = new object();
        private EventHandler onLoaded;
        private bool isQueued;

        #endregion

        public string PathAndFilename { get; set; }

        public SFX(Soundscape soundscape, string file)
        {
            // Placeholder buffer until the file is read; readWave resets it to the file's sample
            // rate.
            buffer = new AudioBuffer(5, 44100, AudioFormat.Stereo16);
            clip = AudioClip.Empty;

            SetSoundscape(soundscape);
            FromFile(file);
        }

        /// <summary>
        /// The finalizer passes false, so the buffer and soundscape link are left untouched from
        /// the finalizer thread.
        /// </summary>
        ~SFX()
        {
            if (!isDisposed) dispose(false);
        }

        public void Dispose()
        {
            dispose(true);
        }

        private void dispose(bool disposeManaged)
        {
            if (isDisposed) return;

            if (disposeManaged)
            {
                Stop();

                if (Soundscape != null)
                {
                    Soundscape.RemoveSound(this);
                    soundscape = null;
                }

                buffer.Dispose();
            }

            isDisposed = true;
            GC.SuppressFinalize(this);
        }

        public Soundscape Soundscape { get { return soundscape; } }

        /// <summary>
        /// Passing null only detaches from the current soundscape; the old reference is still kept
        /// in the field.
        /// </summary>
        public void SetSoundscape(Soundscape soundscape)
        {
            if (this.soundscape != null)
                this.soundscape.RemoveSound(this);

            if (soundscape != null)
            {
                this.soundscape = soundscape;
                this.soundscape.AddSound(this);
            }
        }

        public bool IsLoaded { get { return isLoaded; } }
        public bool FileWasBad { get { return fileWasBad; } }

        public EventHandler OnLoaded
        {
            get
            {
                lock (onLoadedLock)
                    return onLoaded;
            }
            // Assigning after loading runs the handler at once instead of storing it, so a late
            // subscriber is never missed.
            set
            {
                lock (onLoadedLock)
                    if (IsLoaded)
                        value(this, EventArgs.Empty);
                    else
                        onLoaded = value;
            }
        }

        /// <summary>
        /// Resets the loaded flag before queueing, so play calls made until the reload finishes are
        /// queued rather than played on the old clip.
        /// </summary>
        public void FromFile(string file)
        {
            isLoaded = false;
            PathAndFilename = file;

            Debug.Log("A sound effect has requested file \"" + file + "\".");

            Grunt.Enqueue(this);
        }

        public void LoadNow()
        {
            if (isDisposed) return;

            Debug.Log("Grunt has begun loading audio file \"" + PathAndFilename + "\"...");
            buffer.Stop();

            Stream stream;

            // The ".wav" extension is always appended, so PathAndFilename must be given without
            // it.
            if (!File.Exists(Path.Combine(Grunt.FullPath, PathAndFilename) + ".wav"))
            {
                fileWasBad = true;
                Debug.LogFailure("Grunt could not find audio file \"" + PathAndFilename + "\".");
            }
            else
            {
                stream = File.Open(Path.Combine(Grunt.FullPath, PathAndFilename) + ".wav", FileMode.Open, FileAccess.Read, FileShare.Read);

                if (stream == null)
                {
                    fileWasBad = true;
                    Debug.LogFailure("Grunt could not open audio file \"" + PathAndFilename + "\".");
                }
                else
                {
                    readWave(stream);
                }

                stream.Close();
            }

            // A missing file still ends as loaded, so queued play calls are consumed and play an
            // empty clip rather than waiting forever.
            lock (threadLock)
            {
                isLoaded = true;

                if (isQueued)
                {
                    isQueued = false;

                    if (IsLooped)
                        PlayLooped();
                    else
                        Play();
                }
            }
        }

        /// <summary>
        /// Expects the "fmt " chunk right after the header and a 16-byte format block followed
        /// directly by "data"; other chunk layouts are rejected, and leave FileWasBad set.
        /// </summary>
        private void readWave(Stream stream)
        {
            fileWasBad = true;

            using (BinaryReader br = new BinaryReader(stream))
            {
                // First four bytes should be "RIFF".
                string riffID = new string(br.ReadChars(4));

                if (riffID != "RIFF")
                {
                    Debug.LogFailure("\"" + PathAndFilename + "\" is not a valid wave file.");
                    return;
                }

                // Fetch the total size of the data.
                int size = br.ReadInt32();

                // Next four bytes should be "WAVE".
                string wavID = new string(br.ReadChars(4));

                if (wavID != "WAVE")
                {
                    Debug.LogFailure("\"" + PathAndFilename + "\" is not a valid wave file.");
                    return;
                }

                // Next four bytes should be "fmt ".
                string fmtID = new string(br.ReadChars(4));

                if (fmtID != "fmt ")
                {
                    Debug.LogFailure("\"" + PathAndFilename + "\" is not a valid wave file.");
                    return;
                }

                // Fetch the size of this chunk's data (generally, an integer of 16, or an error).
                int fmtSize = br.ReadInt32();

                // Fetch the format type. Should be "1".
                int fmtFormat = br.ReadInt16();

                // Fetch the number of channels.
                channels = br.ReadInt16();

                // Fetch the sample rate.
                sampleRate = br.ReadInt32();

                // Fetch the byte rate.
                int fmtByteRate = br.ReadInt32();

                // Fetch the "block align".
                int fmtBlockAlign = br.ReadInt16();

                // Get the "bit precision", or number of bits per sample.
                bitsPerSample = br.ReadInt16();

                string dataID = new string(br.ReadChars(4));

                if (dataID != "data")
                {
                    Debug.LogFailure("\"" + PathAndFilename + "\" is not a valid wave file.");
                    return;
                }

                // Fetch the size of the data payload.
                int dataSize = br.ReadInt32();

                // Read the data payload.
                byte[] data;

                try
                {
                    data = br.ReadBytes(dataSize);
                }
                catch
                {
                    Debug.LogFailure("Wave data was smaller than reported.");
                    // Falls back to reading whatever remains of the stream.
                    data = br.ReadBytes((int)br.BaseStream.Length);
                }

                AudioFormat format;

                switch (channels)
                {
                    case 1:
                        format = (bitsPerSample == 8) ? AudioFormat.Mono8 : AudioFormat.Mono16;
                        break;
                    case 2:
                        format = (bitsPerSample == 8) ? AudioFormat.Stereo8 : AudioFormat.Stereo16;
                        break;
                    default:
                        Debug.LogFailure("\"" + PathAndFilename + "\" contains unsupported wave data.");
                        return;
                }

                int i;

                // If this had an 8-bit sample length, then...
                if (bitsPerSample == 8)
                {
                    // Load the number of 8-bit bytes in the data payload.
                    clip = new AudioClip(data.Length);

                    // For each of our bytes to be loaded,
                    for (i = 0; i < clip.Length; i++)
                    {
                        // ... convert the byte to a float and store it in the clip.
                        clip.Audio[i] = ((float)(data[i] - 127) / 255) * 2f;
                    }
                }

                    // If this had a 16-bit sample length, then...
                else if (bitsPerSample == 16)
                {
                    // Load the number of 16-bit bytes in the data payload.
                    clip = new AudioClip(data.Length / 2);

                    // For each of our bytes to be loaded,
                    for (i = 0; i < clip.Length; i++)
                    {
                        // ... convert the short to a float and store it in the clip.
                        clip.Audio[i] = (float)BitConverter.ToInt16(data, i * 2) / short.MaxValue;
                    }
                }

                // If the audio only had one channel, then do a little hackery here.
                // We're converting this audio load into stereo, because the buffer
                // must use that data structure.
                if (format == AudioFormat.Mono8 || format == AudioFormat.Mono16)
                {
                    // The local shadows the field on purpose: it holds the mono samples while the
                    // field is replaced by the doubled stereo clip.
                    AudioClip clip = this.clip;
                    this.clip = new AudioClip(clip.Length * 2);

                    for (i = 0; i < clip.Length; i++)
                    {
                        this.clip[i * 2] = clip[i];		// Left.
                        this.clip[i * 2 + 1] = clip[i];	// Right.
                    }

                    if (format == AudioFormat.Mono8) format = AudioFormat.Stereo8;
                    else if (format == AudioFormat.Mono16) format = AudioFormat.Stereo16;
                }

                // Always declared as 16-bit stereo, since samples are already converted to floats
                // and mono is duplicated into two channels.
                buffer.SetBuffers(sampleRate, AudioFormat.Stereo16);
                buffer.QueueClip(this.clip);
            }
            
            fileWasBad = false;
            Debug.LogSuccess("Grunt successfully loaded audio file \"" + PathAndFilename + "\".");
        }

        public float Volume
        {
            get { return buffer.Volume; }
            set { buffer.Volume = value; }
        }

        /// <summary>
        /// Fades the audio source to the specified volume.
        /// </summary>
        /// <param name="volume"></param>
        /// <param name="seconds"></param>
        public void FadeTo(float volume, float seconds)
        {
            buffer.FadeTo(volume, seconds);
        }

        /// <summary>
        /// Fades out the audio source.
        /// </summary>
        /// <param name="seconds"></param>
        public void FadeOut(float seconds)
        {
            if (isLoaded)
            {
                buffer.FadeOut(seconds);
            }
            else
            {
                Stop();
            }
        }

        public bool IsPlaying { get { return buffer.IsPlaying; } }
        /// <summary>
        /// True while a play request waits for loading, so callers do not issue it twice.
        /// </summary>
        public bool IsPlayingOrQueued { get { if (IsPlaying || isQueued) return true; else return false; } }
        public bool IsLooped { get { return buffer.IsLooped; } }

        public void Play()
        {
            lock (threadLock)
            {
                buffer.IsLooped = false;

                if (!IsLoaded)
                {
                    isQueued = true;
                    return;
                }

                buffer.RewindAndPlay();
            }
        }

        public void PlayLooped()
        {
            lock (threadLock)
            {
                buffer.IsLooped = true;

                if (!IsLoaded)
                {
                    isQueued = true;
                    return;
                }

                buffer.RewindAndPlay();
            }
        }

        /// <summary>
        /// Before loading, this only cancels a queued play request.
        /// </summary>
        public void Stop()
        {
            lock (threadLock)
            {
                if (!IsLoaded)
                {
                    isQueued = false;
                    return;
                }

                buffer.Stop();
            }
        }

        private AudioClip update()
        {
            return clip;
        }

        public static readonly List<string> ValidExtensions = new List<string>() { ".wav", ".riff", ".ogg" };
    }
}
