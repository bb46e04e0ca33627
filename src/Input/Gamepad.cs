#region Using Statements


using System;
using System.Collections.Generic;
using OpenTK;
using OpenTK.Input;


#endregion


namespace TorvoTro.OFE.Input
{

    /* Gamepad.cs
     * 
     *          This is the ultimate Gamepad class. It can handle everything you need regarding gamepads.
     * 
     */

    /// <summary>
    /// This class handles all gamepads.
    /// </summary>
    public class Gamepad
    {

        #region Fields and Options

        // these are the only things you can change:
        public static float DeadZone = 0.1f;    // how much of an input should be ignored

        #endregion


        #region Class Fields and Initialization


        public static int Count { get; private set; }   // the number of gamepads in the system (static)

        private static List<Gamepad> all;           // all the gamepad objects

        private static Gamepad one;                 // these are static gamepad objects in case you want to get input from 
        private static Gamepad two;                 // all gamepads or if don't care which gamepad provides the input
        private static Gamepad three;
        private static Gamepad four;
        private static Gamepad any;
        private static Gamepad none;


        // runs once, must be called before the game loop begins
        internal static void Init()
        {
            Debug.Log("Initializing the gamepads...");

            // Count must be set before the pads below are built, because each constructor compares
            // its index against it to decide whether the pad exists.
            Count = Core.glWindow.Joysticks.Count;       // get the specified amount of joysticks

            // create static gamepad objects
            any = new Gamepad();
            none = new Gamepad();
            // The numbers are one-based: pad n reads Joysticks[n - 1]. A number above Count gives
            // a pad with Exists false whose arrays stay null.
            one = new Gamepad(1);
            two = new Gamepad(2);
            three = new Gamepad(3);
            four = new Gamepad(4);

            // This order sets the search order for Any: when several pads respond, the
            // lowest-numbered one wins and becomes LastPressed.
            all = new List<Gamepad>()                    // create a list of all gamepad objects
            {
                One,
                Two,
                Three,
                Four,
            };


            Debug.LogSuccess("Finished initializing the gamepads.");
        }

        #endregion


        #region Object Construction and Fields

        /// <summary>
        /// Index -1 skips all hardware setup, so an object made this way never reports input unless
        /// it is Any.
        /// </summary>
        public Gamepad() : this(-1) { }     // this only allows static use

        private bool[] IsDown;              // holds whether a gamepad button is currently pressed
        private bool[] WasDown;             // holds whether a gamepad button was pressed last frame
        public Boolean RumbleEnabled = true; // will the controller allow rumbling

        private float[] axisMagnitude;                  // holds the magnitude for each axis
        private float[] previousAxisMagnitude;          // holds the magnitude for each axis last frame

        // this constructor is necessary for an auxiliary input object (e.g. not part of an actor and just added to the game)
        public Gamepad(int index)
        {
            if (index > 0)
                Debug.Log("Setting up gamepad #" + index + "...");
            else
                Debug.Log("Creating a new auxiliary gamepad object...");

            this.index = index;     // save the index

            // check that the gamepad exists and gather some information about it
            if (index > 0)
            {
                if (index > Count)
                {
                    Debug.LogNote("Gamepad #" + index + " is not connected to the system.");
                    Exists = false;
                    return;
                }
                else
                {
                    Exists = true;
                    NumberOfButtons = Core.glWindow.Joysticks[index - 1].Button.Count;
                    // Axes are paired two per stick, so for example 7 axes gives 3 sticks.
                    NumberOfSticks = Core.glWindow.Joysticks[index - 1].Axis.Count / 2;
                    NumberOfAxes = Core.glWindow.Joysticks[index - 1].Axis.Count;
                    // The button arrays always have 24 slots whatever NumberOfButtons is, and
                    // Check only accepts button values 1 to 23.
                    IsDown = new bool[24];
                    WasDown = new bool[24];
                    axisMagnitude = new float[NumberOfAxes];
                    previousAxisMagnitude = new float[NumberOfAxes];
                }
            }
            else
            {
                Exists = false;
            }

            if (index > 0)
                Debug.LogSuccess("Gamepad #" + index + " is ready to go.");
            else
                Debug.LogSuccess("A new auxiliary gamepad object is ready to go.");
        }

        // this allows access to the class field(? I don't know what you call these)
        #region Properties
        public bool Exists { get; private set; }

