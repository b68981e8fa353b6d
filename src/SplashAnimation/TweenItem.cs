using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SplashAnimation
{
    /// <summary>
    /// A texture drawn at its tween's current position, scale, rotation and colour.
    /// </summary>
    public class TweenItem
    {
        //this is a tween that has a texture and is drawable to the batch

        public Texture2D tex { get; set; } //image texture
        public Tween tween { get; set; } //current tween object

        //initialize with the ItemAttributes that the tween will use to start and sent inside the tween argument
        public TweenItem(Texture2D tex, Tween tween)
        {
            this.tex = tex;

            //define the origin to be half, which simplifies drawing
            Vector2 origin = new Vector2(tex.Width / 2f, tex.Height / 2f);

            // The origin is the texture centre in pixels and is set on all three states so the
            // lerps never move it. This overwrites any origin already set on start, such as
            // getBlock's 0.5.
            tween.cur.origin = tween.start.origin = tween.end.origin = origin;

            this.tween = tween;
            
            
        }

        //change the tween
        public void setNextTweenTgt(ItemAttributes att, long time)
        {
            // start and cur become the same object, so from here on each update lerps from the
            // current state and the motion eases in toward the end.
            tween.start = tween.cur; //save off the current item 

            tween.end = att; //set the end of the tween to item att

            tween.reset(time); //reset the tween with the new delay time
        }

        public void setTweenStart(ItemAttributes att)
        {
            tween.start = att;
            // Restarts the timer with the same duration, from the new start.
            tween.reset(tween.delay); //keep the same delay
        }

        public void update(GameTime gameTime) 
        {
            tween.update(gameTime);
        }

        //draw the texture in the sprite batch
        //pos, scale, color, origin, rotation
        public void draw(SpriteBatch batch) 
        {
            batch.Draw(tex, tween.cur.pos, null, tween.cur.color, tween.cur.rot, tween.cur.origin,
                    tween.cur.scale, tween.cur.spriteFx, 0);
        
        }   

    }
}
