/*
 * A level hazard that builds its single animation in code from a fixed pipe sprite sheet instead
 * of reading it from the level config. It makes that animation current at once, so the inherited
 * Update and Draw run and draw it whenever the entity is running and visible.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SpriteSheetRuntime;
 
namespace Life_After_Death_Windows_Client
{
    class BreakablePipeHazard : LevelLayerEntity
    {

        public static float ELECTRIC_FLOOR_UPDATE_INTERVAL = 1.5f;
        Microsoft.Xna.Framework.Rectangle mBoundingBox;

        public BreakablePipeHazard(LevelConfig.LevelLayerEntityConfig config, LADGame game, World world) : 
            base(config, game, world)
        {
            // Get the AnimatedEffect
            SpriteSheet spriteSheet = LADGame.Game.Content.Load<SpriteSheet>("Sprites\\World\\Robot Factory\\Hazards\\break_pipe");
            Animation animation = new Animation("BreakablePipe", spriteSheet, LADGame.Game.SpriteBatch, 0, 0, 1f, 0.75f, true);
            AnimatedEffect animatedEffect = new AnimatedEffect(LADGame.Game, mWorld, animation,
                config.Position, new Vector2(1, 0), AnimatedEffect.AnimatedEffectType.AnimatedSprite, 0);
            // The base constructor has already filled mAnimatedEffects from the config, so a
            // config animation named the same as the entity id would make this Add throw.
            mAnimatedEffects.Add(config.Id, animatedEffect);
            // The base Update and Draw skip all animation work while the current effect is null,
            // so this line is what lets the pipe appear.
            mCurAnimatedEffect = animatedEffect;

            // The top-left corner is the config position truncated to whole pixels, with a fixed
            // 150 by 65 size.
            mBoundingBox = new Microsoft.Xna.Framework.Rectangle((int)config.Position.X, (int)config.Position.Y, 150, 65);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        public override void Draw()
        {
            base.Draw();
        }

    } // end BreakablePipeHazard
}