        public int NumberOfButtons { get; private set; }
        public int NumberOfSticks { get; private set; }
        public int NumberOfAxes { get; private set; }
        public bool HasHatStick { get; private set; }
        #endregion

        // this gives access to different Gamepad objects
        #region Methods
        // these gets all the gamepads as well as statically needed gamepads
        public static List<Gamepad> All { get { return all; } }
        public static Gamepad One { get { return one; } }
        public static Gamepad Two { get { return two; } }
        public static Gamepad Three { get { return three; } }
        public static Gamepad Four { get { return four; } }
        public static Gamepad Any { get { return any; } }
        public static Gamepad None { get { return none; } }
        /// <summary>
        /// Only the Any lookups write this. It keeps the last pad that answered true and is never
        /// cleared.
        /// </summary>
        public static Gamepad LastPressed { get; set; }
        #endregion

        #endregion


        #region Gathering Inputs

        // this allows access to the class field(? I don't know what you call these)
        #region Properties
        private int index;                              // this gamepad's index
        public int Index { get { return index; } }      // gets this gamepad's index without allowing it to be changed
        #endregion

        // this allows access to the class field(? I don't know what you call these)
        #region Hat Switch
        public Direction HatSwitchDirection { get; private set; }           // holds which hatstick direction is pressed NOW
        private Direction hatSwitchDirectionLastFrame { get; set; }         // holds which hatstick direction was pressed LAST FRAME
        public bool HatSwitchPressedThisFrame { get; private set; }         // detemines whether the hatstick was pressed this frame
        public Direction PreviousHatStickDirection { get; private set; }    // knows what direction the hatstick was pressed this frame
        #endregion

        /// <summary>
        /// This runs every update before the new button states are read, so slots beyond
        /// NumberOfButtons stay false.
        /// </summary>
        private void resetAllButtons()
        {
            for (int i = 0; i < IsDown.Length; i++)
                IsDown[i] = false;
        }
        #endregion


        #region Rumbling
        public float HighMotor { get; set; }                // holds the amount the gamepad should rumble from the high motor
        public float LowMotor { get; set; }                 // holds the amount the gamepad should rumble from the low motor
        public float RumbleLength { get; set; }             // holds how long the gamepad should rumble

        // this function makes the gamepad rumble
        public void Rumble(float lowMotor, float highMotor, float howLong)
        {
            RumbleLength = howLong;
            LowMotor = lowMotor;
            HighMotor = highMotor;
        }
        #endregion


        #region Check Buttons
        // this returns whether the specified buttons are held
        public bool Held(params Button[] buttons)
        {
            foreach (Button button in buttons)
            {
                if (this.Check(button, false))
                {
                    return true;
                }
            }

            return false;
        }

        // this returns whether the specified buttons were pressed this frame
        public bool Pressed(params Button[] buttons)
        {
            foreach (Button button in buttons)
            {
                if (this.Check(button, true))
                {
                    return true;
                }
            }

            return false;
        }

        // this doesn't return true for held down buttons after the first frame
        internal bool Check(Button buttonToCheck, bool noRepeat)
        {
            if (this == Gamepad.Any)
            {
                // The first pad that matches wins and is stored as LastPressed. The later pads are
                // not checked.
                for (int i = 0; i < All.Count; i++)
                {
                    if (All[i].Check(buttonToCheck, noRepeat))
                    {
                        Gamepad.LastPressed = All[i];
                        return true;
                    }
                }

                return false;
            }
            else
            {
                // This test runs before the index check, so None and unconnected pads return false
                // instead of throwing.
                if (!Exists)
                    return false;

                if (Index <= 0)
                {
                    throw new IndexOutOfRangeException();
                }
                else
                {
                    // Values of zero or less, or of 24 and above, are treated as not pressed
                    // rather than indexing out of range.
                    if ((int)buttonToCheck <= 0 || (int)buttonToCheck >= IsDown.Length)
                        return false;

                    return (noRepeat && IsDown[(int)buttonToCheck - 1] && !WasDown[(int)buttonToCheck - 1]) || (!noRepeat && IsDown[(int)buttonToCheck - 1]);
                }
            }
        }

        // this function lets you set up a general "cancel" key
        public bool Cancel(bool NoRepeat)
        {

            // B is tested first, so when both buttons are down B alone decides the result. The
            // result is the same either way.
            if (this.Check(Button.B, NoRepeat))
            {
                return true;
            }


            if (this.Check(Button.Back, NoRepeat))
            {
                return true;
            }



            return false;
        }
        #endregion


        #region Check Axes/Dpad

