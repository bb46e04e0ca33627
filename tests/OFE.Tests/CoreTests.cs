/*
 * Checks the engine core. It covers how Core.Run takes a GameState through setup, updates and
 * shutdown, and when Display.OnClose is asked about a window close. It also checks how
 * GameState.Set hands over between states, how window sizes are raised or held to a locked ratio,
 * and that lock guards whose constructor fails leave the lock alone.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using OpenTK;
using TorvoTro.OFE.Util;
using Xunit;

namespace TorvoTro.OFE.Tests
{
	public class CoreTests
	{
		/// <summary>
		/// The second update asks the window to close, and the fifth shuts the engine down.
		/// </summary>
		class CountingState : GameState
		{
			public int Setups, Updates, Closes;
			protected override void Setup() { Setups++; }
			protected override void Close() { Closes++; }
			public override void Update()
			{
				if (++Updates == 2) Core.glWindow.Close();
				if (Updates == 5) Core.Shutdown();
			}
		}

		[Fact]
		public void RunSetsUpTheFirstStateStepsDrawsAndShutsDown()
		{
			var state = new CountingState();
			DateTime before = Core.lastUpdate;
			int asked = 0;
			// A close handler that cancels keeps the run going; the engine's own shutdown does not ask it.
			Display.OnClose = (s, e) => { asked++; e.Cancel = true; };
			try { Core.Run(state); }
			finally { Display.OnClose = null; }
			// The close at update 2 asked the handler once and was cancelled; Core.Shutdown at
			// update 5 did not ask.
			Assert.Equal(1, asked);
			Assert.Equal(1, state.Setups);
			Assert.Same(state, GameState.Current);
			Assert.Equal(5, state.Updates);
			Assert.True(Core.lastUpdate > before, "no frame was drawn");
			Assert.True(Core.IsShuttingDown);

			// A close that nobody cancels ends the run with the engine shut down.
			var closed = new CountingState();
			Display.OnClose = (s, e) => { };
			try { Core.Run(closed); }
			finally { Display.OnClose = null; }
			Assert.True(Core.IsShuttingDown && closed.Updates < 5);
		}

		[Fact]
		public void SetClosesTheOldStateAndSetsUpTheNew()
		{
			var first = new CountingState();
			var second = new CountingState();
			first.Set();
			second.Set();
			Assert.Equal(1, first.Closes);
			Assert.Equal(1, second.Setups);
			Assert.Same(second, GameState.Current);
			Assert.Same(first, GameState.Previous);
		}

		[Fact]
		public void ResizeRaisesSmallSidesAndKeepsALockedRatio()
		{
			Engine.Run(step =>
			{
				var window = Core.glWindow;
				switch (step)
				{
					case 1: window.ClientSize = new System.Drawing.Size(50, 50); break;
					case 20:
						// A 50 by 50 client area is raised to 105 by 100.
						Assert.Equal(105, window.Width);
						Assert.Equal(100, window.Height);
						Display.LockedAspectRatio = 2;
						Display.AspectRatioIsLocked = true;
						window.ClientSize = new System.Drawing.Size(300, 200);
						break;
					case 40:
						Display.AspectRatioIsLocked = false;
						Assert.Equal(300, window.Width);
						// With the ratio locked at 2, 300 by 200 keeps its width and becomes 300 /
						// 2 = 150 high.
						Assert.Equal(150, window.Height);
						return true;
				}
				return false;
			});
		}

		[Fact]
		public void LockGuardsThatFailToTakeTheirLockLeaveItToItsHolder()
		{
			var rw = new ReaderWriterLockSlim();
			rw.EnterWriteLock();
			foreach (Type type in new[] { typeof(WriteLockOn), typeof(ReadLockOn) })
			{
				// The guard's constructor throws, as the thread holds the lock; its cleanup, which
				// its finalizer runs, must then exit nothing.
				var guard = (IDisposable)FormatterServices.GetUninitializedObject(type);
				// A ReaderWriterLockSlim made without arguments forbids recursion, so taking it
				// again while its write lock is held throws LockRecursionException, which Invoke
				// wraps.
				Assert.IsType<LockRecursionException>(Assert.Throws<TargetInvocationException>(() => type.GetConstructors()[0].Invoke(guard, new object[] { rw })).InnerException);
				guard.Dispose();
			}
			Assert.True(rw.IsWriteLockHeld);
			rw.ExitWriteLock();
		}
	}
}
