// Stand-in for the SpriteSheetRuntime library (the XNA sprite-sheet sample runtime), which is not
// served as a package. It holds a sheet's texture and its frame rectangles, and the
// ContentTypeReader that MonoGame's ContentManager uses to load a sheet from an .xnb file.
//
// .xnb layout (platform 'd', version 5, uncompressed):
//   readers: 1 -> "SpriteSheetRuntime.SpriteSheetReader, LADGame" (version 0); shared resources: 0
//   object:  reader index 1, then
//            string texture  (a Texture2D asset relative to the .xnb's folder, read as an external reference)
//            int32  frameCount
//            frameCount x (int32 x, int32 y, int32 width, int32 height)
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace SpriteSheetRuntime
{
    public class SpriteSheet
    {
        private readonly List<Rectangle> mFrames;

        public SpriteSheet(Texture2D texture, List<Rectangle> frames)
        {
            Texture = texture;
            mFrames = frames;
        }

        public Texture2D Texture { get; private set; }

        public Rectangle SourceRectangle(int frame)
        {
            return mFrames[frame];
        }
    }

    public class SpriteSheetReader : ContentTypeReader<SpriteSheet>
    {
        protected override SpriteSheet Read(ContentReader input, SpriteSheet existingInstance)
        {
            Texture2D texture = input.ReadExternalReference<Texture2D>();
            int count = input.ReadInt32();
            List<Rectangle> frames = new List<Rectangle>(count);
            for (int i = 0; i < count; i++)
                frames.Add(new Rectangle(input.ReadInt32(), input.ReadInt32(), input.ReadInt32(), input.ReadInt32()));
            return new SpriteSheet(texture, frames);
        }
    }
}