        // this allows access to the class field(? I don't know what you call these)
        #region Properties
        public bool PressedUp { get { return checkUp(true); } }     // returns whether the "up" button/axis was pressed this frame
        public bool HeldUp { get { return checkUp(false); } }       // returns whether the "up" button/axis is currently being held
        #endregion

        // checks to see if the "up" button/axis matches the specified input type
        private bool checkUp(bool noRepeat)
        {
            // check all gamepads
            if (this == Gamepad.Any)
            {
                // Any only asks pads that exist, and stores the first pad that matches as
                // LastPressed.
                for (int i = 0; i < All.Count; i++)
                {
                    if (All[i].Exists && All[i].checkUp(noRepeat))
                    {
                        Gamepad.LastPressed = All[i];
                        return true;
                    }
                }

                return false;
            }
            else if (!Exists)
            {
                return false;
            }

            // check if hatstick is up
            if (!noRepeat || HatSwitchPressedThisFrame)
            {
                switch (HatSwitchDirection)
                {
                    case Direction.UpLeft:
                    case Direction.UpRight:
                    case Direction.Up:
                        return true;
                }
            }

            // check the specific axis for up inputted
            if (NumberOfAxes >= 2 && axisMagnitude[1] < -0.5f && (!noRepeat || (noRepeat && previousAxisMagnitude[1] > -0.5f)))
                return true;

            return false;
        }


        // this allows access to the class field(? I don't know what you call these)
        #region Properties
        public bool PressedDown { get { return checkDown(true); } }
        public bool HeldDown { get { return checkDown(false); } }
        #endregion

        // checks to see if the "down" button/axis matches the specified input type
        private bool checkDown(bool noRepeat)
        {
            if (this == Gamepad.Any)
            {
                for (int i = 0; i < All.Count; i++)
                {
                    if (All[i].Exists && All[i].checkDown(noRepeat))
                    {
                        Gamepad.LastPressed = All[i];
                        return true;
                    }
                }

                return false;
            }
            else if (!Exists)
            {
                return false;
            }

            if (!noRepeat || HatSwitchPressedThisFrame)
            {
                switch (HatSwitchDirection)
                {
                    case Direction.DownLeft:
                    case Direction.DownRight:
                    case Direction.Down:
                        return true;
                }
            }

            if (NumberOfAxes >= 2 && axisMagnitude[1] > 0.5f && (!noRepeat || (noRepeat && previousAxisMagnitude[1] < 0.5f)))
                return true;

            return false;
        }


        // this allows access to the class field(? I don't know what you call these)
        #region Properties
        public bool PressedLeft { get { return checkLeft(true); } }
        public bool HeldLeft { get { return checkLeft(false); } }
        #endregion

        // checks to see if the "left" button/axis matches the specified input type
        private bool checkLeft(bool noRepeat)
        {
            if (this == Gamepad.Any)
            {
                for (int i = 0; i < All.Count; i++)
                {
                    if (All[i].Exists && All[i].checkLeft(noRepeat))
                    {
                        Gamepad.LastPressed = All[i];
                        return true;
                    }
                }

                return false;
            }
            else if (!Exists)
            {
                return false;
            }

            if (!noRepeat || HatSwitchPressedThisFrame)
            {
                switch (HatSwitchDirection)
                {
                    case Direction.UpLeft:
                    case Direction.DownLeft:
                    case Direction.Left:
                        return true;
                }
            }

            if (NumberOfAxes >= 2 && axisMagnitude[0] < -0.5f && (!noRepeat || (noRepeat && previousAxisMagnitude[0] > -0.5f)))
                return true;

            return false;
        }


        // this allows access to the class field(? I don't know what you call these)
        #region Properties
        public bool PressedRight { get { return checkRight(true); } }
        public bool HeldRight { get { return checkRight(false); } }
        #endregion

        // checks to see if the "right" button/axis matches the specified input type
        private bool checkRight(bool noRepeat)
        {
            if (this == Gamepad.Any)
            {
                for (int i = 0; i < All.Count; i++)
                {
                    if (All[i].Exists && All[i].checkRight(noRepeat))
                    {
                        Gamepad.LastPressed = All[i];
                        return true;
                    }
                }

                return false;
            }
            else if (!Exists)
            {
                return false;
            }

            if (!noRepeat || HatSwitchPressedThisFrame)
            {
                switch (HatSwitchDirection)
                {
                    case Direction.UpRight:
                    case Direction.DownRight:
                    case Direction.Right:
                        return true;
                }
            }

            if (NumberOfAxes >= 2 && axisMagnitude[0] > 0.5f && (!noRepeat || (noRepeat && previousAxisMagnitude[0] < 0.5f)))
                return true;

            return false;
        }


