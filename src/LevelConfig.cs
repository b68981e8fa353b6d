/*
 * Loads one level definition from an XML config file into plain data that the game reads later
 * through the read-only properties at the end of the class. The constructor creates every
 * collection and then runs InitFromXML. InitFromXML walks the Level element in a fixed order:
 * scalar level settings, walk bounds and unwalkable rectangles, the player start, layers with
 * their tiles and entities, wave settings, and finally wave rules, whose actions are built by
 * parseWaveRuleAction. Many values are kept as unparsed strings in dictionaries. Numbers, booleans
 * and enum choices are parsed while loading, so malformed text throws during construction.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Life_After_Death_Windows_Client
{
    /// <summary>
    /// Holds the parsed level. Every field is filled once by InitFromXML during construction and is
    /// then only read through the properties.
    /// </summary>
    public class LevelConfig : XMLConfigFile
    {
        private String mId;
        private String mName;
        private String mBackgroundSprite;
        private String mForegroundSprite;
        private String mCollisionMapSprite;
        /// <summary>
        /// Stays all zeros when the Level element has no WalkBounds child.
        /// </summary>
        private Rectangle mWalkBounds;
        /// <summary>
        /// Rectangles read from Unwalkables, in document order.
        /// </summary>
        private List<Rectangle> mUnwalkables;
        /// <summary>
        /// Holds whole-number coordinates only: they are parsed as integers before being stored as
        /// floats. Stays (0,0) when PlayerStart is absent.
        /// </summary>
        private Vector2 mPlayerStart;
        private int mWorldWidth;
        private int mWorldHeight;
        private String mMusic;

        private List<LevelLayerConfig> mLayerConfigs;
        private List<WaveRule> mWaveRules;
        /// <summary>
        /// Free-form name/value pairs from WaveSettings. Names must be unique because they are
        /// added with Dictionary.Add.
        /// </summary>
        Dictionary<String, String> mWaveSettings;
        Dictionary<String, EnemyWaveController.WaveSpawnPoint> mWaveSpawnPoints;
        #region class LevelLayerEntityConfig
        /// <summary>
        /// Raw description of one entity placed on a layer. Values stay as strings and
        /// dictionaries, and the code that builds the world decides how to interpret them.
        /// </summary>
        public class LevelLayerEntityConfig
        {
            public String Id;
            
            public String EntityClass;
            
            public Vector2 Position;

            /// <summary>
            /// Keyed by animation name. Each inner dictionary holds that animation's attributes,
            /// including the name again, as unparsed strings such as frameWidth and fps.
            /// </summary>
            public Dictionary<String, Dictionary<String, String>> Animations;

            public Dictionary<String, String> Properties;

            /// <summary>
            /// Until InitFromXML overwrites the fields, the defaults describe an entity with an
            /// empty id and class, placed at the origin, with no animations or properties.
            /// </summary>
            public LevelLayerEntityConfig()
            {
                Id = "";
                EntityClass = "";
                Position = new Vector2(0, 0);
                Animations = new Dictionary<String, Dictionary<String, String>>();
                Properties = new Dictionary<String, String>();
            }
        }
		#endregion

        #region class LevelLayerConfig
        /// <summary>
        /// Data from one Layer element: its sprite, property settings, tiles and entities.
        /// </summary>
        public class LevelLayerConfig
        {
            public String Id;
            
            public String BackgroundSprite;
            
            // Mainly used to see what special settings this layer has (e.g. is it a collision layer or not)
            public Dictionary<String, String> Properties;
            
            // Store entity configs details which we use later to populate the world
            public List<LevelLayerEntityConfig> EntityConfigs;

            /// <summary>
            /// One dictionary per Tile, each with exactly the keys x, y, scale, sprite, width and
            /// height, with values left as strings.
            /// </summary>
            public List<Dictionary<String, String>> Tiles;


            public LevelLayerConfig()
            {
                Id = "";
                BackgroundSprite = "";
                Properties = new Dictionary<string, string>();
                EntityConfigs = new List<LevelLayerEntityConfig>();
                Tiles = new List<Dictionary<string, string>>();
            }
        }
		#endregion

        /// <summary>
        /// The collections must exist before InitFromXML runs, because it only adds to them and
        /// never creates them.
        /// </summary>
        public LevelConfig(String configFile)
            : base(configFile)
        {
            mWalkBounds = new Rectangle();
            mPlayerStart = new Vector2();
            mLayerConfigs = new List<LevelLayerConfig>();
            mWaveRules = new List<WaveRule>();
            mWaveSettings = new Dictionary<string, string>();
            mWaveSpawnPoints = new Dictionary<string, EnemyWaveController.WaveSpawnPoint>();
            mUnwalkables = new List<Rectangle>();

            mWorldWidth = mWorldHeight = 0;
            mMusic = "";

            // Parsing happens here, so a malformed or missing required value makes the constructor
            // throw.
            InitFromXML();
        }

        /// <summary>
        /// Reads the Level element and fills the fields. It expects the collections to start empty,
        /// since a repeated property, setting, parameter or animation name makes Dictionary.Add
        /// throw.
        /// </summary>
        protected override void InitFromXML()
        {
            // Lets the base class do its own setup before GetNode is used.
            base.InitFromXML();

            XElement levelNode = GetNode("Level");

            mId = GetNodeText(levelNode.Element("Id"), "");
            mName = GetNodeText(levelNode.Element("Name"), "");
            mBackgroundSprite = GetNodeText(levelNode.Element("BackgroundSprite"), "");
            mForegroundSprite = GetNodeText(levelNode.Element("ForegroundSprite"), "");
            mCollisionMapSprite = GetNodeText(levelNode.Element("CollisionMapSprite"), "");
            // Int32.Parse throws FormatException for text that is not a whole number, such as
            // "1280.5".
            mWorldWidth = Int32.Parse(GetNodeText(levelNode.Element("WorldWidth"), "0"));
            mWorldHeight = Int32.Parse(GetNodeText(levelNode.Element("WorldHeight"), "0"));
            mMusic = GetNodeText(levelNode.Element("Music"), "");

            XElement walkBounds = levelNode.Element("WalkBounds");
            // Without WalkBounds the default empty rectangle remains. With it, all four attributes
            // are parsed, and any non-integer value throws.
            if (walkBounds != null)
            {
                // Assigning fields of the Rectangle struct in place works because mWalkBounds is a
                // field, not a property that would return a copy.
                mWalkBounds.X = Int32.Parse(GetAttribute(walkBounds, "x"));
                mWalkBounds.Y = Int32.Parse(GetAttribute(walkBounds, "y"));
                mWalkBounds.Width = Int32.Parse(GetAttribute(walkBounds, "width"));
                mWalkBounds.Height = Int32.Parse(GetAttribute(walkBounds, "height"));
            }

            XElement unwalkables = levelNode.Element("Unwalkables");
            if (unwalkables != null)
            {
                IEnumerable<XElement> unwalkableElements = unwalkables.Elements("Unwalkable");
                foreach (XElement unwalkable in unwalkableElements)
                {
                    // Each Unwalkable needs x, y, width and height as whole numbers. For example,
                    // x="100" y="400" width="200" height="50" gives a rectangle spanning 100 to
                    // 300 horizontally and 400 to 450 vertically.
                    Rectangle newRec = new Rectangle(Int32.Parse(GetAttribute(unwalkable, "x")), Int32.Parse(GetAttribute(unwalkable, "y")), Int32.Parse(GetAttribute(unwalkable, "width")), Int32.Parse(GetAttribute(unwalkable, "height")));
                    mUnwalkables.Add(newRec);
                }
            }

            XElement playerStart = levelNode.Element("PlayerStart");
            if (playerStart != null)
            {
                mPlayerStart.X = Int32.Parse(GetAttribute(playerStart, "x"));
                mPlayerStart.Y = Int32.Parse(GetAttribute(playerStart, "y"));
            }

            // first create our Layers
            XElement layers         = levelNode.Element("Layers");
            // Without a Layers element the layer list stays empty. Each layer is appended in
            // document order, after all its tiles and entities have been read.
            if (layers != null)
            {
                IEnumerable<XElement> layerNodes = layers.Elements("Layer");
                foreach (XElement layerNode in layerNodes)
                {
                    LevelLayerConfig levelLayerConfig = new LevelLayerConfig();

                    // id
                    levelLayerConfig.Id = GetAttribute(layerNode, "id");

                    // background
                    levelLayerConfig.BackgroundSprite = GetNodeText(layerNode, "BackgroundSprite", "");

                    // properties
                    IEnumerable<XElement> properties = layerNode.Element("Properties").Elements("Property");
                    // Every Layer must have a Properties child: Element returns null when it is
                    // absent, and the chained Elements call then throws. Property names must be
                    // unique within a layer.
                    foreach (XElement property in properties)
                    {
                        String name = GetAttribute(property, "name");
                        String value = GetAttribute(property, "value");
                        levelLayerConfig.Properties.Add(name, value);
                    }

                    // Tiles is optional, unlike Properties and Entities.
                    if (layerNode.Element("Tiles") != null)
                    {
                        IEnumerable<XElement> tiles = layerNode.Element("Tiles").Elements("Tile");

                        foreach (XElement tile in tiles)
                        {
                            String x = GetAttribute(tile, "x", "0");
                            String y = GetAttribute(tile, "y", "0");
                            String scale = GetAttribute(tile, "scale", "1.0");
                            String sprite = GetAttribute(tile, "sprite", "");
                            // A missing width and height fall back to 1280 by 720, and a missing
                            // scale to 1.0. For example, <Tile sprite="sky"/> yields x "0", y "0",
                            // scale "1.0", width "1280" and height "720".
                            String width = GetAttribute(tile, "width", "1280");
                            String height = GetAttribute(tile, "height", "720");


                            Dictionary<String, String> tileDetails = new Dictionary<String, String>();
                            tileDetails.Add("x", x);
                            tileDetails.Add("y", y);
                            tileDetails.Add("scale", scale);
                            tileDetails.Add("sprite", sprite);
                            tileDetails.Add("width", width);
                            tileDetails.Add("height", height);

                            levelLayerConfig.Tiles.Add(tileDetails);
                        }
                    }

                    // entities
                    IEnumerable<XElement> entities = layerNode.Element("Entities").Elements("Entity");
                    // Every Layer also needs an Entities child, for the same null reason as
                    // Properties.
                    foreach (XElement entity in entities)
                    {
                        // id
                        levelLayerConfig.EntityConfigs.Add(new LevelLayerEntityConfig());
                        // The entry is added first and then fetched back as the last list item.
                        // Because LevelLayerEntityConfig is a class, the assignments below change
                        // the object already stored in the list.
                        LevelLayerEntityConfig myEntityConfig = levelLayerConfig.EntityConfigs[levelLayerConfig.EntityConfigs.Count - 1];

                        myEntityConfig.Id = GetAttribute(entity, "id");
                        myEntityConfig.EntityClass = GetAttribute(entity, "class", "");

                        // position
                        XElement position = entity.Element("Position");
                        // Without Position the entity keeps the (0,0) set by its constructor.
                        // Coordinates must be whole numbers, because they go through Int32.Parse.
                        if (position != null)
                        {
                            int x = Int32.Parse(GetAttribute(position, "x", "0"));
                            int y = Int32.Parse(GetAttribute(position, "y", "0"));
                            myEntityConfig.Position = new Vector2((float)x, (float)y);
                        }

                        // animations
                        IEnumerable<XElement> animations = entity.Element("Animations").Elements("Animation");
                        // Each Entity must have an Animations child, even if it holds no Animation
                        // elements, or the chained call above throws.
                        foreach (XElement animation in animations)
                        {
                            Dictionary<String, String> animationDetails = new Dictionary<String, String>();
                            animationDetails.Add("name", GetAttribute(animation, "name"));
                            animationDetails.Add("sprite", GetAttribute(animation, "sprite"));
                            // frameWidth and frameHeight default to 128, scale to 1.0, originX and
                            // originY to 0, and holdLastFrame to false. No default is given here
                            // for name, sprite, startFrame, endFrame, fps or repeat.
                            animationDetails.Add("frameWidth", GetAttribute(animation, "frameWidth", "128"));
                            animationDetails.Add("frameHeight", GetAttribute(animation, "frameHeight", "128"));
                            animationDetails.Add("scale", GetAttribute(animation, "scale", "1.0"));
                            animationDetails.Add("startFrame", GetAttribute(animation, "startFrame"));
                            animationDetails.Add("endFrame", GetAttribute(animation, "endFrame"));
                            animationDetails.Add("fps", GetAttribute(animation, "fps"));
                            animationDetails.Add("repeat", GetAttribute(animation, "repeat"));
                            animationDetails.Add("originX", GetAttribute(animation, "originX", "0"));
                            animationDetails.Add("originY", GetAttribute(animation, "originY", "0"));
                            animationDetails.Add("holdLastFrame", GetAttribute(animation, "holdLastFrame", "false"));


                            // Two animations with the same name in one entity make Add throw.
                            myEntityConfig.Animations.Add(animationDetails["name"], animationDetails);
                        }

                        // specific properties
                        IEnumerable<XElement> entityProperties = entity.Element("Properties").Elements("Property");
                        // Every Entity also needs a Properties child, and its property names must
                        // be unique.
                        foreach (XElement property in entityProperties)
                        {
                            String name = GetAttribute(property, "name");
                            String value = GetAttribute(property, "value");
                            myEntityConfig.Properties.Add(name, value);
                        }
                    }
                    mLayerConfigs.Add(levelLayerConfig);

                }
            }

            // WaveSettings is optional. Each Setting element becomes one name/value pair.
            XElement waveSettings = levelNode.Element("WaveSettings");
            if (waveSettings != null)
            {
                IEnumerable<XElement> settings = waveSettings.Elements("Setting");
                foreach (XElement property in settings)
                {
                    String name = GetAttribute(property, "name");
                    String value = GetAttribute(property, "value");
                    mWaveSettings.Add(name, value);
                }
            }

            XElement waveRules = levelNode.Element("WaveRules");
            if (waveRules != null)
            {
                IEnumerable<XElement> rules = waveRules.Elements("WaveRule");
                foreach (XElement rule in rules)
                {
                    // Only the exact lowercase text "multiple" selects MultipleWaveRule. The
                    // default "specific" and any other value, including "Multiple", give
                    // SpecificWaveRule.
                    String ruleType  = GetAttribute(rule, "ruletype", "specific");
                    // number has no default here and goes through Int32.Parse, so every WaveRule
                    // needs a whole-number number attribute.
                    String numberToAdd = GetAttribute(rule, "number");
                    String minWave   = GetAttribute(rule, "minwave", "0");
                    String maxWave   = GetAttribute(rule, "maxwave", "0");
                    // Boolean.Parse accepts "true" or "false" in any letter case and throws on
                    // anything else, such as "1".
                    bool   priority  = Boolean.Parse(GetAttribute(rule, "priority", "false"));

                    // Arguments in order are rule type, number, priority, minimum wave and maximum
                    // wave. A missing minwave or maxwave gives 0.
                    WaveRule newRule = new WaveRule((ruleType.Equals("multiple") ? WaveRule.WaveRuleType.MultipleWaveRule : WaveRule.WaveRuleType.SpecificWaveRule), Int32.Parse(numberToAdd), priority, Int32.Parse(minWave), Int32.Parse(maxWave));
                    IEnumerable<XElement> actionGroupNodes = rule.Elements("ActionGroup");
                    foreach (XElement actionGroupNode in actionGroupNodes)
                    {
                        String delay = GetAttribute(actionGroupNode, "delay", "0");
                        String condition = GetAttribute(actionGroupNode, "condition", "None");

                        // Conditions are matched case-sensitively. The default "None" and any
                        // unrecognised text, such as "NoEnemies", leave ConditionType.None.
                        WaveRule.WaveRuleActionGroup.ConditionType conditionType = WaveRule.WaveRuleActionGroup.ConditionType.None;
                        if (condition.Equals("noenemies"))
                        {
                            conditionType = WaveRule.WaveRuleActionGroup.ConditionType.NoEnemies;
                        }
                        else if (condition.Equals("tipoverlayhidden"))
                        {
                            conditionType = WaveRule.WaveRuleActionGroup.ConditionType.TipOverlayHidden;
                        }
                        else if (condition.Equals("delayprevgroup"))
                        {
                            conditionType = WaveRule.WaveRuleActionGroup.ConditionType.DelayPrevGroup;
                        }
                        else if (condition.Equals("nolearnabilityscreen"))
                        {
                            conditionType = WaveRule.WaveRuleActionGroup.ConditionType.NoLearnAbilityScreen;
                        }

                        // Parsing with the invariant culture reads "1.5" as one and a half on
                        // every machine, where a comma-decimal locale would otherwise misread it.
                        float actionDelay = float.Parse(delay, System.Globalization.CultureInfo.InvariantCulture);
                        List<WaveRule.WaveRuleAction> tempActions = new List<WaveRule.WaveRuleAction>();

                        IEnumerable<XElement> actionNodes = actionGroupNode.Elements("Action");
                        foreach (XElement actionNode in actionNodes)
                        {
                            WaveRule.WaveRuleAction action = parseWaveRuleAction(actionNode);
                            tempActions.Add(action);
                        }

                        // Actions keep document order within the group, and groups are added to
                        // the rule in document order.
                        WaveRule.WaveRuleActionGroup newGroup = new WaveRule.WaveRuleActionGroup(actionDelay, conditionType, tempActions);
                        newRule.AddActionGroup(newGroup);
                    }

                    // Action elements placed directly under WaveRule, outside any ActionGroup, go
                    // through the same parser. They are added with AddAction only after all groups
                    // have been added.
                    IEnumerable<XElement> actionNodesLegacy = rule.Elements("Action");
                    foreach (XElement actionNode in actionNodesLegacy)
                    {
                        WaveRule.WaveRuleAction action = parseWaveRuleAction(actionNode);
                        newRule.AddAction(action);
                    }

                    // The rule is stored only after all its groups and direct actions are
                    // attached.
                    mWaveRules.Add(newRule);
                }
            }
        } // END InitFromXML

        /// <summary>
        /// Turns one Action element into a WaveRuleAction. Both grouped actions and actions placed
        /// directly under a rule use it.
        /// </summary>
        private WaveRule.WaveRuleAction parseWaveRuleAction(XElement actionNode)
        {
            String type = GetAttribute(actionNode, "type", "SpawnEnemy");
            
            WaveRule.WaveRuleAction.WaveRuleActionType actionType;
            // Type names are compared case-sensitively. Any unrecognised name falls through to
            // SpawnEnemy, the same result as a missing type attribute.
            if (type.Equals("SpawnPowerupSafePointCrystal"))
            {
                actionType = WaveRule.WaveRuleAction.WaveRuleActionType.SpawnPowerupSafePointCrystal;
            }else if (type.Equals("SpawnOffensiveSafePointCrystal")){
                actionType = WaveRule.WaveRuleAction.WaveRuleActionType.SpawnOffensiveSafePointCrystal;
            }else if (type.Equals("SpawnDefensiveSafePointCrystal")){
                actionType =  WaveRule.WaveRuleAction.WaveRuleActionType.SpawnDefensiveSafePointCrystal;
            }else if (type.Equals("ShowTipOverlay")){
                actionType = WaveRule.WaveRuleAction.WaveRuleActionType.ShowTipOverlay;
            }else if (type.Equals("ModifyLayer")){
                actionType = WaveRule.WaveRuleAction.WaveRuleActionType.ModifyLayer;
            }else if (type.Equals("AdvanceViewport")){
                actionType = WaveRule.WaveRuleAction.WaveRuleActionType.AdvanceViewport;
            }else if (type.Equals("FinalWave")){
                actionType = WaveRule.WaveRuleAction.WaveRuleActionType.FinalWave;
            }else if (type.Equals("NextLevel")){
                actionType = WaveRule.WaveRuleAction.WaveRuleActionType.NextLevel;
            }else if (type.Equals("SandSpawnEnemy")){
                actionType = WaveRule.WaveRuleAction.WaveRuleActionType.SandSpawnEnemy;
            }else if (type.Equals("FadeInSpawnEnemy")){
                actionType = WaveRule.WaveRuleAction.WaveRuleActionType.FadeInSpawnEnemy;
            }else if (type.Equals("ShowLearnAbilityScreen")){
                actionType = WaveRule.WaveRuleAction.WaveRuleActionType.ShowLearnAbilityScreen;
            }else if (type.Equals("ShakeScreen")){
                actionType = WaveRule.WaveRuleAction.WaveRuleActionType.ShakeScreen;
            }
            else{
                actionType = WaveRule.WaveRuleAction.WaveRuleActionType.SpawnEnemy;
            }

            int minCount = 0;
            int maxCount = 0;

            // fall back to the count attribute when no mincount is given
            minCount = Int32.Parse(GetAttribute(actionNode, "mincount", "0"));
            // A mincount of 0, whether written or defaulted, falls back to count, which itself
            // defaults to 1. For example, count="3" with no mincount gives minCount 3. Neither
            // attribute gives 1. mincount="0" with count="0" gives 0.
            if (minCount == 0)
            {
                minCount = Int32.Parse(GetAttribute(actionNode, "count", "1"));
            }

            maxCount = Int32.Parse(GetAttribute(actionNode, "maxcount", "0"));
            // A maxcount of 0 means the same as minCount. For example, count="3" gives a range of
            // 3 to 3, while mincount="2" maxcount="5" gives 2 to 5. The two values are not
            // compared, so a maxcount below mincount is passed on as written.
            if (maxCount == 0)
            {
                maxCount = minCount;
            }

            // chance defaults to 1.0 and is parsed with the invariant culture, so "0.25" reads as
            // a quarter on any locale.
            float chance = float.Parse(GetAttribute(actionNode, "chance", "1.0"), System.Globalization.CultureInfo.InvariantCulture);
            // multiroll defaults to false. Like priority, it must be "true" or "false", or
            // Boolean.Parse throws.
            bool multiroll = Boolean.Parse(GetAttribute(actionNode, "multiroll", "false"));

            // typeId could be: normal, tough, horse, giant(s), flier(s), etc. used for enemes to describe what type to spawn.
            String typeId = GetAttribute(actionNode, "typeId", "");
            // used for safe point crystals (and anything else that uses a spawn point) to know where to spawn.
            String spawnId = GetAttribute(actionNode, "location", "");

            // Parameters is optional and leaves an empty dictionary when absent. Repeated
            // parameter names make Add throw.
            Dictionary<String, String> parameterDetails = new Dictionary<String, String>();
            XElement parametersNode = actionNode.Element("Parameters");
            if (parametersNode != null)
            {
                IEnumerable<XElement> parameters = parametersNode.Elements("Parameter");
                foreach (XElement parameter in parameters)
                {
                    String name = GetAttribute(parameter, "name");
                    String value = GetAttribute(parameter, "value");
                    parameterDetails.Add(name, value);
                }
            }

            // Arguments in order are type, chance, minimum count, maximum count, multiroll,
            // typeId, location and parameters. typeId and location stay empty strings when absent.
            WaveRule.WaveRuleAction action = new WaveRule.WaveRuleAction(actionType, chance, minCount, maxCount, multiroll, typeId, spawnId, parameterDetails);
            
            return action;
        }

        /// <summary>
        /// The List and Dictionary properties return the same instances this class filled, so
        /// changes a caller makes show up for every other reader. WalkBounds and PlayerStart are
        /// structs, so they return copies.
        /// </summary>
        public String LevelId  { get { return mId; } }
        public String LevelName  { get { return mName; } }
        public String BackgroundSprite { get { return mBackgroundSprite; } }
        public String ForegroundSprite { get { return mForegroundSprite; } }
        public String CollisionMapSprite { get { return mCollisionMapSprite; } }
        public Rectangle WalkBounds { get { return mWalkBounds; } }
        public List<Rectangle> Unwalkables { get { return mUnwalkables; } }
        public Vector2 PlayerStart { get { return mPlayerStart; } }
        public List<LevelLayerConfig> LayerConfigs { get { return mLayerConfigs; } }
        public List<WaveRule> WaveRules { get { return mWaveRules; } }
        public int WorldWidth { get { return mWorldWidth; } }
        public int WorldHeight { get { return mWorldHeight; } }
        public Dictionary<String, String> WaveSettings { get { return mWaveSettings; } }
        public String LevelMusic { get { return mMusic; } }
    }
}
