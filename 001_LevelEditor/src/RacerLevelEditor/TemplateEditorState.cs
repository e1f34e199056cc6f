/*
 * Editor mode for drawing track segments onto a single map template. It is entered through a
 * state-change event that names this class and carries the template index. From then on it draws a
 * grid, the template sprite and every track segment at a shared scale and scroll. Shared mouse and
 * keyboard events add or remove points, pan the view, cycle the snap style and pick the segment
 * being edited. Every handler acts only while this state has focus. Delete pushes the edited
 * template back onto every placed map segment that uses it, rebuilds their connections, and hands
 * control back to the map editor.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RacerLevelEditor
{
    public class TemplateEditorState : GUIState
    {
        /// <summary>
        /// A 30 by 30 grid sized from the map's grid size and scaled like the template, drawn
        /// behind it.
        /// </summary>
        private Grid m_templateGrid;
        /// <summary>
        /// Zoom factor shared by drawing, hit-testing and screen-to-template conversion. It is cast
        /// to int in the grid and the hit test, so a fractional value would make those disagree
        /// with the drawn sprite.
        /// </summary>
        private float m_templateScale = 2;
        /// <summary>
        /// Index into Map.Templates. It is valid only while focused; it is set on entry and set to
        /// -1 on exit.
        /// </summary>
        private int m_templateIndex;
        /// <summary>
        /// Pixel offset subtracted from every drawn position and added back when converting mouse
        /// positions.
        /// </summary>
        private Vector2 m_templateScroll;

        /// <summary>
        /// The track segment of the template that clicks edit. It keeps its value across visits
        /// because entry does not reset it.
        /// </summary>
        private int m_trackSegmentIndex;

        /// <summary>
        /// Passed to AddPoint, RemovePoint and UpdateTrack. The S key cycles it.
        /// </summary>
        private Template.SnapStyle m_snapStyle;

        /// <summary>
        /// Handlers are attached to the GUI's shared mouse and input objects, so other states
        /// receive the same events. This is why each handler checks HasFocus.
        /// </summary>
        public TemplateEditorState(EditorGUI parentGui)
            : base(parentGui)
        {
            parentGui.EditorMouse.LeftButtonDown += new EventHandler(LeftMousePressed);
            parentGui.EditorMouse.RightButtonDown += new EventHandler(RightMousePressed);
            parentGui.EditorMouse.MiddleButtonDown += new EventHandler(MiddleMousePressed);
            parentGui.EditorInput.SDown += new EventHandler(SPressed);
            parentGui.EditorInput.DeleteDown += new EventHandler(DeletePressed);
            parentGui.EditorInput.LeftAltDown += new EventHandler(LeftAltPressed);

            m_templateGrid = new Grid( 30, 30,
                m_parentGUI.Map.GridSize, (int)m_templateScale );

            m_snapStyle = Template.SnapStyle.Grid;

            m_trackSegmentIndex = 0;
        }

        protected override void ProcessStateChanged(object sender, GUIStateChangeArgs e)
        {
            if (sender != this)
            {
                // Matches on the full type name string, so the name sent with the event must match
                // this class's namespace-qualified name.
                if (e.m_typeToChangeTo == this.GetType().ToString())
                {
                    m_hasFocus = true;
                    // The request's extra value is the template index to edit.
                    m_templateIndex = e.m_extraInfo;

                    m_snapStyle = Template.SnapStyle.Grid;

                    // Messages are added with identifiers "templateMsg" and "snapMsg", which the
                    // later handlers reuse to replace the text in place.
                    m_parentGUI.AddMessage(
                        "Editing Track Segment: " + m_trackSegmentIndex,
                        "templateMsg", -1,
                        new Vector2(200, 200),
                        false);

                    m_parentGUI.AddMessage(
                        "Snap to Grid",
                        "snapMsg", -1,
                        new Vector2(200, 250),
                        false);

                }
            }
        }

        public override void Draw()
        {
            // When nested as a sub-state, it draws the parent state instead of its own content.
            if (isSubState == true)
            {
                m_parentState.Draw();
            }
            else
            {
                // Draw order is grid, translucent template, then tracks, so the tracks sit on top.
                m_templateGrid.DrawGrid(
                    m_parentGUI.SpriteBatch, m_templateScroll, m_parentGUI.NullTexture, 1f,
                    m_parentGUI.ScreenWidth, m_parentGUI.ScreenHeight );

                DrawTemplate(m_templateIndex);
                DrawTrack(m_templateIndex);
            }

            base.Draw();
        }

        /// <summary>
        /// A forced draw ignores focus. Otherwise nothing is drawn unless this state has focus.
        /// </summary>
        public override void Draw(bool forceDraw)
        {
            if (forceDraw == true)
            {
                Draw();
            }
            else
            {
                if (HasFocus)
                    Draw();
            }
        }

        /// <summary>
        /// Left empty because all editing happens in the event handlers.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
        }

        private void DrawTemplate(int templateIndex)
        {
            m_parentGUI.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            RacerCustomPipelineRuntime.SpriteSheet spriteSheet;
            spriteSheet = m_parentGUI.Map.GetSpriteSheet(
                m_parentGUI.Map.Templates[templateIndex].SpriteSheetNumber);

            int width, height;
            width = m_parentGUI.Map.Templates[templateIndex].Width;
            height = m_parentGUI.Map.Templates[templateIndex].Height;


            Rectangle destRect;
            // The template is placed at the negated scroll. For example, scroll (20, 10) with a 64
            // by 32 template at scale 2 gives the rectangle (-20, -10, 128, 64).
            destRect = new Rectangle(
                (int) -m_templateScroll.X, (int) -m_templateScroll.Y,
                (int) (width * m_templateScale), (int) (height * m_templateScale) );

            // Alpha 90 of 255 keeps the sprite faint so the grid drawn before it shows through.
            m_parentGUI.SpriteBatch.Draw(
                spriteSheet.Texture,
                destRect,
                spriteSheet.SourceRectangle(m_parentGUI.Map.Templates[templateIndex].SpriteSheetIndex),
                new Color(255, 255, 255, 90),
                0f, Vector2.Zero, SpriteEffects.None, 0f);

            m_parentGUI.SpriteBatch.End();
        }

        private void DrawTrack(int templateIndex)
        {
            Template tempTemplate;
            tempTemplate = m_parentGUI.Map.Templates[templateIndex];

            Color drawColor;

            // Draws every segment slot up to Template.MaximumTrackSegments, including empty ones.
            // Each is drawn in its own sprite batch.
            for (int track = 0; track < Template.MaximumTrackSegments; track++)
            {
                TrackSegment tempTrackSegment;
                tempTrackSegment = tempTemplate.TrackSegments[track];

                // The segment being edited is drawn red, and the rest are drawn white.
                if (m_trackSegmentIndex == track)
                {
                    drawColor = Color.Red;
                }
                else
                {
                    drawColor = Color.White;
                }

                m_parentGUI.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
                tempTrackSegment.Draw( m_parentGUI.SpriteBatch, Vector2.Zero,
                    m_templateScroll, m_templateScale, drawColor,
                    m_parentGUI.Map.GridSize, m_parentGUI.NullTexture );
                m_parentGUI.SpriteBatch.End();
            }
        }

        protected override void LeftMousePressed(object sender, EventArgs e)
        {
            if (HasFocus == true)
            {
                // Points are added only when the cursor is inside the drawn template. A click
                // outside it does nothing.
                if (OnTemplatePiece(m_editorMouse.CurrentX, m_editorMouse.CurrentY) == true)
                {
                    Vector2 point;
                    // Converts screen coordinates to template coordinates: add scroll, then divide
                    // by scale. Mouse (100, 60) with scroll (20, -10) and scale 2 gives (120, 50)
                    // / 2 = (60, 25). Scroll is truncated to whole pixels first.
                    point = new Vector2( m_editorMouse.CurrentX + (int) m_templateScroll.X,
                                         m_editorMouse.CurrentY + (int) m_templateScroll.Y );
                    point = point / m_templateScale;

                    m_parentGUI.Map.Templates[m_templateIndex].AddPoint(
                        m_trackSegmentIndex, point, m_parentGUI.Map.GridSize, m_snapStyle, true,
                        true);
                }
            }

            base.LeftMousePressed(sender, e);
        }

        /// <summary>
        /// Uses the same conversion as a left click but with no bounds check, so the point passed
        /// to RemovePoint may lie outside the template.
        /// </summary>
        protected override void RightMousePressed(object sender, EventArgs e)
        {
            if (HasFocus == true)
            {
                Vector2 point;
                point = new Vector2( m_editorMouse.CurrentX + (int) m_templateScroll.X,
                                     m_editorMouse.CurrentY + (int) m_templateScroll.Y );
                point = point / m_templateScale;

                m_parentGUI.Map.Templates[m_templateIndex].RemovePoint(
                    m_trackSegmentIndex, point, m_parentGUI.Map.GridSize, m_snapStyle, true,
                    true);
            }

            base.RightMousePressed(sender, e);
        }

        /// <summary>
        /// Each press advances the snap style one step: Grid, then Wall, then None, then back to
        /// Grid. The on-screen "snapMsg" text is replaced to match.
        /// </summary>
        protected override void SPressed(object sender, EventArgs e)
        {
            if (HasFocus == true)
            {
                if (m_snapStyle == Template.SnapStyle.Grid)
                {
                    m_snapStyle = Template.SnapStyle.Wall;

                    m_parentGUI.AddMessage(
                        "Snap to Wall",
                        "snapMsg", -1,
                        new Vector2(200, 250),
                        true);
                }
                else if (m_snapStyle == Template.SnapStyle.Wall)
                {
                    m_snapStyle = Template.SnapStyle.None;

                    m_parentGUI.AddMessage(
                        "No Snap",
                        "snapMsg", -1,
                        new Vector2(200, 250),
                        true);
                }
                else if (m_snapStyle == Template.SnapStyle.None)
                {
                    m_snapStyle = Template.SnapStyle.Grid;

                    m_parentGUI.AddMessage(
                        "Snap to Grid",
                        "snapMsg", -1,
                        new Vector2(200, 250),
                        true);
                }
            }

            base.SPressed(sender, e);
        }

        /// <summary>
        /// Leaves the template editor and applies the edited template to the map. Every placed
        /// segment that uses this template rebuilds its track and has its links cleared and
        /// re-evaluated against every other segment.
        /// </summary>
        protected override void DeletePressed(object sender, EventArgs e)
        {
            if (HasFocus == true)
            {

                for (int i = 0; i < m_parentGUI.Map.NumberOfLayers; i++)
                {
                    for (int j = 0; j < m_parentGUI.Map.NumberOfSegments; j++)
                    {
                        if (m_parentGUI.Map.MapSegments[i, j] != null)
                        {
                            // Compares each placed segment's Template with == against the edited
                            // template, so only segments built from it are refreshed.
                            if (m_parentGUI.Map.MapSegments[i, j].Template == m_parentGUI.Map.Templates[m_templateIndex])
                            {
                                MapSegment mapSegment;
                                mapSegment = m_parentGUI.Map.MapSegments[i, j];

                                // Rebuilds the placed segment's track from the edited template
                                // using the current snap style.
                                mapSegment.UpdateTrack(
                                     m_parentGUI.Map.GridSize, m_snapStyle);

                                // Clears both links on this segment, and any link from another
                                // segment to it. This way CheckConnection starts from scratch
                                // instead of keeping links that the edited track may no longer
                                // support.
                                mapSegment.LeftConnectedSegment = null;
                                mapSegment.RightConnectedSegment = null;

                                for (int ii = 0; ii < m_parentGUI.Map.NumberOfLayers; ii++)
                                {
                                    for (int jj = 0; jj < m_parentGUI.Map.NumberOfSegments; jj++)
                                    {
                                        if (m_parentGUI.Map.MapSegments[ii, jj] != null)
                                        {
                                            if (m_parentGUI.Map.MapSegments[ii, jj] != mapSegment)
                                            {
                                                if (m_parentGUI.Map.MapSegments[ii, jj].LeftConnectedSegment
                                                    == mapSegment)
                                                {
                                                    m_parentGUI.Map.MapSegments[ii, jj].LeftConnectedSegment
                                                        = null;
                                                }

                                                if (m_parentGUI.Map.MapSegments[ii, jj].RightConnectedSegment
                                                    == mapSegment)
                                                {
                                                    m_parentGUI.Map.MapSegments[ii, jj].RightConnectedSegment
                                                        = null;
                                                }

                                                // Re-evaluates the link between this segment and
                                                // each other placed segment, across all layers.
                                                mapSegment.CheckConnection(m_parentGUI.Map.MapSegments[ii, jj]);
                                            }
                                        }
                                    }
                                }
                            }//end if
                        }//end if
                    }//end for
                }//end for

                // The map-wide rescan runs at most once, and only if the template has at least one
                // segment with points.
                foreach (TrackSegment tempTrackSegment in m_parentGUI.Map.Templates[m_templateIndex].TrackSegments)
                {
                    if (tempTrackSegment.Points.Count > 0)
                    {
                        m_parentGUI.Map.RescanTracks();
                        break;
                    }
                }//end foreach

                // Resets the state so the next entry starts unscrolled with a fresh template
                // index, then clears this mode's messages.
                m_templateIndex = -1;
                m_templateScroll = Vector2.Zero;
                m_hasFocus = false;
                m_parentGUI.RemoveAllMessages();

                // Passes control to the map editor with extra value 0.
                GUIStateEventManager.FireStateChangedEvent(this, "RacerLevelEditor.MapEditorState", 0);
            }

            base.DeletePressed(sender, e);
        }

        /// <summary>
        /// Runs every frame while the middle button is held, because that event is level-triggered.
        /// </summary>
        protected override void MiddleMousePressed(object sender, EventArgs e)
        {
            if (HasFocus == true)
            {
                // Pans at twice the mouse speed. Moving the mouse 5 pixels right lowers scroll.X
                // by 10, which shifts the template 10 pixels right, so the content follows the
                // cursor.
                m_templateScroll.X -= (m_editorMouse.CurrentX - m_editorMouse.PreviousX) * 2;
                m_templateScroll.Y -= (m_editorMouse.CurrentY - m_editorMouse.PreviousY) * 2;
            }

            base.MiddleMousePressed(sender, e);
        }

        /// <summary>
        /// The base handler is called before the focus check, and even when this state has no
        /// focus.
        /// </summary>
        protected override void LeftAltPressed(object sender, EventArgs e)
        {
            base.CtrlPressed(sender, e);

            if (HasFocus == true)
            {
                m_trackSegmentIndex++;

                // Wraps to segment 0 after the last slot, so repeated presses cycle through all
                // MaximumTrackSegments segments.
                if (m_trackSegmentIndex >= Template.MaximumTrackSegments)
                {
                    m_trackSegmentIndex = 0;
                }

                m_parentGUI.AddMessage(
                    "Editing Track Segment: " + m_trackSegmentIndex,
                    "templateMsg", -1,
                    new Vector2(200, 200),
                    true);


            }
        }

        /// <summary>
        /// Hit test that uses the same rectangle as DrawTemplate, but casts the scale to int before
        /// multiplying.
        /// </summary>
        private bool OnTemplatePiece(int x, int y)
        {
            int templateWidth;
            int templateHeight;

            templateWidth = m_parentGUI.Map.Templates[m_templateIndex].Width;
            templateHeight = m_parentGUI.Map.Templates[m_templateIndex].Height;

            Rectangle templateRect;
            templateRect = new Rectangle(
                (int) -m_templateScroll.X, (int) -m_templateScroll.Y,
                templateWidth * (int) m_templateScale, templateHeight * (int) m_templateScale );

            // Left and top edges are inclusive, and right and bottom edges are exclusive. With
            // zero scroll, a 64-pixel-wide template at scale 2 accepts x from 0 to 127.
            if (x >= templateRect.X && x < templateRect.X + templateRect.Width)
            {
                if (y >= templateRect.Y && y < templateRect.Y + templateRect.Height)
                {
                    return true;
                }
            }

            return false;
        }





    }
}
