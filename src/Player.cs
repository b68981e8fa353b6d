/*
 * Runs the player-controlled unit. It loads the character's animations and abilities and wires
 * keyboard and gamepad bindings into a ControlMap. A per-frame state machine then turns input into
 * movement, attacks, charged specials, blocking, flinching and death. Each Run call updates the
 * vengeful death timer, combo bookkeeping, pending powerups, and energy and health regeneration,
 * then lets the ControlMap fire the input handlers before calling the base Run. Input handlers
 * only set flags and request state changes; Think acts on the current state, plays its animation
 * and fires each ability on a chosen animation frame. Death energy, score and special energy all
 * pass through AdjustPowerLevel and the multipliers, and GetScore turns them into the end-of-level
 * tally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SpriteSheetRuntime;
using Life_After_Death_Windows_Client;

namespace Life_After_Death_Windows_Client
{
    /// A specialized game object that represents the player.
    public class Player : GameUnit
    {
        #region Constants
            /// The player's horizontal movement speed.
            public const int PLAYER_MOVE_SPEED_X = 7;

            /// The player's vertical movement speed.
            public const int PLAYER_MOVE_SPEED_Y = 5;

            /// The default score gained for each death energy gained.
            public const float PLAYER_DEATH_ENERGY_TO_SCORE = 4f;

            /// The vibration amount when the player takes damage.
            public const float PLAYER_HIT_VIBRATE_AMT = 0.5f;

            /// The amount of hit points restored per minute by default.
            public const float PLAYER_HP_REGEN_DEFAULT = 5.0f;

            /// The player's initial maximum health.
            public const int PLAYER_INITIAL_MAX_HEALTH = 100;
            
            /// The player's initial maximum special energy.
            public const int PLAYER_INITIAL_MAX_SPECIALENERGY = 100;

            public static readonly float COMBO_ATTACK_THRESHOLD = 3.0f;

            /// The amount of special energy restored per interval.
            public const int PLAYER_INITIAL_SPECIALENERGY_UPDATE_AMOUNT = 2;
            
            /// The amount of hit points restored per interval.
            public const int PLAYER_INITIAL_HP_UPDATE_AMOUNT = 2;

            /// The intial value the player score multiplier uses.
            public const float PLAYER_INITIAL_SCORE_MULTIPLIER = 1.0f;

            /// The initial value the player death energy multiplier uses.
            public const float PLAYER_INITIAL_DE_MULTIPLIER = 1.0f;

            /// The amount of time to wait before preforming a combo chain attack after pressing attack once.
            public const float COMBO_DELAY = 0.45f;
           
            /// The amount of time that must pass before an ability can be executed again.
            public const float GLOBAL_ABILITY_COOLDOWN = 0.0f;

            /// The amount of time (seconds) before combo points start to drain from inactivity.
            public static readonly float COMBO_POINT_GAIN_DELAY = 3.0f;

            /// The amount of time (seconds) between draining combo points from inactivity.
            public static readonly float COMBO_POINT_DRAIN_DELAY = 3.0f;

            /// <summary>
            /// Starting length of the vengeful death timer. The constructor sets RemainingDeathTime
            /// to this value, and a successful EndVengefulDeathMode puts it back to this value.
            /// </summary>
            public static readonly TimeSpan TIME_DEATHMODE_INITIAL = new TimeSpan(0, 0, 10);

            /// <summary>
            /// Upper bound for RemainingDeathTime. AddToDeathTimer clamps to it, and
            /// CalcDeathMeterPercentage divides by it, so a full 20 seconds reads as 100 percent on
            /// the death meter.
            /// </summary>
            public static readonly TimeSpan TIME_DEATHMODE_MAX = new TimeSpan(0, 0, 20);

            /// <summary>
            /// Shortest mugging dash in seconds, used when the mugging ability has no charge. The
            /// dash length rises linearly toward MAX_DASH_DURATION as the charge ratio grows.
            /// </summary>
            private static readonly float MIN_DASH_DURATION = 0.25f;

            /// <summary>
            /// Longest mugging dash in seconds, reached at a charge amount of 100. The
            /// interpolation is in the ATTACK_MUGGING_DASH case of Think.
            /// </summary>
            private static readonly float MAX_DASH_DURATION = 1.0f;

            /// <summary>
            /// Special energy removed each BLOCK_SE_DRAIN_UPDATE_INTERVAL while the player holds
            /// block. If less than this remains when a drain is due, the block ends and the player
            /// goes idle.
            /// </summary>
            public static readonly int BLOCK_SE_DRAIN_AMOUNT = 4;

            /// <summary>
            /// Seconds between block drains. With the 4-point drain, holding block costs 4 special
            /// energy per second.
            /// </summary>
            public static readonly float BLOCK_SE_DRAIN_UPDATE_INTERVAL = 1.0f;

            /// <summary>
            /// Seconds of inactivity allowed before UpdateComboChainState gives up. It is compared
            /// against mLastComboAttack to end a combo chain and against mLastAbilityUse to clear
            /// the two-entry ability history.
            /// </summary>
            private static double ABILITY_INACTIVE_DELAY = 0.5;

            /// The scale applied to the player's sprites.
            public const float PLAYER_SPRITE_SCALE = 1f;

            /// The maximum number of each powerup the player can have in their backup.
            public static int POWERUP_MAX_CHARGES = 9;
            #endregion

            #region Fields
            // The player's control handling.
            private InputManager mInputManager;
            /// <summary>
            /// Holds every key and button binding that the constructor and the learn and unlearn
            /// methods create. Run calls its HandleInput once per frame, but only while the safe
            /// point menu is hidden.
            /// </summary>
            private ControlMap mControlMap;

            // The player's in-game power values.
            private int mDeathEnergy, mSpecialEnergy, mMaxSpecialEnergy;

            // Values that are synced with the current animation and gameplay state.
            public bool mUnlimitedEnergy { get; private set; }

            // Values for the respective timers used to update the player power levels.
            private double mLastSpecialEnergyUpdate;
            /// <summary>
            /// Seconds between passive special energy gains in Run. The constructor fills it from
            /// PLAYER_INITIAL_SPECIALENERGY_UPDATE_AMOUNT, so it starts at 2 seconds.
            /// </summary>
            private float mSpecialEnergyUpdateInterval;
            /// <summary>
            /// Special energy added on each regeneration tick.
            /// AdjustPlayerStat("SpecialEnergyRegenAmount") raises it, and loading the sandfactory
            /// level resets it.
            /// </summary>
            private int mSpecialEnergyUpdateAmount;
            /// <summary>
            /// Game time, in seconds, of the last passive health gain. Run compares the current
            /// time against this value plus mHPUpdateInterval.
            /// </summary>
            private double mLastHPUpdate;
            /// <summary>
            /// Seconds between passive health gains in Run, starting at PLAYER_HP_REGEN_DEFAULT.
            /// With the default amount of 2, the player regains 2 hit points every 5 seconds while
            /// below maximum health.
            /// </summary>
            private float mHPUpdateInterval;
            /// <summary>
            /// Hit points added on each regeneration tick. AdjustPlayerStat("HPRegenAmount") raises
            /// it.
            /// </summary>
            private int mHPUpdateAmount;

            // The current level's objective-related values.
            private int mScore;
            /// <summary>
            /// Sum of the real damage returned by base.DoDamage. GetScore subtracts 1.5 times this
            /// total from a 2000-point survival score.
            /// </summary>
            private int mTotalDamageTaken;
            /// <summary>
            /// Counts successful special moves: uppercut hits, tiger knee, backhand, mugging dash,
            /// shockwave, sonic blast, note bomb and ground drill. GetScore awards 25 points for
            /// each one.
            /// </summary>
            private int mTotalCombosSpecials;

            // How much of special energy is restored to the player when hitting a target someone while blocking.
            private int mBlockToSpecialEnergy;

            // The amount of damage just taken.
            private int mLastDamageTaken;

            // Combo-points track how skilled the player is at performing moves.
            private int mComboPoints;
            /// <summary>
            /// Game times, in seconds, of the last combo point gain and the last drain.
            /// UpdateComboPoints uses both to decide when the next point drains away.
            /// </summary>
            private double mLastComboPointGain, mLastComboPointDrain;

            // The player can click rapidly on the basic attack to perform a chain attack, this is the
            // unit that will receive the follow-up attacks.
            private GameUnit mComboTarget;

            // This value is updated each time the player attacks a combo target, and determines when
            // it is no longer possible to perform follow-up attacks for combo-target.
            private double mLastComboAttack;

            // The number of follow-up attacks performed on the combo target.
            private int mComboAttacks;

            // Keeps track of the state that the player was in before being flinched so that
            // it is possible for the player to resume to the previous state.
            private int mPreFlinchState;

            // Used for dashes.
            private double mDashStartTime, mDashDuration;

            // Keep track of when the last combo task interval for block was charged.
            private double mLastBlockSEDrainUpdate;

            // The amount of death energy to modify by when the player performs certain actions.
            private float mScoreMultiplier, mDeathEnergyMultiplier;

            // Used for the vengeful death mode.
            private bool mVengefulDeath;

            // Used to keep track of how many times the player has died during a level.
            public System.Int16 mNumDeaths { get; protected set; }
            /// <summary>
            /// Time left in vengeful death mode. UpdateDeathTimer shrinks it on every Run,
            /// AddToDeathTimer grows it up to TIME_DEATHMODE_MAX, and CalcDeathMeterPercentage
            /// turns it into a percentage.
            /// </summary>
            protected TimeSpan RemainingDeathTime { get; set; }

            // The player's input state.
            public bool mInputLeft { get; private set; }
            /// <summary>
            /// Each movement flag is set by the pressed handler of its binding and cleared by the
            /// up handler. The STATE_RUN case of Think turns the flags into velocities, and
            /// HaltMovingState and LevelLoaded clear them all.
            /// </summary>
            public bool mInputRight { get; private set; }
            public bool mInputUp { get; private set; }
            public bool mInputDown { get; private set; }
            /// <summary>
            /// True while a chargeable ability button is held. The pressed handler of the
            /// four-argument AddAbilityBinding ignores further presses while it is set, and the
            /// release handler clears it.
            /// </summary>
            public bool mInputChargeSpecial { get; private set; }

            // Keeps track of the abilities that the player has used during attacks for building the combo count.
            // Index 0 = last used ability, 1 = second to last used ability.
            private double mLastAbilityUse;
            /// <summary>
            /// Set to the Punch ability each time Use accepts a punch in Think, whether or not the
            /// punch hit anything.
            /// </summary>
            private Ability mLastUsedAbility;
            /// <summary>
            /// Two-slot history of ability ids, with the newest in slot 0. When both slots read
            /// "Punch", the movement handlers unlock the uppercut, tiger knee and backhand
            /// follow-ups.
            /// </summary>
            private string[] mLastUsedAbilities;

            // Current Ability List
            private Dictionary<string, ControlMap.ControlMapEntry> mAbilityBindings;
            /// <summary>
            /// Kept so the STATE_BLOCK_HIT case can check whether the block key or button is still
            /// held, and return to blocking instead of going idle.
            /// </summary>
            private ControlMap.ControlMapEntry mBlockBinding;

            // The powerup queue the player is using to store powerups and use them in battle.
            private List<Ability> mPowerupQueue;

            // The index of the powerup to use
            private int mSelectedPowerup;

            // As powerup abilities are gained in the world, display them before adding.
            private List<Ability> mPendingPowerupQueue;

            // Sound features
            private  SoundEffectInstance mFootstepsSound;

            // Random number generator
            private Random mRand;

            /// <summary>
            /// True while vengeful death mode is on. It also enables the death timer in Run and
            /// raises the projectile spawn point to 40 above the position instead of 90.
            /// </summary>
            public bool VengefulDeathMode
            {
                get
                {
                    return mVengefulDeath;
                }
            }

            /// <summary>
            /// Counts the player as dead either in the dead state or at zero or less health. Input
            /// handlers therefore stop acting as soon as health runs out, even before the state
            /// machine reaches STATE_DEAD.
            /// </summary>
            public bool IsDead
            {
                get
                {
                    return this.State.State == (int)GameObjectState.STATE_DEAD || !(mCurHealth > 0);
                }
            }

            /// <summary>
            /// Returns the list itself rather than a copy, so a caller that changes it changes the
            /// player's powerup inventory.
            /// </summary>
            public List<Ability> PowerupQueue
            {
                get
                {
                    return mPowerupQueue;
                }
            }

            /// <summary>
            /// Guards the index on both sides: with an empty queue, a negative index, or an index
            /// at or past Count, the getter returns null instead of throwing.
            /// </summary>
            public Ability SelectedPowerup
            {
                get
                {
                    if (mSelectedPowerup < 0 || mPowerupQueue.Count <= mSelectedPowerup)
                    {
                        return null;
                    }
                    return mPowerupQueue[mSelectedPowerup];
                }
            }
            #endregion

        // Constructor

            /// Creates a new player at the last checkpoint (death, level, etc)
            public Player(LADGame game, InputManager inputMgr, World world)
                : base(game, world, Player.PLAYER_INITIAL_MAX_HEALTH)
            {
                // Origin shared by every animation created below, so all the player's animations
                // use the same anchor point.
                Vector2 origin = new Vector2(0.51f, 0.9f);
                SpriteSheet sheet = null;
                Animation animation = null;

                //load all possible animations
                sheet = game.Content.Load<SpriteSheet>("Sprites\\Player\\Music Man\\Idle\\MM_idle");
                // Each animation is stored under the same key in both mSpriteSheets and
                // mAnimations. Think and changeAnimationSequence look animations up by these keys,
                // so renaming a key means changing it in Think as well.
                this.mSpriteSheets.Add("Idle", sheet);
                animation = new Animation("Idle", sheet,
                    game.SpriteBatch, 0, 18, 20.0f, PLAYER_SPRITE_SCALE, true, false, origin);
                this.mAnimations.Add("Idle", animation);

                sheet = game.Content.Load<SpriteSheet>("Sprites\\Player\\Music Man\\Run\\MM_run");
                this.mSpriteSheets.Add("Run", sheet);
                animation = new Animation("Run", sheet,
                    game.SpriteBatch, 0, 22, 40.0f, PLAYER_SPRITE_SCALE, true, false, origin);
                this.mAnimations.Add("Run", animation);

                sheet = game.Content.Load<SpriteSheet>("Sprites\\Player\\Music Man\\Flinch\\MM_Flinch");
                this.mSpriteSheets.Add("Flinch", sheet);
                animation = new Animation("Flinch", sheet,
                    game.SpriteBatch, 0, 14, 25.0f, PLAYER_SPRITE_SCALE, false, false, origin);
                this.mAnimations.Add("Flinch", animation);

                sheet = game.Content.Load<SpriteSheet>("Sprites\\Player\\Music Man\\Attack\\MM_punchA");
                this.mSpriteSheets.Add("Punch", sheet);
                animation = new Animation("Punch", sheet,
                    game.SpriteBatch, 0, 11, 40.0f, 0.25f, false, false, origin);
                // Built with a scale of 0.25, but the overridden changeAnimationSequence sets
                // Scale to PLAYER_SPRITE_SCALE every time an animation becomes current.
                this.mAnimations.Add("Punch", animation);

                sheet = game.Content.Load<SpriteSheet>("Sprites\\Player\\Music Man\\Abilities\\Uppercut\\MM_uppercut");
                this.mSpriteSheets.Add("Uppercut", sheet);
                animation = new Animation("Uppercut", sheet,
                    game.SpriteBatch, 0, 12, 25.0f, PLAYER_SPRITE_SCALE, false, true, origin);
                this.mAnimations.Add("Uppercut", animation);

                sheet = game.Content.Load<SpriteSheet>("Sprites\\Player\\Music Man\\Attack\\MM_ranged");
                this.mSpriteSheets.Add("TrebleFire", sheet);
                animation = new Animation("TrebleFire", sheet,
                    game.SpriteBatch, 0, 14, 15.0f, PLAYER_SPRITE_SCALE, false, true, origin);
                this.mAnimations.Add("TrebleFire", animation);

                sheet = game.Content.Load<SpriteSheet>("Sprites\\Player\\Music Man\\Die\\MM_die");
                this.mSpriteSheets.Add("Die", sheet);
                animation = new Animation("Die", sheet,
                    game.SpriteBatch, 0, 40, 25.0f, PLAYER_SPRITE_SCALE, false, true, origin);
                this.mAnimations.Add("Die", animation);

                sheet = game.Content.Load<SpriteSheet>("Sprites\\Player\\Music Man\\Abilities\\Default Charge\\MM_charge_idle");
                this.mSpriteSheets.Add("AbilityCharge", sheet);
                animation = new Animation("AbilityCharge", sheet,
                    game.SpriteBatch, 0, 20, 35.0f, PLAYER_SPRITE_SCALE, true, false, origin);
                this.mAnimations.Add("AbilityCharge", animation);

                sheet = game.Content.Load<SpriteSheet>("Sprites\\Player\\Music Man\\Abilities\\Shockwave\\MM_shockwave");
                this.mSpriteSheets.Add("Shockwave", sheet);
                animation = new Animation("Shockwave", sheet,
                    game.SpriteBatch, 0, 24, 30.0f, PLAYER_SPRITE_SCALE, true, false, origin);
                this.mAnimations.Add("Shockwave", animation);

                sheet = game.Content.Load<SpriteSheet>("Sprites\\Player\\Music Man\\Abilities\\Note Bomb\\MM_notebomb");
                this.mSpriteSheets.Add("Notebomb", sheet);
                animation = new Animation("Notebomb", sheet,
                    game.SpriteBatch, 0, 24, 36.0f, PLAYER_SPRITE_SCALE, true, false, origin);
                this.mAnimations.Add("Notebomb", animation);

                sheet = game.Content.Load<SpriteSheet>("Sprites\\Player\\Music Man\\Abilities\\Sonic Blast\\MM_sonic_blast_cast");
                this.mSpriteSheets.Add("SonicBlast", sheet);
                animation = new Animation("SonicBlast", sheet,
                    game.SpriteBatch, 0, 14, 24.0f, PLAYER_SPRITE_SCALE, true, false, origin);
                this.mAnimations.Add("SonicBlast", animation);

                sheet = game.Content.Load<SpriteSheet>("Sprites\\Player\\Music Man\\Abilities\\Block\\MM_block");
                this.mSpriteSheets.Add("Block", sheet);
                animation = new Animation("Block", sheet,
                    game.SpriteBatch, 0, 17, 46.0f, PLAYER_SPRITE_SCALE, false, true, origin);
                this.mAnimations.Add("Block", animation);

                sheet = game.Content.Load<SpriteSheet>("Sprites\\Player\\Music Man\\Abilities\\Backhand\\MM_backhand");
                this.mSpriteSheets.Add("Backhand", sheet);
                animation = new Animation("Backhand", sheet,
                    game.SpriteBatch, 0, 16, 44.0f, PLAYER_SPRITE_SCALE, false, false, origin);
                this.mAnimations.Add("Backhand", animation);

                sheet = game.Content.Load<SpriteSheet>("Sprites\\Player\\Music Man\\Abilities\\Tiger Knee\\mm_tigerknee");
                this.mSpriteSheets.Add("TigerKnee", sheet);
                animation = new Animation("TigerKnee", sheet,
                    game.SpriteBatch, 0, 24, 48.0f, PLAYER_SPRITE_SCALE, false, false, origin);
                this.mAnimations.Add("TigerKnee", animation);

                sheet = game.Content.Load<SpriteSheet>("Sprites\\Player\\Music Man\\Abilities\\Mugging\\MM_mug_charge");
                this.mSpriteSheets.Add("MuggingCharge", sheet);
                animation = new Animation("MuggingCharge", sheet,
                    game.SpriteBatch, 0, 47, 48.0f, PLAYER_SPRITE_SCALE, true, false, origin);
                this.mAnimations.Add("MuggingCharge", animation);

                // Loads the mugging charge sheet a second time for a separate animation stored as
                // MuggingChargeComplete. It is built with 33 and 47 where MuggingCharge uses 0 and
                // 47.
                SpriteSheet mcsheet = game.Content.Load<SpriteSheet>("Sprites\\Player\\Music Man\\Abilities\\Mugging\\MM_mug_charge");
                this.mSpriteSheets.Add("MuggingChargeComplete", mcsheet);
                Animation mcanimation = new Animation("MuggingChargeComplete", mcsheet,
                    game.SpriteBatch, 33, 47, 18.0f, PLAYER_SPRITE_SCALE, true, false, origin);
                this.mAnimations.Add("MuggingChargeComplete", mcanimation);

                sheet = game.Content.Load<SpriteSheet>("Sprites\\Player\\Music Man\\Abilities\\Mugging\\mm_mug_sprint");
                this.mSpriteSheets.Add("MuggingDash", sheet);
                animation = new Animation("MuggingDash", sheet,
                    game.SpriteBatch, 0, 18, 48.0f, PLAYER_SPRITE_SCALE, true, false, origin);
                this.mAnimations.Add("MuggingDash", animation);

                sheet = game.Content.Load<SpriteSheet>("Sprites\\Player\\Music Man\\Abilities\\Flipkick\\MM_flipkick");
                this.mSpriteSheets.Add("Flipkick", sheet);
                animation = new Animation("Flipkick", sheet,
                    game.SpriteBatch, 0, 14, 28.0f, PLAYER_SPRITE_SCALE, false, false, origin);
                this.mAnimations.Add("Flipkick", animation);

                sheet = game.Content.Load<SpriteSheet>("Sprites\\Player\\Music Man\\Abilities\\Glancing Armor\\MM_glancing_armor_charge");
                this.mSpriteSheets.Add("GlancingArmorCharge", sheet);
                animation = new Animation("GlancingArmorCharge", sheet,
                    game.SpriteBatch, 0, 47, 16.0f, PLAYER_SPRITE_SCALE, false, true, origin);
                this.mAnimations.Add("GlancingArmorCharge", animation);

                sheet = game.Content.Load<SpriteSheet>("Sprites\\Player\\Music Man\\Abilities\\Ground Drill\\MM_drill_charge");
                this.mSpriteSheets.Add("GroundDrillCharge", sheet);
                animation = new Animation("GroundDrillCharge", sheet,
                    game.SpriteBatch, 0, 37, 18.0f, PLAYER_SPRITE_SCALE, false, true, origin);
                this.mAnimations.Add("GroundDrillCharge", animation);

                sheet = game.Content.Load<SpriteSheet>("Sprites\\Player\\Music Man\\Abilities\\Ground Drill\\MM_drill_strike");
                this.mSpriteSheets.Add("GroundDrillStrike", sheet);
                animation = new Animation("GroundDrillStrike", sheet,
                    game.SpriteBatch, 0, 7, 12.0f, PLAYER_SPRITE_SCALE, false, true, origin);
                this.mAnimations.Add("GroundDrillStrike", animation);

                sheet = game.Content.Load<SpriteSheet>("Sprites\\Player\\Music Man\\Abilities\\Ground Drill\\MM_drill_disengage");
                this.mSpriteSheets.Add("GroundDrillDisengage", sheet);
                animation = new Animation("GroundDrillDisengage", sheet,
                    game.SpriteBatch, 0, 29, 30.0f, PLAYER_SPRITE_SCALE, false, true, origin);
                this.mAnimations.Add("GroundDrillDisengage", animation);

                sheet = game.Content.Load<SpriteSheet>("Sprites\\Player\\Music Man\\Abilities\\Block\\MM_blockhit");
                this.mSpriteSheets.Add("BlockHit", sheet);
                animation = new Animation("BlockHit", sheet,
                    game.SpriteBatch, 0, 6, 14.0f, PLAYER_SPRITE_SCALE, false, false, origin);
                this.mAnimations.Add("BlockHit", animation);

                // Only a sprite sheet is registered for the blood hit; no Animation is created for
                // it here.
                sheet = game.Content.Load<SpriteSheet>("Sprites\\Player\\Music Man\\Hit\\blood_1");
                this.mSpriteSheets.Add("HitBlood1", sheet);

                // The idle animation has to be current before the constructor reaches
                // mCurAnimation.Start further down.
                mCurAnimation = this.mAnimations["Idle"];

                // The control map and the learned-ability binding table must exist before the
                // Integrate helpers and AddAbilityBinding add entries to them.
                this.mControlMap = new ControlMap();
                this.mAbilityBindings = new Dictionary<string, ControlMap.ControlMapEntry>();

                // Bindings
                ControlMap.ControlMapEntry binding = new ControlMap.ControlMapEntry(
                    "MoveLeft", Buttons.LeftThumbstickLeft, Keys.Left);
                // Each movement binding gets pressed, down and up handlers from the Integrate
                // helper, which also adds the binding to mControlMap.
                IntegrateMoveXControlHandler(binding);

                binding = new ControlMap.ControlMapEntry("MoveRight", Buttons.LeftThumbstickRight, Keys.Right);
                IntegrateMoveXControlHandler(binding);

                binding = new ControlMap.ControlMapEntry("MoveUp", Buttons.LeftThumbstickUp, Keys.Up);
                IntegrateMoveYControlHandler(binding);

                binding = new ControlMap.ControlMapEntry("MoveDown", Buttons.LeftThumbstickDown, Keys.Down);
                IntegrateMoveYControlHandler(binding);

                // The four d-pad bindings share PowerupUseHandler. It tells them apart by binding
                // id and maps left, up, right and down to powerup slots 0 to 3.
                binding = new ControlMap.ControlMapEntry("PowerupUseLeft", Buttons.DPadLeft, Keys.NumPad4);
                binding.AddHandler(ControlMap.ControlMapEntry.HandlerType.Pressed,
                    new ControlMap.ControlMapHandlerDelegate(this.PowerupUseHandler));
                mControlMap.AddBinding(binding);

                binding = new ControlMap.ControlMapEntry("PowerupUseUp", Buttons.DPadUp, Keys.NumPad8);
                binding.AddHandler(ControlMap.ControlMapEntry.HandlerType.Pressed,
                    new ControlMap.ControlMapHandlerDelegate(this.PowerupUseHandler));
                mControlMap.AddBinding(binding);

                binding = new ControlMap.ControlMapEntry("PowerupUseRight", Buttons.DPadRight, Keys.NumPad6);
                binding.AddHandler(ControlMap.ControlMapEntry.HandlerType.Pressed,
                    new ControlMap.ControlMapHandlerDelegate(this.PowerupUseHandler));
                mControlMap.AddBinding(binding);

                binding = new ControlMap.ControlMapEntry("PowerupUseDown", Buttons.DPadDown, Keys.NumPad2);
                binding.AddHandler(ControlMap.ControlMapEntry.HandlerType.Pressed,
                    new ControlMap.ControlMapHandlerDelegate(this.PowerupUseHandler));
                mControlMap.AddBinding(binding);

                // The following section requires adding any other abilities that are used in this section
                // into anonymous delegates because those abilities are resolved onto the ability list
                // later due to the nature of the game logic!

                Ability punchAbility = Ability.CreateAbility("MusicManMelee", mWorld);
                Ability rangedAbility = Ability.CreateAbility("MusicManRanged", mWorld);
                Ability shockwaveAbility = Ability.CreateAbility("MusicManShockwave", mWorld);
                Ability notebombAbility = Ability.CreateAbility("MusicManNoteBomb", mWorld);
                Ability sonicblastAbility = Ability.CreateAbility("MusicManSonicBlast", mWorld);
                Ability healAbility = Ability.CreateAbility("Heal", mWorld);
                Ability speedAbility = Ability.CreateAbility("MoveSpeedPowerup", mWorld);
                Ability invincibilityAbility = Ability.CreateAbility("InvincibilityPowerup", mWorld);
                Ability invisibilityAbility = Ability.CreateAbility("InvisibilityPowerup", mWorld);
                Ability clearScreenAbility = Ability.CreateAbility("ClearScreenPowerup", mWorld);
                Ability uppercutAbility = Ability.CreateAbility("MusicManUppercut", mWorld);
                Ability blockAbility = Ability.CreateAbility("PlayerBlock", mWorld);
                Ability backhandAbility = Ability.CreateAbility("MusicManBackhand", mWorld);
                Ability tigerKneeAbility = Ability.CreateAbility("MusicManTigerKnee", mWorld);
                Ability muggingAbility = Ability.CreateAbility("MusicManMugging", mWorld);
                Ability glancingArmorAbility = Ability.CreateAbility("GlancingArmor", mWorld);
                Ability flipkickAbility = Ability.CreateAbility("MusicManFlipkick", mWorld);
                Ability groundDrillAbility = Ability.CreateAbility("MusicManGroundDrill", mWorld);

                // The dictionary keys are not always the ability ids: for example, MusicManMelee
                // is stored as Punch and PlayerBlock as MusicManBlock. Think, LearnAbility(string)
                // and UnLearnAbility all index by these keys, and an unknown key throws
                // KeyNotFoundException.
                mAbilities.Add("Punch", punchAbility);
                mAbilities.Add("Uppercut", uppercutAbility);
                mAbilities.Add("Ranged", rangedAbility);
                mAbilities.Add("Shockwave", shockwaveAbility);
                mAbilities.Add("MusicManNoteBomb", notebombAbility);
                mAbilities.Add("SonicBlast", sonicblastAbility);
                mAbilities.Add("Heal", healAbility);
                mAbilities.Add("MoveSpeedPowerup", speedAbility);
                mAbilities.Add("InvincibilityPowerup", invincibilityAbility);
                mAbilities.Add("InvisibilityPowerup", invisibilityAbility);
                mAbilities.Add("ClearScreenPowerup", clearScreenAbility);
                mAbilities.Add("MusicManBlock", blockAbility);
                mAbilities.Add("Backhand", backhandAbility);
                mAbilities.Add("TigerKnee", tigerKneeAbility);
                mAbilities.Add("Mugging", muggingAbility);
                mAbilities.Add("GlancingArmor", glancingArmorAbility);
                mAbilities.Add("Flipkick", flipkickAbility);
                mAbilities.Add("GroundDrill", groundDrillAbility);

                // Deactivate locked abilities
                shockwaveAbility.SetLearned(false);
                // These six abilities start locked. LearnAbility(string) unlocks each one and adds
                // its binding, and the sandfactory branch of LevelLoaded locks them again through
                // UnLearnAbility.
                sonicblastAbility.SetLearned(false);
                glancingArmorAbility.SetLearned(false);
                notebombAbility.SetLearned(false);
                muggingAbility.SetLearned(false);
                groundDrillAbility.SetLearned(false);

                // Ranged is the starting active ability. DoDamage, the flinch logic and the
                // release handlers all read mActiveAbility, and here it is given a value before
                // any of them can run.
                mActiveAbility = mAbilities["Ranged"];

                //melee attack bindings
                ControlMap.ControlMapEntry meleeAttackBinding = new ControlMap.ControlMapEntry("PhysicalAttack",
                    Buttons.A, Keys.A);
                // Each press of A or the A key sends a Pressed event to PhysicalAttackHandler. A
                // press during the first punch queues the second cross.
                meleeAttackBinding.AddHandler(ControlMap.ControlMapEntry.HandlerType.Pressed,
                    new ControlMap.ControlMapHandlerDelegate(this.PhysicalAttackHandler));
                mControlMap.AddBinding(meleeAttackBinding);

                //special attack bindings
                ControlMap.ControlMapEntry binderSpecialAttack = new ControlMap.ControlMapEntry("SpecialAttack",
                Buttons.X, Keys.S);
                // The special attack binding goes to SpecialAttackChargedHandler. From idle or run
                // it forces treble fire at once; from other states it queues treble fire after the
                // current animation.
                binderSpecialAttack.AddHandler(ControlMap.ControlMapEntry.HandlerType.Pressed,
                    new ControlMap.ControlMapHandlerDelegate(this.SpecialAttackChargedHandler));
                mControlMap.AddBinding(binderSpecialAttack);

                // Block binding
                ControlMap.ControlMapEntry blockBinding = new ControlMap.ControlMapEntry("Block",
                    Buttons.B, Keys.LeftShift);
                mBlockBinding = blockBinding;
                // Block uses the chargeable form of AddAbilityBinding with STATE_BLOCK as the
                // charge state and STATE_IDLE as the release state. Holding the button therefore
                // blocks, and letting go goes back to idle.
                AddAbilityBinding(blockBinding, (int)GameObjectState.STATE_IDLE, (int)GameObjectState.STATE_BLOCK, blockAbility);

                this.mPosition = new Vector2();
                // The bounding box is 70 wide and 128 tall. SetBoundingBoxFromPosition below
                // positions it from mPosition after the world has centred on the player.
                this.mBoundingBox.Width = 70;
                this.mBoundingBox.Height = 128;
                this.mProjectileSpawnPos = new Vector2(0, 0);
                this.mDirection = Vector2.Zero;
                this.mInputUp = this.mInputDown =
                    this.mInputRight = this.mInputLeft = this.mInputChargeSpecial = false;
                this.State.changeState((int)GameObjectState.STATE_IDLE);

                this.mInputManager = inputMgr;
                // The world needs its player reference before CenterOn and the viewport logic in
                // Move can use it.
                this.World.SetPlayer(this);
                this.World.CenterOn(this);
                SetBoundingBoxFromPosition();
                this.mCurAnimation.Start();
                // World collision is turned off for the player; Move keeps the player on screen by
                // scrolling the viewport instead.
                this.mWorldCollide = false;
                mUnlimitedEnergy = false;

                this.mDeathEnergy = 0;
                this.mSpecialEnergy = 0;
                this.mMaxSpecialEnergy = Player.PLAYER_INITIAL_MAX_SPECIALENERGY;
                // The interval is filled from the energy amount constant, which is 2, so special
                // energy regenerates once every 2 seconds.
                this.mSpecialEnergyUpdateInterval = Player.PLAYER_INITIAL_SPECIALENERGY_UPDATE_AMOUNT;
                this.mLastSpecialEnergyUpdate = 0;
                this.mSpecialEnergyUpdateAmount = Player.PLAYER_INITIAL_SPECIALENERGY_UPDATE_AMOUNT;
                // The health interval is PLAYER_HP_REGEN_DEFAULT (5). Run compares it against
                // elapsed seconds.
                this.mHPUpdateInterval = PLAYER_HP_REGEN_DEFAULT;
                this.mLastHPUpdate = 0.0;
                this.mHPUpdateAmount = Player.PLAYER_INITIAL_HP_UPDATE_AMOUNT;
                this.mLastBlockSEDrainUpdate = 0.0;
                // Lets the player become hit-stun immune. DoDamage sets mIsHitStunImmune whenever
                // it forces a flinch, and CanFlinch refuses further flinches while it is set.
                this.mCanBeHitStunImmune = true;
                this.mLastAbilityUse = 0.0;

                this.mScore = 0;
                this.mComboPoints = 0;
                this.mLastComboPointGain = 0.0;
                this.mLastComboPointDrain = 0.0;
                this.mTotalDamageTaken = 0;
                this.mTotalCombosSpecials = 0;
                this.mBlockToSpecialEnergy = 0;
                this.mLastDamageTaken = 0;
                this.mLastUsedAbility = null;
                // Both history slots start empty, so no punch follow-up can trigger until two
                // punches have been recorded.
                this.mLastUsedAbilities = new string[2] { null, null };
                this.mComboTarget = null;
                this.mLastComboAttack = 0.0f;
                this.mComboAttacks = 0;
                this.mScoreMultiplier = PLAYER_INITIAL_SCORE_MULTIPLIER;
                this.mDeathEnergyMultiplier = PLAYER_INITIAL_DE_MULTIPLIER;
                this.mPowerupQueue = new List<Ability>();
                this.mPendingPowerupQueue = new List<Ability>();
                this.mSelectedPowerup = 0;
                this.mVengefulDeath = false;
                this.mNumDeaths = 0;
                this.RemainingDeathTime = new TimeSpan();
                // RemainingDeathTime starts at zero and has TIME_DEATHMODE_INITIAL added to it,
                // giving 10 seconds.
                this.RemainingDeathTime = this.RemainingDeathTime.Add(Player.TIME_DEATHMODE_INITIAL);
                this.mDashDuration = 0.0;
                this.mDashStartTime = 0.0;
                // STATE_DEAD serves as the "nothing saved" value. It matches none of the charge
                // states checked when a flinch ends, so a flinch with nothing saved returns to
                // idle.
                this.mPreFlinchState = (int)GameObjectState.STATE_DEAD;
                this.Name = "Gundrix (Player)";
                this.mRand = new Random();
                this.mFootstepsSound = null;
            }

        // Helper Methods

            /// Lets the player learn a new character ability.
            public void LearnAbility(Ability a, GameTime gameTime)
            {
                // The ability is added under its own Id, so calling this again with the same Id
                // throws from Dictionary.Add.
                this.mAbilities.Add(a.Id, a);

                // The binding returned by InitBinding is wired with the single-state
                // AddAbilityBinding. A press then enters ATTACK_SONICBLAST, subject to the
                // SonicBlast entry's CanUse check.
                ControlMap.ControlMapEntry binding = a.InitBinding(this);
                AddAbilityBinding(binding, (int)PLAYER_STATE.ATTACK_SONICBLAST, this.mAbilities["SonicBlast"]);

                // Display to the message to the user that they gained a new ability.
                // Casting is necessary in this case because the actual value the property holds is the derived class.
                GameState rgs = this.mGame.CurGameState;
                // Only the running game state can show status messages; in any other state the
                // message is skipped.
                if (rgs is GameRunningState)
                {
                    ((GameRunningState)rgs).AddStatusMessage("You learned the ability " +
                        a.Name, gameTime, Color.Gold);
                }
            }

            /// Makes the player forget a character ability.
            public void UnLearnAbility(string abilityId)
            {
                // Indexing throws KeyNotFoundException for an id not in mAbilities. The binding is
                // removed only if LearnAbility(string) recorded one under the same id.
                Ability a = this.mAbilities[abilityId];
                a.SetLearned(false);

                if (this.mAbilityBindings.ContainsKey(abilityId))
                {
                    this.mControlMap.RemoveBinding(this.mAbilityBindings[abilityId]);
                    this.mAbilityBindings.Remove(abilityId);
                }
            }

            /// Marks the ability as learned based on the ability id given
            public void LearnAbility(string abilityId)
            {
                // Unlocks the ability, then adds a fixed input for each known id. Shockwave and
                // SonicBlast share Y and D, GroundDrill and the note bomb share LeftTrigger and Z,
                // and Mugging and GlancingArmor share RightTrigger and X. Learning both abilities
                // of a pair therefore adds two bindings on the same input.
                Ability a = this.mAbilities[abilityId];
                a.SetLearned(true);

                // Add bindings for the ability the player is supposed to learn based on the string.
                ControlMap.ControlMapEntry binding = null;
                // Shockwave and SonicBlast use the single-state binding, which enters the attack
                // state as soon as the button is pressed.
                if (abilityId == "Shockwave")
                {
                    binding = new ControlMap.ControlMapEntry("Shockwave",
                        Buttons.Y, Keys.D);
                    AddAbilityBinding(binding, (int)Player.PLAYER_STATE.ATTACK_SHOCKWAVE, a);
                }
                else if (abilityId == "SonicBlast")
                {
                    binding = new ControlMap.ControlMapEntry("SonicBlast",
                        Buttons.Y, Keys.D);
                    AddAbilityBinding(binding, (int)Player.PLAYER_STATE.ATTACK_SONICBLAST, a);
                }
                else if (abilityId == "GroundDrill")
                {
                    binding = new ControlMap.ControlMapEntry("GroundDrill",
                        Buttons.LeftTrigger, Keys.Z);
                    // Ground drill, note bomb, mugging and glancing armor use the chargeable
                    // binding: a press enters the charge state, and the release enters the use
                    // state.
                    AddAbilityBinding(binding, (int)Player.PLAYER_STATE.USE_GROUND_DRILL,
                        (int)Player.PLAYER_STATE.CHARGE_GROUND_DRILL, a);
                }
                else if (abilityId == "MusicManNoteBomb")
                {
                    binding = new ControlMap.ControlMapEntry("Notebomb",
                        Buttons.LeftTrigger, Keys.Z);
                    AddAbilityBinding(binding, (int)Player.PLAYER_STATE.ATTACK_NOTEBOMB,
                        (int)Player.PLAYER_STATE.ATTACK_CHARGE_NOTEBOMB, a);
                }
                else if (abilityId == "Mugging")
                {
                    binding = new ControlMap.ControlMapEntry("Mugging",
                        Buttons.RightTrigger, Keys.X);
                    AddAbilityBinding(binding, (int)Player.PLAYER_STATE.ATTACK_MUGGING_DASH,
                        (int)Player.PLAYER_STATE.ATTACK_CHARGE_MUGGING, a);
                }
                else if (abilityId == "GlancingArmor")
                {
                    binding = new ControlMap.ControlMapEntry("GlancingArmor",
                        Buttons.RightTrigger, Keys.X);
                    AddAbilityBinding(binding, (int)Player.PLAYER_STATE.USE_GLANCING_ARMOR,
                        (int)Player.PLAYER_STATE.CHARGE_GLANCING_ARMOR, a);
                }

                // For an id with no case above, binding is still null and null is stored under
                // that id.
                mAbilityBindings[abilityId] = binding;
            }

            /// Add a quantity of combo points to the player.
            public void AddComboPoints(int points, GameTime gameTime)
            {
                // Every gain resets mLastComboPointGain, which restarts the 3-second delay before
                // UpdateComboPoints begins draining.
                mComboPoints += points;
                mLastComboPointGain = gameTime.TotalGameTime.TotalSeconds;
            }

            /// Updates the player's combo points component.
            public void UpdateComboPoints(GameTime gameTime)
            {
                // Wait a few seconds before starting to drain combo points.
                if (gameTime.TotalGameTime.TotalSeconds - mLastComboPointGain < Player.COMBO_POINT_GAIN_DELAY)
                {
                }
                // Drain combo points at a rate over time.
                else if (gameTime.TotalGameTime.TotalSeconds - mLastComboPointDrain >= Player.COMBO_POINT_DRAIN_DELAY)
                {
                    // Worked example: points gained at 10 s stay until 13 s. After that, one point
                    // drains whenever at least 3 s have passed since the last drain, so with an
                    // old drain time the first goes at 13 s and the next at 16 s. The count never
                    // goes below zero.
                    mComboPoints--;

                    // Allow no negative...
                    if (mComboPoints < 0)
                        mComboPoints = 0;

                    // The drain time is only updated when a point actually drains, so the 3-second
                    // spacing is measured between drains.
                    mLastComboPointDrain = gameTime.TotalGameTime.TotalSeconds;
                }
            }

            /// <summary>
            /// Extends the combo window only while a combo target exists. UpdateComboChainState
            /// then keeps the chain alive for another 0.5 seconds.
            /// </summary>
            public void UpdateLastComboAttack(GameTime gameTime)
            {
                if (mComboTarget != null)
                {
                    mLastComboAttack = gameTime.TotalGameTime.TotalSeconds;
                }
            }

            // Handle updating combo chain state.
            public void UpdateComboChainState(GameTime gameTime)
            {
                // If a combo target exists...
                if (mComboTarget != null)
                {
                    // Combo will end if...
                    //  (1) Player fails to engage in combo attacks at the right time.
                    //  (2) The target is dead.
                    if (mComboTarget.IsDead ||
                        (mLastComboAttack > 0.0 && (gameTime.TotalGameTime.TotalSeconds - mLastComboAttack) > ABILITY_INACTIVE_DELAY))
                    {
                        // Ending a chain clears the target, the attack timer, the follow-up count
                        // and the punch history together, so the next attack starts as a fresh
                        // single cross.
                        mComboTarget = null;
                        mLastComboAttack = 0.0;
                        mComboAttacks = 0;
                        mLastUsedAbilities[0] = null;
                        mLastUsedAbilities[1] = null;
                    }
                }

                // If the ability was last used in relative time ago, reset recorded ability history.
                if (gameTime.TotalGameTime.TotalSeconds - mLastAbilityUse >= ABILITY_INACTIVE_DELAY)
                {
                    // Once 0.5 s pass without a recorded ability use, the history is wiped.
                    // ResetLastUsedAbilities also zeroes mLastAbilityUse, so this branch keeps
                    // running each frame until the next use is recorded.
                    this.ResetLastUsedAbilities();
                }
            }

            /// <summary>
            /// Replaces the array with a new two-slot array instead of clearing it, and zeroes the
            /// last-use time.
            /// </summary>
            public void ResetLastUsedAbilities()
            {
                this.mLastUsedAbilities = new string[2] { null, null };
                mLastAbilityUse = 0.0;
            }

            /// <summary>
            /// Called for each random quick attack during a combo chain. It extends the chain
            /// window, restores the special energy given by the ability's ComboChainSpecialEnergy
            /// property when present, and counts one follow-up toward the five-attack limit in
            /// ATTACK_CROSS.
            /// </summary>
            public void UseComboChainAbility(Ability a, GameTime gameTime)
            {
                UpdateLastComboAttack(gameTime);

                // Restore a little special energy
                if (a.Config.Properties.ContainsKey("ComboChainSpecialEnergy"))
                {
                    // int.Parse throws if the configured value is not an integer.
                    int amount = int.Parse(a.Config.Properties["ComboChainSpecialEnergy"]);
                    AdjustPowerLevel(GameUnitPower.SpecialEnergy, amount);
                }

                // The ATTACK_CROSS case switches to a flip kick once this count reaches 5.
                mComboAttacks++;
            }

            public void UpdateLastUsedAbilities(string abilityId, GameTime gameTime)
            {
                // Shift values so that index #0 becomes the last used ability while 1 turns into 0.
                for (int i = 0; i < mLastUsedAbilities.Length - 1; i++)
                {
                    // With two slots the loop runs once: the previous newest id moves to slot 1,
                    // and the new id goes into slot 0. After two punches, both slots read "Punch".
                    mLastUsedAbilities[i + 1] = mLastUsedAbilities[i];
                    mLastUsedAbilities[i] = abilityId;
                }

                // Recording the time keeps the history alive for ABILITY_INACTIVE_DELAY seconds in
                // UpdateComboChainState.
                mLastAbilityUse = gameTime.TotalGameTime.TotalSeconds;
            }

            /// Set the value that indicates the target to consider combos for.
            public void SetComboTarget(GameUnit unit, GameTime gameTime)
            {
                // Starting a chain resets the follow-up count and starts the 0.5-second window
                // from the current time.
                mComboTarget = unit;
                mLastComboAttack = gameTime.TotalGameTime.TotalSeconds;
                mComboAttacks = 0;
            }

            /// <summary>
            /// Number of follow-up attacks in the current chain, counted by UseComboChainAbility.
            /// </summary>
            public int GetComboAttackCount()
            {
                return mComboAttacks;
            }

            /// <summary>
            /// A chain is active exactly when a combo target is set. PhysicalAttackHandler uses
            /// this to stop queueing the second cross during a chain.
            /// </summary>
            public bool IsComboChain()
            {
                return (mComboTarget != null);
            }

            /// <summary>
            /// Queued powerups are used at the start of the next Run and then the queue is cleared.
            /// </summary>
            public void AddPendingPowerup(Ability powerupAbility)
            {
                this.mPendingPowerupQueue.Add(powerupAbility);
            }

            /// Adds a powerup to the queue.
            public bool AddPowerup(Ability powerupAbility)
            {
                // Find the ability in the queue of existing abilities.

                Ability existingAbility = null;
                // Linear search by Id; the first matching entry is the one that gets charges.
                for (int i = 0; i < this.mPowerupQueue.Count; i++)
                {
                    if (this.mPowerupQueue[i].Id.Equals(powerupAbility.Id))
                    {
                        existingAbility = mPowerupQueue[i];
                        break;
                    }
                }

                if (existingAbility != null)
                {
                    // A stack holds at most POWERUP_MAX_CHARGES (9) charges. At the cap the pickup
                    // is refused and false is returned.
                    if (existingAbility.NumCharges < Player.POWERUP_MAX_CHARGES)
                    {
                        existingAbility.AddCharges(1);
                        return true;
                    }
                    return false;
                }
                // New powerup, add it and display its animation that it was acquired.
                else
                {
                    this.mPowerupQueue.Add(powerupAbility);
                    // A new powerup with no charges is given one, so every queued entry starts
                    // with at least one use.
                    if (powerupAbility.NumCharges == 0)
                    {
                        powerupAbility.AddCharges(1);
                    }
                    return true;
                }
            }

            public void UseSelectedPowerup(int selectedPowerup, GameTime gameTime)
            {
                // Does nothing for an empty queue or an index past the end. PowerupUseHandler
                // sends indices 0 to 3, so with two powerups the right and down buttons do
                // nothing.
                if (this.mPowerupQueue.Count == 0 || selectedPowerup >= this.mPowerupQueue.Count)
                {
                    return; // No powerup to use.
                }

                Ability powerup = this.mPowerupQueue[selectedPowerup];

                if (powerup != null)
                {
                    if (powerup.NumCharges > 0)
                    {
                        // Play a sound to let the player know they used a powerup
                        if (powerup.Use(gameTime, this, this, this.mWorld))
                        {
                            // The sound plays only when Use reports success. Removal below depends
                            // only on the charge count after Use.
                            SoundManager.Controller.PlaySound("usepowerup");
                        }

                        // Remove the powerup from the queue if the last charge of it was just used.
                        if (powerup.NumCharges == 0)
                        {
                            // Removing an entry shifts later entries down one slot; for example,
                            // the powerup in slot 2 moves to slot 1 and becomes the right-button
                            // powerup.
                            this.mPowerupQueue.Remove(powerup);
                        }
                    }
                }
            }

            /// <summary>
            /// Adds amount to the chosen multiplier; use the three-argument form to replace it
            /// instead.
            /// </summary>
            public void AdjustMultiplier(PlayerMultiplier multiplier, float amount)
            {
                AdjustMultiplier(multiplier, amount, false);
            }

            /// <summary>
            /// With set true the multiplier is replaced by amount; otherwise amount is added, so a
            /// negative amount lowers it. Any other enum value is ignored.
            /// </summary>
            public void AdjustMultiplier(PlayerMultiplier multiplier, float amount, bool set)
            {
                switch (multiplier)
                {
                    case PlayerMultiplier.Score:
                        if (set)
                            mScoreMultiplier = amount;
                        else
                            mScoreMultiplier += amount;
                        break;
                    case PlayerMultiplier.DeathEnergy:
                        if (set)
                            mDeathEnergyMultiplier = amount;
                        else
                            mDeathEnergyMultiplier += amount;
                        break;
                }
            }

            /// <summary>
            /// Returns the score multiplier as stored. The death energy multiplier gets a bonus
            /// from combo points, and any other value gives 0.
            /// </summary>
            public float GetMultiplierValue(PlayerMultiplier multiplier)
            {
                switch (multiplier)
                {
                    case PlayerMultiplier.Score:
                        return mScoreMultiplier;
                    case PlayerMultiplier.DeathEnergy:
                        // Combo points add 0.1 for every 10 points, with fractions kept. With a
                        // base of 1.0 and 25 combo points, the result is 1.0 + 0.1 × 2.5 = 1.25.
                        return mDeathEnergyMultiplier + 0.1f * (mComboPoints / 10f);
                    default:
                        return 0;
                }
            }

            /// <summary>
            /// Returns null for unknown keys, whereas the direct mAbilities indexing used elsewhere
            /// in this class throws.
            /// </summary>
            public Ability GetAbility(string abilityId)
            {
                if (mAbilities.ContainsKey(abilityId))
                {
                    return mAbilities[abilityId];
                }
                return null;
            }

            #region GameObject Implementation
            /// Get the player's projectile spawn position, based on flip state.
            public override Vector2 GetProjectileSpawnPos()
            {
                // The spawn point sits 10 units outside the bounding box on the side the player
                // faces. Y is 90 above the position normally and 40 in vengeful death. Example:
                // facing right with box Right 300 and position Y 400 gives (310, 310).
                int tempYOffset = 0;
                if (this.mVengefulDeath)
                {
                    tempYOffset = 40;
                }
                else
                {
                    tempYOffset = 90;
                }

                // Zero X direction counts as facing right.
                if (this.mDirection.X < 0f)
                    this.mProjectileSpawnPos.X = this.mBoundingBox.Left - 10;
                else
                    this.mProjectileSpawnPos.X = this.mBoundingBox.Right + 10;
                this.mProjectileSpawnPos.Y = this.mPosition.Y - tempYOffset;
                return this.mProjectileSpawnPos;
            }
            /// <summary>
            /// Same horizontal rule, but facing comes from the given direction and the vertical
            /// offset is always 90, even in vengeful death.
            /// </summary>
            public override Vector2 GetProjectileSpawnPos(Vector2 direction)
            {
                if (direction.X < 0f)
                    this.mProjectileSpawnPos.X = this.mBoundingBox.Left - 10;
                else
                    this.mProjectileSpawnPos.X = this.mBoundingBox.Right + 10;
                this.mProjectileSpawnPos.Y = this.mPosition.Y - 90;
                return this.mProjectileSpawnPos;
            }

            /// <summary>
            /// The listed states are either hit reactions or committed moves (the ground drill
            /// states, glancing armor use, the mugging dash), or the player is hit-stun immune. In
            /// these cases the hit still deals damage but does not interrupt the current state.
            /// </summary>
            public bool CanFlinch()
            {
                // Can't flinch if in the following states below:
                if (this.State.State == (int)GameObjectState.STATE_FLINCH
                    || this.State.State == (int)GameObjectState.STATE_BLOCK_HIT
                    || this.State.State == (int)GameObjectState.STATE_HITGROUND
                    || this.State.State == (int)PLAYER_STATE.DISENGAGE_GROUND_DRILL
                    || this.State.State == (int)PLAYER_STATE.USE_GLANCING_ARMOR
                    || this.State.State == (int)PLAYER_STATE.USE_GROUND_DRILL
                    || this.State.State == (int)PLAYER_STATE.ATTACK_MUGGING_DASH
                    || this.mIsHitStunImmune)
                {
                    return false;
                }
                return true;
            }

            /// Take the specified amount of damage from a damage delivery, and return how much damage was taken.
            public override int DoDamage(int amount, Vector2 dmgDir)
            {
                // Cannot receive damage if invulnerable (flag set to true)
                if (mInvulnerable)
                    return 0;

                //player cannot take damage if it is in the dead state     
                if (this.State.State == (int)GameObjectState.STATE_DEAD)
                {
                    return 0;
                }

                // The last damage is cleared before base.DoDamage and then set to the raw incoming
                // amount, not realdmg. The block-hit energy gain therefore scales with the
                // incoming amount.
                mLastDamageTaken = 0;
                int realdmg = base.DoDamage(amount, dmgDir);
                // Stored even when the base call reduced the damage to zero.
                mLastDamageTaken = amount;

                //start controller vibrating
                mInputManager.StartControllerVibrating(Player.PLAYER_HIT_VIBRATE_AMT, 0.5);

                //handle appropriate changes to the character's state
                if (this.mCurHealth > 0)
                {
                    if (realdmg > 0)
                    {
                        SoundManager.Controller.PlaySound("Grunts Male");
                        mTotalDamageTaken += realdmg;
                    }

                    // Handle flinching
                    if (realdmg > 0 && this.CanFlinch() && mActiveAbility != null
                        && mActiveAbility.GetChargeAmount() > 0)
                    {
                        // Decreasing the charge will either force the player to flinch or
                        // will reduce damage taken from the attack.
                        mActiveAbility.SetChargeAmount(mActiveAbility.GetChargeAmount() - 25);

                        // The player gets flinched immediately if the charge can't take anymore damage.
                        if (mActiveAbility.GetChargeAmount() == 0)
                        {
                            // Charging absorbs hits: each damaging hit removes 25 charge. With a
                            // charge of 50, the first hit leaves 25 and the second reaches exactly
                            // 0, which forces a flinch and makes the player immune to further
                            // flinches for now.
                            this.State.forceStateChange((int)GameObjectState.STATE_FLINCH);

                            // Ensure that the player can't be immediately flinched again
                            // by making the player temporarily resistant to flinching for the time being.
                            mIsHitStunImmune = true;
                            mLastHitStun = 0.0;
                        }
                    }
                    else if (realdmg > 0 && this.CanFlinch())
                    {
                        // Only the first hit saves the prior state and enters flinch. Later hits
                        // during the same flinch restart the flinch animation instead.
                        if (this.State.State != (int)GameObjectState.STATE_FLINCH)
                        {
                            mPreFlinchState = this.State.State;
                            this.State.forceStateChange((int)GameObjectState.STATE_FLINCH);

                            // Ensure that the player can't be immediately flinched again
                            // by making the player temporarily resistant to flinching for the time being.
                            mIsHitStunImmune = true;
                            mLastHitStun = 0.0;
                        }
                        else
                        {
                            // Restart the flinch animation if damage is still taken.
                            this.mCurAnimation.Reset();
                            // Restarting the animation delays the moment the flinch ends, because
                            // the FLINCH case in Think waits for the last frame.
                            this.mCurAnimation.Start();
                        }
                    }
                }
                else
                {
                    // At zero or less health, Die runs, which raises the death count, stops
                    // vibration and hands over to the base Die.
                    this.Die();
                    return realdmg;
                }

                return realdmg;
            }

            // For the Player only, this method implements a scrolling viewport such that the player
            // is always in the center of the screen (x axis only).
            public override void Move(float x, float y)
            {
                // The safe zone is the middle half of the viewport. Example: a viewport at X 0 and
                // width 800 gives safeLeft 200 and safeRight 600, so a player at X 650 scrolls the
                // world by 50; Y works the same way with a quarter of the height.
                Rectangle rect = this.World.Viewport;
                int safeLeft = rect.X + rect.Width / 4;
                int safeRight = rect.Right - rect.Width / 4;
                int safeUp = rect.Y + rect.Height / 4;
                int safeDown = rect.Bottom - rect.Height / 4;

                float deltaX = 0;
                float deltaY = 0;

                // Leftward scrolling is skipped while the world is advancing the viewport, so the
                // player cannot scroll back from that point.
                if (mPosition.X < safeLeft && !mWorld.AdvancingViewport)
                {
                    deltaX = mPosition.X - safeLeft;
                }
                else if (mPosition.X > safeRight)
                {
                    deltaX = mPosition.X - safeRight;
                }

                if (mPosition.Y < safeUp)
                {
                    deltaY = mPosition.Y - safeUp;
                }
                else if (mPosition.Y > safeDown)
                {
                    deltaY = mPosition.Y - safeDown;
                }

                // Both deltas are truncated to int when scrolling, so movements of less than one
                // unit past the edge do not scroll.
                if (deltaX != 0 || deltaY != 0)
                {
                    World.Scroll((int)deltaX, (int)deltaY);
                }

                // Lock viewport if at boss fight.
                if (!mWorld.ViewportLocked && mWorld.AdvancingViewport)
                {
                    // While advancing, the viewport locks as soon as the world reports the target
                    // was reached for the player's position, and it stays locked.
                    if (mWorld.ReachedTargetViewport(mPosition))
                    {
                        mWorld.LockViewport();
                    }
                }
            }

            /// <summary>
            /// Thin wrapper that passes the current time in seconds to the ability's StartCharging.
            /// </summary>
            private void StartChargingAbility(Ability ability, double curTime)
            {
                ability.StartCharging(curTime);
            }

            /// <summary>
            /// Returns null for unknown animation keys instead of throwing.
            /// </summary>
            public Animation GetAnimation(string animationId)
            {
                if (mAnimations.ContainsKey(animationId))
                {
                    return mAnimations[animationId];
                }
                return null;
            }

            public Animation GetCurAnimation()
            {
                return this.mCurAnimation;
            }

            /// <summary>
            /// Resets and starts the animation, so it plays from its beginning even if it was
            /// already current.
            /// </summary>
            public void SetAndStartCurAnimation(Animation a)
            {
                mCurAnimation = a;
                mCurAnimation.Reset();
                mCurAnimation.Start();
            }

            /// Change the player's state to dying.
            public override void Die()
            {
                // The death count also sets how fast UpdateDeathTimer drains, so each death makes
                // the next vengeful death shorter.
                this.mNumDeaths += 1;
                // Vibration is stopped on controller one; the flinch case uses the controlling
                // player's index instead.
                GamePad.SetVibration(PlayerIndex.One, 0f, 0f);

                base.Die();
            }

            /// Haults moving state.
            public void HaltMovingState()
            {
                // Only a running player is halted; in any other state both velocity and input
                // flags stay as they are.
                int state = this.State.State;

                // Only allow state change if the player was just walking...
                if (state != (int)GameObjectState.STATE_RUN)
                    return;

                // Velocity is zeroed before the forced change to idle, so the player does not
                // drift on the frame it stops.
                this.SetXVelocity(0);
                this.SetYVelocity(0);
                this.State.forceStateChange((int)GameObjectState.STATE_IDLE);

                //reset input state
                this.mInputRight = this.mInputDown = this.mInputLeft = this.mInputUp = false;
            }

            public override bool IsMoving()
            {
                // The mugging dash counts as moving, in addition to whatever the base IsMoving
                // reports.
                return (this.mState.State == (int)Player.PLAYER_STATE.ATTACK_MUGGING_DASH) ||
                    base.IsMoving();
            }
            #endregion

            // Represents an instantaneous action that is applied to this GameObject
            protected override void Think(GameTime gameTime)
            {
                // Each attack case follows the same pattern: set the animation, fire the ability
                // on one frame number when ChangedFrame is true so it fires only once, and return
                // to idle either on the last frame or once the animation has stopped back at frame
                // 0.
                GameState state = mGame.CurGameState;
                SoundManager soundManager = SoundManager.Controller;

                switch (this.mState.State)
                {
                default:
                    break;
                case (int)GameObjectState.STATE_ENTER_TELEPORT:
                    {
                        // The teleport entry state lasts a single Think before the player goes
                        // idle.
                        this.State.changeState((int)GameObjectState.STATE_IDLE);
                        break;
                    }
                // Go into death animation state
                case (int)GameObjectState.STATE_DEAD:
                    {
                        this.changeAnimationSequence("Die");

                        // The breathing sound plays on frame 1 of the death animation.
                        if (mCurAnimation.CurFrame == 1)
                        {
                            SoundManager.Controller.PlaySound("Breath 01");
                        }

                        // Check if death animation is complete, reset player state
                        if (mCurAnimation.CurFrame == (mCurAnimation.NumFrames - 1)
                            || (!mCurAnimation.IsRunning() && mCurAnimation.CurFrame == 0))
                        {
                            // When the death animation finishes, vengeful death starts through the
                            // running game state, unless it is already active. The cast assumes
                            // the current game state is a GameRunningState.
                            if (!mVengefulDeath)
                            {
                                ((GameRunningState)state).StartVengefulDeathMode();
                            }
                        }

                        break;
                    }
                // Go into idle animation state
                case (int)GameObjectState.STATE_IDLE:
                    {
                        // Idle also stops the footsteps sound but keeps the instance so that
                        // running can replay it.
                        this.changeAnimationSequence("Idle");

                        if (mFootstepsSound != null && mFootstepsSound.State == SoundState.Playing)
                        {
                            mFootstepsSound.Stop();
                        }

                        break;
                    }
                // Go into run animation state
                case (int)GameObjectState.STATE_RUN:
                    {
                        //movement state
                        if (this.mInputUp || this.mInputRight || this.mInputDown || this.mInputLeft)
                        {
                            this.changeAnimationSequence("Run");

                            // Opposite inputs cancel each other: up and down together give no
                            // vertical speed, and the same holds for left and right. Speeds are 5
                            // vertically and 7 horizontally.
                            if (this.mInputUp && this.mInputDown)
                                this.SetYVelocity(0);
                            else if (this.mInputDown)
                                this.SetYVelocity(Player.PLAYER_MOVE_SPEED_Y);
                            else if (this.mInputUp)
                                this.SetYVelocity(-Player.PLAYER_MOVE_SPEED_Y);
                            else
                                this.SetYVelocity(0);

                            if (this.mInputLeft && this.mInputRight)
                                this.SetXVelocity(0);
                            else if (this.mInputRight)
                                this.SetXVelocity(Player.PLAYER_MOVE_SPEED_X);
                            else if (this.mInputLeft)
                                this.SetXVelocity(-Player.PLAYER_MOVE_SPEED_X);
                            else
                                this.SetXVelocity(0);

                            // Play a footsteps sound while moving
                            if (mFootstepsSound == null)
                            {
                                // The footsteps instance is created on the first running frame and
                                // replayed on later running frames.
                                mFootstepsSound = SoundManager.Controller.PlaySound("footsteps", 0.2f);
                            }
                            else
                            {
                                mFootstepsSound.Play();
                            }
                        }
                        else //no moving input, player is idle
                        {
                            // With no movement flag set, running stops and the player goes idle
                            // through HaltMovingState.
                            this.HaltMovingState();
                        }
                        break;
                    }
                // Go into flinch animation state
                case (int)GameObjectState.STATE_HITGROUND:
                case (int)GameObjectState.STATE_FLINCH:
                    {
                        // Hit-ground and flinch share the flinch animation, and both remove any
                        // mugging effect.
                        if (this.mCurHealth > 0)
                        {
                            this.changeAnimationSequence("Flinch");

                            // Remove the mugging effect of the player has been flinched.
                            RemoveEffect("MuggingEffect");

                            // This case ends only the flinch state. In hit-ground it instead
                            // clears the active ability's charge and plays the hurt sound on frame
                            // 1.
                            if (this.State.State == (int)GameObjectState.STATE_FLINCH)
                            {
                                // End flinching animation and return to prior state.
                                if (this.mCurAnimation.CurFrame == (this.mCurAnimation.NumFrames - 1)
                                    || (!this.mCurAnimation.IsRunning() && this.mCurAnimation.CurFrame == 0))
                                {
                                    // Return to prior state.
                                    if (mPreFlinchState == (int)PLAYER_STATE.ATTACK_CHARGE_MUGGING
                                        || mPreFlinchState == (int)PLAYER_STATE.ATTACK_CHARGE_NOTEBOMB
                                        || mPreFlinchState == (int)PLAYER_STATE.ATTACK_CHARGE_TREBLE_FIRE
                                        || mPreFlinchState == (int)PLAYER_STATE.CHARGE_GLANCING_ARMOR
                                        || mPreFlinchState == (int)PLAYER_STATE.CHARGE_GROUND_DRILL)
                                    {

                                        // But only if the ability was in the middle of charging.
                                        if (mActiveAbility != null && mActiveAbility.GetChargeAmount() > 0)
                                            this.State.changeState(mPreFlinchState);
                                        else
                                            this.State.changeState((int)GameObjectState.STATE_IDLE);
                                    }
                                    else
                                        this.State.changeState((int)GameObjectState.STATE_IDLE);
                                    // Putting the "nothing saved" value back means a later flinch
                                    // that saved no state returns to idle.
                                    mPreFlinchState = (int)GameObjectState.STATE_DEAD;

                                    // Stops the vibration that DoDamage started.
                                    GamePad.SetVibration(mInputManager.ControllingPlayer.GetValueOrDefault(), 0, 0);
                                }
                            }
                            else if (mActiveAbility != null)
                            {
                                // Needed to prevent abilities from accumulating charge spent on taking damage.
                                mActiveAbility.ResetCharge();

                                // Player getting hit sound.
                                if (mCurAnimation.CurFrame == 1)
                                {
                                    // The hurt sound plays on frame 1 of the hit-ground animation.
                                    soundManager.PlaySound("playerhurt");
                                }
                            }
                        }
                        break;
                    }
                // Go into block animation state
                case (int)GameObjectState.STATE_BLOCK:
                    {
                        this.changeAnimationSequence("Block");

                        // Every full second spent blocking costs 4 special energy. With fewer than
                        // 4 left, the block ends, and the timer is zeroed so the next block drains
                        // on its first frame.
                        if (gameTime.TotalGameTime.TotalSeconds - mLastBlockSEDrainUpdate
                            >= Player.BLOCK_SE_DRAIN_UPDATE_INTERVAL)
                        {
                            mLastBlockSEDrainUpdate = gameTime.TotalGameTime.TotalSeconds;

                            if (mSpecialEnergy < BLOCK_SE_DRAIN_AMOUNT)
                            {
                                mLastBlockSEDrainUpdate = 0.0;
                                this.State.changeState((int)GameObjectState.STATE_IDLE);
                                return;
                            }
                            mSpecialEnergy -= BLOCK_SE_DRAIN_AMOUNT;
                        }

                        // Declare an area that the player is protected from damage...
                        if (mCurAnimation.CurFrame == 5 && mCurAnimation.ChangedFrame)
                        {
                            // The block ability is used on frame 5 only, when that frame has just
                            // been entered.
                            mAbilities["MusicManBlock"].Use(gameTime, this, this, this.World);
                        }

                        break;
                    }
                // Go into hit animation state while blocking
                case (int)GameObjectState.STATE_BLOCK_HIT:
                    {
                        this.changeAnimationSequence("BlockHit");

                        // Block hits give special energy only after the BlockToSpecialEnergy stat
                        // has been raised. For example, a stat of 1 and a hit of 10 give 1 × 3 ×
                        // 10 = 30, which AdjustPowerLevel caps at the maximum.
                        if (mCurAnimation.CurFrame == (2) || (!mCurAnimation.IsRunning() && mCurAnimation.CurFrame == 0))
                        {
                            if (this.mBlockToSpecialEnergy > 0 && this.mLastDamageTaken > 0)
                            {
                                AdjustPowerLevel(GameUnitPower.SpecialEnergy,
                                    mBlockToSpecialEnergy * 3 * mLastDamageTaken);
                            }

                            SoundManager.Controller.PlaySound("Medicine Cabinet Door Close");

                            // If block is still held, the player returns to blocking; otherwise
                            // the player goes idle. This relies on the block binding having both a
                            // button and a key.
                            if (this.mInputManager.IsButtonDown(mBlockBinding.ButtonBinding.Value, mInputManager.ControllingPlayer)
                                || this.mInputManager.IsKeyDown(mBlockBinding.KeyBinding.Value))
                            {
                                this.State.changeState((int)GameObjectState.STATE_BLOCK);
                                return;
                            }

                            this.State.changeState((int)GameObjectState.STATE_IDLE);
                        }

                        break;
                    }
                // Go into uppercut animation state
                case (int)PLAYER_STATE.ATTACK_UPPERCUT:
                    {
                        this.changeAnimationSequence("Uppercut");

                        // The uppercut fires on frame 6. A hit counts as a special and plays the
                        // punch sound; a miss plays the whip sound, and the floating text shows in
                        // both cases.
                        if (mCurAnimation.CurFrame == 6 && mCurAnimation.ChangedFrame)
                        {
                            List<GameObject> targets = mAbilities["Uppercut"].getAbilityTargets(this);

                            if (mAbilities["Uppercut"].Use(gameTime, this, targets, this.World))
                            {
                                if (targets.Count > 0)
                                {
                                    this.mTotalCombosSpecials++;
                                    SoundManager.Controller.PlaySound("player-punch");
                                }
                                else
                                {
                                    SoundManager.Controller.PlaySound("Whip 04");
                                }

                                Vector2 textPosition = this.Position;
                                textPosition.Y = this.GetBoundingBox().Y;
                                new StaticSpriteTextEffect(Life_After_Death_Windows_Client.LADGame.Game, this.mWorld,
                                    "Uppercut", textPosition, new Vector2(0, -2), 0.8f, 1.0f);
                            }
                        }

                        // Must check again to see if last frame was just executed...
                        if (mCurAnimation.CurFrame == (mCurAnimation.NumFrames - 1)
                            || (!mCurAnimation.IsRunning() && mCurAnimation.CurFrame == 0))
                        {
                            this.State.changeState((int)GameObjectState.STATE_IDLE);
                        }

                        break;
                    }
                // Go into basic melee attack animation state
                case (int)PLAYER_STATE.ATTACK_CROSS:
                    {
                        // Targets are collected once, before the combo branch, and used by both
                        // the chain and the plain punch.
                        List<GameObject> targets = mAbilities["Punch"].getAbilityTargets(this);

                        // Check if the player is in a combo state...
                        if (mComboTarget != null)
                        {
                            // Reset the combo if the player has attacked enough times and change
                            // to a different ability.
                            if (mComboAttacks >= 5)
                            {
                                // The fifth follow-up switches straight to the flip kick and
                                // resets the count, so a long chain goes punch, punch and so on,
                                // then a flip kick.
                                this.State.forceStateChange((int)PLAYER_STATE.ATTACK_FLIPKICK);
                                mComboAttacks = 0;
                                return;
                            }

                            // Randomly change the basic chain attack to a powerful strike. (Star effect)
                            Ability ability = this.mAbilities["Punch"];
                            string name = mCurAnimation.Name;

                            if (ability.Config.Properties.ContainsKey("HasComboQuickAttack")
                                && ability.Config.Properties["HasComboQuickAttack"].Equals("true"))
                            {
                                string prefix = ability.Config.Properties["ComboQuickAttackPrefix"];
                                int len = prefix.Length;
                                // The prefix check stops a new random pick while a quick attack
                                // animation is current. A new attack is picked only after the
                                // animation changes to one whose name lacks the prefix.
                                if (name.Length < len || !name.Substring(0, len).Equals(prefix))
                                {
                                    int numAttacks = int.Parse(ability.Config.Properties["NumComboQuickAttacks"]);
                                    // Random.Next's upper bound is exclusive, so this picks from 1
                                    // to NumComboQuickAttacks.
                                    string attackName = prefix + mGame.RandomNumber.Next(1, numAttacks + 1);

                                    // Both GameObject and Player have changeAnimationSequence methods...
                                    this.changeAnimationSequence(ability.GetAnimation(attackName));
                                    UseComboChainAbility(ability, gameTime);
                                }
                            }

                            // In a chain the hit lands on frame 3, earlier than the frame 6 used
                            // by a plain punch, and this path gives no special energy.
                            if (mCurAnimation.CurFrame == 3 && mCurAnimation.ChangedFrame)
                            {
                                if (mAbilities["Punch"].Use(gameTime, this, targets, this.World))
                                {
                                    mLastUsedAbility = mAbilities["Punch"];
                                    if (targets.Count > 0)
                                    {
                                        UpdateLastUsedAbilities("Punch", gameTime);
                                    }
                                    else
                                    {
                                        SoundManager.Controller.PlaySound("Whip 04");
                                    }
                                }
                            }
                        }
                        else
                        {
                            this.changeAnimationSequence("Punch");

                            if (mCurAnimation.CurFrame == 6 && mCurAnimation.ChangedFrame)
                            {
                                if (mAbilities["Punch"].Use(gameTime, this, targets, this.World))
                                {
                                    // A plain punch that Use accepts adds 1 special energy,
                                    // whether or not it hit anything.
                                    AdjustPowerLevel(GameUnitPower.SpecialEnergy, 1);
                                    mLastUsedAbility = mAbilities["Punch"];
                                    if (targets.Count > 0)
                                    {
                                        UpdateLastUsedAbilities("Punch", gameTime);
                                    }
                                    else
                                    {
                                        SoundManager.Controller.PlaySound("Whip 04");
                                    }
                                }
                            }
                        }

                        // Must check again to see if last frame was just executed...
                        if (mCurAnimation.CurFrame == (mCurAnimation.NumFrames - 1)
                            || (!mCurAnimation.IsRunning() && mCurAnimation.CurFrame == 0))
                        {
                            this.State.changeState((int)GameObjectState.STATE_IDLE);
                        }

                        break;
                    }
                // Go into chained melee attack animation state
                case (int)PLAYER_STATE.ATTACK_SECOND_CROSS:
                    {
                        // On the frame it is entered, the second cross restarts the current
                        // animation, then shares all of ATTACK_CROSS's logic through the goto.
                        if (this.State.ChangedStateThisFrame)
                        {
                            mCurAnimation.Reset();
                            mCurAnimation.Start();
                        }

                        goto case (int)PLAYER_STATE.ATTACK_CROSS;
                    }
                // Go into tiger knee animation state
                case (int)PLAYER_STATE.ATTACK_TIGERKNEE:
                    {
                        this.changeAnimationSequence("TigerKnee");

                        // The tiger knee fires on frame 12 against the targets of the Punch
                        // ability.
                        if (mCurAnimation.CurFrame == 12 && mCurAnimation.ChangedFrame)
                        {
                            if (this.mAbilities["TigerKnee"].Use(gameTime, this,
                                this.mAbilities["TigerKnee"].getAbilityTargets(this), this.World))
                            {
                                this.mTotalCombosSpecials++;
                                SoundManager.Controller.PlaySound("Whip 06");

                                Vector2 textPosition = this.Position;
                                textPosition.Y = GetBoundingBox().Y;
                                new StaticSpriteTextEffect(Life_After_Death_Windows_Client.LADGame.Game, this.mWorld,
                                    "Flying Knee", textPosition, new Vector2(0, -2), 0.8f, 1.0f);
                            }
                        }

                        // Must check again to see if last frame was just executed...
                        if (mCurAnimation.CurFrame == (mCurAnimation.NumFrames - 1)
                            || (!mCurAnimation.IsRunning() && mCurAnimation.CurFrame == 0))
                        {
                            this.State.changeState((int)GameObjectState.STATE_IDLE);
                        }

                        break;
                    }
                // Go into flipkick animation state
                case (int)PLAYER_STATE.ATTACK_FLIPKICK:
                    {
                        this.changeAnimationSequence("Flipkick");

                        if (mCurAnimation.CurFrame == 5 && mCurAnimation.ChangedFrame)
                        {
                            // The flip kick hits every unit within 130 of the bounding box centre.
                            // The GameUnit list is copied into a GameObject list because Use takes
                            // GameObject targets.
                            List<GameUnit> targets = this.World.FindUnitsWithinRange(this.GetBoundingBoxCenter(), 130f, false);

                            List<GameObject> base_targets = new List<GameObject>();

                            foreach (GameUnit g in targets)
                            {
                                base_targets.Add(g);
                            }

                            if (mAbilities["Flipkick"].Use(gameTime, this, base_targets, this.World))
                            {
                                SoundManager.Controller.PlaySound("Whip 02");
                            }
                        }

                        if (mCurAnimation.CurFrame == (mCurAnimation.NumFrames - 1)
                            || (!mCurAnimation.IsRunning() && mCurAnimation.CurFrame == 0))
                        {
                            this.State.changeState((int)GameObjectState.STATE_IDLE);
                        }

                        break;
                    }
                // Go into back-handed strike animation state
                case (int)PLAYER_STATE.ATTACK_BACKHAND:
                    {
                        this.changeAnimationSequence("Backhand");

                        if (mCurAnimation.CurFrame == 6 && mCurAnimation.ChangedFrame)
                        {
                            // The backhand searches within 130 with the X direction reversed, so
                            // it hits units behind the player.
                            if (this.mAbilities["Backhand"].Use(gameTime, this,
                                this.World.FindUnitsWithinRange(this.GetBoundingBoxCenter(), 130f, false,
                                new Vector2(-1 * this.mDirection.X, this.mDirection.Y)), this.World))
                            {
                                this.mTotalCombosSpecials++;
                                SoundManager.Controller.PlaySound("backhand");

                                Vector2 textPosition = this.Position;
                                textPosition.Y = GetBoundingBox().Y;
                                new StaticSpriteTextEffect(Life_After_Death_Windows_Client.LADGame.Game, this.mWorld,
                                    "Backhand", textPosition, new Vector2(0, -2), 0.8f, 1.0f);
                            }
                        }

                        if (mCurAnimation.CurFrame == (mCurAnimation.NumFrames - 1)
                            || (!mCurAnimation.IsRunning() && mCurAnimation.CurFrame == 0))
                        {
                            this.State.changeState((int)GameObjectState.STATE_IDLE);
                        }

                        break;
                    }
                // Go into mugging charge animation state
                case (int)PLAYER_STATE.ATTACK_CHARGE_MUGGING:
                    {
                        // Start automatically with charge animation...
                        if (!mAbilities["Mugging"].IsCharging()
                            && !mAbilities["Mugging"].IsFullyCharged()
                            && mAbilities["Mugging"].CanUse(gameTime, this, new List<GameObject>()))
                        {
                            // Charging starts once, only when the ability is neither charging nor
                            // fully charged and CanUse allows it. No cost is taken here;
                            // SubtractCost runs when the dash starts.
                            SoundManager.Controller.PlaySound("UFO Sweep 01");
                            mAbilities["Mugging"].StartCharging(gameTime.TotalGameTime.TotalSeconds);
                        }
                        break;
                    }
                // Go into mugging attack (dash) animation state
                case (int)PLAYER_STATE.ATTACK_MUGGING_DASH:
                    {
                        this.changeAnimationSequence("MuggingDash");

                        // Stop charging mugging ability...
                        if (mAbilities["Mugging"].IsCharging())
                        {
                            mAbilities["Mugging"].StopCharging();
                        }

                        // A start time of zero marks the first frame of a dash, so the setup below
                        // runs once per dash.
                        if (mDashStartTime == 0)
                        {
                            mTotalCombosSpecials++;
                            mDashStartTime = gameTime.TotalGameTime.TotalSeconds;

                            Effect.EffectConfig econfig = new Effect.EffectConfig();
                            econfig.Id = "MuggingEffect";
                            Effect ea = Effect.CreateEffect(econfig, this.mWorld);
                            ea.SetSource(this);
                            float muggingCharge = mAbilities["Mugging"].GetChargeAmount();
                            if (muggingCharge > 0)
                            {
                                // The charge is passed to the effect as a ratio string in
                                // invariant culture; for example, a charge of 60 becomes "0.6".
                                ea.SetProperty("AbilityCharge", (muggingCharge / 100f).ToString(System.Globalization.CultureInfo.InvariantCulture));
                            }
                            this.AddEffect(ea);

                            float chargeRatio = (muggingCharge / 100f);

                            // Example: a charge of 60 gives 0.25 + 0.6 × (1.0 − 0.25) = 0.7
                            // seconds of dashing.
                            mDashDuration = MIN_DASH_DURATION +
                                (chargeRatio * (MAX_DASH_DURATION - MIN_DASH_DURATION));

                            // The charge is read into muggingCharge before ResetCharge clears it,
                            // and the cost is paid here.
                            mAbilities["Mugging"].ResetCharge();
                            mAbilities["Mugging"].SubtractCost(this);

                            SoundManager.Controller.PlaySound("Arcade Alarm 04");
                        }

                        // With no facing direction, the dash goes right.
                        if (mDirection.X == 0)
                        {
                            mDirection.X = 1;
                        }

                        SetXVelocity(25 * mDirection.X);
                        SetYVelocity(0);

                        // Change directions if reached the end of the bounding box.
                        Rectangle bb = mBoundingBox;
                        // The box is moved to where the next frame's position would put it. If
                        // that box leaves the world bounds, the dash reverses direction and
                        // bounces off the edge.
                        Vector2 nextPosition = mPosition;
                        nextPosition.X += 25 * mDirection.X;
                        bb.X = (int)nextPosition.X - (bb.Width / 2);
                        if (!mWorld.IsBoundingBoxInWorldBounds(bb))
                        {
                            mDirection.X *= -1;
                        }

                        // When the dash time runs out, the player stops and goes idle. Zeroing the
                        // start time readies the next dash, and the mugging effect is removed.
                        if (gameTime.TotalGameTime.TotalSeconds >= (mDashStartTime + mDashDuration))
                        {
                            // Reset charge.
                            SetXVelocity(0);
                            SetYVelocity(0);

                            this.State.changeState((int)GameObjectState.STATE_IDLE);

                            mDashStartTime = 0;

                            // Remove effect
                            RemoveEffect("MuggingEffect");
                        }
                        break;
                    }
                // Go into ranged attack (default) charge animation state
                case (int)PLAYER_STATE.ATTACK_CHARGE_TREBLE_FIRE:
                    {
                        this.changeAnimationSequence("AbilityCharge");

                        // Ranged charging starts once, with the cost paid at the start. The charge
                        // animation is set on every frame spent in this state.
                        if (!mAbilities["Ranged"].IsCharging()
                            && mAbilities["Ranged"].CanUse(gameTime, this, new List<GameObject>()))
                        {
                            mAbilities["Ranged"].StartCharging(gameTime.TotalGameTime.TotalSeconds);
                            mAbilities["Ranged"].SubtractCost(this);
                        }

                        break;
                    }
                // Go into ranged attack (treble fire) animation state
                case (int)PLAYER_STATE.ATTACK_TREBLE_FIRE:
                    {
                        this.changeAnimationSequence("TrebleFire");

                        if (mAbilities["Ranged"].IsCharging())
                        {
                            mAbilities["Ranged"].StopCharging();
                        }

                        // Treble fire calls Use on frames 2, 5 and 9. The last argument is true
                        // only for frame 2.
                        if (mCurAnimation.CurFrame == 2 || mCurAnimation.CurFrame == 5 || mCurAnimation.CurFrame == 9)
                        {
                            if (mCurAnimation.ChangedFrame)
                            {
                                mAbilities["Ranged"].Use(gameTime, this, new List<GameObject>(), this.World,
                                    (mCurAnimation.CurFrame == 2));
                                SoundManager.Controller.PlaySound("attack");
                            }
                        }

                        if (mCurAnimation.CurFrame == (mCurAnimation.NumFrames - 1)
                            || (!mCurAnimation.IsRunning() && mCurAnimation.CurFrame == 0))
                        {
                            this.State.changeState((int)GameObjectState.STATE_IDLE);
                        }
                        break;
                    }
                // Go into shockwave animation state
                case (int)PLAYER_STATE.ATTACK_SHOCKWAVE:
                    {
                        this.changeAnimationSequence("Shockwave");

                        // The shockwave fires on frame 15; a successful use counts as a special.
                        if (mCurAnimation.CurFrame == 15 && mCurAnimation.ChangedFrame)
                        {
                            if (mAbilities["Shockwave"].Use(gameTime, this, new List<GameObject>(), this.World))
                            {
                                SoundManager.Controller.PlaySound("Explosion 03");
                                this.mTotalCombosSpecials++;
                            }
                        }

                        if (mCurAnimation.CurFrame == (mCurAnimation.NumFrames - 1)
                            || (!mCurAnimation.IsRunning() && mCurAnimation.CurFrame == 0))
                        {
                            this.State.changeState((int)GameObjectState.STATE_IDLE);
                        }
                        break;
                    }
                // Glancing armor charge state...
                case (int)PLAYER_STATE.CHARGE_GLANCING_ARMOR:
                    {
                        // The glancing armor charge animation comes from the ability itself.
                        // Charging starts only when CanUse allows it, and the cost is paid at the
                        // start.
                        if (!mAbilities["GlancingArmor"].IsCharging() && !mAbilities["GlancingArmor"].IsFullyCharged() &&
                            mAbilities["GlancingArmor"].CanUse(gameTime, this, new List<GameObject>()))
                        {
                            Animation chargeAnimation = mAbilities["GlancingArmor"].GetAnimation("AbilityCharge");
                            this.changeAnimationSequence(chargeAnimation);
                            SoundManager.Controller.PlaySound("UFO Sweep 01");
                            mAbilities["GlancingArmor"].StartCharging(gameTime.TotalGameTime.TotalSeconds);
                            mAbilities["GlancingArmor"].SubtractCost(this);
                        }

                        // State changes to glancing armor use when active ability is released.
                        break;
                    }
                // Glancing armor state
                case (int)PLAYER_STATE.USE_GLANCING_ARMOR:
                    {
                        // The use state plays the Notebomb animation and applies glancing armor to
                        // the player itself on frame 11.
                        this.changeAnimationSequence("Notebomb");

                        if (mAbilities["GlancingArmor"].IsCharging())
                        {
                            mAbilities["GlancingArmor"].StopCharging();
                        }

                        if (mCurAnimation.CurFrame == 11 && mCurAnimation.ChangedFrame)
                        {
                            List<GameObject> targets = new List<GameObject>();
                            targets.Add(this);
                            if (mAbilities["GlancingArmor"].Use(gameTime, this, targets, this.mWorld, false))
                            {
                                SoundManager.Controller.PlaySound("Strong Magnetic Field Loop");
                            }
                        }

                        // If complete, return to idle state.
                        if (mCurAnimation.CurFrame == (mCurAnimation.NumFrames - 1)
                            || (!mCurAnimation.IsRunning() && mCurAnimation.CurFrame == 0))
                        {
                            this.State.changeState((int)GameObjectState.STATE_IDLE);
                        }

                        break;
                    }
                // Ground drill charge state...
                case (int)PLAYER_STATE.CHARGE_GROUND_DRILL:
                    {
                        // Ground drill charging starts without a CanUse check, and the cost is
                        // paid at the start.
                        if (!mAbilities["GroundDrill"].IsCharging() && !mAbilities["GroundDrill"].IsFullyCharged())
                        {
                            Animation chargeAnimation = mAbilities["GroundDrill"].GetAnimation("AbilityCharge");
                            this.changeAnimationSequence(chargeAnimation);
                            // Start charging ground drill regardless of button holding or not.
                            mAbilities["GroundDrill"].StartCharging(gameTime.TotalGameTime.TotalSeconds);
                            mAbilities["GroundDrill"].SubtractCost(this);
                        }
                        break;
                    }
                // Ground drill attack state...
                case (int)PLAYER_STATE.USE_GROUND_DRILL:
                    {
                        this.changeAnimationSequence("GroundDrillStrike");

                        if (mAbilities["GroundDrill"].IsCharging())
                        {
                            mAbilities["GroundDrill"].StopCharging();
                        }

                        // The strike's Use runs once the strike animation ends, then the state
                        // moves on to disengage. CanFlinch blocks flinching in both states.
                        if (mCurAnimation.CurFrame == mCurAnimation.NumFrames - 1
                            || (!mCurAnimation.IsRunning() && mCurAnimation.CurFrame == 0))
                        {
                            this.mAbilities["GroundDrill"].Use(gameTime, this, new List<GameObject>(), this.mWorld, false);
                            this.mTotalCombosSpecials++;
                            SoundManager.Controller.PlaySound("Radio Hit Descent 02");

                            // The animation moves onto disengaging once strike is complete.
                            this.State.changeState((int)PLAYER_STATE.DISENGAGE_GROUND_DRILL);
                        }

                        break;
                    }
                // Ground drill disengage state..
                case (int)PLAYER_STATE.DISENGAGE_GROUND_DRILL:
                    {
                        this.changeAnimationSequence("GroundDrillDisengage");

                        // Return to idle state when complete with animation.
                        if (mCurAnimation.CurFrame == mCurAnimation.NumFrames - 1
                            || (!mCurAnimation.IsRunning() && mCurAnimation.CurFrame == 0))
                        {
                            this.State.changeState((int)GameObjectState.STATE_IDLE);
                        }
                        break;
                    }
                // Go into sonic blast animation state
                case (int)PLAYER_STATE.ATTACK_SONICBLAST:
                    {
                        this.changeAnimationSequence("SonicBlast");

                        // The sonic blast fires on frame 6; a successful use counts as a special.
                        if (mCurAnimation.CurFrame == 6 && mCurAnimation.ChangedFrame)
                        {
                            if (mAbilities["SonicBlast"].Use(gameTime, this, new List<GameObject>(), this.World))
                            {
                                this.mTotalCombosSpecials++;
                                SoundManager.Controller.PlaySound("sonic blast");
                            }
                        }

                        if (mCurAnimation.CurFrame == (mCurAnimation.NumFrames - 1)
                            || (!mCurAnimation.IsRunning() && mCurAnimation.CurFrame == 0))
                        {
                            this.State.changeState((int)GameObjectState.STATE_IDLE);
                        }
                        break;
                    }
                // Go into notebombs animation state
                case (int)PLAYER_STATE.ATTACK_NOTEBOMB:
                    {
                        this.changeAnimationSequence("Notebomb");

                        if (mAbilities["MusicManNoteBomb"].IsCharging())
                        {
                            mAbilities["MusicManNoteBomb"].StopCharging();
                        }

                        // The note bomb fires on frame 11 and counts as a special whatever Use
                        // returns.
                        if (mCurAnimation.CurFrame == 11 && mCurAnimation.ChangedFrame)
                        {
                            mAbilities["MusicManNoteBomb"].Use(gameTime, this, new List<GameObject>(), this.World, false);
                            this.mTotalCombosSpecials++;
                            SoundManager.Controller.PlaySound("UFO Sweep 02");
                        }

                        if (mCurAnimation.CurFrame == (mCurAnimation.NumFrames - 1)
                            || (!mCurAnimation.IsRunning() && mCurAnimation.CurFrame == 0))
                        {
                            this.State.changeState((int)GameObjectState.STATE_IDLE);
                        }
                        break;
                    }
                // Go into notebombs charge animation state
                case (int)PLAYER_STATE.ATTACK_CHARGE_NOTEBOMB:
                    {
                        if (!mAbilities["MusicManNoteBomb"].IsCharging() && !mAbilities["MusicManNoteBomb"].IsFullyCharged())
                        {
                            this.changeAnimationSequence("AbilityCharge");
                            mAbilities["MusicManNoteBomb"].StartCharging(gameTime.TotalGameTime.TotalSeconds);
                            mAbilities["MusicManNoteBomb"].SubtractCost(this);
                        }
                        break;
                    }
                // Go into clear screen animation state
                case (int)PLAYER_STATE.CHEAT_CLEAR_SCREEN:
                    {
                        this.changeAnimationSequence("Shockwave");
                        // The clear screen Use is called on every frame spent in this state, not
                        // on a single frame.
                        mAbilities["ClearScreenPowerup"].Use(gameTime, this, new List<GameObject>(), this.World);

                        if (mCurAnimation.CurFrame == (mCurAnimation.NumFrames - 1)
                            || (!mCurAnimation.IsRunning() && mCurAnimation.CurFrame == 0))
                        {
                            this.State.changeState((int)GameObjectState.STATE_IDLE);
                        }
                        break;
                    }
                }
            }

            #region GameObject Implementation
            /// Run the object, calling appropriate handlers for the current command and state.
            public override void Run(Microsoft.Xna.Framework.GameTime gameTime)
            {
                // Used to trigger death mode on higher difficulty fights
                {
                    // The cast assumes the current game state is a GameRunningState. In the
                    // vengeful death game mode the flag is switched on in every Run.
                    GameState state = mGame.CurGameState;
                    if (((GameRunningState)state).GameMode == GameRunningState.GAME_MODE_VENGEFULDEATH && 
                        mVengefulDeath == false)
                    {
                        mVengefulDeath = true;
                    }
                }

                if (mVengefulDeath)
                {
                    // The death timer drains on every Run while vengeful death is on.
                    UpdateDeathTimer();
                }

                // Clean-up combo point record keeping...
                this.UpdateComboPoints(gameTime);
                // Combo points and chain state are updated before input, so a chain that has timed
                // out is cleared before new presses are handled.
                this.UpdateComboChainState(gameTime);

                // Check for any pending powerups that can be used (finished animation)...
                foreach (Ability a in this.mPendingPowerupQueue)
                {
                    // Each pending powerup is used with the player as both source and target, then
                    // the queue is emptied.
                    a.Use(gameTime, this, this, this.mWorld);
                }
                this.mPendingPowerupQueue.Clear();

                //replentish mana
                if (mState.State != (int)GameObjectState.STATE_HITGROUND && !this.IsDead)
                {
                    // Regeneration pauses while the player is knocked down or dead. Example: with
                    // special energy below maximum, 2 points are added once 2 seconds have passed
                    // since the last gain; health gains 2 every 5 seconds.
                    if (this.mSpecialEnergy < this.mMaxSpecialEnergy)
                    {
                        if (gameTime.TotalGameTime.TotalSeconds - mLastSpecialEnergyUpdate >= this.mSpecialEnergyUpdateInterval)
                        {
                            AdjustPowerLevel(GameUnitPower.SpecialEnergy, this.mSpecialEnergyUpdateAmount);
                            mLastSpecialEnergyUpdate = gameTime.TotalGameTime.TotalSeconds;
                        }
                    }
                    if (this.mCurHealth < this.mMaxHealth)
                    {
                        if (gameTime.TotalGameTime.TotalSeconds - mLastHPUpdate >= this.mHPUpdateInterval)
                        {
                            AdjustHealth(this.mHPUpdateAmount);
                            mLastHPUpdate = gameTime.TotalGameTime.TotalSeconds;
                        }
                    }
                }

                // Handle input for the player unless in a state that freezes it...
                if (!this.IsDead)
                {
                    // Input is handled only in the running game state with the safe point menu
                    // hidden. Otherwise the player is stopped and set to idle on every frame.
                    GameState gameState = this.mGame.CurGameState;
                    // Disable standard key controls dialog is open
                    if (gameState is GameRunningState && !((GameRunningState)gameState).IsSafePointMenuShowing())
                    {
                        // Handlers fire here, before base.Run, so state changes requested by input
                        // take effect in this frame's update.
                        this.mControlMap.HandleInput(this.mInputManager, gameTime);
                    }
                    else
                    {
                        SetXVelocity(0);
                        SetYVelocity(0);
                        State.changeState((int)GameObjectState.STATE_IDLE);
                    }
                }

                // The animation progresses once per frame in GameObject.Update, after Think.

                //base implementation of run
                base.Run(gameTime);
            }

            /// Draw the game unit.
            public override void Draw()
            {
                // Drawing is left entirely to the base class.
                base.Draw();
            }

            /// Change the currently active animation sequence.
            public override bool changeAnimationSequence(string newSequenceName)
            {
                // Every animation change resets the scale to PLAYER_SPRITE_SCALE, overriding
                // per-animation scales such as Punch's 0.25.
                bool success = base.changeAnimationSequence(newSequenceName);

                // Set the scale back to normal if being changed...
                mCurAnimation.Scale = PLAYER_SPRITE_SCALE;

                return success;
            }

            /// Change the currently active animation sequence.
            public override bool changeAnimationSequence(Animation animation)
            {
                bool success = base.changeAnimationSequence(animation);

                // Set the scale back to normal if being changed...
                mCurAnimation.Scale = PLAYER_SPRITE_SCALE;

                return success;
            }

            /// Get the current level of one of the unit's powers.
            public override int GetPowerLevel(GameUnitPower powerType)
            {
                switch (powerType)
                {
                    case GameUnitPower.DeathEnergy:
                        return this.mDeathEnergy;
                    case GameUnitPower.SpecialEnergy:
                        return this.mSpecialEnergy;
                    case GameUnitPower.Armor:
                        return this.mArmor;
                    default:
                        return 0;
                }
            }

            /// Directly set one of the unit's power levels.
            public override void SetPowerLevel(GameUnitPower powerType, int amount)
            {
                // Special energy is capped at the maximum but not kept above zero, armor is kept
                // at zero or more but has no cap, and death energy is stored unchecked.
                switch (powerType)
                {
                    case GameUnitPower.DeathEnergy:
                        this.mDeathEnergy = amount;
                        break;
                    case GameUnitPower.SpecialEnergy:
                        this.mSpecialEnergy = amount;

                        if (this.mSpecialEnergy > this.mMaxSpecialEnergy)
                            this.mSpecialEnergy = this.mMaxSpecialEnergy;
                        break;
                    case GameUnitPower.Armor:
                        this.mArmor = amount;
                        if (this.mArmor < 0)
                            this.mArmor = 0;
                        break;
                }
            }

            /// Get the maximum level that can be achieved by one of the unit's powers.
            /// Return 0 if this unit doesn't have that kind of power.
            public override int GetMaxPowerLevel(GameUnitPower powerType)
            {
                // Only special energy has a maximum here; every other power returns 0.
                switch (powerType)
                {
                    case GameUnitPower.SpecialEnergy:
                        return this.mMaxSpecialEnergy;
                }
                return 0;
            }

            /// Adjust one of the unit's power levels; pass negative amounts to subtract.
            public override void AdjustPowerLevel(GameUnitPower powerType, int amount)
            {
                switch (powerType)
                {
                    case GameUnitPower.DeathEnergy:
                        // Death energy gains are scaled by the death energy multiplier, and losses
                        // are applied unscaled. The cast to int drops any fraction.
                        int damt = (int)(amount * ((amount > 0) ? this.GetMultiplierValue(PlayerMultiplier.DeathEnergy) : 1));
                        
                        // Each active power-gain effect can change the amount in turn, in list
                        // order.
                        foreach (Effect e in this.mCurEffects)
                        {
                            if (e is IPowerGainModifierEffect)
                                damt = ((IPowerGainModifierEffect)e).ModifyPowerGain(powerType, damt);
                        }

                        // Only gains raise the score. Example: 10 death energy with a multiplier
                        // of 1.25 gives 12, and the score rises by 12 × 4 × 1.0 = 48.
                        this.mDeathEnergy += damt;
                        if (damt > 0)
                            this.mScore += (int)(damt * PLAYER_DEATH_ENERGY_TO_SCORE
                                * this.GetMultiplierValue(PlayerMultiplier.Score));
                        break;
                    case GameUnitPower.SpecialEnergy:
                        // Effects adjust special energy first, then the result is kept between 0
                        // and the maximum.
                        foreach (Effect e in this.mCurEffects)
                        {
                            if (e is IPowerGainModifierEffect)
                                amount = ((IPowerGainModifierEffect)e).ModifyPowerGain(powerType, amount);
                        }

                        this.mSpecialEnergy += amount;

                        if (this.mSpecialEnergy > this.mMaxSpecialEnergy)
                            this.mSpecialEnergy = this.mMaxSpecialEnergy;
                        if (this.mSpecialEnergy < 0)
                            this.mSpecialEnergy = 0;
                        break;
                    case GameUnitPower.Armor:
                        this.mArmor += amount;
                        if (this.mArmor < 0)
                            this.mArmor = 0;
                        break;
                }
            }

            /// Adjust one of the player's stats (max HP, max Special Energy, etc.)
            public void AdjustPlayerStat(string statId, float amount)
            {
                // Stats are named by string; an unknown id is ignored, and amounts are truncated
                // to int.
                if (statId.Equals("HPRegenAmount"))
                {
                    this.mHPUpdateAmount += (int)amount;
                }
                else if (statId.Equals("SpecialEnergyRegenAmount"))
                {
                    this.mSpecialEnergyUpdateAmount += (int)amount;
                }
                else if (statId.Equals("MaxHP"))
                {
                    // Raising maximum health also heals by the same amount, so the player does not
                    // appear to lose health.
                    this.mMaxHealth += (int)amount;
                    AdjustHealth((int)amount);
                }
                else if (statId.Equals("MaxSpecialEnergy"))
                {
                    // Raising maximum special energy also grants that much energy, through
                    // AdjustPowerLevel with its clamping and effects.
                    this.mMaxSpecialEnergy += (int)amount;
                    AdjustPowerLevel(GameUnitPower.SpecialEnergy, (int)amount);
                }
                else if (statId.Equals("BlockToSpecialEnergy"))
                {
                    this.mBlockToSpecialEnergy += (int)amount;
                }
            }
            #endregion

            #region Score
         
            /// Player Score (internal class)
            public class PlayerScore
            {
                /// <summary>
                /// Holds the parts of the level score that GetScore fills in.
                /// </summary>
                public int BaseScore { get; set; }
                public int SurvivalScore { get; set; }
                public int ExecutionScore { get; set; }

                public int TotalScore { get; set; }
                public PlayerScore()
                {
                    this.BaseScore = 0;
                    this.SurvivalScore = 0;
                    this.ExecutionScore = 0;
                    this.TotalScore = 0;
                }
            }

            public int Score
            {
                get
                {
                    return this.mScore;
                }
                set
                {
                    // The score cannot be set below zero.
                    this.mScore = value;

                    if (this.mScore < 0)
                        this.mScore = 0;
                }
            }

            public int ComboPoints
            {
                get
                {
                    return this.mComboPoints;
                }
                set
                {
                    // Combo points cannot be set below zero.
                    this.mComboPoints = value;

                    if (this.mComboPoints < 0)
                        this.mComboPoints = 0;
                }
            }

            public PlayerScore GetScore()
            {
                // Survival is 2000 minus 1.5 per point of damage, clamped to 0–2000; for example,
                // 400 damage gives 1400. Execution gives 5 per point of death energy above 500
                // plus 25 per special; for example, 700 death energy and 10 specials give 1000 +
                // 250 = 1250.
                PlayerScore score = new PlayerScore();

                // Get player's base score from killing enemies...
                score.BaseScore = this.mScore;

                // Compute player's score based on survival of the level
                score.SurvivalScore = (int)MathHelper.Clamp(2000 - (mTotalDamageTaken * 1.5f), 0, 2000);

                // Compute player's score based on how many tricks they did during the level...
                score.ExecutionScore = (5 * System.Math.Max(0, mDeathEnergy - 500)) + (25 * mTotalCombosSpecials);

                // Compute total score
                score.TotalScore = score.BaseScore + score.SurvivalScore + score.ExecutionScore;

                return score;
            }

            #endregion

            /// Checks whether the active ability's use animation is currently running.
            public bool IsCastingActiveAbility()
            {
                // The player counts as casting only when the active ability has a "Use" animation
                // that is running.
                if (mActiveAbility == null)
                {
                    return false;
                }

                Animation useAnimation = mActiveAbility.GetAnimation("Use");
                if (useAnimation != null && useAnimation.IsRunning())
                {
                    return true;
                }
                return false;
            }

            #region Active Ability Item Modifiers
            /// <summary>
            /// Selects which multiplier AdjustMultiplier and GetMultiplierValue act on.
            /// </summary>
            public enum PlayerMultiplier
            {
                Score,
                DeathEnergy,
            };
            #endregion

            #region Events
            public enum PLAYER_STATE
            {
                /// <summary>
                /// Numbering starts at GameUnit.UNIT_STATE.NEXT, so player states follow the base
                /// unit states without overlapping them. The values are cast to int wherever they
                /// reach the state machine.
                /// </summary>
                ATTACK_CROSS                = GameUnit.UNIT_STATE.NEXT,
                ATTACK_SECOND_CROSS,
                ATTACK_UPPERCUT,
                ATTACK_TREBLE_FIRE,
                ATTACK_CHARGE_TREBLE_FIRE,
                ATTACK_SHOCKWAVE,
                ATTACK_SONICBLAST,
                ATTACK_NOTEBOMB,
                ATTACK_CHARGE_NOTEBOMB,
                ATTACK_BACKHAND,
                ATTACK_TIGERKNEE,
                ATTACK_CHARGE_MUGGING,
                ATTACK_MUGGING_DASH,
                ATTACK_FLIPKICK,
                CHARGE_GLANCING_ARMOR,
                USE_GLANCING_ARMOR,
                CHARGE_GROUND_DRILL,
                USE_GROUND_DRILL,
                DISENGAGE_GROUND_DRILL,
                CHEAT_CLEAR_SCREEN,

                /// <summary>
                /// First value after the player states.
                /// </summary>
                PLAYER_STATE_NEXT,
            };

            /// Handle using the player's top powerup in inventory.
            public void PowerupUseHandler(ControlMap.ControlMapEntry binding, ControlMap.ControlMapEntry.HandlerType eventType, GameTime gameTime)
            {
                // No input for these events if dead!
                if (this.IsDead)
                {
                    return;
                }

                if (eventType == ControlMap.ControlMapEntry.HandlerType.Pressed)
                {
                    // Left, up, right and down select slots 0 to 3. Any other binding id falls
                    // back to slot 0.
                    int selectedPowerup = 0;

                    if (binding.Id.Equals("PowerupUseLeft"))
                    {
                        selectedPowerup = 0;
                    }
                    else if (binding.Id.Equals("PowerupUseUp"))
                    {
                        selectedPowerup = 1;
                    }
                    else if (binding.Id.Equals("PowerupUseRight"))
                    {
                        selectedPowerup = 2;
                    }
                    else if (binding.Id.Equals("PowerupUseDown"))
                    {
                        selectedPowerup = 3;
                    }

                    UseSelectedPowerup(selectedPowerup, gameTime);
                }
            }

            /// Integrate movement X axis control handler.
            public void IntegrateMoveXControlHandler(ControlMap.ControlMapEntry binding)
            {
                // Sets the axis flag first. Any move cancels a charge in progress. After two
                // recorded punches with a Punch target in range, a press leads to a tiger knee or
                // a backhand. Otherwise the player may start running from idle, run or block.
                ControlMap.ControlMapHandlerDelegate pressedhandler = delegate(ControlMap.ControlMapEntry entry, ControlMap.ControlMapEntry.HandlerType handlerType, GameTime gametime)
                {
                    // Can't move while dead...
                    if (IsDead)
                        return;

                    if (binding.Id.Equals("MoveLeft"))
                    {
                        this.mInputLeft = true;
                    }
                    else if (binding.Id.Equals("MoveRight"))
                    {
                        this.mInputRight = true;
                    }

                    // Example: facing right (Direction.X > 0) and pressing right makes
                    // holdingOpposite true, which gives a tiger knee; pressing left gives a
                    // backhand.
                    bool holdingInAttackDir = (Direction.X > 0 && mInputLeft) ||
                        (Direction.X < 0 && mInputRight);
                    bool holdingOpposite = (Direction.X > 0 && mInputRight) ||
                        (Direction.X < 0 && mInputLeft);

                    // Jam player out from charging special...
                    if (this.mActiveAbility != null && this.mActiveAbility.IsCharging() == true)
                    {
                        // Stopping the charge and forcing idle means the release handler later
                        // finds no charge input to release.
                        this.mActiveAbility.StopCharging();
                        this.State.forceStateChange((int)GameObjectState.STATE_IDLE);
                        return;
                    }
                    // Performing tiger knee...
                    else if (holdingOpposite && this.mAbilities["Punch"].getAbilityTargets(this).Count > 0
                        && mLastUsedAbilities[0] == "Punch" && mLastUsedAbilities[1] == "Punch")
                    {
                        // The special consumes the punch history, so another two punches are
                        // needed for the next one.
                        this.State.changeState((int)PLAYER_STATE.ATTACK_TIGERKNEE);
                        ResetLastUsedAbilities();
                        return;
                    }
                    // Performing back-handed strike...
                    else if (holdingInAttackDir && this.mAbilities["Punch"].getAbilityTargets(this).Count > 0
                        && mLastUsedAbilities[0] == "Punch" && mLastUsedAbilities[1] == "Punch")
                    {
                        this.State.changeState((int)PLAYER_STATE.ATTACK_BACKHAND);
                        ResetLastUsedAbilities();
                        return;
                    }
                    else if (this.State.State != (int)GameObjectState.STATE_IDLE &&
                        this.State.State != (int)GameObjectState.STATE_RUN &&
                        this.State.State != (int)GameObjectState.STATE_BLOCK)
                    {
                        return;
                    }
                    this.State.changeState((int)GameObjectState.STATE_RUN);
                };

                // While the key is held, an idle player is put back into running, for example
                // after an attack ends with the direction still held.
                ControlMap.ControlMapHandlerDelegate downhandler = delegate(ControlMap.ControlMapEntry entry, ControlMap.ControlMapEntry.HandlerType handlerType, GameTime gameTime)
                {
                    if (this.State.State == (int)GameObjectState.STATE_IDLE)
                        this.State.changeState((int)GameObjectState.STATE_RUN);
                };

                // Releasing the key clears only its own flag; STATE_RUN in Think then stops the
                // player once no flag is left.
                ControlMap.ControlMapHandlerDelegate uphandler = delegate(ControlMap.ControlMapEntry entry, ControlMap.ControlMapEntry.HandlerType handlerType, GameTime gameTime)
                {
                    if (binding.Id.Equals("MoveLeft"))
                    {
                        this.mInputLeft = false;
                    }
                    else if (binding.Id.Equals("MoveRight"))
                    {
                        this.mInputRight = false;
                    }
                };

                binding.AddHandler(ControlMap.ControlMapEntry.HandlerType.Pressed, pressedhandler);
                binding.AddHandler(ControlMap.ControlMapEntry.HandlerType.Down, downhandler);
                binding.AddHandler(ControlMap.ControlMapEntry.HandlerType.Up, uphandler);
                this.mControlMap.AddBinding(binding);
            }

            /// Integrate movement Y axis control handler.
            public void IntegrateMoveYControlHandler(ControlMap.ControlMapEntry binding)
            {
                // Works like the X-axis handler, but the follow-up is an uppercut on pressing up
                // after two punches, and running can start only from idle or run.
                ControlMap.ControlMapHandlerDelegate pressedhandler = delegate(ControlMap.ControlMapEntry entry, ControlMap.ControlMapEntry.HandlerType handlerType, GameTime gameTime)
                {
                    // Can't move while dead...
                    if (IsDead)
                        return;

                    if (binding.Id.Equals("MoveUp"))
                    {
                        this.mInputUp = true;
                    }
                    else if (binding.Id.Equals("MoveDown"))
                    {
                        this.mInputDown = true;
                    }

                    // Jam player out from charging special...
                    if (this.mActiveAbility != null && this.mActiveAbility.IsCharging() == true)
                    {
                        this.mActiveAbility.StopCharging();
                        this.State.forceStateChange((int)GameObjectState.STATE_IDLE);
                        return;
                    }
                    // Performing uppercut special...
                    else if (this.mInputUp == true && this.mLastUsedAbilities[0] == "Punch" && this.mLastUsedAbilities[1] == "Punch")
                    {
                        // The second argument is 6 minus the current frame, the same expression
                        // PhysicalAttackHandler uses for the second cross.
                        this.State.changeState((int)PLAYER_STATE.ATTACK_UPPERCUT, 6 - this.mCurAnimation.CurFrame);
                        ResetLastUsedAbilities();
                        return;
                    }
                    else if (this.State.State != (int)GameObjectState.STATE_IDLE &&
                        this.State.State != (int)GameObjectState.STATE_RUN)
                    {
                        return;
                    }
                    this.State.changeState((int)GameObjectState.STATE_RUN);
                };

                // Puts an idle, living player back into running while the key is held.
                ControlMap.ControlMapHandlerDelegate downhandler = delegate(ControlMap.ControlMapEntry entry, ControlMap.ControlMapEntry.HandlerType handlerType, GameTime gameTime)
                {
                    if (this.State.State == (int)GameObjectState.STATE_IDLE && !IsDead)
                        this.State.changeState((int)GameObjectState.STATE_RUN);
                };

                ControlMap.ControlMapHandlerDelegate uphandler = delegate(ControlMap.ControlMapEntry entry, ControlMap.ControlMapEntry.HandlerType handlerType, GameTime gameTime)
                {
                    if (binding.Id.Equals("MoveUp"))
                    {
                        this.mInputUp = false;
                    }
                    else if (binding.Id.Equals("MoveDown"))
                    {
                        this.mInputDown = false;
                    }
                };

                binding.AddHandler(ControlMap.ControlMapEntry.HandlerType.Pressed, pressedhandler);
                binding.AddHandler(ControlMap.ControlMapEntry.HandlerType.Down, downhandler);
                binding.AddHandler(ControlMap.ControlMapEntry.HandlerType.Up, uphandler);
                this.mControlMap.AddBinding(binding);
            }

            /// <summary>
            /// Ignored during a safe point cutscene, while stunned or when dead. From idle or run a
            /// press starts a cross if Punch can be used; during a cross outside a chain it queues
            /// the second cross.
            /// </summary>
            public void PhysicalAttackHandler(ControlMap.ControlMapEntry binding, ControlMap.ControlMapEntry.HandlerType eventType, GameTime gameTime)
            {
                // Cutscene, don't allow user to control character.
                if (mWorld.HasSafePointCrystal())
                {
                    return;
                }

                if (IsStunned())
                {
                    return;
                }

                // Don't allow input if dead...
                if (IsDead)
                {
                    return;
                }

                if (this.State.State == (int)GameObjectState.STATE_IDLE ||
                    this.State.State == (int)GameObjectState.STATE_RUN)
                {
                    if (!this.mAbilities["Punch"].CanUse(gameTime, this, new List<GameObject>()))
                    {
                        return;
                    }
                    this.State.changeState((int)PLAYER_STATE.ATTACK_CROSS);
                }
                else if (this.State.State == (int)PLAYER_STATE.ATTACK_CROSS)
                {
                    if (!this.mAbilities["Punch"].CanUse(gameTime, this, new List<GameObject>()))
                    {
                        return;
                    }
                    // If not the part of combo chain mode...
                    if (!IsComboChain())
                    {
                        // During a chain, extra presses are ignored here; the ATTACK_CROSS case in
                        // Think drives the follow-ups.
                        this.State.changeState((int)PLAYER_STATE.ATTACK_SECOND_CROSS,
                            (6 - this.mCurAnimation.CurFrame));
                    }
                }
            }

            /// <summary>
            /// Starts a backhand directly from idle or run, after the same cutscene, stun, death
            /// and CanUse checks as the other attack handlers.
            /// </summary>
            public void BackhandAttackHandler(ControlMap.ControlMapEntry binding,
                ControlMap.ControlMapEntry.HandlerType eventType, GameTime gameTime)
            {
                // Cutscene, don't allow user to control character.
                if (mWorld.HasSafePointCrystal())
                {
                    return;
                }

                if (IsStunned())
                {
                    return;
                }

                // Don't allow input if dead...
                if (IsDead)
                {
                    return;
                }

                if (!this.mAbilities["Backhand"].CanUse(gameTime, this, new List<GameObject>()))
                {
                    return;
                }

                if (this.State.State == (int)GameObjectState.STATE_IDLE ||
                    this.State.State == (int)GameObjectState.STATE_RUN)
                {
                    this.State.changeState((int)PLAYER_STATE.ATTACK_BACKHAND);
                }
            }

            /// <summary>
            /// Starts a tiger knee directly from idle or run, after the cutscene, stun, death and
            /// CanUse checks.
            /// </summary>
            public void TigerKneeAttackHandler(ControlMap.ControlMapEntry binding,
                ControlMap.ControlMapEntry.HandlerType eventType, GameTime gameTime)
            {
                // Cutscene, don't allow user to control character.
                if (mWorld.HasSafePointCrystal())
                {
                    return;
                }

                if (IsStunned())
                {
                    return;
                }

                // Don't allow input if dead...
                if (IsDead)
                {
                    return;
                }

                if (!this.mAbilities["TigerKnee"].CanUse(gameTime, this, new List<GameObject>()))
                {
                    return;
                }

                if (this.State.State == (int)GameObjectState.STATE_IDLE ||
                    this.State.State == (int)GameObjectState.STATE_RUN)
                {
                    this.State.changeState((int)PLAYER_STATE.ATTACK_TIGERKNEE);
                }
            }

            /// <summary>
            /// Starts a flip kick directly from idle or run, after the cutscene, stun, death and
            /// CanUse checks.
            /// </summary>
            public void FlipkickAttackHandler(ControlMap.ControlMapEntry binding,
                ControlMap.ControlMapEntry.HandlerType eventType, GameTime gameTime)
            {
                // Cutscene, don't allow user to control character.
                if (mWorld.HasSafePointCrystal())
                {
                    return;
                }

                if (IsStunned())
                {
                    return;
                }

                // Don't allow input if dead...
                if (IsDead)
                {
                    return;
                }

                if (!this.mAbilities["Flipkick"].CanUse(gameTime, this, new List<GameObject>()))
                {
                    return;
                }

                if (this.State.State == (int)GameObjectState.STATE_IDLE ||
                    this.State.State == (int)GameObjectState.STATE_RUN)
                {
                    this.State.changeState((int)PLAYER_STATE.ATTACK_FLIPKICK);
                }
            }

            // Charged versions of abilities use a delegate because they're dependent upon how long
            // the player holds down the ability button.
            public void SpecialAttackChargedHandler(ControlMap.ControlMapEntry binding,
                ControlMap.ControlMapEntry.HandlerType eventType, GameTime gameTime)
            {
                // Cutscene, don't allow user to control character.
                if (mWorld.HasSafePointCrystal())
                {
                    return;
                }

                // The Ranged CanUse check comes before the stun and death checks here.
                if (!this.mAbilities["Ranged"].CanUse(gameTime, this, new List<GameObject>()))
                {
                    return;
                }

                if (IsStunned())
                {
                    return;
                }

                // Don't allow input if dead...
                if (IsDead)
                {
                    return;
                }

                // From any other state, treble fire is queued with the number of frames left in
                // the current animation; for example, frame 4 of a 12-frame animation passes 8.
                if (this.State.State != (int)GameObjectState.STATE_IDLE &&
                    this.State.State != (int)GameObjectState.STATE_RUN &&
                    this.State.State != (int)PLAYER_STATE.ATTACK_CHARGE_TREBLE_FIRE)
                {
                    // Let the current animation finish before firing.
                    this.State.changeState((int)PLAYER_STATE.ATTACK_TREBLE_FIRE, this.mCurAnimation.NumFrames - this.mCurAnimation.CurFrame);
                }
                else
                {
                    // From idle, run or ranged charging, treble fire replaces the state
                    // immediately.
                    this.State.forceStateChange((int)PLAYER_STATE.ATTACK_TREBLE_FIRE);
                }
            }

            /// <summary>
            /// Enters the ranged charge state from idle or run, after the cutscene, stun, death and
            /// CanUse checks.
            /// </summary>
            public void SpecialAttackHandler(ControlMap.ControlMapEntry binding, ControlMap.ControlMapEntry.HandlerType eventType, GameTime gameTime)
            {
                // Cutscene, don't allow user to control character.
                if (mWorld.HasSafePointCrystal())
                {
                    return;
                }

                if (IsStunned())
                {
                    return;
                }

                // Don't allow input if dead...
                if (IsDead)
                {
                    return;
                }

                if (!this.mAbilities["Ranged"].CanUse(gameTime, this, new List<GameObject>()))
                {
                    return;
                }
                if (this.State.State == (int)GameObjectState.STATE_IDLE ||
                    this.State.State == (int)GameObjectState.STATE_RUN)
                {
                    this.State.changeState((int)PLAYER_STATE.ATTACK_CHARGE_TREBLE_FIRE);
                }
            }

            /// <summary>
            /// Single-press binding: after the cutscene, stun and CanUse checks, a press enters the
            /// given state immediately from idle or run; from any other state it passes the number
            /// of frames left in the current animation.
            /// </summary>
            public void AddAbilityBinding(ControlMap.ControlMapEntry binding, int state, Ability ability)
            {
                // Anonymous function...
                ControlMap.ControlMapHandlerDelegate handleFunction = delegate(ControlMap.ControlMapEntry entry, ControlMap.ControlMapEntry.HandlerType eventType, GameTime gameTime)
                {
                    // Cutscene, don't allow user to control character.
                    if (mWorld.HasSafePointCrystal())
                    {
                        return;
                    }

                    if (IsStunned())
                    {
                        return;
                    }

                    if (!ability.CanUse(gameTime, this, new List<GameObject>()))
                    {
                        return;
                    }

                    if (this.State.State != (int)GameObjectState.STATE_IDLE &&
                        this.State.State != (int)GameObjectState.STATE_RUN)
                    {
                        // Do partial animation to complete the ability, but don't require starting it over (otherwise it won't look consistent)...
                        this.State.changeState(state,
                            (this.mCurAnimation.NumFrames - this.mCurAnimation.CurFrame));
                    }
                    else
                        this.State.changeState(state);
                };

                binding.AddHandler(ControlMap.ControlMapEntry.HandlerType.Pressed, handleFunction);
                mControlMap.AddBinding(binding);
            }

            /// <summary>
            /// Chargeable binding: the press records the ability as active and enters chargeState
            /// from idle or run, and the release enters state. The Think cases for the charge
            /// states start charging and pay the cost.
            /// </summary>
            public void AddAbilityBinding(ControlMap.ControlMapEntry binding, int state, int chargeState, Ability ability)
            {
                // Anonymous function for unchargable abilities, based on pressing button only.
                ControlMap.ControlMapHandlerDelegate handleFunction = delegate(ControlMap.ControlMapEntry entry, ControlMap.ControlMapEntry.HandlerType eventType, GameTime gameTime)
                {
                    // Cutscene, don't allow user to control character.
                    if (mWorld.HasSafePointCrystal())
                    {
                        return;
                    }

                    if (IsStunned())
                    {
                        return;
                    }

                    // Don't allow input if dead...
                    if (IsDead)
                    {
                        return;
                    }

                    if (!ability.CanUse(gameTime, this, new List<GameObject>()))
                    {
                        return;
                    }

                    // A second press while a charge button is already held is ignored.
                    if (this.mInputChargeSpecial)
                    {
                        return;
                    }

                    // The flag and the active ability are set even when the state check below
                    // blocks the charge state, so the matching release is still handled.
                    this.mInputChargeSpecial = true;
                    this.mActiveAbility = ability;

                    if (this.State.State != (int)GameObjectState.STATE_IDLE &&
                        this.State.State != (int)GameObjectState.STATE_RUN)
                    {
                        return;
                    }
                    this.State.changeState(chargeState);
                };

                // Anonymous function for chargeable abilities, based on what state the button is currently in.
                ControlMap.ControlMapHandlerDelegate handleButtonUp = delegate(ControlMap.ControlMapEntry entry, ControlMap.ControlMapEntry.HandlerType eventType, GameTime gameTime)
                {
                    // The release is cancelled if it belongs to a different ability, if no charge
                    // press was recorded, during a cutscene, while stunned or dead, or when CanUse
                    // fails.
                    bool canRelease = true;

                    // Only the ability that was being charged can be released.
                    if (!this.mActiveAbility.Equals(ability))
                    {
                        canRelease = false;
                    }

                    if (!this.mInputChargeSpecial)
                    {
                        canRelease = false;
                    }
                    // The charge flag is cleared whatever the outcome, so the next press can start
                    // a new charge.
                    this.mInputChargeSpecial = false;

                    // Cutscene, don't allow user to control character.
                    if (mWorld.HasSafePointCrystal())
                    {
                        canRelease = false;
                    }

                    // Can't release button if player is dead or hit stunned...
                    if (IsStunned() || IsDead)
                    {
                        // Try to release charge if in the middle of charging...
                        if ((this.mActiveAbility == ability))
                        {
                            // A stunned or dead player loses the charge of the ability being
                            // charged.
                            this.mActiveAbility.ResetCharge();
                        }
                        canRelease = false;
                    }

                    // A dead player returns here, before the state is forced to idle.
                    if (IsDead)
                    {
                        return;
                    }

                    // Can't release button if some abilities are on cooldown...
                    if (!ability.CanUse(gameTime, this, new List<GameObject>(), false))
                    {
                        canRelease = false;
                    }

                    if (!canRelease)
                    {
                        // A cancelled release throws away the charge and forces idle, so the
                        // player never stays stuck in a charge state.
                        ability.ResetCharge();
                        this.State.forceStateChange((int)GameObjectState.STATE_IDLE);
                        return;
                    }

                    // Release the button to do attack the same time the animation completes!
                    if (this.State.State != (int)GameObjectState.STATE_IDLE &&
                        this.State.State != (int)GameObjectState.STATE_RUN &&
                        this.State.State != chargeState)
                    {
                        return;
                    }
                    // The release enters the use state only from idle, run or this binding's own
                    // charge state; from any other state it is ignored.
                    this.State.changeState(state);
                };


                binding.AddHandler(ControlMap.ControlMapEntry.HandlerType.Pressed, handleFunction);
                binding.AddHandler(ControlMap.ControlMapEntry.HandlerType.Up, handleButtonUp);
                mControlMap.AddBinding(binding);
            }

            /// <summary>
            /// Empty handler; it does nothing when called.
            /// </summary>
            public void UseAbilityControlHandler(ControlMap.ControlMapEntry binding, ControlMap.ControlMapEntry.HandlerType eventType, GameTime gameTime)
            {
            }

            // Behaviors for the player when the level loads.
            public void LevelLoaded()
            {
                // Reset velocity.
                SetXVelocity(0);
                SetYVelocity(0);

                // Indicate player in teleporting state until teleport animation ends...
                mPosition.X = this.World.PlayerStart.X;
                mPosition.Y = this.World.PlayerStart.Y;
                // The position is set from the level's start point before the bounding box is
                // rebuilt from it.
                SetBoundingBoxFromPosition();

                // The teleport entry state lasts one Think and then becomes idle.
                this.State.forceStateChange((int)GameObjectState.STATE_ENTER_TELEPORT);

                // Each level load empties special energy, restores full health, restarts the idle
                // animation and clears all held-input flags.
                mSpecialEnergy = 0;

                // Reset animation state.
                mCurAnimation = mAnimations["Idle"];
                mCurAnimation.Reset();
                mCurAnimation.Start();

                // Reset health.
                mCurHealth = mMaxHealth;

                // Reset input.
                mInputLeft = mInputRight = mInputUp = mInputDown = mInputChargeSpecial = false;

                // Loading the sandfactory level is a full reset: score, stats, multipliers,
                // powerups, effects, ability settings and learned abilities all go back to their
                // starting values.
                if (mWorld.GetCurLevel().LevelId == "sandfactory")
                {
                    mDeathEnergy = 0;
                    mScore = 0;
                    mTotalCombosSpecials = 0;
                    mTotalDamageTaken = 0;
                    mBlockToSpecialEnergy = 0;

                    mArmor = 0;
                    mCurHealth = mMaxHealth = Player.PLAYER_INITIAL_MAX_HEALTH;
                    mMaxSpecialEnergy = Player.PLAYER_INITIAL_MAX_SPECIALENERGY;
                    mSpecialEnergyUpdateAmount = Player.PLAYER_INITIAL_SPECIALENERGY_UPDATE_AMOUNT;
                    mHPUpdateAmount = Player.PLAYER_INITIAL_HP_UPDATE_AMOUNT;
                    mScoreMultiplier = Player.PLAYER_INITIAL_SCORE_MULTIPLIER;
                    mDeathEnergyMultiplier = Player.PLAYER_INITIAL_DE_MULTIPLIER;

                    mPowerupQueue.Clear();
                    mCurEffects.Clear();

                    foreach (KeyValuePair<string, Animation> kvp in this.mAnimations)
                    {
                        kvp.Value.Reset();
                    }

                    mAbilities["Punch"].RemoveEffect("StunEffect");
                    // Ability effect settings are stored as strings in their config properties, so
                    // the starting values are written back as strings.
                    mAbilities["Punch"].GetEffectConfig("MeleeAttackEffect").Properties["Damage"] = "8";
                    mAbilities["Ranged"].GetEffectConfig("RangedAttackEffect").Properties["MinProjectileCount"] = "1";
                    mAbilities["Ranged"].GetEffectConfig("RangedAttackEffect").Properties["Damage"] = "8";

                    mBlockToSpecialEnergy = 0;

                    if (mGame.CurGameState is GameRunningState)
                    {
                        ((GameRunningState)mGame.CurGameState).ResetSafePointMenus();
                    }

                    // Relocks the six abilities the constructor starts locked, and removes any
                    // bindings that LearnAbility(string) added for them.
                    UnLearnAbility("Shockwave");
                    UnLearnAbility("SonicBlast");
                    UnLearnAbility("GlancingArmor");
                    UnLearnAbility("MusicManNoteBomb");
                    UnLearnAbility("Mugging");
                    UnLearnAbility("GroundDrill");
                }
            }

            /// Start vengeful death mode.
            public void StartVengefulDeathMode()
            {
                // Vengeful death makes the player invulnerable with unlimited energy and restores
                // health before returning to idle.
                this.mVengefulDeath = true;
                this.mInvulnerable = true;
                this.mUnlimitedEnergy = true;
                ResetHealth();
                this.State.forceStateChange((int)GameObjectState.STATE_IDLE);
            }

            /// End vengeful death mode.
            public void EndVengefulDeathMode(bool success)
            {
                // Ending the mode always removes invulnerability and unlimited energy.
                this.mInvulnerable = false;
                this.mVengefulDeath = false;
                this.mUnlimitedEnergy = false;
                if (success)
                {
                    // Subtracting the timer from itself gives zero, so the timer is then exactly
                    // TIME_DEATHMODE_INITIAL. Success also refills special energy.
                    this.RemainingDeathTime = this.RemainingDeathTime.Subtract(this.RemainingDeathTime);
                    this.RemainingDeathTime = this.RemainingDeathTime.Add(TIME_DEATHMODE_INITIAL);
                    this.mSpecialEnergy = this.mMaxSpecialEnergy;

                    this.State.forceStateChange((int)GameObjectState.STATE_IDLE);
                }
                else
                {
                    // Failure empties special energy and puts the player back into the dead state.
                    mSpecialEnergy = 0;
                    this.State.forceStateChange((int)GameObjectState.STATE_DEAD);
                }
            }

            /// Do updates related to death mode.
            protected void UpdateDeathTimer()
            {
                if (this.mVengefulDeath)
                {
                    // Each Run drains 10 milliseconds per death; with 3 deaths that is 30 ms per
                    // Run, and with no deaths nothing drains.
                    this.RemainingDeathTime = this.RemainingDeathTime.Subtract(
                        new TimeSpan(0, 0, 0, 0, 10 * this.mNumDeaths));
                }
            }

            public void AddToDeathTimer(int milliseconds)
            {
                // Adds the milliseconds, then clamps the total to TIME_DEATHMODE_MAX. Example: 18
                // s plus 5000 ms gives 23 s, which becomes 20 s.
                this.RemainingDeathTime = this.RemainingDeathTime.Add(new TimeSpan(0, 0, 0, 0, milliseconds));
                if (this.RemainingDeathTime.CompareTo(Player.TIME_DEATHMODE_MAX) > 0)
                {
                    this.RemainingDeathTime = this.RemainingDeathTime.Subtract(this.RemainingDeathTime);
                    this.RemainingDeathTime = this.RemainingDeathTime.Add(Player.TIME_DEATHMODE_MAX);
                }
            }

            /// Calculate death meter percentage.
            public double CalcDeathMeterPercentage()
            {
                // Example: 10 seconds remaining out of the 20-second maximum gives 50. The value
                // is not clamped, so a negative remaining time gives a negative percentage.
                return (this.RemainingDeathTime.TotalMilliseconds
                    / Player.TIME_DEATHMODE_MAX.TotalMilliseconds) * 100;
            }
            #endregion
    }
}
