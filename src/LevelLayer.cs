using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Life_After_Death_Windows_Client
{
    // Data structure for a visible layer of the game level
    // Contains background, foreground, etc image layers, as well as
    // "tile" layer entities
    public class LevelLayer : Drawable
    {
        /// <summary>
        /// The numbers set the order between layers; mScenePosition is never assigned here, so it
        /// stays Background.
        /// </summary>
        public enum LayerScenePosition
        { Background=0, Foreground=1 };

        protected string mId;
        protected LADGame mGame;
        protected World mWorld;
        // Two means of rendering a level layer coexist in this class
        // the backrgound asset is a single sprite image
        // the tiles asset {optional} is a collection of sprite images
        protected SpriteEffect mBackgroundSprite;
        public Sprite BackgroundSprite
        {
            get
            {
                if (mBackgroundSprite == null)
                    return null;
                else
                    return mBackgroundSprite.GetSprite();
            }
        }
        public SpriteEffect BackgroundSpriteEffect
        {
            get
            {
                return mBackgroundSprite;
            }
        }

        protected LevelLayerTile[] mTiles;
       
        //The position of this (Background) layer... normally fixed at (0,0)
        protected Vector2 mPosition;

        //The relative z order location amoung possibly many different layers
        protected LayerScenePosition mScenePosition;

        protected Dictionary<string, LevelLayerEntity> mLayerEntities;
        protected bool mIsVisible;

        // Construct a new instance
        public LevelLayer(LevelConfig.LevelLayerConfig configXML, LADGame game, World world)
        {
            mId = configXML.Id;
            mGame = game;
            mWorld = world;
            // A layer with no "Visible" property starts hidden.
            mIsVisible = configXML.Properties.ContainsKey("Visible") ? Boolean.Parse(configXML.Properties["Visible"]):false;
            mPosition = new Vector2(0, 0);
            mLayerEntities = new Dictionary<string, LevelLayerEntity>();

            mBackgroundSprite = null;
            string bgSpriteFile = configXML.BackgroundSprite;
            if (bgSpriteFile != null && bgSpriteFile.Length > 0)
            {
                mBackgroundSprite = new SpriteEffect(mGame, mWorld, 
                    bgSpriteFile, mPosition, SpriteEffect.SpriteEffectType.None, 0);
            }

            // Load up the tiles (if any)
            if (configXML.Tiles.Count > 0)
            {
                mTiles = new LevelLayerTile[configXML.Tiles.Count];
                int index = 0;
                // Tile positions build up along X only; the parsed x and y values are kept but not
                // used for placement, e.g. widths 512 and 256 put tiles at X 0, 512 and 768.
                Vector2 curTilePos = new Vector2(0, 0);
                foreach (Dictionary<string,string> tileProps in configXML.Tiles)
                {
                    // tiles are placed left-to-right, each after the previous one
                    LevelLayerTile levelLayerTile = new LevelLayerTile();
                    levelLayerTile.x = Int32.Parse(tileProps["x"]);
                    levelLayerTile.y = Int32.Parse(tileProps["y"]);
                    // Invariant culture so "0.5" parses the same on every locale.
                    levelLayerTile.scale = float.Parse(tileProps["scale"], System.Globalization.CultureInfo.InvariantCulture);
                    levelLayerTile.width = Int32.Parse(tileProps["width"]);
                    levelLayerTile.height = Int32.Parse(tileProps["height"]);
                    levelLayerTile.spriteFile = tileProps["sprite"];
                    levelLayerTile.spriteEffect = new SpriteEffect(mGame, mWorld,
                        levelLayerTile.spriteFile, curTilePos, SpriteEffect.SpriteEffectType.None, 0);
                    mTiles[index] = levelLayerTile;
                    curTilePos.X += levelLayerTile.width;
                    index++;
                }
            }
            else
            {
                // No tiles for this layer
                mTiles = new LevelLayerTile[0];
            }

            // The background animation starts only when the layer is visible; SetVisible(true)
            // starts it later.
            if (mIsVisible)
            {
                if (mBackgroundSprite != null)
                {
                    mBackgroundSprite.Reset();
                    mBackgroundSprite.Start();
                }
            }

            // Initialize level layer entities
            foreach (LevelConfig.LevelLayerEntityConfig layerEntityConfig in configXML.EntityConfigs)
            {
                LevelLayerEntity newLayerEntity = LevelLayerEntity.CreateLevelLayerEntity(layerEntityConfig, mGame, mWorld);
                // Duplicate entity ids throw ArgumentException from Dictionary.Add.
                mLayerEntities.Add(layerEntityConfig.Id, newLayerEntity
                    );
                newLayerEntity.Start();
            }
        }

        // Structure to define a single "Tile" of decoration
        public class LevelLayerTile
        {
            public LevelLayerTile()
            {
                x = y = width = height = 0;
                scale = 1.0f;
                spriteFile = "";
                spriteEffect = null;
            }

            public int x;
            public int y;
            public int width;
            public int height;
            public float scale;
            public string spriteFile;
            public SpriteEffect spriteEffect;
        }

        // Getter for layer entities
        public LevelLayerEntity GetLayerEntityById(string id)
        {
            if (!mLayerEntities.ContainsKey(id))
                return null;
            return mLayerEntities[id];
        }

        public LayerScenePosition GetLayerScenePosition()
        {
            return mScenePosition;
        }

        // Getter for the level layer id
        public String GetId()
        {
            return mId;
        }

        // Gets the visibility of the LevelLayer
        public bool IsVisible()
        {
            return mIsVisible;
        }

        // Sets the visibility of the level layer
        public void SetVisible(bool visible)
        {
            mIsVisible = visible;
            // Every call with true restarts the background animation from the beginning, even if
            // it was already visible.
            if (mIsVisible && mBackgroundSprite != null)
            {
                mBackgroundSprite.Reset();
                mBackgroundSprite.Start();
            }
        }

        
        // Draws the layer
        public void Draw()
        {
            if (mIsVisible)
            {
                // Tiles take priority: if a layer has tiles, its background sprite is never drawn,
                // though it is still updated.
                if (mTiles.Length > 0)
                {
                    Rectangle window = mWorld.Viewport;

                    foreach (LevelLayerTile tile in mTiles)
                    {
                        Rectangle backRect = new Rectangle((int)tile.spriteEffect.Position.X,
                                                           (int)tile.spriteEffect.Position.Y,
                                                           tile.width, tile.height);
                        // Tiles outside the viewport are skipped; the check uses the tile's world
                        // rectangle before the offset is taken off.
                        if (window.Intersects(backRect))
                        {
                            // Adjust position via viewport
                            Vector2 drawPos = tile.spriteEffect.Position;
                            drawPos.X -= window.X;
                            drawPos.Y -= window.Y;

                            tile.spriteEffect.Draw(drawPos);
                        }
                    }
                }
                else if (mBackgroundSprite != null)
                {
                    mBackgroundSprite.Draw();
                }

                foreach (var obj in mLayerEntities)
                {
                    obj.Value.Draw();
                }
            }
        }
        
        // Updates the level layer
        public void Update(GameTime gameTime)
        {
            if (mIsVisible)
            {
                if (mBackgroundSprite != null)
                {
                    // Tile sprite effects are never updated here, so only the background animates.
                    mBackgroundSprite.Update(gameTime);
                }
                // Update layer entities
                foreach (var obj in mLayerEntities)
                {
                    obj.Value.Update(gameTime);
                }
            }

        }

    }
}
