namespace TorvoTro.OFE.Graphics
{
	namespace OFE2D
	{
		/// <summary>
		/// Inifinite 2D tile engine.
		/// </summary>
		public class TileMap : Graphic
		{
			/// <summary>
			/// The Layout for this tileset.
			/// </summary>
			public TileMapTile[,] Layout;

			/// <summary>
			/// Size of the tiles shown in the tile map.
			/// </summary>
			private Coord tileSize;
			/// <summary>
			/// Texture where the tileset source is held.
			/// </summary>
			private Texture texture;
			/// <summary>
			/// Size of the source tiles in the master image.
			/// </summary>
			private Coord sourceSize;
			/// <summary>
			/// Extra height of each tile on the tileset image.
			/// </summary>
			private int rise;

			/// <summary>
			/// Amount of pixel bleeding on the tileset image.
			/// </summary>
			private int gutter;

			/// <summary>
			/// Construct a tilemap with the specified texture and size.
			/// </summary>
			/// <param name="stage">Stage to mount the tile map onto.</param>
			/// <param name="texture">Texture source.</param>
			/// <param name="tileSize">Size of each tile.</param>
			/// <param name="sourceSize">Size of tiles on the texture image.</param>
			/// <param name="width">Width of layout in tiles.</param>
			/// <param name="height">Height of layout in tiles.</param>
			/// <param name="rise">Extra height for z positioning on the source texture image.</param>
			public TileMap(Stage stage, Texture texture, Coord tileSize, Coord sourceSize, int width, int height, int rise)
				: this(stage, texture, tileSize, sourceSize, width, height, rise, 1)
			{
			}

			/// <summary>
			/// Construct a tilemap with the specified texture and size at a specific z.
			/// </summary>
			/// <param name="stage">Stage to mount the tile map onto.</param>
			/// <param name="texture">Texture source.</param>
			/// <param name="tileSize">Size of each tile.</param>
			/// <param name="sourceSize">Size of tiles on the texture image.</param>
			/// <param name="width">Width of layout in tiles.</param>
			/// <param name="height">Height of layout in tiles.</param>
			/// <param name="rise">Extra height for z positioning on the source texture image.</param>
			public TileMap(Stage stage, Texture texture, Coord tileSize, Coord sourceSize, int width, int height, int rise, float z)
			{
				//Initial vars.
				this.Texture = texture;
				// Layout is indexed [x, y], so dimension 0 is columns and dimension 1 is rows;
				// Columns and Rows read these lengths back.
				Layout = new TileMapTile[width, height];
				TileSize = tileSize;
				SourceSize = sourceSize;
				Rise = rise;
				// Origin is half the unscaled layout size, so Position marks the map centre. For
				// example 32x32 tiles in a 10 by 6 layout give an origin of (160, 96).
				Origin = new Coord(TileSize.X * width / 2, TileSize.Y * height / 2);
				Position = stage.Center;
				Z = z;

				//Initialize layout
				for(int y = 0; y < height; y++)
				{
					// Every cell gets its own TileMapTile instance, so the indexer and Draw never
					// meet a null entry in a freshly built map.
					for(int x = 0; x < width; x++)
					{
						Layout[x, y] = new TileMapTile();
					}
				}

				//Mount to stage.
				SetStage(stage);
			}

			/// <summary>
			/// Height of the tile map in pixels.
			/// </summary>
			public override float Height
			{
				get { return Rows * TileSize.Y * ScaleHeight; }
				// Zero rows or a zero tile height divide by zero here. With floats that gives
				// Infinity or NaN in ScaleHeight rather than an exception.
				set { ScaleHeight = value / (Rows * TileSize.Y); }
			}

			/// <summary>
			/// Width of the gab map in pixels.
			/// </summary>
			public override float Width
			{
				get { return Columns * TileSize.X * ScaleWidth; }
				// The setter turns a pixel width into a scale factor. For example 10 columns of 32
				// pixels set to 640 gives ScaleWidth 2.
				set { ScaleWidth = value / (Columns * TileSize.X); }
			}

