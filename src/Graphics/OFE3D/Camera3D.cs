namespace TorvoTro.OFE.Graphics.OFE3D
{
    /// <summary>
    /// A camera that turns every update to face its Target, which starts as a bare entity at the
    /// origin that belongs to no scene.
    /// </summary>
    public class Camera3D : Entity
    {
        public Entity Target = new Entity();
        public bool Orthographic = false;
        public float FieldOfView = 45;
        public float Near = 1;
        public float Far = 10000;

        public Camera3D(Scene scene)
        {
            Scene = scene;
            
            scene.Add(this);
        }

        /// <summary>
        /// Facing runs after children update, so children see last frame's yaw.
        /// </summary>
        internal override void Update()
        {
 	        base.Update();

            Face(Target);
        }

        public Matrix GetProjectionMatrix()
        {
            return Matrix.CreatePerspectiveFOV(FieldOfView, Display.AspectRatio, Near, Far);
        }

        /// <summary>
        /// Converts the 2D Coordinates of the screen into 3D through the camera's angle of view.
        /// Useful for mouse picking. Need a depth value because there is infinite possibility in 3D.
        /// </summary>
        /// <param name="depth">Depth must be a value between 0 and 1</param>
        public Vector Unproject(Coord coordinate, float depth)
        {
            // Depth 0 maps to distance 0 from the camera, not to Near; depth 1 maps to Far - Near.
            depth *= (Far - Near);

            // Width / 2 is integer division, so odd widths lose half a pixel; at the left edge the
            // factor is -1 and at the centre 0.
            float x = (Mather.Tan(Mather.DegreesToRadians(FieldOfView * .5f)) * ((coordinate.X / (Display.Width / 2)) - 1) * Display.AspectRatio);
            float y = (Mather.Tan(Mather.DegreesToRadians(FieldOfView * .5f)) * (1 - (coordinate.Y / (Display.Height / 2))));

            Vector screen = new Vector(x * depth, y * depth, depth * -1);

            Matrix view = Matrix.CreateLookAt(Position, Target.Position, Vector.Up);
            // The look-at matrix is inverted to take the camera-space point back into world space.
            view = Matrix.Invert(view);

            return Vector.Transform(screen, view);
        }
    }
}
