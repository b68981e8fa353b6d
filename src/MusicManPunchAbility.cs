/*
 * Defines a melee punch ability built from the shared "MusicManMelee" ability config, set to be
 * usable against targets between 0 and 80 units away.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Life_After_Death_Windows_Client
{
    class MusicManPunchAbility : Ability
    {
        public MusicManPunchAbility()
            : base("MusicManMelee", Ability.AbilityConfigs["MusicManMelee"], null)
        {
            mAbilityType = AbilityTypes.MeleeAttack;
            mMinRange = 0f;
            mMaxRange = 80f;
        }
    }
}
