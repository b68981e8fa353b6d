using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using SpriteSheetRuntime;

namespace Life_After_Death_Windows_Client
{
    /// <summary>
    /// MeleeAttackEffect inflicts damage on a target
    /// </summary>
    public class MeleeAttackEffect : Effect
    {
        // The amount of damage to inflict on a target
        private int mDamageAmount;

        // The amount of damage to inflict on a secondary target (AoE entity)
        private int mAoESecondaryDamageAmount;

        //Name of the sound effect to play when this attack hits its target
        private string mHitSFXName;

        //Number of hit sound effects that the attack can use
        private int mNumHitSFX;

        //Name of the quick sound effect to play when this attack hits its target
        private string mQuickHitSFXName;

        //Number of quick hit sound effects that the attack can use
        private int mNumQuickHitSFX;

        //Name of the ability that created this effect
        private string mSourceAbilityName;

        //Name of the sprite to display when an attack hits its target
        private string mHitSpriteName;

        //Number of hit sprite variations an ability can use
        private int mNumHitSprites;

        //Name of the quick sprite to display when an attack hits its target
        private string mQuickHitSpriteName;

        //Number of quick hit sprite variations an ability can use
        private int mNumQuickHitSprites;

        //Flag indicating whether or not to show combat text damage for this effect
        private bool mShowCombatText;

        /// <summary>
        /// Defaults are set before SetFromConfig so any key missing from the config keeps a defined
        /// value.
        /// </summary>
        public MeleeAttackEffect(EffectConfig config, World world) : base(config, world)
        {
            mDamageAmount = 0;
            mAoESecondaryDamageAmount = 0;
            mHitSFXName = "";
            mNumHitSFX = 0;
            mQuickHitSFXName = "";
            mNumQuickHitSFX = 0;
            mSourceAbilityName = "";
            mHitSpriteName = "";
            mNumHitSprites = 0;
            mQuickHitSpriteName = "";
            mNumQuickHitSprites = 0;
            mShowCombatText = true;
            SetFromConfig(config);
        }

        /// <summary>
        /// The damage argument is only a default; a "Damage" config property overrides it.
        /// </summary>
        public MeleeAttackEffect(EffectConfig config, World world, int damage) : base(config, world)
        {
            mDamageAmount = damage;
            mAoESecondaryDamageAmount = 0;
            mHitSFXName = "";
            mNumHitSFX = 0;
            mQuickHitSFXName = "";
            mNumQuickHitSFX = 0;
            mSourceAbilityName = "";
            mHitSpriteName = "";
            mNumHitSprites = 0;
            mQuickHitSpriteName = "";
            mNumHitSprites = 0;
            mShowCombatText = true;
            SetFromConfig(config);
        }

        /// <summary>
        /// Set the values of the effect based on the given config.
        /// </summary>
        /// <param name="config">Configuration to use.</param>
        public override void SetFromConfig(EffectConfig config)
        {
            base.SetFromConfig(config);

            if (config.Properties.ContainsKey("Damage"))
            {
                // Int32.Parse throws on a malformed config value, so bad effect data fails when
                // the effect is built.
                mDamageAmount = Int32.Parse(config.Properties["Damage"]);
            }
            if (config.Properties.ContainsKey("AoESecondaryDamage"))
            {
                mAoESecondaryDamageAmount = Int32.Parse(config.Properties["AoESecondaryDamage"]);
            }
            if (config.Properties.ContainsKey("HitSound"))
            {
                mHitSFXName = config.Properties["HitSound"];
            }
            if (config.Properties.ContainsKey("NumHitSounds"))
            {
                mNumHitSFX = int.Parse(config.Properties["NumHitSounds"]);
            }
            if (config.Properties.ContainsKey("QuickHitSound"))
            {
                mQuickHitSFXName = config.Properties["QuickHitSound"];
            }
            if (config.Properties.ContainsKey("NumQuickHitSounds"))
            {
                mNumQuickHitSFX = int.Parse(config.Properties["NumQuickHitSounds"]);
            }
            if (config.Properties.ContainsKey("HitSprite"))
            {
                mHitSpriteName = config.Properties["HitSprite"];
            }
            if (config.Properties.ContainsKey("NumHitSprites"))
            {
                mNumHitSprites = Int32.Parse(config.Properties["NumHitSprites"]);
            }
            if (config.Properties.ContainsKey("SourceAbility"))
            {
                mSourceAbilityName = config.Properties["SourceAbility"];
            }
            if (config.Properties.ContainsKey("QuickHitSprite"))
            {
                mQuickHitSpriteName = config.Properties["QuickHitSprite"];
            }
            if (config.Properties.ContainsKey("NumQuickHitSprites"))
            {
                mNumQuickHitSprites = Int32.Parse(config.Properties["NumQuickHitSprites"]);
            }
            if (config.Properties.ContainsKey("ShowCombatText"))
            {
                // Boolean.Parse accepts only "True" or "False" in any letter case.
                mShowCombatText = Boolean.Parse(config.Properties["ShowCombatText"]);
            }
        }

