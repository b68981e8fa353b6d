#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

#endregion

namespace Life_After_Death_Windows_Client
{
    /// <summary>
    /// Helper for reading input from keyboard and gamepad. This class tracks both
    /// the current and previous state of both input devices, and implements query
    /// properties for high level input actions (such as "move up through the menu"
    /// or "pause the game").
    /// </summary>
    public class InputManager
    {

        // yeah doing it all in one class and very unoptimized, but enough time for now
        #region Fields

        private KeyboardState mKeyboardState;
        /// <summary>
        /// Previous-frame snapshots; edge queries compare these with the current state, so they
        /// must be copied before the new read each Update.
        /// </summary>
        private KeyboardState mLastKeyboardState;
        private GamePadState[] mGamePadState; // Supports up to 4 controllers
        private GamePadState[] mLastGamePadState;

        /// <summary>
        /// Null until some gamepad query without an explicit player sees input; from then on,
        /// null-player queries read only that pad.
        /// </summary>
        private PlayerIndex? mControllingPlayer;

        private float mCurLeftControllerVibration;
        private float mCurRightControllerVibration;

        /// <summary>
        /// Set when a keyboard or gamepad press edge is reported, and cleared at the start of every
        /// Update, so it only covers the current frame.
        /// </summary>
        private bool pressTested;


        #region Support for Vibrating Controllers

        private bool mControllerVibrating;
        private double mControllerVibrateStartTime;
        private double mControllerVibrateDuration;

        #endregion

        #endregion

        public PlayerIndex? ControllingPlayer
        {
            get
            {
                return mControllingPlayer;
            }
            set
            {
                mControllingPlayer = value;
            }
        }

        public bool PressHasBeenTested
        {
            get
            {
                return pressTested;
            }
            set
            {
                pressTested = value;
            }
        }

        #region Constructors and Initialization

        /// <summary>
        /// Constructor
        /// </summary>
        public InputManager()
        {
            // Seeding last and current from one read means a key already held at construction
            // doesn't register as a press on the first frame.
            mLastKeyboardState = mKeyboardState = Keyboard.GetState();
            mGamePadState = new GamePadState[4];
            mGamePadState[0] = GamePad.GetState(PlayerIndex.One);
            mGamePadState[1] = GamePad.GetState(PlayerIndex.Two);
            mGamePadState[2] = GamePad.GetState(PlayerIndex.Three);
            mGamePadState[3] = GamePad.GetState(PlayerIndex.Four);

            // Same seeding for the pads, so no button edge is reported before the first Update.
            mLastGamePadState = new GamePadState[4];
            mLastGamePadState[0] = mGamePadState[0];
            mLastGamePadState[1] = mGamePadState[1];
            mLastGamePadState[2] = mGamePadState[2];
            mLastGamePadState[3] = mGamePadState[3];

            mControllingPlayer = null;

            mCurLeftControllerVibration = 0.0f;
            mCurRightControllerVibration = 0.0f;

            pressTested = false;

        }
        #endregion

        #region Public Methods

        // Keyboard Methods
        public bool IsKeyDown(Keys key)
        {
            if (mKeyboardState.IsKeyDown(key))
            {
                return true;
            }

            return false;
        }

        public bool IsKeyUp(Keys key)
        {
            // True only on the release frame: up now, but down in the previous snapshot.
            return !mKeyboardState.IsKeyDown(key) && mLastKeyboardState.IsKeyDown(key);
        }

        public bool IsKeyPressed(Keys key)
        {
            // True only on the first frame of a press, so holding a key fires once.
            bool isPressed = !mLastKeyboardState.IsKeyDown(key) && mKeyboardState.IsKeyDown(key);
            if (isPressed)
            {
                pressTested = true;
            }
            return isPressed;
        }


        // GamePad Methods

        public bool IsButtonDown(Buttons button)
        {
            return IsButtonDown(button, null);
        }

        public bool IsButtonDown(Buttons button, PlayerIndex? player)
        {
            PlayerIndex? playerIndex = null;
            // With no player given and none chosen yet, the first pad holding the button claims
            // control; otherwise an explicit player overrides the controlling one.
            if (player == null && mControllingPlayer == null)
            {
                playerIndex = IsButtonDownAnyController(button);
                if (playerIndex != null)
                {
                    mControllingPlayer = playerIndex;
                }
            }
            else if (player != null)
            {
                playerIndex = player;
            }
            else // (mControllingPlayer != null)
            {
                playerIndex = mControllingPlayer;
            }

            // The cast is used as an array index; PlayerIndex One to Four map to 0 to 3.
            return (playerIndex != null && mGamePadState[(int)playerIndex].IsButtonDown(button));
        }
        public PlayerIndex? IsButtonDownAnyController(Buttons button)
        {
            // Scans in order One to Four, so if several pads match, the lowest index wins.
            for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; i++)
            {
                if (IsButtonDown(button, i))
                {
                    return i;
                }
            }

            return null;
        }

        public bool IsButtonUp(Buttons button)
        {
            return IsButtonUp(button, null);
        }