        // gets the magnitude of the specified axis
        public float AxisMagnitude(int index)
        {
            if (index < 0 || index >= NumberOfAxes)
                return 0;
            else
                return axisMagnitude[index];
        }
        #endregion


        #region Sticks
        // check the left stick angle (rotation)
        public float LeftStickAngle()
        {
            float x = LeftStickX();
            float y = LeftStickY();

            // A stick at exact rest gives -1 as a marker instead of an angle.
            if (y == 0 && x == 0)
            {
                return -1;
            }

            return -Mather.RadiansToRevolutions(Mather.Atan2(x, y)) - 0.5f;
        }

        // check the left stick magnitude (how far it's pressed away from the center/rest position)
        public float LeftStickMagnitude()
        {
            float x = Math.Abs(LeftStickX());
            float y = Math.Abs(LeftStickY());
            // The Abs calls above do not change the result, since each value is squared here.
            float magnitude = (float)Math.Sqrt(x * x + y * y);

            if (Mather.Abs(magnitude) < DeadZone)
                return 0;
            else
                return magnitude;
        }

        // check the left sticks horizontal position (an absolute of zero is the rest position)
        public float LeftStickX()
        {
            return checkStick(Stick.Left, Axis.X);
        }
        // check the left sticks vertical position (an absolute of zero is the rest position)
        public float LeftStickY()
        {
            return checkStick(Stick.Left, Axis.Y);
        }


        // check the right stick angle (rotation)
        public float RightStickAngle()
        {

            float x = RightStickX();
            float y = RightStickY();

            if (y == 0 && x == 0)
            {
                return -1;
            }

            return -Mather.RadiansToRevolutions(Mather.Atan2(x, y)) - 0.5f;
        }
        // check the right stick magnitude (how far it's pressed away from the center/rest position)
        public float RightStickMagnitude()
        {
            float x = Math.Abs(RightStickX());
            float y = Math.Abs(RightStickY());
            float magnitude = (float)Math.Sqrt(x * x + y * y);

            if (Mather.Abs(magnitude) < DeadZone)
                return 0;
            else
                return magnitude;
        }
        // check the right sticks horizontal position (an absolute of zero is the rest position)
        public float RightStickX()
        {
            return checkStick(Stick.Right, Axis.X);
        }
        // check the right sticks vertical position (an absolute of zero is the rest position)
        public float RightStickY()
        {
            return checkStick(Stick.Right, Axis.Y);
        }


        // checks the magnitude of the specified axis on the specified stick
        private float checkStick(Stick StickToCheck, Axis AxisToCheck)
        {
            float returnValue = 0;

            switch (StickToCheck)
            {
                case Stick.Left:
                    switch (AxisToCheck)
                    {
                        case Axis.X:
                            returnValue = AxisMagnitude(0);
                            break;
                        case Axis.Y:
                            // Axis 1 was already inverted in update, so this second inversion
                            // makes Y read positive when the stick is pushed up, in the usual
                            // screen-independent sense.
                            returnValue = AxisMagnitude(1) * -1;
                            break;
                    }
                    break;
                case Stick.Right:
                    switch (AxisToCheck)
                    {
                        case Axis.X:
                            returnValue = AxisMagnitude(2);
                            break;
                        case Axis.Y:
                            returnValue = AxisMagnitude(3) * -1;
                            break;
                    }
                    break;
            }

            return returnValue;
        }


        /// <summary>
        /// Stick is an enumeration of gamepad sticks.
        /// </summary>
        public enum Stick
        {
            Left = 0,
            Right,
        }

        /// <summary>
        /// Axis is an enumeration of gamepad axes.
        /// </summary>
        public enum Axis
        {
            X = 0,
            Y,
        }

        /// <summary>
        /// Direction is an enumeration of the gamepad directions in Eight-Way Directional Pad mode.
        /// </summary>
        public enum Direction
        {
            Center = 0,
            Up,
            Down,
            Left,
            Right,
            UpLeft,
            UpRight,
            DownLeft,
            DownRight,
        }
        #endregion


        #region Miscellaneous


