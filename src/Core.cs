using System;
using OpenTK.Graphics.OpenGL;
using TorvoTro.OFE.Audio;
using TorvoTro.OFE.Data;
using TorvoTro.OFE.GUI;
using TorvoTro.OFE.Graphics;
using TorvoTro.OFE.Graphics.OFE2D;
using TorvoTro.OFE.Graphics.OFE3D;
using TorvoTro.OFE.Input;

namespace TorvoTro.OFE
{
	/// <summary>
	/// Starts the engine, runs one logic step at a time and shuts it down. A game calls Run from its
	/// Main with its first GameState.
	/// </summary>
	public static class Core
	{
		internal static GLCore glWindow;
		private static GameState firstState;

		/// <summary>
		/// True once shutdown has started; drawing and updating stop then.
		/// </summary>
		public static bool IsShuttingDown = false;

		/// <summary>
		/// The game's folder, where text/ and the content files lie. By default the running
		/// program's folder.
		/// </summary>
		public static string Directory = AppDomain.CurrentDomain.BaseDirectory;

		/// <summary>
		/// Logic steps per second.
		/// </summary>
		public static float SetLPS = 60;

		public static int fps;
		public static int fpsCounter;
		public static long fpsTimer;
		public static DateTime lastUpdate = DateTime.Now;
		public static int DrawCalls;
		public static int VertCount;

		/// <summary>
		/// Creates the window and runs the game from the given state. Returns once the window has
		/// closed.
		/// </summary>
		public static void Run(GameState first)
		{
			firstState = first;
			IsShuttingDown = false;
			// Disposing the toolkit stops OpenTK's input thread, which would otherwise keep the
			// process from exiting.
			using (OpenTK.Toolkit.Init())
			using (glWindow = new GLCore())
			{
				glWindow.Run(SetLPS);
			}
			// A window closed without Core.Shutdown still releases sound and the loader.
			if (!IsShuttingDown)
			{
				IsShuttingDown = true;
				Sound.Shutdown();
				Grunt.Shutdown();
			}
			glWindow = null;
		}

		/// <summary>
		/// Sets up every part of the engine once the GL context exists, then sets the first state.
		/// </summary>
		internal static void Setup()
		{
			Debug.Log("Setting up the engine...");
			glWindow.glVersionString = GL.GetString(StringName.Version);
			glWindow.glVersionMajor = GL.GetInteger(GetPName.MajorVersion);
			glWindow.glVersionMinor = GL.GetInteger(GetPName.MinorVersion);
			Debug.Log("OpenGL version " + glWindow.glVersionString);

			// A new run starts from empty lists, so nothing of an earlier run is drawn or updated.
			GraphicGroup.all.Clear();
			Scene.all.Clear();
			Widget.all.Clear();

			DrawCycle.Init();
			Grunt.Init();
			Sound.Init();
			Keyboard.Init();
			Gamepad.Init();
			Stage.Init();
			Shape.Init();
			Mouse.Init();
			Debug.LogSuccess("Engine set up.");

			firstState.Set();
		}

		/// <summary>
		/// One logic step: input, the current state, graphics, scenes, widgets, fades and sound.
		/// </summary>
		internal static void Update()
		{
			Keyboard.Update();
			Gamepad.UpdateAll();
			Mouse.Default.Update();
			GameState.Current.Update();
			// The state may have shut the engine down; nothing else runs after that.
			if (IsShuttingDown) return;
			GraphicGroup.UpdateAll();
			Scene.UpdateAll();
			Widget.UpdateAll();
			Fade.Update();
			Sound.Update();
		}

		/// <summary>
		/// Ends the run: releases graphics, audio and the loader, then closes the window.
		/// </summary>
		public static void Shutdown()
		{
			if (IsShuttingDown) return;
			Debug.Log("Shutting down the engine...");
			IsShuttingDown = true;
			DrawCycle.Shutdown();
			Sound.Shutdown();
			Grunt.Shutdown();
			glWindow.Close();
		}
	}
}
