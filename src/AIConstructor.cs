using Microsoft.Xna.Framework;
using Game = Microsoft.Xna.Framework.Game;

namespace Life_After_Death_Windows_Client
{
    // Returns void, Takes (game time, enemy)
    public delegate void AIAction(GameTime gameTime, Enemy ai);
    // Returns bool, Takes (game engine, enemy)
    public delegate bool AICondition(Game game, Enemy ai);    
}
