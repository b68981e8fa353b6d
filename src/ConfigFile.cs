/*
 * Wraps an XML document, either loaded through the title container or passed in, and offers
 * lookups of elements, element text and attributes that fall back to defaults. ProjectileConfig
 * builds on it by reading a Projectile root element into dictionaries of properties, sprite sheets
 * and animations, plus a list of hit effect configs. The base constructor stores the document
 * first. The derived constructor then calls init before InitFromXML, because parsing reads mXMLDoc
 * and adds into the collections that init creates. A copy made from another ProjectileConfig
 * reuses that config's document and parsed data rather than parsing again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using System.IO;
using System.Xml.Linq;


namespace Life_After_Death_Windows_Client
{
    /// <summary>
    ///  XMLConfigFile - provides an object to access config files
    /// </summary>
    public class XMLConfigFile
    {
        #region Fields
        /// <summary>
        /// Set only by a constructor; every lookup that is not given an element starts from here.
        /// </summary>
        protected XDocument mXMLDoc;    // reference to the XMLDoc - for simplified access;
		#endregion
		#region Constructors and Init
		#region Constructors
        /// <summary>
        /// ConfigFile
        /// </summary>
        public XMLConfigFile(String filename)
        {
            // open the stream that backs the file; it and the reader are closed once the XML is
            // read, or when the read throws
            using (Stream stream = TitleContainer.OpenStream(filename))
            using (TextReader tr = new StreamReader(stream))
            {
                // load the XML DOM
                mXMLDoc = XDocument.Load(tr);
            }
        }

        /// <summary>
        /// XMLConfigFile 
        /// </summary>
        public XMLConfigFile(XDocument xmlDoc)
        {
            // Only the reference is stored, so every config built on the same XDocument sees the
            // same tree.
            mXMLDoc = xmlDoc;
        }
        #endregion
        #endregion
        #region Class Functions
		#region Public Functions
        /// <summary>
        /// GetNode returns the child element of the document with the given name.
        /// </summary>
        public XElement GetNode(String name)
        {
            // XDocument.Element can only match the root element, so this returns null unless the
            // root has this name.
            return mXMLDoc.Element(name);
        }

        public XElement GetNode(XElement context, String name)
        {
            return context.Element(name);
        }

        public IEnumerable<System.Xml.Linq.XElement> GetNodes(String name)
        {
            return mXMLDoc.Elements(name);
        }

        public IEnumerable<System.Xml.Linq.XElement> GetNodes(XElement node, String name)
        {
            return node.Elements(name);
        }

        public String GetNodeText(String name)
        {
            return GetNodeText(name, "");
        }

        /// <summary>
        /// GetNodeText returns the inner text value of an element
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public String GetNodeText(String name, String defaultVal)
        {
            XElement node = GetNode(name);
            
            // A missing element comes back as null, and the overload below turns that into
            // defaultVal.
            return GetNodeText(node, defaultVal);
        }

        /// <summary>
        /// GetNodeText returns the inner text value of an element
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public String GetNodeText(XElement node, String name, String defaultVal)
        {
            // A null node throws NullReferenceException here, while a missing child only yields
            // null and so the default.
            node = node.Element(name) ;
            return GetNodeText(node, defaultVal);
        }

        /// <summary>
        /// Element text is returned, but both a null node and an empty text give defaultVal; for
        /// example, &lt;Speed/&gt; with default "5" returns "5".
        /// </summary>
        public String GetNodeText(XElement node, String defaultVal)
        {
            String value = "";

            if (node != null)
            {
                value = node.Value;
            }

            if (value.Length == 0)
            {
                value = defaultVal;
            }

            return value;
        }

        public String GetAttribute(XElement node, String attribute)
        {
            // Unlike GetNodeText, an attribute that is present but empty returns "" rather than
            // the default.
            return GetAttribute(node, attribute, "");
        }

        public String GetAttribute(XElement node, String attribute, String defaultValue)
        {
            // The node must be non-null; Attribute returns null when the attribute is absent,
            // which selects defaultValue below.
            XAttribute attr = node.Attribute(attribute);

            if (attr != null)
            {
                return attr.Value;
            }

            return defaultValue;
        }



		/// <summary>
		/// Empty hook that the base constructors do not call; ProjectileConfig overrides it and
		/// calls it itself.
		/// </summary>
		protected virtual void InitFromXML()
		{
        }

		#endregion
		#endregion
	}


	/// <summary>
	/// ProjectileConfig represents the config 
	/// </summary>
	public class ProjectileConfig : XMLConfigFile
	{
		// xml config info
		protected string mName;
		/// <summary>
		/// Keyed by sprite sheet name; each inner dictionary maps attribute names to their raw
		/// string values.
		/// </summary>
		Dictionary<String, Dictionary<String, String>> mSprites;
		/// <summary>
		/// Keyed by animation name, with the same string-per-attribute layout as mSprites.
		/// </summary>
		Dictionary<String, Dictionary<String, String>> mAnimations;
        Dictionary<String, String> mProperties;
		List<Effect.EffectConfig> mHitEffects;

		// specific stuff that needs to be stored besides xml config
		private int mMoveSpeed;
		private int mDamageAmount;
		private Microsoft.Xna.Framework.Rectangle mBoundingBox;
		private float mDuration; // how long in seconds this projectile should last (if not destroyed on hit)
		private float mMaxDistance; // shorthand for how far this projectile can be redirected (i.e. if bounced)
		private float mGravity;
		private bool mCollidable;
		private bool mDestroyOnHit;
		
			
		private String mConfigFile;

		public ProjectileConfig(String configFile) : base(configFile)
		{
			// init must come first, since InitFromXML adds into the collections that init creates.
			init();
			InitFromXML();
		}

		/// <summary>
		/// Takes its data from other instead of parsing. The outer dictionaries are new, but the
		/// inner sprite and animation dictionaries and the hit effect list are the same instances
		/// as in other.
		/// </summary>
		public ProjectileConfig(ProjectileConfig other) : base(other.mXMLDoc)
		{
			init();
			
			foreach (KeyValuePair<string,Dictionary<string, string>> pair in other.mSprites)
			{
				mSprites.Add(pair.Key, pair.Value);
			}

            foreach (KeyValuePair<string, Dictionary<string, string>> pair in other.mAnimations)
			{
				mAnimations.Add(pair.Key, pair.Value);
			}

            foreach (KeyValuePair<string, string> pair in other.mProperties)
            {
                mProperties.Add(pair.Key, pair.Value);
            }

			// The list is shared, so an effect added through one config's HitEffects appears in
			// the other.
			mHitEffects = other.mHitEffects;
			mDuration = other.mDuration;
			mMaxDistance = other.mMaxDistance;
			mGravity = other.mGravity;
			mCollidable = other.mCollidable;
			mDestroyOnHit = other.mDestroyOnHit;
		}

		/// <summary>
		/// Besides setting defaults, calling this again replaces every collection and discards
		/// anything already parsed.
		/// </summary>
		protected void init()
		{
			mSprites = new Dictionary<String, Dictionary<String, String>>();
			mAnimations = new Dictionary<String, Dictionary<String, String>>();
            mProperties = new Dictionary<string, string>();
			mHitEffects = new List<Effect.EffectConfig>();
			mDuration = 0;
			mMaxDistance = 0;
			mGravity = 0;
			mCollidable = true;
			mDestroyOnHit = true;
		}

		/// <summary>
		/// InitFromXML populates this projectile config object with properties 
		/// and attributes from an xml document
		/// </summary>
		protected override void InitFromXML()
		{
			base.InitFromXML();
			
			// populate new
			XElement projectileNode = GetNode("Projectile");

            // projectileNode is null unless the root element is named Projectile, and then this
            // line throws.
            XElement properties = projectileNode.Element("Properties");

            if (properties != null)
            {
                IEnumerable<XElement> propNodes = properties.Elements("Property");

                foreach (XElement property in propNodes)
                {
                    // A Property without a name attribute gets the empty default as its key;
                    // Dictionary.Add throws ArgumentException on a repeated name.
                    String propName = GetAttribute(property, "name");
                    String value = GetAttribute(property, "value", "");

                    mProperties.Add(propName, value);
                }
            }
            

			// Parse out sprites
			IEnumerable<XElement> spriteNodes = projectileNode.Element("Sprites").Elements("SpriteSheet");
			// Unlike Properties and HitEffects, a Sprites element is required: the line above
			// throws if it is absent, and the same holds for Animations below.
			foreach (XElement spriteNode in spriteNodes)
			{
				Dictionary<String, String> spriteData = new Dictionary<String, String>();
				spriteData.Add("name", GetAttribute(spriteNode, "name"));
				spriteData.Add("file", GetAttribute(spriteNode, "file"));
				spriteData.Add("frameWidth", GetAttribute(spriteNode, "frameWidth"));
				spriteData.Add("frameHeight", GetAttribute(spriteNode, "frameHeight"));
                // All values stay strings; scale falls back to "1.0" and the other attributes to
                // empty.
                spriteData.Add("scale", GetAttribute(spriteNode, "scale", "1.0"));

				// Sprites are keyed by their name attribute, so two sheets with the same name make
				// Add throw.
				mSprites.Add(spriteData["name"], spriteData);
			}


			// parse out animations and store in mAnimations
			IEnumerable<XElement> animNodes = projectileNode.Element("Animations").Elements("Animation");

			foreach (XElement animNode in animNodes)
			{
				Dictionary<String, String> animData = new Dictionary<String, String>();

				animData.Add("name", GetAttribute(animNode, "name"));
				animData.Add("spriteSheet", GetAttribute(animNode, "spriteSheet"));
				animData.Add("startFrame", GetAttribute(animNode, "startFrame"));
				animData.Add("endFrame", GetAttribute(animNode, "endFrame"));
				animData.Add("fps", GetAttribute(animNode, "fps"));
				animData.Add("repeat", GetAttribute(animNode, "repeat"));
                // Origins default to "0" and holdLastFrame to "false" when omitted.
                animData.Add("originX", GetAttribute(animNode, "originX", "0"));
                animData.Add("originY", GetAttribute(animNode, "originY", "0"));
                animData.Add("holdLastFrame", GetAttribute(animNode, "holdLastFrame", "false"));


				// A repeated animation name throws here, the same as for sprites.
				mAnimations.Add(animData["name"], animData);
			}

			// parse out hit effects
            XElement effectsNode = projectileNode.Element("HitEffects");

			if (effectsNode != null)
            {
				// parse out the hit effects
				IEnumerable<XElement> effects = effectsNode.Elements("Effect");

                foreach (XElement effect in effects)
                {
                    Effect.EffectConfig myEffect = new Effect.EffectConfig();

                    myEffect.Id = GetAttribute(effect, "id");
                    // InvariantCulture makes "0.25" parse with a dot in any locale; an absent
                    // attribute gives 0, and non-numeric text throws FormatException.
                    myEffect.TriggerChance = float.Parse(GetAttribute(effect, "triggerchance", "0"), System.Globalization.CultureInfo.InvariantCulture);
                    String applyType = GetAttribute(effect, "apply", "");

                    // The match is exact and case-sensitive; any other apply value leaves
                    // ApplyType unassigned here.
                    if (applyType.Equals("instant"))
                    {
                        myEffect.ApplyType = Effect.EffectConfig.EffectApplyType.Instant;
                    }
                    else if (applyType.Equals("instantduration"))
                    {
                        myEffect.ApplyType = Effect.EffectConfig.EffectApplyType.InstantDuration;
                    }

                    XElement propertiesNode = effect.Element("Properties");

                    if (propertiesNode != null)
                    {
                        // parse the properties

                        IEnumerable<XElement> effectProperties = effect.Element("Properties").Elements("Property");

                        foreach (XElement property in effectProperties)
                        {
                            String propName = GetAttribute(property, "name");
                            String value = GetAttribute(property, "value", "");
                            myEffect.Properties.Add(propName, value);
                        }
                    }

                    mHitEffects.Add(myEffect);
                    
                }
            }	
		}

		/// <summary>
		/// These properties return the live collections, so changes made by callers alter this
		/// config and any copy that shares them.
		/// </summary>
		public Dictionary<String, Dictionary<String, String>> Sprites
		{
			get
			{
				return this.mSprites;
			}
		}

		public Dictionary<String, Dictionary<String, String>> Animations
		{
			get
			{
				return this.mAnimations;
			}
		}

		public List<Effect.EffectConfig> HitEffects
		{
			get
			{
				return this.mHitEffects;
			}
		}

        public Dictionary<String, String> Properties
        {
            get
            {
                return this.mProperties;
            }
        }

	}
}
