/*
 * Two enemy abilities that load the MusicManMelee config with a null world and then replace its
 * type and range. The ranged one covers 80 to 300 units and the melee one 0 to 80, with both ends
 * included, so a target at 80 falls in both.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpriteSheetRuntime;

namespace Life_After_Death_Windows_Client
{
    class RangedEnemyAttackAbility : Ability
    {
        public RangedEnemyAttackAbility()
            : base("MusicManMelee", Ability.AbilityConfigs["MusicManMelee"], null)
        {
            mAbilityType = AbilityTypes.RangedAttack;
            mMinRange = 80f;
            mMaxRange = 300f;
        }
    }

    class MeleeEnemyAttackAbility : Ability
    {
        public MeleeEnemyAttackAbility()
            : base("MusicManMelee", Ability.AbilityConfigs["MusicManMelee"], null)
        {
            mAbilityType = AbilityTypes.MeleeAttack;
            mMinRange = 0f;
            mMaxRange = 80f;
        }
    }
}
