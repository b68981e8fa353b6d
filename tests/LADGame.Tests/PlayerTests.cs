/*
 * Plays the sandfactory level from the keyboard and checks the player's movement, attacks,
 * blocking, learned abilities, powerups and projectiles. Keys are pressed by editing the key list
 * that MonoGame's Keyboard reports. Each timed sequence is a list of steps that a game component
 * runs, one per frame, on the game thread; Play waits for them and rethrows any failure on the
 * test thread. Fresh starts each test from a new run with the first wave cleared and the player
 * idle facing right. Dispose releases every key and returns to the main menu.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Life_After_Death_Windows_Client.Tests
{
    /// <summary>
    /// The player's moves and abilities in a running sandfactory level, driven through the keyboard state the game
    /// polls (MonoGame's own key list, which SDL fills from the window's key events). Timed moves
    /// run as steps on the game's thread, one step a frame, so a loaded machine cannot stretch them.
    /// </summary>
    [Collection("Game")]
    public class PlayerTests : IDisposable
    {
        /// <summary>
        /// Used for every private field read here, whether instance or static.
        /// </summary>
        const BindingFlags Hidden = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic;
        /// <summary>
        /// MonoGame's static key list, read once by reflection. A key added to it is reported down
        /// until it is removed, and it is only edited on the game thread, inside steps or F.OnGame.
        /// </summary>
        static readonly List<Keys> KeysDown = (List<Keys>)typeof(Keyboard).GetField("_keys", Hidden).GetValue(null);
        /// <summary>
        /// State numbers kept as ints so they compare directly with State.State.
        /// </summary>
        const int IDLE = (int)GameObject.GameObjectState.STATE_IDLE, BLOCK = (int)GameObject.GameObjectState.STATE_BLOCK;

        readonly GameFixture F;
        /// <summary>
        /// Set by Fresh and replaced on every run, since a new run makes a new player.
        /// </summary>
        Player P;

        public PlayerTests(GameFixture fixture)
        {
            F = fixture;
        }

        /// <summary>Leaves the game at the main menu with no key down, as a player quitting would.</summary>
        public void Dispose()
        {
            // Clearing keys first stops a held key from reaching the next test's run.
            F.OnGame(() => { KeysDown.Clear(); F.Game.changeState(GameState.GAME_STATE_MAINMENU); });
        }

        /// <summary>Runs each step once a frame until it returns true, then the next one.</summary>
        class Steps : GameComponent
        {
            readonly Func<bool>[] mSteps;
            /// <summary>
            /// mStep is the step in progress; mFrames counts the frames spent on it and restarts
            /// after each success.
            /// </summary>
            int mStep, mFrames;
            /// <summary>
            /// Set once every step has passed or one has failed; the test thread blocks on it.
            /// </summary>
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim();
            /// <summary>
            /// Holds the exception raised on the game thread, for Play to rethrow.
            /// </summary>
            public Exception Error;
            /// <summary>
            /// Describes the game's state for the timeout message.
            /// </summary>
            public Func<string> Why;
            public Steps(Game game, Func<bool>[] steps) : base(game) { mSteps = steps; }
            public override void Update(GameTime gameTime)
            {
                try
                {
                    // Once done, later frames do nothing until Play removes the component.
                    if (Done.IsSet)
                        return;
                    // The 300-frame limit applies to each step, because each success resets the
                    // count.
                    if (++mFrames > 300)
                        throw new TimeoutException("step " + mStep + " did not happen in 300 frames: " + Why());
                    // A step that returns false is tried again next frame; true moves on to the
                    // next step.
                    if (mSteps[mStep]())
                    {
                        mFrames = 0;
                        if (++mStep == mSteps.Length)
                            Done.Set();
                    }
                }
                catch (Exception e)
                {
                    // Any exception, including a failed assert inside a step, ends the run here
                    // instead of escaping into the game loop.
                    Error = e;
                    Done.Set();
                }
            }
        }

        void Play(params Func<bool>[] steps)
        {
            // Created and added on the game thread, then waited on here for up to 120 s.
            Steps run = F.OnGame(() => { var s = new Steps(F.Game, steps) { Why = Why }; F.Game.Components.Add(s); return s; });
            bool done = run.Done.Wait(TimeSpan.FromSeconds(120));
            // The component is removed even after a timeout, so it cannot keep running into later
            // tests.
            F.OnGame(() => F.Game.Components.Remove(run));
            if (run.Error != null)
                throw new Exception(run.Error.Message, run.Error);
            Assert.True(done);
        }

        /// <summary>Holds a key for the given number of frames (at least one input read).</summary>
        static Func<bool> Tap(Keys key, int frames = 1)
        {
            // left < 0 marks the first call. For frames = 6: the first call presses the key and
            // sets left to 6, calls two to six count down to 1 and return false, and the seventh
            // releases the key and returns true. Each result keeps its own state, so each press
            // needs a new Tap.
            int left = -1;
            return () =>
            {
                if (left < 0)
                {
                    KeysDown.Add(key);
                    left = frames;
                    return false;
                }
                if (--left > 0)
                    return false;
                KeysDown.Remove(key);
                return true;
            };
        }

        string Why()
        {
            // A diagnostic only: the state and any pending state, the animation and frame, flags,
            // held keys, position and every unit within 2000.
            return "player " + P.State.State + (P.State.Locked ? ">" + P.State.NextState : "") + " " + P.GetCurAnimation().Name + P.GetCurAnimation().CurFrame
                + (P.IsComboChain() ? " chain" : "") + (F.Running.IsPaused() ? " paused" : "") + (F.Running.IsLearnAbilityScreenVisible() ? " learning" : "")
                + " keys " + string.Join("+", KeysDown) + " at " + P.Position + P.Direction + ", units " + string.Join(", ",
                F.Running.GetWorld().FindUnitsWithinRange(P.Position, 2000).Select(u => u.GetType().Name + " " + u.State.State + " " + u.Health + " at " + u.Position));
        }

        /// <summary>
        /// A step that runs once and passes.
        /// </summary>
        static Func<bool> Do(Action action) { return () => { action(); return true; }; }
        Func<bool> InState(int state) { return () => P.State.State == state; }
        Func<bool> InState(Player.PLAYER_STATE state) { return InState((int)state); }

        /// <summary>
        /// Reads a power level on the game thread.
        /// </summary>
        int Power(GameUnit.GameUnitPower power) { return F.OnGame(() => P.GetPowerLevel(power)); }
        /// <summary>
        /// World's private object list; callers read it on the game thread.
        /// </summary>
        List<GameObject> Objects { get { return (List<GameObject>)typeof(World).GetField("mObjects", Hidden).GetValue(F.Running.GetWorld()); } }
        // These read the game's own objects, so they are called on its thread.
        string[] Texts() { return Objects.OfType<TextEffect>().Select(t => (string)typeof(TextEffect).GetField("mText", Hidden).GetValue(t)).ToArray(); }
        /// <summary>
        /// The type names of the effects currently on the player.
        /// </summary>
        string[] Effects() { return ((List<Effect>)typeof(GameObject).GetField("mCurEffects", Hidden).GetValue(P)).Select(e => e.GetType().Name).ToArray(); }
        /// <summary>
        /// Status messages sit in a fixed array with null in empty slots; each message's public
        /// Text field is read.
        /// </summary>
        string[] Messages() { return ((Array)typeof(GameRunningState).GetField("mStatusMessages", Hidden).GetValue(F.Running)).Cast<object>().Where(m => m != null).Select(m => (string)m.GetType().GetField("Text").GetValue(m)).ToArray(); }
        /// <summary>
        /// A GameTime the given seconds after the screen manager's last update, with a sixtieth of
        /// a second elapsed, so ability uses and cooldown checks happen at exact times.
        /// </summary>
        static GameTime At(double seconds) { return new GameTime(ScreenManager.GameTimeFromLastUpdate.TotalGameTime + TimeSpan.FromSeconds(seconds), TimeSpan.FromSeconds(1 / 60.0)); }

        /// <summary>
        /// A new run with the tip dismissed and the first wave's enemies killed (a spawn point the
        /// wave picks can be unwalkable, so it may bring only one), the player at
        /// idle facing right. A hidden player (as under the invisibility powerup) is one most
        /// enemies do not attack; it also takes no damage or knockback from those that do.
        /// </summary>
        void Fresh(bool hidden = true)
        {
            // Counters captured by the steps below.
            int frames = 0, settled = 0;
            F.OnGame(() => KeysDown.Clear());
            F.StartRun();
            P = F.OnGame(() => F.Running.GetPlayer());
            // Waits for the tip overlay and dismisses it with Escape, then waits up to 240 frames
            // for the first wave's two enemies.
            Play(() => F.Running.GetTipOverlay().IsVisible(), Tap(Keys.Escape),
                () => F.Running.GetWorld().NumAliveEnemies == 2 || ++frames > 240,
                // An enemy dies on the Think after its damage, which a ticket change can skip, so
                // the kill repeats; the dead drop their orbs as they leave, a frame before they show.
                () => { F.Running.GetWorld().KillAllEnemies(); return !Objects.OfType<Enemy>().Any() && ++settled > 2; },
                Do(() =>
                {
                    // Powerup items dropped by the dead are removed so that walking cannot pick
                    // one up; afterwards Right held for six frames turns the player to face right.
                    Objects.RemoveAll(o => o is PowerupItem);
                    P.IsVisible = !hidden;
                    P.Invulnerable = hidden;
                    // mCanKnockback is private; a hidden player gets none.
                    typeof(GameUnit).GetField("mCanKnockback", Hidden).SetValue(P, !hidden);
                }),
                Tap(Keys.Right, 6), InState(IDLE));
        }

        Enemy Spawn(string type, float dx)
        {
            // Spawns through the wave controller dx along x from the player; a negative dx is to
            // the left.
            return F.OnGame(() => F.Running.GetWorld().WaveController.spawnEnemy(type, P.Position + new Vector2(dx, 0)));
        }

        [Fact]
        public void ArrowKeysMoveInEightDirectionsInsideTheWalkBoundsWhileTheCameraStaysInTheArena()
        {
            Fresh();
            Vector2 start = F.OnGame(() => P.Position);
            // Right and Down together run diagonally; the step waits until both coordinates have
            // moved.
            Play(Do(() => KeysDown.AddRange(new[] { Keys.Right, Keys.Down })), InState((int)GameObject.GameObjectState.STATE_RUN),
                () => P.Position.X > start.X + 50 && P.Position.Y > start.Y + 30,
                Do(() => KeysDown.Clear()), Tap(Keys.Up, 150), Tap(Keys.Right, 200), InState(IDLE));
            // After 150 frames up and 200 right the player is pressed into the top right of the
            // walk bounds, with the box's right edge inside the 1280-wide screen.
            Rectangle box = F.OnGame(() => P.GetBoundingBox());
            Assert.True(box.Right <= 1280 && box.Right > 1100, "right edge " + box);
            Assert.True(F.OnGame(() => P.Position.Y) >= 280, "walk bounds start at y 280");
            // The camera stays at x 0 while the player walks the arena.
            Assert.Equal(0, F.OnGame(() => F.Running.GetWorld().Viewport.X));
        }

        [Fact]
        public void APunchesTheEnemyInFrontForItsDamageAndGainsSpecialEnergy()
        {
            Fresh();
            // A Melee enemy 110 to the right is in punch range and starts at 30 health.
            Enemy enemy = Spawn("Melee", 110);
            F.OnGame(() => P.SetPowerLevel(GameUnit.GameUnitPower.SpecialEnergy, 50));
            Play(Tap(Keys.A), () => enemy.Health < 30);
            // 30 less the punch's 8.
            Assert.Equal(22, F.OnGame(() => enemy.Health));
            Assert.Contains("-8", F.OnGame(Texts));
            // Regeneration adds 2 at a time, so an odd amount shows the punch's own +1.
            Assert.Equal(1, Power(GameUnit.GameUnitPower.SpecialEnergy) % 2);
        }

        [Fact]
        public void TwoLandedPunchesLeadToUppercutKneeOrBackhandAndAChainEndsInTheFlipkick()
        {
            Fresh();
            Enemy heavy = Spawn("Heavy", 110), target = heavy;
            int health = 0;
            // Builds a step list: wait for idle, note the target's health, punch twice while
            // waiting for each 8-point hit to land, then the given press and its check. target is
            // read when the steps run, so the loop below can swap it.
            Func<Func<bool>, Func<bool>, Func<bool>[]> twoPunchesThen = (press, then) => new[]
            {
                InState(IDLE), Do(() => health = target.Health), Tap(Keys.A), () => target.Health == health - 8,
                Tap(Keys.A), () => target.Health == health - 16, press, then,
            };
            // The uppercut starts a chain on the heavy: a punch pressed as each one ends keeps it
            // going, and the sixth press is the flipkick.
            Func<bool> press = null;
            // presses++ < 7 allows at most seven punches.
            int presses = 0;
            Func<bool> chain = () =>
            {
                // Drives one Tap at a time, starting a new one only when the player is idle.
                if (press != null && press())
                    press = null;
                else if (press == null && P.State.State == IDLE && presses++ < 7)
                    press = Tap(Keys.A);
                // Every frame has to be in the combo chain until the flipkick begins.
                Assert.True(P.IsComboChain() || P.State.State == (int)Player.PLAYER_STATE.ATTACK_FLIPKICK);
                return P.State.State == (int)Player.PLAYER_STATE.ATTACK_FLIPKICK;
            };
            bool uppercut = false;
            // The heavy starts at 70: two punches take 16 and the uppercut 15, leaving 39.
            Play(twoPunchesThen(Tap(Keys.Up), () => heavy.Health == 70 - 16 - 15).Concat(new[] { Do(() => uppercut = Texts().Contains("Uppercut")), chain }).ToArray());
            Assert.True(uppercut);

            // A forward press after two landed punches is the flying knee, a backward one the backhand.
            foreach (Keys key in new[] { Keys.Right, Keys.Left })
            {
                // Clearing enemies and facing right again gives each follow-up its own new Melee
                // target.
                F.OnGame(() => F.Running.GetWorld().KillAllEnemies());
                Play(InState(IDLE), Tap(Keys.Right, 6), InState(IDLE));
                target = Spawn("Melee", 110);
                Play(twoPunchesThen(Tap(key), InState(key == Keys.Right ? Player.PLAYER_STATE.ATTACK_TIGERKNEE : Player.PLAYER_STATE.ATTACK_BACKHAND)));
            }
        }

        [Fact]
        public void SFiresNotesThatHitAndDamageTheEnemyForTheirCost()
        {
            Fresh();
            Enemy enemy = Spawn("Melee", 250);
            F.OnGame(() => P.SetPowerLevel(GameUnit.GameUnitPower.SpecialEnergy, 51));
            Play(Tap(Keys.S), InState(Player.PLAYER_STATE.ATTACK_TREBLE_FIRE), () => Objects.OfType<Projectile>().Any(), () => enemy.Health < 30);
            // Each note takes 8, so the damage is a multiple of 8 however many notes hit.
            Assert.Equal(0, (30 - F.OnGame(() => enemy.Health)) % 8);
            // 51 less the cost of 4, plus at most one regeneration tick of 2.
            Assert.InRange(Power(GameUnit.GameUnitPower.SpecialEnergy), 47, 49);
        }

        [Fact]
        public void HoldingLeftShiftBlocksFrontalHitsAndDrainsSpecialEnergyUntilReleased()
        {
            // Fresh(false) leaves the player visible, so the enemy attacks.
            Fresh(false);
            Spawn("Melee", 100);
            F.OnGame(() => P.SetPowerLevel(GameUnit.GameUnitPower.SpecialEnergy, 100));
            int health = F.OnGame(() => P.Health);
            // With LeftShift held the player blocks, then takes a block hit once the enemy
            // strikes.
            Play(Do(() => KeysDown.Add(Keys.LeftShift)), InState(BLOCK), InState((int)GameObject.GameObjectState.STATE_BLOCK_HIT));
            Assert.Equal(health, F.OnGame(() => P.Health));
            Assert.Contains("Blocked", F.OnGame(Texts));
            // Holding the block drains special energy.
            Assert.True(Power(GameUnit.GameUnitPower.SpecialEnergy) < 100);
            // The block hit returns to block, and releasing the key returns to idle.
            Play(InState(BLOCK), Do(() => KeysDown.Remove(Keys.LeftShift)), InState(IDLE));
        }

        [Fact]
        public void ABlockKeyHeldThroughDeathStillBlocksInTheNextRun()
        {
            Fresh(false);
            F.OnGame(() => P.SetPowerLevel(GameUnit.GameUnitPower.SpecialEnergy, 100));
            // Death while blocking ends in game over, and the key is released only after that.
            Play(Do(() => KeysDown.Add(Keys.LeftShift)), InState(BLOCK), Do(() => P.DoDamage(9999)),
                () => F.Game.CurGameState is GameOverState, Do(() => KeysDown.Remove(Keys.LeftShift)));
            Fresh();
            F.OnGame(() => P.SetPowerLevel(GameUnit.GameUnitPower.SpecialEnergy, 100));
            // The new run has to enter block again on the same key.
            Play(Do(() => KeysDown.Add(Keys.LeftShift)), InState(BLOCK), Do(() => KeysDown.Remove(Keys.LeftShift)));
        }

        [Fact]
        public void BlockStopsHitsFromTheFrontOnlyAndArmorReducesTheRest()
        {
            Fresh(false);
            F.OnGame(() =>
            {
                // forceStateChange sets block directly, without input.
                P.State.forceStateChange(BLOCK);
                P.SetPowerLevel(GameUnit.GameUnitPower.Armor, 4);
                int health = P.Health;
                // Fresh left the player facing right, so a hit travelling left, (-1, 0), meets the
                // front: it does no damage and queues a block hit.
                Assert.Equal(0, P.DoDamage(10, new Vector2(-1, 0)));
                Assert.Equal((int)GameObject.GameObjectState.STATE_BLOCK_HIT, P.State.NextState);
                P.State.forceStateChange(BLOCK);
                // A hit with the blocker's own facing (or none) comes from behind: armor only.
                Assert.Equal(6, P.DoDamage(10, new Vector2(1, 0)));
                // Armor 4 takes the 10 down to 6, and health falls by exactly that.
                Assert.Equal(health - 6, P.Health);
            });
        }

        [Fact]
        public void TheLearnAbilityScreenOffersItsTwoChoicesOnAAndS()
        {
            Fresh();
            // Page 2 offers Mugging on A and GlancingArmor on S.
            Play(Do(() => F.Running.ShowLearnAbilityScreen(2)), Tap(Keys.S));
            Assert.True(F.OnGame(() => P.Abilities["GlancingArmor"].IsLearned() && !P.Abilities["Mugging"].IsLearned()));
            // The pick is the screen's own: S fired no notes behind it.
            Assert.Equal(IDLE, F.OnGame(() => P.State.State));
            // Page 0 offers Shockwave on A and SonicBlast on S; the wait lets the first screen
            // close before the next opens.
            Play(() => !F.Running.IsLearnAbilityScreenVisible(), Do(() => F.Running.ShowLearnAbilityScreen(0)), Tap(Keys.A));
            Assert.True(F.OnGame(() => P.Abilities["Shockwave"].IsLearned() && !P.Abilities["SonicBlast"].IsLearned()));
        }

        /// <summary>
        /// Each row gives the learn-screen page, the key that picks, the ability's own key, the
        /// frames to hold it (1 is a tap, 100 or 130 a charge) and the ability's name.
        /// </summary>
        [Theory]
        [InlineData(0, Keys.A, Keys.D, 1, "Shockwave")]
        [InlineData(0, Keys.S, Keys.D, 1, "SonicBlast")]
        [InlineData(1, Keys.A, Keys.Z, 130, "GroundDrill")]
        [InlineData(1, Keys.S, Keys.Z, 130, "MusicManNoteBomb")]
        [InlineData(2, Keys.A, Keys.X, 100, "Mugging")]
        [InlineData(2, Keys.S, Keys.X, 130, "GlancingArmor")]
        public void ALearnedAbilityWorksOnItsKey(int page, Keys pick, Keys key, int frames, string ability)
        {
            Fresh();
            Play(Do(() => F.Running.ShowLearnAbilityScreen(page)), Tap(pick), () => !F.Running.IsLearnAbilityScreenVisible());
            // The note bomb's target stands farther out, at 250; the others stand at 160.
            Enemy enemy = Spawn("Melee", ability == "MusicManNoteBomb" ? 250 : 160);
            F.OnGame(() => P.SetPowerLevel(GameUnit.GameUnitPower.SpecialEnergy, 100));
            // Waits for the ability to start and then to finish.
            Play(Tap(key, frames), () => P.State.State != IDLE, InState(IDLE));
            if (ability == "GlancingArmor")
                Assert.Contains("GlancingArmorEffect", F.OnGame(Effects));
            else
                Play(() => enemy.Health < 30);
            int cost = F.OnGame(() => P.Abilities[ability].Cost.SpecialEnergy);
            // Charged abilities pay once, not again for every frame held at full charge.
            Assert.InRange(Power(GameUnit.GameUnitPower.SpecialEnergy), 100 - cost, 100 - cost + 8);
        }

        [Fact]
        public void ShockwaveHitsOnlyTheTargetsInRangeThatCanBeHitAndPushesEachAwayFromItsOwnFacing()
        {
            Fresh();
            Enemy left = Spawn("Melee", -150), right = Spawn("Melee", 150), far = Spawn("Melee", 450), shield = Spawn("ShieldDude", 200);
            F.OnGame(() =>
            {
                World world = F.Running.GetWorld();
                // The player is at x 800. Left at 650 and right at 950 each face the player, far
                // at 1250 is out of range, and the shield unit at 1000 faces the player.
                P.Position = new Vector2(800, 500);
                foreach (var (enemy, x, facing) in new[] { (left, 650, 1), (right, 950, -1), (far, 1250, -1), (shield, 1000, -1) })
                {
                    enemy.Position = new Vector2(x, 500);
                    enemy.Direction = new Vector2(facing, 0);
                }
                P.LearnAbility("Shockwave");
                P.SetPowerLevel(GameUnit.GameUnitPower.SpecialEnergy, 100);
                // The shield dude faces the player, so it is immune; the far one is out of range.
                Assert.True(P.Abilities["Shockwave"].Use(At(0), P, new List<GameObject> { left, right, far, shield }, world));
                // Each Melee that is hit falls from 30 to 10.
                Assert.Equal((10, 10, 30), (left.Health, right.Health, far.Health));
                Assert.Equal(shield.MaxHealth, shield.Health);
                // Each unit hit moves 100 against its own facing: left, facing right, goes to 550,
                // and right, facing left, goes to 1050; the shield unit stays at 1000.
                Assert.Equal((550f, 1050f, 1000f), (left.Position.X, right.Position.X, shield.Position.X));

                // A knockback spread over time does the same, a share each frame.
                Effect push = Effect.CreateEffect(new Effect.EffectConfig("KnockbackEffect"), world);
                push.SetTargets(new List<GameObject> { left, right });
                // One update of 0.5 s moves each unit 50 more: 550 to 500 and 1050 to 1100.
                push.Update(new GameTime(At(1).TotalGameTime, TimeSpan.FromSeconds(0.5)));
                Assert.Equal((500f, 1100f), (left.Position.X, right.Position.X));
            });
        }

        [Fact]
        public void AStunReleasesOnlyTheUnitsItStunned()
        {
            Fresh();
            Enemy source = Spawn("Melee", 150), target = Spawn("Melee", 250);
            F.OnGame(() =>
            {
                // An area stun takes in its own source, which it never stuns.
                var config = new Effect.EffectConfig("StunEffect");
                config.Properties["StunDuration"] = "1.5";
                Effect stun = Effect.CreateEffect(config, F.Running.GetWorld());
                stun.SetSource(source);
                stun.SetTargets(new List<GameObject> { source, target });
                // A running source shows that it kept its own state.
                int moving = (int)GameObject.GameObjectState.STATE_RUN;
                source.State.forceStateChange(moving);
                stun.ApplyEffect();
                Assert.Equal((moving, (int)GameUnit.UNIT_STATE.STUNNED), (source.State.State, target.State.State));
                stun.Update(At(0));
                // Updates at 0 and then at 2 s pass the 1.5 s stun, so the target is released to
                // idle while the source keeps its run pending.
                stun.Update(At(2));
                Assert.Equal((moving, IDLE), (source.State.NextState, target.State.NextState));
            });
        }

        [Fact]
        public void AChargedAbilityGetsItsChargeWhateverTheLocale()
        {
            Fresh();
            F.OnGame(() =>
            {
                CultureInfo culture = CultureInfo.CurrentCulture;
                CultureInfo.CurrentCulture = new CultureInfo("de-DE"); // a decimal comma
                try
                {
                    P.LearnAbility("GlancingArmor");
                    // 50.5 is a fractional charge, which a decimal-comma culture writes
                    // differently.
                    P.Abilities["GlancingArmor"].SetChargeAmount(50.5f);
                    Assert.True(P.Abilities["GlancingArmor"].Use(At(0), P, P, F.Running.GetWorld(), false));
                    // Absorb runs from 10 at no charge to 100 at full, so this charge lands on 55.
                    Effect armor = ((List<Effect>)typeof(GameObject).GetField("mCurEffects", Hidden).GetValue(P)).Single(e => e is GlancingArmorEffect);
                    Assert.Equal(10 + 45, typeof(GlancingArmorEffect).GetField("mDamageAbsorbAmount", Hidden).GetValue(armor)); // 10 to 100 by charge
                }
                finally
                {
                    // Restored so later tests run under the culture they started with.
                    CultureInfo.CurrentCulture = culture;
                }
            });
        }

        [Fact]
        public void ProjectilesKeepTheirPlaceFlyWithoutAnOwnerMirrorInColumnsAndEndAtTheirMaxDistance()
        {
            Fresh();
            Projectile blast = F.OnGame(() =>
            {
                World world = F.Running.GetWorld();
                // A drill's box hangs above its position, and the position comes back from the box.
                var drill = new Projectile(F.Game, world, new Vector2(600, 500), new Vector2(1, 0), P, Projectile.ProjectileConfigs["MusicManGroundDrill"]);
                drill.SetPositionFromBoundingBox();
                Assert.Equal(new Vector2(600, 500), drill.Position);
                // A shot with no owner flies level, to the right by default.
                var loose = new Projectile(F.Game, world, new Vector2(600, 500), new Vector2(0, 1), null, Projectile.ProjectileConfigs["MusicManRanged"]);
                Assert.Equal(new Vector2(1, 0), loose.Direction);

                // Two mirrored shots: a column of two to the front and the same column to the back.
                var config = new Effect.EffectConfig("RangedAttackEffect");
                config.Properties["Projectile"] = "MusicManRanged";
                config.Properties["ProjectileCount"] = "2";
                config.Properties["MirrorProjectile"] = "true";
                Effect shots = Effect.CreateEffect(config, world);
                shots.SetSource(P);
                shots.ApplyEffect();
                List<Projectile> fired = Objects.OfType<Projectile>().ToList();
                // Directions alternate front and back, so each front shot has a mirrored twin.
                Assert.Equal(new[] { 1f, -1f, 1f, -1f }, fired.Select(p => p.Direction.X));
                // With the player at y 500 the column's top is 390, and the second row is 20 below
                // it, at 410.
                float top = P.Position.Y - 90 - 20;
                Assert.Equal(new[] { top, top, top + 20, top + 20 }, fired.Select(p => p.Position.Y));
                // Removed so these shots have no part in the blast check.
                Objects.RemoveAll(o => o is Projectile);

                // A blast that hits without dying still ends at its maximum distance.
                var far = new ProjectileConfig(Projectile.ProjectileConfigs["MusicManSonicBlast"]);
                // Without Duration the blast can only end by distance: 100 from where it starts,
                // 100 right of and 90 above the player.
                far.Properties.Remove("Duration");
                far.Properties["MaxDistance"] = "100";
                var b = new Projectile(F.Game, world, P.Position + new Vector2(100, -90), new Vector2(1, 0), P, far);
                world.AddGameObject(b);
                return b;
            });
            // The step passes once the blast is dead; otherwise the per-step limit fails it.
            Play(() => blast.IsDead());
        }

        [Fact]
        public void WalkingOverADeathEnergyOrbOrAPowerupPicksItUpUpToNineOfAKind()
        {
            Fresh();
            F.OnGame(() =>
            {
                Ability heal = Ability.CreateAbility("Heal", F.Running.GetWorld());
                // Eight stored heals, so one more pickup makes nine, the limit.
                for (int i = 0; i < 8; i++)
                    Assert.True(P.AddPowerup(heal));
                foreach (string id in new[] { "DeathEnergyGainPowerup", "Heal" })
                    F.Running.GetWorld().AddGameObject(new PowerupItem(P.Position + new Vector2(60, 0), F.Game, F.Running.GetWorld(), id));
            });
            int energy = Power(GameUnit.GameUnitPower.DeathEnergy), score = F.OnGame(() => P.Score);
            int amount = F.OnGame(() => int.Parse(Ability.AbilityConfigs["DeathEnergyGainPowerup"].AbilityEffects[0].Properties["Amount"]));
            // Walking left for 20 frames and then right for 40 passes over both items.
            Play(Tap(Keys.Left, 20), Tap(Keys.Right, 40), () => P.GetPowerLevel(GameUnit.GameUnitPower.DeathEnergy) > energy);
            // The gain is the orb's amount scaled by the combo-point multiplier, and scores 4 a point.
            int gain = Power(GameUnit.GameUnitPower.DeathEnergy) - energy;
            // The combo multiplier scales the orb's amount by at most 2 here.
            Assert.InRange(gain, amount, amount * 2);
            Assert.Equal(score + 4 * gain, F.OnGame(() => P.Score));
            // The 8 stored plus the one picked up.
            Assert.Equal(9, F.OnGame(() => P.PowerupQueue.Single().NumCharges));
            F.OnGame(() => F.Running.GetWorld().AddGameObject(new PowerupItem(P.Position, F.Game, F.Running.GetWorld(), "Heal")));
            // A tenth heal is refused with a status message, and the count stays at nine.
            Play(() => Messages().Contains("You cannot carry any more of this powerup."));
            Assert.Equal(9, F.OnGame(() => P.PowerupQueue.Single().NumCharges));
        }

        [Fact]
        public void NumPadKeysUseTheStoredPowerupsInSlotsZeroToThree()
        {
            Fresh(false);
            Enemy enemy = Spawn("Melee", 600);
            int health = F.OnGame(() =>
            {
                // Two of each, filling slots 0 to 3 in this order.
                foreach (string id in new[] { "Heal", "MoveSpeedPowerup", "InvincibilityPowerup", "ClearScreenPowerup" })
                {
                    P.AddPowerup(Ability.CreateAbility(id, F.Running.GetWorld()));
                    P.AddPowerup(Ability.CreateAbility(id, F.Running.GetWorld()));
                }
                // The 40 damage leaves room for the heal to show.
                P.DoDamage(40);
                return P.Health;
            });
            // NumPad4 uses slot 0 (a heal of at least 30), NumPad8 slot 1 (speed), NumPad6 slot 2
            // (invincibility) and NumPad2 slot 3 (clearing the screen, which kills the enemy at
            // 600).
            Play(Tap(Keys.NumPad4), () => P.Health >= health + 30, Tap(Keys.NumPad8), Tap(Keys.NumPad6), () => P.Invulnerable,
                Tap(Keys.NumPad2), () => enemy.IsDead);
            Assert.Contains("MoveSpeedModifierEffect", F.OnGame(Effects));
            // Each slot used once keeps one of its two charges.
            Assert.Equal(new[] { 1, 1, 1, 1 }, F.OnGame(() => P.PowerupQueue.Select(a => a.NumCharges).ToArray()));
        }

        [Fact]
        public void AHitWithoutAGamepadFlinchesThePlayerAndStartsTheRumble()
        {
            Fresh(false);
            Spawn("Melee", 100);
            // The Melee hits a visible player; the flinch and the input manager's private
            // vibration flag have to hold in the same frame.
            Play(() => P.Health < 100, () => P.State.State == (int)GameObject.GameObjectState.STATE_FLINCH
                && (bool)typeof(InputManager).GetField("mControllerVibrating", Hidden).GetValue(F.Game.getInputManager()));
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
                // 45 less the cost of 30 leaves 15.
                Assert.Equal(15, P.GetPowerLevel(GameUnit.GameUnitPower.SpecialEnergy));
                P.SetPowerLevel(GameUnit.GameUnitPower.SpecialEnergy, 100);
                // A 3 s cooldown from the use at 0: not ready at 2.9, ready at 3.1.
                Assert.False(shockwave.CanUse(At(2.9), P, new List<GameObject>()));
                Assert.True(shockwave.CanUse(At(3.1), P, new List<GameObject>()));
                P.SetPowerLevel(GameUnit.GameUnitPower.SpecialEnergy, 29);
                // 29 is one short of the 30 cost.
                Assert.False(shockwave.CanUse(At(3.1), P, new List<GameObject>()));
                // Gains: special energy stops at its maximum; death energy also scores 4 a point.
                P.AdjustPowerLevel(GameUnit.GameUnitPower.SpecialEnergy, 500);
                Assert.Equal(100, P.GetPowerLevel(GameUnit.GameUnitPower.SpecialEnergy));
                int score = P.Score;
                P.AdjustPowerLevel(GameUnit.GameUnitPower.DeathEnergy, 10);
                // 10 death energy adds 40 to the score.
                Assert.Equal(score + 40, P.Score);
            });
        }
    }
}
