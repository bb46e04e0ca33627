using System;
//
using TorvoTro.OFE.Graphics;
using TorvoTro.OFE.Graphics.OFE2D;

namespace TorvoTro.OFE.GUI
{
    /// <summary>
    /// An active OFE GUI window
    /// </summary>
    public class Window : Widget
    {
        SkinBox skinBox;

        /// <summary>
        /// Creates a GUI window
        /// </summary>
        /// <param name="fileName">Skin file used for the window's background</param>
        public Window(string fileName, float width, float height, float x, float y)
        {
            Debug.Log("Creating a new window in the GUI...");

            this.position = new Coord(x, y);
            // The box must exist before setArea runs, since the area is read from its width and
            // height.
            box = new SkinBox(Stage.GUI, fileName, width, height, 0, x, y);
            // The origin is the window's centre, e.g. a 200 by 100 window gets origin (100, 50).
            origin = new Coord(width / 2, height / 2);
            // Depends on Origin, so it has to come after the origin is set.
            setArea();

            Debug.LogSuccess("Window created successfully.");
        }

        protected override void Update()
        {
            base.Update();
        }

        SkinBox box { get { return skinBox; } set { skinBox = value; } }

        /// <summary>
        /// Color of the window's border.
        /// </summary>
        public Color BorderHue {
            get
            {
                // With no box, the getter falls back to black and the setter does nothing.
                if (box != null)
                    return box.BorderHue;
                else
                    return Color.Black;
            }
            set
            {
                if (box != null)
                    box.BorderHue = value;
            }
        }

        /// <summary>
        /// Color of the window's background.
        /// </summary>
        public Color BackgroundHue {
            get
            {
                if (box != null)
                    return box.BackgroundHue;
                else
                    return Color.Black;
            }
            set
            {
                if (box != null)
                    box.BackgroundHue = value;
            }
        }

        /// <summary>
        /// Sets the graphics used for the widget
        /// </summary>
        protected override void setGraphics()
        {
            base.setGraphics();

            if (box != null)
            {
                // The area is rebuilt before the box is synced, so the box always follows the
                // current size and origin.
                setArea();
                box.IsActive = IsActive;
                box.Position = AbsolutePosition;
                box.Origin = Origin;
                box.Z = z;
            }
        }

        void setArea()
        {
            // The area matches the box size and is shifted by minus the origin, so it is centred
            // on the position. A 200 by 100 window spans -100 to 100 across and -50 to 50 down.
            Area = new Rectangle(box.Width, box.Height);
            Area.Move(-Origin);
        }

        /// <summary>
        /// Overriden widget width. Changes the window width in pixels.
        /// </summary>
        public override float Width
        {
            get
            {
                return Area.Width;
            }
            set
            {
                // Values approximately equal to the current width are skipped, so no resize event
                // fires for a change that does nothing.
                if (!Mather.Approx(value, Area.Width))
                {
                    box.Width = value;
                    setArea();
                    // Listeners are notified only after the box and area have both been updated.
                    onResize(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Overriden widget height. Changes the window height in pixels.
        /// </summary>
        public override float Height
        {
            get
            {
                return Area.Height;
            }
            set
            {
                if (!Mather.Approx(value, Area.Height))
                {
                    box.Height = value;
                    setArea();
                    onResize(this, EventArgs.Empty);
                }
            }
        }

        protected override void onDisposal(object sender, EventArgs e)
        {
            base.onDisposal(sender, e);

            // The box is disposed after the base disposal, so it can still be used while the base
            // code runs.
            box.Dispose();
        }
    }
}
