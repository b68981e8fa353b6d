using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Life_After_Death_Windows_Client
{
    #region InputState
        /// <summary>
        ///     Storage object for combined keyboard/gamepad input state.
        /// </summary>
    public class InputState
    {
        /// <summary>
        /// Every query below goes through this manager; InputState keeps no input of its own.
        /// </summary>
        InputManager mManager;
        public InputManager Manager { get { return mManager; } }

        /// <summary>
        ///  Constructor
        /// </summary>
        public InputState( InputManager givenManager )
        {
            mManager = givenManager;
        }
 
        /// <summary>
        /// Helper for checking if a key was newly pressed during this update. The
        /// controllingPlayer parameter specifies which player to read input for.
        /// If this is null, it will accept input from any player. When a keypress
        /// is detected, the output playerIndex reports which player pressed it.
        /// </summary>
        public bool IsNewKeyPress(Keys key, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            if (controllingPlayer.HasValue)
            {
                // Read input from the specified player.
                playerIndex = controllingPlayer.Value;
                // The keyboard is not read per player, so every player index reports the same key
                // state.
                return mManager.IsKeyPressed(key);
            }

            // Each call passes a concrete player, so this recurses one level only. The first match
            // wins, which means a key press always reports PlayerIndex.One. If nothing matches,
            // playerIndex is left as Four.
            return IsNewKeyPress(key, PlayerIndex.One, out playerIndex) ||
                           IsNewKeyPress(key, PlayerIndex.Two, out playerIndex) ||
                           IsNewKeyPress(key, PlayerIndex.Three, out playerIndex) ||
                           IsNewKeyPress(key, PlayerIndex.Four, out playerIndex);                        
        }

        /// <summary>
        /// Helper for checking if a button was newly pressed during this update.
        /// The controllingPlayer parameter specifies which player to read input for.
        /// If this is null, it will accept input from any player. When a button press
        /// is detected, the output playerIndex reports which player pressed it.
        /// </summary>
        public bool IsNewButtonPress(Buttons button, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            if (controllingPlayer.HasValue)
            {
                // Read input from the specified player.
                playerIndex = controllingPlayer.Value;
                // Gamepad buttons are read for the given player only, so a button press reports
                // the pad that sent it.
                return mManager.IsButtonPressed(button, playerIndex);
            }

            // Accept input from any player.
            return (IsNewButtonPress(button, PlayerIndex.One, out playerIndex) ||
                    IsNewButtonPress(button, PlayerIndex.Two, out playerIndex) ||
                    IsNewButtonPress(button, PlayerIndex.Three, out playerIndex) ||
                    IsNewButtonPress(button, PlayerIndex.Four, out playerIndex));
        }

        /// <summary>
        /// Checks for a "menu select" input action.
        /// The controllingPlayer parameter specifies which player to read input for.
        /// If this is null, it will accept input from any player. When the action
        /// is detected, the output playerIndex reports which player pressed it.
        /// </summary>
        public bool IsMenuSelect(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            // Keys are checked before buttons, so the keyboard result decides playerIndex when
            // both are pressed in the same update.
            return IsNewKeyPress(Keys.Space, controllingPlayer, out playerIndex) ||
                   IsNewKeyPress(Keys.Enter, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.A, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.Start, controllingPlayer, out playerIndex);
        }


        /// <summary>
        /// Checks for a "menu cancel" input action.
        /// The controllingPlayer parameter specifies which player to read input for.
        /// If this is null, it will accept input from any player. When the action
        /// is detected, the output playerIndex reports which player pressed it.
        /// </summary>
        public bool IsMenuCancel(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return IsNewKeyPress(Keys.Escape, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.B, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.Back, controllingPlayer, out playerIndex);
        }


        /// <summary>
        /// Checks for a "menu up" input action.
        /// The controllingPlayer parameter specifies which player to read input for.
        /// If this is null, it will accept input from any player.
        /// </summary>
        public bool IsMenuUp(MenuScreen.MenuScrollDirection menuScrollDirection, PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            Keys dirKey;
            Buttons dirButton1;
            Buttons dirButton2;

            // Any value other than MenuScrollVertical is treated as horizontal.
            if (menuScrollDirection == MenuScreen.MenuScrollDirection.MenuScrollVertical)
            {
                //  Vertical
                dirKey = Keys.Up;
                dirButton1 = Buttons.DPadUp;
                dirButton2 = Buttons.LeftThumbstickUp;
            }
            else
            {
                //  Horizontal
                dirKey = Keys.Left;
                dirButton1 = Buttons.DPadLeft;
                dirButton2 = Buttons.LeftThumbstickLeft;
            }
            return IsNewKeyPress(dirKey, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(dirButton1, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(dirButton2, controllingPlayer, out playerIndex);
        }


        /// <summary>
        /// Checks for a "menu down" input action.
        /// The controllingPlayer parameter specifies which player to read input for.
        /// If this is null, it will accept input from any player.
        /// </summary>
        public bool IsMenuDown(MenuScreen.MenuScrollDirection menuScrollDirection, PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            Keys dirKey;
            Buttons dirButton1;
            Buttons dirButton2;

            if (menuScrollDirection == MenuScreen.MenuScrollDirection.MenuScrollVertical)
            {
                //  Vertical
                dirKey = Keys.Down;
                dirButton1 = Buttons.DPadDown;
                dirButton2 = Buttons.LeftThumbstickDown;
            }
            else
            {
                //  Horizontal
                dirKey = Keys.Right;
                dirButton1 = Buttons.DPadRight;
                dirButton2 = Buttons.LeftThumbstickRight;
            }
            return IsNewKeyPress(dirKey, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(dirButton1, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(dirButton2, controllingPlayer, out playerIndex);
        }

        /// <summary>
        /// Escape and Back also count as menu cancel, and Start also counts as menu select. One
        /// press can satisfy both checks in the same update.
        /// </summary>
        public bool IsPauseGame(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;

            return IsNewKeyPress(Keys.Escape, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.Back, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.Start, controllingPlayer, out playerIndex);
        }
    }
    #endregion
}
