using TorvoTro.OFE.Graphics.OFE2D;

namespace TorvoTro.OFE.Graphics
{
	/// <summary>
	/// Something that a stage draws: a shape, a tile map, a skin box.
	/// </summary>
	public abstract class Graphic
	{
		private Coord position;
		private float z;

		/// <summary>
		/// Position on the stage.
		/// </summary>
		public Coord Position
		{
			get { return position; }
			set { position = value; }
		}

		/// <summary>
		/// X coordinate on the stage.
		/// </summary>
		public float X
		{
			get { return position.X; }
			set { position.X = value; }
		}

		/// <summary>
		/// Y coordinate on the stage.
		/// </summary>
		public float Y
		{
			get { return position.Y; }
			set { position.Y = value; }
		}

		/// <summary>
		/// Depth on the stage: graphics of lower Z are drawn over those of higher Z.
		/// </summary>
		public float Z
		{
			get { return z; }
			set
			{
				z = value;
				// The stage sorts again before it next draws.
				if(Stage != null)
					Stage.NeedsSorting = true;
			}
		}

		/// <summary>
		/// Point of the graphic, from its top left, that lies at its position; it scales and turns about it.
		/// </summary>
		public virtual Coord Origin { get; set; }

		/// <summary>
		/// Width in pixels.
		/// </summary>
		public virtual float Width { get; set; }

		/// <summary>
		/// Height in pixels.
		/// </summary>
		public virtual float Height { get; set; }

		/// <summary>
		/// Horizontal scale.
		/// </summary>
		public float ScaleWidth { get; set; } = 1;

		/// <summary>
		/// Vertical scale.
		/// </summary>
		public float ScaleHeight { get; set; } = 1;

		/// <summary>
		/// Rotation in revolutions.
		/// </summary>
		public float Rotation { get; set; }

		/// <summary>
		/// Opacity from 0 (clear) to 1.
		/// </summary>
		public float Opacity { get; set; } = 1;

		/// <summary>
		/// When false, the graphic is neither drawn nor updated.
		/// </summary>
		public bool IsActive { get; set; } = true;

		/// <summary>
		/// When false, the graphic is not drawn.
		/// </summary>
		public bool IsVisible { get; set; } = true;

		/// <summary>
		/// Shader program to draw with; null draws without one.
		/// </summary>
		public ShaderProgram Shader { get; set; }

		/// <summary>
		/// How the graphic is mirrored.
		/// </summary>
		public Flip Flip { get; set; }

		/// <summary>
		/// Stage the graphic is on, or null.
		/// </summary>
		public Stage Stage { get; private set; }

		/// <summary>
		/// Graphic this one belongs to, or null. A graphic with a parent lies at the parent's depth plus its own.
		/// </summary>
		public Graphic Parent { get; set; }

		/// <summary>
		/// True when the graphic has no parent; the stage updates only these.
		/// </summary>
		public bool Parentless
		{
			get { return Parent == null; }
		}

		/// <summary>
		/// Z plus the parent's AbsoluteZ.
		/// </summary>
		public float AbsoluteZ
		{
			get { return Parent == null ? Z : Z + Parent.AbsoluteZ; }
		}

		/// <summary>
		/// Leave the current stage and join another, keeping IsActive. Null only leaves.
		/// </summary>
		public void SetStage(Stage stage)
		{
			bool active = IsActive;

			if(Stage != null)
				Stage.Remove(this);

			Stage = stage;

			if(stage != null)
			{
				stage.Add(this);
				IsActive = active;
			}
		}

		/// <summary>
		/// Draw the graphic through the draw cycle.
		/// </summary>
		public abstract void Draw();

		/// <summary>
		/// Update the graphic for one logic step.
		/// </summary>
		public virtual void Update()
		{
		}

		/// <summary>
		/// Leave the stage. Calling it again does nothing.
		/// </summary>
		public virtual void Dispose()
		{
			SetStage(null);
		}
	}
}