			/// <summary>
			/// Get the y coordinate for the top of the map.
			/// </summary>
			public float Top
			{
				// The position is scaled but the origin is not, so this matches the drawn top only
				// while ScaleHeight is 1.
				get { return Y * ScaleHeight - Origin.Y; }
			}

			/// <summary>
			/// Get the y coordinate for the bottom of the map.
			/// </summary>
			public float Bottom
			{
				get { return Top + Height; }
			}

			/// <summary>
			/// Get the x coordinate for the left of the map.
			/// </summary>
			public float Left
			{
				get { return X * ScaleWidth - Origin.X; }
			}

			/// <summary>
			/// Get the x coordinate for the right of the map.
			/// </summary>
			public float Right
			{
				get { return Left + Width; }
			}

			/// <summary>
			/// Direct reference to the tile id's layout.
			/// </summary>
			/// <param name="x">x coordinate for the tile.</param>
			/// <param name="y">y coordinate for the tile.</param>
			/// <returns>tile id</returns>
			public CoordInt this[int x, int y]
			{
				// The indexer has no bounds check, so out-of-range coordinates throw
				// IndexOutOfRangeException. Use IsInBounds first.
				get { return Layout[x, y].Tile; }
				set { Layout[x, y].Tile = value; }
			}

			/// <summary>
			/// Get the width of the map in tiles.
			/// </summary>
			public int Columns
			{
				get { return Layout.GetLength(0); }
			}

			/// <summary>
			/// Get the heigth of the ma in tiles.
			/// </summary>
			public int Rows
			{
				get { return Layout.GetLength(1); }
			}

			/// <summary>
			/// Size of the tiles shown in the tile map.
			/// </summary>
			public Coord TileSize
			{
				get { return tileSize; }
				set { tileSize = value; }
			}

			/// <summary>
			/// Shift the layout the specified number of tiles.
			/// </summary>
			/// <param name="x">Number of tiles to shift on the x axis.</param>
			/// <param name="y">Number of tiles to shift on the y axis.</param>
			public void Shift(int x, int y)
			{
				//Speed it up if we dont have to...
				if(x == 0 && y == 0)
					return;

				//Copy to an array and then back whilst shifting.
				TileMapTile[,] copy = new TileMapTile[Columns, Rows];
				for(int i = 0; i < Columns; i++)
				{
					for(int j = 0; j < Rows; j++)
					{
						// The shift wraps around the edges through Mather.Modulo, so no tiles are
						// lost. For example with 10 columns and x = 3, column 8 moves to column 1.
						// Tiles are moved by reference, not cloned.
						copy[Mather.Modulo(i + x, Columns), Mather.Modulo(j + y, Rows)] = Layout[i, j];
					}
				}
				// The old array is replaced, so a reference to Layout taken before Shift still
				// sees the unshifted grid.
				Layout = copy;
			}

			/// <summary>
			/// Texture where the tileset source is held.
			/// </summary>
			public Texture Texture
			{
				get { return texture; }
				set { texture = value; }
			}

			/// <summary>
			/// Size of the source tiles in the master image.
			/// </summary>
			public Coord SourceSize
			{
				get { return sourceSize; }
				set { sourceSize = value; }
			}

			/// <summary>
			/// Extra height of each tile on the tileset image.
			/// </summary>
			public int Rise
			{
				get { return rise; }
				set { rise = value; }
			}

			/// <summary>
			/// Amount of pixel bleeding on the tileset image.
			/// </summary>
			public int Gutter
			{
				get { return gutter; }
				set { gutter = value; }
			}

			/// <summary>
			/// Indicates the top-left tile to be drawn on-screen at the current camera position.
			/// </summary>
			public CoordInt First
			{
				get
				{
					// A flipped map mirrors the screen-to-tile mapping, so culling is skipped and
					// drawing starts from tile 0.
					if(Flip != Flip.None)
						return CoordInt.Zero;

					// Example: a stage left of 100, a map left of 0 and 32-pixel tiles give
					// first.X = 3. Coordinates left of the map clamp to 0.
					CoordInt first = new CoordInt(Mather.Floor((Stage.Left - Left) / TileSize.X),
						Mather.Floor((Stage.Top - Top) / TileSize.Y));

					if(first.X < 0)
					{
						first.X = 0;
					}
					if(first.Y < 0)
					{
						first.Y = 0;
					}

					return first;
				}
			}

