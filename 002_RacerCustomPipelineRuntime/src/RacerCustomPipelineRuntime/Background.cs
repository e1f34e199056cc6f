using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace RacerCustomPipelineRuntime
{
    public class Background
    {
        private string m_backTextureName;
        private Vector2 m_backTexturePosition;
        private int m_backScrollSpeed;
        private ScrollType m_backScrollType;

        public Background()
        {
        }

        /// <summary>
        /// Content stores this enum by its underlying value, so reordering members changes what
        /// stored content means.
        /// </summary>
        public enum ScrollType { Horizontal, Vertical, Both, None, };

        public struct LayerInformation
        {
            public string m_textureName;
            public Vector2 m_position;
            public Vector2 m_repeatNumber;
            public Vector2 m_repeatSpacing;
            public bool m_autoScroll;

            public LayerInformation(string textureName, Vector2 position, Vector2 repeatNumber, 
                Vector2 repeatSpacing, bool autoScroll)
            {
                m_textureName = textureName;
                m_position = position;
                m_repeatNumber = repeatNumber;
                m_repeatSpacing = repeatSpacing;
                m_autoScroll = autoScroll;
            }
        };

        public string BackTextureName
        {
            get { return m_backTextureName; }
            set { m_backTextureName = value; }
        }

        public Vector2 BackTexturePosition
        {
            get { return m_backTexturePosition; }
            set { m_backTexturePosition = value; }
        }

        public int BackScrollSpeed
        {
            get { return m_backScrollSpeed; }
            set { m_backScrollSpeed = value; }
        }

        public ScrollType BackScrollType
        {
            get { return m_backScrollType; }
            set { m_backScrollType = value; }
        }

        /// <summary>
        /// Appends one texture-sized rectangle per grid cell to both lists, row by row, without
        /// clearing them; zero rows or columns adds nothing. Position, spacing and scroll are
        /// truncated to int.
        /// </summary>
        public void CalculateInitialDestinations(int rows, int columns,
                                                    Vector2 initialPosition,
                                                    Vector2 spacing,
                                                    Vector2 initialScroll,
                                                    Texture2D texture,
                                                    ref List<Rectangle> currentDestinations,
                                                    ref List<Rectangle> origDestinations)
        {
            // Current Offset where we are drawing the repeated texture so we can do the spacing between them
            int currentOffsetWidth = 0;
            int currentOffsetHeight = 0;

            // Loop through the rows
            for (int i = 0; i < rows; i++)
            {
                // Loop through the columns
                for (int j = 0; j < columns; j++)
                {
                    // Add a new destination to the lists
                    // Adjust with the initial scroll amount
                    Rectangle newDestination = new Rectangle((int)initialPosition.X + currentOffsetWidth - (int)initialScroll.X,
                            (int)initialPosition.Y + currentOffsetHeight - (int)initialScroll.Y, texture.Width, texture.Height);
                    currentOffsetWidth += texture.Width + (int)spacing.X;

                    currentDestinations.Add(newDestination);
                    // Both lists receive the same rectangle value, so they start out identical.
                    origDestinations.Add(newDestination);
                }

                // Add row height to offset
                currentOffsetHeight += texture.Height + (int)spacing.Y;
                // Each new row starts again at the left edge, shifted only by the row height.
                currentOffsetWidth = 0;
            }
        }
    }

    /// <summary>
    /// Reads LayerInformation structs for a Background.
    /// </summary>
    public class BackgroundLayerInformationReader : ContentTypeReader<Background.LayerInformation>
    {
        /// <summary>
        /// Fields must be read in the same order and types they were written; existingInstance is
        /// ignored.
        /// </summary>
        protected override Background.LayerInformation Read(ContentReader input, Background.LayerInformation existingInstance)
        {
            // Read in our custom types one by one
            return new Background.LayerInformation() { m_textureName = input.ReadObject<string>(), 
                                                           m_position = input.ReadObject<Vector2>(),
                                                           m_repeatNumber = input.ReadObject<Vector2>(),
                                                           m_repeatSpacing = input.ReadObject<Vector2>(),
                                                           m_autoScroll = input.ReadObject<bool>()};
        }
    }

    public class SpriteSheetReader : ContentTypeReader<SpriteSheet>
    {
        protected override SpriteSheet Read(ContentReader input, SpriteSheet existingInstance)
        {
            return new SpriteSheet(input);
        }
    }

    public class SpriteSheet
    {
        /// <summary>
        /// Single textures will be one single texture with a name and wont have any other textures
        /// Multi textures will have the name be the whole path of the directory it came from
        /// Then the individual textures that made that directory.
        /// </summary>
        public enum SpriteSheetType { Single, Multi };

        private Texture2D texture;
        private Rectangle[] spriteRectangles;
        Dictionary<string, int> spriteNames;
        List<string> spriteNamesList;
        string name;
        SpriteSheetType spriteSheetType;

        public string Name { get { return name; } set { name = value; } }

        /// <summary>
        /// Read order must match the writer: texture, rectangles, name-to-index map, then sheet
        /// type.
        /// </summary>
        internal SpriteSheet(ContentReader input)
        {
            this.texture = input.ReadObject<Texture2D>();
            this.spriteRectangles = input.ReadObject<Rectangle[]>();
            this.spriteNames = input.ReadObject<Dictionary<string, int>>();

            // Since read data is read into a dictionary we want to convert it into a list
            this.spriteNamesList = new List<string>();

            // The list follows the dictionary's enumeration order, not the stored index values.
            foreach (KeyValuePair<string, int> pair in spriteNames)
            {
                spriteNamesList.Add(pair.Key);
            }

            this.spriteSheetType = input.ReadObject<SpriteSheetType>();
        }

        public Texture2D Texture
        {
            get { return texture; }
        }

        public int Count
        {
            // Counts names, not rectangles, so it can differ from SourceRectangles.Length.
            get { return spriteNames.Count; }
        }

        public Rectangle[] SourceRectangles
        {
            get { return spriteRectangles; }
        }

        public List<string> SpriteNames
        {
            get { return spriteNamesList; }
        }

        public SpriteSheetType Type
        {
            get { return spriteSheetType; }
        }

        // Return the source rectangle at the specified spriteName
        public Rectangle SourceRectangle(string spriteName)
        {
            // An unknown name resolves to index 0, so this returns the first rectangle instead of
            // failing.
            int index = GetIndex(spriteName);

            return spriteRectangles[index];
        }

        // Return the source rectangle at the specified index
        public Rectangle SourceRectangle(int spriteIndex)
        {
            // Checked here so a bad index is reported against this parameter.
            if (spriteIndex < 0 || spriteIndex >= spriteRectangles.Length)
            {
                throw new ArgumentOutOfRangeException("spriteIndex");
            }

            return spriteRectangles[spriteIndex];
        }

        /// <summary>
        /// Returns the index of the given spriteName
        /// </summary>
        public int GetIndex(string spriteName)
        {
            int index;

            // TryGetValue leaves index at 0 when the name is missing; a null name throws.
            spriteNames.TryGetValue(spriteName, out index);

            return index;
        }

        /// <summary>
        /// Returns the name of the given index
        /// </summary>
        public string GetName(int index)
        {
            // Unchecked; an out-of-range index throws from the list.
            return spriteNamesList[index];
        }
    }

    public class BackgroundReader : ContentTypeReader<Background>
    {
        protected override Background Read(ContentReader input, Background existingInstance)
        {
            // A new Background is always built, whatever instance was passed in.
            existingInstance = new Background();
            existingInstance.BackTextureName = input.ReadObject<string>();
            existingInstance.BackTexturePosition = input.ReadObject<Vector2>();
            existingInstance.BackScrollSpeed = input.ReadObject<int>();
            existingInstance.BackScrollType = input.ReadObject<Background.ScrollType>();

            return existingInstance;
        }
    }
}
