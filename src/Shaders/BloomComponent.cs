using Microsoft.Xna.Framework;

namespace Shaders
{
    /// <summary>
    /// Bloom post effect slot of the game; it adds nothing to the shared scene pass.
    /// </summary>
    public class BloomComponent : PostProcessShader
    {
        public BloomComponent(Game game) : base(game) { }
    }
}
