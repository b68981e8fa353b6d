/*
 * Draws the in-game heads-up display in screen space and keeps the little state that display needs
 * between frames. The constructor loads one shared HUD sheet, the icon textures and one ready
 * animation per ability. Update runs only while the game is in GameRunningState. On each run it
 * records which abilities are usable, restarts an ability's ready animation when that ability
 * becomes usable, and makes the special-energy bar blink while energy is full. Draw reads the
 * player and world fresh on each call and paints the HUD from the fields Update wrote:
 * mCanUseAbilities for icon alpha and ready animations, mDrawSEBar for the blink. For those fields
 * to be current in a frame, Update has to run before Draw.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using SpriteSheetRuntime;

using Life_After_Death_Windows_Client.UI.HudElements;

namespace Life_After_Death_Windows_Client
{
    /// <summary>
    /// Most HUD pieces are regions of one sheet, drawn by pointing mHUDSprite.SourceRect at a
    /// region just before each Draw, so every draw must set its own region first. Game, world and
    /// player are captured in the constructor, and Update and Draw read the player through mPlayer.
    /// The death meter's callback is the exception: it asks the world for its player on every call.
    /// </summary>
    public class HUDUI : Drawable
    {
        private LADGame mGame;
        private World mWorld;
        /// <summary>
        /// Captured once from world.GetPlayer() in the constructor and used by Update and Draw from
        /// then on.
        /// </summary>
        private Player mPlayer;

        private SpriteSheet mHUDSpriteSheet;
        private Sprite mHUDSprite;
        /// <summary>
        /// Ten source regions on the HUD sheet, indexed by digit value 0 to 9. Their widths differ,
        /// from 21 to 36 px, so digit drawing advances by each glyph's own scaled width rather than
        /// a fixed step.
        /// </summary>
        private Rectangle[] mHUDHPTextRects;
        /// <summary>
        /// Keyed by the ability's Name. Draw indexes this with each queued powerup's name, so a
        /// name with no entry here makes the Dictionary indexer throw KeyNotFoundException.
        /// </summary>
        private Dictionary<string, Sprite> mHUDPowerupIconSprites;
        private Sprite mPowerupIconBubbleSprite;

        /// <summary>
        /// Ability icons keyed "NoteBomb", "Shockwave" and so on. The ready-animation dictionary
        /// spells the note bomb key "Notebomb", so each dictionary must be indexed with its own
        /// spelling.
        /// </summary>
        private Dictionary<string, Sprite> mHUDAbilityIconSprites;
        private SpriteSheet mHUDAbilityIconReadySprite;
        /// <summary>
        /// Eight separate Animation objects, one per ability, so each can be reset, started and
        /// stopped on its own.
        /// </summary>
        private Dictionary<string, Animation> mHUDAbilityIconReadyAnims;
        /// <summary>
        /// The usability seen on the last Update, per ability. Update compares the new CanUse
        /// result with this value to find the frame where an ability turns usable. Draw reads it to
        /// pick icon alpha and to decide whether to draw the ready animation.
        /// </summary>
        private Dictionary<string, bool> mCanUseAbilities;

        /// <summary>
        /// Whether Draw paints the special-energy fill. It stays true below full energy and is
        /// flipped by Update's blink timer while energy is full.
        /// </summary>
        private bool mDrawSEBar;
        /// <summary>
        /// Game-time seconds of the last blink toggle. Zero means the blink timer is not running.
        /// </summary>
        private double mLastSEBarUpdate;

        /// <summary>
        /// Built by initVengefulDeathMeter. Its OnUpdate callback keeps PercentFull in step with
        /// the player's death meter percentage.
        /// </summary>
        public HudBarMeter VengefulDeathMeter { get; private set; }

        /// <summary>
        /// Applied both to sprite scale and to the layout offsets in Draw, so those offsets are
        /// given in unscaled sheet pixels. For example, 96 * 0.8 places the health bar 76.8 px from
        /// the safe area's left edge.
        /// </summary>
        public static readonly float UI_HUD_SCALE = 0.8f;
        public static readonly float UI_ABILITY_ICON_DISABLED_ALPHA = 0.6f;

        /// <summary>
        /// Icons are 128 px square on disk, so at 0.45 they draw 57.6 px wide. With the 20 px
        /// spacing, each slot in Draw is (int)(20 + 57.6) = 77 px.
        /// </summary>
        public static readonly float UI_ABILITY_ICON_SCALE = 0.45f;
        public static readonly int UI_ABILITY_ICON_SPACING = 20;
        public static readonly int UI_ABILITY_ICON_WIDTH = 128;
        public static readonly int UI_ABILITY_ICON_HEIGHT = 128;
        public static readonly int UI_ABILITY_ICON_READY_SPEED = 12;

        /// <summary>
        /// mGame and mWorld are assigned before initVengefulDeathMeter because that method loads
        /// content through mGame and its callback captures mWorld. All textures and sheets come
        /// from mGame.Content, except the ready sheet and the animations' batch, which come from
        /// the static LADGame.Game.
        /// </summary>
        public HUDUI(LADGame game, World world)
        {
            mGame = game;
            mWorld = world;
            mPlayer = world.GetPlayer();

            initVengefulDeathMeter();

            // Only the sheet's texture is used, wrapped in one Sprite that every HUD region is
            // drawn through.
            mHUDSpriteSheet = mGame.Content.Load<SpriteSheet>("Sprites\\UI\\Hud\\hud");
            mHUDSprite = new Sprite(mHUDSpriteSheet.Texture, mGame.SpriteBatch);
            // The table has exactly ten entries, so any digit index outside 0 to 9 is out of range
            // for callers.
            mHUDHPTextRects = new Rectangle[10];
            mHUDHPTextRects[0] = new Rectangle(0, 291, 36, 35);
            mHUDHPTextRects[1] = new Rectangle(36, 291, 21, 34);
            mHUDHPTextRects[2] = new Rectangle(58, 291, 32, 35);
            mHUDHPTextRects[3] = new Rectangle(90, 290, 32, 36);
            mHUDHPTextRects[4] = new Rectangle(123, 291, 35, 35);
            mHUDHPTextRects[5] = new Rectangle(159, 291, 33, 35);
            mHUDHPTextRects[6] = new Rectangle(193, 291, 32, 35);
            mHUDHPTextRects[7] = new Rectangle(227, 291, 29, 35);
            mHUDHPTextRects[8] = new Rectangle(257, 291, 32, 35);
            mHUDHPTextRects[9] = new Rectangle(294, 291, 31, 35);
            mHUDPowerupIconSprites = new Dictionary<string, Sprite>();
            mHUDPowerupIconSprites["MoveSpeedPowerup"] = new Sprite(mGame.Content.Load<Texture2D>("Sprites\\UI\\Icons\\speed"), mGame.SpriteBatch);
            // "Heal" and "HealDropPowerup" load the same texture, and "ClearScreenPowerup" and
            // "DeathEnergyGainPowerup" share another. Both keys in each pair are needed because
            // lookup is by ability name. Each key still gets its own Sprite object.
            mHUDPowerupIconSprites["Heal"] = new Sprite(mGame.Content.Load<Texture2D>("Sprites\\UI\\Icons\\health"), mGame.SpriteBatch);
            mHUDPowerupIconSprites["HealDropPowerup"] = new Sprite(mGame.Content.Load<Texture2D>("Sprites\\UI\\Icons\\health"), mGame.SpriteBatch);
            mHUDPowerupIconSprites["InvincibilityPowerup"] = new Sprite(mGame.Content.Load<Texture2D>("Sprites\\UI\\Icons\\invincibility"), mGame.SpriteBatch);
            mHUDPowerupIconSprites["ClearScreenPowerup"] = new Sprite(mGame.Content.Load<Texture2D>("Sprites\\UI\\Icons\\clear_screen"), mGame.SpriteBatch);
            mHUDPowerupIconSprites["DeathEnergyGainPowerup"] = new Sprite(mGame.Content.Load<Texture2D>("Sprites\\UI\\Icons\\clear_screen"), mGame.SpriteBatch);
            mPowerupIconBubbleSprite = new Sprite(mGame.Content.Load<Texture2D>("Sprites\\UI\\Icons\\number_bubble"), mGame.SpriteBatch);

            // One shared sheet feeds all eight ready animations. They are built with identical
            // numeric arguments and differ only in their name string.
            mHUDAbilityIconReadySprite = LADGame.Game.Content.Load<SpriteSheet>("Sprites\\UI\\Icons\\icon_ready");
            mHUDAbilityIconReadyAnims = new Dictionary<string, Animation>();
            mHUDAbilityIconReadyAnims["Ranged"] = new Animation("AbilityIconReadyRanged", mHUDAbilityIconReadySprite, LADGame.Game.SpriteBatch, 0, 6, UI_ABILITY_ICON_READY_SPEED, UI_ABILITY_ICON_SCALE, true);
            mHUDAbilityIconReadyAnims["MusicManBlock"] = new Animation("AbilityIconReadyBlock", mHUDAbilityIconReadySprite, LADGame.Game.SpriteBatch, 0, 6, UI_ABILITY_ICON_READY_SPEED, UI_ABILITY_ICON_SCALE, true);
            mHUDAbilityIconReadyAnims["Notebomb"] = new Animation("AbilityIconReadyNotebomb", mHUDAbilityIconReadySprite, LADGame.Game.SpriteBatch, 0, 6, UI_ABILITY_ICON_READY_SPEED, UI_ABILITY_ICON_SCALE, true);
            mHUDAbilityIconReadyAnims["Shockwave"] = new Animation("AbilityIconReadyShockwave", mHUDAbilityIconReadySprite, LADGame.Game.SpriteBatch, 0, 6, UI_ABILITY_ICON_READY_SPEED, UI_ABILITY_ICON_SCALE, true);
            mHUDAbilityIconReadyAnims["SonicBlast"] = new Animation("AbilityIconReadySonicBlast", mHUDAbilityIconReadySprite, LADGame.Game.SpriteBatch, 0, 6, UI_ABILITY_ICON_READY_SPEED, UI_ABILITY_ICON_SCALE, true);
            mHUDAbilityIconReadyAnims["Mugging"] = new Animation("AbilityIconReadyMugging", mHUDAbilityIconReadySprite, LADGame.Game.SpriteBatch, 0, 6, UI_ABILITY_ICON_READY_SPEED, UI_ABILITY_ICON_SCALE, true);
            mHUDAbilityIconReadyAnims["GlancingArmor"] = new Animation("AbilityIconReadyGlancingArmor", mHUDAbilityIconReadySprite, LADGame.Game.SpriteBatch, 0, 6, UI_ABILITY_ICON_READY_SPEED, UI_ABILITY_ICON_SCALE, true);
            mHUDAbilityIconReadyAnims["GroundDrill"] = new Animation("AbilityIconReadyGroundDrill", mHUDAbilityIconReadySprite, LADGame.Game.SpriteBatch, 0, 6, UI_ABILITY_ICON_READY_SPEED, UI_ABILITY_ICON_SCALE, true);

            // Keys here must match both mCanUseAbilities and the string literals used in Draw.
            mHUDAbilityIconSprites = new Dictionary<string, Sprite>();
            mHUDAbilityIconSprites["NoteBomb"] = new Sprite(mGame.Content.Load<Texture2D>("Sprites\\UI\\Icons\\icon_bomb"), mGame.SpriteBatch);
            mHUDAbilityIconSprites["Shockwave"] = new Sprite(mGame.Content.Load<Texture2D>("Sprites\\UI\\Icons\\icon_shockwave"), mGame.SpriteBatch);
            mHUDAbilityIconSprites["SonicBlast"] = new Sprite(mGame.Content.Load<Texture2D>("Sprites\\UI\\Icons\\icon_sonicblast"), mGame.SpriteBatch);
            mHUDAbilityIconSprites["Mugging"] = new Sprite(mGame.Content.Load<Texture2D>("Sprites\\UI\\Icons\\icon_mugging"), mGame.SpriteBatch);
            mHUDAbilityIconSprites["GlancingArmor"] = new Sprite(mGame.Content.Load<Texture2D>("Sprites\\UI\\Icons\\icon_armor"), mGame.SpriteBatch);
            mHUDAbilityIconSprites["GroundDrill"] = new Sprite(mGame.Content.Load<Texture2D>("Sprites\\UI\\Icons\\icon_grounddrill"), mGame.SpriteBatch);
            mHUDAbilityIconSprites["Ranged"] = new Sprite(mGame.Content.Load<Texture2D>("Sprites\\UI\\Icons\\icon_treble"), mGame.SpriteBatch);
            mHUDAbilityIconSprites["MusicManBlock"] = new Sprite(mGame.Content.Load<Texture2D>("Sprites\\UI\\Icons\\icon_block"), mGame.SpriteBatch);

            // Every flag starts false. As a result, the first Update in which an ability is usable
            // counts as a change to usable and plays its ready animation from the start.
            mCanUseAbilities = new Dictionary<string, bool>();
            mCanUseAbilities.Add("NoteBomb", false);
            mCanUseAbilities.Add("Shockwave", false);
            mCanUseAbilities.Add("SonicBlast", false);
            mCanUseAbilities.Add("Mugging", false);
            mCanUseAbilities.Add("GlancingArmor", false);
            mCanUseAbilities.Add("GroundDrill", false);
            mCanUseAbilities.Add("Ranged", false);
            mCanUseAbilities.Add("MusicManBlock", false);

            // The bar starts visible, and the zero timestamp means the blink timer is idle until
            // energy is first seen full.
            mDrawSEBar = true;
            mLastSEBarUpdate = 0;
        }

        /// <summary>
        /// Sets up the death meter. Both rectangles passed to HudBarMeter are identical, and
        /// Rotation is set to a quarter turn, PiOver2. The OnUpdate callback calls
        /// mWorld.GetPlayer() each time it runs, so it follows whatever player the world holds at
        /// that moment rather than the mPlayer captured here.
        /// </summary>
        private void initVengefulDeathMeter()
        {
            var meterBorder = mGame.Content.Load<Texture2D>("Sprites\\UI\\Hud\\Death meter border");
            var meterGradient = mGame.Content.Load<Texture2D>("Sprites\\UI\\Hud\\Death meter gradient");

            VengefulDeathMeter = new HudBarMeter(new Rectangle(410, 100, 120, 500), new Rectangle(410, 100, 120, 500), meterBorder, meterGradient, mGame, true);
            VengefulDeathMeter.Rotation = MathHelper.PiOver2;
            VengefulDeathMeter.OnUpdate = () => {
                VengefulDeathMeter.PercentFull = (float)mWorld.GetPlayer().CalcDeathMeterPercentage();
            };
        }

        /// <summary>
        /// Refreshes per-ability usability, the ready animations and the special-energy blink from
        /// the player's current state. Outside GameRunningState it returns before touching
        /// anything. The animations then stop advancing, and the flags and blink timer keep their
        /// last values until the running state resumes.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (!(mGame.CurGameState is GameRunningState))
            {
                return;
            }
            // The player's note bomb ability is named "MusicManNoteBomb", while the HUD's own
            // dictionaries use "NoteBomb" and "Notebomb".
            Ability eNoteBomb = mPlayer.GetAbility("MusicManNoteBomb");
            Ability eShockwave = mPlayer.GetAbility("Shockwave");
            Ability eSonicBlast = mPlayer.GetAbility("SonicBlast");
            Ability eMugging = mPlayer.GetAbility("Mugging");
            Ability eGlancingArmor = mPlayer.GetAbility("GlancingArmor");
            Ability eGroundDrill = mPlayer.GetAbility("GroundDrill");
            Ability eRanged = mPlayer.GetAbility("Ranged");
            Ability eBlock = mPlayer.GetAbility("MusicManBlock");
            
            // All eight animations advance on every running frame, whether or not their ability is
            // learned. Advancing happens before the usability checks below, so an animation
            // restarted this frame first advances on the next Update.
            mHUDAbilityIconReadyAnims["Notebomb"].Update(gameTime);
            mHUDAbilityIconReadyAnims["Shockwave"].Update(gameTime);
            mHUDAbilityIconReadyAnims["SonicBlast"].Update(gameTime);
            mHUDAbilityIconReadyAnims["Mugging"].Update(gameTime);
            mHUDAbilityIconReadyAnims["GlancingArmor"].Update(gameTime);
            mHUDAbilityIconReadyAnims["GroundDrill"].Update(gameTime);
            mHUDAbilityIconReadyAnims["Ranged"].Update(gameTime);
            mHUDAbilityIconReadyAnims["MusicManBlock"].Update(gameTime);

            // Each ability follows the same pattern. CanUse is asked with an empty target list.
            // Reset and Start run only when it turns true while the stored flag is still false.
            // Any false result stops the animation and clears the flag. Example: results false,
            // false, true, true restart the animation on the third frame only, and it keeps
            // playing on the fourth.
            if (eRanged.CanUse(gameTime, mPlayer, new List<GameObject>())) {
                if (!mCanUseAbilities["Ranged"]) {
                    mHUDAbilityIconReadyAnims["Ranged"].Reset();
                    mHUDAbilityIconReadyAnims["Ranged"].Start();
                }
                mCanUseAbilities["Ranged"] = true;
            } else {
                mHUDAbilityIconReadyAnims["Ranged"].Stop();
                mCanUseAbilities["Ranged"] = false;
            }

            // Same rising-edge handling as ranged, keyed "MusicManBlock" in both dictionaries.
            if (eBlock.CanUse(gameTime, mPlayer, new List<GameObject>())) {
                if (!mCanUseAbilities["MusicManBlock"]) {
                    mHUDAbilityIconReadyAnims["MusicManBlock"].Reset();
                    mHUDAbilityIconReadyAnims["MusicManBlock"].Start();
                }
                mCanUseAbilities["MusicManBlock"] = true;
            } else {
                mHUDAbilityIconReadyAnims["MusicManBlock"].Stop();
                mCanUseAbilities["MusicManBlock"] = false;
            }

            // The flag key is "NoteBomb" but the animation key is "Notebomb". Both spellings are
            // required by the dictionaries built in the constructor.
            if (eNoteBomb.CanUse(gameTime, mPlayer, new List<GameObject>())) {
                if (!mCanUseAbilities["NoteBomb"]) {
                    mHUDAbilityIconReadyAnims["Notebomb"].Reset();
                    mHUDAbilityIconReadyAnims["Notebomb"].Start();
                }
                mCanUseAbilities["NoteBomb"] = true;
            } else {
                mHUDAbilityIconReadyAnims["Notebomb"].Stop();
                mCanUseAbilities["NoteBomb"] = false;
            }

            // Usability is tracked for every ability, learned or not. Draw only shows icons for
            // learned abilities.
            if (eShockwave.CanUse(gameTime, mPlayer, new List<GameObject>())) {
                if (!mCanUseAbilities["Shockwave"]) {
                    mHUDAbilityIconReadyAnims["Shockwave"].Reset();
                    mHUDAbilityIconReadyAnims["Shockwave"].Start();
                }
                mCanUseAbilities["Shockwave"] = true;
            } else {
                mHUDAbilityIconReadyAnims["Shockwave"].Stop();
                mCanUseAbilities["Shockwave"] = false;
            }

            if (eSonicBlast.CanUse(gameTime, mPlayer, new List<GameObject>())) {
                if (!mCanUseAbilities["SonicBlast"]) {
                    mHUDAbilityIconReadyAnims["SonicBlast"].Reset();
                    mHUDAbilityIconReadyAnims["SonicBlast"].Start();
                }
                mCanUseAbilities["SonicBlast"] = true;
            } else {
                mHUDAbilityIconReadyAnims["SonicBlast"].Stop();
                mCanUseAbilities["SonicBlast"] = false;
            }

            if (eMugging.CanUse(gameTime, mPlayer, new List<GameObject>())) {
                if (!mCanUseAbilities["Mugging"]) {
                    mHUDAbilityIconReadyAnims["Mugging"].Reset();
                    mHUDAbilityIconReadyAnims["Mugging"].Start();
                }
                mCanUseAbilities["Mugging"] = true;
            } else {
                mHUDAbilityIconReadyAnims["Mugging"].Stop();
                mCanUseAbilities["Mugging"] = false;
            }

            if (eGlancingArmor.CanUse(gameTime, mPlayer, new List<GameObject>())) {
                if (!mCanUseAbilities["GlancingArmor"]) {
                    mHUDAbilityIconReadyAnims["GlancingArmor"].Reset();
                    mHUDAbilityIconReadyAnims["GlancingArmor"].Start();
                }
                mCanUseAbilities["GlancingArmor"] = true;
            } else {
                mHUDAbilityIconReadyAnims["GlancingArmor"].Stop();
                mCanUseAbilities["GlancingArmor"] = false;
            }

            if (eGroundDrill.CanUse(gameTime, mPlayer, new List<GameObject>())) {
                if (!mCanUseAbilities["GroundDrill"]) {
                    mHUDAbilityIconReadyAnims["GroundDrill"].Reset();
                    mHUDAbilityIconReadyAnims["GroundDrill"].Start();
                }
                mCanUseAbilities["GroundDrill"] = true;
            } else {
                mHUDAbilityIconReadyAnims["GroundDrill"].Stop();
                mCanUseAbilities["GroundDrill"] = false;
            }

            // Current and maximum special energy are read again here rather than shared with Draw,
            // which reads them separately. If the maximum is 0, 0/0 gives NaN, NaN < 100 is false,
            // and the blink branch runs.
            int specialPow = mPlayer.GetPowerLevel(GameUnit.GameUnitPower.SpecialEnergy);
            int maxSpecialPow = mPlayer.GetMaxPowerLevel(GameUnit.GameUnitPower.SpecialEnergy);
            int missingSpecialPow = maxSpecialPow - specialPow;
            // pctSpecialPow is the percentage of energy still held: 30 of 60 gives 50. Only the
            // full case (100) starts the blink; any lower value keeps the bar visible and clears
            // the timer.
            float pctSpecialPow = (float)specialPow / (float)maxSpecialPow * 100.0f;
            float pctStrippedSpecialPow = (float)missingSpecialPow / (float)maxSpecialPow;
            if (pctSpecialPow < 100.0f) {
                mDrawSEBar = true;
                mLastSEBarUpdate = 0;
            } else {
                // Blink timing. The first full frame only stamps the time. After that, each frame
                // at least 0.4 s after the stamp flips visibility and stamps again. Example: full
                // at t = 10.0 records 10.0, the bar hides at 10.4 and shows again at 10.8.
                // Dropping below full at any point makes it visible again and clears the stamp.
                if (mLastSEBarUpdate == 0) {
                    mLastSEBarUpdate = gameTime.TotalGameTime.TotalSeconds;
                } else  {
                    if (gameTime.TotalGameTime.TotalSeconds - mLastSEBarUpdate >= 0.4f) {
                        mDrawSEBar = !mDrawSEBar;
                        mLastSEBarUpdate = gameTime.TotalGameTime.TotalSeconds;
                    }
                }
            }
        }

        /// <summary>
        /// Draws a non-negative integer as sprite digits at scale 0.6, right-aligned so that startX
        /// is the right edge of the number. Leading zeros are suppressed but inner zeros are kept,
        /// and 0 draws as a single "0". The number must be within 0 to 99999. At 100000 the
        /// ten-thousands value reaches 10, and negative input gives negative indices, both outside
        /// the ten-entry rect table.
        /// </summary>
        public void DrawSpriteTextNumber(int number, int startX, int startY, Sprite fontSprite, Rectangle[] textRects)
        {
            // Splits the number into five decimal digits. Example: 1205 gives ten-thousands 0,
            // thousands 1, hundreds 2, tens 0, ones 5.
            int tenThousands = number / 10000;
            number %= 10000;
            int thousands = number / 1000;
            number %= 1000;
            int hundreds = number / 100;
            number %= 100;
            int tens = number / 10;
            number %= 10;
            int ones = number;

            // Drawing goes right to left. Each digit first moves x left by its own scaled width
            // and then draws there, so glyphs of different widths still sit edge to edge. For a
            // ones digit of 5 (width 33), x moves left by (int)(33 * 0.6) = 19.
            int x = startX;
            int y = startY;
            float scale = 0.6f;
            x -= (int)(textRects[ones].Width * scale);
            fontSprite.SourceRect = textRects[ones];
            fontSprite.Draw(new Vector2(x, y), SpriteEffects.None, scale);

            // SourceRect is set before the test but only used when the test passes. A tens digit
            // is drawn whenever it or any higher digit is non-zero, which is how the 0 in 1205
            // still appears.
            fontSprite.SourceRect = textRects[tens];
            if (tenThousands > 0 || thousands > 0 || hundreds > 0 || tens > 0)
            {
                x -= (int)(textRects[tens].Width * scale);
                fontSprite.Draw(new Vector2(x, y), SpriteEffects.None, scale);
            }

            fontSprite.SourceRect = textRects[hundreds];
            if (tenThousands > 0 || thousands > 0 || hundreds > 0)
            {
                x -= (int)(textRects[hundreds].Width * scale);
                fontSprite.Draw(new Vector2(x, y), SpriteEffects.None, scale);
            }

            fontSprite.SourceRect = textRects[thousands];
            if (thousands > 0 || tenThousands > 0)
            {
                x -= (int)(mHUDHPTextRects[thousands].Width * scale);
                mHUDSprite.Draw(new Vector2(x, y), SpriteEffects.None, scale);
            }

            fontSprite.SourceRect = textRects[tenThousands];
            if (tenThousands > 0)
            {
                x -= (int)(mHUDHPTextRects[tenThousands].Width * scale);
                mHUDSprite.Draw(new Vector2(x, y), SpriteEffects.None, scale);
            }
        }

        /// <summary>
        /// Draws a binding string in the controller font, centred on a point near the bottom-right
        /// of a 57.6 px icon slot whose top-left is (x, y). Example: x = 100 and y = 500 centre the
        /// glyph at (100 + 57.6 - 7, 500 + 57.6 - 35) = (150.6, 522.6). The strings "+" and "," are
        /// drawn at 0.25 instead of 0.4.
        /// </summary>
        public void DrawXBoxControllerButtonIcon(string keybindingText, int x, int y)
        {
            float scale = 0.4f;
            if (keybindingText.Equals("+") || keybindingText.Equals(",")) {
                scale = 0.25f;
            }
            // The origin is half the unscaled size, since SpriteBatch scales the origin with the
            // glyph, which centres the glyph on the computed point.
            Vector2 charSize = mGame.XBoxControllerFont.MeasureString(keybindingText);
            int xOffset = 7;
            int yOffset = 35;
            mGame.SpriteBatch.DrawString(mGame.XBoxControllerFont, keybindingText, new Vector2(
                x + (UI_ABILITY_ICON_WIDTH * UI_ABILITY_ICON_SCALE) - xOffset,
                y + (UI_ABILITY_ICON_HEIGHT * UI_ABILITY_ICON_SCALE) - yOffset), Color.White, 0.0f, new Vector2(charSize.X / 2.0f, charSize.Y / 2.0f),
                scale, SpriteEffects.None, 0.0f);
        }

        /// <summary>
        /// Paints the whole HUD from current player and world values. Apart from SourceRect changes
        /// on the shared sprites, it does not change this object's state. SpriteBatch.DrawString is
        /// called through DrawXBoxControllerButtonIcon, so the caller must have begun
        /// mGame.SpriteBatch first.
        /// </summary>
        public void Draw()
        {
            // Nearly all positions below are offsets from the title-safe area. The one exception
            // is the ability row, which is centred on the full viewport width.
            Rectangle safeRect = mGame.TitleSafeArea;
            int curHealth = mPlayer.Health;
            int maxHealth = mPlayer.MaxHealth;
            int missingHealth = maxHealth - curHealth;
            // Fraction of health lost. Example: 75 of 100 health gives 0.25.
            float pctLostHealth = (float)missingHealth / (float)maxHealth;
            mHUDSprite.SourceRect = new Rectangle(0, 336, 517, 45);
            mHUDSprite.Draw(new Vector2(safeRect.Left + 96 * UI_HUD_SCALE, safeRect.Top + 18 * UI_HUD_SCALE), SpriteEffects.None, UI_HUD_SCALE);
            // The fill strip uses a 517 px source window whose left edge moves right by the lost
            // fraction, while the screen position stays fixed. At 0.25 lost, the window starts at
            // x = (int)(0.25 * 517) = 129.
            mHUDSprite.SourceRect = new Rectangle((int)(pctLostHealth * 517), 386, 517, 45);
            mHUDSprite.Draw(new Vector2(safeRect.Left + 96 * UI_HUD_SCALE, safeRect.Top + 18 * UI_HUD_SCALE), SpriteEffects.None, UI_HUD_SCALE);

            int specialPow = mPlayer.GetPowerLevel(GameUnit.GameUnitPower.SpecialEnergy);
            int maxSpecialPow = mPlayer.GetMaxPowerLevel(GameUnit.GameUnitPower.SpecialEnergy);
            int missingSpecialPow = maxSpecialPow - specialPow;
            // Example: 30 of 60 energy gives 0.5, so the 255 px fill window below starts at x =
            // 127.
            float pctMissingSpecialPow = (float)missingSpecialPow / (float)maxSpecialPow;
            mHUDSprite.SourceRect = new Rectangle(0, 435, 276, 24);
            mHUDSprite.Draw(new Vector2(safeRect.Left + 100 * UI_HUD_SCALE, safeRect.Top + 64 * UI_HUD_SCALE), SpriteEffects.None, UI_HUD_SCALE);
            // Skipping only the fill, not the frame drawn above, is what makes the bar blink while
            // Update toggles mDrawSEBar.
            if (mDrawSEBar) {
                mHUDSprite.SourceRect = new Rectangle((int)(pctMissingSpecialPow * 255), 462, 255, 10);
                mHUDSprite.Draw(new Vector2(safeRect.Left + 110 * UI_HUD_SCALE, safeRect.Top + 72 * UI_HUD_SCALE), SpriteEffects.None, UI_HUD_SCALE);
            }
            
            // A 116 px square region is drawn at the safe area's top-left, after both bars.
            mHUDSprite.SourceRect = new Rectangle(0, 475, 116, 116);
            mHUDSprite.Draw(new Vector2(safeRect.Left, safeRect.Top + 4 * UI_HUD_SCALE), SpriteEffects.None, UI_HUD_SCALE);

            // Draw enemy health
            Enemy curBoss = mWorld.GetCurBoss();
            // Only drawn while the world reports a current boss. It reuses the special-energy
            // frame and fill regions at boss-bar offsets, with the same sliding-window arithmetic
            // based on the boss's lost health fraction.
            if(curBoss != null) {
                int enemyCurHealth = curBoss.Health;
                int enemyMaxHealth = curBoss.MaxHealth;
                int enemyMissingHealth = enemyMaxHealth - enemyCurHealth;
                float pctMissingEnemyHealth = (float)enemyMissingHealth / (float)enemyMaxHealth;
                mHUDSprite.SourceRect = new Rectangle(84, 240, 84, 33);
                mHUDSprite.Draw(new Vector2(safeRect.Left + 500 * UI_HUD_SCALE, safeRect.Top + 128 * UI_HUD_SCALE), SpriteEffects.None, UI_HUD_SCALE);
                mHUDSprite.SourceRect = new Rectangle(0, 435, 276, 24);
                mHUDSprite.Draw(new Vector2(safeRect.Left + 594 * UI_HUD_SCALE, safeRect.Top + 132 * UI_HUD_SCALE), SpriteEffects.None, UI_HUD_SCALE);
                mHUDSprite.SourceRect = new Rectangle((int)(pctMissingEnemyHealth * 255), 462, 255, 10);
                mHUDSprite.Draw(new Vector2(safeRect.Left + 602 * UI_HUD_SCALE, safeRect.Top + 140 * UI_HUD_SCALE), SpriteEffects.None, UI_HUD_SCALE);
            }

            string deathPowerStr = "" + mPlayer.GetPowerLevel(GameUnit.GameUnitPower.DeathEnergy);
            float deathPowerWidth = mGame.MinstrelPosterTwoFont_18pt.MeasureString(deathPowerStr).X;

            // draw death power
            int hudPointsBarX = safeRect.Left + (int)(116 * UI_HUD_SCALE);
            int hudPointsBarY = safeRect.Top + (int)(72 * UI_HUD_SCALE);
            mHUDSprite.SourceRect = new Rectangle(158, 158, 58, 58);
            mHUDSprite.Draw(new Vector2(hudPointsBarX, hudPointsBarY + 16), SpriteEffects.None, 0.4f);
            // Same five-digit split and leading-zero rule as DrawSpriteTextNumber, but drawn left
            // to right, starting 25 px right of the icon and advancing after each digit. Example:
            // 340 draws 3, then 4, then 0. Values of 100000 or more give a ten-thousands index
            // beyond the ten digit rects.
            int deathPower = mPlayer.GetPowerLevel(GameUnit.GameUnitPower.DeathEnergy);
            int deathPowerTenThousands = deathPower / 10000;
            deathPower %= 10000;
            int deathPowerThousands = deathPower / 1000;
            deathPower %= 1000;
            int deathPowerHundreds = deathPower / 100;
            deathPower %= 100;
            int deathPowerTens = deathPower / 10;
            deathPower %= 10;
            int deathPowerOnes = deathPower;
            int deathCurXOffset = hudPointsBarX + 23 + 2;
            int deathCurYOffset = hudPointsBarY + 17;
            mHUDSprite.SourceRect = mHUDHPTextRects[deathPowerTenThousands];
            if (deathPowerTenThousands > 0)
            {
                mHUDSprite.Draw(new Vector2(deathCurXOffset, deathCurYOffset), SpriteEffects.None, 0.6f);
                deathCurXOffset += (int)(mHUDHPTextRects[deathPowerTenThousands].Width * 0.6f);
            }
            mHUDSprite.SourceRect = mHUDHPTextRects[deathPowerThousands];
            if (deathPowerThousands > 0 || deathPowerTenThousands > 0)
            {
                mHUDSprite.Draw(new Vector2(deathCurXOffset, deathCurYOffset), SpriteEffects.None, 0.6f);
                deathCurXOffset += (int)(mHUDHPTextRects[deathPowerThousands].Width * 0.6f);
            }
            mHUDSprite.SourceRect = mHUDHPTextRects[deathPowerHundreds];
            if (deathPowerTenThousands > 0 || deathPowerThousands > 0 || deathPowerHundreds > 0)
            {
                mHUDSprite.Draw(new Vector2(deathCurXOffset, deathCurYOffset), SpriteEffects.None, 0.6f);
                deathCurXOffset += (int)(mHUDHPTextRects[deathPowerHundreds].Width * 0.6f);
            }
            mHUDSprite.SourceRect = mHUDHPTextRects[deathPowerTens];
            if (deathPowerTenThousands > 0 || deathPowerThousands > 0 || deathPowerHundreds > 0 || deathPowerTens > 0)
            {
                mHUDSprite.Draw(new Vector2(deathCurXOffset, deathCurYOffset), SpriteEffects.None, 0.6f);
                deathCurXOffset += (int)(mHUDHPTextRects[deathPowerTens].Width * 0.6f);
            }
            mHUDSprite.SourceRect = mHUDHPTextRects[deathPowerOnes];
            mHUDSprite.Draw(new Vector2(deathCurXOffset, deathCurYOffset), SpriteEffects.None, 0.6f);
            deathCurXOffset += (int)(mHUDHPTextRects[deathPowerOnes].Width * 0.6f);

            // The queued powerups are drawn over one 200 px frame at scale 0.75 anchored near the
            // bottom-left. Only four bubble offsets exist, so the loop needs the queue to hold at
            // most four entries.
            List<Ability> powerupQ = mPlayer.PowerupQueue;
            Ability selectedPowerup = mPlayer.SelectedPowerup;
            int powerupXOffset = safeRect.Left + 2;
            int powerupYOffset = safeRect.Bottom - 152;
            float powerupScale = 0.75f;
            Vector2[] powerupBubbleOffsets = new Vector2[4];
            powerupBubbleOffsets[0] = new Vector2(0, 66);
            powerupBubbleOffsets[1] = new Vector2(66, 0);
            powerupBubbleOffsets[2] = new Vector2(132, 66);
            powerupBubbleOffsets[3] = new Vector2(66, 132);
            mHUDSprite.SourceRect = new Rectangle(408, 118, 200, 200);
            mHUDSprite.Draw(new Vector2(powerupXOffset, powerupYOffset), SpriteEffects.None, powerupScale, 0.7f);
            if (powerupQ.Count > 0)
            {
                for (int i = 0; i < powerupQ.Count; i++)
                {
                    Ability curPowerupType = powerupQ[i];
                    // Slot position is frame origin plus (offset - 10) * 0.75. Example: slot 1,
                    // with offset (66, 0), lands at (left + 2 + 42, bottom - 152 - 7.5).
                    Vector2 powerupPos = new Vector2(powerupXOffset + (powerupBubbleOffsets[i].X - 10) * powerupScale,
                        powerupYOffset + (powerupBubbleOffsets[i].Y - 10) * powerupScale);
                    Sprite powerupHUDSprite = mHUDPowerupIconSprites[curPowerupType.Name];

                    powerupHUDSprite.Draw(powerupPos, SpriteEffects.None, 1.0f, 0.7f);
                    // The bubble sits 30 px right and below the icon, and the charge count is
                    // drawn 40 px right and 38 px below it, as a new screen-space text effect
                    // created on every frame for every queued powerup.
                    mPowerupIconBubbleSprite.Draw(new Vector2(powerupPos.X + 70 - 40, powerupPos.Y + 70 - 40), SpriteEffects.None, 1.0f, 0.7f);

                    SpriteTextEffect ste = new SpriteTextEffect(mGame, mWorld, "" + curPowerupType.NumCharges, new Vector2(powerupPos.X + 72 - 32, powerupPos.Y + 70 - 32), new Vector2(0, 0), Color.White, 0.0f, false);
                    ste.SetCoordsSpace(TextEffect.CoordsSpace.ScreenSpace);
                    ste.SetScale(0.45f);
                    ste.SetAlpha(0.7f);
                    ste.Draw();
                }
            }

            // Ranged and block are always added to the list, after the learned abilities. The list
            // only supplies Count for centring the row. Drawing order below is fixed: ranged,
            // block, then note bomb, shockwave, sonic blast, mugging, glancing armor and ground
            // drill where learned.
            Ability eRanged = mPlayer.GetAbility("Ranged");
            Ability eBlock = mPlayer.GetAbility("MusicManBlock");
            Ability eNoteBomb = mPlayer.GetAbility("MusicManNoteBomb");
            Ability eShockwave = mPlayer.GetAbility("Shockwave");
            Ability eSonicBlast = mPlayer.GetAbility("SonicBlast");
            Ability eMugging = mPlayer.GetAbility("Mugging");
            Ability eGlancingArmor = mPlayer.GetAbility("GlancingArmor");
            Ability eGroundDrill = mPlayer.GetAbility("GroundDrill");
            List<Ability> learnedAbilities = new List<Ability>();
            if (eNoteBomb.IsLearned())
            {
                learnedAbilities.Add(eNoteBomb);
            }
            if (eShockwave.IsLearned())
            {
                learnedAbilities.Add(eShockwave);
            }
            if (eSonicBlast.IsLearned())
            {
                learnedAbilities.Add(eSonicBlast);
            }
            if (eMugging.IsLearned())
            {
                learnedAbilities.Add(eMugging);
            }
            if (eGlancingArmor.IsLearned())
            {
                learnedAbilities.Add(eGlancingArmor);
            }
            if (eGroundDrill.IsLearned())
            {
                learnedAbilities.Add(eGroundDrill);
            }
            learnedAbilities.Add(eRanged);
            learnedAbilities.Add(eBlock);

            // draw ability icons
            int xOffset = (int)(UI_ABILITY_ICON_SPACING + (UI_ABILITY_ICON_SCALE * UI_ABILITY_ICON_WIDTH));
            // The row is centred on the viewport width. Example: a 1280 px viewport with 4 icons
            // gives 640 - (4 * 77) / 2 = 486. The row's top sits (int)(4 + 57.6) = 61 px above the
            // safe area's bottom.
            int startX = LADGame.Game.GraphicsDevice.Viewport.Width / 2 - ((learnedAbilities.Count * xOffset) / 2);
            int yOffset = safeRect.Bottom - (int)(4 + (UI_ABILITY_ICON_SCALE * UI_ABILITY_ICON_HEIGHT));

            // ranged
            string keybindingText = "&";
            SpriteTextEffect ste2 = new SpriteTextEffect(mGame, mWorld, keybindingText, new Vector2(startX + (UI_ABILITY_ICON_WIDTH * UI_ABILITY_ICON_SCALE) - 18, yOffset + (UI_ABILITY_ICON_HEIGHT * UI_ABILITY_ICON_SCALE) - 18), new Vector2(0, 0), Color.White, 0.0f, false);
            ste2.SetCoordsSpace(TextEffect.CoordsSpace.ScreenSpace);
            ste2.SetScale(0.45f);
            ste2.SetAlpha(0.7f);
            Sprite curHudSprite = mHUDAbilityIconSprites["Ranged"];
            // Usable icons draw at full alpha, and the others at 0.6. The ready animation is drawn
            // over the icon only while the ability is usable.
            curHudSprite.Draw(new Vector2(startX, yOffset), SpriteEffects.None, UI_ABILITY_ICON_SCALE,mCanUseAbilities["Ranged"] ? 1.0f : UI_ABILITY_ICON_DISABLED_ALPHA);
            if(mCanUseAbilities["Ranged"])
                mHUDAbilityIconReadyAnims["Ranged"].Draw(new Vector2(startX, yOffset), SpriteEffects.None);
            DrawXBoxControllerButtonIcon(keybindingText, startX, yOffset);

            // block
            keybindingText = ")";
            ste2 = new SpriteTextEffect(mGame, mWorld, keybindingText, new Vector2(startX + (UI_ABILITY_ICON_WIDTH * UI_ABILITY_ICON_SCALE) - 18, yOffset + (UI_ABILITY_ICON_HEIGHT * UI_ABILITY_ICON_SCALE) - 18), new Vector2(0, 0), Color.White, 0.0f, false);
            ste2.SetCoordsSpace(TextEffect.CoordsSpace.ScreenSpace);
            ste2.SetScale(0.45f);
            ste2.SetAlpha(0.7f);
            // This advance moves from the ranged slot to the block slot.
            startX += xOffset;
            curHudSprite = mHUDAbilityIconSprites["MusicManBlock"];
            curHudSprite.Draw(new Vector2(startX, yOffset), SpriteEffects.None, UI_ABILITY_ICON_SCALE, mCanUseAbilities["MusicManBlock"] ? 1.0f : UI_ABILITY_ICON_DISABLED_ALPHA);
            if (mCanUseAbilities["MusicManBlock"])
                mHUDAbilityIconReadyAnims["MusicManBlock"].Draw(new Vector2(startX, yOffset), SpriteEffects.None);

            DrawXBoxControllerButtonIcon(keybindingText, startX, yOffset);

            // notebomb
            keybindingText = ")";
            ste2 = new SpriteTextEffect(mGame, mWorld, keybindingText, new Vector2(startX + (UI_ABILITY_ICON_WIDTH * UI_ABILITY_ICON_SCALE) - 18, yOffset + (UI_ABILITY_ICON_HEIGHT * UI_ABILITY_ICON_SCALE) - 18), new Vector2(0, 0), Color.White, 0.0f, false);
            ste2.SetCoordsSpace(TextEffect.CoordsSpace.ScreenSpace);
            ste2.SetScale(0.45f);
            ste2.SetAlpha(0.7f);
            // This advance moves past the block slot whether or not the note bomb is learned. Each
            // learned ability after it draws at the current startX and then advances, so an
            // unlearned ability leaves no gap in the row.
            startX += xOffset;
            if(eNoteBomb.IsLearned()) {
                curHudSprite = mHUDAbilityIconSprites["NoteBomb"];
                curHudSprite.Draw(new Vector2(startX, yOffset), SpriteEffects.None, UI_ABILITY_ICON_SCALE, mCanUseAbilities["NoteBomb"] ? 1.0f : UI_ABILITY_ICON_DISABLED_ALPHA);
                if (mCanUseAbilities["NoteBomb"])
                    mHUDAbilityIconReadyAnims["Notebomb"].Draw(new Vector2(startX, yOffset), SpriteEffects.None);

                keybindingText = ",";
                ste2 = new SpriteTextEffect(mGame, mWorld, keybindingText, new Vector2(startX + (UI_ABILITY_ICON_WIDTH * UI_ABILITY_ICON_SCALE) - 18, yOffset + (UI_ABILITY_ICON_HEIGHT * UI_ABILITY_ICON_SCALE) - 18), new Vector2(0, 0), Color.White, 0.0f, false);
                ste2.SetCoordsSpace(TextEffect.CoordsSpace.ScreenSpace);
                ste2.SetScale(0.45f);
                ste2.SetAlpha(0.7f);
                DrawXBoxControllerButtonIcon(keybindingText, startX, yOffset);
                
                startX += xOffset;
            }
            // Shockwave
            if(eShockwave.IsLearned()) {
                curHudSprite = mHUDAbilityIconSprites["Shockwave"];
                curHudSprite.Draw(new Vector2(startX, yOffset), SpriteEffects.None, UI_ABILITY_ICON_SCALE, mCanUseAbilities["Shockwave"] ? 1.0f : UI_ABILITY_ICON_DISABLED_ALPHA);
                if (mCanUseAbilities["Shockwave"])
                    mHUDAbilityIconReadyAnims["Shockwave"].Draw(new Vector2(startX, yOffset), SpriteEffects.None);

                keybindingText = "(";
                ste2 = new SpriteTextEffect(mGame, mWorld, keybindingText, new Vector2(startX + (UI_ABILITY_ICON_WIDTH * UI_ABILITY_ICON_SCALE) - 17, yOffset + (UI_ABILITY_ICON_HEIGHT * UI_ABILITY_ICON_SCALE) - 17), new Vector2(0, 0), Color.White, 0.0f, false);
                ste2.SetCoordsSpace(TextEffect.CoordsSpace.ScreenSpace);
                ste2.SetScale(0.45f);
                ste2.SetAlpha(0.7f);
                DrawXBoxControllerButtonIcon(keybindingText, startX, yOffset);
                startX += xOffset;
            }

            // SonicBlast
            if(eSonicBlast.IsLearned()) {
                curHudSprite = mHUDAbilityIconSprites["SonicBlast"];
                curHudSprite.Draw(new Vector2(startX, yOffset), SpriteEffects.None, UI_ABILITY_ICON_SCALE, mCanUseAbilities["SonicBlast"] ? 1.0f : UI_ABILITY_ICON_DISABLED_ALPHA);
                if (mCanUseAbilities["SonicBlast"])
                    mHUDAbilityIconReadyAnims["SonicBlast"].Draw(new Vector2(startX, yOffset), SpriteEffects.None);

                keybindingText = "(";
                ste2 = new SpriteTextEffect(mGame, mWorld, keybindingText, new Vector2(startX + (UI_ABILITY_ICON_WIDTH * UI_ABILITY_ICON_SCALE) -17, yOffset + (UI_ABILITY_ICON_HEIGHT * UI_ABILITY_ICON_SCALE) - 17), new Vector2(0, 0), Color.White, 0.0f, false);
                ste2.SetCoordsSpace(TextEffect.CoordsSpace.ScreenSpace);
                ste2.SetScale(0.45f);
                ste2.SetAlpha(0.7f);
                DrawXBoxControllerButtonIcon(keybindingText, startX, yOffset);
                startX += xOffset;
            }
            
            // Mugging
            if(eMugging.IsLearned()) {
                curHudSprite = mHUDAbilityIconSprites["Mugging"];
                curHudSprite.Draw(new Vector2(startX, yOffset), SpriteEffects.None, UI_ABILITY_ICON_SCALE, mCanUseAbilities["Mugging"] ? 1.0f : UI_ABILITY_ICON_DISABLED_ALPHA);
                if (mCanUseAbilities["Mugging"])
                    mHUDAbilityIconReadyAnims["Mugging"].Draw(new Vector2(startX, yOffset), SpriteEffects.None);

                keybindingText = "+";
                ste2 = new SpriteTextEffect(mGame, mWorld, keybindingText, new Vector2(startX + (UI_ABILITY_ICON_WIDTH * UI_ABILITY_ICON_SCALE) - 18, yOffset + (UI_ABILITY_ICON_HEIGHT * UI_ABILITY_ICON_SCALE) - 18), new Vector2(0, 0), Color.White, 0.0f, false);
                ste2.SetCoordsSpace(TextEffect.CoordsSpace.ScreenSpace);
                ste2.SetScale(0.45f);
                ste2.SetAlpha(0.7f);
                DrawXBoxControllerButtonIcon(keybindingText, startX, yOffset);
                startX += xOffset;
            }

            // Glancing Armor
            if(eGlancingArmor.IsLearned()) {
                curHudSprite = mHUDAbilityIconSprites["GlancingArmor"];
                curHudSprite.Draw(new Vector2(startX, yOffset), SpriteEffects.None, UI_ABILITY_ICON_SCALE, mCanUseAbilities["GlancingArmor"] ? 1.0f : UI_ABILITY_ICON_DISABLED_ALPHA);
                if (mCanUseAbilities["GlancingArmor"])
                    mHUDAbilityIconReadyAnims["GlancingArmor"].Draw(new Vector2(startX, yOffset), SpriteEffects.None);

                keybindingText = "+";
                ste2 = new SpriteTextEffect(mGame, mWorld, keybindingText, new Vector2(startX + (UI_ABILITY_ICON_WIDTH * UI_ABILITY_ICON_SCALE) - 18, yOffset + (UI_ABILITY_ICON_HEIGHT * UI_ABILITY_ICON_SCALE) - 18), new Vector2(0, 0), Color.White, 0.0f, false);
                ste2.SetCoordsSpace(TextEffect.CoordsSpace.ScreenSpace);
                ste2.SetScale(0.45f);
                ste2.SetAlpha(0.7f);
                DrawXBoxControllerButtonIcon(keybindingText, startX, yOffset);
                startX += xOffset;
            }

            // Ground Drill
            if(eGroundDrill.IsLearned()) {
                curHudSprite = mHUDAbilityIconSprites["GroundDrill"];
                curHudSprite.Draw(new Vector2(startX, yOffset), SpriteEffects.None, UI_ABILITY_ICON_SCALE, mCanUseAbilities["GroundDrill"] ? 1.0f : UI_ABILITY_ICON_DISABLED_ALPHA);
                if (mCanUseAbilities["GroundDrill"])
                    mHUDAbilityIconReadyAnims["GroundDrill"].Draw(new Vector2(startX, yOffset), SpriteEffects.None);

                keybindingText = ",";
                ste2 = new SpriteTextEffect(mGame, mWorld, keybindingText, new Vector2(startX + (UI_ABILITY_ICON_WIDTH * UI_ABILITY_ICON_SCALE) - 18, yOffset + (UI_ABILITY_ICON_HEIGHT * UI_ABILITY_ICON_SCALE) - 18), new Vector2(0, 0), Color.White, 0.0f, false);
                ste2.SetCoordsSpace(TextEffect.CoordsSpace.ScreenSpace);
                ste2.SetScale(0.45f);
                ste2.SetAlpha(0.7f);
                DrawXBoxControllerButtonIcon(keybindingText, startX, yOffset);
                startX += xOffset;
            }

            // draw score and wave
            mHUDSprite.SourceRect = new Rectangle(0, 595, 421, 94);
            mHUDSprite.Draw(new Vector2(safeRect.Right - 425 * UI_HUD_SCALE, safeRect.Top + 1 * UI_HUD_SCALE), SpriteEffects.None, UI_HUD_SCALE);
            DrawSpriteTextNumber(mPlayer.Score, (int)(safeRect.Right - 13 * UI_HUD_SCALE), (int)(safeRect.Top + 18 * UI_HUD_SCALE), mHUDSprite, mHUDHPTextRects);
            DrawSpriteTextNumber(mWorld.WaveController.WaveCount, (int)(safeRect.Right - 27 * UI_HUD_SCALE), (int)(safeRect.Top + 63 * UI_HUD_SCALE), mHUDSprite, mHUDHPTextRects);

            // Draw safe point buttons if needed
            if (mWorld.HasSafePointCrystal())
            {
                // All three crystals are dereferenced below without null checks, so whenever
                // HasSafePointCrystal is true, the world must return each of the three types.
                GameState curGameState = mGame.CurGameState;
                Rectangle viewport = mWorld.Viewport;
                if (curGameState is GameRunningState)
                {
                    GameRunningState curGameRunningState = (GameRunningState)curGameState;
                    SafePointCrystal defensiveSafeCrystal = mWorld.GetSafePointCrystal(SafePointMenu.SafePointMenuType.Defensive);
                    SafePointCrystal offensiveSafeCrystal = mWorld.GetSafePointCrystal(SafePointMenu.SafePointMenuType.Offensive);
                    SafePointCrystal powerupSafeCrystal = mWorld.GetSafePointCrystal(SafePointMenu.SafePointMenuType.Powerup);
                    bool drawTutorial = false;
                    Vector2 tutorialPos = new Vector2(0, 0);
                    float defensiveAlpha = 0.5f;
                    float offensiveAlpha = 0.5f;
                    float powerupAlpha = 0.5f;
                    // Highlighting only happens while no safe-point menu is showing. The first
                    // crystal, checked in the order defensive, offensive, powerup, that is visible
                    // and can activate gets alpha 1 and turns on the extra prompt. At most one is
                    // highlighted, and the others stay at 0.5.
                    if (curGameRunningState.CurSafePointMenu == null || !curGameRunningState.CurSafePointMenu.IsVisible())
                    {
                        if (defensiveSafeCrystal.IsVisible && defensiveSafeCrystal.CanActivate())
                        {
                            drawTutorial = true;
                            defensiveAlpha = 1;
                        }
                        else if (offensiveSafeCrystal.IsVisible && offensiveSafeCrystal.CanActivate())
                        {
                            drawTutorial = true;
                            offensiveAlpha = 1;
                        }
                        else if (powerupSafeCrystal.IsVisible && powerupSafeCrystal.CanActivate())
                        {
                            drawTutorial = true;
                            powerupAlpha = 1;
                        }
                    }
                    
                    // offset of the tutorial so it is over the crystal
                    tutorialPos = defensiveSafeCrystal.Position;
                    mHUDSprite.SourceRect = new Rectangle(562, 37, 381, 38);
                    // Each label is placed 200 px above its crystal's world position, converted to
                    // screen space by subtracting the viewport origin and centred on it. The 381
                    // px region scales to 304.8 px, so the label's left edge is 152.4 px left of
                    // the crystal. Only the right edge is clamped, to 4 px inside the safe area. A
                    // label can still run off the left side.
                    Vector2 tutorialDrawPos = new Vector2(tutorialPos.X - viewport.X - (mHUDSprite.SourceRect.Width * UI_HUD_SCALE) / 2, tutorialPos.Y - 200 - viewport.Y);
                    if (tutorialDrawPos.X + mHUDSprite.SourceRect.Width * UI_HUD_SCALE > safeRect.Right)
                    {
                        tutorialDrawPos.X = safeRect.Right - mHUDSprite.SourceRect.Width * UI_HUD_SCALE - 4;
                    }
                    // All three labels are drawn every frame, whether or not their crystal is
                    // visible. Only their alpha changes.
                    mHUDSprite.Draw(tutorialDrawPos, SpriteEffects.None, UI_HUD_SCALE, defensiveAlpha);

                    tutorialPos = offensiveSafeCrystal.Position;
                    mHUDSprite.SourceRect = new Rectangle(562, 77, 381, 38);
                    tutorialDrawPos = new Vector2(tutorialPos.X - viewport.X - (mHUDSprite.SourceRect.Width * UI_HUD_SCALE) / 2, tutorialPos.Y - 200 - viewport.Y);
                    if (tutorialDrawPos.X + mHUDSprite.SourceRect.Width * UI_HUD_SCALE > safeRect.Right)
                    {
                        tutorialDrawPos.X = safeRect.Right - mHUDSprite.SourceRect.Width * UI_HUD_SCALE - 4;
                    }
                    mHUDSprite.Draw(tutorialDrawPos, SpriteEffects.None, UI_HUD_SCALE, offensiveAlpha);

                    tutorialPos = powerupSafeCrystal.Position;
                    mHUDSprite.SourceRect = new Rectangle(648, 117, 200, 38);
                    tutorialDrawPos = new Vector2(tutorialPos.X - viewport.X - (mHUDSprite.SourceRect.Width * UI_HUD_SCALE) / 2, tutorialPos.Y - 200 - viewport.Y);
                    if (tutorialDrawPos.X + mHUDSprite.SourceRect.Width * UI_HUD_SCALE > safeRect.Right)
                    {
                        tutorialDrawPos.X = safeRect.Right - mHUDSprite.SourceRect.Width * UI_HUD_SCALE - 4;
                    }
                    mHUDSprite.Draw(tutorialDrawPos, SpriteEffects.None, UI_HUD_SCALE, powerupAlpha);

                    // draw close if a menu is up
                    if (curGameRunningState.CurSafePointMenu != null && curGameRunningState.CurSafePointMenu.IsVisible())
                    {
                        mHUDSprite.SourceRect = new Rectangle(648, 231, 347, 70);
                        mHUDSprite.Draw(new Vector2(safeRect.Right - 10 - mHUDSprite.SourceRect.Width * UI_HUD_SCALE, safeRect.Bottom - 60 - mHUDSprite.SourceRect.Height * UI_HUD_SCALE), SpriteEffects.None, UI_HUD_SCALE);
                    }
                    // draw restore and close if the dude is able to activate the menu, but one is not up currently
                    else
                    {
                        if (drawTutorial)
                        {
                            mHUDSprite.SourceRect = new Rectangle(648, 157, 412, 36);
                            // The extra prompt is lifted by twice its scaled height, 36 * 0.8 * 2
                            // = 57.6, ending at bottom - 120.6. That puts it above the 153 px
                            // prompt below, which ends at bottom - 88.8.
                            mHUDSprite.Draw(new Vector2(safeRect.Right - 10 - mHUDSprite.SourceRect.Width * UI_HUD_SCALE, safeRect.Bottom - 63 - mHUDSprite.SourceRect.Height * UI_HUD_SCALE * 2), SpriteEffects.None, UI_HUD_SCALE);
                        }
                        mHUDSprite.SourceRect = new Rectangle(648, 193, 153, 36);
                        mHUDSprite.Draw(new Vector2(safeRect.Right - 10 - mHUDSprite.SourceRect.Width * UI_HUD_SCALE, safeRect.Bottom - 60 - mHUDSprite.SourceRect.Height * UI_HUD_SCALE), SpriteEffects.None, UI_HUD_SCALE);
                    }
                }
            }
        }
    }
}
