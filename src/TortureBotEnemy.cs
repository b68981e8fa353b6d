using Microsoft.Xna.Framework;
using System.Collections.Generic;


namespace Life_After_Death_Windows_Client
{
    class TortureBotEnemy:Enemy
    {

        public TortureBotEnemy(LADGame game, World world, Vector2 position, EnemyConfig configXML,
            EnemyWaveController controller) : 
            base(game, world, position, configXML, controller) 
        {
            
            this.mSpriteFlipInitialXDir = true;
           
        }

        protected override void Think(GameTime gameTime)
        {
            // Only states 11 and 12 get extra handling; every state still reaches base.Think.
            switch (mState.State)
            {
                case (int)(TORTUREBOT_ENEMY_STATE.MELEE):
                    {

                        changeAnimationSequence(
                          "Attack"
                        );
                        break;
                    }
                case (int)TORTUREBOT_ENEMY_STATE.FLIP:
                    {
                        const int END_OF_FLIP_FRAME = 29;
                        changeAnimationSequence(
                            "Flip"
                        );

                        // ChangedFrame limits the sound to the update on which frame 4 begins, not
                        // every update while frame 4 is shown.
                        if ( mCurAnimation.CurFrame == 4 && mCurAnimation.ChangedFrame )
                        {
                            SoundManager.Controller.PlaySound("Whip 05");
                        }

                        //SETUP TortureBot so that it can extend out onto the platform
                       
                        if (mCurAnimation.CurFrame == END_OF_FLIP_FRAME && 
                            mCurAnimation.ChangedFrame)
                        {

                            // At frame 29 the bot stops moving and the stored flip position is
                            // dropped.
                            SetXVelocity(0f);
                            SetYVelocity(0f);

                            
                            // The stored flip position is dropped; the updates left on this
                            // frame, before the AI ends the flip, find none and leave the bot still.
                            AIState.Remove("InitialFlipPos");
                        }
                        else if (AIState.ContainsKey("InitialFlipPos"))
                        {
                            //get the initial flip position since the intial start time
                            //it is the only position we ever want to worry about when flipping
                            Vector2 initialFlipPos = 
                                (Vector2)this.AIState["InitialFlipPos"];

                            //if we are not there yet
                            if (mPosition.Y < initialFlipPos.Y)
                            {
                                // Adds 0.15 per update while Y is below the stored Y; after 10
                                // updates Y velocity has grown by 1.5.
                                mVelocity.Y += .15f;
                            }
                            else
                            {

                                //stop vertical movement
                                mVelocity.Y = 0;
                                
                            }
                        }
                        break;
                    }
            }
            // Runs after the state-specific step, so base behaviour sees the velocities set above.
            base.Think(gameTime);
        }//end Think



        public enum TORTUREBOT_ENEMY_STATE
        {

            MELEE = ENEMY_STATE.NEXT,
            FLIP = 12,

        }  // end TORTUREBOT_ENEMY_STATE
    }
}
