using System;
using System.Collections.Generic;
//
using TorvoTro.OFE.Graphics;

namespace TorvoTro.OFE.GUI
{
    /// <summary>
    /// Base of every GUI element. Each live widget is updated once per logic step.
    /// </summary>
    public abstract class Widget
    {
        /// <summary>
        /// Every widget made and not yet disposed; the engine updates them each logic step.
        /// </summary>
        internal static List<Widget> all = new List<Widget>();

        /// <summary>
        /// Position of the widget on its stage.
        /// </summary>
        protected Coord position;

        /// <summary>
        /// Offset of the widget's area from its position, e.g. its centre.
        /// </summary>
        protected Coord origin;

        /// <summary>
        /// Depth of the widget's graphics.
        /// </summary>
        protected float z;

        /// <summary>
        /// Space the widget covers, relative to its position.
        /// </summary>
        public Rectangle Area;

        /// <summary>
        /// Raised once the widget's width or height has changed.
        /// </summary>
        public event EventHandler OnResize;

        protected Widget()
        {
            all.Add(this);
        }

        /// <summary>
        /// When false, the widget's graphics are not drawn.
        /// </summary>
        public bool IsActive { get; set; } = true;

        /// <summary>
        /// Offset of the widget's area from its position.
        /// </summary>
        public Coord Origin
        {
            get { return origin; }
        }

        /// <summary>
        /// Position of the widget on its stage.
        /// </summary>
        public Coord AbsolutePosition
        {
            get { return position; }
        }

        /// <summary>
        /// Width of the widget in pixels.
        /// </summary>
        public virtual float Width
        {
            get { return Area.Width; }
            set
            {
                if (!Mather.Approx(value, Area.Width))
                {
                    Area.Right = Area.Left + value;
                    onResize(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Height of the widget in pixels.
        /// </summary>
        public virtual float Height
        {
            get { return Area.Height; }
            set
            {
                if (!Mather.Approx(value, Area.Height))
                {
                    Area.Bottom = Area.Top + value;
                    onResize(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Updates every live widget; the engine calls it once per logic step.
        /// </summary>
        internal static void UpdateAll()
        {
            // A copy, so a widget may be disposed while the widgets update.
            foreach (Widget widget in all.ToArray())
            {
                widget.Update();
            }
        }

        /// <summary>
        /// One logic step of the widget.
        /// </summary>
        protected virtual void Update()
        {
            setGraphics();
        }

        /// <summary>
        /// Brings the widget's graphics in line with the widget.
        /// </summary>
        protected virtual void setGraphics()
        {
        }

        /// <summary>
        /// Raises OnResize.
        /// </summary>
        protected void onResize(object sender, EventArgs e)
        {
            if (OnResize != null)
                OnResize(sender, e);
        }

        /// <summary>
        /// Runs when the widget is disposed.
        /// </summary>
        protected virtual void onDisposal(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Takes the widget out of the engine's updates and releases its graphics.
        /// </summary>
        public void Dispose()
        {
            all.Remove(this);
            onDisposal(this, EventArgs.Empty);
        }
    }
}
