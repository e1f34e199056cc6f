/*
 * Builds a sprite sheet at content build time. Each listed image is built through the texture
 * processor and placed left to right in rows no wider than MAX_SHEET_WIDTH, and all of them are
 * then copied into one packed texture. SpriteSheetContent carries that texture, the rectangles and
 * the name index on to SpriteSheetWriter.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using RacerCustomPipelineRuntime;

namespace RacerCustomPipeline
{
    /// <summary>
    /// A sprite sheet as the pipeline builds it: one texture, the rectangle of each sprite in it,
    /// and each sprite's index by name
    /// </summary>
    public class SpriteSheetContent
    {
        public Texture2DContent Texture = new Texture2DContent();
        public List<Rectangle> SpriteRectangles = new List<Rectangle>();
        public Dictionary<string, int> SpriteNames = new Dictionary<string, int>();
        public SpriteSheet.SpriteSheetType Type;
    }

    /// <summary>
    /// Packs the images that a sheet lists (an XML string[] of image files, relative to it) into one texture,
    /// in rows, and names each sprite after its image file
    /// </summary>
    [ContentProcessor(DisplayName = "Sprite Sheet - Racer")]
    public class SpriteSheetProcessor : ContentProcessor<string[], SpriteSheetContent>
    {
        readonly int MAX_SHEET_WIDTH = 2048;

        public override SpriteSheetContent Process(string[] input, ContentProcessorContext context)
        {
            SpriteSheetContent spriteSheet = new SpriteSheetContent();
            List<BitmapContent> sprites = new List<BitmapContent>();
            // Image paths in the input are relative to the folder of the sheet's own source file.
            string directory = Path.GetDirectoryName(context.SourceIdentity.SourceFilename);
            int x = 0, y = 0, rowHeight = 0, sheetWidth = 0;

            foreach (string imageFile in input)
            {
                TextureContent texture = context.BuildAndLoadAsset<TextureContent, TextureContent>(
                    new ExternalReference<TextureContent>(Path.Combine(directory, imageFile)), "TextureProcessor");
                // Converting to Color pixels lets BitmapContent.Copy below copy each sprite into
                // the Color bitmap being packed.
                texture.ConvertBitmapType(typeof(PixelBitmapContent<Color>));
                BitmapContent sprite = texture.Faces[0][0];

                // A new row starts only when the row already holds a sprite, so an image wider
                // than 2048 gets a row to itself. Example: widths 1500 then 600 put the second
                // sprite at x 0, with y at the height of the first.
                if (x > 0 && x + sprite.Width > MAX_SHEET_WIDTH)
                {
                    x = 0;
                    y += rowHeight;
                    rowHeight = 0;
                }

                // Names are file names without extension. Dictionary.Add throws on a duplicate, so
                // two images with the same name fail the build.
                spriteSheet.SpriteNames.Add(Path.GetFileNameWithoutExtension(imageFile), sprites.Count);
                spriteSheet.SpriteRectangles.Add(new Rectangle(x, y, sprite.Width, sprite.Height));
                sprites.Add(sprite);

                x += sprite.Width;
                rowHeight = System.Math.Max(rowHeight, sprite.Height);
                sheetWidth = System.Math.Max(sheetWidth, x);
            }

            // The height is the top of the last row plus that row's tallest sprite; an empty list
            // gives 0 by 0.
            PixelBitmapContent<Color> packed = new PixelBitmapContent<Color>(sheetWidth, y + rowHeight);
            for (int i = 0; i < sprites.Count; i++)
            {
                Rectangle destination = spriteSheet.SpriteRectangles[i];
                BitmapContent.Copy(sprites[i], new Rectangle(0, 0, destination.Width, destination.Height), packed, destination);
            }

            spriteSheet.Texture.Mipmaps.Add(packed);
            // Zero or one sprite gives Single.
            spriteSheet.Type = sprites.Count > 1 ? SpriteSheet.SpriteSheetType.Multi : SpriteSheet.SpriteSheetType.Single;

            return spriteSheet;
        }
    }
}
