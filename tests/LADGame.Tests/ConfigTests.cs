/*
 * Loads the shipped XML config files the way the game does and checks the values they give. Names
 * reads the name attributes from a list file. Those names drive loops that build every ability,
 * enemy and projectile through the game's factories on the game thread. The other tests parse
 * single ability, level, wave-rule and menu files directly.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Life_After_Death_Windows_Client.Tests
{
    /// <summary>
    /// The shipped config files, read as the game reads them at load.
    /// </summary>
    [Collection("Game")]
    public class ConfigTests
    {
        readonly GameFixture mFixture;

        public ConfigTests(GameFixture fixture)
        {
            mFixture = fixture;
        }

        static IEnumerable<string> Names(string listFile, string root, string element)
        {
            // Attribute("name").Value throws if a listed element has no name.
            return new XMLConfigFile(@"Content\Config\" + listFile).GetNode(root).Elements(element).Select(e => e.Attribute("name").Value);
        }

        [Fact]
        public void EveryListedAbilityEnemyAndProjectileIsBuiltFromItsFile()
        {
            World world = mFixture.Running.GetWorld();
            mFixture.OnGame(() =>
            {
                foreach (string id in Names("abilities.xml", "Abilities", "Ability"))
                {
                    Ability ability = Ability.CreateAbility(id, world);
                    // Each effect entry has to resolve to an Effect, because CreateEffect gives
                    // null for an unknown id.
                    Assert.All(ability.Effects, e => Assert.NotNull(Effect.CreateEffect(e, world)));
                }
                // Assert.Same shows that the subclass uses the cached config object rather than
                // loading its own.
                Assert.Same(Ability.AbilityConfigs["MusicManRanged"], new MusicManRangedAbility().Config);
                foreach (string name in Names("enemies.xml", "Enemies", "Enemy"))
                    Assert.NotNull(Enemy.CreateEnemy(mFixture.Game, world, new Vector2(600, 500), Enemy.EnemyConfigs[name], world.WaveController));
                foreach (string name in Names("projectiles.xml", "Projectiles", "Projectile"))
                    Assert.Contains("Move", Projectile.ProjectileConfigs[name].Animations.Keys);
            });
        }

        [Fact]
        public void AnAbilityFileGivesItsTypeCostEffectsAndBinding()
        {
            var config = new AbilityConfig(@"Content\Config\Abilities\MusicManSonicBlast.xml");
            Assert.Equal(Ability.AbilityTypes.RangedAttack, config.AbilityType);
            Assert.Equal(25, config.Cost.SpecialEnergy);
            Assert.Equal(2f, config.Cost.Cooldown);
            // Single throws unless the file holds exactly one effect.
            Assert.Equal("MusicManSonicBlast", config.AbilityEffects.Single().Properties["Projectile"]);

            // The binding comes from the config's Binding node: key C and the right shoulder
            // button.
            ControlMap.ControlMapEntry entry = new Ability("MusicManSonicBlast", config, null).InitBinding(null);
            Assert.Equal(Keys.C, entry.KeyBinding);
            Assert.Equal(Buttons.RightShoulder, entry.ButtonBinding);
        }

        [Fact]
        public void LevelsAreReadInOrderWithTheirSizeAndWaveRules()
        {
            var levels = new XMLConfigFile(@"Content\Config\levels.xml").GetNode("Levels").Elements("Level")
                .Select(l => new LevelConfig(@"Content\Config\Levels\" + l.Attribute("config").Value)).ToList();
            // The order follows levels.xml.
            Assert.Equal(new[] { "sandfactory", "robotfactory", "finalboss" }, levels.Select(l => l.LevelId));
            Assert.All(levels, l => Assert.Equal((3840, 720), (l.WorldWidth, l.WorldHeight)));
            WaveRule first = levels[0].WaveRules[0];
            Assert.Equal(WaveRule.WaveRuleType.SpecificWaveRule, first.RuleType);
            Assert.Equal(1, first.WaveNumber);
            Assert.Contains(levels[0].WaveRules, r => r.SafePointWaveRule);
            // Every level ends on a special wave rule.
            Assert.All(levels, l => Assert.True(l.WaveRules.Last().IsSpecialWaveRule));
        }

        [Fact]
        public void OnlyTheExactRuleTypeMultipleRepeatsAWaveRule()
        {
            List<WaveRule> rules = new LevelConfig(@"Data\waverules.xml").WaveRules;
            Assert.Equal(WaveRule.WaveRuleType.MultipleWaveRule, rules[0].RuleType);
            // The tuple is (WaveNumber, MinWave, MaxWave), so the first rule repeats from wave 2
            // through wave 6.
            Assert.Equal((2, 2, 6), (rules[0].WaveNumber, rules[0].MinWave, rules[0].MaxWave));
            Assert.Equal(WaveRule.WaveRuleType.SpecificWaveRule, rules[1].RuleType);
        }

        [Fact]
        public void SafePointMenusOfferPricedItems()
        {
            foreach (string kind in new[] { "Powerup", "Offensive", "Defensive" })
            {
                var menu = new MenuConfig(@"Content\Config\SafePointMenu_" + kind + ".xml");
                Assert.NotEmpty(menu.MenuItems);
                Assert.All(menu.MenuItems, item => Assert.NotEmpty(item.SelectActions));
            }
        }

        [Fact]
        public void AnUnknownEffectIdGivesNoEffectAndAnUnknownEnemyTypeThrows()
        {
            // An unknown effect id gives null, but an unknown AI name fails with the dictionary's
            // KeyNotFoundException.
            Assert.Null(Effect.CreateEffect("NoSuchEffect", null));
            Assert.Throws<KeyNotFoundException>(() => new AIController().RequestAction("NoSuchAI", new AITicket(), null, new GameTime()));
        }
    }
}
