using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using Xunit.Abstractions;

namespace Life_After_Death_Windows_Client.Tests
{
    /// <summary>
    /// The player's jobs in a running sandfactory level, driven through the real keyboard state
    /// the game polls (MonoGame's own key list, which SDL fills from the window's key events).
    /// </summary>
    [Collection("Game")]
    public class PlayerTests
    {
        const BindingFlags Hidden = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic;
        static readonly List<Keys> KeysDown = (List<Keys>)typeof(Keyboard).GetField("_keys", Hidden).GetValue(null);
        const int CROSS = (int)Player.PLAYER_STATE.ATTACK_CROSS, UPPERCUT = (int)Player.PLAYER_STATE.ATTACK_UPPERCUT;

        readonly GameFixture F;
        Player P;

        public Xunit.Abstractions.ITestOutputHelper O;
        public PlayerTests(GameFixture fixture, ITestOutputHelper o)
        {
            F = fixture; O = o;
        }

        void Hold(Keys key) { F.OnGame(() => KeysDown.Add(key)); }
        void Release(Keys key) { F.OnGame(() => KeysDown.Remove(key)); F.WaitSeconds(0.05); }
        void Press(Keys key, double seconds = 0.1) { Hold(key); F.WaitSeconds(seconds); Release(key); }
        int State { get { return F.OnGame(() => P.State.State); } }
        int Power(GameUnit.GameUnitPower power) { return F.OnGame(() => P.GetPowerLevel(power)); }
        List<GameObject> Objects { get { return (List<GameObject>)typeof(World).GetField("mObjects", Hidden).GetValue(F.Running.GetWorld()); } }
        string[] Texts { get { return F.OnGame(() => Objects.OfType<TextEffect>().Select(t => (string)typeof(TextEffect).GetField("mText", Hidden).GetValue(t)).ToArray()); } }

        string[] Effects { get { return F.OnGame(() => ((List<Effect>)typeof(GameObject).GetField("mCurEffects", Hidden).GetValue(P)).Select(e => e.GetType().Name).ToArray()); } }
        string[] Messages { get { return F.OnGame(() => ((Array)typeof(GameRunningState).GetField("mStatusMessages", Hidden).GetValue(F.Running)).Cast<object>().Where(m => m != null).Select(m => (string)m.GetType().GetField("Text").GetValue(m)).ToArray()); } }
        static GameTime At(double seconds) { return new GameTime(ScreenManager.GameTimeFromLastUpdate.TotalGameTime + TimeSpan.FromSeconds(seconds), TimeSpan.FromSeconds(1 / 60.0)); }

        /// <summary>
        /// A new run with the tip dismissed and the first wave's two enemies killed. A hidden player
        /// (as under the invisibility powerup) is one most enemies do not attack, and it takes no damage.
        /// </summary>
        void Fresh(bool hidden = true)
        {
            F.StartRun();
            P = F.OnGame(() => F.Running.GetPlayer());
            F.WaitUntil(() => F.Running.GetTipOverlay().IsVisible(), 5);
            Press(Keys.Escape);
            F.WaitUntil(() => F.Running.GetWorld().NumAliveEnemies == 2, 6);
            F.OnGame(() => { F.Running.GetWorld().KillAllEnemies(); P.IsVisible = !hidden; P.Invulnerable = hidden; });
            F.WaitSeconds(0.3);
        }

        Enemy Spawn(string type, float dx)
        {
            return F.OnGame(() => F.Running.GetWorld().WaveController.spawnEnemy(type, P.Position + new Vector2(dx, 0)));
        }

        void Face(Keys direction)
        {
            Press(direction, 0.05);
            F.WaitUntil(() => P.State.State == (int)GameObject.GameObjectState.STATE_IDLE, 2);
        }

