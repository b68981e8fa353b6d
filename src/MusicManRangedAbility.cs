/*
 * Defines the MusicManRanged ability purely from its AbilityConfigs entry, adding nothing else.
 */
using Microsoft.Xna.Framework;

namespace Life_After_Death_Windows_Client
{
    class MusicManRangedAbility : Ability
    {
        public MusicManRangedAbility()
            : base("MusicManRanged", AbilityConfigs["MusicManRanged"], null)
        {
        }
    }
}