        public bool IsButtonUp(Buttons button, PlayerIndex? player)
        {
            PlayerIndex? playerIndex = null;
            if (player == null && mControllingPlayer == null)
            {
                playerIndex = IsButtonUpAnyController(button);
                if (playerIndex != null)
                {
                    mControllingPlayer = playerIndex;
                }
            }
            else if (player != null)
            {
                playerIndex = player;
            }
            else // (mControllingPlayer != null)
            {
                playerIndex = mControllingPlayer;
            }

            // Release edge for that pad, matching the keyboard IsKeyUp rule.
            return (playerIndex != null && (!mGamePadState[(int)playerIndex].IsButtonDown(button) && mLastGamePadState[(int)playerIndex].IsButtonDown(button)));
        }
        public PlayerIndex? IsButtonUpAnyController(Buttons button)
        {
            for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; i++)
            {
                if (IsButtonUp(button, i))
                {
                    return i;
                }
            }

            return null;
        }

        public bool IsButtonPressed(Buttons button)
        {
            return IsButtonPressed(button, null);
        }

        /// <summary>
        /// Pressing any pad's button while no player is chosen both reports the press and makes
        /// that pad the controlling player.
        /// </summary>
        public bool IsButtonPressed(Buttons button, PlayerIndex? player)
        {
            bool pressed = false;
            PlayerIndex? playerIndex = null;
            if (player == null && mControllingPlayer == null)
            {
                playerIndex = IsButtonPressedAnyController(button);
                if (playerIndex != null)
                {
                    mControllingPlayer = playerIndex;
                }
            }
            else if (player != null)
            {
                playerIndex = player;
            }
            else // (mControllingPlayer != null)
            {
                playerIndex = mControllingPlayer;
            }

            if (playerIndex != null)
            {
                // Press edge: down now and up in the previous snapshot.
                pressed = mGamePadState[(int)playerIndex].IsButtonDown(button) && !mLastGamePadState[(int)playerIndex].IsButtonDown(button);
            }
            else
            {
                pressed = false;
            }

            if (pressed)
            {
                pressTested = true;
            }

            return pressed;
        }

        public PlayerIndex? IsButtonPressedAnyController(Buttons button)
        {
            for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; i++)
            {
                if (IsButtonPressed(button, i))
                {
                    return i;
                }
            }

            return null;
        }


        

        #endregion




        #region Update Method

        /// <summary>
        /// Gets the current state of the keyboard and gamepad devices.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            // The old state must be saved before the new read, or every edge query would compare a
            // state with itself.
            mLastKeyboardState = mKeyboardState;
            mKeyboardState = Keyboard.GetState();

            mLastGamePadState[0] = mGamePadState[0];
            mLastGamePadState[1] = mGamePadState[1];
            mLastGamePadState[2] = mGamePadState[2];
            mLastGamePadState[3] = mGamePadState[3];

            mGamePadState[0] = GamePad.GetState(PlayerIndex.One);
            mGamePadState[1] = GamePad.GetState(PlayerIndex.Two);
            mGamePadState[2] = GamePad.GetState(PlayerIndex.Three);
            mGamePadState[3] = GamePad.GetState(PlayerIndex.Four);

            // Reset here so the flag reflects only the frame that follows this read.
            pressTested = false;

            // if they are vibrating, and this is the first update since it started
            // need to start recording how long they are vibrating for
            if (mControllerVibrating && mControllerVibrateStartTime == 0)
            {
                // The start time is taken on the next Update, since StartControllerVibrating has
                // no GameTime; the value 0 marks "not started yet".
                mControllerVibrateStartTime = gameTime.TotalGameTime.TotalSeconds;
            }

            // If they are vibrating, see if they should stop
            if (mControllerVibrating)
            {
                // Ok - we have been vibrating for long enough - lets STOP that vibrating
                if (gameTime.TotalGameTime.TotalSeconds - mControllerVibrateStartTime >= mControllerVibrateDuration)
                {
                    StopControllerVibrating();
                }
            }
        }

        #endregion

        #region Controller Vibration
        /// <summary>
        /// Starts controller vibrate
        /// 
        /// See: http://msdn.microsoft.com/en-us/library/ff829773.aspx
        /// </summary>
        /// <param name="amt">This value must be between 0.0 and 1.0. 
        ///                   When you set the value for vibration, 1.0 represents full vibration; 
        ///                   setting a value of 0.5 sets vibration to a half of full vibration.</param>
        /// <param name="duration">the length of time in seconds the vibration should occur</param>
        public void StartControllerVibrating(float amt, double duration)
        {
            // Stopping first resets the start time and duration, so a new rumble restarts the
            // timer instead of extending the old one.
            StopControllerVibrating();
            mControllerVibrating = true;

            mControllerVibrateDuration = duration;
            // With no controlling player chosen, pad One is asked (a no-op when none is attached).
            // Both motors get the same strength.
            GamePad.SetVibration(mControllingPlayer.GetValueOrDefault(), amt, amt);
        }

        /// <summary>   
        /// Stops controller vibration
        /// </summary>
        public void StopControllerVibrating()
        {
            mControllerVibrating = false;
            mControllerVibrateStartTime = 0;
            mControllerVibrateDuration = 0;
            // Update calls this whenever a rumble runs out.
            GamePad.SetVibration(mControllingPlayer.GetValueOrDefault(), 0.0f, 0.0f);

        }
        #endregion

    }
}