			/// <summary>
			/// Indicates the bottom-right tile to be drawn on-screen at the current camera position.
			/// </summary>
			public CoordInt Last
			{
				get
				{
					CoordInt first = First;
					// The extra tile on each axis covers a partly visible tile at the trailing
					// edge. Rows also add Rise / TileSize.Y, so taller source tiles that overhang
					// below stay drawn.
					CoordInt last = new CoordInt(first.X + Mather.Ceiling(Stage.Width / TileSize.X) + 1,
						first.Y + Mather.Ceiling(Stage.Height / TileSize.Y + Rise / TileSize.Y) + 1);

					if(last.X >= Columns)
					{
						last.X = Columns - 1;
					}
					if(last.Y >= Rows)
					{
						last.Y = Rows - 1;
					}

					return last;
				}
			}

			/// <summary>
			/// Draw the tilemap to the display.
			/// </summary>
			public override void Draw()
			{
				//Better safe than sorry.
				if(!IsActive || !IsVisible)
					return;

				//Select the shader and texture.
				DrawCycle.SetShader(Shader);
				DrawCycle.SetTexture(Texture);

				//Allocate memory to send later.
				Quad quad = new Quad(0, 1, 3, 2);
				// These four vertices are refilled with Set for every tile, and quad.Out is called
				// for each tile in turn.
				Vertex[] verts = new Vertex[4];
				for(int i = 0; i < 4; i++)
					verts[i] = new Vertex();


				//Allocate memory for scale and origin.
				Coord newScale = new Coord(ScaleWidth, ScaleHeight);
				Coord newOrigin = Origin;
				if(Flip == Flip.Horizontal || Flip == Flip.Both)
				{
					// A negative scale mirrors the geometry. The origin is negated too, so the
					// translation below subtracts a negated origin and the flip happens about that
					// point.
					newScale.X = newScale.X * -1;
					newOrigin.X = newOrigin.X * -1;
				}
				if(Flip == Flip.Vertical || Flip == Flip.Both)
				{
					newScale.Y = newScale.Y * -1;
					newOrigin.Y = newOrigin.Y * -1;
				}

				DrawCycle.World =
					Matrix.CreateScale(newScale.X, newScale.Y, 1) *
					Matrix.Create2dRotation(Rotation) *
					Matrix.CreateTranslation(X - newOrigin.X, Y - newOrigin.Y, Z);

				//Fetch the bounds of the map to draw...
				CoordInt first = First;
				// Last is inclusive, so one is added to make the loop bounds below exclusive.
				CoordInt last = Last + CoordInt.One;

				//Calculate points in advance...
				Coord[,] p1 = new Coord[Layout.GetLength(0), Layout.GetLength(1)];
				// These arrays are sized for the whole layout even though only the visible range
				// from first to last is filled.
				Coord[,] p2 = new Coord[Layout.GetLength(0), Layout.GetLength(1)];
				Coord[,] t1 = new Coord[Layout.GetLength(0), Layout.GetLength(1)];
				Coord[,] t2 = new Coord[Layout.GetLength(0), Layout.GetLength(1)];

				//Point and texture location calculations
				for(int i = first.Y; i < last.Y; i++)
				{
					for(int j = first.X; j < last.X; j++)
					{
						p1[j, i] = new Coord(j * TileSize.X, i * TileSize.Y);
						p2[j, i] = new Coord((j + 1) * TileSize.X, (i + 1) * TileSize.Y);
						// Each source cell is SourceSize plus Rise tall and has Gutter pixels of
						// padding on every side. Example: with SourceSize 32x32, Rise 0, Gutter 1
						// and tile (2,0), u1 = (2*34+1)/W = 69/W.
						t1[j, i] = new Coord(
							(this[j, i].X * (SourceSize.X + (Gutter * 2)) + Gutter) / Texture.Width,
							(this[j, i].Y * (SourceSize.Y + Rise + (Gutter * 2)) + Gutter) / Texture.Height);
						// The far edge is pulled in by a further 0.1 pixel so that filtering does
						// not sample the neighbouring cell.
						t2[j, i] = new Coord(
							((this[j, i].X + 1) * (SourceSize.X + (Gutter * 2)) - Gutter - 0.1f) / Texture.Width,
							((this[j, i].Y + 1) * (SourceSize.Y + Rise + (Gutter * 2)) - Gutter - 0.1f) / Texture.Height);

						// Flipping a single tile swaps its texture coordinates rather than its
						// geometry.
						if(Layout[j, i].Flip == Flip.Horizontal || Layout[j, i].Flip == Flip.Both)
							Mather.Swap(ref t1[j, i].X, ref t2[j, i].X);
						if(Layout[j, i].Flip == Flip.Vertical || Layout[j, i].Flip == Flip.Both)
							Mather.Swap(ref t1[j, i].Y, ref t2[j, i].Y);
					}
				}

				//Build the verts to send
				for(int i = first.Y; i < last.Y; i++)
				{
					for(int j = first.X; j < last.X; j++)
					{
						//Is this tile not empty?
						if(this[j, i].X >= 0 && this[j, i].Y >= 0)
						{
							//PA
							verts[0].Set(p1[j, i].X, p1[j, i].Y, 0, t1[j, i].X, t1[j, i].Y);
							// The vertex order is top-left, top-right, bottom-left, bottom-right.
							// Quad(0, 1, 3, 2) relies on this order.
							verts[1].Set(p2[j, i].X, p1[j, i].Y, 0, t2[j, i].X, t1[j, i].Y);
							verts[2].Set(p1[j, i].X, p2[j, i].Y, 0, t1[j, i].X, t2[j, i].Y);
							verts[3].Set(p2[j, i].X, p2[j, i].Y, 0, t2[j, i].X, t2[j, i].Y);

							//Send quad
							quad.Out(verts);
						}
					}
				}
			}

