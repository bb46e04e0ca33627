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
	/// the output). tone.ogg is 0.3 s of 440 Hz, then 0.3 s of 660 Hz.
	/// </summary>
	public class AudioTests
	{
		/// <summary>Holds the loader until Set, so the loads queued after it have not ended.</summary>
		class Gate : ILoadable
		{
			public ManualResetEvent Open = new ManualResetEvent(false);
			public string PathAndFilename { get { return "gate"; } }
			public bool IsLoaded { get { return true; } }
			public EventHandler OnLoaded { get; set; }
			public void LoadNow() { Open.WaitOne(3000); }
		}

		public AudioTests()
		{
			Core.Directory = Path.Combine(Path.GetTempPath(), "ofe-audio-" + Guid.NewGuid());
			Directory.CreateDirectory(Core.Directory);
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "tone.ogg"), Path.Combine(Core.Directory, "tone.ogg"));
		}

		static void wav(string name, int channels, int bits, double f, double seconds)
		{
			int n = (int)(44100 * seconds) * channels, bytes = n * bits / 8;
			using (var w = new BinaryWriter(File.Create(Path.Combine(Core.Directory, name + ".wav"))))
			{
				w.Write("RIFF".ToCharArray()); w.Write(36 + bytes); w.Write("WAVEfmt ".ToCharArray()); w.Write(16);
				w.Write((short)1); w.Write((short)channels); w.Write(44100); w.Write(44100 * channels * bits / 8);
				w.Write((short)(channels * bits / 8)); w.Write((short)bits); w.Write("data".ToCharArray()); w.Write(bytes);
				for (int i = 0; i < n; i++)
				{
					double v = 0.5 * Math.Sin(2 * Math.PI * f * (i / channels) / 44100);
					if (bits == 8) w.Write((byte)(128 + v * 127)); else w.Write((short)(v * 32767));
				}
			}
		}

		/// <summary>The first channel of the output, and its rate.</summary>
		static float[] output(out int rate)
		{
			string file = File.ReadAllLines(Environment.GetEnvironmentVariable("ALSOFT_CONF")).First(l => l.StartsWith("file")).Split('=')[1].Trim();
			using (var br = new BinaryReader(File.OpenRead(file)))
			{
				int channels = 0, bits = 0;
				rate = 0;
				br.ReadBytes(12);
				while (true)
				{
					string id = new string(br.ReadChars(4));
					byte[] c = br.ReadBytes(br.ReadInt32());
					if (id == "data") { br.BaseStream.Position -= c.Length; break; }
					if (id == "fmt ") { channels = BitConverter.ToInt16(c, 2); rate = BitConverter.ToInt32(c, 4); bits = BitConverter.ToInt16(c, 14); }
				}
				var s = new List<float>();
				while (br.BaseStream.Length - br.BaseStream.Position >= channels * bits / 8)
				{
					s.Add(bits == 16 ? br.ReadInt16() / 32768f : br.ReadSingle());
					br.ReadBytes((channels - 1) * bits / 8);
				}
				return s.ToArray();
			}
		}

		/// <summary>The amplitude of frequency f in each 50 ms of s (Goertzel).</summary>
		static float[] tone(float[] s, int rate, double f)
		{
			int n = rate / 20;
			var a = new float[s.Length / n];
			double k = 2 * Math.Cos(2 * Math.PI * f / rate);
			for (int w = 0; w < a.Length; w++)
			{
				double s1 = 0, s2 = 0;
				for (int i = w * n; i < w * n + n; i++) { double s0 = s[i] + k * s1 - s2; s2 = s1; s1 = s0; }
				a[w] = (float)(2 * Math.Sqrt(s1 * s1 + s2 * s2 - k * s1 * s2) / n);
			}
			return a;
		}

		/// <summary>Seconds of the output that hold frequency f.</summary>
		static double seconds(float[] s, int rate, double f)
		{
			return tone(s, rate, f).Count(a => a > 0.05) / 20.0;
		}

		[Fact]
		public void SfxPlaysEachFormatForItsLengthLoopsAndStops()
		{
			wav("a", 1, 16, 440, 0.5);
			wav("b", 2, 8, 660, 0.2);
			var gate = new Gate();
			SFX a = null, b = null;
			Engine.Run(n =>
			{
				if (n == 0)
				{
					Grunt.Enqueue(gate);
					a = new SFX(new Soundscape(), "a");
					b = new SFX(a.Soundscape, "b");
					a.Play();
					Assert.True(a.IsPlayingOrQueued && !a.IsPlaying);
					gate.Open.Set();
				}
				if (n == 50)
				{
					Assert.False(a.IsPlayingOrQueued);
					b.PlayLooped();
				}
				if (n == 110)
				{
					Assert.True(b.IsPlaying);
					b.Stop();
				}
				return n == 140;
			});
			int rate;
			float[] s = output(out rate);
			Assert.InRange(seconds(s, rate, 440), 0.45, 0.6);
			Assert.InRange(seconds(s, rate, 660), 0.9, 1.1);
			Assert.True(s.Skip(s.Length - rate / 4).All(x => Math.Abs(x) < 0.01));
		}
	}
}
