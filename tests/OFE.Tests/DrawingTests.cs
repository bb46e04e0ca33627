/*
 * Drives the engine through Engine.Run and checks what reaches the window: shapes, tile maps,
 * textures, fades, fonts and shader programs are set up on a stage in step 0, and later steps read
 * pixels back through Px. Content draws a generated PNG into a new temporary folder and makes that
 * folder Core.Directory, so a load by the name "img" finds it. Each step lambda keeps its state in
 * captured locals and sets done only once its last checks pass. Assert.True(done) after Run then
 * fails any case that ran out of steps first.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using TorvoTro.OFE.Data;
using TorvoTro.OFE.Graphics;
using TorvoTro.OFE.Graphics.OFE2D;
using Xunit;
using SD = System.Drawing;

namespace TorvoTro.OFE.Tests
{
	public class DrawingTests
	{
		// The window is 640 x 480, so a stage's (0, 0) is window pixel (320, 240).
		static void Px(int x, int y, int r, int g, int b)
		{
			// Engine.Pixel redraws every graphic group before it reads, so a change made earlier
			// in the same step (a camera move, a new filter or repeat mode) already shows in the
			// pixel.
			SD.Color c = Engine.Pixel(x, y);
			// Each channel may differ by up to 7, so a half blend such as 0, 128, 128 matches
			// whether it rounds to 127 or 128.
			Assert.True(Math.Abs(c.R - r) < 8 && Math.Abs(c.G - g) < 8 && Math.Abs(c.B - b) < 8, "(" + x + ", " + y + ") is " + c + ", not " + r + " " + g + " " + b);
		}

		/// <summary>
		/// Fills a w x h bitmap one pixel at a time from the callback and saves it as img.png. A
		/// new folder per call keeps one case's files out of the next.
		/// </summary>
		static void Content(Func<int, int, SD.Color> pixel, int w, int h)
		{
			Core.Directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ofe-draw-" + Guid.NewGuid())).FullName;
			using(var bitmap = new SD.Bitmap(w, h))
			{
				for(int x = 0; x < w; x++)
					for(int y = 0; y < h; y++)
						bitmap.SetPixel(x, y, pixel(x, y));
				bitmap.Save(Path.Combine(Core.Directory, "img.png"), SD.Imaging.ImageFormat.Png);
			}
		}

		class Pic : Graphic
		{
			public Texture T;
			// Texels 0 to 8 across, 10 pixels each, from stage (0, 0).
			public override void Draw()
			{
				// The source corners span texels 0 to 8 of a texture that is 4 wide, so the right
				// half depends on the repeat mode. The destination is 80 x 20 pixels, so window x
				// 365 is stage x 45, texel 4.5: Wrap reads texel 0.5 (red) and Mirror reads texel
				// 3.5 (blue).
				T.Blit(new Coord(0, 0), new Coord(8, 0), new Coord(0, 2), new Coord(8, 2), new Coord(0, 0), new Coord(80, 0), new Coord(0, 20), new Coord(80, 20), .5f, new Coord(0), Flip.None, 0, Coord.One, 1, new Color(1, 1, 1, 1));
			}
		}

		[Fact]
		public void BoxesDrawInZAndPriorityOrder()
		{
			bool done = false;
			Shape red = null;
			Engine.Run(n =>
			{
				if(n == 0)
				{
					// Blue is added first but has the lower Z, so the sort puts it over red.
					Shape.Box(Stage.Default, 1, Color.Blue, null, 1, .2f, 0, 0, 100, 100);
					// The corners are given the other way round (50, 50 to -50, -50), and the box
					// still covers -50 to 50.
					red = Shape.Box(Stage.Default, 1, Color.Red, null, 1, .5f, 50, 50, -50, -50);
					// The GUI box gets .5 in the slot where the others have 1, and only half of
					// its green comes through. (410, 330) is stage (90, 90), inside blue too,
					// giving 0, 128, 128. (430, 350) is stage (110, 110), past blue's edge at 100,
					// giving 0, 128, 0.
					Shape.Box(Stage.GUI, 1, new Color(0, 1, 0, 1), null, .5f, .9f, 80, 80, 120, 120);
					return false;
				}
				// Step 2 is reached only after step 1 has run the checks below and lowered red's
				// Z.
				if(n == 2)
				{
					// Red's new Z puts it over blue from the next step.
					Px(345, 265, 255, 0, 0);
					return done = true;
				}
				// (295, 215) is stage (-25, -25), inside red only. (345, 265) is stage (25, 25),
				// where blue covers red. (260, 240) is stage (-60, 0), outside both boxes, so it
				// reads the black background.
				Px(295, 215, 255, 0, 0);
				Px(345, 265, 0, 0, 255);
				Px(410, 330, 0, 128, 128);
				Px(430, 350, 0, 128, 0);
				Px(260, 240, 0, 0, 0);
				// .1 is below blue's .2, so by the same rule that put blue on top, red now draws
				// over blue.
				red.Z = .1f;
				return false;
			});
			Assert.True(done);
		}

		[Fact]
		public void CameraMovesAndZoomsTheStage()
		{
			bool done = false;
			Engine.Run(n =>
			{
				Camera2d camera = Stage.Default.Camera;
				if(n == 0)
				{
					Shape.Box(Stage.Default, 1, Color.Red, null, 1, .5f, -10, -10, 10, 10);
					Shape.Box(Stage.GUI, 1, Color.Blue, null, 1, .5f, 100, -10, 120, 10);
					camera.X = 100;
					return false;
				}
				// Only the default stage's camera was set, yet the GUI stage's camera reads 100
				// too. With X at 100, the red box at stage -10..10 lands at window 210..230 and
				// the GUI box at 100..120 lands at window 320..340.
				Assert.Equal(100, Stage.GUI.Camera.X);
				Px(220, 240, 255, 0, 0);
				Px(310, 240, 0, 0, 0);
				Px(330, 240, 0, 0, 255);

				camera.X = 10;
				camera.Zoom = 2;
				Px(285, 225, 255, 0, 0);
				Px(325, 240, 0, 0, 0);
				// With zoom 2 the 640 x 480 window shows 320 x 240 stage units round X 10: left 10
				// - 160 = -150, right 170, top -120, bottom 120.
				Assert.Equal(new[] { -150f, -120, 170, 120 }, new[] { Stage.Default.Left, Stage.Default.Top, Stage.Default.Right, Stage.Default.Bottom });
				// Action safe trims 5% of each side (16 of 320 across, 12 of 240 down); title safe
				// trims 10% (32 and 24).
				Assert.Equal(new Rectangle(-134, -108, 154, 108), Stage.Default.ActionSafe);
				Assert.Equal(new Rectangle(-118, -96, 138, 96), Stage.Default.TitleSafe);
				return done = true;
			});
			Assert.True(done);
		}

		[Fact]
		public void TileMapDrawsEachCellsTile()
		{
			// Tileset of 2 x 2 cells, 10 x 12 pixels: a 1 pixel magenta gutter round 8 x 10 (8 plus a rise of 2).
			SD.Color[] tiles = { SD.Color.Red, SD.Color.Lime, SD.Color.Blue, SD.Color.White };
			// Pixels on the border of each 10 x 12 cell are magenta; the rest take tiles[x / 10 +
			// y / 12 * 2]. That gives red at cell (0, 0), lime at (1, 0), blue at (0, 1) and white
			// at (1, 1).
			Content((x, y) => x % 10 == 0 || x % 10 == 9 || y % 12 == 0 || y % 12 == 11 ? SD.Color.Magenta : tiles[x / 10 + y / 12 * 2], 20, 24);
			Texture tex = null;
			TileMap map = null;
			bool done = false;
			Engine.Run(n =>
			{
				if(n == 0)
					tex = new Texture(true, "img");
				if(!tex.IsLoaded)
					return false;
				if(map == null)
				{
					tex.Smoothing = Texture.FilterMode.Nearest;
					// 4 x 3 cells of 16 pixels make the 64 x 48 map. Gutter 1 skips the magenta
					// border around each tile.
					map = new TileMap(Stage.Default, tex, new Coord(16), new Coord(8), 4, 3, 2) { Gutter = 1 };
					// The indexer takes column then row, and the value is the tile's cell in the
					// tileset. Cells never assigned show tile (0, 0), as (306, 250) in cell (1, 2)
					// reads red.
					map[1, 0] = new CoordInt(1, 0);
					map[2, 1] = new CoordInt(0, 1);
					map[3, 2] = new CoordInt(1, 1);
					// A negative tile draws nothing, so cell (0, 2) at (290, 250) reads black.
					map[0, 2] = new CoordInt(-1, 0);
					return false;
				}
				// The 64 x 48 map is centred: cell (j, i) starts at window (288 + 16j, 216 + 16i).
				Px(290, 218, 255, 0, 0);
				Px(306, 218, 0, 255, 0);
				Px(317, 229, 0, 255, 0);
				Px(322, 234, 0, 0, 255);
				Px(333, 245, 0, 0, 255);
				Px(338, 250, 255, 255, 255);
				Px(349, 261, 255, 255, 255);
				Px(290, 250, 0, 0, 0);
				Px(306, 250, 255, 0, 0);

				Assert.True(map.IsInBounds(new CoordInt(3, 2)));
				Assert.False(map.IsInBounds(new CoordInt(4, 0)) || map.IsInBounds(new CoordInt(-1, 0)) || map.IsInBounds(new CoordInt(0, 3)));
				// The map spans stage -32..32 by -24..24, so column 1 starts at -32 + 16 = -16 and
				// row 2 at -24 + 32 = 8.
				Assert.Equal(new Rectangle(-16, 8, 0, 24), map.TileSpace(1, 2));
				Assert.Equal(new CoordInt(0, 0), map.First);
				Assert.Equal(new CoordInt(3, 2), map.Last);
				// With X at 340 the window's left edge is stage x 20 (340 - 320). That falls
				// inside column 3's span of 16 to 32, so the first visible column becomes 3.
				Stage.Default.Camera.X = 340;
				Assert.Equal(new CoordInt(3, 0), map.First);
				Assert.Equal(new CoordInt(3, 2), map.Last);
				Stage.Default.Camera.X = 0;

				// Shifts wrap round the edges, both ways.
				map.Shift(1, 0);
				// Shift(1, 0) moves every value one column right, and column 3 wraps to column 0,
				// so white moves from (3, 2) to (0, 2).
				Assert.Equal(new CoordInt(1, 1), map[0, 2]);
				Assert.Equal(new CoordInt(1, 0), map[2, 0]);
				Px(290, 250, 255, 255, 255);
				map.Shift(-1, -1);
				// Shift(-1, -1) moves white from (0, 2) left and up to (-1, 1), which wraps to (3,
				// 1).
				Assert.Equal(new CoordInt(1, 1), map[3, 1]);
				return done = true;
			});
			Assert.True(done);
		}

		[Fact]
		public void FadeOutCoversAndFadeInUncovers()
		{
			int outs = 0, ins = 0;
			bool fadingIn = false, done = false;
			Engine.Run(n =>
			{
				if(n == 0)
				{
					Fade.OnFadeOut += (s, e) => outs++;
					// Fades to red over .25; one step later the centre is only partly red.
					Fade.Out(Color.Red, .25f);
					return false;
				}
				if(n == 1)
				{
					SD.Color c = Engine.Pixel(320, 240);
					Assert.True(c.R > 0 && c.R < 128, c.ToString());
				}
				// Runs once, on the first step after OnFadeOut has fired.
				if(outs == 1 && !fadingIn)
				{
					fadingIn = true;
					Px(10, 470, 255, 0, 0);
					// (639, 479) is the window's last pixel, so the cover reaches the far corner.
					Px(639, 479, 255, 0, 0);
					Assert.True(Fade.OutIsDone);
					// The first read gives true and the second false, so reading OutIsDone uses it
					// up.
					Assert.False(Fade.OutIsDone);
					Fade.OnFadeIn += (s, e) => ins++;
					Fade.In(Color.Blue, .25f);
					// A fade in starts with the window fully covered in its colour.
					Px(320, 240, 0, 0, 255);
					return false;
				}
				if(ins == 1)
				{
					Px(310, 240, 0, 0, 0);
					// OnFadeOut has still fired just once.
					Assert.Equal(1, outs);
					return done = true;
				}
				return false;
			});
			Assert.True(done);
		}

		[Fact]
		public void TextureLoadsAndDrawsWithItsModes()
		{
			// 4 x 2 pixels: red on the left half, blue on the right.
			Content((x, y) => x < 2 ? SD.Color.Red : SD.Color.Blue, 4, 2);
			Texture tex = null;
			int loaded = 0;
			bool done = false;
			Engine.Run(n =>
			{
				if(n == 0)
				{
					tex = new Texture(true, "img");
					tex.OnLoaded += (s, e) => loaded++;
					return false;
				}
				if(loaded == 0)
					return false;
				// Width and Height come from the loaded image: 4 x 2.
				Assert.Equal(new[] { 4, 2 }, new[] { tex.Width, tex.Height });
				new Pic { T = tex }.SetStage(Stage.Default);
				tex.Smoothing = Texture.FilterMode.Nearest;
				tex.Repeat = Texture.RepeatMode.Wrap;
				Px(365, 250, 255, 0, 0);
				Px(345, 250, 0, 0, 255);
				// (339, 250) is stage x 19, texel 1.9, which Nearest reads from the red texel 1.
				Px(339, 250, 255, 0, 0);
				tex.Repeat = Texture.RepeatMode.Mirror;
				Px(365, 250, 0, 0, 255);
				// Half way between a red and a blue texel, linear smoothing mixes them.
				tex.Smoothing = Texture.FilterMode.Linear;
				SD.Color c = Engine.Pixel(339, 250);
				Assert.True(c.R > 60 && c.R < 200 && c.B > 60 && c.B < 200, c.ToString());
				// OnLoaded was raised only once, though the texture's modes changed after loading.
				Assert.Equal(1, loaded);
				return done = true;
			});
			Assert.True(done);
		}

		[Fact]
		public void FontReadsItsCharacters()
		{
			Content((x, y) => SD.Color.White, 16, 16);
			// The data file gives height 12, tracking 2, character 65 five wide with a source
			// width of 6, and character 66 seven wide at x 6.
			File.WriteAllText(Path.Combine(Core.Directory, "img.font"), "font {\nproperties {\nheight: 12\ntracking: 2\n}\ncharacter {\nindex: 65\nwidth: 5\nsourcewidth: 6\n}\ncharacter {\nindex: 66\nx: 6\nwidth: 7\n}\n}\n");
			Font font = null;
			// The gate's LoadNow blocks the loader until Open is set (or 3 seconds pass). The font
			// texture queued behind it therefore cannot finish before OnLoaded is assigned.
			var gate = new Gate();
			int loaded = 0;
			bool done = false;
			Engine.Run(n =>
			{
				if(n == 0)
				{
					font = new Font("img");
					// A texture given after the font loads after its data file.
					Grunt.Enqueue(gate);
					font.Texture = new Texture(true, "img");
				}
				// WaitOne(0) only tests the event without waiting, so the handler is attached
				// once, after the data file and before the texture.
				if(font.IsDataFileLoaded && !gate.Open.WaitOne(0))
				{
					font.OnLoaded = (s, e) => loaded++;
					gate.Open.Set();
				}
				if(loaded == 0)
					return false;
				// OnLoaded fired only with the texture loaded as well as the data file.
				Assert.True(font.Texture.IsLoaded);
				Assert.Equal(12, font.Height);
				Assert.Equal(16, font.Width("AB"));
				// 'x' has no entry, and the width stays 16 as for "AB", so an unknown character
				// adds nothing.
				Assert.Equal(16, font.Width("AxB"));
				// Markup reads the same on every machine.
				var culture = Thread.CurrentThread.CurrentCulture;
				// de-DE writes decimals with a comma, so a parse that followed the thread's
				// culture would not read "1.5" as 1.5. The finally puts the culture back even when
				// the assert fails.
				Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
				try { Assert.Equal(1.5f, new TextTag { Value = "1.5" }.FloatValue); }
				finally { Thread.CurrentThread.CurrentCulture = culture; }
				return done = true;
			});
			Assert.True(done);
		}

		[Fact]
		public void ShaderProgramColoursAShapeUnlessItFails()
		{
			bool done = false;
			Engine.Run(n =>
			{
				if(n == 0)
				{
					// A GLSL 1.20 pass-through vertex stage shared by both programs; only the
					// fragment stages differ.
					string vertex = "#version 120\nvoid main() { gl_Position = gl_ModelViewProjectionMatrix * gl_Vertex; }";
					var green = new ShaderProgram(vertex, "#version 120\nvoid main() { gl_FragColor = vec4(0.0, 1.0, 0.0, 1.0); }");
					var bad = new ShaderProgram(vertex, "#version 120\nvoid main() { nonsense }");
					Assert.True(green.IsLoaded && !green.HasErrors);
					Assert.True(bad.HasErrors && !bad.IsLoaded);
					Shape.Box(Stage.Default, 1, Color.Red, null, 1, .5f, -20, -10, 0, 10).Shader = green;
					// Stage x 20 of this box is window (340, 240). It stays red, so a program that
					// failed to build leaves the shape with its own colour.
					Shape.Box(Stage.Default, 1, Color.Red, null, 1, .5f, 10, -10, 30, 10).Shader = bad;
					return false;
				}
				Px(310, 240, 0, 255, 0);
				Px(340, 240, 255, 0, 0);
				return done = true;
			});
			Assert.True(done);
		}

		[Fact]
		public void ResizingRecentresCentredStages()
		{
			Stage own = null;
			bool done = false;
			Engine.Run(n =>
			{
				if(n == 0)
				{
					// This stage's origin is set by hand, unlike the built-in ones.
					own = new Stage(2);
					own.SetOrigin(10, 10);
					Shape.Box(Stage.Default, 1, Color.Red, null, 1, .5f, -5, -5, 5, 5);
					Core.glWindow.ClientSize = new SD.Size(800, 600);
				}
				// The new size shows in Display.Width only after later steps, so steps return
				// early until it does.
				if(Display.Width != 800)
					return false;
				Assert.Equal(new Coord(400, 300), Stage.Default.Origin);
				Assert.Equal(new Coord(400, 300), Stage.System.Origin);
				// The hand-set origin keeps (10, 10), while the built-in stages re-centre on the
				// 800 x 600 window.
				Assert.Equal(new Coord(10, 10), own.Origin);
				Px(400, 300, 255, 0, 0);
				return done = true;
			});
			Assert.True(done);
		}

		[Fact]
		public void ClearDisposeAndBuiltInStages()
		{
			Stage own = null;
			Shape a = null, b = null;
			bool done = false;
			Engine.Run(n =>
			{
				if(n == 0)
				{
					foreach(Stage s in new[] { Stage.Default, Stage.GUI, Stage.System })
						Assert.Throws<InvalidOperationException>(() => s.Dispose());
					own = new Stage(-2);
					a = Shape.Box(own, 1, Color.Red, null, 1, .5f, -20, -10, 0, 10);
					b = Shape.Box(own, 1, Color.Blue, null, 1, .5f, 10, -10, 30, 10);
					return false;
				}
				Px(310, 240, 255, 0, 0);
				// A graphic moved to another stage stays drawn.
				b.SetStage(Stage.GUI);
				own.Clear();
				// Clear leaves a with no stage and inactive.
				Assert.True(a.Stage == null && !a.IsActive);
				a.Dispose();
				// A second Dispose does not throw.
				a.Dispose();
				own.Dispose();
				Assert.DoesNotContain(own, GraphicGroup.all);
				Px(310, 240, 0, 0, 0);
				// a's red at stage x -10 is gone, while b, now on the GUI stage, still draws at
				// stage x 20.
				Px(340, 240, 0, 0, 255);
				return done = true;
			});
			Assert.True(done);
		}

		[Fact]
		public void DrawCycleRefusesWorkOutsideACycle()
		{
			// DrawCycle calls outside a frame throw InvalidOperationException.
			Assert.Throws<InvalidOperationException>(() => DrawCycle.Add(new Vertex()));
			Assert.Throws<InvalidOperationException>(() => DrawCycle.SetShader(null));
			Assert.Throws<InvalidOperationException>(() => DrawCycle.Finish2d());
		}
	}
}