        [Fact]
        public void ArrowKeysMoveInEightDirectionsInsideTheWalkBoundsWhileTheCameraStaysInTheArena()
        {
            Fresh();
            Vector2 start = F.OnGame(() => P.Position);
            Hold(Keys.Right); Hold(Keys.Down);
            F.WaitSeconds(0.4);
            Assert.Equal((int)GameObject.GameObjectState.STATE_RUN, State);
            Vector2 diagonal = F.OnGame(() => P.Position);
            Assert.True(diagonal.X > start.X && diagonal.Y > start.Y);
            Release(Keys.Down); Hold(Keys.Up);
            F.WaitSeconds(2.5);
            Release(Keys.Up); Release(Keys.Right);
            F.WaitSeconds(0.1);
            Assert.Equal((int)GameObject.GameObjectState.STATE_IDLE, State);
            Rectangle box = F.OnGame(() => P.GetBoundingBox());
            Assert.True(box.Right <= 1280 && box.Right > 1100, "right edge " + box);
            Assert.True(F.OnGame(() => P.Position.Y) >= 280, "walk bounds start at y 280");
            Assert.Equal(0, F.OnGame(() => F.Running.GetWorld().Viewport.X));
        }

        [Fact]
        public void APunchesTheEnemyInFrontForItsDamageAndGainsSpecialEnergy()
        {
            Fresh();
            Face(Keys.Right);
            Enemy enemy = Spawn("Melee", 110);
            F.OnGame(() => P.SetPowerLevel(GameUnit.GameUnitPower.SpecialEnergy, 50));
            Press(Keys.A);
            F.WaitUntil(() => enemy.Health < 30, 2);
            Assert.Equal(22, F.OnGame(() => enemy.Health));
            Assert.Contains("-8", Texts);
            // Regeneration adds 2 at a time, so an odd amount shows the punch's own +1.
            Assert.Equal(1, Power(GameUnit.GameUnitPower.SpecialEnergy) % 2);
        }

        [Fact]
        public void SFiresNotesThatHitAndDamageTheEnemyForTheirCost()
        {
            Fresh();
            Face(Keys.Right);
            Enemy enemy = Spawn("Melee", 250);
            F.OnGame(() => P.SetPowerLevel(GameUnit.GameUnitPower.SpecialEnergy, 51));
            Press(Keys.S);
            F.WaitUntil(() => Objects.OfType<Projectile>().Any(), 2);
            F.WaitUntil(() => enemy.Health < 30, 3);
            Assert.Equal(0, (30 - F.OnGame(() => enemy.Health)) % 8);
            // 51 less the cost of 4, plus at most one regeneration tick of 2.
            Assert.InRange(Power(GameUnit.GameUnitPower.SpecialEnergy), 47, 49);
        }

        [Fact]
        public void HoldingLeftShiftBlocksFrontalHitsAndDrainsSpecialEnergyUntilReleased()
        {
            Fresh(false);
            Face(Keys.Right);
            Enemy enemy = Spawn("Melee", 100);
            F.OnGame(() => P.SetPowerLevel(GameUnit.GameUnitPower.SpecialEnergy, 100));
            Hold(Keys.LeftShift);
            F.WaitUntil(() => P.State.State == (int)GameObject.GameObjectState.STATE_BLOCK_HIT, 6);
            Assert.Equal(100, F.OnGame(() => P.Health));
            Assert.Contains("Blocked", Texts);
            Assert.True(Power(GameUnit.GameUnitPower.SpecialEnergy) < 100);
            Release(Keys.LeftShift);
            F.WaitUntil(() => P.State.State == (int)GameObject.GameObjectState.STATE_IDLE, 2);
        }

        [Fact]
        public void BlockStopsHitsFromTheFrontOnlyAndArmorReducesTheRest()
        {
            Fresh(false);
            F.OnGame(() =>
            {
                P.State.forceStateChange((int)GameObject.GameObjectState.STATE_BLOCK);
                P.SetPowerLevel(GameUnit.GameUnitPower.Armor, 4);
                int health = P.Health;
                Assert.Equal(0, P.DoDamage(10, new Vector2(-1, 0)));
                Assert.Equal((int)GameObject.GameObjectState.STATE_BLOCK_HIT, P.State.NextState);
                P.State.forceStateChange((int)GameObject.GameObjectState.STATE_BLOCK);
                // A hit with the blocker's own facing (or none) comes from behind: armor only.
                Assert.Equal(6, P.DoDamage(10, new Vector2(0, 0)));
                Assert.Equal(health - 6, P.Health);
            });
        }

