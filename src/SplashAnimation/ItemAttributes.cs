using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Linq;

namespace SplashAnimation
{
    //This holds all the data for what is being transitioned, and has references to objects that will help draw the texture
    public class ItemAttributes
    {
        //position of the texture on the screen
        public Vector2 pos;

        //scale is used to transition the 'size' of the texture from size A to size B
        public Vector2 scale;

        //rotation to track during the transition
        public float rot;

        //the offset of where the middle of the texture is to simplify drawing
        public Vector2 origin;

        //changes how the texture is drawn (up-down, mirror, etc)
        public SpriteEffects spriteFx;

        //transition the color
        public Color color;

        /// <summary>
        /// Defaults to opaque white with no sprite effect; position, scale, rotation and origin
        /// start at zero.
        /// </summary>
        public ItemAttributes()
        {
            color = Color.White;
            spriteFx = SpriteEffects.None;
        }

        /// <summary>
        /// Every field is a value type, so this copy shares nothing with the original.
        /// </summary>
        public object Clone()
        {
            return new ItemAttributes
            {
                pos = this.pos,
                scale = this.scale,
                rot = this.rot,
                origin = this.origin,
                spriteFx = this.spriteFx,
                color = this.color
            };
        }
    }
}
