/*
 * Loads the sprite sheet named by every ability, enemy and projectile animation and checks that
 * its end frame lies inside its texture. It then checks that the fonts measure text, both shaders
 * load and every sound file plays. The config query is lazy, so the caches are read when the loop
 * runs on the game thread.
 */
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using SpriteSheetRuntime;
using Xunit;

namespace Life_After_Death_Windows_Client.Tests
{
    [Collection("Game")]
    public class ContentTests
    {
        readonly GameFixture mFixture;

        public ContentTests(GameFixture fixture)
        {
            mFixture = fixture;
        }

        [Fact]
        public void EveryConfigSheetHoldsItsFramesAndFontsEffectsAndSoundBankLoad()
        {
            LADGame game = mFixture.Game;
            var configs = Ability.AbilityConfigs.Values.Select(c => (c.Sprites, c.Animations))
                .Concat(Enemy.EnemyConfigs.Values.Select(c => (c.Sprites, c.Animations)))
                .Concat(Projectile.ProjectileConfigs.Values.Select(c => (c.Sprites, c.Animations)));
            mFixture.OnGame(() =>
            {
                foreach (var (sprites, animations) in configs)
                    foreach (var anim in animations.Values)
                    {
                        // An animation names its sheet, and that sheet's entry gives the content
                        // file.
                        SpriteSheet sheet = game.Content.Load<SpriteSheet>(sprites[anim["spriteSheet"]]["file"]);
                        Rectangle last = sheet.SourceRectangle(int.Parse(anim["endFrame"]));
                        Assert.True(sheet.Texture.Bounds.Contains(last));
                    }
                Assert.All(new[] { game.ArialFont, game.XBoxControllerFont, game.MinstrelPosterTwoFont_28pt, game.MinstrelPosterTwoFont_18pt },
                    font => Assert.True(font.MeasureString("WAVE 1").X > 0));
                Assert.NotNull(game.Content.Load<Microsoft.Xna.Framework.Graphics.Effect>("Shaders\\Disappear"));
                Assert.NotNull(game.Content.Load<Microsoft.Xna.Framework.Graphics.Effect>("Shaders\\Desaturate"));
                // Sound names are the file names without extension, the form PlaySound looks up.
                foreach (string file in Directory.GetFiles(Path.Combine(System.AppContext.BaseDirectory, "Content", "Sound")))
                    Assert.NotNull(SoundManager.Controller.PlaySound(Path.GetFileNameWithoutExtension(file)));
            });
        }
    }
}
