using System;

namespace TorvoTro.OFE.Graphics
{
	namespace OFE2D
	{
		/// <summary>
		/// Object used to control the view of a stage.
		/// </summary>
		public class Camera2d
		{
			/// <summary>
			/// Construct a new camera.
			/// </summary>
			public Camera2d()
			{
				Position = new Coord(0);
				Zoom = 1;
				Rotation = 0;
			}

			/// <summary>
			/// Get/Set the position of the camera.
			/// </summary>
			public Coord Position
			{
				get { return position; }
				set
				{
					position = value;

					// Moving the default stage's camera also moves the GUI camera to match, which
					// keeps the two aligned. The check is by reference, so a copy of the camera
					// does not trigger it.
					if(Stage.Default != null && ReferenceEquals(this, Stage.Default.Camera))
						Stage.GUI.Camera.Position = Stage.Default.Camera.Position;
				}
			}

			/// <summary>
			/// Get/Set the x-coordinate of the camera.
			/// </summary>
			public float X
			{
				get { return Position.X; }
				// Coord is replaced as a whole so that the Position setter, and with it the GUI
				// sync, still runs.
				set { Position = new Coord(value, Y); }
			}

			/// <summary>
			/// Get/Set the y-coordinate of the camera.
			/// </summary>
			public float Y
			{
				get { return Position.Y; }
				set { Position = new Coord(X, value); }
			}

			/// <summary>
			/// Get/Set the rotation for the camera.
			/// </summary>
			public float Rotation
			{
				get { return rotation; }
				set { rotation = value; }
			}

			/// <summary>
			/// Get/Set the zoom level for the camera.
			/// </summary>
			public float Zoom
			{
				get { return zoom; }
				set { zoom = value; }
			}

			private Coord position;
			private float rotation;
			private float zoom;

			/// <summary>
			/// Get the camera's viewable-area matrix.
			/// </summary>
			public Matrix Matrix
			{
				get
				{
					// The scale is applied first, then the rotation, then the negated camera
					// position. This keeps the camera point at the origin.
					return Graphics.Matrix.CreateScale(Zoom, Zoom, 1) *
						Graphics.Matrix.Create2dRotation(Rotation) *
						Graphics.Matrix.CreateTranslation(-X, -Y, 0);
				}
			}

			/// <summary>
			/// Get the camera's viewable-area matrix without taking into account camera rotation.
			/// </summary>
			public Matrix MatrixWithoutRotation
			{
				get
				{
					return Graphics.Matrix.CreateScale(Zoom, Zoom, 1) *
						Graphics.Matrix.CreateTranslation(-X, -Y, 0);
				}
			}
		}
	}
}
