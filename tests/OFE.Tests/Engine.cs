using System;
using System.Threading;
using OpenTK.Graphics.OpenGL;
using TorvoTro.OFE.Data;
using TorvoTro.OFE.Graphics;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorvoTro.OFE.Tests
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

	/// <summary>
	/// Runs the engine as a game does, through Core.Run, with a state that hands each logic step to a
	/// test.
	/// </summary>
	public static class Engine
	{
		class StepState : GameState
		{
			public Func<int, bool> Step;
			public int Count, MaxSteps;
			public Exception Failure;

			public override void Update()
			{
				bool done;
				try { done = Step(Count++) || Count >= MaxSteps; }
				catch (Exception e) { Failure = e; done = true; }
				if (done) Core.Shutdown();
			}
		}

		/// <summary>
		/// Calls step(n) on every logic step until it returns true or maxSteps have run, then shuts
		/// the engine down; rethrows what step threw.
		/// </summary>
		public static void Run(Func<int, bool> step, int maxSteps = 600)
		{
			var state = new StepState { Step = step, MaxSteps = maxSteps };
			Core.Run(state);
			if (state.Failure != null)
				throw new Exception("Failed in step " + (state.Count - 1), state.Failure);
		}

		/// <summary>
		/// Draws a frame of every graphic group into the back buffer and reads window pixel (x, y),
		/// counted from the top left.
		/// </summary>
		public static System.Drawing.Color Pixel(int x, int y)
		{
			DrawCycle.clearTo(Display.BackgroundColor);
			GraphicGroup.DrawAll();
			var rgba = new byte[4];
			GL.ReadBuffer(ReadBufferMode.Back);
			GL.ReadPixels(x, Display.Height - 1 - y, 1, 1, PixelFormat.Rgba, PixelType.UnsignedByte, rgba);
			return System.Drawing.Color.FromArgb(rgba[3], rgba[0], rgba[1], rgba[2]);
		}
	}
}
