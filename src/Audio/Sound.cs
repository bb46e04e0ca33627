using System;
using System.Collections.Generic;
using OpenTK;
using OpenTK.Audio.OpenAL;

namespace TorvoTro.OFE.Audio
{
	/// <summary>
	/// The engine's OpenAL device and context, and the servicing of every AudioBuffer that holds a
	/// channel: refills, fades and ends.
	/// </summary>
	public static class Sound
	{
		private static IntPtr device;
		private static ContextHandle context;

		/// <summary>
		/// The buffers that hold a channel (playing or paused), serviced each logic step.
		/// </summary>
		internal static List<AudioBuffer> active = new List<AudioBuffer>();

		/// <summary>
		/// Taken around the AL calls of every buffer: the loader thread starts queued plays.
		/// </summary>
		internal static readonly object threadLock = new object();

		///<summary>Opens the default device and makes its context current.</summary>
		internal static void Init()
		{
			device = Alc.OpenDevice(null);
			context = Alc.CreateContext(device, (int[])null);
			Alc.MakeContextCurrent(context);

			if(device == IntPtr.Zero || context == ContextHandle.Zero)
				Debug.LogFailure("No audio device could be opened; sounds will not play.");
			else
				Debug.LogSuccess("OpenAL " + AL.Get(ALGetString.Version) + " opened.");

			Channel.Init();
		}

		///<summary>One logic step of every buffer that holds a channel.</summary>
		internal static void Update()
		{
			lock(threadLock)
			{
				foreach(AudioBuffer buffer in active.ToArray())
					buffer.Update();
			}
		}

		///<summary>Stops every sound, releasing its source, and closes the context and device.</summary>
		internal static void Shutdown()
		{
			lock(threadLock)
			{
				foreach(AudioBuffer buffer in active.ToArray())
					buffer.Stop();

				Alc.MakeContextCurrent(ContextHandle.Zero);
				if(context != ContextHandle.Zero) Alc.DestroyContext(context);
				if(device != IntPtr.Zero) Alc.CloseDevice(device);
				context = ContextHandle.Zero;
				device = IntPtr.Zero;
			}
		}

		///<summary>Logs the pending AL error, if there is one (AL keeps one at a time).</summary>
		public static void LogErrors()
		{
			ALError error = AL.GetError();

			if(error != ALError.NoError)
				Debug.LogFailure("OpenAL error: " + AL.GetErrorString(error));
		}
	}
}
