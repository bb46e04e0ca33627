using System;
using TorvoTro.OFE.Audio;

namespace TorvoTro.OFE.Graphics.OFE2D
{
	///<summary>Generates basic shapes, right now only filled boxes.</summary>
	public class Shape: Graphic
	{
		public float width;
		private float height;
		private Coord origin;
		public Color?		Fill;
		public Color?		Outline;
		public Kind			Type;
		public float		Thickness = 1;
		
		public override float	Width
		{
			get{ return width; }
			set{ width = value; }
		}
		
		public override float	Height
		{
			get{ return height; }
			set{ height = value; }
		}
		
		public override Coord	Origin
		{
			get{ return origin; }
			set{ origin = value; }
		}
		
		
		/// <summary>
		/// Instances come only from factory methods such as Box.
		/// </summary>
		protected Shape(Stage stage)
		{
			SetStage(stage);
		}

		
		///<summary>Perform any needed init calculations.</summary>
		internal static void Init()
		{

		}
		
		///<summary>Create a box on a stage at a priority.<param name="stage">Specifies what stage to draw it on.</param><param name="thickness">The line thickness.</param><param name="z">Drawn in front of makes less than this, behind makes greater than this.</param></summary>
		///<param name="x1">The left edge's x-coordinate, otherwise known as the smallest X value.</param>
		///<param name="y1">The top edge's y-coordinate, otherwise known as the smallest Y value.</param>
		///<param name="x2">The right edge's x-coordinate, otherwise known as the largest X value.</param>
		///<param name="y2">The bottom edge's y-coordinate, otherwise known as the largest Y value.</param>
		///<param name="outline">The color of the outline.</param>
		public static Shape Box(Stage stage, float thickness, Color? fill, Color? outline, float opacity, float z, float x1, float y1, float x2, float y2)
		{
			Shape shape = new Shape(stage);
			
			// Corners may be given in either order, since width and height come from distances and
			// the position from the smaller coordinate.
			shape.Width = Mather.Distance(x1, x2);
			shape.Height = Mather.Distance(y1, y2);
			// The origin is the box center. For corners (10,20) and (30,60) it is (10,20), and X,Y
			// is (20,40).
			shape.origin = new Coord(shape.Width / 2, shape.Height / 2);
			shape.X = Mather.SmallestOf(new float[] { x1, x2 }) + shape.Origin.X;
			shape.Y = Mather.SmallestOf(new float[] { y1, y2 }) + shape.Origin.Y;
			shape.Z = z;
			shape.Thickness = thickness;
			if(fill != null)
			{
				shape.Fill = fill;
			}

			if(outline != null)
			{
				shape.Outline = outline;
			}
			shape.Opacity = opacity;
			return shape;
		}
		
		///<summary>Draw this to the screen the next time we write a buffer frame.</summary>
		public override void Draw()
		{
			if(IsActive && IsVisible)
			{
				DrawCycle.SetShader(Shader);
				
				Color c = new Color();
				
				// When there is no fill, the default Color is used. Opacity only replaces alpha on
				// a given fill.
				if(Fill != null)
				{
					c = (Color)Fill;
					c.A = this.Opacity;
				}
				
				switch(Type)
				{
					case Kind.Box:
						// The corners are laid out relative to the origin, so scaling and rotation
						// happen about the box center before the translation to X,Y,Z.
						Vertex[] vertices = new[]
						{
							new Vertex(-Origin.X,
							           -Origin.Y,
							           0, c),
							new Vertex(Width - Origin.X,
							           -Origin.Y,
							           0, c),
							new Vertex(Width - Origin.X,
							           Height - Origin.Y,
							           0, c),
							new Vertex(-Origin.X,
							           Height - Origin.Y,
							           0, c)
						};
						
						// The texture is cleared so the quad is drawn in plain vertex color.
						DrawCycle.SetTexture(null);
						
						DrawCycle.World = Matrix.CreateScale(ScaleWidth, ScaleHeight, 1) * Matrix.Create2dRotation(Rotation) * Matrix.CreateTranslation(X, Y, Z);
						
						new Quad(0, 1, 2, 3)
							.Out(vertices);
						
						break;
					case Kind.Circle:
						break;
					case Kind.Line:
						break;
					case Kind.Triangle:
						break;
				}
			}
		}

		private static void box(float X1, float Y1, float X2, float Y2, float Z, float Thickness, Color Color)
		{
			if(!Display.IsOnScreen((int)(X1 - Thickness), (int)(Y1 - Thickness), (int)(X2 - Thickness), (int)(Y2 - Thickness)))
			{
				return;
			}
			
			line(X1, Y1, X1, Y2, Z, Thickness, Color);
			line(X1, Y2, X2, Y2, Z, Thickness, Color);
			line(X2, Y2, X2, Y1, Z, Thickness, Color);
			line(X2, Y1, X1, Y1, Z, Thickness, Color);
		}

		private static void filledBox(float fX1, float fY1, float fX2, float fY2, float fZ, Color zColor, float fOpacity)
		{
			if(!Display.IsOnScreen((int)fX1, (int)fY1, (int)fX2, (int)fY2))
			{
				return;
			}
		}

		private static void line(float FromX, float FromY, float ToX, float ToY, float Z, float Thickness, Color Color, float Opacity)
		{
			
		}
		
		private static void line(float fFromX, float fFromY, float fToX, float fToY, float fZ, float fThickness, Color zColor)
		{
			line(fFromX, fFromY, fToX, fToY, fZ, fThickness, zColor, 1);
		}

		
		public enum Kind
		{
			Box,
			Circle,
			Line,
			Triangle
		}
	}

}
