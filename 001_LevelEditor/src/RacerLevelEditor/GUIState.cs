using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace RacerLevelEditor
{
    /// <summary>
    /// The base of every editor state: holds the parent gui and its input, the focus and the scroll,
    /// and answers the input events and focus changes that a state overrides.
    /// </summary>
    public class GUIState
    {
        #region Protected Variables...
        protected EditorGUI m_parentGUI;
        protected GUIState m_parentState;
        protected bool isSubState;
        protected bool m_hasFocus;
        protected EditorMouse m_editorMouse;
        protected EditorInput m_editorInput;
        protected Vector2 m_scroll;
        protected int m_previousScrollWheelValue;
        #endregion

        #region Properties...
        public bool HasFocus
        {
            get { return m_hasFocus; }
            set { m_hasFocus = value; }
        }

        public Vector2 Scroll
        {
            get { return m_scroll; }
        }
        #endregion

        #region Constructors...
        public GUIState(EditorGUI parentGui)
            : this(parentGui, false, null)
        {
        }

        public GUIState(EditorGUI parentGui, bool isSubState, GUIState parentState)
        {
            m_parentGUI = parentGui;
            m_parentState = parentState;
            this.isSubState = isSubState;
            m_hasFocus = false;
            m_editorMouse = parentGui.EditorMouse;
            m_editorInput = parentGui.EditorInput;
            m_scroll = Vector2.Zero;

            //focus only moves through the state changed event, so every state listens to it
            GUIStateEventManager.StateChanged += new GUIStateEventManager.GUIStateEventHandler(ProcessStateChanged);
        }
        #endregion

        #region Public Methods...
        public virtual void Update(GameTime gameTime)
        {
        }

        public virtual void Draw()
        {
        }

        public virtual void Draw(bool forceDraw)
        {
            if (forceDraw || HasFocus)
            {
                Draw();
            }
        }

        public virtual void DrawContextInformation()
        {
        }
        #endregion

        #region Protected Methods...
        protected virtual void ProcessStateChanged(object sender, GUIStateChangeArgs e)
        {
        }

        /// <summary>
        /// Checks that every grid cell a segment would cover on the current layer is on the grid and free
        /// </summary>
        /// <param name="x">grid cell of the left side</param>
        /// <param name="y">grid cell of the top side</param>
        /// <param name="width">width of the segment in pixels</param>
        /// <param name="height">height of the segment in pixels</param>
        protected bool CanPlaceSegment(int x, int y, int width, int height)
        {
            Grid grid = m_parentGUI.Map.Grid;

            for (int xIndex = x; xIndex < x + width / m_parentGUI.Map.GridSize; xIndex++)
            {
                for (int yIndex = y; yIndex < y + height / m_parentGUI.Map.GridSize; yIndex++)
                {
                    if (!grid.OnGrid(xIndex, yIndex) || grid.GetGridValue(xIndex, yIndex) != -1)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        protected void PlaceSpecialSegment(int x, int y, int segmentIndex)
        {
            SpecialSegment segment = m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][segmentIndex];
            int widthOfSegment = segment.Width / m_parentGUI.Map.GridSize;
            int heightOfSegment = segment.Height / m_parentGUI.Map.GridSize;

            segment.SpecialSegmentIndex = (short)segmentIndex;

            segment.ClearOccupyGrid();

            for (int n = x; n < x + widthOfSegment; n++)
            {
                for (int i = y; i < y + heightOfSegment; i++)
                {
                    segment.AddGridSquare(new Vector2(n, i));
                }
            }

            // special segment cells hold -2
            m_parentGUI.Map.Grid.AddBlock(x, y, widthOfSegment, heightOfSegment, -2);
        }

        /// <summary>
        /// Removes a special segment and frees only the grid cells it holds (none if it was never dropped),
        /// not the block at x, y where it may float over other pieces
        /// </summary>
        protected void RemoveSpecialSegment(int x, int y, int segmentIndex)
        {
            SpecialSegment segment = m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][segmentIndex];

            foreach (Vector2 gridLocation in segment.GridLocations)
            {
                m_parentGUI.Map.Grid.FreeBlock((int)gridLocation.X, (int)gridLocation.Y, 1, 1);
            }

            m_parentGUI.Map.RemoveSpecialSegment(m_parentGUI.CurrentLayer, segmentIndex);
        }

        /// <summary>
        /// Returns the text after one key press while a number is typed: digits and the decimal point are added,
        /// Back removes the last character
        /// </summary>
        protected string TextEntry(Keys key, string text)
        {
            if (key >= Keys.D0 && key <= Keys.D9)
            {
                return text + (key - Keys.D0);
            }
            else if (key >= Keys.NumPad0 && key <= Keys.NumPad9)
            {
                return text + (key - Keys.NumPad0);
            }
            else if (key == Keys.OemPeriod || key == Keys.Decimal)
            {
                return text + ".";
            }
            else if (key == Keys.Back && text.Length > 0)
            {
                return text.Substring(0, text.Length - 1);
            }

            return text;
        }

        /// <summary>
        /// Checks if the mouse is over the given text drawn at the given position and text size
        /// </summary>
        protected bool OnChangeableText(string text, Vector2 position, float textSize)
        {
            Vector2 size = m_parentGUI.SpriteFont.MeasureString(text) * textSize;

            return m_editorMouse.CurrentX > position.X && m_editorMouse.CurrentY > position.Y &&
                m_editorMouse.CurrentX < position.X + size.X && m_editorMouse.CurrentY < position.Y + size.Y;
        }
        #endregion

        #region Input Handlers...
        protected virtual void LeftMousePressed(object sender, EventArgs e) { }
        protected virtual void RightMousePressed(object sender, EventArgs e) { }
        protected virtual void MiddleMousePressed(object sender, EventArgs e) { }
        protected virtual void ScrollWheelChanged(object sender, ScrollWheelEventArgs e) { }
        protected virtual void HotKeyDown(object sender, HotkeyEventArgs e) { }
        protected virtual void DeletePressed(object sender, EventArgs e) { }
        protected virtual void TabPressed(object sender, EventArgs e) { }
        protected virtual void PPressed(object sender, EventArgs e) { }
        protected virtual void WPressed(object sender, EventArgs e) { }
        protected virtual void HPressed(object sender, EventArgs e) { }
        protected virtual void SPressed(object sender, EventArgs e) { }
        protected virtual void SpacePressed(object sender, EventArgs e) { }
        protected virtual void EnterPressed(object sender, EventArgs e) { }
        protected virtual void CtrlPressed(object sender, EventArgs e) { }
        protected virtual void LeftAltPressed(object sender, EventArgs e) { }
        protected virtual void LeftShiftPressed(object sender, EventArgs e) { }
        protected virtual void CapsLockPressed(object sender, EventArgs e) { }
        protected virtual void CapsLockUp(object sender, EventArgs e) { }
        protected virtual void UpArrowPressed(object sender, EventArgs e) { }
        protected virtual void DownArrowPressed(object sender, EventArgs e) { }
        protected virtual void LeftArrowPressed(object sender, EventArgs e) { }
        protected virtual void RightArrowPressed(object sender, EventArgs e) { }
        #endregion
    }
}
