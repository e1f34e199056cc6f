/*
 * Builds and runs the racing level editor's screen. It owns the map, mouse and input objects, the
 * tile palette and two editor states, and lays out fixed panels along the right edge from the
 * screen size given to the constructor. LoadContent must run after construction and before any
 * drawing, because the draw and hit-test methods read the fonts, textures and background list it
 * loads. Each frame Update advances mouse and input, lets the map state act, clamps the track
 * index and ages timed messages. Draw and DrawInterface then render. The hit-test methods repeat
 * the offsets the draw methods use, so the two must change together.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace RacerLevelEditor
{
    public class EditorGUI
    {
        private EditorMouse m_editorMouse;
        private EditorInput m_editorInput;
        private Palette m_palette;

        /// <summary>
        /// Top-left corners of the four panels, set once in the constructor. Both drawing and hit
        /// testing read them, so a panel moves consistently when its point changes.
        /// </summary>
        private Point m_paletteLocation;
        private Point m_iconPaletteLocation;
        private Point m_contextWindowLocation;
        private Point m_errorWindowLocation;

        /// <summary>
        /// Panel sizes in pixels. The icon palette's Y is PALETTE_HEIGHT + 10, so changing
        /// PALETTE_HEIGHT also moves the icon palette, and the stacked context window with it.
        /// </summary>
        private readonly int PALETTE_WIDTH = 140;
        private readonly int PALETTE_HEIGHT = 500;
        private readonly int ICON_PALETTE_WIDTH = 140;
        private readonly int ICON_PALETTE_HEIGHT = 70;
        private readonly int CONTEXT_WINDOW_WIDTH = 140;
        private readonly int CONTEXT_WINDOW_HEIGHT = 190;
        private readonly int ERROR_WINDOW_WIDTH = 1280;
        private readonly int ERROR_WINDOW_HEIGHT = 50;
        /// <summary>
        /// Grid cell size handed to the Map. The player start marker reads it back through
        /// Map.GridSize.
        /// </summary>
        private readonly int GRID_CELLSIZE = 32;

        private List<Texture2D> m_IconTextures;
        private List<Texture2D> m_checkpointListTextures;
        private Texture2D m_PlayerStartTexture;
        private Texture2D m_HelpScreenTexture;
        private Text m_text;
        private Texture2D m_nullTexture;
        /// <summary>
        /// Starting zoom, copied into Map.Scale once in the constructor. Later zoom lives on the
        /// map and is read back as Map.Scale.
        /// </summary>
        private float SCALE = 1.0f;

        private int m_currentLayer;
        private int m_currentTrack;
        /// <summary>
        /// Layer count passed to the Map constructor, so it takes effect only at construction.
        /// </summary>
        private int m_numberOfLayers = 3;
        private int m_selectedProp = -1;
        /// <summary>
        /// Multiplier on every MeasureString in the text hit tests. It has no setter and stays 1.0,
        /// so labels are measured at the font's own size.
        /// </summary>
        private float m_textSize = 1.0f;

        /// <summary>
        /// Context messages and error messages follow the same countdown rules but live in separate
        /// lists. Draw paints the error list after the context list, so errors appear on top.
        /// </summary>
        private List<DisplayMessage> m_displayMessages;
        private List<DisplayMessage> m_errorMessages;
        /// <summary>
        /// Both states are given this object. Only the map state receives Update and starts with
        /// focus, while both are drawn.
        /// </summary>
        private MapEditorState m_mapEditorState;
        private TemplateEditorState m_templateEditorState;

        private int m_screenWidth;
        private int m_screenHeight;
        private Map m_map;
        private ContentManager m_content;
        private int m_selectedSegment;
        private SpriteBatch m_spriteBatch;
        private int m_selectedBackground;
        private string[] m_backgroundList;
        private SpriteFont m_spriteFont;

        /// <summary>
        /// With screenWidth 1280, the palette and icon palette start at X 1120 (1280 - 140 - 20),
        /// the palette at Y 10 and the icon palette at Y 510. displayHeight only chooses where the
        /// context window goes.
        /// </summary>
        public EditorGUI(ContentManager content, SpriteBatch sprite, int screenWidth, int screenHeight, int displayWidth, int displayHeight)
        {
            m_content = content;
            m_spriteBatch = sprite;

            // The map is created before EditorInput because the input object is constructed with
            // this map.
            m_map = new Map(GRID_CELLSIZE, m_numberOfLayers, m_content);
            m_map.Scale = SCALE;
            m_editorMouse = new EditorMouse();
            m_editorInput = new EditorInput(m_map);

            m_screenWidth = screenWidth;
            m_screenHeight = screenHeight;
            m_paletteLocation = new Point(screenWidth - PALETTE_WIDTH - 20, 10);
            m_iconPaletteLocation = new Point(screenWidth - PALETTE_WIDTH - 20, PALETTE_HEIGHT + 10);
            // The error strip's Y is screenHeight minus half of ERROR_WINDOW_HEIGHT; with a height
            // of 720 that is 695.
            m_errorWindowLocation = new Point(0, screenHeight - ERROR_WINDOW_HEIGHT/2);

            // Empty until LoadContent fills it. Drawing or cycling the background text before then
            // indexes an empty array.
            m_backgroundList = new string[0];

            // Below 720 pixels of display height, the context window sits at the bottom-left
            // corner (Y = screenHeight - 190). Otherwise it stacks under the icon palette at Y 590
            // (500 + 70 + 20).
            if (displayHeight < 720)
            {
                m_contextWindowLocation = new Point(0, screenHeight - CONTEXT_WINDOW_HEIGHT);
            }
            else
            {
                m_contextWindowLocation = new Point(screenWidth - PALETTE_WIDTH - 20, PALETTE_HEIGHT + ICON_PALETTE_HEIGHT + 20);
            }

            m_palette = new Palette(PALETTE_WIDTH, PALETTE_HEIGHT, m_paletteLocation);
            m_IconTextures = new List<Texture2D>();
            m_checkpointListTextures = new List<Texture2D>();

            m_displayMessages = new List<DisplayMessage>();
            m_errorMessages = new List<DisplayMessage>();

            m_selectedBackground = 0;

            // The states are built last, once the map, input and palette they can reach through
            // this object exist.
            m_mapEditorState = new MapEditorState(this);
            m_templateEditorState = new TemplateEditorState(this);
            m_mapEditorState.HasFocus = true;
        }

        /// <summary>
        /// Must run once before Draw, DrawInterface or any text hit test, since those read m_text,
        /// m_spriteFont, the textures and m_backgroundList set here.
        /// </summary>
        public void LoadContent()
        {
            m_spriteFont = m_content.Load<SpriteFont>("SharedContent/Fonts/Arial14");
            m_text = new Text(m_spriteBatch, m_spriteFont);

            m_nullTexture = m_content.Load<Texture2D>("SharedContent/blank");
            // The palette reads template information from the map, so this follows the map's
            // creation in the constructor.
            m_palette.LoadTemplateInformation(Map);

            // Load order fixes the indices OnIcon returns: 0 left arrow, 1 right arrow, 2 load, 3
            // save.
            m_IconTextures.Add(m_content.Load<Texture2D>("Content/LeftArrow"));
            m_IconTextures.Add(m_content.Load<Texture2D>("Content/RightArrow"));
            m_IconTextures.Add(m_content.Load<Texture2D>("Content/LoadIcon"));
            m_IconTextures.Add(m_content.Load<Texture2D>("Content/SaveIcon"));

            // Four entries in up, down, up, down order, read by index through CheckpointIcons.
            m_checkpointListTextures.Add(m_content.Load<Texture2D>("Content/UpArrow"));
            m_checkpointListTextures.Add(m_content.Load<Texture2D>("Content/DownArrow"));
            m_checkpointListTextures.Add(m_content.Load<Texture2D>("Content/UpArrow"));
            m_checkpointListTextures.Add(m_content.Load<Texture2D>("Content/DownArrow"));
            m_PlayerStartTexture = m_content.Load<Texture2D>("Content/icon-xmark");

            m_HelpScreenTexture = m_content.Load<Texture2D>("Content/LevelEditorHelp");

            // Each entry is a content path. Its segment after the last backslash is the name kept
            // in Map.BackgroundName.
            m_backgroundList = m_content.Load<string[]>("SharedContent/Backgrounds/BackgroundList");
        }

        /// <summary>
        /// Setting these sizes does not move any panel, because panel positions were computed from
        /// the constructor's arguments.
        /// </summary>
        public int ScreenWidth
        {
            get { return m_screenWidth; }
            set { m_screenWidth = value; }
        }

        public int ScreenHeight
        {
            get { return m_screenHeight; }
            set { m_screenHeight = value;}
        }

        public Point ContextWindowPosition
        {
            get { return m_contextWindowLocation; }
        }

        public Point ErrorWindowPosition
        {
            get { return m_errorWindowLocation; }
        }

        public Texture2D HelpScreenTexture
        {
            get { return m_HelpScreenTexture; }
        }

        public int SelectedSegment
        {
            get { return m_selectedSegment; }
            set { m_selectedSegment = value; }
        }

        public int SelectedProp
        {
            get { return m_selectedProp; }
            set { m_selectedProp = value; }
        }

        public List<Texture2D> CheckpointIcons
        {
            get { return m_checkpointListTextures; }
        }

        public float TextSize
        {
            get { return m_textSize; }
        }

        public Palette Palette
        {
            get { return m_palette; }
        }

        public EditorMouse EditorMouse
        {
            get { return m_editorMouse; }
        }

        public EditorInput EditorInput
        {
            get { return m_editorInput; }
            set { m_editorInput = value; }
        }

        public Map Map
        {
            get { return m_map; }
        }

        public Texture2D NullTexture
        {
            get { return m_nullTexture; }
        }

        public int CurrentLayer
        {
            get { return m_currentLayer; }
            set { m_currentLayer = value; }
        }

        public int CurrentTrack
        {
            get { return m_currentTrack; }
            set { m_currentTrack = value; }
        }

        public ContentManager Content
        {
            get { return m_content; }
            set { m_content = value; }
        }

        public SpriteBatch SpriteBatch
        {
            get { return m_spriteBatch; }
            set { m_spriteBatch = value; }
        }

        public SpriteFont SpriteFont
        {
            get { return m_spriteFont; }
            set { m_spriteFont = value; }
        }
        /// <summary>
        /// Mouse and input take their new state first, then the map state acts on it.
        /// CompleteUpdate runs on both only at the end, after everything in this frame that reads
        /// them.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            m_editorMouse.Update(gameTime);
            m_editorInput.Update(gameTime);
            m_mapEditorState.Update(gameTime);

            // Keeps CurrentTrack inside the track list after tracks shrink: with 3 tracks and
            // CurrentTrack 5 it becomes 2. An empty list leaves the value unchanged.
            if (CurrentTrack >= Map.TrackList.Count && Map.TrackList.Count > 0)
            {
                CurrentTrack = Map.TrackList.Count - 1;
            }

            // Walks backwards so removing an entry does not shift entries still to visit. A
            // display time of -1 never counts down. Other messages lose the frame's elapsed
            // milliseconds and are dropped at zero or below; for example, 1000 ms at 16 ms a frame
            // lasts 63 frames.
            for (int i = m_errorMessages.Count - 1; i >= 0; i--)
            {
                if (m_errorMessages[i].m_displayMessage && m_errorMessages[i].m_messageDisplayTime != -1)
                {
                    m_errorMessages[i].m_messageDisplayTime -= gameTime.ElapsedGameTime.Milliseconds;

                    if (m_errorMessages[i].m_messageDisplayTime <= 0)
                    {
                        m_errorMessages[i].m_messageDisplayTime = 0;
                        m_errorMessages[i].m_displayMessage = false;
                        m_errorMessages.Remove(m_errorMessages[i]);
                    }
                }
            }

            // Same countdown and removal as the error list, applied to context messages.
            for (int i = m_displayMessages.Count - 1; i >= 0; i--)
            {
                if (m_displayMessages[i].m_displayMessage && m_displayMessages[i].m_messageDisplayTime != -1)
                {
                    m_displayMessages[i].m_messageDisplayTime -= gameTime.ElapsedGameTime.Milliseconds;

                    if (m_displayMessages[i].m_messageDisplayTime <= 0)
                    {
                        m_displayMessages[i].m_messageDisplayTime = 0;
                        m_displayMessages[i].m_displayMessage = false;
                        m_displayMessages.Remove(m_displayMessages[i]);
                    }
                }
            }

            m_editorMouse.CompleteUpdate();
            m_editorInput.CompleteUpdate();
        }

        /// <summary>
        /// Draws both editor states with false, then every visible message at its stored screen
        /// position. Panels and labels come from DrawInterface instead.
        /// </summary>
        public void Draw()
        {
            m_mapEditorState.Draw(false);
            m_templateEditorState.Draw(false);
            
            foreach (DisplayMessage message in m_displayMessages)
            {
                if (message.m_displayMessage)
                {
                    DrawMessage(message.m_currentMessage, message.m_displayMessagePosition);
                }
            }

            foreach (DisplayMessage message in m_errorMessages)
            {
                if (message.m_displayMessage)
                {
                    DrawMessage(message.m_currentMessage, message.m_displayMessagePosition);
                }
            }
        }

        /// <summary>
        /// The layer, track, segment and zoom labels are drawn after DrawIconPalette, so they paint
        /// over that panel's translucent backdrop.
        /// </summary>
        public void DrawInterface()
        {
            m_palette.DrawPalette(SpriteBatch, NullTexture, m_text, Map.SpriteSheets);
            DrawPathText(m_text, Map.Path, EditorMouse, EditorInput);
            DrawBackgroundText(m_text, Map.BackgroundName, EditorMouse, EditorInput);

            DrawIconPalette();
            DrawContextWindow();
            DrawErrorWindow();

            DrawLayerText();
            DrawTrackText();
            DrawSpecialSegmentText();
            DrawZoomResetText();
            DrawPlayerStartMarker();
        }

        /// <summary>
        /// Shows the selected m_backgroundList entry trimmed to the part after its last backslash,
        /// so "A\B" shows as "B". It sits 20 pixels below the path text, the same offset
        /// OnBackgroundText tests.
        /// </summary>
        private void DrawBackgroundText(Text text, string backgroundName, EditorMouse mouseInput, EditorInput editorInput)
        {
            string tempString = m_backgroundList[m_selectedBackground];
            char[] separating = {'\\'};
            string[] strings = tempString.Split(separating);
            m_text.DrawClickText(m_paletteLocation.X, m_paletteLocation.Y + 20, strings[strings.Length - 1], mouseInput.CurrentX, mouseInput.CurrentY, mouseInput.isLeftButtonDown);
        }

        /// <summary>
        /// Advances the selection and wraps to 0: with 3 entries, index 2 moves to 0. The trimmed
        /// name is stored in Map.BackgroundName before LoadBackground runs, so the map state loads
        /// the new background.
        /// </summary>
        public void UpdateBackGroundText( )
        {
            string tempString = m_backgroundList[m_selectedBackground];
            char[] separating = { '\\' };
            string[] strings = tempString.Split(separating);
            m_selectedBackground++;
            if (m_selectedBackground == m_backgroundList.Length)
            {
                m_selectedBackground = 0;
            }

            tempString = m_backgroundList[m_selectedBackground];
            strings = tempString.Split(separating);

            Map.BackgroundName = strings[strings.Length - 1];
            m_mapEditorState.LoadBackground();
        }
        /// <summary>
        /// Points the selection at the list entry whose trimmed name equals Map.BackgroundName. If
        /// several match, the last one wins; if none match, the previous index is kept.
        /// </summary>
        public void SetSelectedBackground()
        {
            for (int i = 0; i < m_backgroundList.Length; i++)
            {
                string tempString = m_backgroundList[i];
                char[] separating = { '\\' };
                string[] strings = tempString.Split(separating);

                if (strings[strings.Length - 1].Equals(Map.BackgroundName))
                {
                    m_selectedBackground = i;
                }
            }
        }

        /// <summary>
        /// While the path is being edited, the text gets a trailing "*" and is not clickable.
        /// Otherwise, when DrawClickText returns true for a click, input switches into path editing
        /// mode.
        /// </summary>
        private void DrawPathText(Text text, string path, EditorMouse mouseInput, EditorInput editorInput)
        {
            // Sets white on the shared Text object, which the later text calls in DrawInterface
            // also draw with.
            text.Color = Color.White;
            if (editorInput.EditMode == EditorInput.EditingMode.Path)
            {
                text.DrawText(m_paletteLocation.X, m_paletteLocation.Y, path + "*");
                return;
            }

            if (text.DrawClickText(m_paletteLocation.X, m_paletteLocation.Y, path, mouseInput.CurrentX, mouseInput.CurrentY, mouseInput.isLeftButtonDown))
            {
                EditorInput.EditMode = EditorInput.EditingMode.Path;
            }

        }

        /// <summary>
        /// These label offsets from the icon palette origin (none, +60 across, +20 down, +110
        /// across and +20 down) must match OnLayerText, OnTrackText, OnSpecialSegmentText and
        /// OnZoomResetText.
        /// </summary>
        private void DrawLayerText()
        {
            m_text.DrawClickText(m_iconPaletteLocation.X, m_iconPaletteLocation.Y, "Layer: " + CurrentLayer, EditorMouse.CurrentX, EditorMouse.CurrentY, EditorMouse.isLeftButtonDown);
        }

        private void DrawTrackText()
        {
            m_text.DrawClickText(m_iconPaletteLocation.X + 60, m_iconPaletteLocation.Y, "Track: " + CurrentTrack, EditorMouse.CurrentX, EditorMouse.CurrentY, EditorMouse.isLeftButtonDown);
        }

        private void DrawSpecialSegmentText()
        {
            m_text.DrawClickText(m_iconPaletteLocation.X, m_iconPaletteLocation.Y + 20, "Special Seg: " + m_selectedSegment, EditorMouse.CurrentX, EditorMouse.CurrentY, EditorMouse.isLeftButtonDown);
        }

        private void DrawZoomResetText()
        {
            m_text.DrawClickText(m_iconPaletteLocation.X + 110, m_iconPaletteLocation.Y + 20, "(z)", EditorMouse.CurrentX, EditorMouse.CurrentY, EditorMouse.isLeftButtonDown);
        }

        /// <summary>
        /// Draws a 140 by 70 black panel at alpha 75, then the icons left to right in 32-pixel
        /// steps from half way down. With the panel at (1120, 510), icon i is drawn at X 1127 + 32
        /// * i, Y 550.
        /// </summary>
        private void DrawIconPalette()
        {
            // Draw the background
            m_spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            m_spriteBatch.Draw(m_nullTexture, new Rectangle(m_iconPaletteLocation.X, m_iconPaletteLocation.Y, ICON_PALETTE_WIDTH, ICON_PALETTE_HEIGHT), new Color(0, 0, 0, 75));
            m_spriteBatch.End();

            // Calculate starting point
            Point iconPalettePosition = new Point(m_iconPaletteLocation.X + 2, m_iconPaletteLocation.Y + ICON_PALETTE_HEIGHT / 2);

            // Draw Icons
            m_spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            for (int i = 0; i < m_IconTextures.Count; i++)
            {
                m_spriteBatch.Draw(m_IconTextures[i], new Rectangle(iconPalettePosition.X + 5, iconPalettePosition.Y + 5, 32, 32), Color.White);

                iconPalettePosition.X += 32;
            }
            m_spriteBatch.End();
        }

        /// <summary>
        /// Draws only the translucent 140 by 190 backdrop at the position chosen in the
        /// constructor.
        /// </summary>
        private void DrawContextWindow()
        {
            // Draw the background
            m_spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            m_spriteBatch.Draw(m_nullTexture, new Rectangle(m_contextWindowLocation.X, m_contextWindowLocation.Y, CONTEXT_WINDOW_WIDTH, CONTEXT_WINDOW_HEIGHT), new Color(0, 0, 0, 75));
            m_spriteBatch.End();
        }

        /// <summary>
        /// The error strip backdrop is drawn only while at least one error message is queued. The
        /// messages themselves are drawn by Draw.
        /// </summary>
        private void DrawErrorWindow()
        {

                if (m_errorMessages.Count > 0)
                {
                    // Draw the background
                    m_spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

                    m_spriteBatch.Draw(m_nullTexture, new Rectangle(m_errorWindowLocation.X, m_errorWindowLocation.Y, ERROR_WINDOW_WIDTH, ERROR_WINDOW_HEIGHT), new Color(0, 0, 0, 75));
                    m_spriteBatch.End();
                }
        }

        private void DrawMessage(String message, Vector2 position)
        {
            m_text.DrawText(position.X, position.Y, message);
        }

        /// <summary>
        /// Draws the indicator for the player start location.
        /// </summary>
        private void DrawPlayerStartMarker()
        {
            // m_location is nullable, and with no start placed nothing is drawn. Map coordinates
            // are scaled and shifted by the map state's scroll: (100, 50) at scale 2 with scroll
            // (40, 0) lands on screen at (160, 100).
            if (Map.PlayerStartInformation.m_location != null)
            {
                Vector2 playerPosition = new Vector2(((Vector2)Map.PlayerStartInformation.m_location).X * Map.Scale - m_mapEditorState.Scroll.X, ((Vector2)Map.PlayerStartInformation.m_location).Y * Map.Scale - m_mapEditorState.Scroll.Y);
                // Half the texture size as origin centres the marker on the start point.
                Vector2 playerOrigin = new Vector2(m_PlayerStartTexture.Width / 2, m_PlayerStartTexture.Height / 2);

                // Draw the Player Start Icon
                m_spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
                m_spriteBatch.Draw(m_PlayerStartTexture, playerPosition, null, Color.White, 0f, playerOrigin, Map.Scale, SpriteEffects.None, 0);

                // Draw the Player Start Rotation Indicator
                Rectangle destination = new Rectangle((int)Map.ScaledGridSize, (int)(Map.GridSize * Map.Scale), Map.GridSize, Map.GridSize);
                // Draws five small green squares along m_rotation. Each step adds direction * i *
                // 2 to the running position, so the offsets along the direction are 0, 2, 6, 12
                // and 20.
                if (Map.PlayerStartInformation.m_rotation != null)
                {
                    Vector2 direction = new Vector2(((Vector2)Map.PlayerStartInformation.m_rotation).X, ((Vector2)Map.PlayerStartInformation.m_rotation).Y);
                    Vector2 position = playerPosition;
                    for(int i = 0; i < 5; i++)
                    {
                        position +=  direction * i * 2;
                        m_spriteBatch.Draw(m_nullTexture, position, destination, Color.Green, 0f, Vector2.Zero, 0.08f, SpriteEffects.None, 0f);
                    }
                }

                // Draw the Player Start Facing Indicator
                destination = new Rectangle((int)Map.ScaledGridSize, (int)(Map.GridSize * Map.Scale), Map.GridSize, Map.GridSize);
                // The facing line is horizontal: +1 on X for Right, -1 for any other facing, with
                // the same 0, 2, 6, 12, 20 spacing.
                float scale = -1.0f;
                if (Map.PlayerStartInformation.m_startFacing == Map.PlayerStart.Facing.Right)
                {
                    scale = 1.0f;
                }
                Vector2 facingDirection = new Vector2(scale, 0.0f);
                Vector2 facingStartPosition = playerPosition;
                for(int i = 0; i < 5; i++)
                {
                    facingStartPosition += facingDirection * i * 2;
                    m_spriteBatch.Draw(m_nullTexture, facingStartPosition, destination, Color.Green, 0f, Vector2.Zero, 0.08f, SpriteEffects.None, 0f);
                }

                // One End closes the batch begun before the icon, covering the icon and both
                // indicator lines.
                m_spriteBatch.End();
            }
        }

        /// <summary>
        /// Both palette hit tests pass the point straight to the Palette.
        /// </summary>
        public bool OnPalette(int x, int y)
        {
            return m_palette.OnPalette(x,y);
        }

        public int OnTemplate(int x, int y)
        {
            return m_palette.OnTemplate(x,y);
        }

        /// <summary>
        /// Reads the mouse's current position rather than arguments. Strict comparisons make points
        /// on the panel's edge count as outside.
        /// </summary>
        public bool OnIconPalette()
        {
            Rectangle iconPaletteRectangle = new Rectangle(m_iconPaletteLocation.X, m_iconPaletteLocation.Y, ICON_PALETTE_WIDTH, ICON_PALETTE_HEIGHT);

            if (EditorMouse.CurrentX > iconPaletteRectangle.X && EditorMouse.CurrentX < iconPaletteRectangle.X + iconPaletteRectangle.Width && EditorMouse.CurrentY > iconPaletteRectangle.Y && EditorMouse.CurrentY < iconPaletteRectangle.Y + iconPaletteRectangle.Height)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the index of the 32-pixel cell the point falls in, on the row starting 2 pixels
        /// inside the panel and half way down, or -1. With the panel at (1120, 510), cell 0 spans X
        /// 1122 to 1153 and Y 545 to 576, so (1160, 560) returns 1, the right arrow.
        /// </summary>
        public int OnIcon(int x, int y)
        {
            Rectangle iconRect = new Rectangle();
            iconRect.X = m_iconPaletteLocation.X + 2;
            iconRect.Y = m_iconPaletteLocation.Y + (ICON_PALETTE_HEIGHT / 2);
            iconRect.Width = 32;
            iconRect.Height = 32;

            for (int i = 0; i < m_IconTextures.Count; i++)
            {
                if (x >= iconRect.X && y >= iconRect.Y && x < iconRect.X + 32 && y < iconRect.Y + 32)
                {
                    return i;
                }
                iconRect.X += 32;
            }


            return -1;
        }

        /// <summary>
        /// The box is the label's measured size times m_textSize, starting 20 pixels below the icon
        /// palette origin. It measures the current m_selectedSegment, so its width follows the
        /// number's digits.
        /// </summary>
        public bool OnSpecialSegmentText()
        {
            if (EditorMouse.CurrentX > m_iconPaletteLocation.X && EditorMouse.CurrentY > m_iconPaletteLocation.Y + 20 &&
                EditorMouse.CurrentX < m_iconPaletteLocation.X + m_spriteFont.MeasureString("Special Seg: " + m_selectedSegment).X * m_textSize &&
                EditorMouse.CurrentY < m_iconPaletteLocation.Y + 20 + m_spriteFont.MeasureString("Special Seg: " + m_selectedSegment).Y * m_textSize)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Unlike the other text tests, these bounds are inclusive, so the edge pixels of "(z)"
        /// also count.
        /// </summary>
        public bool OnZoomResetText()
        {
            if (EditorMouse.CurrentX >= m_iconPaletteLocation.X + 110 && EditorMouse.CurrentY >= m_iconPaletteLocation.Y + 20 &&
                EditorMouse.CurrentX <= m_iconPaletteLocation.X + 110 + m_spriteFont.MeasureString("(z)").X * m_textSize &&
                EditorMouse.CurrentY <= m_iconPaletteLocation.Y + 20 + m_spriteFont.MeasureString("(z)").Y * m_textSize)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Measures Map.Path, the same string DrawPathText shows when path editing is off.
        /// </summary>
        public bool OnPathText()
        {
            if(EditorMouse.CurrentX > m_paletteLocation.X && EditorMouse.CurrentY > m_paletteLocation.Y && 
                EditorMouse.CurrentX < m_paletteLocation.X + m_spriteFont.MeasureString(Map.Path).X * m_textSize &&
                EditorMouse.CurrentY < m_paletteLocation.Y + m_spriteFont.MeasureString(Map.Path).Y * m_textSize)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Measures Map.BackgroundName, which UpdateBackGroundText sets to the trimmed name
        /// DrawBackgroundText draws.
        /// </summary>
        public bool OnBackgroundText()
        {
            if (EditorMouse.CurrentX > m_paletteLocation.X && EditorMouse.CurrentY > m_paletteLocation.Y + 20 &&
                EditorMouse.CurrentX < m_paletteLocation.X + m_spriteFont.MeasureString(Map.BackgroundName).X * m_textSize &&
                EditorMouse.CurrentY < m_paletteLocation.Y + 20 + m_spriteFont.MeasureString(Map.BackgroundName).Y * m_textSize)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Measures the same "Layer: " label DrawLayerText draws, so the box widens as CurrentLayer
        /// gains digits.
        /// </summary>
        public bool OnLayerText()
        {
            if (EditorMouse.CurrentX > m_iconPaletteLocation.X && EditorMouse.CurrentY > m_iconPaletteLocation.Y && 
                EditorMouse.CurrentX < m_iconPaletteLocation.X + m_spriteFont.MeasureString("Layer: " + CurrentLayer).X * m_textSize &&
                EditorMouse.CurrentY < m_iconPaletteLocation.Y + m_spriteFont.MeasureString("Layer: " + CurrentLayer).Y * m_textSize)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Offset 60 pixels across, matching DrawTrackText.
        /// </summary>
        public bool OnTrackText()
        {
            if (EditorMouse.CurrentX > m_iconPaletteLocation.X + 60 && EditorMouse.CurrentY > m_iconPaletteLocation.Y && 
                EditorMouse.CurrentX < m_iconPaletteLocation.X + 60 + m_spriteFont.MeasureString("Track: " + CurrentTrack).X * m_textSize &&
                EditorMouse.CurrentY < m_iconPaletteLocation.Y + m_spriteFont.MeasureString("Track: " + CurrentTrack).Y * m_textSize)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same strict-edge rectangle test as OnIconPalette, applied to the context window's
        /// position and its 140 by 190 size.
        /// </summary>
        public bool OnContextWindow()
        {
            Rectangle contextWindowRectangle = new Rectangle(m_contextWindowLocation.X, m_contextWindowLocation.Y, CONTEXT_WINDOW_WIDTH, CONTEXT_WINDOW_HEIGHT);

            if (EditorMouse.CurrentX > contextWindowRectangle.X && EditorMouse.CurrentX < contextWindowRectangle.X + contextWindowRectangle.Width && EditorMouse.CurrentY > contextWindowRectangle.Y && EditorMouse.CurrentY < contextWindowRectangle.Y + contextWindowRectangle.Height)
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Changes the page by one; any limit on the page number is left to Palette.CurrentPage.
        /// </summary>
        public void MovePaletteRight()
        {
            m_palette.CurrentPage += 1; 
        }

        public void MovePaletteLeft()
        {
            m_palette.CurrentPage -= 1;
        }

        /// <summary>
        /// Context clears the context list; every other type, Status or Error, clears the error
        /// list.
        /// </summary>
        public void RemoveAllMessages(DisplayMessage.MessageType messageTypes)
        {
            switch (messageTypes)
            {
                case DisplayMessage.MessageType.Context:
                    {
                        m_displayMessages.Clear();

                        break;
                    }
                default:
                    {
                        m_errorMessages.Clear();

                        break;
                    }
            }
        }

        /// <summary>
        /// This overload clears only the context messages.
        /// </summary>
        public void RemoveAllMessages()
        {
            m_displayMessages.Clear();
        }

        /// <summary>
        /// Context removals go to RemoveMessage(string). Any other type removes the first error
        /// message with equal text; matching uses the text, not the tag.
        /// </summary>
        public void RemoveMessage(String message, DisplayMessage.MessageType messageType)
        {

            switch (messageType)
            {
                case DisplayMessage.MessageType.Context:
                    {
                        RemoveMessage(message);

                        break;
                    }
                default:
                    {
                        for (int i = 0; i < m_errorMessages.Count; i++)
                        {
                            if (m_errorMessages[i].m_currentMessage.Equals(message))
                            {
                                m_errorMessages.Remove(m_errorMessages[i]);
                                return;
                            }
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Removes only the first context message with equal text; later duplicates stay.
        /// </summary>
        public void RemoveMessage(String message)
        {
            for (int i = 0; i < m_displayMessages.Count; i++)
            {
                if (m_displayMessages[i].m_currentMessage.Equals(message))
                {
                    m_displayMessages.Remove(m_displayMessages[i]);
                    return;
                }
            }
        }

        /// <summary>
        /// Context messages go to the five-argument overload. For other types with updateMessage
        /// set, the first error sharing the tag gets the new text, time and position and is marked
        /// Error; if no tag matches, a new error is appended.
        /// </summary>
        public void AddMessage(String message, String tag, int displayTime, Vector2 position, bool updateMessage, DisplayMessage.MessageType messageType)
        {
            switch (messageType)
            {
                case DisplayMessage.MessageType.Context:
                    {
                        AddMessage(message, tag, displayTime, position, updateMessage);
                        break;
                    }
                default:
                    {

                        if (!updateMessage)
                        {
                            DisplayMessage messageDisplay = new DisplayMessage(tag, message, displayTime, position);
                            m_errorMessages.Add(messageDisplay);
                        }

                        for (int i = 0; i < m_errorMessages.Count; i++)
                        {
                            if (m_errorMessages[i].m_tag.Equals(tag))
                            {
                                m_errorMessages[i].m_currentMessage = message;
                                m_errorMessages[i].m_messageDisplayTime = displayTime;
                                m_errorMessages[i].m_displayMessagePosition = position;
                                m_errorMessages[i].m_messageType = DisplayMessage.MessageType.Error;
                                return;
                            }
                        }
                        m_errorMessages.Add(new DisplayMessage(tag, message, displayTime, position));
                        break;
                    }
            }
        }

        /// <summary>
        /// Without updateMessage, a new context message is always appended, even when its tag is
        /// already in use. With it, the first message carrying the tag is rewritten in place with a
        /// fresh display time, or a new one is appended when none matches.
        /// </summary>
        public void AddMessage(String message, String tag, int displayTime, Vector2 position, bool updateMessage = false)
        {
            if (!updateMessage)
            {
                DisplayMessage messageDisplay = new DisplayMessage(tag, message, displayTime, position);
                m_displayMessages.Add(messageDisplay);
            }
            else
            {
                for (int i = 0; i < m_displayMessages.Count; i++)
                {
                    if (m_displayMessages[i].m_tag.Equals(tag))
                    {
                        m_displayMessages[i].m_currentMessage = message;
                        m_displayMessages[i].m_messageDisplayTime = displayTime;
                        m_displayMessages[i].m_displayMessagePosition = position;
                        m_displayMessages[i].m_messageType = DisplayMessage.MessageType.Context;
                        return;
                    }
                }
                DisplayMessage messageDisplay = new DisplayMessage(tag, message, displayTime, position);
                m_displayMessages.Add(messageDisplay);
            }
        }

        /// <summary>
        /// m_messageDisplayTime is in milliseconds and counts down in EditorGUI.Update; -1 keeps a
        /// message until it is removed. The constructor leaves m_messageType unset, so it starts as
        /// Context, the enum's first value, until an AddMessage update assigns it.
        /// </summary>
        public class DisplayMessage
        {
            public enum MessageType
            {
                Context,
                Status,
                Error
            };

            public string m_tag;
            public string m_currentMessage;
            public int m_messageDisplayTime;
            public bool m_displayMessage;
            public Vector2 m_displayMessagePosition;
            public MessageType m_messageType;

            /// <summary>
            /// New messages start visible, with m_displayMessage true.
            /// </summary>
            public DisplayMessage(string tag, String message, int displayTime, Vector2 displayMessagePosition)
            {
                m_tag = tag;
                m_currentMessage = message;
                m_messageDisplayTime = displayTime;
                m_displayMessagePosition = displayMessagePosition;
                m_displayMessage = true;
            }
        }
    }
}
