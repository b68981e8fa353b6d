/*
 * Drives an ability-choice overlay through a small state machine. ShowLearnAbilityScreen picks one
 * of three pages and enters SHOWING, where Update polls a control map binding A or the left
 * trigger to the left ability and S or the right trigger to the right one. A press teaches the
 * player that ability at once and enters SELECTED. After SELECT_TIME seconds Update calls Hide,
 * which starts FADEOUT, and after FADE_OUT_TIME more seconds the state returns to HIDDEN. Draw
 * renders the current page while not HIDDEN, fading it by the time Update last recorded, so Update
 * should run before Draw each frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using Life_After_Death_Windows_Client.UI.Screens;


namespace Life_After_Death_Windows_Client
{
    /// <summary>
    /// Learn Ability Screen
    /// 
    /// Used to show the ability learn screen. Shows one of three pages, each
    /// offering two abilities that the player can learn.  The UI also handles
    /// the transition to and from that state.
    /// </summary>
    public class LearnAbilityScreen : Drawable
    {
        #region constants
        public enum LEARN_ABILITY_STATE
        {
            HIDDEN = 0,
            SHOWING = 1,
            SELECTED = 2,
            FADEOUT = 3
        };

        /// <summary>
        /// Seconds the page takes to fade from full to zero alpha once FADEOUT begins.
        /// </summary>
        private const double FADE_OUT_TIME = 1.2f;
        /// <summary>
        /// Seconds the selection highlight stays up before the fade starts, so the whole exit takes
        /// about 1.4 s.
        /// </summary>
        private const double SELECT_TIME = .2f;

        #endregion

        #region fields
        private LADGame mGame;
        private Player mPlayer;
        private Boolean mVisible;
        private int mCurLearnAbilityIdx;
        private ControlMap mControlMap;
        /// <summary>
        /// Game time, in seconds, of the last Update; Draw computes the fade alpha from this rather
        /// than from its own clock.
        /// </summary>
        private double mLastUpdateTime;

        private LEARN_ABILITY_STATE mState;

        private Sprite[] mLearnAbilityScreenSprites;
        private double mFadeOutStart;
        private double mSelectStart;
        private int mSelectIdx;
        #endregion

        #region learn ability data
        /// <summary>
        /// Rows are pages, indexed by mCurLearnAbilityIdx; column 0 is the left choice and column 1
        /// the right, passed as names to Player.LearnAbility.
        /// </summary>
        private string[,] mLearnAbilityAbilities = 
        {
            {"Shockwave", "SonicBlast"},
            {"GroundDrill", "MusicManNoteBomb"},
            {"Mugging", "GlancingArmor"}
        };
        #endregion

        public LearnAbilityScreen(LADGame game, Player player)
        {
            mGame = game;
            mPlayer = player;
            mLastUpdateTime = 0;

            mState = LEARN_ABILITY_STATE.HIDDEN;
            mFadeOutStart = 0;
            mSelectStart = 0;
            mSelectIdx = 0;

            //Set up sprites for each ability learning page
            mLearnAbilityScreenSprites = new Sprite[3];
            // The three pages share an index with the rows of mLearnAbilityAbilities, so a page
            // index outside 0 to 2 throws IndexOutOfRangeException in both Draw and the handlers.
            mLearnAbilityScreenSprites[0] = new Sprite(mGame.Content.Load<Texture2D>("Sprites\\UI\\ChooseAbilityScreen\\learnability_0"),
                mGame.SpriteBatch);
            mLearnAbilityScreenSprites[1] = new Sprite(mGame.Content.Load<Texture2D>("Sprites\\UI\\ChooseAbilityScreen\\learnability_1"),
                mGame.SpriteBatch);
            mLearnAbilityScreenSprites[2] = new Sprite(mGame.Content.Load<Texture2D>("Sprites\\UI\\ChooseAbilityScreen\\learnability_2"),
                mGame.SpriteBatch);

            ControlMap.ControlMapEntry firstAbilityBinding = new ControlMap.ControlMapEntry("SelectLeftAbility",
                Buttons.LeftTrigger, Keys.A);
            ControlMap.ControlMapEntry secondAbilityBinding = new ControlMap.ControlMapEntry("SelectRightAbility", Buttons.RightTrigger,
                Keys.S);

            firstAbilityBinding.AddHandler(ControlMap.ControlMapEntry.HandlerType.Pressed, LearnFirstAbilityHandler);
            secondAbilityBinding.AddHandler(ControlMap.ControlMapEntry.HandlerType.Pressed, LearnSecondAbilityHandler);
             
            mControlMap = new ControlMap();
            mControlMap.AddBinding(firstAbilityBinding);
            mControlMap.AddBinding(secondAbilityBinding);

        }

        public Boolean IsVisible()
        {
            return mState != LEARN_ABILITY_STATE.HIDDEN;
        }

        public void Hide(Boolean fadeOut, GameTime gameTime)
        {
            mState = LEARN_ABILITY_STATE.FADEOUT;
            // Update and Draw measure the fade against this start time.
            mFadeOutStart = gameTime.TotalGameTime.TotalSeconds;
        }

        private void SelectAbility(int idx, GameTime gameTime)
        {
            mState = LEARN_ABILITY_STATE.SELECTED;
            mSelectStart = gameTime.TotalGameTime.TotalSeconds;
            mSelectIdx = idx;

            SoundManager.Controller.PlaySound("menu-actionconf");
        }

        //
        // Shows the learn ability screen. The index passed in is used to
        // select a set of abilities for the UI.
        public void ShowLearnAbilityScreen(int screenIdx)
        {
            // Resetting both timers and the highlight index keeps a page shown again from
            // inheriting the previous selection's timing.
            mCurLearnAbilityIdx = screenIdx;
            mState = LEARN_ABILITY_STATE.SHOWING;

            mSelectIdx = 0;
            mSelectStart = 0d;
            mFadeOutStart = 0d;
        }

        public void LearnFirstAbilityHandler(ControlMap.ControlMapEntry binding, ControlMap.ControlMapEntry.HandlerType eventType, GameTime gameTime)
        {
            // The ability is learned on the press itself, before the highlight and fade; further
            // presses go unheard because Update polls the control map only in SHOWING.
            mPlayer.LearnAbility(mLearnAbilityAbilities[mCurLearnAbilityIdx, 0]);
            SelectAbility(0, gameTime);
        }

        public void LearnSecondAbilityHandler(ControlMap.ControlMapEntry binding, ControlMap.ControlMapEntry.HandlerType eventType, GameTime gameTime)
        {
            mPlayer.LearnAbility(mLearnAbilityAbilities[mCurLearnAbilityIdx, 1]);
            SelectAbility(1, gameTime);
        }

        public void Update(GameTime gameTime)
        {
            if (mState == LEARN_ABILITY_STATE.SHOWING)
            {
                mControlMap.HandleInput(mGame.getInputManager(), gameTime);
            }
            else if (mState == LEARN_ABILITY_STATE.SELECTED)
            {
                //See if it is time to transition to the fadeout state
                if (gameTime.TotalGameTime.TotalSeconds >= mSelectStart + SELECT_TIME)
                {
                    mSelectStart = 0;
                    Hide(true, gameTime);
                }
            }
            else if (mState == LEARN_ABILITY_STATE.FADEOUT)
            {
                //See if it is time to stop rendering
                if (gameTime.TotalGameTime.TotalSeconds >= mFadeOutStart + FADE_OUT_TIME)
                {
                    mVisible = false;
                    mFadeOutStart = 0;

                    mState = LEARN_ABILITY_STATE.HIDDEN;
                }
            }

            // Recorded in every state, so the alpha Draw computes stays in step with the latest
            // update.
            mLastUpdateTime = gameTime.TotalGameTime.TotalSeconds;
        }

        public void Draw()
        {
            if (mState != LEARN_ABILITY_STATE.HIDDEN)
            {
                Sprite s = mLearnAbilityScreenSprites[mCurLearnAbilityIdx];
                float alpha = 1;

                if (mState == LEARN_ABILITY_STATE.FADEOUT)
                {
                    //Determine the alpha value of the sprite as the picture fades out
                    alpha = (float)((mFadeOutStart + FADE_OUT_TIME - mLastUpdateTime) / FADE_OUT_TIME);
                    // Alpha falls linearly from 1 at the fade start to 0 after FADE_OUT_TIME; for
                    // a fade starting at 10.0 s with the last update at 10.6 s, (11.2 - 10.6) /
                    // 1.2 gives 0.5. Clamping keeps it within 0 to 1 if Update ran past the end.
                    alpha = MathHelper.Clamp(alpha, 0, 1);
                }

                s.Draw(new Vector2(0, 0), SpriteEffects.None, 1, alpha);

                if (mState == LEARN_ABILITY_STATE.SELECTED)
                {
                    // The highlight is a 138-pixel square at y 235, placed at x 374 over the left
                    // choice or x 757 over the right, on a page drawn at the origin.
                    Rectangle selectRect = new Rectangle(mSelectIdx == 0 ? 374 : 757, 235, 138, 138);
                    RectangleShape rectShape = new RectangleShape(selectRect, Color.Yellow, 4, mGame);
                    rectShape.Draw();
                }
            }
        }
    }
}
