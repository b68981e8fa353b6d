// Stand-in for XNA's GamerServices (the Xbox guide and sign-in service), which MonoGame lacks.
// Only the two members the game uses: the component it registers, and the guide's visibility,
// which is never shown on this platform.
namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }
    }

    public static class Guide
    {
        public static bool IsVisible
        {
            get { return false; }
        }
    }
}
