using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SplashAnimation
{
    /// <summary>
    /// TO USE ADD THESE LINES TO PROGRAM >
    ///      PowSplash splash = new PowSplash(this);
    ///      Components.Add(splash);
    ///  To determine if finished = true in the Update() code.  NOTE : The Update needs to call
    /// base update code to work. :
    ///       if (splash.isFinished == false) return;
    ///               or 
    /// if (splash.isFinished)
    /// {
    ///      .....Code....
    /// }
    /// </summary>
    public class PowSplash : DrawableGameComponent
    {
        //the class that contains the logo, the blocks to build up the logo, and audio
        
        //texture for the logo and blocks
        Texture2D logoTex;
        /// <summary>
        /// A single-pixel texture scaled up to draw each block.
        /// </summary>
        Texture2D pixelTex;
 
        //tween for the logo
        TweenItem logoTween;

        //will keep the animation inside the TV.  
        Rectangle titleSafe;

        //2 item attribute objects that define the end states for the tweening
        ItemAttributes slowScale;
        ItemAttributes fade;

        //blocks used to build up the logo
        List<TweenItem> blocks;

        //random number generator
        Random rand = new Random();

        //current phase that the animation is moving through.  charge = block assembly
        //exlpode = simple pause before the animation explodes out
        //expand = logo expands for a while
        //fade = logo fades out
        enum Phase { charge = 0, explode, expand, fade}
        /// <summary>
        /// Starts at charge, the enum's default value 0.
        /// </summary>
        Phase curPhase;

        //max blocks used to build the logo and audio
        int maxBlocks = 75;
        SoundEffectInstance audio;
        /// <summary>
        /// Set on the first update, when there are no blocks yet; all display timing is measured
        /// from it in milliseconds.
        /// </summary>
        double startTime;

        //displays for 5 seconds
        double displayTime = 5000;

        //required for this class to be a draw-able component
        Game game;
        SpriteBatch batch;
        ContentManager content;

        //used to state when the full animation and audio are finished and for the user to respond
        public bool isFinished { get; protected set; }


        //required lines to be added to the game class prior to the constructor being created:
        //      PowSplash splash = new PowSplash(this);
        //      Components.Add(splash);


        //set content for LoadContent to use
        public PowSplash(Game game)
            : base(game)
        {
            // Has its own ContentManager rooted at "Content", separate from the game's, so the
            // splash assets are loaded independently.
            content = new ContentManager(game.Services);
            content.RootDirectory = "Content";
            this.game = game;
        }

        public override void Initialize()
        {
            // In XNA, base.Initialize calls LoadContent, so logoTex is loaded before its Width is
            // read below.
            base.Initialize();

            //batch for the drawable
            batch = new SpriteBatch(GraphicsDevice);

            //title safe area where to limit animation
            titleSafe = GraphicsDevice.Viewport.TitleSafeArea;

            //list to hold all the blocks
            blocks = new List<TweenItem>();

            //set up the attribute for the logo
            ItemAttributes end = new ItemAttributes();

            //set position to center of title safe area
            end.pos = new Vector2(titleSafe.Center.X, titleSafe.Center.Y);

            //set to fit 80% of the width of the window/screen
            end.scale.Y = end.scale.X = (float)titleSafe.Width / logoTex.Width;

            // The logo fits 80% of the title-safe width. For example, a 1152-wide safe area and a
            // 576-wide logo give 2.0, then 1.6.
            end.scale *= 0.8f;

            end.rot = 0; //no rotation

            //use the logo attributes and set size to 0 for start
            ItemAttributes start = (ItemAttributes)end.Clone();
            // The logo starts at scale zero, so it grows from nothing to full size over 250 ms.
            start.scale = Vector2.Zero;

            //create a new Tween object that defines the logo animation
            Tween logoTrans = new Tween(start, end, 250); //250 is in ms

            //create a new tweenitem object to track the logo
            logoTween = new TweenItem(logoTex, logoTrans);

            //item result for the logo when it starts to explode out
            slowScale = (ItemAttributes)end.Clone();
            // The expand phase aims at 120% of the final scale.
            slowScale.scale *= 1.2f;
        }

        protected override void LoadContent()
        {
            base.LoadContent();


            logoTex = content.Load<Texture2D>("Splash\\powlogo");
            pixelTex = content.Load<Texture2D>("Splash\\pixel");


            SoundEffect splashSound = content.Load<SoundEffect>("Sound\\Splash\\splashaudio");
            // An instance, not a fire-and-forget play, so exitSplash can stop it.
            audio = splashSound.CreateInstance();
        }
        /// <summary>
        /// This function takes in the pixelTex and builds the block as part of the blocks animation
        /// </summary>
        /// <returns></returns>
        private TweenItem getBlock()
        {

            //set up the target for the block which is where to send it
            ItemAttributes target = new ItemAttributes();
            
            // Every block converges on the centre and shrinks to nothing while turning opaque
            // black.
            target.pos = new Vector2(titleSafe.Center.X, titleSafe.Center.Y);
            target.scale = Vector2.Zero;
            target.rot = 0;
            target.color = Color.Black;


            //set up the start position for the block using the tween object
            ItemAttributes start = new ItemAttributes();

            //set origin to half so rotation is at 0,0
            start.origin = new Vector2(0.5f);

            //set up random attributes for the block
            randomAttr(start); 
            // Duration is rand.Next(300) + 150, minus 4 ms per existing block, clamped to 50..500
            // ms. The first block takes 150 to 449 ms; at 60 blocks the raw range is -90 to 209,
            // which clamps to 50 to 209, so later blocks arrive faster.
            return new TweenItem(pixelTex, new Tween(start, target, 
                MathHelper.Clamp(rand.Next(300) + 150 - blocks.Count * 4, 50, 500)));
        }

        //This takes in an ItemAttribute object that has been configured with an origin and 
        //creates random start values for a block 
        private ItemAttributes randomAttr(ItemAttributes start)
        {
            // Starts fully transparent black, so a block fades in as it flies to the centre.
            start.color = new Color(0, 0, 0, 0);
            // rand.Next(n) gives 0 to n-1, so blocks can start anywhere from the screen origin up
            // to the safe area's right and bottom edges.
            start.pos.X = rand.Next(titleSafe.Right);
            start.pos.Y = rand.Next(titleSafe.Bottom);
            start.rot = (float)rand.NextDouble() * MathHelper.TwoPi;
            // Start size is between 10 and 85 times the pixel texture.
            start.scale.X = start.scale.Y = (float)rand.NextDouble() * 75 + 10;

            return start;
        }

        //this code uses the static gamepad state to loop through all 4 game pads to see if any of them hae been recorded
        //to have a button pressed.  If so, it returns true
        private Boolean userSkipped()
        {
            //does any controller have input
            for ( PlayerIndex index = PlayerIndex.One; index <= PlayerIndex.Four; index++)
            {
                // Only the A button on any of the four gamepads skips; the keyboard does not.
                if(GamePad.GetState(index).IsButtonDown(Buttons.A))
                {
                    //they pressed the A button
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// This function should be called by the game, and it will stop the audio, 
        /// remove the component, and set the finish variable to true
        /// </summary>
        public void exitSplash()
        {
            // Removing the component stops further Update and Draw calls, so its own content,
            // sound and batch are released; isFinished is set last, for callers polling it.
            audio.Stop();
            game.Components.Remove(this);
            audio.Dispose();
            content.Unload();
            batch.Dispose();
            isFinished = true;
        }

        // Update the splash screen
        public override void Update(GameTime gameTime)
        {
   
            //do once when blocks are first created
            if (blocks.Count == 0)
            {
                //play the audio
                audio.Play();

                //save the start time of the audio
                startTime = gameTime.TotalGameTime.TotalMilliseconds;
            }


            //loop through all the blocks
            foreach (TweenItem t in blocks)
            {
                // While fewer than maxBlocks exist, a block that has arrived restarts from a new
                // random spot, so blocks keep streaming in until all 75 exist.
                t.update(gameTime); //update its position 

                //if it is finished and there are more blocks to create
                if (t.tween.isFinished && blocks.Count < maxBlocks)
                {
                    //set a new random target and tween 
                    t.setTweenStart(randomAttr(t.tween.start));
                }
            }

            //if we are still in the gathering phase
            if (curPhase == Phase.charge)   
            {

                //create a new block if there are not enough blocks
                if (blocks.Count < maxBlocks)
                {
                    // One block is added per update, so the charge phase lasts at least 75
                    // updates, about 1.25 s at 60 updates per second.
                    blocks.Add(getBlock());
                }

                //and if enough blocks and they are all done moving
                if (blocks.Count == maxBlocks && blocksAbsorbed())
                {
                    //loop through the blocks
                    foreach (TweenItem t in blocks)
                    {
                        //and switch their target to their start position which is blocking and in the center
                        t.setNextTweenTgt(t.tween.start, t.tween.delay);
                    }

                    //change phase
                    curPhase = Phase.explode;
                }
            }
            else
            {
                //if we are in explode/expand/fade phase then update the logo tween position
                logoTween.update(gameTime);
            }



            // After charge, each block is sent back to its own start spot, which makes them burst
            // outward. Meanwhile the logo grows over 250 ms.
            if(curPhase == Phase.explode)
            {
                //when blocks are done exploding to form logo
                if (logoTween.tween.isFinished)  
                {
                    //change logo end target
                    logoTween.setNextTweenTgt(slowScale, 100000); // 100000 is never going to make it there
                    // The 100000 ms target means only a small part of the extra 20% scale is ever
                    // reached; about 3 s of expansion covers 3% of it.
                    curPhase = Phase.expand;
                }
            }
            else if (curPhase == Phase.expand)
            {
                //95% of time has expired
                if (gameTime.TotalGameTime.TotalMilliseconds - startTime >= displayTime * 0.95)
                {
                    //over the last 5% of display time

                    //set the fading target to the current logo position but with a 0 alpha so it'll fade away
                    fade = (ItemAttributes)logoTween.tween.cur.Clone();
                    // Same state as the current logo, but with alpha 0, so only transparency
                    // changes.
                    fade.color = new Color(255, 255, 255, 0); 

                    // The fade starts at 4750 ms, 95% of 5000, and ends with the exit at 5000 ms.
                    logoTween.setNextTweenTgt(fade, 250); //fade out

                    //show the phase to be fading
                    curPhase = Phase.fade;
                }
            }
            //if time has expired or user has skipped the animation
            if ((gameTime.TotalGameTime.TotalMilliseconds - startTime >= displayTime) || userSkipped())
                exitSplash();

            // Must be called so the base component keeps running its own update.
            base.Update(gameTime);
        }

       
        /// <summary>
        /// True when every block has arrived; also true for an empty list.
        /// </summary>
        private Boolean blocksAbsorbed()
        {
            foreach (TweenItem t in blocks)
            {
                //make sure each block is finished because tween's are finished
                if (!t.tween.isFinished)
                    return false;
            }
            return true;
        }

        // Draw the splash screen
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            //clear the screen to all white
            GraphicsDevice.Clear(Color.White);
            //use NonPremultiplied blending so the alpha fades work
            batch.Begin(SpriteSortMode.FrontToBack, BlendState.NonPremultiplied);
            // NonPremultiplied blending is what lets the colour alpha lerped in Tween show as
            // fades.
            logoTween.draw(batch); 
            

            //loop through all the blocks so they'll be drawn after the logo
            foreach (TweenItem t in blocks)
            {
                t.draw(batch);  
            }

            batch.End();
        }

    }
}
