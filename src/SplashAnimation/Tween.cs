using Microsoft.Xna.Framework;

namespace SplashAnimation
{
    /* A tween is:
     * -a transition state between the start and end state
     * -holds the current state as the tween progresses
     * -holds timing information
     * -has a flag to indicate that a transition is finished 
     */
    public class Tween
    {
        //this keeps data and methods that are used in container classes

        //attribute objects
        public ItemAttributes start { get; set; }
        public ItemAttributes end { get; set; }
        public ItemAttributes cur { get; set; }

        /// <summary>
        /// Elapsed time in milliseconds since the last reset.
        /// </summary>
        long curDelay;  //current amount of time that has passed
        public bool isFinished { get; protected set; }  //the tween has finished
        public long delay { get; protected set; }  //the amount of time the tween lasts

        /// <summary>
        /// cur is a clone, so updates do not change start until setNextTweenTgt makes them share an
        /// object.
        /// </summary>
        public Tween(ItemAttributes start, ItemAttributes end, long time)
        {
            this.start = start;
            this.end = end;
            cur = (ItemAttributes)this.start.Clone();
            delay = time;
        }

        //turns off the isFinished flag and sets the new amount of time to transition
        public void reset(long delayTime)
        {
            curDelay = 0;
            isFinished = false;
            delay = delayTime;
        }

        //Call this every frame to have this object update toward its end state
        public void update(GameTime gameTime)
        {
            // Milliseconds is the TimeSpan component from 0 to 999, which is enough for a single
            // frame.
            curDelay += gameTime.ElapsedGameTime.Milliseconds;
            // Finished only once elapsed time passes the duration. It is then clamped so ratio
            // never exceeds 1; with delay 250 and 260 ms elapsed, ratio is 1.
            if (curDelay > delay)
            {
                isFinished = true;
                curDelay = delay;
            }
            else
                isFinished = false;

            //ratio required by the item lerps below
            float ratio = (float)curDelay / delay;

            //update the attribute at 'cur'
            cur.pos = Vector2.Lerp(start.pos, end.pos, ratio);
            cur.rot = MathHelper.Lerp(start.rot, end.rot, ratio);
            cur.scale = Vector2.Lerp(start.scale, end.scale, ratio);
            // Alpha is lerped along with RGB, which is what drives the fade-ins and fade-outs.
            cur.color = Color.Lerp(start.color, end.color, ratio);

        }

    }
}
