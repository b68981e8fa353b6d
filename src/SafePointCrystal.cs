/*
 * A safe-point crystal of one of three menu types that heals the player and lets the player open
 * its menu when close. It starts hidden. Once IsVisible is set, Run applies the heal aura to the
 * player once a second and starts or resumes a looping hover sound while the player is within 150
 * units, and Draw shows a scaled shadow under the idle animation. CanActivate tells the running
 * game state whether the player may open this crystal's menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SpriteSheetRuntime;

namespace Life_After_Death_Windows_Client
{
    public class SafePointCrystal : GameObject, Drawable
    {
        private Ability mSafePointHealAura = null;
        private Ability mSafePointInvinAura = null;

        /// <summary>
        /// Chooses the sprite sheet at construction, and is compared with the open menu's type in
        /// CanActivate.
        /// </summary>
        private SafePointMenu.SafePointMenuType mSafePointMenuType;
        /// <summary>
        /// Game time in seconds of the last once-per-second tick in Run.
        /// </summary>
        private double mLastUpdate = 0.0;
        private SoundEffectInstance mHoverSound = null;
        private Sprite mShadowSprite;

        private bool mVisible = false;
        /// <summary>
        /// Making the crystal visible restarts its idle animation from the first frame, and hiding
        /// it stops the animation and the hover sound, which Run plays again once the player is
        /// near a visible crystal.
        /// </summary>
        public bool IsVisible
        {
            get { return mVisible; }
            set
            {
                mVisible = value;
                if (value == true)
                {
                    mCurAnimation.Reset();
                    mCurAnimation.Start();
                }
                else
                {
                    mCurAnimation.Stop();
                    if (mHoverSound != null)
                        mHoverSound.Stop();
                }
            }
        }

        private float mWidth;

        public Vector2 CenterPosition()
        {
            // Offsets the position by 64 on both axes.
            return new Vector2(this.mPosition.X + 64, this.mPosition.Y + 64);
        }

        public SafePointCrystal(Vector2 position, LADGame game, World world, SafePointMenu.SafePointMenuType safePointMenuType)
            : base(game, world)
        {
            this.mType = GameObject.GameObjectType.Effect;
            mState.changeState((int)GAME_UNIT_STATE.ALIVE, 0);
            this.mPosition = position;
            this.mLastUpdate = 0.0;
            this.mWidth = 0.0f;
            this.mHoverSound = null;
            // Sets the field rather than IsVisible, so the idle animation is not started until
            // IsVisible is later set to true, which resets and starts it.
            this.mVisible = false;            

            this.mSafePointMenuType = safePointMenuType;
            this.mSafePointHealAura = Ability.CreateAbility("SafePointHeal", mWorld);
            this.mSafePointInvinAura = Ability.CreateAbility("SafePointInvincibility", mWorld);

            SpriteSheet spriteSheet = null;

            // Any type other than Defensive and Offensive falls through to the powerup sheet.
            if (safePointMenuType == SafePointMenu.SafePointMenuType.Defensive)
            {
                spriteSheet = game.Content.Load<SpriteSheet>("Sprites\\Misc\\World\\crystal_defense");
            }
            else if (safePointMenuType == SafePointMenu.SafePointMenuType.Offensive)
            {
                spriteSheet = game.Content.Load<SpriteSheet>("Sprites\\Misc\\World\\crystal_attack");
            }
            else // powerups
            {
                spriteSheet = game.Content.Load<SpriteSheet>("Sprites\\Misc\\World\\crystal_powerup");
            }
            
            // Width of the whole sheet texture, not of one frame.
            mWidth = spriteSheet.Texture.Width;

            mSpriteSheets.Add("Idle", spriteSheet);

            Animation idle = new Animation("Idle", spriteSheet, game.SpriteBatch, 0, 10, 12.0f, 0.25f, true, false, new Vector2(0.5f, 0.5f));
            mAnimations.Add("Idle", idle);
     
            mCurAnimation = mAnimations["Idle"];
            mShadowSprite = new Sprite(this.mGame.Content.Load<Texture2D>("Sprites\\Misc\\World\\blobShadow"), this.mGame.SpriteBatch);
        }

        /// <summary>
        /// Must only be called while the current game state is GameRunningState, because of the
        /// cast below.
        /// </summary>
        public bool CanActivate()
        {
            Player player = mWorld.GetPlayer();            
            float distance = Vector2.Distance(mPosition, player.Position);
            GameRunningState runningState = (GameRunningState)mGame.CurGameState;
            if (distance <= 150.0f)
            {
                SafePointMenu curMenu = runningState.GetCurSafePointMenu();
                // Allowed within 150 units when no safe-point menu exists, when the existing one
                // is of another type, or when it is hidden; it is refused only while a menu of
                // this crystal's own type is showing.
                if (curMenu == null || 
                    (curMenu != null && (curMenu.MenuType != this.mSafePointMenuType || !curMenu.IsVisible())))
                {
                    return true;
                }
            }
            return false;
        }

        public override void Run(GameTime curTime)
        {
            if (!mVisible)
                return;
            if ((curTime.TotalGameTime.TotalSeconds - mLastUpdate) >= 1.0)
            {
                Player player = mWorld.GetPlayer();                
                float distance = Vector2.Distance(mPosition, player.Position);
                List < GameObject > targets = new List<GameObject>();
                targets.Add(this);
                // The heal aura is used on every tick whatever the distance; the 150-unit check
                // below only governs the sound.
                mSafePointHealAura.Use(curTime, this, player, mWorld);
                if (distance <= 150.0f)
                {
                    // The sound is created on the first approach and replayed later if it has
                    // stopped. Leaving the range does not stop it here; only hiding the crystal
                    // does.
                    if (mHoverSound == null)
                    {
                        mHoverSound = SoundManager.Controller.PlaySound("Large Power Source Loop", 0.4f);
                    }
                    else if (mHoverSound != null && mHoverSound.State != SoundState.Playing)
                    {
                        mHoverSound.Play();
                    }
                }
                mLastUpdate = curTime.TotalGameTime.TotalSeconds;
            }
            mCurAnimation.Update(curTime);
        }

        public virtual bool CheckCollision(ICollidable target)
        {
            // The crystal never reports a collision.
            return false;
        }

        public override void Draw()
        {
            if (!mVisible)
                return;

            // The SpriteBatch is begun in Deferred mode, which draws in call order, so drawing the
            // shadow first puts it under the crystal.
            DrawShadow();

            SpriteEffects flip = SpriteEffects.None;
            Rectangle viewPort = mWorld.Viewport;

            // Culled when the crystal's position is outside the viewport, even if part of the
            // sprite would still show.
            if (viewPort.Contains((int)mPosition.X, (int)mPosition.Y))
            {
                Vector2 Position = mPosition;
                Position.X = Position.X - viewPort.X;
                Position.Y = Position.Y - viewPort.Y;
                mCurAnimation.Draw(Position, flip);
            }
        }

        public override void DrawShadow()
        {
            Rectangle viewPort = mWorld.Viewport;
            if (viewPort.Contains((int)mPosition.X, (int)mPosition.Y))
            {
                Vector2 Position = mPosition;
                Position.X = Position.X - viewPort.X;
                Position.Y = Position.Y - viewPort.Y;
                int width = mShadowSprite.Width;
                int height = mShadowSprite.Height;
                // Each offset is half the scaled size, with integer halving first: a 129 px wide
                // shadow gives 64 * 0.33 = 21.12 px.
                Position.X = Position.X - 0.33f*(width / 2);
                Position.Y = Position.Y - 0.33f*(height / 2);
                mShadowSprite.Draw(Position, SpriteEffects.None, 0.33f);
            }
        }
    }
}
