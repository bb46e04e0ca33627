using System;
using System.ComponentModel;
using TorvoTro.OFE.Audio;
using TorvoTro.OFE.Graphics;
using TorvoTro.OFE.Input;
using OpenTK;
using System.Windows.Forms;

namespace TorvoTro.OFE
{
    class GLCore : GameWindow
    {
        internal string glVersionString;
        internal int glVersionMajor, glVersionMinor;

        /// <summary>
        /// Guards against reentry, since the handler may change the window state itself and fire
        /// this event again.
        /// </summary>
        bool changingWindowStates = false;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Engine setup waits for the load event, once the GL context exists.
            Core.Setup();
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);

            // The system cursor is hidden while the engine's own mouse is shown inside the window.
            // Leaving the window reverses both.
            System.Windows.Forms.Cursor.Hide();
            TorvoTro.OFE.Input.Mouse.Default.ShouldBeVisible = true;
        }
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);

            System.Windows.Forms.Cursor.Show();
            TorvoTro.OFE.Input.Mouse.Default.ShouldBeVisible = false;
        }

        protected override void OnRenderFrame(FrameEventArgs e)
        {
            base.OnRenderFrame(e);

            // Drawing and updating stop once shutdown has started.
            if (!Core.IsShuttingDown)
                DrawCycle.Draw();
        }

        protected override void OnUpdateFrame(FrameEventArgs e)
        {
            base.OnUpdateFrame(e);

            if (!Core.IsShuttingDown)
                Core.Update();
        }

        protected override void OnWindowStateChanged(EventArgs e)
        {
            base.OnWindowStateChanged(e);

            if (!changingWindowStates)
            {
                changingWindowStates = true;

                if (WindowState == WindowState.Minimized)
                {
                    
                }
                else if (WindowState == WindowState.Normal)
                    Display.SetFullScreen(false);

                changingWindowStates = false;
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            // A negative display width is taken as a GL context error, and the whole resize is
            // skipped.
            if (Display.Width >= 0) // GL context error handling
            {
                if (!Display.IsFullScreen && WindowState != WindowState.Minimized)
                {
                    // Enforces a minimum size. Width is raised to 105 rather than 100.
                    if (Height < 100)
                        Height = 100;
                    if (Width < 100)
                        Width = 105;
                    if (Display.AspectRatioIsLocked)
                    {
                        // The side that breaks the locked ratio is shrunk. At ratio 2 and size 300
                        // by 200, the height becomes 150.
                        if (Height * Display.LockedAspectRatio > Width)
                            Height = Mather.Round(Width / Display.LockedAspectRatio);
                        else
                            Width = Mather.Round(Height * Display.LockedAspectRatio);
                    }
                }

                if (Display.OnResize != null)
                    Display.OnResize(this, e);

                // The cast to float keeps the ratio from being truncated by integer division.
                Display.SetViewportAspect((float)ClientRectangle.Width / ClientRectangle.Height);
                // A frame is drawn right away with null event args, to avoid menu bar clipping and
                // flicker.
                OnRenderFrame(null); // This gets rid of menu bar clipping and window flickering issues
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // A custom close handler replaces the default shutdown, and may cancel the close
            // before OpenTK's own handler, called last, sees it. Otherwise shutdown runs only if
            // it has not started yet; once it has, the handler is not asked.
            if (Display.OnClose == null)
            {
                if (!Core.IsShuttingDown)
                    Core.Shutdown();
            }
            else if (!Core.IsShuttingDown)
                Display.OnClose(this, e);

            base.OnClosing(e);
        }
    }

}
