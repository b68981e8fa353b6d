/*
 * Reads one enemy definition from an XML file and exposes it through read-only properties. The
 * constructor creates the empty collections and then calls InitFromXML, which walks the Enemy root
 * element. Name, type, health, death energy and the bounding box are parsed into fields. Sprite
 * sheets, animations, settings and abilities are kept as string maps keyed by their name
 * attribute, and whoever reads them converts the values. The Sprites and Animations sections must
 * be present, while Settings and Abilities are optional.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpriteSheetRuntime;

using Life_After_Death_Windows_Client;

namespace Life_After_Death_Windows_Client
{
    public class EnemyConfig : XMLConfigFile
    {
        /// <summary>
        /// Holds one ability from the Abilities section: its name attribute as AbilityId, and each
        /// nested Property as a name-to-value string pair. Both fields start empty, so an ability
        /// with no Properties element still has a usable map.
        /// </summary>
        public class AbilityInfo
        {
            public string AbilityId;
            public Dictionary<string, string> AbilityProperties;

            public AbilityInfo()
            {
                AbilityId = "";
                AbilityProperties = new Dictionary<string, string>();
            }
        }

        /* Name of the enemy type we have. */
        private string mName;

        private string mEnemyType;

        /* Max HP and death energy. */
        private int mMaxHealth;
        private int mDeathEnergy;

        /* Bounding box of the enemy. */
        private Rectangle mBoundingBox;

        /* Dictionaries storing data about our config. */
        private Dictionary<string, Dictionary<string, string>> mSprites;
        private Dictionary<string, Dictionary<string, string>> mAnimations;
        private Dictionary<string, string> mSettings;
        private Dictionary<string, AbilityInfo> mAbilities;

        public EnemyConfig(string configFile) 
            : base(configFile)
        {
            mSprites = new Dictionary<string, Dictionary<string, string>>();
            mAnimations = new Dictionary<string, Dictionary<string, string>>();
            mSettings = new Dictionary<string, string>();
            mAbilities = new Dictionary<string,AbilityInfo>();

            mBoundingBox = Rectangle.Empty;

            // This call comes after the dictionaries are created because InitFromXML adds into
            // them and would throw NullReferenceException on null collections.
            InitFromXML();
        }

        protected override void InitFromXML()
        {
            /* Retrieve the node for the Enemy element. */
            XElement root = GetNode("Enemy");

            mName = GetNodeText(root.Element("Name"), "");
            mEnemyType = GetNodeText(root.Element("Type"), "");
            // The default text is empty, so if MaxHealth or DeathEnergy yields no text, int.Parse
            // throws FormatException and construction fails.
            mMaxHealth = int.Parse(GetNodeText(root.Element("MaxHealth"), ""));
            mDeathEnergy = int.Parse(GetNodeText(root.Element("DeathEnergy"), ""));

            XElement boundingBox = root.Element("BoundingBox");
            mBoundingBox = new Rectangle();
            // Each missing x, y, width or height attribute falls back to "0", so an absent
            // attribute gives a zero edge or size rather than an exception.
            mBoundingBox.X = int.Parse(GetAttribute(boundingBox, "x", "0"));
            mBoundingBox.Y = int.Parse(GetAttribute(boundingBox, "y", "0"));
            mBoundingBox.Width = int.Parse(GetAttribute(boundingBox, "width", "0"));
            mBoundingBox.Height = int.Parse(GetAttribute(boundingBox, "height", "0"));

            /* Load the configs for the sprite sheets. */
            IEnumerable<XElement> spriteSheets = root.Element("Sprites").Elements("SpriteSheet");
            
            // If root.Element("Sprites") is null, calling Elements on it throws, so the Sprites
            // section is required; the same holds for Animations below.
            foreach (XElement spriteSheet in spriteSheets)
            {
                Dictionary<string, string> sheetProps = new Dictionary<string, string>();
                sheetProps.Add("name", GetAttribute(spriteSheet, "name"));
                sheetProps.Add("file", GetAttribute(spriteSheet, "file"));
                sheetProps.Add("frameWidth", GetAttribute(spriteSheet, "frameWidth"));
                sheetProps.Add("frameHeight", GetAttribute(spriteSheet, "frameHeight"));
                sheetProps.Add("scale", GetAttribute(spriteSheet, "scale"));

                // Dictionary.Add throws ArgumentException on a second sheet with the same name, so
                // names must be unique. Lookups then go by name, e.g. mSprites["walk"]["file"] for
                // a sheet named walk.
                mSprites.Add(sheetProps["name"], sheetProps);
            }

            /* Load the config for the animations. */
            IEnumerable<XElement> anims = root.Element("Animations").Elements("Animation");
            foreach (XElement animation in anims)
            {
                Dictionary<string, string> animProps = new Dictionary<string, string>();
                animProps.Add("name", GetAttribute(animation, "name"));
                animProps.Add("spriteSheet", GetAttribute(animation, "spriteSheet"));
                animProps.Add("startFrame", GetAttribute(animation, "startFrame"));
                animProps.Add("endFrame", GetAttribute(animation, "endFrame"));
                animProps.Add("fps", GetAttribute(animation, "fps"));
                animProps.Add("repeat", GetAttribute(animation, "repeat"));
                // Only these four attributes are given defaults; the six above are read without
                // one.
                animProps.Add("holdLastFrame", GetAttribute(animation, "holdLastFrame", "false"));
                animProps.Add("originX", GetAttribute(animation, "originX", "0"));
                animProps.Add("originY", GetAttribute(animation, "originY", "0"));
                animProps.Add("reverse", GetAttribute(animation, "reverse", "false"));

                mAnimations.Add(animProps["name"], animProps);
            }

            XElement optSettings = root.Element("Settings");

            /* Load the config for the settings. */
            IEnumerable<XElement> settings;

            // Settings is optional, and when it is absent mSettings stays empty.
            if (optSettings != null)
            {
                settings = optSettings.Elements("Setting");

                foreach (XElement setting in settings)
                {
                    // Unlike the GetAttribute calls, reading .Value directly throws
                    // NullReferenceException when a Setting lacks name or value, and a repeated
                    // name throws ArgumentException.
                    mSettings.Add(setting.Attribute("name").Value,
                        setting.Attribute("value").Value);
                }
            }
            
            /* Load the config for the abilities. */
            XElement optAbilities = root.Element("Abilities");
            if (optAbilities != null)
            {
                // The settings variable is reused here to hold the Ability elements.
                settings = optAbilities.Elements("Ability");

                foreach (XElement ability in settings)
                {
                    AbilityInfo newAbility = new AbilityInfo();
                    newAbility.AbilityId = GetAttribute(ability, "name");
                    XElement properties = ability.Element("Properties");
                    // Properties is optional for each ability; without it AbilityProperties stays
                    // empty. A repeated property name within one ability throws ArgumentException.
                    if (properties != null)
                    {
                        IEnumerable<XElement> propertySettings = properties.Elements("Property");
                        foreach (XElement propertySetting in propertySettings)
                        {
                            newAbility.AbilityProperties.Add(GetAttribute(propertySetting, "name"), 
                                                             GetAttribute(propertySetting, "value"));
                        }
                    }
                    // Abilities are keyed by their name attribute, so two abilities with the same
                    // name throw ArgumentException.
                    mAbilities.Add(newAbility.AbilityId, newAbility);
                }
            }
        }

        /* Getter methods */
        public string Name
        {
            get
            {
                return mName;
            }
        }

        public string EnemyType
        {
            get
            {
                return mEnemyType;
            }
        }

        /// <summary>
        /// This and the other dictionary getters return the stored dictionary itself, not a copy,
        /// so a change made by one caller is seen by every other reader of this config.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> Sprites
        {
            get
            {
                return mSprites;
            }
        }

        public Dictionary<string, Dictionary<string, string>> Animations
        {
            get
            {
                return mAnimations;
            }
        }

        public Dictionary<string, string> Settings
        {
            get
            {
                return mSettings;
            }
        }

        public Dictionary<string, AbilityInfo> Abilities
        {
            get
            {
                return mAbilities;
            }
        }

        public int MaxHealth
        {
            get
            {
                return mMaxHealth;
            }
        }

        public int DeathEnergy
        {
            get
            {
                return mDeathEnergy;
            }
        }

        /// <summary>
        /// Rectangle is a struct, so callers get a copy and cannot change the stored box through
        /// this property.
        /// </summary>
        public Rectangle BoundingBox
        {
            get
            {
                return mBoundingBox;
            }
        }
    }
}