        [Fact]
        public void TheLearnAbilityScreenOffersItsTwoChoicesOnAAndS()
        {
            Fresh();
            F.OnGame(() => F.Running.ShowLearnAbilityScreen(2));
            Press(Keys.S);
            Assert.True(F.OnGame(() => P.Abilities["GlancingArmor"].IsLearned() && !P.Abilities["Mugging"].IsLearned()));
            // The pick is the screen's own: S fired no notes behind it.
            Assert.Equal((int)GameObject.GameObjectState.STATE_IDLE, State);
            F.WaitUntil(() => !F.Running.IsLearnAbilityScreenVisible(), 3);
            F.OnGame(() => F.Running.ShowLearnAbilityScreen(0));
            Press(Keys.A);
            Assert.True(F.OnGame(() => P.Abilities["Shockwave"].IsLearned() && !P.Abilities["SonicBlast"].IsLearned()));
        }

        [Theory]
        [InlineData(0, Keys.A, Keys.D, 0.1, "Shockwave")]
        [InlineData(0, Keys.S, Keys.D, 0.1, "SonicBlast")]
        [InlineData(1, Keys.A, Keys.Z, 2.2, "GroundDrill")]
        [InlineData(1, Keys.S, Keys.Z, 2.2, "MusicManNoteBomb")]
        [InlineData(2, Keys.A, Keys.X, 1.6, "Mugging")]
        [InlineData(2, Keys.S, Keys.X, 2.2, "GlancingArmor")]
        public void ALearnedAbilityWorksOnItsKey(int page, Keys pick, Keys key, double hold, string ability)
        {
            Fresh();
            Face(Keys.Right);
            F.OnGame(() => F.Running.ShowLearnAbilityScreen(page));
            Press(pick);
            F.WaitUntil(() => !F.Running.IsLearnAbilityScreenVisible(), 3);
            Enemy enemy = Spawn("Melee", ability == "MusicManNoteBomb" ? 250 : 160);
            F.OnGame(() => P.SetPowerLevel(GameUnit.GameUnitPower.SpecialEnergy, 100));
            Press(key, hold);
            F.WaitUntil(() => P.State.State == (int)GameObject.GameObjectState.STATE_IDLE, 4);
            F.WaitSeconds(0.5);
            if (ability == "GlancingArmor")
                Assert.Contains("GlancingArmorEffect", Effects);
            else
                Assert.True(F.OnGame(() => enemy.Health) < 30);
            int cost = F.OnGame(() => P.Abilities[ability].Cost.SpecialEnergy);
            // Charged abilities pay once, not again for every frame held at full charge.
            Assert.InRange(Power(GameUnit.GameUnitPower.SpecialEnergy), 100 - cost, 100 - cost + 8);
        }

        [Fact]
        public void WalkingOverADeathEnergyOrbOrAPowerupPicksItUpUpToNineOfAKind()
        {
            Fresh();
            F.OnGame(() =>
            {
                for (int i = 0; i < 8; i++)
                    Assert.True(P.AddPowerup(P.Abilities["Heal"]));
                foreach (string id in new[] { "DeathEnergyGainPowerup", "Heal" })
                    F.Running.GetWorld().AddGameObject(new PowerupItem(P.Position + new Vector2(60, 0), F.Game, F.Running.GetWorld(), id));
            });
            int energy = Power(GameUnit.GameUnitPower.DeathEnergy), score = F.OnGame(() => P.Score);
            int amount = F.OnGame(() => int.Parse(Ability.AbilityConfigs["DeathEnergyGainPowerup"].AbilityEffects[0].Properties["Amount"]));
            F.WaitSeconds(0.6);
            Press(Keys.Right, 0.3);
            F.WaitUntil(() => P.GetPowerLevel(GameUnit.GameUnitPower.DeathEnergy) > energy, 2);
            // The gain is the orb's amount scaled by the combo-point multiplier, and scores 4 a point.
            int gain = Power(GameUnit.GameUnitPower.DeathEnergy) - energy;
            Assert.InRange(gain, amount, amount * 2);
            Assert.Equal(score + 4 * gain, F.OnGame(() => P.Score));
            Assert.Equal(9, F.OnGame(() => P.PowerupQueue.Single().NumCharges));
            F.OnGame(() => F.Running.GetWorld().AddGameObject(new PowerupItem(P.Position, F.Game, F.Running.GetWorld(), "Heal")));
            F.WaitSeconds(0.8);
            Assert.Contains("You cannot carry any more of this powerup.", Messages);
            Assert.Equal(9, F.OnGame(() => P.PowerupQueue.Single().NumCharges));
        }

