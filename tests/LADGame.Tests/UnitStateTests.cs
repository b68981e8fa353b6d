/*
 * Checks the integer state machine shared by game units and the per-classification counting of AI
 * tickets, using Melee enemies in the running world. The constructor starts a run before each
 * test, and every test body runs inside the fixture's OnGame. Units are moved by hand through Run,
 * and states are moved through forceStateChange, changeState, Die and update.
 */
using System;
using Microsoft.Xna.Framework;
using Xunit;

namespace Life_After_Death_Windows_Client.Tests
{
    /// <summary>
    /// The one int state machine all units share, and the AI tickets handed out per classification.
    /// </summary>
    [Collection("Game")]
    public class UnitStateTests
    {
        readonly GameFixture mFixture;
        /// <summary>
        /// A fixed clock at 100 seconds with a 1/60 second step, so every Run or Use call sees the
        /// same time.
        /// </summary>
        static readonly GameTime Frame = new GameTime(TimeSpan.FromSeconds(100), TimeSpan.FromSeconds(1 / 60.0));

        public UnitStateTests(GameFixture fixture)
        {
            mFixture = fixture;
            mFixture.StartRun();
        }

        Enemy NewMelee()
        {
            World world = mFixture.Running.GetWorld();
            // Every test enemy is a Melee created at (640, 500) and tied to the world's wave
            // controller.
            return Enemy.CreateEnemy(mFixture.Game, world, new Vector2(640, 500), Enemy.EnemyConfigs["Melee"], world.WaveController);
        }

        [Fact]
        public void OnlyTheMovingStateMovesAUnitAndAStunnedOneStays()
        {
            mFixture.OnGame(() =>
            {
                Enemy moving = NewMelee(), stunned = NewMelee();
                moving.State.forceStateChange((int)GameUnit.UNIT_STATE.MOVING);
                stunned.State.forceStateChange((int)GameUnit.UNIT_STATE.STUNNED);
                // Both units get the same x velocity of 5 and one frame, so only their state
                // differs.
                foreach (Enemy e in new[] { moving, stunned })
                {
                    e.SetXVelocity(5);
                    e.Run(Frame);
                }
                // The moving unit must pass 640, while the stunned one must stay exactly at 640
                // and report itself stunned.
                Assert.True(moving.Position.X > 640);
                Assert.Equal(640, stunned.Position.X);
                Assert.True(stunned.IsStunned());
            });
        }

        [Fact]
        public void ADeadUnitIsInStateZero()
        {
            mFixture.OnGame(() =>
            {
                Enemy enemy = NewMelee();
                // The first step does nothing, so update runs once on the live unit and once after
                // Die. Each sleep puts a little wall-clock time before its update.
                foreach (Action step in new Action[] { () => { }, enemy.Die })
                {
                    step();
                    System.Threading.Thread.Sleep(2);
                    enemy.State.update();
                }
                Assert.Equal((int)GameUnit.UNIT_STATE.DEAD, enemy.State.State);
                Assert.True(enemy.IsDead);
            });
        }

        [Fact]
        public void DieWinsOverATimedStateChangeStillPending()
        {
            mFixture.OnGame(() =>
            {
                Enemy enemy = NewMelee();
                // The stun is queued for 60000.0, far beyond the test's length, so it is still
                // pending when Die and the single update run.
                enemy.State.changeState((int)GameUnit.UNIT_STATE.STUNNED, 60000.0);
                enemy.Die();
                enemy.State.update();
                Assert.True(enemy.IsDead);
            });
        }

        [Fact]
        public void ATicketStartedBeforeMidnightStillRunsItsTaskAfterIt()
        {
            mFixture.OnGame(() =>
            {
                int runs = 0;
                // The schedule holds a task whose first delegate counts runs and whose second
                // always returns false, with a zero TimeSpan.
                var ticket = new AITicket(new AISchedule(new AITask((t, ai) => runs++, (g, ai) => false), TimeSpan.Zero));
                Enemy enemy = NewMelee();
                Assert.True(ticket.Use(mFixture.Game, enemy, Frame));
                // Started is set through reflection, so the second Use sees a start on the
                // previous calendar day and must still run the task.
                typeof(AITicket).GetProperty("Started").SetValue(ticket, DateTime.Today.AddSeconds(-1)); // 23:59:59 yesterday
                Assert.True(ticket.Use(mFixture.Game, enemy, Frame));
                Assert.Equal(2, runs);
            });
        }

        [Fact]
        public void TicketsAreCountedByClassificationWhenIssuedAndReturned()
        {
            mFixture.OnGame(() =>
            {
                var controller = new AIController();
                Enemy enemy = NewMelee();
                // Maps a classification index from 0 to 4 to the controller's issued counter in
                // the order null, involuntary, evasive, offensive, defensive.
                Func<int, int> count = c => new[] { controller.NumberNullTicketsIssued, controller.NumberInvoluntaryTicketsIssued,
                    controller.NumberEvasiveTicketsIssued, controller.NumberOffensiveTicketsIssued, controller.NumberDefensiveTicketsIssued }[c];
                AITicket first = controller.RequestAction("Melee", new AITicket(), enemy, Frame);
                Assert.Equal(1, count(first.Classification));
                AITicket second = controller.RequestAction("Melee", first, enemy, Frame);
                // Passing first back in returns it. If second has the same classification, the
                // count stays 1; otherwise the first's classification drops to 0.
                Assert.Equal(first.Classification == second.Classification ? 1 : 0, count(first.Classification));
                Assert.Equal(1, count(second.Classification));
                // AIDie returns the enemy's ticket, so its classification's count falls back to 0.
                controller.AIDie(second, enemy);
                Assert.Equal(0, count(second.Classification));
            });
        }
    }
}
