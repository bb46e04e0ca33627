namespace TorvoTro.OFE.Graphics.OFE2D
{
	/// <summary>
	/// A box drawn from a skin image cut into a 3 by 3 grid: the corners keep their size, the edges
	/// and the middle stretch to fill Width by Height.
	/// </summary>
	public class SkinBox : Graphic
	{
		/// <summary>
		/// The skin image.
		/// </summary>
		private Texture skin;

		/// <summary>
		/// Tint of the eight border cells; white leaves the skin as it is.
		/// </summary>
		public Color BorderHue = new Color(1, 1, 1, 1);

		/// <summary>
		/// Tint of the middle cell; white leaves the skin as it is.
		/// </summary>
		public Color BackgroundHue = new Color(1, 1, 1, 1);

		/// <summary>
		/// Create a skin box centred on (x, y) on a stage.
		/// </summary>
		/// <param name="stage">Stage to draw it on.</param>
		/// <param name="fileName">Skin image; a name with no extension is a .png file.</param>
		/// <param name="width">Width of the box in pixels.</param>
		/// <param name="height">Height of the box in pixels.</param>
		/// <param name="z">Drawn in front of greater z, behind lesser z.</param>
		public SkinBox(Stage stage, string fileName, float width, float height, float z, float x, float y)
		{
			skin = new Texture(true, fileName);
			// Stretched cells keep their colours sharp instead of blending into their neighbours.
			skin.Smoothing = Texture.FilterMode.Nearest;
			Width = width;
			Height = height;
			Origin = new Coord(width / 2, height / 2);
			Position = new Coord(x, y);
			Z = z;
			SetStage(stage);
		}

		///<summary>Draw the nine cells of the skin, once it has loaded.</summary>
		public override void Draw()
		{
			if(!IsActive || !IsVisible || !skin.IsLoaded)
				return;

			DrawCycle.SetShader(Shader);

			// Column and row edges on the skin, a third of it each way, and on the stage, where
			// the corner cells keep their size. For a 9 by 9 skin in a 200 wide box the columns
			// are 3, 194 and 3 pixels wide.
			int cellWidth = skin.Width / 3;
			int cellHeight = skin.Height / 3;
			float[] sourceX = { 0, cellWidth, skin.Width - cellWidth, skin.Width };
			float[] sourceY = { 0, cellHeight, skin.Height - cellHeight, skin.Height };
			float left = X - Origin.X;
			float top = Y - Origin.Y;
			float[] targetX = { left, left + cellWidth, left + Width - cellWidth, left + Width };
			float[] targetY = { top, top + cellHeight, top + Height - cellHeight, top + Height };

			for(int row = 0; row < 3; row++)
			{
				for(int column = 0; column < 3; column++)
				{
					// Every cell scales and turns about the box's position.
					skin.Blit(new Coord(sourceX[column], sourceY[row]),
					          new Coord(sourceX[column + 1], sourceY[row]),
					          new Coord(sourceX[column], sourceY[row + 1]),
					          new Coord(sourceX[column + 1], sourceY[row + 1]),
					          new Coord(targetX[column], targetY[row]),
					          new Coord(targetX[column + 1], targetY[row]),
					          new Coord(targetX[column], targetY[row + 1]),
					          new Coord(targetX[column + 1], targetY[row + 1]),
					          Z, new Coord(X - targetX[column], Y - targetY[row]), Flip.None, Rotation,
					          new Coord(ScaleWidth, ScaleHeight), Opacity,
					          row == 1 && column == 1 ? BackgroundHue : BorderHue);
				}
			}
		}
	}
}