        [Fact]
        public void NumPadKeysUseTheStoredPowerupsInSlotsZeroToThree()
        {
            Fresh(false);
            Enemy enemy = Spawn("Melee", 600);
            F.OnGame(() =>
            {
                foreach (string id in new[] { "Heal", "MoveSpeedPowerup", "InvincibilityPowerup", "ClearScreenPowerup" })
                {
                    P.AddPowerup(P.Abilities[id]);
                    P.AddPowerup(P.Abilities[id]);
                }
                P.DoDamage(40);
            });
            int health = F.OnGame(() => P.Health);
            Press(Keys.NumPad4);
            Assert.InRange(F.OnGame(() => P.Health), health + 30, health + 32);
            Press(Keys.NumPad8);
            Assert.Contains("MoveSpeedModifierEffect", Effects);
            Press(Keys.NumPad6);
            Assert.True(F.OnGame(() => P.Invulnerable));
            Press(Keys.NumPad2);
            F.WaitUntil(() => enemy.IsDead, 2);
            Assert.Equal(new[] { 1, 1, 1, 1 }, F.OnGame(() => P.PowerupQueue.Select(a => a.NumCharges).ToArray()));
        }

        [Fact]
        public void AHitWithoutAGamepadFlinchesThePlayerAndStartsTheRumble()
        {
            Fresh(false);
            Spawn("Melee", 100);
            F.WaitUntil(() => P.Health < 100, 8);
            Assert.Equal((int)GameObject.GameObjectState.STATE_FLINCH, State);
            Assert.True(F.OnGame(() => (bool)typeof(InputManager).GetField("mControllerVibrating", Hidden).GetValue(F.Game.getInputManager())));
        }

        [Fact]
        public void AbilitiesPayTheirCostsAndWaitOutTheirCooldowns()
        {
            Fresh();
            F.OnGame(() =>
            {
                Ability shockwave = P.Abilities["Shockwave"];
                P.LearnAbility("Shockwave");
                P.SetPowerLevel(GameUnit.GameUnitPower.SpecialEnergy, 45);
                Assert.True(shockwave.Use(At(0), P, new List<GameObject>(), F.Running.GetWorld()));
                Assert.Equal(15, P.GetPowerLevel(GameUnit.GameUnitPower.SpecialEnergy));
                P.SetPowerLevel(GameUnit.GameUnitPower.SpecialEnergy, 100);
                Assert.False(shockwave.CanUse(At(2.9), P, new List<GameObject>()));
                Assert.True(shockwave.CanUse(At(3.1), P, new List<GameObject>()));
                P.SetPowerLevel(GameUnit.GameUnitPower.SpecialEnergy, 29);
                Assert.False(shockwave.CanUse(At(3.1), P, new List<GameObject>()));
                // Gains: special energy stops at its maximum; death energy also scores 4 a point.
                P.AdjustPowerLevel(GameUnit.GameUnitPower.SpecialEnergy, 500);
                Assert.Equal(100, P.GetPowerLevel(GameUnit.GameUnitPower.SpecialEnergy));
                int score = P.Score;
                P.AdjustPowerLevel(GameUnit.GameUnitPower.DeathEnergy, 10);
                Assert.Equal(score + 40, P.Score);
            });
        }
    }
}
