using System;
using System.IO;
using TorvoTro.OFE.GUI;
using Xunit;

namespace TorvoTro.OFE.Tests
{
	public class GuiTests
	{
		const int Red = 0xFF0000, Blue = 0x0000FF, Clear = 0;
		Window window;

		/// <summary>
		/// Writes a 9 by 9 white skin (3-pixel cells), makes a 200 by 100 window at (x, y) tinted
		/// red and blue, and hands check the steps that follow the first drawn box (0, 1, 2 ...).
		/// At (0, 0) the box spans window pixels 220-419 by 190-289.
		/// </summary>
		void Run(float x, float y, Func<int, bool> check)
		{
			string dir = Path.Combine(Path.GetTempPath(), "ofe-gui-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			using (var skin = new System.Drawing.Bitmap(9, 9))
			{
				for (int i = 0; i < 81; i++) skin.SetPixel(i % 9, i / 9, System.Drawing.Color.White);
				skin.Save(Path.Combine(dir, "skin.png"), System.Drawing.Imaging.ImageFormat.Png);
			}
			Core.Directory = dir;
			int k = -1;
			Engine.Run(n =>
			{
				if (n == 0)
				{
					window = new Window("skin", 200, 100, x, y);
					window.BorderHue = Graphics.Color.Red;
					window.BackgroundHue = Graphics.Color.Blue;
					return false;
				}
				if (k < 0 && P((int)x + 320, (int)y + 240) != Blue)
				{
					Assert.True(n < 300, "the box was never drawn");
					return false;
				}
				return check(++k);
			});
			Directory.Delete(dir, true);
		}

		static int P(int x, int y)
		{
			return Engine.Pixel(x, y).ToArgb() & 0xFFFFFF;
		}

		/// <summary>
		/// Asserts the colour of each window pixel (x, y) given in pairs.
		/// </summary>
		static void At(int colour, params int[] xy)
		{
			for (int i = 0; i < xy.Length; i += 2)
				Assert.True(colour == P(xy[i], xy[i + 1]), "pixel " + xy[i] + ", " + xy[i + 1]);
		}

		[Fact]
		public void WindowShowsATintedSkinBoxOfItsSizeCentredOnItsPosition()
		{
			Run(0, 0, k =>
			{
				// Corners and edges keep the skin's 3 pixels; the middle stretches.
				At(Red, 221, 191, 221, 240, 418, 240, 320, 191, 320, 288, 418, 288);
				At(Blue, 224, 194, 320, 240, 415, 285);
				At(Clear, 218, 240, 421, 240, 320, 188, 320, 291);
				return true;
			});
		}

		[Fact]
		public void ResizingChangesBoxAndAreaAndRaisesOneEventPerChange()
		{
			int resizes = 0;
			Run(0, 0, k =>
			{
				if (k == 0)
				{
					window.OnResize += (s, e) => resizes++;
					window.Width = 300;
					window.Width = 300;
					window.Height = 100;
					Assert.Equal(1, resizes);
					return false;
				}
				if (k == 1)
				{
					Assert.Equal(300, window.Area.Width);
					At(Red, 518, 240);
					At(Blue, 514, 240);
					At(Clear, 521, 240);
					window.Height = 150;
					Assert.Equal(2, resizes);
					return false;
				}
				Assert.Equal(150, window.Area.Height);
				At(Red, 320, 338);
				At(Blue, 320, 335);
				At(Clear, 320, 341);
				return true;
			});
		}

		[Fact]
		public void DisposeTakesTheBoxOffTheStage()
		{
			Run(0, 0, k =>
			{
				if (k == 0)
				{
					window.Dispose();
					Assert.DoesNotContain(window, Widget.all);
					return false;
				}
				At(Clear, 320, 240, 221, 240);
				return true;
			});
		}

		[Fact]
		public void AreaIsCentredOnThePositionAndMovedByTheOrigin()
		{
			Run(30, 40, k =>
			{
				Assert.Equal(new Graphics.Rectangle(-100, -50, 100, 50), window.Area);
				// The box follows the widget's position.
				At(Red, 251, 280);
				At(Clear, 248, 280);
				// The origin stays (100, 50) from the first size, so the area grows right and down.
				window.Width = 300;
				window.Height = 150;
				Assert.Equal(new Graphics.Rectangle(-100, -50, 200, 100), window.Area);
				return true;
			});
		}
	}
}
