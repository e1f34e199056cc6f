/*
 * Builds and shows a paged palette of map templates for the editor. LoadTemplateInformation walks
 * the map's templates once and gives each one a page number, a slot on that page and a scaled
 * screen rectangle. DrawPalette, OnTemplate and GetTemplateIndex then read those entries for the
 * page chosen through CurrentPage. CurrentPage only wraps as intended after loading, because
 * loading sets the last page number it wraps to. Indices returned by OnTemplate and
 * GetTemplateIndex are positions in the loaded list, and these match positions in map.Templates.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RacerCustomPipelineRuntime;

namespace RacerLevelEditor
{
    public class Palette
    {
        #region Declarations

        /// <summary>
        /// One entry per loaded template, in map order. The list is never cleared, so a second
        /// LoadTemplateInformation call appends after the first set.
        /// </summary>
        List<PaletteTemplateInfo> m_templateInfo;
        int m_width;
        int m_height;

        Point m_location;

        int m_currentPage;
        /// <summary>
        /// Zero-based number of the last page, not a count: with templates on pages 0 and 1 it
        /// holds 1.
        /// </summary>
        int m_numberOfPages;

        /// <summary>
        /// A page break happens when a page's slot index reaches MAX_PER_PAGE - 1, so a page holds
        /// at most seven templates.
        /// </summary>
        readonly int MAX_PER_PAGE = 8;

        #endregion

        #region Init

        public Palette(int width, int height, Point location)
        {
            m_width = width;
            m_height = height;
            m_location = location;
            m_currentPage = 0;

            m_templateInfo = new List<PaletteTemplateInfo>();
        }

        #endregion

        #region Properties

        public int CurrentPage
        {
            get { return m_currentPage; }

            // Wraps in both directions over 0..m_numberOfPages: with a last page of 2, setting 3
            // gives 0 and setting -1 gives 2.
            set
            {
                m_currentPage = value;
                if (m_currentPage > m_numberOfPages)
                {
                    m_currentPage = 0;
                }
                else if (m_currentPage < 0)
                {
                    m_currentPage = m_numberOfPages;
                }
            }
        }

        #endregion

        #region Methods

        //Draws the palette and each of the templates
        public void DrawPalette(SpriteBatch spriteBatch, Texture2D nullTexture, Text text, List<SpriteSheet> spriteSheets)
        {
            text.Size = 0.8f;

            // Opens its own batch, so call this outside any other Begin/End pair on the same
            // SpriteBatch.
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
            // A translucent black backdrop (alpha 100) over the palette bounds, drawn first so the
            // templates sit on top of it.
            spriteBatch.Draw(nullTexture, new Rectangle(m_location.X, m_location.Y, m_width, m_height), new Color(0, 0, 0, 100));

            for (int i = 0; i < m_templateInfo.Count; i++)
            {
                if (m_templateInfo[i].m_pageNumber == m_currentPage)
                {
                    spriteBatch.Draw(spriteSheets[m_templateInfo[i].m_spriteSheetNumber].Texture, 
                        m_templateInfo[i].m_templateScreenLocation, m_templateInfo[i].m_templateSourceRectangle, Color.White);

                    text.Color = Color.White;

                    char[] cutter = { '_' };
                    // Shows only the part of the name before the first underscore.
                    string templateName = m_templateInfo[i].m_templateName.Split(cutter)[0];
                    // The slot number is shown one-based, so slot 0 reads (1).
                    string templatePage = "(" + (m_templateInfo[i].m_pageIndex + 1) + ")";

                    text.DrawText(m_templateInfo[i].m_templateScreenLocation.X + 50, m_templateInfo[i].m_templateScreenLocation.Y, templatePage, 0.75f, false);

                    // Names longer than 13 characters are drawn smaller, at 0.55 instead of 0.75.
                    if (templateName.Length <= 13)
                    {
                        text.DrawText(m_templateInfo[i].m_templateScreenLocation.X + 50, m_templateInfo[i].m_templateScreenLocation.Y + 25, templateName, 0.75f, false);
                    }
                    else
                    {
                        text.DrawText(m_templateInfo[i].m_templateScreenLocation.X + 50, m_templateInfo[i].m_templateScreenLocation.Y + 25, templateName, 0.55f, false);
                    }
                }
            }
            spriteBatch.End();
        }

        //Creates the templateInfo from the tempaltes provided
        public void LoadTemplateInformation(Map map)
        {
            int pageIndex = 0;
            // The first slot on a page sits at Y 68 (64 * 1.0625), and later slots step down 60
            // pixels each, giving 68, 128, 188 and so on.
            int startPosY = (int)(64 * 1.0625f);
            int yOffSet = (int)(60 * 1.0f);
            int pageNumber = 0;

            Rectangle location = new Rectangle();

            // Stops at the first null template, so templates after a gap are never listed.
            for (int i = 0; i < map.Templates.Length; i++)
            {
                if (map.Templates[i] == null)
                {
                    break;
                }

                if (map.Templates[i] != null)
                {
                    PaletteTemplateInfo paletteTemplateInfo = new PaletteTemplateInfo();

                    // Tests the previous entry's rectangle, since location still holds it. A new
                    // page starts once that entry reached past the palette's bottom edge or the
                    // slot index reached seven. Resetting Y to 0 makes the next step place the
                    // entry at startPosY.
                    if (location.Y + location.Height > m_location.Y + m_height || pageIndex == MAX_PER_PAGE - 1)
                    {
                        pageNumber++;
                        pageIndex = 0;
                        location.Y = 0;
                    }

                    paletteTemplateInfo.m_pageIndex = pageIndex;

                    SpriteSheet spriteSheet = map.GetSpriteSheet(map.Templates[i].SpriteSheetNumber);
                    Rectangle templateSpriteSheetTextures = new Rectangle(0, 0, map.Templates[i].Width, map.Templates[i].Height);

                    location.X = m_location.X;

                    if (location.Y == 0)
                    {
                        location.Y = startPosY;
                    }
                    else
                    {
                        location.Y += yOffSet;
                    }

                    // Scales the icon by aspect ratio. Wider sprites get width 45 and height
                    // h/w*70, so a 128x64 sprite gives 45x35. All others, squares included, get
                    // height 45 and width w/h*45, so 32x64 gives 22x45. A computed side of exactly
                    // 1 is raised to 10.
                    if (templateSpriteSheetTextures.Width > templateSpriteSheetTextures.Height)
                    {
                        location.Width = (int)(45 * 1.0f);
                        location.Height = (int)(((float)templateSpriteSheetTextures.Height / (float)templateSpriteSheetTextures.Width) * 70);

                        if (location.Height == 1)
                        {
                            location.Height = 10;
                        }
                    }
                    else
                    {
                        location.Height = (int)(45 * 1.0f);
                        location.Width = (int)(((float)templateSpriteSheetTextures.Width / (float)templateSpriteSheetTextures.Height) * 45);

                        if (location.Width == 1)
                        {
                            location.Width = 10;
                        }
                    }

                    pageIndex++;

                    paletteTemplateInfo.m_templateName = map.Templates[i].Name;
                    // Rectangle is a struct, so each entry stores its own copy of location.
                    paletteTemplateInfo.m_templateScreenLocation = location;
                    paletteTemplateInfo.m_templateSourceRectangle = spriteSheet.SourceRectangle(map.Templates[i].SpriteSheetIndex);
                    paletteTemplateInfo.m_pageNumber = pageNumber;
                    paletteTemplateInfo.m_spriteSheetNumber = map.Templates[i].SpriteSheetNumber;

                    m_templateInfo.Add(paletteTemplateInfo);
                }
            }
            // Stored as the last page number used by the CurrentPage wrap.
            m_numberOfPages = pageNumber;
        }

        /// <summary>
        /// Maps a slot on the current page to that entry's list position, or returns -1 when the
        /// slot is empty.
        /// </summary>
        public int GetTemplateIndex(int index)
        {
            for (int i = 0; i < m_templateInfo.Count; i++)
            {
                if (m_templateInfo[i].m_pageNumber == m_currentPage && m_templateInfo[i].m_pageIndex == index)
                {
                    return i;
                }
            }

            return -1;
        }

        //Checks if the mouse is within the palette
        public bool OnPalette(int x, int y)
        {
            // The strict comparisons below exclude points lying on the edges.
            Rectangle bounds = new Rectangle(m_location.X, m_location.Y, m_width, m_height);

            if (x > bounds.X && x < bounds.X + bounds.Width &&
                y > bounds.Y && y < bounds.Y + bounds.Height)
            {
                return true;
            }

            return false;
        }

        //Checks which template the mouse is on
        public int OnTemplate(int x, int y)
        {
            // Returns the list position of the first current-page entry whose rectangle strictly
            // contains the point, or -1 if none does.
            for (int i = 0; i < m_templateInfo.Count; i++)
            {
                if (m_currentPage == m_templateInfo[i].m_pageNumber)
                {
                    Rectangle templateLocations = m_templateInfo[i].m_templateScreenLocation;

                    if (x > templateLocations.X && x < templateLocations.X + templateLocations.Width &&
                        y > templateLocations.Y && y < templateLocations.Y + templateLocations.Height)
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        //The text at the top of palette that changes the path
        public void DrawPathText(Text text, string path, EditorMouse mouseInput, ref EditorInput editorInput)
        {
            text.Color = Color.White;
            
            // In path mode the path is drawn with a trailing asterisk and is not clickable.
            // Otherwise a left click on the text switches to path mode, which is why editorInput
            // is passed by ref.
            if(editorInput.EditMode == EditorInput.EditingMode.Path)
            {
                text.DrawText(m_location.X, m_location.Y, path + "*");
            }
            else if(text.DrawClickText(m_location.X, m_location.Y, path, mouseInput.CurrentX, mouseInput.CurrentY, mouseInput.isLeftButtonDown))
            {
                editorInput.EditMode = EditorInput.EditingMode.Path;
            }
        }

        #endregion
        #region Structs

        /// <summary>
        /// Layout of one template in the palette: m_pageNumber picks the page, m_pageIndex picks
        /// the slot on it, and m_spriteSheetNumber indexes the spriteSheets list passed to
        /// DrawPalette.
        /// </summary>
        struct PaletteTemplateInfo
        {
            public Rectangle m_templateScreenLocation;
            public Rectangle m_templateSourceRectangle;
            public string m_templateName;
            public int m_pageNumber;
            public int m_pageIndex;
            public int m_spriteSheetNumber;
        }

        #endregion
    }
}
