using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Life_After_Death_Windows_Client.UI.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Life_After_Death_Windows_Client.Tests
{
    /// <summary>
    /// One real LADGame for the whole run (under Xvfb), running its own loop on its own thread as
    /// Program.Main runs it. Tests hand it actions that run between two frames, and wait on it.
    /// </summary>
    public class GameFixture : IDisposable
    {
        class Driver : GameComponent
        {
            public readonly ConcurrentQueue<Action> Actions = new ConcurrentQueue<Action>();
            public Driver(Game game) : base(game) { }
            public override void Update(GameTime gameTime)
            {
                Action action;
                while (Actions.TryDequeue(out action))
                    action();
            }
        }

        readonly Thread mThread;
        Driver mDriver;
        Exception mCrash;

        public LADGame Game { get; private set; }

        public GameFixture()
        {
            var ready = new ManualResetEventSlim();
            mThread = new Thread(() =>
            {
                try
                {
                    Game = new LADGame();
                    mDriver = new Driver(Game);
                    Game.Components.Add(mDriver);
                    ready.Set();
                    Game.Run();
                }
                catch (Exception e)
                {
                    mCrash = e;
                    ready.Set();
                }
            });
            mThread.Start();
            ready.Wait();
            // Loading ends with the main menu screen added (off the game thread).
            WaitUntil(() => Game.CurGameState is MainMenuState && Game.screenManager.Enabled
                && Game.screenManager.GetScreens().Any(s => s is MainMenuScreen), 120);
        }

        internal GameRunningState Running
        {
            get { return (GameRunningState)Game.GameStates[GameState.GAME_STATE_RUNNING]; }
        }

        /// <summary>Runs f on the game's thread between two frames and returns its result.</summary>
        public T OnGame<T>(Func<T> f)
        {
            var done = new TaskCompletionSource<T>();
            mDriver.Actions.Enqueue(() =>
            {
                try { done.SetResult(f()); }
                catch (Exception e) { done.SetException(e); }
            });
            while (!done.Task.Wait(100))
            {
                if (mCrash != null || !mThread.IsAlive)
                    throw new Exception("the game stopped", mCrash);
            }
            return done.Task.Result;
        }

        public void OnGame(Action action)
        {
            OnGame(() => { action(); return true; });
        }

        public void WaitUntil(Func<bool> done, double seconds = 30)
        {
            // A loaded machine runs the game slower than real time, so no wait is shorter than 10 s.
            seconds = Math.Max(seconds, 10);
            Stopwatch watch = Stopwatch.StartNew();
            while (!OnGame(done))
            {
                if (watch.Elapsed.TotalSeconds > seconds)
                    throw new TimeoutException("the game did not get there in " + seconds + " s");
                Thread.Sleep(20);
            }
        }

        public void WaitSeconds(double seconds)
        {
            Thread.Sleep(TimeSpan.FromSeconds(seconds));
            OnGame(() => true);
        }

        /// <summary>
        /// Starts a fresh run as Play Game does after the opening cutscene, and waits for the level.
        /// </summary>
        public void StartRun()
        {
            OnGame(() => Game.changeState(GameState.GAME_STATE_RUNNING));
            WaitUntil(() => !Running.IsLoadingLevel && Running.GetWorld().GetCurLevel() != null);
        }

        /// <summary>The screen on top of the screen manager's stack (read it on the game thread).</summary>
        public GameScreen Top
        {
            get { return Game.screenManager.GetScreens().LastOrDefault(); }
        }

        /// <summary>Waits until a T is the top screen and takes input, and returns it.</summary>
        public T WaitTop<T>() where T : GameScreen
        {
            WaitUntil(() => Top is T && Top.ScreenState == ScreenState.Active);
            return OnGame(() => (T)Top);
        }

        /// <summary>Presses each key on the game's display as a user does (xdotool).</summary>
        public void Press(params Keys[] keys)
        {
            foreach (Keys key in keys)
            {
                KeyDown(key);
                KeyUp(key);
            }
        }

        /// <summary>Holds key down until the game has read it down, however slow its frames.</summary>
        public void KeyDown(Keys key)
        {
            Xdotool("keydown " + (key == Keys.Enter ? "Return" : key.ToString()));
            WaitUntil(() => Game.getInputManager().IsKeyDown(key));
        }

        public void KeyUp(Keys key)
        {
            Xdotool("keyup " + (key == Keys.Enter ? "Return" : key.ToString()));
            WaitUntil(() => !Game.getInputManager().IsKeyDown(key));
        }

        static void Xdotool(string args)
        {
            using (Process p = Process.Start("xdotool", args))
                p.WaitForExit();
        }

        /// <summary>Clears the screens and shows the main menu, as changeState(0) does.</summary>
        public MainMenuScreen ToMainMenu()
        {
            OnGame(() =>
            {
                foreach (GameScreen s in Game.screenManager.GetScreens())
                    Game.screenManager.RemoveScreen(s);
                Game.changeState(GameState.GAME_STATE_MAINMENU);
            });
            return WaitTop<MainMenuScreen>();
        }

        /// <summary>Moves the main menu's selection to index with Up, as a user does.</summary>
        public void Select(MainMenuScreen menu, int index)
        {
            while (OnGame(() => menu.SelectedEntryIndex) != index)
                Press(Keys.Up);
        }

        /// <summary>Starts a fresh run from the keyboard: Play Game, then Esc past the cutscene.</summary>
        public void PlayGame()
        {
            Select(ToMainMenu(), 0);
            Press(Keys.Enter);
            WaitTop<CutsceneScreen>();
            Press(Keys.Escape);
            WaitUntil(() => Game.CurGameState == Running && !Running.IsLoadingLevel);
        }

        public void Dispose()
        {
            if (mThread.IsAlive)
            {
                mDriver.Actions.Enqueue(() => Game.Exit());
                mThread.Join(10000);
            }
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture> { }
}