        // this updates all the gamepads' states each frame
        internal static void UpdateAll()
        {
            // The driver is polled once here, before any pad copies its state, so every pad reads
            // values from the same poll.
            Core.glWindow.InputDriver.Poll();                // poll the joysticks for new data

            // Every pad in All is updated, including ones that do not exist. Those return at once.
            for (int i = 0; i < All.Count; i++)
            {
                All[i].update();
            }
        }


        // this updates the gamepad's state each frame
        private void update()
        {
            // A pad that does not exist has null arrays, so it must stop here before touching
            // them.
            if (!Exists)
                return;


            // update the buttons' states
            {
                // The old states must be copied into WasDown before they are cleared and read
                // again. Otherwise, Pressed could never tell a new press from a held button.
                IsDown.CopyTo(WasDown, 0);
                resetAllButtons();

                for (int i = 0; i < NumberOfButtons; i++)
                {
                    IsDown[i] = Core.glWindow.Joysticks[index - 1].Button[i];
                }
            }


            // update the axes' states
            {
                // The previous values are saved first so the Pressed direction checks can detect a
                // threshold crossing.
                axisMagnitude.CopyTo(previousAxisMagnitude, 0);

                for (int i = 0; i < NumberOfAxes; i++)
                {
                    axisMagnitude[i] = Core.glWindow.Joysticks[index - 1].Axis[i];

                    // Axes 1, 3 and 6 have their sign flipped. After this, negative means up on
                    // axis 1 and on the hat's vertical axis 6.
                    switch (i)
                    {
                        case 1:
                        case 3:
                        case 6:
                            axisMagnitude[i] *= -1;
                            break;
                    }
                }
            }


            // update the hat switch
            {
                hatSwitchDirectionLastFrame = HatSwitchDirection;


                // determine its current state
                if (NumberOfAxes >= 7)
                {
                    // Diagonals are tested before single directions. Otherwise a diagonal would
                    // match the plain Up, Down, Left or Right branch first and never be reported.
                    if (axisMagnitude[6] < -0.5f && axisMagnitude[5] < -0.5f)
                    {
                        HatSwitchDirection = Direction.UpLeft;
                    }
                    else
                        if (axisMagnitude[6] < -0.5f && axisMagnitude[5] > 0.5f)
                    {
                        HatSwitchDirection = Direction.UpRight;
                    }
                    else
                        if (axisMagnitude[6] > 0.5f && axisMagnitude[5] < -0.5f)
                    {
                        HatSwitchDirection = Direction.DownLeft;
                    }
                    else
                        if (axisMagnitude[6] > 0.5f && axisMagnitude[5] > 0.5f)
                    {
                        HatSwitchDirection = Direction.DownRight;
                    }
                    else
                        if (axisMagnitude[6] < -0.5f)
                    {
                        HatSwitchDirection = Direction.Up;
                    }
                    else
                        if (axisMagnitude[6] > 0.5f)
                    {
                        HatSwitchDirection = Direction.Down;
                    }
                    else
                        if (axisMagnitude[5] < -0.5f)
                    {
                        HatSwitchDirection = Direction.Left;
                    }
                    else
                        if (axisMagnitude[5] > 0.5f)
                    {
                        HatSwitchDirection = Direction.Right;
                    }
                    else
                    {
                        HatSwitchDirection = Direction.Center;
                    }
                }
                else
                {
                    HatSwitchDirection = Direction.Center;
                }


                // determine if it was "pressed" this frame
                if (HatSwitchDirection != hatSwitchDirectionLastFrame)
                {
                    HatSwitchPressedThisFrame = true;
                }
                else
                {
                    HatSwitchPressedThisFrame = false;
                }
            }


            // update the rumble motor
            {
                if (RumbleLength > 0 && RumbleEnabled)
                {
                    GamePad.SetVibration(index - 1, LowMotor, HighMotor);
                }
                else
                {
                    // With rumble disabled, any pending length is dropped instead of being kept
                    // for later. The motors stop once the rumble has ended or been disabled.
                    RumbleLength = 0;
                    GamePad.SetVibration(index - 1, 0, 0);
                }
                // The timer drops once per update by 1 / Core.SetLPS. The clamp keeps it from
                // going below zero, and rounding to three decimals keeps float drift from leaving
                // a tiny positive remainder.
                RumbleLength -= (1 / Core.SetLPS);
                RumbleLength = Mather.Clamp(RumbleLength, 0, float.MaxValue);
                RumbleLength = Mather.Round(RumbleLength, 3);
            }
        }
        #endregion
    }
}