        /// <summary>
        /// Set the value of a property, if it exists for the effect otherwise do nothing
        /// </summary>
        /// <param name="name">The name, or handle, to the property.</param>
        /// <param name="value">The value of the property to set.</param>
        public override void SetProperty(string name, string value)
        {
            base.SetProperty(name, value);
            
            // Only Damage can be changed at runtime; every other key is read only through
            // SetFromConfig.
            if (name.Equals("Damage"))
            {
                mDamageAmount = Int32.Parse(value);
            }
        }

        // This will do the actual damage.
        public override void ApplyEffect()
        {
            // hitCount counts targets actually processed, so the first damaged target takes full
            // damage and later ones take the AoE secondary amount, when it is set.
            int hitCount = 0;
            int damage = 0;
            int dmgSourceValue = 0;
            foreach (GameObject target in mTargets)
            {
                // Every other target is cast to GameUnit below, so targets must be GameUnits or of
                // these two skipped kinds, or the cast throws.
                if (target is SafePointCrystal || target is AnimatedEffect)
                { /*Don't do damage to safepoints or effects*/}
                else if (target == mSource && mEffectConfig.Properties.ContainsKey("SourceImmuneAttack") && Boolean.Parse(mEffectConfig.Properties["SourceImmuneAttack"]))
                { /*Don't do damage to self if configured to ignore self*/ }
                else
                {
                    if (hitCount > 0 && mAoESecondaryDamageAmount > 0)
                    {
                        // Lower damage on subsequent AoE targets
                        damage = ((GameUnit)target).DoDamage(mAoESecondaryDamageAmount);
                        dmgSourceValue = mAoESecondaryDamageAmount;
                        PlayHitSound(false);
                    }
                    else
                    {
                        // A stored projectile direction wins over the source's facing for block
                        // checks, so a projectile is blocked by its flight direction rather than
                        // by where the shooter faces.
                        if (mProperties.ContainsKey("ProjectileDirectionX") && mProperties.ContainsKey("ProjectileDirectionY"))
                        {
                            Vector2 dir = new Vector2(0, 0);
                            dir.X = float.Parse(mProperties["ProjectileDirectionX"], System.Globalization.CultureInfo.InvariantCulture);
                            dir.Y = float.Parse(mProperties["ProjectileDirectionY"], System.Globalization.CultureInfo.InvariantCulture);
                            damage = ((GameUnit)target).DoDamage(mDamageAmount, dir);
                        }
                        else
                        {
                            damage = ((GameUnit)target).DoDamage(mDamageAmount, mSource != null ? mSource.Direction : new Vector2(0, 0));
                        }
                        dmgSourceValue = mDamageAmount;
                        
                        //Play sound effect for the attack
                        if (mSource is Player && ((Player)mSource).IsComboChain() && mSourceAbilityName.Length > 0
                            && ((GameUnit)mSource).Abilities[mSourceAbilityName].Config.Properties.ContainsKey("HasComboQuickAttack"))
                        {
                            PlayHitSound(true);
                        }
                        else
                        {
                            PlayHitSound(false);
                        }
                        
                        // Hit visuals appear for configured melee sprites, or whenever a GameUnit
                        // hits the player. They are placed at the target's centre X and the
                        // source's projectile spawn height.
                        if ((mSourceAbilityName.Length > 0 && mHitSpriteName.Length > 0 && mSource is GameUnit)
                        || (target is Player && mSource is GameUnit))
                        {
                            Vector2 srcPos = mSource.Position;
                            Vector2 targetPos = target.Position;
                            float yPos = ((GameUnit)mSource).GetProjectileSpawnPos().Y;
                            Vector2 bloodEffectPos = new Vector2(0, 0);
                            bloodEffectPos.X = target.GetBoundingBox().Center.X;
                            bloodEffectPos.Y = yPos;
                            Animation hitAnimation = null;
                            Vector2 effectDirection = srcPos - targetPos;
                            // When source and target share a position the vector is zero and
                            // normalizing gives NaN components.
                            effectDirection.Normalize();
                        
                            // Check if the target is the player
                            if (target is Player)
                            {
                                // Get cached copy of sprite sheet
                                SpriteSheet bloodSpriteSheet = target.GetSpriteSheet("HitBlood1");

                                // Create dynamic animation object (don't cache this).
                                hitAnimation = new Animation("HitBlood1", bloodSpriteSheet, LADGame.Game.SpriteBatch,
                                                         0, 5, 8, 0.33f, false, false, new Vector2(0.5f, 0.5f));
                            
                                //If the effect hits the player, make it spray blood from the player
                                effectDirection.X = mSource.Direction.X;
                            }
                            else
                            {
                                //Otherwise use the hit sprite info from the ability that created the effect
                                Ability sourceAbility = ((GameUnit)mSource).Abilities[mSourceAbilityName];
                                string hitSpriteVariant = "";
                                int numHitSpriteVariants = 0;
                                if (mSource is Player && ((Player)mSource).IsComboChain() && sourceAbility.Config.Properties.ContainsKey("HasComboQuickAttack"))
                                {
                                    //If the player is doing a combo chain, attempt to use a quick hit sprite instead
                                    hitSpriteVariant = mQuickHitSpriteName;
                                    numHitSpriteVariants = mNumQuickHitSprites;
                                }
                                else
                                {
                                    hitSpriteVariant = mHitSpriteName;
                                    numHitSpriteVariants = mNumHitSprites;
                                }
                                // Variants are suffixed 1..N, e.g. "Slash" with 3 variants becomes
                                // "Slash1", "Slash2" or "Slash3". With 0 variants the bare name is
                                // used.
                                if (numHitSpriteVariants >= 1)
                                {
                                    //Attack has multiple sprite variants that it can use. Choose one randomly.
                                    Random rand = new Random();
                                    int randVariant = rand.Next(1, numHitSpriteVariants + 1);
                                    hitSpriteVariant = hitSpriteVariant + randVariant;
                                }
                                // The sprite and animation entries for the chosen variant must
                                // exist in the ability config, or the lookup throws.
                                Dictionary<string, string> spriteData = sourceAbility.Config.Sprites[hitSpriteVariant];
                                Dictionary<string, string> animData = sourceAbility.Config.Animations[hitSpriteVariant];
                                string sheetName = spriteData["file"];
                            
                                // Get cached copy of sprite sheet
                                SpriteSheet hitSpriteSheet = LADGame.Game.Content.Load<SpriteSheet>(sheetName);

                                // Create dynamic animation object (don't cache this).
                                hitAnimation = new Animation(animData["name"], hitSpriteSheet, 
                                    LADGame.Game.SpriteBatch, int.Parse(animData["startFrame"]), int.Parse(animData["endFrame"]), float.Parse(animData["fps"], System.Globalization.CultureInfo.InvariantCulture), 
                                    float.Parse(spriteData["scale"], System.Globalization.CultureInfo.InvariantCulture), false, false, new Vector2(float.Parse(animData["originX"], System.Globalization.CultureInfo.InvariantCulture), float.Parse(animData["originY"], System.Globalization.CultureInfo.InvariantCulture)));
                            }

                            AnimatedEffect bloodEffect = new AnimatedEffect(LADGame.Game, this.mWorld, hitAnimation, bloodEffectPos, effectDirection);
                            mWorld.AddGameObject(bloodEffect);
                        }
                    }
                    // Damage text is shown only when damage landed, placed at the target's top
                    // with random X jitter of 20 either side.
                    if (!((GameUnit)target).Invulnerable)
                    {
                        Vector2 posRelativeToWorld = target.Position;
                        posRelativeToWorld.Y = target.GetBoundingBox().Y;
                        Random rand = LADGame.Game.RandomNumber;
                        posRelativeToWorld.X = rand.Next((int)(posRelativeToWorld.X - 20), (int)(posRelativeToWorld.X + 20));

                        if (damage > 0)
                        {
                            // The part absorbed by armor or effects is shown in brackets, e.g. 10
                            // raw and 6 dealt shows "-6(4)".
                            int blockedDamage = dmgSourceValue - damage;
                            if (mShowCombatText)
                            {
                                new SpriteTextEffect(LADGame.Game, mWorld, "-" + damage + (blockedDamage > 0 ? "(" + blockedDamage+ ")" : ""), posRelativeToWorld, new Vector2(0, -3), Color.White, 1f);
                            }
                        }
                    }
                    ++hitCount;
                }
            }
            // The effect applies once to all targets and then removes itself.
            Kill();
        } // End of ApplyEffect

        /// <summary>
        /// Plays a sound effect when the attack hits a target
        /// </summary>
        /// <param name="quickHit">attack is configured to have a quick hit attack and quick hit variants are used when set to true</param>
        private void PlayHitSound(bool quickHit)
        {
            String soundEffect = "";
            int numHitSounds = 0;
            if (quickHit)
            {
                soundEffect = mQuickHitSFXName;
                numHitSounds = mNumQuickHitSFX;
            }
            else
            {
                soundEffect = mHitSFXName;
                numHitSounds = mNumHitSFX;
            }
            if (soundEffect.Length > 0)
            {
                // Sounds use the suffix only when there are 2 or more variants, unlike hit
                // sprites, which add a suffix from 1. A count of 1 plays the bare name.
                if (numHitSounds > 1)
                {
                    //Attack has multiple sound effects that it can use. Chose one randomly.
                    Random rand = new Random();
                    int randSoundEffectIndex = rand.Next(1, numHitSounds + 1);
                    soundEffect += randSoundEffectIndex;
                }
                SoundManager.Controller.PlaySound(soundEffect);
            }
        }
    } // End of class MeleeAttackEffect
} // End of namespace Life_After_Death_Windows_Client
