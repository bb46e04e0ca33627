/*
 * Plays sounds through the engine and checks what reached openal-soft's wave file. Each test puts
 * its inputs in a fresh Core.Directory, written by wav or copied. It then drives Engine.Run with a
 * per-step callback that plays, stops or fades sounds at chosen step numbers. Afterwards, output
 * reads the first channel of what was written, tone gives the amplitude of one frequency in each
 * 50 ms window, and seconds counts the windows where that amplitude passes 0.25. That threshold is
 * half the 0.5 peak that wav writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using TorvoTro.OFE.Audio;
using TorvoTro.OFE.Data;
using Xunit;

namespace TorvoTro.OFE.Tests
{
	/// <summary>
	/// Reads back what openal-soft's wave output wrote (ALSOFT_CONF names its config, whose file= is
	/// the output). tone.ogg (mono) is 0.3 s of 440 Hz, then 0.3 s of 660 Hz.
	/// </summary>
	public class AudioTests
	{
		public AudioTests()
		{
			// A new directory for each instance, so files written by one test are not seen by
			// another.
			Core.Directory = Path.Combine(Path.GetTempPath(), "ofe-audio-" + Guid.NewGuid());
			Directory.CreateDirectory(Core.Directory);
			// tone.ogg is taken from the data folder beside the test assembly.
			File.Copy(Path.Combine(Path.GetDirectoryName(typeof(AudioTests).Assembly.Location), "data", "tone.ogg"), Path.Combine(Core.Directory, "tone.ogg"));
		}

		static void wav(string name, int channels, int bits, double f, double seconds)
		{
			// n counts samples over all channels, and bytes is the data size. For b below, 2
			// channels of 0.2 s at 8 bits give n = 8820 * 2 = 17640 samples and 17640 bytes.
			int n = (int)(44100 * seconds) * channels, bytes = n * bits / 8;
			using (var w = new BinaryWriter(File.Create(Path.Combine(Core.Directory, name + ".wav"))))
			{
				// This is a 44-byte PCM header. The RIFF size counts the 36 header bytes after it
				// plus the data, and the fmt chunk is 16 bytes long, holding format 1, channels,
				// rate, bytes per second and bytes per frame.
				w.Write("RIFF".ToCharArray()); w.Write(36 + bytes); w.Write("WAVEfmt ".ToCharArray()); w.Write(16);
				w.Write((short)1); w.Write((short)channels); w.Write(44100); w.Write(44100 * channels * bits / 8);
				w.Write((short)(channels * bits / 8)); w.Write((short)bits); w.Write("data".ToCharArray()); w.Write(bytes);
				for (int i = 0; i < n; i++)
				{
					// i / channels is the frame index, so every channel of a frame holds the same
					// sample.
					double v = 0.5 * Math.Sin(2 * Math.PI * f * (i / channels) / 44100);
					// 8-bit WAV samples are unsigned around 128; 16-bit ones are signed.
					if (bits == 8) w.Write((byte)(128 + v * 127)); else w.Write((short)(v * 32767));
				}
			}
		}

		/// <summary>The first channel of the output, and its rate.</summary>
		static float[] output(out int rate)
		{
			// The output path is what follows the '=' on the first config line starting with
			// "file".
			string file = File.ReadAllLines(Environment.GetEnvironmentVariable("ALSOFT_CONF")).First(l => l.StartsWith("file")).Split('=')[1].Trim();
			using (var br = new BinaryReader(File.OpenRead(file)))
			{
				int channels = 0, bits = 0;
				rate = 0;
				// Skips the 12 bytes of "RIFF", its size and "WAVE".
				br.ReadBytes(12);
				while (true)
				{
					string id = new string(br.ReadChars(4));
					// Each chunk is read whole. At "data" the position moves back to the chunk's
					// start so the sample loop reads it.
					byte[] c = br.ReadBytes(br.ReadInt32());
					if (id == "data") { br.BaseStream.Position -= c.Length; break; }
					// In the fmt chunk, the channel count sits at byte 2, the rate at byte 4 and
					// the bits per sample at byte 14.
					if (id == "fmt ") { channels = BitConverter.ToInt16(c, 2); rate = BitConverter.ToInt32(c, 4); bits = BitConverter.ToInt16(c, 14); }
				}
				var s = new List<float>();
				while (br.BaseStream.Length - br.BaseStream.Position >= channels * bits / 8)
				{
					// Only the first channel is kept. 16-bit samples are scaled to -1..1, any
					// other width is read as a 32-bit float, and the rest of the frame is skipped.
					s.Add(bits == 16 ? br.ReadInt16() / 32768f : br.ReadSingle());
					br.ReadBytes((channels - 1) * bits / 8);
				}
				return s.ToArray();
			}
		}

		/// <summary>The amplitude of frequency f in each 50 ms of s (Goertzel).</summary>
		static float[] tone(float[] s, int rate, double f)
		{
			// A window is 2205 samples at 44100 Hz; samples past the last whole window are
			// dropped.
			int n = rate / 20;
			var a = new float[s.Length / n];
			double k = 2 * Math.Cos(2 * Math.PI * f / rate);
			for (int w = 0; w < a.Length; w++)
			{
				double s1 = 0, s2 = 0;
				for (int i = w * n; i < w * n + n; i++) { double s0 = s[i] + k * s1 - s2; s2 = s1; s1 = s0; }
				// The squared term is the power at f. Twice its root over n gives the sine's
				// amplitude, so a 0.5-peak tone at f reads about 0.5.
				a[w] = (float)(2 * Math.Sqrt(s1 * s1 + s2 * s2 - k * s1 * s2) / n);
			}
			return a;
		}

		/// <summary>Seconds of the output that hold frequency f at half its amplitude or more.</summary>
		static double seconds(float[] s, int rate, double f)
		{
			// Each window counts 1/20 s, so 10 loud windows give 0.5.
			return tone(s, rate, f).Count(a => a > 0.25) / 20.0;
		}

		[Fact]
		public void SfxPlaysEachFormatForItsLengthLoopsAndStops()
		{
			// a.wav holds 220 whole cycles of 440 Hz and b.wav 132 cycles of 660 Hz, so a loop
			// joins without a phase jump.
			wav("a", 1, 16, 440, 0.5);
			wav("b", 2, 8, 660, 0.2);
			var gate = new Gate();
			SFX a = null, b = null;
			// Another reader has a.wav open while it loads.
			var reader = File.OpenRead(Path.Combine(Core.Directory, "a.wav"));
			var attached = new AudioBuffer(2, 44100, AudioFormat.Mono16);
			// The clip is 8820 samples, 0.2 s at 44100 Hz, holding 176 whole cycles of 880 Hz at
			// peak 0.5.
			var clip = new AudioClip(8820);
			for (int i = 0; i < clip.Length; i++) clip[i] = 0.5f * (float)Math.Sin(2 * Math.PI * 880 * i / 44100);
			attached.QueueClip(clip);
			attached.IsLooped = true;
			Engine.Run(n =>
			{
				if (n == 0)
				{
					// The gate is queued ahead of the loads and opened only after the asserts, so
					// a is checked while it is queued but not yet playing.
					Grunt.Enqueue(gate);
					a = new SFX(new Soundscape(), "a");
					b = new SFX(a.Soundscape, "b");
					a.Play();
					Assert.True(a.IsPlayingOrQueued && !a.IsPlaying);
					gate.Open.Set();
				}
				// By step 60, a's half second has ended. The ranges below expect steps 60 to 120
				// to span about a second of output.
				if (n == 60)
				{
					Assert.False(a.IsPlayingOrQueued);
					reader.Close();
					b.PlayLooped();
					// A buffer given its channel first plays from its start too.
					Assert.NotNull(Channel.AttachToFree(attached));
					attached.Play();
				}
				if (n == 120)
				{
					Assert.True(b.IsPlaying);
					b.Stop();
					attached.Stop();
				}
				return n == 150;
			});
			int rate;
			float[] s = output(out rate);
			// Expects about 0.5 s of 440 from a and about a second each of looped 660 and 880. The
			// last quarter second after both stops must be silent.
			Assert.InRange(seconds(s, rate, 440), 0.45, 0.6);
			Assert.InRange(seconds(s, rate, 660), 0.85, 1.15);
			Assert.InRange(seconds(s, rate, 880), 0.85, 1.15);
			Assert.True(s.Skip(s.Length - rate / 4).All(x => Math.Abs(x) < 0.01));
		}

		[Fact]
		public void SfxVolumeFadeToAndFadeOutSetItsLoudness()
		{
			// 0.25 s of 440 Hz is 110 whole cycles, so the looped tone stays steady across loop
			// ends.
			wav("c", 2, 16, 440, 0.25);
			SFX c = null;
			Engine.Run(n =>
			{
				if (n == 0) { c = new SFX(null, "c"); c.PlayLooped(); }
				if (n == 30) c.Volume = 0.5f;
				if (n == 60) c.FadeTo(0.25f, 0.5f);
				if (n == 92) Assert.Equal(0.25f, c.Volume);
				if (n == 120) c.FadeOut(0.5f);
				if (n == 145) Assert.True(c.IsPlaying && c.Volume < 0.1f);
				// Once the fade out has stopped the sound, Volume reads 0.25 again, its level
				// before the fade.
				if (n == 155) Assert.True(!c.IsPlaying && c.Volume == 0.25f);
				return n == 180;
			});
			int rate;
			float[] a = tone(output(out rate), rate, 440);
			// o is the first window at full loudness, and 10 windows make half a second. o+5 is
			// still full at about 0.5, o+15 is after Volume 0.5 at about 0.25, o+25 falls in the
			// fade towards 0.125, o+35 is after it, and from o+55 the fade out has ended the
			// sound.
			int o = Array.FindIndex(a, x => x > 0.25);
			Assert.InRange(a[o + 5], 0.45, 0.55);
			Assert.InRange(a[o + 15], 0.22, 0.28);
			Assert.InRange(a[o + 25], 0.13, 0.24);
			Assert.InRange(a[o + 35], 0.11, 0.14);
			Assert.True(a.Skip(o + 55).All(x => x < 0.01));
		}

		[Fact]
		public void StreamedSfxPlaysPausesPlaysFromAndStops()
		{
			StreamedSFX s = null;
			Engine.Run(n =>
			{
				// tone plays through once: 0.3 s of 440, then 0.3 s of 660.
				if (n == 0) { s = new StreamedSFX("tone"); s.Play(); }
				if (n == 70)
				{
					Assert.True(!s.IsPlayingOrQueued && s.Location > TimeSpan.FromSeconds(0.55));
					// Starting at 0.3 s replays only the 660 half, giving about 0.6 s of 660 in
					// all against 0.3 s of 440.
					s.PlayFrom(TimeSpan.FromSeconds(0.3));
					Assert.True(s.IsPlaying);
				}
				if (n == 75) { s.Pause(); Assert.False(s.IsPlaying); }
				if (n == 105) s.Play();
				if (n == 150)
				{
					Assert.False(s.IsPlaying);
					s.Stop();
					Assert.Equal(TimeSpan.Zero, s.Location);
					Assert.False(s.HadError);
				}
				return n == 160;
			});
			int rate;
			float[] o = output(out rate), a = tone(o, rate, 440), b = tone(o, rate, 660);
			Assert.InRange(seconds(o, rate, 440), 0.2, 0.4);
			Assert.InRange(seconds(o, rate, 660), 0.45, 0.7);
			// The longest silence between the first tone and the last is the pause.
			int run = 0, longest = 0;
			// run counts silent windows in a row and falls to 0 on any window with sound; longest
			// keeps the largest run. The pause, steps 75 to 105, should be about half a second.
			for (int w = Array.FindIndex(a, x => x > 0.25); w < Array.FindLastIndex(b, x => x > 0.25); w++)
				longest = Math.Max(longest, run = a[w] + b[w] < 0.02 ? run + 1 : 0);
			Assert.InRange(longest / 20.0, 0.4, 0.6);
		}

		[Fact]
		public void SongLoopsFromItsLoopPoint()
		{
			Song g = null;
			Engine.Run(n =>
			{
				// After the first pass each loop restarts at 0.3 s, so 440 sounds once and 660
				// repeats until the stop at step 90.
				if (n == 0) { g = new Song("tone") { LoopPoint = TimeSpan.FromSeconds(0.3) }; g.Play(); }
				if (n == 90) { Assert.True(g.IsPlaying); g.Stop(); }
				return n == 100;
			});
			int rate;
			float[] o = output(out rate);
			Assert.InRange(seconds(o, rate, 440), 0.2, 0.4);
			Assert.InRange(seconds(o, rate, 660), 1.0, 1.4);
		}

		[Fact]
		public void BadFilesPlayNothingAndSoundscapesHoldTheirSounds()
		{
			// The files start with RIFX and OggS tags but the rest is plain text.
			File.WriteAllText(Path.Combine(Core.Directory, "bad.wav"), "RIFX and more that is no wave");
			File.WriteAllText(Path.Combine(Core.Directory, "broken.ogg"), "OggS and more that is no vorbis");
			var gate = new Gate();
			SFX missing = null, bad = null;
			StreamedSFX none = null, broken = null;
			Engine.Run(n =>
			{
				if (n == 0)
				{
					Grunt.Enqueue(gate);
					var first = new Soundscape();
					var second = new Soundscape();
					missing = new SFX(first, "none");
					bad = new SFX(first, "bad");
					// SetSoundscape moves bad from first to second, as the two sounds lists show.
					bad.SetSoundscape(second);
					Assert.Equal(new[] { missing }, first.sounds);
					Assert.Equal(new[] { bad }, second.sounds);
					none = new StreamedSFX("none");
					broken = new StreamedSFX("broken");
					missing.Play();
					bad.Play();
					broken.Play();
					none.Play();
					Assert.True(missing.IsPlayingOrQueued);
					gate.Open.Set();
				}
				if (n == 30)
				{
					Assert.True(missing.IsLoaded && missing.FileWasBad && !missing.IsPlayingOrQueued);
					Assert.True(bad.IsLoaded && bad.FileWasBad && !bad.IsPlayingOrQueued);
					// A missing stream file counts as bad without an error; an unreadable one sets
					// both flags.
					Assert.True(none.FileWasBad && !none.HadError && !none.IsPlayingOrQueued);
					Assert.True(broken.FileWasBad && broken.HadError && !broken.IsPlayingOrQueued);
				}
				return n == 30;
			});
			int rate;
			Assert.True(output(out rate).All(x => x == 0));
		}

		[Fact]
		public void AudioClipCopiesTheShorterLength()
		{
			var a = new AudioClip(3);
			var b = new AudioClip(2);
			a[2] = 9;
			b[0] = 1;
			b[1] = 2;
			// CopyFrom copies the shorter length. From b into a it fills two of three places and
			// a[2] stays 9; from a into b only two values are copied.
			a.CopyFrom(b);
			Assert.Equal(new float[] { 1, 2, 9 }, a.Audio);
			a[0] = 5;
			b.CopyFrom(a);
			Assert.Equal(new float[] { 5, 2 }, b.Audio);
			// 2 samples at 4 per second last 0.5 s.
			Assert.Equal(TimeSpan.FromSeconds(0.5), b.LengthAtRate(4));
		}
	}
}
