/*
 * Reads one ability definition from XML into public fields that the game's Ability code uses. The
 * constructor first creates the requirement, cost and collection objects, then runs InitFromXML.
 * That method fills them from the Ability node in a fixed order: the scalar fields, then the
 * optional Requirements, Cost and Binding blocks, then Properties, Effects, Sprites and
 * Animations. A block that is absent leaves its defaults, and Binding alone stays null. Numbers
 * are parsed eagerly, so a malformed value throws from the constructor. Sprite and animation
 * attributes are kept as text for the code that builds the graphics.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Life_After_Death_Windows_Client
{
    /// <summary>
    /// AbilityConfig represents an ability read from an XML file with an Ability root:
    /// Name, AbilityType, Requirements, Cost, Binding, Properties, Effects, Sprites and Animations.
    /// </summary>
    public class AbilityConfig : XMLConfigFile
    {
        /// <summary>
        /// The control that uses the ability once it is learned.
        /// </summary>
        public class BindingDefinition
        {
            public string Id;
            /// <summary>
            /// Button and Key are each set only when the Binding node has that attribute, so either
            /// one may stay null.
            /// </summary>
            public Buttons? Button;
            public Keys? Key;
        }

        public string Name;
        public Ability.AbilityTypes AbilityType;
        public Ability.AbilityRequirements Requirements;
        public Ability.AbilityCost Cost;
        public BindingDefinition Binding;
        /// <summary>
        /// Keyed by property name and filled by ReadProperties, so a repeated name in the file
        /// throws.
        /// </summary>
        public Dictionary<String, String> Properties;
        public List<Effect.EffectConfig> AbilityEffects;
        /// <summary>
        /// Keyed by each SpriteSheet's name attribute; each inner map holds name, file and scale,
        /// and scale falls back to the text "1.0".
        /// </summary>
        public Dictionary<String, Dictionary<String, String>> Sprites;
        /// <summary>
        /// Keyed by animation name; the inner spriteSheet value names a Sprites entry, and the
        /// frame, fps and origin values stay as strings.
        /// </summary>
        public Dictionary<String, Dictionary<String, String>> Animations;

        public AbilityConfig(String configFile) : base(configFile)
        {
            // Created here so that InitFromXML only adds to them; Binding is not created here and
            // exists only when the XML has a Binding node.
            Requirements = new Ability.AbilityRequirements();
            Cost = new Ability.AbilityCost();
            Properties = new Dictionary<string, string>();
            AbilityEffects = new List<Effect.EffectConfig>();
            Sprites = new Dictionary<String, Dictionary<String, String>>();
            Animations = new Dictionary<String, Dictionary<String, String>>();
            InitFromXML();
        }

        /// <summary>
        /// A second call would add into the same collections, so any repeated Properties, Sprites
        /// or Animations key would throw.
        /// </summary>
        protected override void InitFromXML()
        {
            base.InitFromXML();

            XElement abilityNode = GetNode("Ability");
            Name = GetNodeText(abilityNode, "Name", "");
            // Enum.Parse throws for text that is not an AbilityTypes member, and that includes the
            // fallback text passed here.
            AbilityType = (Ability.AbilityTypes)Enum.Parse(typeof(Ability.AbilityTypes), GetNodeText(abilityNode, "AbilityType", "Default"));

            XElement node = abilityNode.Element("Requirements");
            if (node != null)
            {
                // Each requirement attribute falls back to 0 (GameMode to empty text), so a
                // partial Requirements node is valid; Int32.Parse throws on non-numeric text.
                Requirements.DeathEnergy = Int32.Parse(GetAttribute(node, "DeathEnergy", "0"));
                Requirements.SpecialEnergy = Int32.Parse(GetAttribute(node, "SpecialEnergy", "0"));
                Requirements.UnitType = Int32.Parse(GetAttribute(node, "UnitType", "0"));
                Requirements.UnitState = Int32.Parse(GetAttribute(node, "UnitState", "0"));
                Requirements.MinRange = Int32.Parse(GetAttribute(node, "MinRange", "0"));
                Requirements.MaxRange = Int32.Parse(GetAttribute(node, "MaxRange", "0"));
                Requirements.MinTargets = Int32.Parse(GetAttribute(node, "MinTargets", "0"));
                Requirements.MaxTargets = Int32.Parse(GetAttribute(node, "MaxTargets", "0"));
                Requirements.GameMode = GetAttribute(node, "GameMode", "");

                // Only a RangeBoundingBox child turns on UseRangeBoundingBox; without it the flag
                // keeps its default.
                XElement box = node.Element("RangeBoundingBox");
                if (box != null)
                {
                    Requirements.RangeBoundingBox = new Rectangle(Int32.Parse(GetAttribute(box, "x", "0")), Int32.Parse(GetAttribute(box, "y", "0")),
                        Int32.Parse(GetAttribute(box, "width", "0")), Int32.Parse(GetAttribute(box, "height", "0")));
                    Requirements.UseRangeBoundingBox = true;
                }
            }

            node = abilityNode.Element("Cost");
            if (node != null)
            {
                Cost.DeathEnergy = Int32.Parse(GetAttribute(node, "DeathEnergy", "0"));
                Cost.SpecialEnergy = Int32.Parse(GetAttribute(node, "SpecialEnergy", "0"));
                // The invariant culture makes "1.5" mean one and a half seconds even under a
                // locale that writes decimals with a comma.
                Cost.Cooldown = float.Parse(GetAttribute(node, "Cooldown", "0"), CultureInfo.InvariantCulture);
            }

            node = abilityNode.Element("Binding");
            if (node != null)
            {
                Binding = new BindingDefinition();
                Binding.Id = GetAttribute(node, "id");
                // The attribute is checked first because parsing an absent value would throw; for
                // example key="C" gives Keys.C and leaves Button null.
                if (node.Attribute("button") != null)
                    Binding.Button = (Buttons)Enum.Parse(typeof(Buttons), GetAttribute(node, "button"));
                if (node.Attribute("key") != null)
                    Binding.Key = (Keys)Enum.Parse(typeof(Keys), GetAttribute(node, "key"));
            }

            // An absent Properties node leaves the dictionary empty.
            ReadProperties(abilityNode.Element("Properties"), Properties);

            node = abilityNode.Element("Effects");
            if (node != null)
            {
                foreach (XElement effect in node.Elements("Effect"))
                {
                    // Each Effect element becomes its own EffectConfig, in document order;
                    // triggerchance falls back to 1 and is read with the invariant culture.
                    Effect.EffectConfig myEffect = new Effect.EffectConfig(GetAttribute(effect, "id"));
                    myEffect.TriggerChance = float.Parse(GetAttribute(effect, "triggerchance", "1"), CultureInfo.InvariantCulture);
                    String applyType = GetAttribute(effect, "apply", "");
                    // Only these exact lowercase texts match; any other apply value, including
                    // none, leaves ApplyType as EffectConfig set it.
                    if (applyType.Equals("passive"))
                        myEffect.ApplyType = Effect.EffectConfig.EffectApplyType.Passive;
                    else if (applyType.Equals("instantduration"))
                        myEffect.ApplyType = Effect.EffectConfig.EffectApplyType.InstantDuration;
                    else if (applyType.Equals("duration"))
                        myEffect.ApplyType = Effect.EffectConfig.EffectApplyType.Duration;
                    // Boolean.Parse accepts true or false in any letter case and throws on any
                    // other text.
                    myEffect.Delayed = Boolean.Parse(GetAttribute(effect, "delayed", "false"));
                    ReadProperties(effect.Element("Properties"), myEffect.Properties);
                    AbilityEffects.Add(myEffect);
                }
            }

            node = abilityNode.Element("Sprites");
            if (node != null)
            {
                foreach (XElement spriteNode in node.Elements("SpriteSheet"))
                {
                    Dictionary<String, String> spriteData = new Dictionary<String, String>();
                    spriteData.Add("name", GetAttribute(spriteNode, "name"));
                    spriteData.Add("file", GetAttribute(spriteNode, "file"));
                    spriteData.Add("scale", GetAttribute(spriteNode, "scale", "1.0"));
                    // Dictionary.Add throws if two sheets share a name.
                    Sprites.Add(spriteData["name"], spriteData);
                }
            }

            node = abilityNode.Element("Animations");
            if (node != null)
            {
                foreach (XElement animNode in node.Elements("Animation"))
                {
                    Dictionary<String, String> animData = new Dictionary<String, String>();
                    animData.Add("name", GetAttribute(animNode, "name"));
                    animData.Add("spriteSheet", GetAttribute(animNode, "spriteSheet"));
                    animData.Add("startFrame", GetAttribute(animNode, "startFrame"));
                    animData.Add("endFrame", GetAttribute(animNode, "endFrame"));
                    animData.Add("fps", GetAttribute(animNode, "fps"));
                    animData.Add("repeat", GetAttribute(animNode, "repeat"));
                    // Only holdLastFrame and the origin get fallbacks; the six attributes before
                    // them are read without one.
                    animData.Add("holdLastFrame", GetAttribute(animNode, "holdLastFrame", "false"));
                    animData.Add("originX", GetAttribute(animNode, "originX", "0"));
                    animData.Add("originY", GetAttribute(animNode, "originY", "0"));
                    Animations.Add(animData["name"], animData);
                }
            }
        }

        /// <summary>
        /// Copies each Property child's name and value into the given map, using empty text for a
        /// missing value; a repeated name throws from Dictionary.Add. Both the ability's own
        /// Properties and each effect's Properties are filled this way.
        /// </summary>
        private void ReadProperties(XElement properties, Dictionary<String, String> into)
        {
            if (properties == null)
                return;

            foreach (XElement property in properties.Elements("Property"))
            {
                into.Add(GetAttribute(property, "name"), GetAttribute(property, "value", ""));
            }
        }
    }
}
