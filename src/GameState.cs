/*
 * Abstract base for game screens: each keeps the LADGame given at construction and must implement
 * Reset, Update and Draw.
 */
using Microsoft.Xna.Framework;

namespace Life_After_Death_Windows_Client {
	public abstract class GameState {
		public const int GAME_STATE_MAINMENU = 0;
		public const int GAME_STATE_RUNNING = 1;
		public const int GAME_STATE_GAMEOVER = 2;
		public const int GAME_STATE_WON = 3;
		
		protected LADGame mGame;
		
		public abstract void Reset();
		public abstract void Update(GameTime gameTime);
		public abstract void Draw();
		
		protected GameState (LADGame game) {
			this.mGame = game;
		}
		
		/// <summary>
		/// Does nothing unless a subclass overrides it to load its own content.
		/// </summary>
		public virtual void LoadContent() {}
	}
}