			/// <summary>
			/// Returns true of the specified tile coordinate is in bounds.
			/// </summary>
			/// <param name="coords">Coord to check.</param>
			/// <returns>Returns true if the coordinate is within the bounds of the tile map.</returns>
			public bool IsInBounds(CoordInt coords)
			{
				if(coords.X < 0 || coords.X >= Columns || coords.Y < 0 || coords.Y >= Rows)
				{
					return false;
				}
				return true;
			}

			/// <summary>
			/// Gets the position of the tile the mouse is currently over.
			/// </summary>
			public CoordInt TileMouseIsOver
			{
				get
				{
					if(Input.Mouse.Default.IsActive && Stage != null)
					{
						// Unlike Left and Top, this ignores scale, rotation and flip. The result
						// may lie outside the layout, so check it with IsInBounds.
						int x = Mather.Floor((Stage.Mouse.X - (X - Origin.X)) / TileSize.X);
						int y = Mather.Floor((Stage.Mouse.Y - (Y - Origin.Y)) / TileSize.Y);

						return new CoordInt(x, y);
					}
					else
						return new CoordInt(0);
				}
			}

			/// <summary>
			/// Returns the rectangle defining the space of the specified tile.
			/// </summary>
			/// <param name="x">X coordinate of the tile.</param>
			/// <param name="y">Y coordinate of the tile.</param>
			/// <returns>Rectangle of space for the specified tile.</returns>
			public Rectangle TileSpace(int x, int y)
			{
				Rectangle result = new Rectangle();
				result.Top = Y - Origin.Y + (y * TileSize.Y);
				result.Left = X - Origin.X + (x * TileSize.X);
				result.Bottom = result.Top + TileSize.Y;
				result.Right = result.Left + TileSize.X;

				return result;
			}

			/// <summary>
			/// Returns the rectangle defining the space of the specified tile.
			/// </summary>
			/// <param name="coords">Tile to find rectangle for.</param>
			/// <returns>Rectangle of space for the specified tile.</returns>
			public Rectangle TileSpace(CoordInt coords)
			{
				return TileSpace(coords.X, coords.Y);
			}
		}
	}
}
