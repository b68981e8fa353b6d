using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpriteSheetRuntime;

namespace Life_After_Death_Windows_Client
{
    /// <summary>
    /// Plays the frames startFrame..endFrame of a sprite sheet at a fixed rate. CurFrame counts
    /// from the first frame played (0..NumFrames-1) and advances at most one frame per game frame,
    /// so callers waiting on a frame with ChangedFrame never miss it. A non-repeating animation stops
    /// at its end: on the last frame when it holds it, else back on frame 0.
    /// </summary>
    public class Animation
    {
        private string mName;
        private SpriteSheet mSheet;
        private SpriteBatch mSpriteBatch;
        private int mStartFrame;
        private int mEndFrame;
        private float mFrameTime;
        private float mScale;
        private bool mRepeat;
        private bool mHoldLastFrame;
        private bool mReverse;
        private Vector2 mFrameOrigin;

        private int mCurFrame;
        private bool mChangedFrame;
        private bool mRunning;
        private float mElapsed;
        private TimeSpan mLastUpdateTime = TimeSpan.MinValue;
        private Rectangle mSourceRect;

        public Animation(string name, SpriteSheet sheet, SpriteBatch spriteBatch, int startFrame, int endFrame, float fps, float scale, bool repeat)
            : this(name, sheet, spriteBatch, startFrame, endFrame, fps, scale, repeat, false, Vector2.Zero, false)
        {
        }

        public Animation(string name, SpriteSheet sheet, SpriteBatch spriteBatch, int startFrame, int endFrame, float fps, float scale, bool repeat, bool holdLastFrame, Vector2 origin)
            : this(name, sheet, spriteBatch, startFrame, endFrame, fps, scale, repeat, holdLastFrame, origin, false)
        {
        }

        public Animation(string name, SpriteSheet sheet, SpriteBatch spriteBatch, int startFrame, int endFrame, float fps, float scale, bool repeat, bool holdLastFrame, Vector2 origin, bool reverse)
        {
            mName = name;
            mSheet = sheet;
            mSpriteBatch = spriteBatch;
            mStartFrame = startFrame;
            mEndFrame = endFrame;
            mFrameTime = 1f / fps;
            mScale = scale;
            mRepeat = repeat;
            mHoldLastFrame = holdLastFrame;
            mFrameOrigin = origin;
            mReverse = reverse;
            Reset();
        }

        public string Name
        {
            get { return mName; }
        }

        public int CurFrame
        {
            get { return mCurFrame; }
        }

        public int NumFrames
        {
            get { return mEndFrame - mStartFrame + 1; }
        }

        /// <summary>
        /// True only for the Update in which the frame changed.
        /// </summary>
        public bool ChangedFrame
        {
            get { return mChangedFrame; }
        }

        public bool HoldLastFrame
        {
            get { return mHoldLastFrame; }
            set { mHoldLastFrame = value; }
        }

        public float Scale
        {
            get { return mScale; }
            set { mScale = value; }
        }

        /// <summary>
        /// The point of the frame drawn at the draw position, as a fraction of the frame's size.
        /// </summary>
        public Vector2 FrameOrigin
        {
            get { return mFrameOrigin; }
            set { mFrameOrigin = value; }
        }

        /// <summary>
        /// The part of the sheet drawn; set on each frame change, and may be narrowed by the caller.
        /// </summary>
        public Rectangle SourceRect
        {
            get { return mSourceRect; }
            set { mSourceRect = value; }
        }

        public bool IsRunning()
        {
            return mRunning;
        }

        public void Start()
        {
            mRunning = true;
        }

        public void Stop()
        {
            mRunning = false;
        }

        public void Reset()
        {
            mElapsed = 0f;
            mChangedFrame = false;
            SetFrame(0);
        }

        public void Update(GameTime gameTime)
        {
            // A second call in the same frame (projectiles, pickups and other objects also update
            // their animation in Run) changes nothing, so a frame waited on stays marked as changed.
            if (gameTime.TotalGameTime == mLastUpdateTime)
                return;
            mLastUpdateTime = gameTime.TotalGameTime;
            mChangedFrame = false;
            if (!mRunning)
                return;

            mElapsed += (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (mElapsed < mFrameTime)
                return;
            mElapsed = Math.Min(mElapsed - mFrameTime, mFrameTime);

            if (mCurFrame < NumFrames - 1)
            {
                SetFrame(mCurFrame + 1);
            }
            else if (mRepeat)
            {
                SetFrame(0);
            }
            else
            {
                mRunning = false;
                if (mHoldLastFrame)
                    return;
                SetFrame(0);
            }
            mChangedFrame = true;
        }

        public void Draw(Vector2 position, SpriteEffects effects)
        {
            Draw(position, effects, 1f);
        }

        public void Draw(Vector2 position, SpriteEffects effects, float alpha)
        {
            Vector2 origin = new Vector2(mFrameOrigin.X * mSourceRect.Width, mFrameOrigin.Y * mSourceRect.Height);
            mSpriteBatch.Draw(mSheet.Texture, position, mSourceRect, Color.White * alpha, 0f, origin, mScale, effects, 0f);
        }

        private void SetFrame(int frame)
        {
            mCurFrame = frame;
            mSourceRect = mSheet.SourceRectangle(mReverse ? mEndFrame - frame : mStartFrame + frame);
        }
    }
}
