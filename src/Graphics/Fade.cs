using System;
using TorvoTro.OFE.Graphics.OFE2D;

namespace TorvoTro.OFE.Graphics
{
    /// <summary>
    /// One full-screen curtain fade at a time, timed in logic steps: a positive counter fades in, a
    /// negative one fades out.
    /// </summary>
    public static class Fade
    {
        public static EventHandler OnFadeIn { get; set; }
        public static EventHandler OnFadeOut { get; set; }
        public static bool IsActive = false;

        /// <summary>
        /// Reading this resets it, so only the first caller after a fade-out sees true.
        /// </summary>
        public static bool OutIsDone
        {
            get
            {
                if (outIsDone)
                {
                    outIsDone = false;
                    return true;
                }
                else
                    return false;
            }
        }

        public static bool ActiveOut
        {
            get
            {
                if (fader < 0)
                    return true;
                else
                    return false;
            }
        }

        private static Shape curtain;

        public static Color LastColor = Color.Black;

        private static Color color = Color.Black;
        private static int fader = 0;
        private static int fadeFrom = 0;
        private static bool outIsDone = false;

        public static void In(Color color, float seconds)
        {
            Fade.color = color;
            // Counter length in logic steps; for example 0.5 seconds at 60 steps per second gives
            // 30.
            // At least one step, so a fade shorter than a step still ends and fires its handlers.
            fader = Math.Max(1, (int)Math.Floor(seconds * Core.SetLPS));
            fadeFrom = (int)Math.Floor(seconds * Core.SetLPS);
            outIsDone = false;

            resetCurtain();
            createCurtain(color);
            curtain.Opacity = 1;
        }

        public static void InFromLast(float seconds)
        {
            In(LastColor, seconds);
        }

        public static void Out(Color color, float seconds)
        {
            // Remembered so InFromLast can fade back in from the same colour.
            LastColor = color;
            Fade.color = color;
            fader = Math.Max(1, (int)Math.Floor(seconds * Core.SetLPS)) * -1;
            fadeFrom = (int)Math.Floor(seconds * Core.SetLPS) * -1;
            outIsDone = false;

            resetCurtain();
            createCurtain(color);
        }

        public static void Update()
        {
            if (fader > -1 && fader < 1)
            {
                IsActive = false;

                if (curtain != null)
                {
                    curtain.Dispose();
                }
            }
            else
            {
                IsActive = true;
            }

            // Handlers fire once when the counter reaches -1 or 1 and are then removed, so each
            // must be added again for the next fade.
            if (Mather.Approx(fader, -1))
            {
                outIsDone = true;

                if (OnFadeOut != null)
                {
                    EventHandler fired = OnFadeOut;
                    fired(null, EventArgs.Empty);

                    // Clear the handlers that fired; one added while they ran waits for the next fade.
                    foreach (Delegate dEvent in fired.GetInvocationList())
                    {
                        OnFadeOut -= (EventHandler)dEvent;
                    }
                }
            }
            else if (Mather.Approx(fader, 1))
            {
                if (OnFadeIn != null)
                {
                    EventHandler fired = OnFadeIn;
                    fired(null, EventArgs.Empty);

                    // Clear the handlers that fired; one added while they ran waits for the next fade.
                    foreach (Delegate dEvent in fired.GetInvocationList())
                    {
                        OnFadeIn -= (EventHandler)dEvent;
                    }
                }
            }
            
            // The counter steps toward 0 by one each update; zero means idle.
            if (fader > 0)
                fader--;
            else if (fader < 0)
                fader++;

            // Fading in, opacity goes from (30-1)/30 down to 0; fading out, the curtain holds full
            // opacity at -1.
            if (fader > 0)
                curtain.Opacity = (fader - 1f) / fadeFrom;
            else if (Mather.Approx(fader, -1))
                curtain.Opacity = 1;
            else if (fader < 0)
                curtain.Opacity = (fader * -1) / (float)fadeFrom + 1f;
        }

        private static void createCurtain(Color color)
        {
            curtain = Shape.Box(Stage.System, 1, color, null, 0, .1f, Stage.System.Left, Stage.System.Top, Stage.System.Right, Stage.System.Bottom);
        }

        private static void resetCurtain()
        {
            if (curtain != null)
            {
                curtain.Dispose();
            }
        }
    }
}
