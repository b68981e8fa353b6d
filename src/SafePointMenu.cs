/*
 * Builds and runs a safe-point shop menu where the player spends Death Energy on upgrades and
 * powerups. The constructor turns each configured item into a SafePointMenuItem and binds the up,
 * down, choose and close inputs to handlers. Update feeds input to that control map, and the
 * handlers move the selection, buy the selected item or close the menu. A purchase goes through
 * SafePointMenuItem.OnSelect, which prices the item, checks the purchase cap, runs each configured
 * action on the player and then charges the player. When the menu is visible, Draw shows a
 * description panel to the left of the item list, calling drawWrappingText once to measure and
 * once to render.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SpriteSheetRuntime;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Life_After_Death_Windows_Client
{
    public class SafePointMenu : Drawable
    {
        // 0 = inactive, 1 = main
        private int mState;
        private SpriteSheet mMenuSpriteSheet;
        private Sprite mMenuSprite;

        // used to determine the width and height of menu rectangles
        private Rectangle mMenuTopRect;
        /// <summary>
        /// Draw reads the top rectangle's width and height, the item rectangle's height as the row
        /// height (51) and the bottom rectangle's height; their X and Y offsets are not read.
        /// </summary>
        private Rectangle mMenuBottomRect;
        private Rectangle mMenuItemRect;
        private Rectangle mMenuSelItemRect;
        /// <summary>
        /// Holds the four menu bindings built in the constructor; Update polls it.
        /// </summary>
        private ControlMap mControlMap;

        /// <summary>
        /// Static, so they are shared by every menu instance; Draw uses several of them directly
        /// and so needs them assigned before a visible menu is drawn.
        /// </summary>
        public static Texture2D TextureBottom1;
        public static Texture2D TextureBottom2;
        public static Texture2D TextureItem_select_box;
        public static Texture2D TextureLeft_edge;
        public static Texture2D TextureMiddle_divide;
        public static Texture2D TextureTop;
        public static Texture2D TextureWidget_scrollbar;

        /// <summary>
        /// One sprite reused for two images: Draw sets its SourceRect to the title banner first,
        /// then to the Death Energy icon for each row.
        /// </summary>
        private SpriteSheet mHUDSpriteSheet;
        private Sprite mHUDSprite;
        /// <summary>
        /// Width in pixels of the description panel; it starts at 310, and drawWrappingText breaks
        /// lines at this width minus 20.
        /// </summary>
        private float descBoxWidth;

        // Menu state variables
        public enum SafePointMenuType { Powerup = 0, Offensive = 1, Defensive = 2 };
        /// <summary>
        /// Selects which title banner Draw shows; it does not affect pricing or actions.
        /// </summary>
        private SafePointMenuType mMenuType;
        public SafePointMenuType MenuType
        {
            get
            {
                return mMenuType;
            }
        }

        // Menu data
        public class SafePointMenuItem
        {
            public List<SafePointMenuItemAction> SelectActions;
            public String HeaderText;
            public String DescText;
            /// <summary>
            /// Counts the successful purchases since the last Reset. Unless FixedCost is set, it
            /// multiplies the price and it is compared against MaxUseCount.
            /// </summary>
            public int ItemSelectCount;
            /// <summary>
            /// Purchase cap; 0 means unlimited.
            /// </summary>
            public int MaxUseCount;
            /// <summary>
            /// When true, the price stays at the summed base cost however often the item is bought.
            /// </summary>
            public bool FixedCost { get; set; }

            /// <summary>
            /// Starts with no purchases, no cap and a scaling cost; SafePointMenu sets the cap and
            /// FixedCost after construction.
            /// </summary>
            public SafePointMenuItem(List<SafePointMenuItemAction> actions, String headerText, String descText)
            {
                SelectActions = actions;
                HeaderText = headerText;
                DescText = descText;
                ItemSelectCount = 0;
                MaxUseCount = 0;
                FixedCost = false;
            }

            /// <summary>
            /// Only clears the purchase count, so prices drop back to base and the cap starts over;
            /// MaxUseCount is kept.
            /// </summary>
            public void Reset()
            {
                ItemSelectCount = 0;
            }

            /// <summary>
            /// Checks affordability and the cap, runs every action in list order, then charges the
            /// player and counts the purchase if purchaseSuccessful is still true. The return value
            /// is true only when a LearnAbility action ran, whether or not the purchase was
            /// charged; SafePointMenu removes the item when it gets true.
            /// </summary>
            public bool OnSelect(GameTime gameTime, Player player, World world)
            {
                // Check price of item
                int priceTag = 0;
                // Returned to the caller as the signal to remove this item from the menu.
                bool learnedAbilityFromMenu = false;
                foreach (SafePointMenuItemAction action in SelectActions)
                {
                    if (action.SelectActionCostCurrency == SafePointMenuItemAction.ActionCostCurrency.DeathEnergy)
                    {
                        priceTag += action.SelectActionCostValue;
                    }
                }
                // With scaling costs the price grows linearly: a base of 50 that was already
                // bought twice costs 50 × 3 = 150 now.
                if (!FixedCost)
                {
                    priceTag = priceTag * (ItemSelectCount + 1);
                }

                // Holding exactly the price is enough. Affordability is checked before the cap, so
                // a capped item the player cannot afford shows the Death Energy message.
                if (priceTag > player.GetPowerLevel(GameUnit.GameUnitPower.DeathEnergy))
                {
                    ((GameRunningState)LADGame.Game.CurGameState).AddStatusMessage("You do not have enough Death Energy to purchase this upgrade/powerup.", gameTime, Color.Red);
                    return false;
                }
                // Check for maximum number of purchases
                if (MaxUseCount > 0 && ItemSelectCount >= MaxUseCount)
                {
                    ((GameRunningState)LADGame.Game.CurGameState).AddStatusMessage("You cannot purchase any more of this item.", gameTime, Color.Red);
                    return false;
                }

                // Execute all actions of this menu item
                bool purchaseSuccessful = true;
                foreach (SafePointMenuItemAction action in SelectActions)
                {
                    // The required parameters are read with the dictionary indexer, so a missing
                    // key throws KeyNotFoundException. UseAbility creates a fresh ability and uses
                    // it with the player as both user and target.
                    if (action.SelectAction == SafePointMenuItemAction.SafePointMenuItemActionType.UseAbility)
                    {
                        // Get the ability Id
                        String abilityId = action.SelectActionParameters["Id"];
                        // Create the ability from the id
                        Ability ability = Ability.CreateAbility(abilityId, world);
                        // Use the ability against the player
                        ability.Use(gameTime, player, player, world);
                    }
                    else if (action.SelectAction == SafePointMenuItemAction.SafePointMenuItemActionType.LearnAbility)
                    {
                        // LearnAbility reads "AbilityId", not "Id" as UseAbility and AddPowerup
                        // do.
                        String abilityId = action.SelectActionParameters["AbilityId"];
                        Ability ability = Ability.CreateAbility(abilityId, world);
                        player.LearnAbility(ability, gameTime);
                        // Setting this flag makes SelectMenuItem remove the item after the
                        // purchase.
                        learnedAbilityFromMenu = true;
                    }
                    else if (action.SelectAction == SafePointMenuItemAction.SafePointMenuItemActionType.AddAbilityEffect)
                    {
                        String abilityId = action.SelectActionParameters["AbilityId"];
                        String effectId = action.SelectActionParameters["EffectId"];
                        // TriggerChance defaults to "1.0" and Apply defaults to "instant". The
                        // float is parsed with the invariant culture, so "0.5" reads the same
                        // under any locale.
                        String tr = (action.SelectActionParameters.ContainsKey("TriggerChance")) ? action.SelectActionParameters["TriggerChance"] : "1.0";
                        String apply = (action.SelectActionParameters.ContainsKey("Apply")) ? action.SelectActionParameters["Apply"] : "instant";

                        Effect.EffectConfig effectConfig = new Effect.EffectConfig(effectId);
                        // An Apply value other than "instant" or "instantduration" leaves
                        // ApplyType as EffectConfig sets it.
                        if (apply.Equals("instant"))
                        {
                            effectConfig.ApplyType = Effect.EffectConfig.EffectApplyType.Instant;
                        }
                        else if (apply.Equals("instantduration"))
                        {
                            effectConfig.ApplyType = Effect.EffectConfig.EffectApplyType.InstantDuration;
                        }
                        effectConfig.TriggerChance = float.Parse(tr, CultureInfo.InvariantCulture);
                        // Iterate over action data
                        foreach (KeyValuePair<string, string> pair in action.SelectActionParameters)
                        {
                            // Every remaining parameter becomes an effect property; the four
                            // control keys are left out so they are not passed on as properties.
                            if (!pair.Key.Equals("AbilityId") && !pair.Key.Equals("EffectId") && !pair.Key.Equals("TriggerChance") && !pair.Key.Equals("Apply"))
                            {
                                effectConfig.Properties.Add(pair.Key, pair.Value);
                            }
                        }

                        // Add the ability effect to the player's current ability
                        Ability ability = player.GetAbility(abilityId);
                        // If the player does not have the named ability, the effect is not added,
                        // but the purchase still goes on to be charged.
                        if (ability != null)
                        {
                            ability.AddEffect(effectConfig);
                        }
                    }
                    else if (action.SelectAction == SafePointMenuItemAction.SafePointMenuItemActionType.ModifyAbilityEffect)
                    {
                        String abilityId = action.SelectActionParameters["AbilityId"];
                        String effectId = action.SelectActionParameters["EffectId"];
                        // Missing optional keys become empty strings; an empty property name is
                        // then not found in Properties and the action changes nothing.
                        String operation = (action.SelectActionParameters.ContainsKey("Operation")) ? action.SelectActionParameters["Operation"] : "";
                        String effectPropertyName = (action.SelectActionParameters.ContainsKey("EffectPropertyName")) ? action.SelectActionParameters["EffectPropertyName"] : "";
                        String effectPropertyValue = (action.SelectActionParameters.ContainsKey("EffectPropertyValue")) ? action.SelectActionParameters["EffectPropertyValue"] : "";

                        Ability ability = player.GetAbility(abilityId);
                        if (ability != null)
                        {
                            Effect.EffectConfig effectConfig = ability.GetEffectConfig(effectId);
                            if (effectConfig != null && effectConfig.Properties.ContainsKey(effectPropertyName))
                            {
                                // Only "ValueAdd" is handled. The stored string is parsed as an
                                // integer, increased and written back as text, so "10" plus "5"
                                // becomes "15"; non-integer text throws FormatException.
                                if (operation.Equals("ValueAdd"))
                                {
                                    int currentValue = int.Parse(effectConfig.Properties[effectPropertyName]);
                                    currentValue += int.Parse(effectPropertyValue);
                                    effectConfig.Properties[effectPropertyName] = "" + currentValue;
                                }
                            }
                        }
                    }
                    else if (action.SelectAction == SafePointMenuItemAction.SafePointMenuItemActionType.AddPlayerEffect)
                    {
                        String effectId = action.SelectActionParameters["EffectId"];
                        // The same Apply rules as AddAbilityEffect apply here, but TriggerChance
                        // is fixed at 1.0 and any TriggerChance parameter is ignored.
                        String apply = action.SelectActionParameters.ContainsKey("Apply") ? action.SelectActionParameters["Apply"] : "instant";

                        Effect.EffectConfig effectConfig = new Effect.EffectConfig(effectId);
                        if (apply.Equals("instant"))
                        {
                            effectConfig.ApplyType = Effect.EffectConfig.EffectApplyType.Instant;
                        }
                        else if (apply.Equals("instantduration"))
                        {
                            effectConfig.ApplyType = Effect.EffectConfig.EffectApplyType.InstantDuration;
                        }
                        effectConfig.TriggerChance = 1.0f; // always effect
                        // Iterate over action data
                        foreach (KeyValuePair<string, string> pair in action.SelectActionParameters)
                        {
                            if (!pair.Key.Equals("EffectId") && !pair.Key.Equals("TriggerChance") && !pair.Key.Equals("Apply"))
                            {
                                effectConfig.Properties.Add(pair.Key, pair.Value);
                            }
                        }

                        // A null result skips the effect; the effect is applied once now and also
                        // handed to the player so it keeps acting later.
                        Effect effect = Effect.CreateEffect(effectConfig, world);
                        if (effect != null)
                        {
                            // Set the effect target
                            effect.AddTarget(player);
                            // Apply the effect
                            effect.ApplyEffect();
                            // Add the effect to the player's list so it continutes to
                            // operate on the player
                            player.AddEffect(effect);
                        }
                    }
                    else if (action.SelectAction == SafePointMenuItemAction.SafePointMenuItemActionType.AddPowerup)
                    {
                        // Get the ability Id
                        String abilityId = action.SelectActionParameters["Id"];
                        // Create the ability from the id
                        Ability ability = Ability.CreateAbility(abilityId, world);
                        // Add the ability to the player's powers list
                        purchaseSuccessful = player.AddPowerup(ability);
                        // A false result from AddPowerup leaves purchaseSuccessful false, so the
                        // player is not charged unless a later AddPowerup succeeds.
                        if (!purchaseSuccessful)
                        {
                            ((GameRunningState)LADGame.Game.CurGameState).AddStatusMessage("You cannot carry any more of this powerup.", gameTime, Color.Red);
                        }
                    }
                    else if (action.SelectAction == SafePointMenuItemAction.SafePointMenuItemActionType.ModifyPlayerStat)
                    {
                        String statId = action.SelectActionParameters["StatId"];
                        // Parsed with the invariant culture; a missing "StatId" or "Amount" throws
                        // KeyNotFoundException.
                        float statAmount = float.Parse(action.SelectActionParameters["Amount"], CultureInfo.InvariantCulture);
                        player.AdjustPlayerStat(statId, statAmount);
                    }
                }

                // Charging and counting happen once per selection, after all actions; the higher
                // count raises the next price when costs scale.
                if (purchaseSuccessful)
                {
                    ((GameRunningState)LADGame.Game.CurGameState).AddStatusMessage("You purchased the upgrade/powerup \"" + HeaderText + "\".", gameTime, Color.Green);
                    player.AdjustPowerLevel(GameUnit.GameUnitPower.DeathEnergy, -1 * priceTag);
                    this.ItemSelectCount++;
                }
                return learnedAbilityFromMenu;
            }

            public class SafePointMenuItemAction
            {
                /// <summary>
                /// GetActionType produces every value here except None and ShowSubMenu. OnSelect
                /// has no branch for those two, so such actions do nothing but still add their cost
                /// to the price.
                /// </summary>
                public enum SafePointMenuItemActionType { None, ShowSubMenu, UseAbility, ModifyAbilityEffect, AddAbilityEffect, AddPlayerEffect, LearnAbility, AddPowerup, ModifyPlayerStat };
                public enum ActionCostCurrency { DeathEnergy };
                public ActionCostCurrency SelectActionCostCurrency;
                public int SelectActionCostValue;
                public SafePointMenuItemActionType SelectAction;
                public Dictionary<String, String> SelectActionParameters;

                /// <summary>
                /// Matches exactly and case-sensitively; any unrecognised name gives None.
                /// </summary>
                public static SafePointMenuItemActionType GetActionType(String actionStr)
                {
                    if (actionStr.Equals("UseAbility"))
                    {
                        return SafePointMenuItemActionType.UseAbility;
                    }
                    if (actionStr.Equals("ModifyAbilityEffect"))
                    {
                        return SafePointMenuItemActionType.ModifyAbilityEffect;
                    }
                    if (actionStr.Equals("AddAbilityEffect"))
                    {
                        return SafePointMenuItemActionType.AddAbilityEffect;
                    }
                    if (actionStr.Equals("AddPlayerEffect"))
                    {
                        return SafePointMenuItemActionType.AddPlayerEffect;
                    }
                    if (actionStr.Equals("LearnAbility"))
                    {
                        return SafePointMenuItemActionType.LearnAbility;
                    }
                    if (actionStr.Equals("AddPowerup"))
                    {
                        return SafePointMenuItemActionType.AddPowerup;
                    }
                    if (actionStr.Equals("ModifyPlayerStat"))
                    {
                        return SafePointMenuItemActionType.ModifyPlayerStat;
                    }
                    return SafePointMenuItemActionType.None;
                }

                /// <summary>
                /// Keeps the given parameter dictionary itself rather than a copy, so later changes
                /// to it are seen by OnSelect.
                /// </summary>
                public SafePointMenuItemAction(SafePointMenuItemActionType actionType, Dictionary<String, String> actionParams, ActionCostCurrency costCurrency, int costValue)
                {
                    SelectAction = actionType;
                    SelectActionParameters = actionParams;
                    SelectActionCostCurrency = costCurrency;
                    SelectActionCostValue = costValue;
                }
            }
        }

        private List<SafePointMenuItem> mMenuItems;
        /// <summary>
        /// Index into mMenuItems of the highlighted row; MoveSelection and SelectMenuItem wrap it
        /// back into range.
        /// </summary>
        private int mSelectedItem;
        private World mWorld;
        /// <summary>
        /// Game time in seconds of the last CloseMenu call, or 0 if it was closed without a
        /// GameTime.
        /// </summary>
        private double mLastClosed;
        private bool mFixedCost;
        /// <summary>
        /// The setter copies the value to every item, which keeps the price OnSelect charges equal
        /// to the price Draw shows, since Draw reads this property and OnSelect reads each item's
        /// own flag.
        /// </summary>
        public bool FixedCost
        {
            get { return mFixedCost; }
            set
            {
                mFixedCost = value;
                foreach (SafePointMenuItem item in mMenuItems)
                {
                    item.FixedCost = mFixedCost;
                }
            }
        }
        public double LastClosed
        {
            get { return mLastClosed; }
            set { mLastClosed = value; }
        }

        /// <summary>
        /// Items are built first, in config order, so the list order is the on-screen order. Sprite
        /// content and input bindings follow; the menu starts hidden with the first row selected.
        /// </summary>
        public SafePointMenu(SafePointMenuType menuType, MenuConfig config, World world)
            : base()
        {
            mMenuType = menuType;
            mWorld = world;
            mState = 0;
            mSelectedItem = 0;
            mLastClosed = 0;
            descBoxWidth = 310;

            // parse configs to populate menu items
            mMenuItems = new List<SafePointMenuItem>();
            mFixedCost = false;
            List<MenuConfig.MenuItemConfig> configs = config.MenuItems;
            foreach (MenuConfig.MenuItemConfig iC in configs)
            {
                SafePointMenuItem item = CreateMenuItem(iC);
                // Items are created without a cap, so the configured MaxUseCount is copied on
                // here.
                item.MaxUseCount = iC.MaxUseCount;
                item.FixedCost = mFixedCost;
                mMenuItems.Add(item);
            }

            // Loaded through the game's content manager; the sheet's texture backs the sprite used
            // for drawing.
            mMenuSpriteSheet = LADGame.Game.Content.Load<SpriteSheet>("Sprites\\UI\\Menus\\safepointmenu");
            mMenuSprite = new Sprite(mMenuSpriteSheet.Texture, LADGame.Game.SpriteBatch);

            mHUDSpriteSheet = LADGame.Game.Content.Load<SpriteSheet>("Sprites\\UI\\Hud\\hud");
            mHUDSprite = new Sprite(mHUDSpriteSheet.Texture, LADGame.Game.SpriteBatch);

            // Source regions in the menu sprite sheet: the top, bottom, plain item and selected
            // item pieces, each 302 pixels wide.
            mMenuTopRect = new Rectangle(0, 0, 302, 23);
            mMenuBottomRect = new Rectangle(0, 125, 302, 23);
            mMenuItemRect = new Rectangle(0, 23, 302, 51);
            mMenuSelItemRect = new Rectangle(0, 74, 302, 51);

            mControlMap = new ControlMap();

            // Setup control handlers
            ControlMap.ControlMapEntry menuUpBinding = new ControlMap.ControlMapEntry(
                "MenuUp",
                Buttons.LeftThumbstickUp,
                Keys.Up
            );
            menuUpBinding.AddHandler(ControlMap.ControlMapEntry.HandlerType.Pressed, MenuUpHandler);

            ControlMap.ControlMapEntry menuDownBinding = new ControlMap.ControlMapEntry(
                "MenuDown",
                Buttons.LeftThumbstickDown,
                Keys.Down
            );
            menuDownBinding.AddHandler(ControlMap.ControlMapEntry.HandlerType.Pressed, MenuDownHandler);

            ControlMap.ControlMapEntry menuChooseBinding = new ControlMap.ControlMapEntry(
                "MenuChoose",
                Buttons.A,
                Keys.Enter // menu choose key
            );
            menuChooseBinding.AddHandler(ControlMap.ControlMapEntry.HandlerType.Pressed, MenuChooseHandler);

            ControlMap.ControlMapEntry menuCloseBinding = new ControlMap.ControlMapEntry(
                "MenuClose",
                Buttons.B,
                Keys.Escape
            );
            menuCloseBinding.AddHandler(ControlMap.ControlMapEntry.HandlerType.Pressed, MenuCloseHandler);

            mControlMap.AddBinding(menuUpBinding);
            mControlMap.AddBinding(menuDownBinding);
            mControlMap.AddBinding(menuChooseBinding);
            mControlMap.AddBinding(menuCloseBinding);
        }


        public void MenuUpHandler(ControlMap.ControlMapEntry binding, ControlMap.ControlMapEntry.HandlerType eventType, GameTime gameTime)
        {
            this.MoveSelection(-1);
        }

        public void MenuDownHandler(ControlMap.ControlMapEntry binding, ControlMap.ControlMapEntry.HandlerType eventType, GameTime gameTime)
        {
            this.MoveSelection(1);
        }
        /// <summary>
        /// Widens the description panel by 10 pixels for a binding whose Id is "MenuLeft" and
        /// narrows it by 10 for any other binding.
        /// </summary>
        public void MenuLeftRightHandler(ControlMap.ControlMapEntry binding, ControlMap.ControlMapEntry.HandlerType eventType, GameTime gameTime)
        {
            if (binding.Id == "MenuLeft")
            {
                descBoxWidth = descBoxWidth + 10;;
            }
            else
            {
                descBoxWidth = descBoxWidth - 10;
            }
        }
        public void MenuChooseHandler(ControlMap.ControlMapEntry binding, ControlMap.ControlMapEntry.HandlerType eventType, GameTime gameTime)
        {
            this.SelectMenuItem(gameTime);
        }

        public void MenuCloseHandler(ControlMap.ControlMapEntry binding, ControlMap.ControlMapEntry.HandlerType eventType, GameTime gameTime)
        {
            this.CloseMenu(gameTime);
        }

        private SafePointMenuItem CreateMenuItem(MenuConfig.MenuItemConfig itemConfig)
        {
            return new SafePointMenuItem(itemConfig.SelectActions, itemConfig.HeaderText, itemConfig.DescText);
        }

        public void SelectMenuItem(GameTime gameTime)
        {
            // A menu whose items have all been learned and removed has nothing to choose.
            if (mMenuItems.Count == 0)
                return;
            // Uses the current index directly; MoveSelection and the wrap below keep it valid
            // while the list is not empty.
            SafePointMenuItem selectedMenuItem = mMenuItems[mSelectedItem];
            bool removeItem = selectedMenuItem.OnSelect(gameTime, mWorld.GetPlayer(), mWorld);
            if (removeItem)
            {
                mMenuItems.Remove(selectedMenuItem);
                // If the removed item was the last row, the selection wraps to the top; otherwise
                // the same index now points at the next item. For example, removing row 2 of 3
                // leaves 2 items, and the index is reset to 0.
                if (mSelectedItem >= mMenuItems.Count)
                {
                    mSelectedItem = 0;
                }
            }
        }

        /// <summary>
        /// Wraps at both ends: with 4 items, moving up from 0 gives 3 and moving down from 3 gives
        /// 0. With an empty list, moving up leaves -1, which SelectMenuItem's empty check guards
        /// against.
        /// </summary>
        public void MoveSelection(int amt)
        {
            mSelectedItem += amt;
            if (mSelectedItem < 0)
            {
                mSelectedItem = mMenuItems.Count - 1;
            }
            if (mSelectedItem >= mMenuItems.Count)
            {
                mSelectedItem = 0;
            }
        }

        /// <summary>
        /// Hides the menu and records when that happened in LastClosed; a null gameTime records 0.
        /// </summary>
        public void CloseMenu(GameTime gameTime)
        {
            mState = 0;
            if (gameTime != null)
            {
                mLastClosed = gameTime.TotalGameTime.TotalSeconds;
            }
            else
            {
                mLastClosed = 0;
            }
        }


        /// <summary>
        /// Input is processed whenever this is called; none of the handlers check IsVisible.
        /// </summary>
        public void Update(GameTime givenGameTime)
        {
            mControlMap.HandleInput(LADGame.Game.getInputManager(), givenGameTime);
        }

        /// <summary>
        /// Makes the menu visible and puts the selection back on the first row; purchase counts are
        /// kept, and ResetMenu clears them.
        /// </summary>
        public void ShowMenu()
        {
            mState = 1;
            mSelectedItem = 0;
        }

        public bool IsVisible()
        {
            return (mState != 0);
        }

        /// <summary>
        /// Resets every remaining item's purchase count; items removed after a LearnAbility
        /// purchase do not come back.
        /// </summary>
        public void ResetMenu()
        {
            foreach (SafePointMenuItem item in mMenuItems)
            {
                item.Reset();
            }
        }

        /// <summary>
        /// Issues SpriteBatch draw calls, so it must run between the batch's Begin and End. The
        /// item list is anchored at (640, 200), and the description panel extends to its left.
        /// </summary>
        public void Draw()
        {
            Vector2 pos = new Vector2(640, 200);
            float menuItemHeight = mMenuItemRect.Height;
            if (IsVisible())
            {
                // determine the size of the text box:
                int iRow = 0;
                Vector2 buttonDim = new Vector2();
                string sDescription = "";
                // This first pass only measures: it finds the widest header or cost text to size
                // the menu and picks the selected item's description. The cost here is the
                // unscaled base price.
                for (int i = 0; i < mMenuItems.Count; i++)
                {
                    SafePointMenuItem smi = mMenuItems[i];
                    string headerText = smi.HeaderText;

                    int priceTag = 0;
                    foreach (SafePointMenuItem.SafePointMenuItemAction action in smi.SelectActions)
                    {
                        if (action.SelectActionCostCurrency == SafePointMenuItem.SafePointMenuItemAction.ActionCostCurrency.DeathEnergy)
                        {
                            priceTag += action.SelectActionCostValue;
                        }
                    }
                    string strCost = "Cost: " + priceTag + " DE"; ;

                    if (mSelectedItem == i)
                    {
                        sDescription = smi.DescText;
                    }

                    // Determine description box width
                    Vector2 textDim = LADGame.Game.ArialFont.MeasureString(headerText);
                    buttonDim.X = Math.Max(buttonDim.X, textDim.X);
                    buttonDim.Y = Math.Max(buttonDim.Y, textDim.Y);
                    textDim = LADGame.Game.ArialFont.MeasureString(strCost);
                    buttonDim.X = Math.Max(buttonDim.X, textDim.X);
                    buttonDim.Y = Math.Max(buttonDim.Y, textDim.Y);
                }

                // The menu is at least 302 wide, or the widest text plus 36; a 320-pixel-wide
                // label gives 356.
                int iMenuWidth = Math.Max(mMenuTopRect.Width, ((int)buttonDim.X + 36));

                // The top, one 51-pixel row per item and the bottom, less 6: with 3 items, 23 +
                // 153 + 23 - 6 = 193.
                int iMenuHeight = (int)(
                    mMenuTopRect.Height
                    + (mMenuItems.Count * menuItemHeight)
                    + mMenuBottomRect.Height
                    - 6   // adjust for png's
                );

                LADGame.Game.SpriteBatch.Draw(ScreenManager.TextureBlank, new Rectangle((int)pos.X, (int)pos.Y, iMenuWidth, iMenuHeight), new Color(0, 0, 0, 128));

                // The panel starts descBoxWidth + 20 to the left of the list: with the default
                // 310, at x = 640 - 330 = 310.
                Vector2 descPos = new Vector2(pos.X - descBoxWidth-20, pos.Y);
                // Passing false makes drawWrappingText lay out the text without rendering it.
                Vector2 nextPos = drawWrappingText(sDescription, descPos, LADGame.Game.ArialFont, false);
                nextPos = nextPos - descPos;
                LADGame.Game.SpriteBatch.Draw(ScreenManager.TextureBlank, new Rectangle((int)descPos.X, (int)descPos.Y, (int)descBoxWidth + 20, iMenuHeight), new Color(0, 0, 0, 128));

                // The Powerup type and any other value fall through to the last banner region.
                if (mMenuType == SafePointMenuType.Defensive)
                {
                    mHUDSprite.SourceRect = new Rectangle(562, 37, 381, 38);
                }
                else if (mMenuType == SafePointMenuType.Offensive)
                {
                    mHUDSprite.SourceRect = new Rectangle(562, 77, 381, 38);
                }
                else
                {
                    mHUDSprite.SourceRect = new Rectangle(648, 117, 200, 38);
                }
                // Drawn at 0.8 scale, 35 pixels above the menu, with its centre 10 pixels left of
                // the list's left edge: a 381-wide banner starts at x = 640 - 152.4 - 10 = 477.6.
                mHUDSprite.Draw(new Vector2(pos.X - (mHUDSprite.SourceRect.Width * 0.8f) / 2 - 10, pos.Y - 35), SpriteEffects.None, 0.8f);

                // The top strip spans both the description panel and the list.
                LADGame.Game.SpriteBatch.Draw(TextureTop,
                   new Rectangle((int)pos.X-(int)descBoxWidth - 20, (int)pos.Y, iMenuWidth + (int)descBoxWidth + 20, mMenuTopRect.Height),
                   new Color(255, 255, 255)
               );
                // Rows start below the top texture's actual height, not below mMenuTopRect's
                // height.
                pos.Y += TextureTop.Height;

                for (int i = 0; i < mMenuItems.Count; i++)
                {
                    SafePointMenuItem smi = mMenuItems[i];
                    Vector2 posMenuItem = new Vector2(
                        pos.X,
                        pos.Y + (iRow * menuItemHeight)
                    );
                    string headerText = smi.HeaderText;
                    int priceTag = 0;
                    foreach (SafePointMenuItem.SafePointMenuItemAction action in smi.SelectActions)
                    {
                        if (action.SelectActionCostCurrency == SafePointMenuItem.SafePointMenuItemAction.ActionCostCurrency.DeathEnergy)
                        {
                            priceTag += action.SelectActionCostValue;
                        }
                    }
                    // Same price formula as OnSelect, so the shown cost is what the next purchase
                    // will charge.
                    if (!FixedCost) {
                        priceTag *= mMenuItems[i].ItemSelectCount + 1;
                    }
                    string strCost = "Cost: " + priceTag + "";

                    Vector2 textDim = LADGame.Game.ArialFont.MeasureString(strCost);
                    
                    // These mirror the two checks in OnSelect, so a row is tinted red exactly when
                    // choosing it would be refused, apart from a failing AddPowerup.
                    bool hasEnough = priceTag <= mWorld.GetPlayer().GetPowerLevel(GameUnit.GameUnitPower.DeathEnergy);
                    int maxPurchaseCount = mMenuItems[i].MaxUseCount;
                    int currentPurchaseCount = mMenuItems[i].ItemSelectCount;
                    bool canPurchase = (maxPurchaseCount == 0) || ((maxPurchaseCount > 0) && ((currentPurchaseCount) < maxPurchaseCount));
                    Color c;
                    // The selected row is DarkRed when it cannot be bought and WhiteSmoke
                    // otherwise; other rows are Pink or LightCyan under the same test.
                    if (mSelectedItem == i)
                    {
                        sDescription = smi.DescText;
                        if (!hasEnough || !canPurchase)
                        {
                            c = Color.DarkRed;
                        }
                        else
                        {
                            c = Color.WhiteSmoke;
                        }
                        
                    }
                    else if (!hasEnough || !canPurchase)
                    {
                        c = Color.Pink;
                    }
                    else
                    {
                        c = Color.LightCyan;
                    }
                    
                    if (mSelectedItem == i)
                    {
                        // The selection box is drawn twice: the second copy is flipped
                        // horizontally and shifted right by the menu width minus the texture
                        // width, so the two copies frame a wider menu. When the menu is narrower
                        // than the texture, the shift is 0 and they overlap.
                        Rectangle itemRect = new Rectangle((int)posMenuItem.X + 7, (int)posMenuItem.Y - 2,
                            TextureItem_select_box.Width - 14, TextureItem_select_box.Height);
                        
                        LADGame.Game.SpriteBatch.Draw(TextureItem_select_box,
                            itemRect,
                            null,
                            new Color(255, 255, 255),
                            0f, new Vector2(0, 0), SpriteEffects.None,
                            0);
                        itemRect.X += Math.Max(0, iMenuWidth - TextureItem_select_box.Width);

                         LADGame.Game.SpriteBatch.Draw(TextureItem_select_box,
                            itemRect,
                            null,
                            new Color(255, 255, 255),
                            0f, new Vector2(0, 0), SpriteEffects.FlipHorizontally,
                            0);
                    }
                    LADGame.Game.SpriteBatch.DrawString(
                         LADGame.Game.ArialFont,
                        headerText,
                        new Vector2(posMenuItem.X + 18, posMenuItem.Y),
                        c
                    );

                    LADGame.Game.SpriteBatch.DrawString(
                         LADGame.Game.ArialFont,
                       strCost,
                        new Vector2(posMenuItem.X + 18, posMenuItem.Y + 18),
                        c
                    );

                    // The Death Energy icon sits 2 pixels past the end of the cost text and is
                    // drawn at 0.3 scale.
                    Vector2 deDrawPos = new Vector2(posMenuItem.X + 18 + 2 + textDim.X, posMenuItem.Y + 18 + 2);
                    mHUDSprite.SourceRect = new Rectangle(158, 158, 58, 58);
                    
                    mHUDSprite.Draw(deDrawPos, SpriteEffects.None, .3f);
                    iRow += 1;
                }
                // The bottom strip sits just below the last row and spans both panels like the top
                // strip.
                LADGame.Game.SpriteBatch.Draw(TextureBottom2,
                   new Rectangle((int)descPos.X, (int)(pos.Y + (iRow * menuItemHeight)), iMenuWidth + (int)descBoxWidth + 20, mMenuBottomRect.Height),
                   new Color(255, 255, 255)
               );
                // Draws the middle separator to differentiate between descriptions and menu.
                    LADGame.Game.SpriteBatch.Draw(TextureMiddle_divide,
                        new Rectangle((int)pos.X - 26,
                                        (int)pos.Y - 20,
                                        TextureMiddle_divide.Width / 2,
                                         (int)(iRow * menuItemHeight) + 15),
                       new Color(255, 255, 255)
                    );

                // One copy of the edge at the panel's top and a vertically flipped copy near its
                // bottom frame the description panel.
                LADGame.Game.SpriteBatch.Draw(TextureLeft_edge,
                   descPos,
                   new Color(255, 255, 255)
               );
                LADGame.Game.SpriteBatch.Draw(TextureLeft_edge,
                   descPos + new Vector2(0, iMenuHeight-TextureLeft_edge.Height+13),
                   null,
                   new Color(255, 255, 255),
                   0f, new Vector2(0, 0), new Vector2(1, 1),
                   SpriteEffects.FlipVertically,
                   0
               );

                // The render pass indents the text 16 pixels and starts it below the left-edge
                // texture, using the same wrap width as the measure pass.
                drawWrappingText(sDescription,
                   descPos + new Vector2(16, TextureLeft_edge.Bounds.Height),
                   LADGame.Game.ArialFont, 
                   true
               );
            }
        }

        /// <summary>
        /// Greedy word wrap on single spaces. When adding a word would make the line wider than
        /// descBoxWidth - 20, the current line is flushed and Y advances by the height of the
        /// too-long candidate. If even the first word is too wide, an empty line is emitted before
        /// it. The draw flag only controls rendering; the layout is the same either way.
        /// </summary>
        private Vector2 drawWrappingText(string text, Vector2 textPos, SpriteFont textFont, Boolean draw)
        {
            string currentLine = "";
            foreach (string word in text.Split(' '))
            {
                Vector2 tempSize = textFont.MeasureString(currentLine + word);
                if (tempSize.X > descBoxWidth - 20)
                {
                    if (draw)
                    {
                        LADGame.Game.SpriteBatch.DrawString(
                        LADGame.Game.ArialFont, //font
                        currentLine, //text
                        textPos, //position
                        new Color(255, 255, 255) //color
                        );
                    }
                    currentLine = "";

                    textPos.Y += tempSize.Y;
                }
                currentLine +=  word + ' ';
            }
            if (draw)
            {
                LADGame.Game.SpriteBatch.DrawString(
                LADGame.Game.ArialFont, //font
                currentLine, //text
                new Vector2(textPos.X, textPos.Y), //position
                new Color(255, 255, 255) //color
            );
            }
            
            // Returns the top-left of the last line, not the bottom of the text block.
            return textPos;
        }
    }
}
