/*
 * Runs the editor's main map-editing mode. Mouse and keyboard events from the parent EditorGUI let
 * the user pick a palette template, drag it as a map segment, drop it onto the grid, and edit
 * level values, checkpoints and props through clickable text panels. A focus flag decides which
 * handlers act. To hand work to a placement or template-editor state, it gives up focus and fires
 * a state-change event naming that state's type; it takes focus back when an event names this
 * type. The field m_mouseDragTemplate carries a segment through Pickup, Update, ProcessGrid and
 * PlaceSegment, and is -1 when nothing is being dragged.
 */
using System;
using RacerCustomPipelineRuntime;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.IO;

namespace RacerLevelEditor
{
    /// <summary>
    /// Acts as the parent of six placement states built in the constructor. Draw and Update here
    /// forward to them, so they run even while this state does not hold focus.
    /// </summary>
    public class MapEditorState : GUIState
    {
        //stuff involved when dragging and dropping a map segment sprite
        private int m_mouseDragTemplate;
        /// <summary>
        /// Grid cell under the mouse, recomputed in Update from mouse position plus scroll. It is
        /// set to (-1,-1) when the cursor is off the grid, and DrawMouseContextInformation shows it
        /// beside the cursor.
        /// </summary>
        private int m_currentMouseGridX;
        private int m_currentMouseGridY;
        /// <summary>
        /// Holds the Identifier of the checkpoint highlighted in the checkpoint list, not its index
        /// or checkpoint number. It starts at 0.
        /// </summary>
        private int m_selectedCheckpoint;

        /// <summary>
        /// Toggled by Caps Lock. When true, DrawMouseContextInformation adds per-cell and per-track
        /// debug text.
        /// </summary>
        private bool DisplayMouseContextDebugInformation { get; set; }

        /// <summary>
        /// Always reads the parent GUI's current map, so a level reload is seen here without
        /// refreshing any field.
        /// </summary>
        private Map Map
        {
            get
            {
                return m_parentGUI.Map;
            }
        }

        /// <summary>
        /// Set only by LoadBackground. It stays null while the map's background name is "none", and
        /// Draw skips the background in that case.
        /// </summary>
        private Background m_background;
        /// <summary>
        /// Toggled by H in regular edit mode. While true, Draw paints the help texture over the map
        /// and interface.
        /// </summary>
        private bool m_helpScreenDisplay;
        /// <summary>
        /// Gates the grid, stunt time and laps panel. It is turned off while jet engine or
        /// checkpoint context is shown, and back on when the layer has no special segments or an
        /// empty cell is clicked.
        /// </summary>
        private bool m_drawMapEditorText = true;

        /// <summary>
        /// The current and original back destinations are the same rectangle at load. Only the
        /// current destination and source are drawn.
        /// </summary>
        private Rectangle m_backCurrentDestination;
        private Rectangle m_backOrigDestination;
        private Rectangle m_backCurrentSource;
        /// <summary>
        /// These per-layer background destination lists start empty in the constructor.
        /// </summary>
        private List<List<Rectangle>> m_midOrigDestinations;
        private List<List<Rectangle>> m_foreOrigDestinations;
        private List<List<Rectangle>> m_midCurrentDestination;
        private List<List<Rectangle>> m_foreCurrentDestination;


        /// <summary>
        /// Loaded from the Background asset's BackTextureName in LoadBackground and drawn by
        /// DrawStaticBackground.
        /// </summary>
        private Texture2D m_backTexture;
        private List<Texture2D> m_midTexture;
        private List<Texture2D> m_foreTexture;

        /// <summary>
        /// Each of these states is constructed with this instance as its parent state.
        /// </summary>
        private PlayerStartPlacementState m_playerStartPlacementState;
        private WarpZonePlacementState m_warpZonePlacementState;
        private JetEnginePlacementState m_jetEnginePlacementState;
        private CorkscrewPlacementState m_corkscrewPlacementState;
        private TrapdoorPlacementState m_trapdoorPlacementState;
        private PropPlacementState m_propPlacementState;

        /// <summary>
        /// Top-left corner of the context panel. Info text, prop speed controls and the checkpoint
        /// list are laid out from this point.
        /// </summary>
        private Vector2 m_contextMessageStartLoc;
        /// <summary>
        /// Error and status messages are centred horizontally on the screen, at the error window's
        /// Y position.
        /// </summary>
        private Vector2 m_errorMessageStartLoc;

        /// <summary>
        /// Wires input events from the parent GUI and builds the sub-states. If a saved level
        /// exists for the map's path, it loads that level and its background before the first
        /// frame.
        /// </summary>
        public MapEditorState(EditorGUI parentGui)
            : base(parentGui)
        {
            // Scroll is the pixel offset of the view into the scaled map. Zero shows the map's
            // top-left corner.
            m_scroll = Vector2.Zero;

            DisplayMouseContextDebugInformation = false;

            //Event handling configuration
            parentGui.EditorMouse.LeftButtonDown += new EventHandler(LeftMousePressed);
            // Every handler below first calls the base handler, then acts only when its own
            // conditions, usually HasFocus, hold.
            parentGui.EditorMouse.RightButtonDown += new EventHandler(RightMousePressed);
            parentGui.EditorMouse.MiddleButtonDown += new EventHandler(MiddleMousePressed);
            parentGui.EditorMouse.ScrollWheelChanged += new EventHandler<ScrollWheelEventArgs>(ScrollWheelChanged);

            parentGui.EditorInput.DeleteDown += new EventHandler(DeletePressed);
            parentGui.EditorInput.TabDown += new EventHandler(TabPressed);
            parentGui.EditorInput.PDown += new EventHandler(PPressed);
            parentGui.EditorInput.WDown += new EventHandler(WPressed);
            parentGui.EditorInput.HDown += new EventHandler(HPressed);
            parentGui.EditorInput.UpArrowDown += new EventHandler(UpArrowPressed);
            parentGui.EditorInput.DownArrowDown += new EventHandler(DownArrowPressed);
            parentGui.EditorInput.HotKeyPressed += new EventHandler<HotkeyEventArgs>(HotKeyDown);
            parentGui.EditorInput.SpaceDown += new EventHandler(SpacePressed);
            parentGui.EditorInput.LeftAltDown += new EventHandler(LeftAltPressed);
            parentGui.EditorInput.CapsLockUp += new EventHandler(CapsLockUp);
            parentGui.EditorInput.CapsLockDown += new EventHandler(CapsLockPressed);
            parentGui.EditorInput.LeftShiftDown += new EventHandler(LeftShiftPressed);
            

            // -1 means no segment is being dragged. A value of zero or more is an index into
            // Map.MapSegments on the current layer.
            m_mouseDragTemplate = -1;
            // Starts at Identifier 0, so a checkpoint with that Identifier is shown as selected
            // until another row is clicked.
            m_selectedCheckpoint = 0;

            //placement states
            m_playerStartPlacementState = new PlayerStartPlacementState(parentGui, true, this);
            // All placement states share the parent GUI, so their edits land in the same Map this
            // state reads.
            m_warpZonePlacementState = new WarpZonePlacementState(parentGui, true, this);
            m_jetEnginePlacementState = new JetEnginePlacementState(parentGui, true, this);
            m_corkscrewPlacementState = new CorkscrewPlacementState(parentGui, true, this);
            m_trapdoorPlacementState = new TrapdoorPlacementState(parentGui, true, this);
            m_propPlacementState = new PropPlacementState(parentGui, true, this);

            //background mid/fore textures
            m_midTexture = new List<Texture2D>();
            m_foreTexture = new List<Texture2D>();
            m_midCurrentDestination = new List<List<Rectangle>>();
            m_foreCurrentDestination = new List<List<Rectangle>>();
            m_midOrigDestinations = new List<List<Rectangle>>();
            m_foreOrigDestinations = new List<List<Rectangle>>();

            // The help overlay starts hidden.
            m_helpScreenDisplay = false;

            // Copied into a new Vector2 so later layout arithmetic works on a local value.
            m_contextMessageStartLoc = new Vector2(parentGui.ContextWindowPosition.X, parentGui.ContextWindowPosition.Y);
            // Example: with a screen width of 1280, messages start at X = 640.
            m_errorMessageStartLoc = new Vector2(parentGui.ScreenWidth / 2, parentGui.ErrorWindowPosition.Y);

            // The level file is looked up as "data/<path>.mtg". When it does not exist, the editor
            // starts on the map as the GUI already holds it, with no background loaded.
            if (File.Exists("data/" + Map.Path + ".mtg"))
            {
                Map.LoadLevel(Map.Path);
                Map.LoadLevel(Map.Path);
                // The background is loaded after the level, because the level supplies
                // BackgroundName.
                LoadBackground();
                //set selected background for palette icons
                m_parentGUI.SetSelectedBackground();
            }
        }

        /// <summary>
        /// Regains focus when another state fires a change whose target type name equals this
        /// class's name. Events this state fires itself are ignored, so handing off focus never
        /// bounces straight back.
        /// </summary>
        protected override void ProcessStateChanged(object sender, GUIStateChangeArgs e)
        {
            // The type match compares full type-name strings, the same strings the
            // FireStateChangedEvent calls use.
            if (sender != this && e.m_typeToChangeTo == this.GetType().ToString())
            {
                m_hasFocus = true;
            }
        }

        /// <summary>
        /// Scrolls the template palette by one step per wheel event, in the direction of the wheel.
        /// </summary>
        protected override void ScrollWheelChanged(object sender, ScrollWheelEventArgs e)
        {
            base.ScrollWheelChanged(sender, e);

            // The delta is taken against the wheel value last seen while focused. After a period
            // without focus it may span several notches, but only its sign is used.
            int delta = e.m_scrollWheelValue - m_previousScrollWheelValue;
            
            if (HasFocus)
            {
                // A positive delta moves the palette right and a negative one moves it left. A
                // zero delta does nothing.
                if (Math.Sign(delta) == 1)
                {
                    m_parentGUI.MovePaletteRight();
                }
                else if (Math.Sign(delta) == -1)
                {
                    m_parentGUI.MovePaletteLeft();
                }

                // The stored value is updated only while focused, so wheel movement made in other
                // states is folded into the next delta here.
                m_previousScrollWheelValue = e.m_scrollWheelValue;
            }
        }

        /// <summary>
        /// Number keys 1 to 8 act like clicking palette slots 0 to 7. This only happens in regular
        /// edit mode, with exactly one key pressed and nothing being dragged.
        /// </summary>
        protected override void HotKeyDown(object sender, HotkeyEventArgs e)
        {
            base.HotKeyDown(sender, e);

            // Edit mode must be Regular so that typing digits into the path text does not pick up
            // templates.
            if (HasFocus && m_editorInput.EditMode == EditorInput.EditingMode.Regular)
            {
                // Combinations such as Ctrl+1 arrive with more than one key and are ignored.
                if (e.m_pressedKeys.Length == 1)
                {
                    // While a segment is already being dragged, digit keys are ignored, so only
                    // one segment is ever picked up at a time.
                    if (m_mouseDragTemplate < 0)
                    {
                        int templateIndex = -1;

                        // The slot number is turned into a template index by the palette, so the
                        // result depends on how far the palette has been scrolled.
                        foreach (Keys key in e.m_pressedKeys)
                        {
                            if (key == Keys.D1)
                            {
                                templateIndex = m_parentGUI.Palette.GetTemplateIndex(0);
                            }
                            else if (key == Keys.D2)
                            {
                                templateIndex = m_parentGUI.Palette.GetTemplateIndex(1);
                            }
                            else if (key == Keys.D3)
                            {
                                templateIndex = m_parentGUI.Palette.GetTemplateIndex(2);
                            }
                            else if (key == Keys.D4)
                            {
                                templateIndex = m_parentGUI.Palette.GetTemplateIndex(3);
                            }
                            else if (key == Keys.D5)
                            {
                                templateIndex = m_parentGUI.Palette.GetTemplateIndex(4);
                            }
                            else if (key == Keys.D6)
                            {
                                templateIndex = m_parentGUI.Palette.GetTemplateIndex(5);
                            }
                            else if (key == Keys.D7)
                            {
                                templateIndex = m_parentGUI.Palette.GetTemplateIndex(6);
                            }
                            else if (key == Keys.D8)
                            {
                                templateIndex = m_parentGUI.Palette.GetTemplateIndex(7);
                            }
                        }
                        
                        // A -1 slot result, or an empty template entry, picks up nothing.
                        if (templateIndex >= 0 && Map.Templates[templateIndex] != null)
                        {
                            this.ProcessPalette(templateIndex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Toggles the mouse-context debug text. Unlike H, it works in any edit mode.
        /// </summary>
        protected override void CapsLockPressed(object sender, EventArgs e)
        {
            base.CapsLockPressed(sender, e);

            if (HasFocus)
            {
                // The flag takes effect on the next DrawMouseContextInformation call.
                this.DisplayMouseContextDebugInformation = !this.DisplayMouseContextDebugInformation;
            }
        }

        /// <summary>
        /// H shows or hides the help overlay, but only in regular edit mode, so typing an H into
        /// text is not taken as this key.
        /// </summary>
        protected override void HPressed(object sender, EventArgs e)
        {
            base.HPressed(sender, e);

            // Edit mode must be Regular.
            if (HasFocus && m_parentGUI.EditorInput.EditMode == EditorInput.EditingMode.Regular)
            {
                m_helpScreenDisplay = !m_helpScreenDisplay;
            }
        }

        /// <summary>
        /// W switches to warp zone placement.
        /// </summary>
        protected override void WPressed(object sender, EventArgs e)
        {
            base.WPressed(sender, e);

            if (HasFocus && m_parentGUI.EditorInput.EditMode == EditorInput.EditingMode.Regular)
            {
                // Info text is cleared before leaving, so this state's panel does not stay on
                // screen under the next state.
                ResetInfoText();
                // Focus is dropped before the event fires, so this state's handlers stop reacting
                // while the warp zone state works.
                HasFocus = false;
                // The target state is chosen by its type name. The trailing 0 is passed on to the
                // receiving state.
                GUIStateEventManager.FireStateChangedEvent(this, typeof(WarpZonePlacementState).ToString(), 0);
            }
        }

        /// <summary>
        /// P switches to player start placement, in the same way as W.
        /// </summary>
        protected override void PPressed(object sender, EventArgs e)
        {
            base.PPressed(sender, e);

            if (HasFocus && m_parentGUI.EditorInput.EditMode == EditorInput.EditingMode.Regular)
            {
                ResetInfoText();
                HasFocus = false;
                GUIStateEventManager.FireStateChangedEvent(this, typeof(PlayerStartPlacementState).ToString(), 0);
            }
        }

        /// <summary>
        /// Tab has two roles. While dragging a regular track segment it flips that segment's track.
        /// Otherwise it reverses the normals of the currently selected track.
        /// </summary>
        protected override void TabPressed(object sender, EventArgs e)
        {
            base.TabPressed(sender, e);

            if (HasFocus)
            {
                // Dragged segments that are not regular track are left unchanged by Tab.
                if (m_mouseDragTemplate >= 0)
                {
                    //Flip the track when pressing Tab while dragging a new map segment when the map segment is a regular track
                    if (m_parentGUI.Map.MapSegments[m_parentGUI.CurrentLayer, m_mouseDragTemplate].Template.IsFlagOn(Template.Flags.Regular))
                    {
                        m_parentGUI.Map.MapSegments[m_parentGUI.CurrentLayer, m_mouseDragTemplate].FlipTrack();
                    }
                }
                else
                {
                    // The guard avoids indexing an empty track list. CurrentTrack is assumed to be
                    // in range when tracks exist.
                    if (m_parentGUI.Map.TrackList.Count > 0)
                    {
                        m_parentGUI.Map.TrackList[m_parentGUI.CurrentTrack].ReverseNormals();
                    }
                }
            }
        }

        /// <summary>
        /// Left Shift changes the direction of the current track. DrawTrackInformationText shows
        /// the result at the screen's top-left.
        /// </summary>
        protected override void LeftShiftPressed(object sender, EventArgs e)
        {
            base.LeftShiftPressed(sender, e);
            if (HasFocus)
            {
                if (m_parentGUI.Map.TrackList.Count > 0)
                {
                    // The same empty-list guard as Tab applies.
                    m_parentGUI.Map.TrackList[m_parentGUI.CurrentTrack].ChangeDirection();
                }
            }
        }

        /// <summary>
        /// Left Alt updates which track segment of the dragged map segment is active. It has no
        /// effect when nothing is dragged.
        /// </summary>
        protected override void LeftAltPressed(object sender, EventArgs e)
        {
            base.LeftAltPressed(sender, e);

            if (HasFocus)
            {
                if (m_mouseDragTemplate >= 0)
                {
                    // The dragged segment is on the current layer, the same layer Pickup added it
                    // to.
                    this.Map.MapSegments[m_parentGUI.CurrentLayer, m_mouseDragTemplate].UpdateActiveTrackSegment();
                }
            }
        }

        /// <summary>
        /// Hit-tests the UI regions in a fixed order and hands the click to the first match. While
        /// a segment is being dragged, clicks over the palette, icons or context window still drop
        /// it through ProcessGrid.
        /// </summary>
        protected override void LeftMousePressed(object sender, EventArgs e)
        {
            base.LeftMousePressed(sender, e);

            if (HasFocus)
            {
                // This one-frame click flag is read by the checkpoint list buttons during Draw and
                // cleared at the end of DrawSpecialSegmentContext.
                m_leftMouseClicked = true;

                // Clicking the path text switches input to Path mode. That blocks hotkeys, H, W, P
                // and Delete until the mode changes back.
                if (m_parentGUI.OnPathText())
                {
                    m_editorInput.EditMode = EditorInput.EditingMode.Path;
                }
                else if (m_parentGUI.OnBackgroundText())
                {
                    m_parentGUI.UpdateBackGroundText();
                }
                else if (m_parentGUI.OnPalette(m_editorMouse.CurrentX, m_editorMouse.CurrentY))
                {
                    // Nothing is being dragged, so the click picks a template from the slot under
                    // the mouse.
                    if (m_mouseDragTemplate < 0)
                    {
                        this.ProcessPalette();
                    }
                    else
                    {
                        // While dragging, a click anywhere drops the segment at its current
                        // position.
                        this.ProcessGrid();
                    }
                }
                else if (m_parentGUI.OnIconPalette())
                {
                    // Icons control paging, reload, save, and the layer, track, zoom and
                    // special-segment texts.
                    if (m_mouseDragTemplate < 0)
                    {
                        this.ProcessIconPalette();
                    }
                    else
                    {
                        this.ProcessGrid();
                    }
                }
                else if (m_parentGUI.OnContextWindow())
                {
                    // The context window holds clickable info buttons.
                    if (m_mouseDragTemplate < 0)
                    {
                        // The info panel's buttons are hit-tested while they are drawn, so this
                        // call runs the button logic for this click.
                        DrawMapEditorInfoText();
                    }
                    else
                    {
                        this.ProcessGrid();
                    }
                }
                else
                {
                    // No UI region was hit, so the click goes to the map grid: it picks up,
                    // selects or drops.
                    this.ProcessGrid();
                }
            }
        }

        /// <summary>
        /// Without a drag, right-clicking a palette template opens that template in the template
        /// editor. While dragging a rotatable segment, it rotates the segment.
        /// </summary>
        protected override void RightMousePressed(object sender, EventArgs e)
        {
            base.RightMousePressed(sender, e);

            if (HasFocus )
            {
                // OnTemplate returns -1 when the mouse is not over a template, and then nothing
                // happens.
                if (m_mouseDragTemplate < 0)
                {
                    // Focus is dropped and info text cleared before the template editor takes
                    // over, as for W and P.
                    int templateIndex = m_parentGUI.OnTemplate(m_editorMouse.CurrentX, m_editorMouse.CurrentY);
                    if (templateIndex != -1)
                    {
                        ResetInfoText();
                        m_hasFocus = false;
                        GUIStateEventManager.FireStateChangedEvent(this, typeof(TemplateEditorState).ToString(), templateIndex);
                    }
                }
                else if(Map.MapSegments[m_parentGUI.CurrentLayer, m_mouseDragTemplate].Template.IsFlagOn(Template.Flags.Regular) ||
                        Map.MapSegments[m_parentGUI.CurrentLayer, m_mouseDragTemplate].Template.IsFlagOn(Template.Flags.Ramp)||
                        Map.MapSegments[m_parentGUI.CurrentLayer, m_mouseDragTemplate].Template.IsFlagOn(Template.Flags.Caps) ||
                        Map.MapSegments[m_parentGUI.CurrentLayer, m_mouseDragTemplate].Template.IsFlagOn(Template.Flags.FastRight) ||
                        Map.MapSegments[m_parentGUI.CurrentLayer, m_mouseDragTemplate].Template.IsFlagOn(Template.Flags.ReverseRight) ||
                        Map.MapSegments[m_parentGUI.CurrentLayer, m_mouseDragTemplate].Template.IsFlagOn(Template.Flags.Corkscrew) ||
                        Map.MapSegments[m_parentGUI.CurrentLayer, m_mouseDragTemplate].Template.IsFlagOn(Template.Flags.Loop))
                {
                    // Rotation happens only on the frame the right button goes down. Holding the
                    // button does not spin the segment every frame.
                    if (m_editorMouse.PreviousState.RightButton != ButtonState.Pressed)
                    {
                        // The map scale is passed along with the rotation.
                        Map.MapSegments[m_parentGUI.CurrentLayer, m_mouseDragTemplate].Rotate(Map.Scale);
                    }
                }
            }
        }

        /// <summary>
        /// Middle-button drag pans the view. It also works while the warp zone placement state has
        /// focus, because that state draws over this map.
        /// </summary>
        protected override void MiddleMousePressed(object sender, EventArgs e)
        {
            base.MiddleMousePressed(sender, e);

            // Panning is allowed when either this state or the warp zone state holds focus.
            if (HasFocus || m_warpZonePlacementState.HasFocus)
            {
                // A factor of 2 doubles the mouse movement. Example: moving the mouse 10 px right
                // lowers scroll.X by 20, so the map moves right by 20 px.
                ProcessScroll(2.0f);
            }
        }

        /// <summary>
        /// Space flips the dragged segment's sprite. Tab flips only its track.
        /// </summary>
        protected override void SpacePressed(object sender, EventArgs e)
        {
            base.SpacePressed(sender, e);

            if (HasFocus && m_mouseDragTemplate >= 0)
            {
                // Only acts while a segment is being dragged, which the condition above checks.
                m_parentGUI.Map.MapSegments[m_parentGUI.CurrentLayer, m_mouseDragTemplate].Flip();
            }
        }

        /// <summary>
        /// Up arrow zooms in by 0.25 and Down arrow zooms out by 0.25, within the range 0.25 to
        /// 3.0.
        /// </summary>
        protected override void UpArrowPressed(object sender, EventArgs e)
        {
            base.UpArrowPressed(sender, e);

            if (HasFocus)
            {
                float zoomDelta = 0.25f;
                // Example: at 2.75, Up gives 3.0. At 3.0 the value stays 3.0, but UpdateZoom still
                // runs and re-snaps the scroll.
                float newZoom = MathHelper.Clamp(m_parentGUI.Map.Scale + zoomDelta, 0.25f, 3.0f);

                // UpdateZoom keeps the grid cell at the screen centre in place while the scale
                // changes.
                UpdateZoom(newZoom);
            }
        }

        /// <summary>
        /// Down arrow is the mirror of Up arrow.
        /// </summary>
        protected override void DownArrowPressed(object sender, EventArgs e)
        {
            base.DownArrowPressed(sender, e);

            if (HasFocus)
            {
                float zoomDelta = 0.25f;
                // Example: 0.5 becomes 0.25, and 0.25 stays 0.25.
                float newZoom = MathHelper.Clamp(m_parentGUI.Map.Scale - zoomDelta, 0.25f, 3.0f);

                UpdateZoom(newZoom);
            }
        }

        /// <summary>
        /// Discards the dragged segment. No grid cells are freed, because a dragged segment is only
        /// written into the grid by PlaceSegment.
        /// </summary>
        public void DeleteSegment()
        {
            // The segment at the drag index on the current layer is removed from the map.
            m_parentGUI.Map.RemoveSegment(m_parentGUI.CurrentLayer, m_mouseDragTemplate);
            // Clearing the index ends the drag, so Update, Draw and the key handlers stop touching
            // the removed slot.
            m_mouseDragTemplate = -1;
        }

        /// <summary>
        /// Deletes the selected special segment on the current layer. Jet engines also reset the
        /// jet engine state's index, and checkpoints also remove the map segment they are tied to.
        /// </summary>
        private void DeleteSpecialSegment()
        {
            // With no special segments, Delete does nothing. Otherwise SelectedSegment must be a
            // valid index on this layer.
            if (m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer].Count > 0)
            {
                // Types are compared by exact name, so only that exact class matches here.
                if (m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_parentGUI.SelectedSegment].GetType().ToString() == typeof(JetEngine).ToString())
                {
                    m_jetEnginePlacementState.ResetJetEngineIndex(); 
                }

                // A checkpoint records the index of its flag map segment, and that segment is
                // removed too.
                if (m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_parentGUI.SelectedSegment].GetType().ToString() == typeof(Checkpoint).ToString())
                {
                    // Uses this class's RemoveSegment, which also frees the segment's grid cells
                    // and rescans tracks if needed.
                    this.RemoveSegment((m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_parentGUI.SelectedSegment] as Checkpoint).MapSegmentIndex);
                }

                // The location is in unscaled map pixels. It is snapped down to a grid multiple
                // and then converted to a cell.
                Vector2 loc = m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_parentGUI.SelectedSegment].Location;
                // Example: X = 70 with GridSize 32 gives 70 − 6 = 64, which is cell 2.
                loc.X -= (loc.X % m_parentGUI.Map.GridSize);
                loc.Y -= (loc.Y % m_parentGUI.Map.GridSize);
                // Cell coordinates and the list index identify the segment to remove.
                this.RemoveSpecialSegment((int)loc.X / m_parentGUI.Map.GridSize, (int)loc.Y / m_parentGUI.Map.GridSize, m_parentGUI.SelectedSegment);

                //reset selected segment if needed
                if (m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer].Count == 0)
                {
                    m_parentGUI.SelectedSegment = 0;
                }
                else
                {
                    // Selection moves to the last remaining special segment, so it always points
                    // into the shrunk list.
                    m_parentGUI.SelectedSegment = m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer].Count - 1;
                }
            }
        }

        /// <summary>
        /// Delete removes the dragged segment if there is one, and otherwise the selected special
        /// segment. It only acts in regular edit mode, so text editing is not affected.
        /// </summary>
        protected override void DeletePressed(object sender, EventArgs e)
        {
            base.DeletePressed(sender, e);

            if (HasFocus && m_editorInput.EditMode == EditorInput.EditingMode.Regular)
            {
                // A drag takes priority, so placed special segments are safe from Delete while
                // dragging.
                if (m_mouseDragTemplate >= 0)
                {
                    this.DeleteSegment();
                }
                else
                {
                    // May do nothing if the current layer has no special segments.
                    this.DeleteSpecialSegment();
                }
            }
        }

        /// <summary>
        /// Loads the map's background asset and sets the back layer's rectangles. A name of "none"
        /// leaves the previous background fields as they were.
        /// </summary>
        public void LoadBackground()
        {
            // "none" is the name used for a map without a background. Draw and Update check for it
            // too.
            if (Map.BackgroundName != "none")
            {
                // Backgrounds are loaded from the shared content folder by name.
                m_background = m_parentGUI.Content.Load<Background>("SharedContent\\Backgrounds\\" + Map.BackgroundName);

                m_backTexture = m_parentGUI.Content.Load<Texture2D>(m_background.BackTextureName);
                // The destination is placed at the asset's BackTexturePosition and sized to the
                // texture. It is drawn in screen space, ignoring scroll and zoom.
                m_backCurrentDestination = new Rectangle((int)m_background.BackTexturePosition.X, (int)m_background.BackTexturePosition.Y, m_backTexture.Width, m_backTexture.Height);
                m_backOrigDestination = new Rectangle((int)m_background.BackTexturePosition.X, (int)m_background.BackTexturePosition.Y, m_backTexture.Width, m_backTexture.Height);
                // The source covers the whole texture.
                m_backCurrentSource = new Rectangle(0, 0, m_backTexture.Width, m_backTexture.Height);
                
            }
        }

        /// <summary>
        /// Draws this state's full screen, or its parent's screen when it is a sub-state. Later
        /// calls draw on top of earlier ones.
        /// </summary>
        public override void Draw()
        {
            // A sub-state shows its parent's view instead of its own.
            if (isSubState)
            {
                m_parentState.Draw();
            }
            else
            {
                // The background is drawn first, so everything else covers it.
                if (m_parentGUI.Map.BackgroundName != "none")
                {
                    DrawStaticBackground();
                }

                // The grid is drawn with the current scroll and scale, then the map segments of
                // the current layer, track, selected segment and selected prop.
                m_parentGUI.Map.Grid.DrawGrid(m_parentGUI.SpriteBatch, m_scroll, m_parentGUI.NullTexture, m_parentGUI.Map.Scale, m_parentGUI.ScreenWidth, m_parentGUI.ScreenHeight);
                m_parentGUI.Map.Draw(m_parentGUI.SpriteBatch, m_scroll, m_parentGUI.NullTexture, m_parentGUI.Map.Scale, true, m_parentGUI.CurrentLayer, m_parentGUI.CurrentTrack, m_parentGUI.SelectedSegment, m_parentGUI.SelectedProp);
                
                // The palette and interface are drawn over the map.
                m_parentGUI.DrawInterface();
                
                // DrawMapEditorInfoText also handles clicks on its buttons.
                DrawMapEditorInfoText();
                DrawPropInfoText();

                // The dragged segment is drawn after the interface, so it stays visible while over
                // the palette.
                if (m_mouseDragTemplate >= 0)
                {
                    m_parentGUI.SpriteBatch.Begin();
                    m_parentGUI.Map.MapSegments[m_parentGUI.CurrentLayer, m_mouseDragTemplate].DrawTrack(m_parentGUI.SpriteBatch, m_scroll, m_parentGUI.Map.Scale, m_parentGUI.NullTexture, m_parentGUI.Map.GridSize);
                    m_parentGUI.SpriteBatch.End();
                }

                // The help overlay covers the map and interface but not the cursor text and track
                // direction drawn after it.
                if (m_helpScreenDisplay)
                {
                    m_parentGUI.SpriteBatch.Begin();
                    m_parentGUI.SpriteBatch.Draw(m_parentGUI.HelpScreenTexture, Vector2.Zero, Color.White);
                    m_parentGUI.SpriteBatch.End();
                }

                // Cursor text and track direction are drawn last, over everything.
                DrawMouseContextInformation();
                DrawTrackInformationText();
            }

            base.Draw();
        }

        /// <summary>
        /// Shows the current track's direction at the screen's top-left in white, at 0.75 scale.
        /// </summary>
        private void DrawTrackInformationText()
        {
            m_parentGUI.SpriteBatch.Begin();
            // Nothing is drawn when CurrentTrack is not a valid index, for example on a map with
            // no tracks.
            if (Map.TrackList.Count > m_parentGUI.CurrentTrack)
            {
                Track.TrackDirection trackDirection = Map.TrackList[m_parentGUI.CurrentTrack].CurrentTrackDirection;
                // The direction is written using its enum name.
                m_parentGUI.SpriteBatch.DrawString(m_parentGUI.SpriteFont, "Track Direction: " + trackDirection.ToString(), Vector2.Zero, Color.White, 0.0f, Vector2.Zero, 0.75f, SpriteEffects.None, 0.0f);
            }
            m_parentGUI.SpriteBatch.End();
        }

        /// <summary>
        /// Writes the cursor's grid cell next to the mouse. With debug on, it adds debug text for
        /// whatever occupies that cell, plus all tracks.
        /// </summary>
        private void DrawMouseContextInformation()
        {
            m_parentGUI.SpriteBatch.Begin();
            // The text starts 10 px right of the cursor and is drawn at 0.25 scale.
            Vector2 indexLocGridPosition = new Vector2(m_editorMouse.CurrentState.X + 10.0f, m_editorMouse.CurrentState.Y);
            m_parentGUI.SpriteBatch.DrawString(m_parentGUI.SpriteFont, "(" + m_currentMouseGridX + "," + m_currentMouseGridY + ")", indexLocGridPosition, Color.White, 0.0f, Vector2.Zero, 0.25f, SpriteEffects.None, 0.0f);
            // Debug text starts one line, 10 px, lower.
            indexLocGridPosition.Y += 10;

            // Debug text is shown only while Caps Lock has toggled the flag on.
            if (DisplayMouseContextDebugInformation)
            {

                // Grid value -1 is an empty cell. Other values are read the way ProcessGrid reads
                // them.
                if (Map.Grid.OnGrid(m_currentMouseGridX, m_currentMouseGridY) && (Map.Grid.GetGridValue(m_currentMouseGridX, m_currentMouseGridY) != -1))
                {
                    int value = Map.Grid.GetGridValue(m_currentMouseGridX, m_currentMouseGridY);
                    // -2 marks a cell held by a special segment.
                    if (value == -2)
                    {
                        int SegmentIndex = Map.GetSpecialSegmentIndex(m_parentGUI.CurrentLayer, m_currentMouseGridX, m_currentMouseGridY);
                        if (SegmentIndex == -1)
                        {
                            // If the cell is marked -2 but no special segment on the current layer
                            // covers it, the cell is freed while being hovered.
                            Map.Grid.FreeBlock(m_currentMouseGridX, m_currentMouseGridY, 1, 1);
                        }
                        else
                        {
                            // The special segment writes its own debug text at the offset
                            // position.
                            SpecialSegment ss = Map.SpecialSegments[m_parentGUI.CurrentLayer][SegmentIndex];
                            ss.DrawDebugText(m_parentGUI.SpriteBatch, m_parentGUI.SpriteFont, indexLocGridPosition);
                        }
                    }
                    else if (value == -3)
                    {
                        // -3 marks a prop cell. It is looked up and freed the same way as a -2
                        // cell.
                        int SegmentIndex = Map.GetPropSegmentIndex(m_parentGUI.CurrentLayer, m_currentMouseGridX, m_currentMouseGridY);
                        if (SegmentIndex == -1)
                        {
                            Map.Grid.FreeBlock(m_currentMouseGridX, m_currentMouseGridY, 1, 1);
                        }
                        else
                        {
                            Prop p = Map.PropSegments[m_parentGUI.CurrentLayer][SegmentIndex];
                            p.DrawDebugText(m_parentGUI.SpriteBatch, m_parentGUI.SpriteFont, indexLocGridPosition);
                        }
                    }
                    else
                    {
                        // Any other value is an index into the current layer's map segments.
                        MapSegment ms = Map.MapSegments[m_parentGUI.CurrentLayer, value];
                        ms.DrawDebugText(m_parentGUI.SpriteBatch, m_parentGUI.SpriteFont, indexLocGridPosition);

                        // A TrackIndex of -1 means the segment belongs to no track. Otherwise that
                        // track's text is drawn at the fixed point (150,150).
                        if (ms.TrackIndex > -1)
                        {
                            Map.TrackList[ms.TrackIndex].DrawDebugText(m_parentGUI.SpriteBatch, m_parentGUI.SpriteFont, new Vector2(150, 150));
                        }
                    }
                }

                // Every track writes its own debug text, placed using scale and scroll.
                foreach (Track t in Map.TrackList)
                {
                    t.DrawDebugText(m_parentGUI.SpriteBatch, m_parentGUI.SpriteFont, Map.Scale, m_scroll);
                }
            }

            m_parentGUI.SpriteBatch.End();
        }

        /// <summary>
        /// Draws this state when forced or focused. It then always draws the placement states and
        /// the special segment context, which check their own focus.
        /// </summary>
        public override void Draw(bool forceDraw)
        {
            // Forced drawing lets another state paint this map under its own content while not
            // focused.
            if (forceDraw)
            {
                Draw();
            }
            else
            {
                if (HasFocus)
                {
                    Draw();
                }
            }

            //check to see if any special delayed development state stuff needs to be drawn
            m_playerStartPlacementState.Draw();
            // All six placement states are drawn every frame whatever this state's focus.
            m_warpZonePlacementState.Draw();
            m_jetEnginePlacementState.Draw();
            m_corkscrewPlacementState.Draw();
            m_trapdoorPlacementState.Draw();
            m_propPlacementState.Draw();

            // Runs after Draw, so clicks handled by the checkpoint list in this frame still see
            // m_leftMouseClicked.
            this.DrawSpecialSegmentContext();
        }

        /// <summary>
        /// Set by clicking the special segment text. While true, DrawSpecialSegmentContext shows
        /// the selected segment's panel instead of the map info panel.
        /// </summary>
        private bool m_drawSpecialSegmentText;

        /// <summary>
        /// Set in LeftMousePressed and cleared once per focused frame. This gives the checkpoint
        /// buttons a single-frame click.
        /// </summary>
        private bool m_leftMouseClicked;

        /// <summary>
        /// Shows the panel that matches the selected special segment's type. It also clears the
        /// one-frame click flag.
        /// </summary>
        private void DrawSpecialSegmentContext()
        {
            // Nothing here, including the click-flag reset, runs without focus.
            if (HasFocus)
            {
                int currentLayer = m_parentGUI.CurrentLayer;
                // The panel is chosen only after the special segment text was clicked.
                if (m_drawSpecialSegmentText)
                {
                    if (Map.SpecialSegments[currentLayer].Count > 0)
                    {
                        // Jet engines show the jet engine state's info text for the selected
                        // index.
                        if (Map.SpecialSegments[currentLayer][m_parentGUI.SelectedSegment].GetType().ToString() == typeof(JetEngine).ToString())
                        {
                            m_drawMapEditorText = false;
                            m_drawSpecialSegmentText = true;
                            ResetInfoText();
                            this.m_jetEnginePlacementState.DrawJetEngineInfoText(m_parentGUI.SelectedSegment);
                        }
                        else if (Map.SpecialSegments[currentLayer][m_parentGUI.SelectedSegment].GetType().ToString() == typeof(Checkpoint).ToString())
                        {
                            // Checkpoints hide the map info panel and show the ordering list
                            // instead.
                            m_drawMapEditorText = false;
                            m_drawSpecialSegmentText = true;
                            ResetInfoText();
                            DrawCheckpointList();
                        }
                        else
                        {
                            // Other special segment types bring the map info panel back and stop
                            // this branch until the text is clicked again.
                            ResetInfoText();
                            m_drawMapEditorText = true;
                            m_drawSpecialSegmentText = false;
                        }
                    }
                }

                // The click flag lives for only one frame, so one press cannot trigger several
                // list buttons on later frames.
                m_leftMouseClicked = false;
            }
        }

        /// <summary>
        /// Updates the placement states every frame. While focused, it also moves the dragged
        /// segment, re-enables the map info panel on an empty layer, and recomputes the cursor's
        /// grid cell.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // The player start and warp zone states are not updated from here.
            m_jetEnginePlacementState.Update(gameTime);
            m_corkscrewPlacementState.Update(gameTime);
            m_trapdoorPlacementState.Update(gameTime);
            m_propPlacementState.Update(gameTime);

            // All remaining work needs focus.
            if (HasFocus)
            {
                // The dragged segment follows the mouse each frame.
                if (m_mouseDragTemplate >= 0)
                {
                    UpdateDraggedMapSegment();
                }

                if (Map.BackgroundName != "none")
                {
                    UpdateBackground();
                }

                // With no special segments there is no special panel to show, so the map info
                // panel is restored.
                if (Map.SpecialSegments[m_parentGUI.CurrentLayer].Count == 0)
                {
                    m_drawMapEditorText = true;
                }

                // Example: mouse X 100, scroll X 60 and ScaledGridSize 32 give (160 / 32) = cell
                // 5.
                m_currentMouseGridX = (int)((m_editorMouse.CurrentX + m_scroll.X) / Map.ScaledGridSize);
                m_currentMouseGridY = (int)((m_editorMouse.CurrentY + m_scroll.Y) / Map.ScaledGridSize);

                // Off-grid positions are stored as (-1,-1), which the cursor text shows as is.
                if (!Map.Grid.OnGrid(m_currentMouseGridX, m_currentMouseGridY))
                {
                    m_currentMouseGridX = -1;
                    m_currentMouseGridY = -1;
                }
            }
        }
        
        /// <summary>
        /// Moves the dragged segment by the mouse movement since the last frame. The offset from
        /// the cursor that Pickup set is kept.
        /// </summary>
        public void UpdateDraggedMapSegment()
        {
            // The location is in scaled screen-plus-scroll pixels while dragging. ProcessGrid
            // converts it back to map pixels.
            Vector2 loc = m_parentGUI.Map.MapSegments[m_parentGUI.CurrentLayer, m_mouseDragTemplate].m_location;


            // Example: mouse X moving from 200 to 215 moves the segment 15 px right.
            loc.X += (m_editorMouse.CurrentX - m_editorMouse.PreviousX);
            loc.Y += (m_editorMouse.CurrentY - m_editorMouse.PreviousY);

            // Vector2 is a value type, so the changed copy must be written back.
            m_parentGUI.Map.MapSegments[m_parentGUI.CurrentLayer, m_mouseDragTemplate].m_location = loc;
        }

        /// <summary>
        /// Acts on a chosen template. Corkscrew, trapdoor, jet engine and prop templates hand off
        /// to their placement state. All other templates are picked up for dragging right away.
        /// </summary>
        private void ProcessPalette(int newTemplateIndex)
        {
             if (newTemplateIndex != -1)
             {
                // Flags are checked in order. A template with more than one of these flags goes to
                // the first match.
                if (Map.Templates[newTemplateIndex].IsFlagOn(Template.Flags.Corkscrew))
                {
                    if (m_parentGUI.EditorInput.EditMode == EditorInput.EditingMode.Regular)
                    {
                        HasFocus = false;
                        // The corkscrew state receives the template index and a rotation of 0.
                        GUIStateEventManager.FireStateChangedEvent(this, typeof(CorkscrewPlacementState).ToString(), newTemplateIndex, 0);
                    }
                }
                else if (Map.Templates[newTemplateIndex].IsFlagOn(Template.Flags.Trapdoor))
                {
                    if (m_parentGUI.EditorInput.EditMode == EditorInput.EditingMode.Regular)
                    {
                        HasFocus = false;
                        GUIStateEventManager.FireStateChangedEvent(this, typeof(TrapdoorPlacementState).ToString(), newTemplateIndex);
                    }
                }
                else if (Map.Templates[newTemplateIndex].IsFlagOn(Template.Flags.JetEngine))
                {
                    if (m_parentGUI.EditorInput.EditMode == EditorInput.EditingMode.Regular)
                    {
                        HasFocus = false;
                        // A segment index of -1 tells the jet engine state this is a new
                        // placement, not an edit of an existing one.
                        GUIStateEventManager.FireStateChangedEvent(this, typeof(JetEnginePlacementState).ToString(), newTemplateIndex, -1);
                    }
                }
                else if (Map.Templates[newTemplateIndex].IsFlagOn(Template.Flags.Prop))
                {
                    if (m_parentGUI.EditorInput.EditMode == EditorInput.EditingMode.Regular)
                    {
                        HasFocus = false;
                        // Props from the palette go to prop placement with -1 for a new prop.
                        // Pickup's prop branch is used only when a prop is picked up from the
                        // grid.
                        GUIStateEventManager.FireStateChangedEvent(this, typeof(PropPlacementState).ToString(), newTemplateIndex, -1);
                    }
                }
                else
                {
                    // New segments start unrotated, unflipped and with an unflipped track.
                    Pickup(newTemplateIndex, MapSegment.Rotation.Rotate0, SpriteEffects.None, false);
                }
             } 
        }

        /// <summary>
        /// Uses the palette slot under the mouse. A miss returns -1, which the overload ignores.
        /// </summary>
        private void ProcessPalette()
        {
            // OnTemplate gives -1 when the mouse is not over a template.
            int newTemplateIndex = m_parentGUI.OnTemplate(m_editorMouse.CurrentX, m_editorMouse.CurrentY);
            ProcessPalette(newTemplateIndex);
        }

        /// <summary>
        /// Handles a click on the icon row or on one of the clickable texts. The first match
        /// returns, so one click does one thing.
        /// </summary>
        private void ProcessIconPalette()
        {
            int icon = m_parentGUI.OnIcon(m_editorMouse.CurrentX, m_editorMouse.CurrentY);

            // Icons 0 to 3 are page left, page right, reload level and save level.
            if (icon > -1)
            {
                switch (icon)
                {
                    // Icons 0 and 1 page the palette like the scroll wheel.
                    case 0:
                        m_parentGUI.MovePaletteLeft();
                        return;
                    case 1:
                        m_parentGUI.MovePaletteRight();
                        return;
                    // Icon 2 reloads the level from disk and resets view state to match it.
                    case 2:
                        // Same file path check as the constructor.
                        if (File.Exists("data/" + Map.Path + ".mtg"))
                        {
                            Map.LoadLevel(Map.Path);
                            Map.SetCurrentLayer(m_parentGUI.CurrentLayer);
                            LoadBackground();
                            m_parentGUI.SetSelectedBackground();
                            m_scroll = Vector2.Zero;

                            m_parentGUI.SelectedSegment = 0;
                            // Re-applying the current scale after resetting scroll re-snaps the
                            // view and refreshes every special segment's zone for this scale.
                            UpdateZoom(Map.Scale);
                        }
                        else
                        {
                            // Earlier error messages are cleared, so only the newest message
                            // shows.
                            m_parentGUI.RemoveAllMessages(EditorGUI.DisplayMessage.MessageType.Error);
                            m_parentGUI.AddMessage(Map.Path + " does not exist!", "errorMsg", 3000, m_errorMessageStartLoc, false, EditorGUI.DisplayMessage.MessageType.Error);
                        }
                        return;
                    case 3:
                        // Saving is refused until a player start location has been set.
                        if (Map.PlayerStartInformation.m_location == null)
                        {
                            m_parentGUI.RemoveAllMessages(EditorGUI.DisplayMessage.MessageType.Error);
                            m_parentGUI.AddMessage("Place Player Start Before Saving!", "errorMsg", 3000, m_errorMessageStartLoc, false, EditorGUI.DisplayMessage.MessageType.Error);
                        }
                        else
                        {
                            // The save status is shown through the same error message slot as the
                            // failure messages.
                            m_parentGUI.RemoveAllMessages(EditorGUI.DisplayMessage.MessageType.Error);
                            m_parentGUI.AddMessage("Saving: " + Map.Path, "errorMsg", 3000, m_errorMessageStartLoc, false, EditorGUI.DisplayMessage.MessageType.Error);
                            Map.SaveLevel();
                        }
                        return;
                    default:
                        return;
                }
            }
           

            // Clicking the layer text cycles to the next layer, wrapping to 0 after the last one.
            if (m_parentGUI.OnLayerText())
            {
                // Example: with 3 layers, layer 2 wraps to 0, and layer 0 goes to 1.
                if (m_parentGUI.CurrentLayer >= Map.NumberOfLayers - 1)
                {
                    m_parentGUI.CurrentLayer = 0;
                    m_parentGUI.SelectedSegment = 0;
                }
                else
                {
                    m_parentGUI.CurrentLayer = m_parentGUI.CurrentLayer + 1;
                    m_parentGUI.SelectedSegment = 0;
                }

                // Prop selection is per layer, so it is cleared on every layer change.
                m_parentGUI.SelectedProp = -1;

                // The map is told the new layer so its own per-layer state matches the GUI's.
                Map.SetCurrentLayer(m_parentGUI.CurrentLayer);
                return;
            }

            // Clicking the track text cycles the current track, wrapping to 0.
            if (m_parentGUI.OnTrackText())
            {
                // With an empty track list CurrentTrack stays 0. DrawTrackInformationText then
                // shows nothing.
                if (m_parentGUI.CurrentTrack >= Map.TrackList.Count-1 || Map.TrackList.Count == 0)
                {
                    m_parentGUI.CurrentTrack = 0;
                }
                else
                {
                    m_parentGUI.CurrentTrack = m_parentGUI.CurrentTrack + 1;
                }
                return;
            }

            //"(z)" is drawn over the end of the special segment text
            if (m_parentGUI.OnZoomResetText())
            {
                // The zoom text is checked before the special segment text, so a click on the
                // overlap resets zoom to 1.0 rather than cycling the selection.
                UpdateZoom(1.0f);
                return;
            }

            // Clicking the special segment text selects the next special segment on the layer and
            // turns its context panel on.
            if (m_parentGUI.OnSpecialSegmentText())
            {
                // Example: with 3 segments, index 2 becomes 3, which wraps to 0. With none, 1
                // wraps to 0.
                m_parentGUI.SelectedSegment = m_parentGUI.SelectedSegment + 1;
                if (m_parentGUI.SelectedSegment >= Map.SpecialSegments[m_parentGUI.CurrentLayer].Count)
                {
                    m_parentGUI.SelectedSegment = 0;
                }
                // DrawSpecialSegmentContext shows the matching panel on the next Draw.
                m_drawSpecialSegmentText = true;
            }
        }

        /// <summary>
        /// Handles a click on the map. With a drag it snaps and drops the segment if it fits.
        /// Otherwise it picks up the segment under the cursor, or selects or hands off a special
        /// segment or prop.
        /// </summary>
        public void ProcessGrid()
        {
            // Drag case: the segment's scaled screen location becomes a grid-aligned map location.
            if (m_mouseDragTemplate >= 0)
            {
                Vector2 tempPos = Map.MapSegments[m_parentGUI.CurrentLayer, m_mouseDragTemplate].m_location;

                // Props skip snapping and keep their location as dragged.
                if (!Map.MapSegments[m_parentGUI.CurrentLayer, m_mouseDragTemplate].Template.IsFlagOn(Template.Flags.Prop))
                {
                    // Example: X 250 at Scale 2 is 125 map px. 125 % 32 = 29, so it snaps to 96,
                    // which is cell 3.
                    tempPos.X = (tempPos.X / Map.Scale) - ((tempPos.X / Map.Scale) % Map.GridSize);
                    tempPos.Y = (tempPos.Y / Map.Scale) - ((tempPos.Y / Map.Scale) % Map.GridSize);
                }

                // If the area is not free, nothing changes and the drag continues, so the user can
                // move and click again.
                if (CanPlaceSegment((int)tempPos.X / Map.GridSize, (int)tempPos.Y / Map.GridSize, Map.MapSegments[m_parentGUI.CurrentLayer, m_mouseDragTemplate].Width, Map.MapSegments[m_parentGUI.CurrentLayer, m_mouseDragTemplate].Height))
                {
                    // The snapped map-pixel location is stored before PlaceSegment writes the
                    // grid.
                    Map.MapSegments[m_parentGUI.CurrentLayer, m_mouseDragTemplate].m_location = tempPos;

                    // Checker and barber flag segments also create a checkpoint numbered by the
                    // map's current checkpoint count, tied to this segment index.
                    if(Map.MapSegments[m_parentGUI.CurrentLayer, m_mouseDragTemplate].Template.IsFlagOn(Template.Flags.CheckerFlag) ||
                       Map.MapSegments[m_parentGUI.CurrentLayer, m_mouseDragTemplate].Template.IsFlagOn(Template.Flags.BarberFlag))
                    {
                        Map.AddCheckpointSegment(Map.NumberOfCheckPoints, m_parentGUI.CurrentLayer, tempPos, Map.MapSegments[m_parentGUI.CurrentLayer, m_mouseDragTemplate].TemplateIndex, m_mouseDragTemplate);
                    }

                    // Cell coordinates are the snapped location divided by GridSize.
                    PlaceSegment((int)tempPos.X / Map.GridSize, (int)tempPos.Y / Map.GridSize, m_mouseDragTemplate);
                }
            }
            else
            {
                // No drag: the cursor's cell is computed the same way Update computes it.
                int gridX = (int)((m_editorMouse.CurrentX + m_scroll.X) / Map.ScaledGridSize);
                int gridY = (int)((m_editorMouse.CurrentY + m_scroll.Y) / Map.ScaledGridSize);

                if (Map.Grid.OnGrid(gridX, gridY))
                {
                    // A value of -1 is an empty cell, handled in the last else branch.
                    if (Map.Grid.GetGridValue(gridX, gridY) != -1)
                    {
                        int value = Map.Grid.GetGridValue(gridX, gridY);
                        // Values of zero or more are map segment indices. Lower values are special
                        // segments or props.
                        if (value > -2)
                        {
                            // Picking up a map segment clears any prop selection.
                            m_parentGUI.SelectedProp = -1;
                            // The segment is removed from the map and grid first, then picked up
                            // again as a new segment with the same template, rotation, flip and
                            // track flip.
                            MapSegment ms = RemoveSegment(value);
                            // The new index from Pickup becomes the drag index.
                            Pickup(ms.TemplateIndex, ms.CurrentRotation, ms.CurrentFlip, ms.TrackFlipped);

                            // Flag segments also drop the checkpoint that recorded the removed
                            // segment's index.
                            if (ms.Template.IsFlagOn(Template.Flags.BarberFlag) || ms.Template.IsFlagOn(Template.Flags.CheckerFlag))
                            {
                                // Only the current layer's special segments are searched.
                                for (int j = 0; j < Map.SpecialSegments[m_parentGUI.CurrentLayer].Count; ++j)
                                {
                                    if (Map.SpecialSegments[m_parentGUI.CurrentLayer][j].ToString() == typeof(Checkpoint).ToString())
                                    {
                                        if ((Map.SpecialSegments[m_parentGUI.CurrentLayer][j] as Checkpoint).MapSegmentIndex == value)
                                        {
                                            // After removal, selection moves to the last remaining
                                            // special segment, or 0 if none are left.
                                            Map.RemoveSpecialSegment(m_parentGUI.CurrentLayer, j);
                                            //reset selected segment if needed
                                            if (m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer].Count == 0)
                                            {
                                                m_parentGUI.SelectedSegment = 0;
                                            }
                                            else
                                            {
                                                m_parentGUI.SelectedSegment = m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer].Count - 1;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Special segments are looked up first. If none covers the cell, the
                            // prop at that cell is used.
                            int segmentIndex = Map.GetSpecialSegmentIndex(m_parentGUI.CurrentLayer, gridX, gridY);
                            SpecialSegment ss;

                            // -1 means no special segment covers the cell, so it must be a prop.
                            if (segmentIndex == -1)
                            {
                                segmentIndex = Map.GetPropSegmentIndex(m_parentGUI.CurrentLayer, gridX, gridY);
                                ss = Map.PropSegments[m_parentGUI.CurrentLayer][segmentIndex];
                            }
                            else
                            {
                                ss = Map.SpecialSegments[m_parentGUI.CurrentLayer][segmentIndex];
                            }

                            // Handling depends on the exact runtime type name.
                            switch (ss.GetType().ToString())
                            {
                                // Jet engines free their cells but stay in the list. The jet
                                // engine state edits them in place through segmentIndex.
                                case "RacerLevelEditor.JetEngine":
                                    m_parentGUI.SelectedProp = -1;
                                    // The footprint is freed in cells: location, width and height
                                    // each divided by GridSize.
                                    Map.Grid.FreeBlock((int)ss.Location.X / Map.GridSize, (int)ss.Location.Y / Map.GridSize, ss.Width / Map.GridSize, ss.Height / Map.GridSize);
                                    HasFocus = false;
                                    // The jet engine's template index and list index go to its
                                    // placement state.
                                    GUIStateEventManager.FireStateChangedEvent(this, typeof(JetEnginePlacementState).ToString(), (ss as JetEngine).TemplateIndex, segmentIndex);
                                    break;
                                // Corkscrews are freed and removed, then placed again as new with
                                // their template and current rotation.
                                case "RacerLevelEditor.Corkscrew":
                                    m_parentGUI.SelectedProp = -1;
                                    Map.Grid.FreeBlock((int)ss.Location.X / Map.GridSize, (int)ss.Location.Y / Map.GridSize, ss.Width / Map.GridSize, ss.Height / Map.GridSize);
                                    // The corkscrew is removed from the list before the handoff,
                                    // so the placement state creates a fresh one.
                                    Map.RemoveSpecialSegment(m_parentGUI.CurrentLayer, segmentIndex);
                                    HasFocus = false;
                                    // The rotation is passed as its integer value.
                                    GUIStateEventManager.FireStateChangedEvent(this, typeof(CorkscrewPlacementState).ToString(), (ss as Corkscrew).TemplateIndex, (int)(ss as Corkscrew).CurrentRotation);
                                    break;
                                // Trapdoors are freed, removed and re-placed like corkscrews, with
                                // no rotation.
                                case "RacerLevelEditor.Trapdoor":
                                    m_parentGUI.SelectedProp = -1;
                                    Map.Grid.FreeBlock((int)ss.Location.X / Map.GridSize, (int)ss.Location.Y / Map.GridSize, ss.Width / Map.GridSize, ss.Height / Map.GridSize);
                                    Map.RemoveSpecialSegment(m_parentGUI.CurrentLayer, segmentIndex);
                                    HasFocus = false;
                                    GUIStateEventManager.FireStateChangedEvent(this, typeof(TrapdoorPlacementState).ToString(), (ss as Trapdoor).TemplateIndex);
                                    break;
                                // Props take two clicks. The first selects the prop and shows its
                                // speed panel. A second click on the selected prop moves it.
                                case "RacerLevelEditor.Prop":
                                    // Only a second click on the already selected prop moves it.
                                    if (segmentIndex == m_parentGUI.SelectedProp)
                                    {
                                        // The prop's cells are freed so it can be placed
                                        // elsewhere.
                                        Map.Grid.FreeBlock((int)ss.Location.X / Map.GridSize, (int)ss.Location.Y / Map.GridSize, ss.Width / Map.GridSize, ss.Height / Map.GridSize);
                                        HasFocus = false;

                                        m_parentGUI.SelectedProp = -1;
                                        // EndPoint and Velocity are reset to (-1,-1), the values
                                        // Pickup gives a new prop, so the moved prop starts with
                                        // fresh path data.
                                        Map.PropSegments[m_parentGUI.CurrentLayer][segmentIndex].EndPoint = new Vector2(-1, -1);
                                        Map.PropSegments[m_parentGUI.CurrentLayer][segmentIndex].Velocity = new Vector2(-1, -1);

                                        GUIStateEventManager.FireStateChangedEvent(this, typeof(PropPlacementState).ToString(), (ss as Prop).TemplateIndex, segmentIndex);
                                    }
                                    else
                                    {
                                        // A first click only selects the prop. DrawPropInfoText
                                        // then shows its speed panel.
                                        m_parentGUI.SelectedProp = segmentIndex;
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // Clicking an empty cell clears prop selection and returns to the map info
                        // panel.
                        m_parentGUI.SelectedProp = -1;
                        ResetInfoText();
                        m_drawMapEditorText = true;
                        m_drawSpecialSegmentText = false;
                    }
                }
            }
        }

        /// <summary>
        /// Removes a map segment from the current layer, frees its grid cells, and rescans tracks
        /// if it carried track points. It returns the removed segment so callers can copy its
        /// settings.
        /// </summary>
        private MapSegment RemoveSegment(int segmentNumber)
        {
            // Map.RemoveSegment gives back the removed segment.
            MapSegment segment = Map.RemoveSegment(m_parentGUI.CurrentLayer, segmentNumber);
            Vector2 loc = Vector2.Zero;
            loc = segment.m_location;
            // The stored location is in map pixels, so dividing by GridSize gives the top-left
            // cell and size in cells.
            Map.Grid.FreeBlock((int)loc.X / Map.GridSize, (int)loc.Y / Map.GridSize, segment.Width / Map.GridSize, segment.Height / Map.GridSize);

            // Only segments with track points change the tracks, so the rescan is skipped for the
            // others.
            if (segment.ActiveTrackSegment != null && 
                segment.ActiveTrackSegment.Points.Count > 0)
            {
                Map.RescanTracks();
            }

            // ProcessGrid reads template, rotation and flips from the returned segment to pick it
            // up again.
            return segment;
        }

        /// <summary>
        /// Pans by the mouse movement times scrollFactor. Nothing happens during a drag, so a
        /// dragged segment is not moved relative to the map.
        /// </summary>
        private void ProcessScroll(float scrollFactor)
        {
            if (m_mouseDragTemplate < 0)
            {
                // The movement is subtracted, so the map follows the mouse.
                m_scroll.X -= ((m_editorMouse.CurrentX - m_editorMouse.PreviousX) * scrollFactor);
                m_scroll.Y -= ((m_editorMouse.CurrentY - m_editorMouse.PreviousY) * scrollFactor);
            }
        }

        /// <summary>
        /// Sets a new map scale while keeping the grid cell at the screen centre under the centre.
        /// It also refreshes every special segment's zone offset for the new scale.
        /// </summary>
        private void UpdateZoom(float scale)
        {
            // Integer division: an 801 px wide screen gives a centre of 400.
            int centerX = m_parentGUI.ScreenWidth / 2;
            int centerY = m_parentGUI.ScreenHeight / 2;

            // The centre cell is found with the old ScaledGridSize before Scale changes.
            int oldGridPosX = (int)((centerX + m_scroll.X) / m_parentGUI.Map.ScaledGridSize);
            int oldGridPosY = (int)((centerY + m_scroll.Y) / m_parentGUI.Map.ScaledGridSize);

            // Changing Scale is expected to change ScaledGridSize, which the next lines read.
            m_parentGUI.Map.Scale = scale;

            //set the scroll to new zoom
            m_scroll.X = oldGridPosX * Map.ScaledGridSize - centerX;
            // Example: centre 400, old cell 12, new ScaledGridSize 40 gives scroll.X = 480 − 400 =
            // 80. The cell's left edge lands on the centre.
            m_scroll.Y = oldGridPosY * Map.ScaledGridSize - centerY;

            //update Zone's since they have an offset to be drawn
            for (int i = 0; i < m_parentGUI.Map.SpecialSegments.Count; ++i)
            {
                // Every layer is updated, not only the current one, so switching layers later
                // shows correct zones.
                for (int j = 0; j < m_parentGUI.Map.SpecialSegments[i].Count; ++j)
                {
                    m_parentGUI.Map.SpecialSegments[i][j].UpdateZone(m_parentGUI.Map.Scale);
                }
            }
        }
        
        /// <summary>
        /// Draws the checkpoint ordering list in the context panel, with all layers' checkpoints in
        /// sorted order. The selected row gets up, down and merge buttons. Clicking any other row
        /// selects it and jumps to its layer.
        /// </summary>
        private void DrawCheckpointList()
        {
            Text checkpointContext = new Text(m_parentGUI.SpriteBatch, m_parentGUI.SpriteFont);

            //get list of all checkpoints
            List<Checkpoint> checkpoints = new List<Checkpoint>();

            // Checkpoints are gathered from every layer, since checkpoint numbers run across
            // layers.
            for (int i = 0; i < m_parentGUI.Map.NumberOfLayers; ++i)
            {
                for (int j = 0; j < m_parentGUI.Map.SpecialSegments[i].Count; ++j)
                {
                    // Only exact Checkpoint instances are collected.
                    if (m_parentGUI.Map.SpecialSegments[i][j].GetType().ToString() == typeof(Checkpoint).ToString())
                    {
                        checkpoints.Add(m_parentGUI.Map.SpecialSegments[i][j] as Checkpoint);
                    }
                }
            }
            // Sorted by the Checkpoint type's own comparison.
            checkpoints.Sort();

            // The list is rebuilt from the map on every draw, so changes made by the buttons show
            // on the next frame.
            for (int i = 0; i < checkpoints.Count; ++i)
            {
                checkpointContext.Size = 0.75f;
                string checkpointIdentifier = "";
                int height = 0;
                int checkpointNumber = 0;

                checkpointNumber = checkpoints[i].CheckPointNumber;
                // Rows are 15 px apart: row 0 at 5, row 2 at 35.
                height = 5 + i * 15;

                // The label is "<number>: CP<Identifier>". Rows are told apart by Identifier,
                // which does not change when checkpoints are renumbered.
                checkpointIdentifier = "CP" + checkpoints[i].Identifier;

                // The selected row is lime and has buttons placed 60, 80 and 100 px to the right.
                if (m_selectedCheckpoint == checkpoints[i].Identifier)
                {
                    checkpointContext.Color = Color.Lime;

                    checkpointContext.DrawText(m_contextMessageStartLoc.X, m_contextMessageStartLoc.Y + height, checkpointNumber.ToString() + ": " + checkpointIdentifier);
                    
                    // The first button uses the previous frame's button state as its click input.
                    // The other two use the one-frame click flag.
                    if (checkpointContext.DrawButton(m_parentGUI.CheckpointIcons[0], (int)m_contextMessageStartLoc.X + 60, (int)m_contextMessageStartLoc.Y + height, 
                                                     m_editorMouse.CurrentX, m_editorMouse.CurrentY, m_editorMouse.PreviousState.LeftButton == ButtonState.Pressed ? true : false))
                    {
                        // Checkpoint 0 cannot move up.
                        if (checkpointNumber != 0)
                        {
                            SwapCheckpoints(checkpoints[i].SpecialSegmentIndex, checkpoints[i].Layer, true);
                        }
                    }
                    // The second button moves the checkpoint one place later.
                    if (checkpointContext.DrawButton(m_parentGUI.CheckpointIcons[1], (int)m_contextMessageStartLoc.X + 80, (int)m_contextMessageStartLoc.Y + height, 
                                                     m_editorMouse.CurrentX, m_editorMouse.CurrentY, m_leftMouseClicked))
                    {
                        // The last checkpoint number cannot move down.
                        if (checkpointNumber != m_parentGUI.Map.NumberOfTotalCheckPoints - 1)
                        {
                            SwapCheckpoints(checkpoints[i].SpecialSegmentIndex, checkpoints[i].Layer, false);
                        }
                    }
                    // The third button merges this checkpoint with the next row in sorted order.
                    if (checkpointContext.DrawButton(m_parentGUI.CheckpointIcons[3], (int)m_contextMessageStartLoc.X + 100, (int)m_contextMessageStartLoc.Y + height,
                                                     m_editorMouse.CurrentX, m_editorMouse.CurrentY, m_leftMouseClicked))
                    {
                        // The last row has no next row to merge with.
                        if (i < checkpoints.Count - 1)
                        {
                            MergeCheckpoints(checkpoints[i].SpecialSegmentIndex, checkpoints[i].Layer, checkpoints[i + 1].SpecialSegmentIndex, checkpoints[i + 1].Layer);
                        }
                    }
                }
                else
                {
                    // Unselected rows are clickable text. A click selects the row by Identifier
                    // and moves the editor to its layer and segment.
                    if (checkpointContext.DrawClickText(m_contextMessageStartLoc.X, m_contextMessageStartLoc.Y + height, checkpointNumber.ToString() + ": " + checkpointIdentifier, 
                                                        m_editorMouse.CurrentX, m_editorMouse.CurrentY, m_editorMouse.PreviousState.LeftButton == ButtonState.Pressed ? true : false))
                    {
                        // Layer and selected segment are updated together, so the selected index
                        // refers to the right layer's list.
                        m_selectedCheckpoint = checkpoints[i].Identifier;
                        m_parentGUI.CurrentLayer = checkpoints[i].Layer;
                        Map.SetCurrentLayer(checkpoints[i].Layer);
                        m_parentGUI.SelectedSegment = checkpoints[i].SpecialSegmentIndex;
                    }
                }
            }
        }

        /// <summary>
        /// Gives the second checkpoint the first's number, then shifts every higher number down by
        /// one to close the gap. Example: numbers 0,1,2,3, merging 1 with 2, gives 0,1,1,2.
        /// </summary>
        private void MergeCheckpoints(int firstCheckpointIndex, int firstLayer, int mergeCheckpointIndex, int mergeLayer)
        {
            (m_parentGUI.Map.SpecialSegments[mergeLayer][mergeCheckpointIndex] as Checkpoint).CheckPointNumber =
                (m_parentGUI.Map.SpecialSegments[firstLayer][firstCheckpointIndex] as Checkpoint).CheckPointNumber;

            // Every layer's checkpoints are renumbered, since numbers are shared across layers.
            for (int layerIndex = 0; layerIndex < m_parentGUI.Map.SpecialSegments.Count; ++layerIndex)
            {
                for (int i = 0; i < m_parentGUI.Map.SpecialSegments[layerIndex].Count; ++i)
                {
                    // The comparison is against the merged checkpoint's new number, so it and the
                    // first checkpoint are left alone.
                    if (m_parentGUI.Map.SpecialSegments[layerIndex][i].GetType().ToString() == typeof(Checkpoint).ToString() && 
                        (m_parentGUI.Map.SpecialSegments[layerIndex][i] as Checkpoint).CheckPointNumber > 
                        (m_parentGUI.Map.SpecialSegments[mergeLayer][mergeCheckpointIndex] as Checkpoint).CheckPointNumber)
                    {
                        (m_parentGUI.Map.SpecialSegments[layerIndex][i] as Checkpoint).CheckPointNumber--;
                    }
                }
            }
        }

        /// <summary>
        /// Moves a checkpoint one place up or down by swapping numbers with its neighbour. The
        /// first checkpoint found with the neighbouring number is used, and the method returns at
        /// once.
        /// </summary>
        private void SwapCheckpoints(int currentIndex, int currentLayer, bool moveUp)
        {
            // The checkpoint's number is read once, before any changes, and the search compares
            // against it.
            int checkPointNumber = (m_parentGUI.Map.SpecialSegments[currentLayer][currentIndex] as Checkpoint).CheckPointNumber;
            int tempNumber;

            // Up means a lower number. Example: 3 finds the checkpoint numbered 2, then 3 becomes
            // 2 and 2 becomes 3.
            if (moveUp)
            {
                for (int layerIndex = 0; layerIndex < m_parentGUI.Map.SpecialSegments.Count; ++layerIndex)
                {
                    for (int segIndex = 0; segIndex < m_parentGUI.Map.SpecialSegments[layerIndex].Count; ++segIndex)
                    {
                        if (m_parentGUI.Map.SpecialSegments[layerIndex][segIndex].GetType().ToString() == typeof(Checkpoint).ToString())
                        {
                            tempNumber = (m_parentGUI.Map.SpecialSegments[layerIndex][segIndex] as Checkpoint).CheckPointNumber;
                            // The match is the checkpoint whose number is one below this one.
                            if (checkPointNumber == tempNumber + 1)
                            {
                                (m_parentGUI.Map.SpecialSegments[currentLayer][currentIndex] as Checkpoint).CheckPointNumber -= 1;
                                (m_parentGUI.Map.SpecialSegments[layerIndex][segIndex] as Checkpoint).CheckPointNumber += 1;
                                return;
                            }
                        }
                    }
                }
            }
            else
            {
                for (int layerIndex = 0; layerIndex < m_parentGUI.Map.SpecialSegments.Count; ++layerIndex)
                {
                    for (int segIndex = 0; segIndex < m_parentGUI.Map.SpecialSegments[layerIndex].Count; ++segIndex)
                    {
                        if (m_parentGUI.Map.SpecialSegments[layerIndex][segIndex].GetType().ToString() == typeof(Checkpoint).ToString())
                        {
                            tempNumber = (m_parentGUI.Map.SpecialSegments[layerIndex][segIndex] as Checkpoint).CheckPointNumber;
                            // Moving down looks for the number one above. Example: 1 and 2 become
                            // 2 and 1.
                            if (checkPointNumber == tempNumber - 1)
                            {
                                (m_parentGUI.Map.SpecialSegments[currentLayer][currentIndex] as Checkpoint).CheckPointNumber += 1;
                                (m_parentGUI.Map.SpecialSegments[layerIndex][segIndex] as Checkpoint).CheckPointNumber -= 1;
                                return;
                            }
                        }
                    }
                }
            }
        }

        private void UpdateBackground()
        {
        }

        /// <summary>
        /// Draws the back texture at its fixed screen rectangle. Scroll and zoom do not affect it.
        /// </summary>
        private void DrawStaticBackground()
        {
            m_parentGUI.SpriteBatch.Begin();
            // Drawn with the stored source and destination rectangles and no tint.
            m_parentGUI.SpriteBatch.Draw(m_backTexture, m_backCurrentDestination, m_backCurrentSource, Color.White);
            m_parentGUI.SpriteBatch.End();
        }

        /// <summary>
        /// Starts dragging a new segment from a template, centred under the mouse in scaled
        /// screen-plus-scroll pixels. The segment is added to the map now but written into the grid
        /// only by PlaceSegment.
        /// </summary>
        public void Pickup(int templateIndex, MapSegment.Rotation rotation, SpriteEffects flip, bool trackFlipped)
        {
            // Prop templates get a prop segment at (0,0) with speed values 0 and an end point of
            // (-1,-1). Other templates get a map segment with the given rotation and flips.
            if (m_parentGUI.Map.Templates[templateIndex].IsFlagOn(Template.Flags.Prop))
            {
                m_mouseDragTemplate = m_parentGUI.Map.AddPropSegment(m_parentGUI.CurrentLayer, new Vector2(0,0), 0, 0, new Vector2(-1, -1), templateIndex);
            }
            else
            {
                // The returned index becomes the drag index that the rest of this class follows.
                m_mouseDragTemplate = m_parentGUI.Map.AddSegment(m_parentGUI.CurrentLayer, templateIndex, rotation, flip, trackFlipped);
            }

            // IsDragged marks the segment as in hand until PlaceSegment clears it.
            m_parentGUI.Map.MapSegments[m_parentGUI.CurrentLayer, m_mouseDragTemplate].IsDragged = true;    
            // Example: mouse X 300, width 64, scale 1.5 and scroll 100 give 300 − 48 + 100 = 352.
            m_parentGUI.Map.MapSegments[m_parentGUI.CurrentLayer, m_mouseDragTemplate].m_location.X = m_editorMouse.CurrentX - (m_parentGUI.Map.MapSegments[m_parentGUI.CurrentLayer, m_mouseDragTemplate].Width * m_parentGUI.Map.Scale) / 2 + m_scroll.X;
            m_parentGUI.Map.MapSegments[m_parentGUI.CurrentLayer, m_mouseDragTemplate].m_location.Y = m_editorMouse.CurrentY - (m_parentGUI.Map.MapSegments[m_parentGUI.CurrentLayer, m_mouseDragTemplate].Height * m_parentGUI.Map.Scale) / 2 + m_scroll.Y;
        }

        /// <summary>
        /// Places the dragged segment at the given cell.
        /// </summary>
        public void PlaceSegment(int x, int y)
        {
            PlaceSegment(x, y, m_mouseDragTemplate);
        }

        /// <summary>
        /// Commits a segment to the map and marks its cells in the grid with its index. It then
        /// ends the drag and rescans tracks if the segment has track points.
        /// </summary>
        private void PlaceSegment(int x, int y, int segmentIndex)
        {
            // The size in cells is the scaled pixel width over the scaled cell size. Example: 64 ×
            // 1 / 32 gives 2 cells.
            int checkedWidth = (int)((m_parentGUI.Map.MapSegments[m_parentGUI.CurrentLayer, segmentIndex].Width * m_parentGUI.Map.Scale) / m_parentGUI.Map.ScaledGridSize);
            int checkedHeight = (int)((m_parentGUI.Map.MapSegments[m_parentGUI.CurrentLayer, segmentIndex].Height * m_parentGUI.Map.Scale) / m_parentGUI.Map.ScaledGridSize);

            // The map places the segment first, then the grid records it.
            m_parentGUI.Map.PlaceSegment(m_parentGUI.CurrentLayer, segmentIndex);
            // The grid's cells now hold segmentIndex, which ProcessGrid reads back when the
            // segment is clicked.
            m_parentGUI.Map.Grid.AddBlock(x, y, checkedWidth, checkedHeight, segmentIndex);

            // This reads m_mouseDragTemplate, not segmentIndex. Both callers pass the drag index.
            Map.MapSegments[m_parentGUI.CurrentLayer, m_mouseDragTemplate].IsDragged = false;

            // Only segments with track points change the track layout.
            if (Map.MapSegments[m_parentGUI.CurrentLayer, m_mouseDragTemplate].ActiveTrackSegment != null &&
                Map.MapSegments[m_parentGUI.CurrentLayer, m_mouseDragTemplate].ActiveTrackSegment.Points.Count > 0)
            {
                Map.RescanTracks();
            }

            // -1 ends the drag. Update, Draw and the key handlers stop acting on the segment.
            m_mouseDragTemplate = -1;
        }
        
        /// <summary>
        /// Recreated on each draw by both info panels, and used as the drawing and button helper.
        /// </summary>
        Text m_mapEditorText;

        /// <summary>
        /// While a prop is selected and this state has focus, shows its speed factor with + and −
        /// buttons. Holding a button down long enough repeats it every frame.
        /// </summary>
        private void DrawPropInfoText()
        {
            // Compared against LeftMousePressedDeltaTime to tell a long hold from a click.
            int holdTimeThreshold = 3000;

            // SelectedProp is -1 when no prop is selected.
            if (m_parentGUI.SelectedProp != -1)
            {
                if (HasFocus)
                {
                    m_mapEditorText = new Text(m_parentGUI.SpriteBatch, m_parentGUI.SpriteFont);
                    m_mapEditorText.Size = 0.7f;

                    m_mapEditorText.DrawText(m_contextMessageStartLoc.X, m_contextMessageStartLoc.Y, "Speed Factor: ");
                    m_mapEditorText.DrawText(m_contextMessageStartLoc.X + m_parentGUI.SpriteFont.MeasureString("Speed Factor: ").X * 0.7f, m_contextMessageStartLoc.Y, Map.PropSegments[m_parentGUI.CurrentLayer][m_parentGUI.SelectedProp].SpeedFactor.ToString("0.0"));

                    bool isDown;

                    // After a hold longer than the threshold, the button counts as down every
                    // frame while pressed. Otherwise it follows the mouse's own button-down flag.
                    if (m_editorMouse.LeftMousePressedDeltaTime > holdTimeThreshold)
                    {
                        if (m_editorMouse.CurrentState.LeftButton == ButtonState.Pressed)
                        {
                            isDown = true;
                        }
                        else
                        {
                            isDown = m_editorMouse.isLeftButtonDown;
                        }
                    }
                    else
                    {
                        isDown = m_editorMouse.isLeftButtonDown;
                    }

                    // Each click changes the speed by 0.1. The value is shown with one decimal.
                    if (m_mapEditorText.DrawButton(m_parentGUI.CheckpointIcons[0], (int)m_contextMessageStartLoc.X + 100, (int)m_contextMessageStartLoc.Y, m_editorMouse.CurrentX, m_editorMouse.CurrentY, isDown))
                    {
                        Map.PropSegments[m_parentGUI.CurrentLayer][m_parentGUI.SelectedProp].SpeedFactor += .1f;
                        // Clamping keeps the speed within 0 to 99. At 0, a − click stays at 0.
                        Map.PropSegments[m_parentGUI.CurrentLayer][m_parentGUI.SelectedProp].SpeedFactor = MathHelper.Clamp(Map.PropSegments[m_parentGUI.CurrentLayer][m_parentGUI.SelectedProp].SpeedFactor, 0, 99);
                    }
                    if (m_mapEditorText.DrawButton(m_parentGUI.CheckpointIcons[1], (int)m_contextMessageStartLoc.X + 115, (int)m_contextMessageStartLoc.Y, m_editorMouse.CurrentX, m_editorMouse.CurrentY, isDown))
                    {
                        Map.PropSegments[m_parentGUI.CurrentLayer][m_parentGUI.SelectedProp].SpeedFactor -= .1f;
                        Map.PropSegments[m_parentGUI.CurrentLayer][m_parentGUI.SelectedProp].SpeedFactor = MathHelper.Clamp(Map.PropSegments[m_parentGUI.CurrentLayer][m_parentGUI.SelectedProp].SpeedFactor, 0, 99);
                    }
                }
            }
        }

        /// <summary>
        /// Draws the grid size, stunt time and laps panel with +/− buttons, and applies at most one
        /// button change per frame. A short click counts once, and a hold past the threshold
        /// repeats every frame.
        /// </summary>
        private void DrawMapEditorInfoText()
        {
            int holdTimeThreshold = 3000;

            // Hidden while a prop is selected, since the prop panel uses the same spot.
            if (m_drawMapEditorText && HasFocus && m_parentGUI.SelectedProp == -1)
            {
                m_mapEditorText = new Text(m_parentGUI.SpriteBatch, m_parentGUI.SpriteFont);
                m_mapEditorText.Size = 0.7f;

                // This panel opens its own sprite batch and passes false to each text and button
                // call.
                m_parentGUI.SpriteBatch.Begin();

                // Each row shows a label, with its value drawn right after the label's width at
                // the 0.7 text size. Rows are 15 px apart.
                m_mapEditorText.DrawText(m_contextMessageStartLoc.X, m_contextMessageStartLoc.Y, "Grid Width: ", false);
                m_mapEditorText.DrawText(m_contextMessageStartLoc.X + m_parentGUI.SpriteFont.MeasureString("Grid Width: ").X * 0.7f, m_contextMessageStartLoc.Y, Map.Grid.Width.ToString(), false);

                m_mapEditorText.DrawText(m_contextMessageStartLoc.X, m_contextMessageStartLoc.Y + 15, "Grid Height: ", false);
                m_mapEditorText.DrawText(m_contextMessageStartLoc.X + m_parentGUI.SpriteFont.MeasureString("Grid Height: ").X * 0.7f, m_contextMessageStartLoc.Y + 15, Map.Grid.Height.ToString(), false);

                m_mapEditorText.DrawText(m_contextMessageStartLoc.X, m_contextMessageStartLoc.Y + 30, "Stunt Time (s): ", false);
                m_mapEditorText.DrawText(m_contextMessageStartLoc.X + m_parentGUI.SpriteFont.MeasureString("Stunt Time (s): ").X * 0.7f, m_contextMessageStartLoc.Y + 30, Map.StuntTime.ToString(), false);

                m_mapEditorText.DrawText(m_contextMessageStartLoc.X, m_contextMessageStartLoc.Y + 45, "Laps: ", false);
                m_mapEditorText.DrawText(m_contextMessageStartLoc.X + m_parentGUI.SpriteFont.MeasureString("Laps: ").X * 0.7f, m_contextMessageStartLoc.Y + 45, Map.NumberOfLaps.ToString(), false);

                // isDown tells the buttons whether this frame counts as a press.
                bool isDown = false;

                // A hold longer than the threshold repeats every frame while the button stays
                // pressed.
                if (m_editorMouse.LeftMousePressedDeltaTime > holdTimeThreshold)
                {
                    if (m_editorMouse.CurrentState.LeftButton == ButtonState.Pressed)
                    {
                        isDown = true;
                    }
                    else
                    {
                        isDown = false;
                    }
                }
                else
                {
                    // Before the threshold, only the frame where the button goes from released to
                    // pressed counts, so a short click changes a value once.
                    if (m_editorMouse.PreviousState.LeftButton == ButtonState.Released)
                    {
                        if (m_editorMouse.CurrentState.LeftButton == ButtonState.Pressed)
                        {
                            isDown = true;
                        }
                        else
                        {
                            isDown = false;
                        }
                    }
                    else
                    {
                        isDown = false;
                    }
                }

                // The else-if chain means only the first button under the cursor acts. The +
                // buttons are at X+110 and the − buttons at X+125.
                if (m_mapEditorText.DrawButton(m_parentGUI.CheckpointIcons[0], (int)m_contextMessageStartLoc.X + 110, (int)m_contextMessageStartLoc.Y, m_editorMouse.CurrentX, m_editorMouse.CurrentY, isDown, false))
                {
                    // The width changes in steps of 10 and stays within 10 to 5000. At 4995, +10
                    // would give 5005, so nothing changes.
                    if ((Map.Grid.Width + 10) <= 5000)
                    {
                        Map.ChangeGridSize((Map.Grid.Width + 10), Map.Grid.Height);
                    }
                }
                else if (m_mapEditorText.DrawButton(m_parentGUI.CheckpointIcons[1], (int)m_contextMessageStartLoc.X + 125, (int)m_contextMessageStartLoc.Y, m_editorMouse.CurrentX, m_editorMouse.CurrentY, isDown, false))
                {
                    // The lower limit is 10 cells. At 15, −10 would give 5, so nothing changes.
                    if ((Map.Grid.Width -10) >= 10)
                    {
                        Map.ChangeGridSize((Map.Grid.Width - 10), Map.Grid.Height);
                    }
                }
                else if (m_mapEditorText.DrawButton(m_parentGUI.CheckpointIcons[0], (int)m_contextMessageStartLoc.X + 110, (int)m_contextMessageStartLoc.Y + 15, m_editorMouse.CurrentX, m_editorMouse.CurrentY, isDown, false))
                {
                    if ((Map.Grid.Height + 10) <= 5000)
                    {
                        Map.ChangeGridSize( Map.Grid.Width, (Map.Grid.Height + 10));
                    }
                }
                else if (m_mapEditorText.DrawButton(m_parentGUI.CheckpointIcons[1], (int)m_contextMessageStartLoc.X + 125, (int)m_contextMessageStartLoc.Y + 15, m_editorMouse.CurrentX, m_editorMouse.CurrentY, isDown, false))
                {
                    if ((Map.Grid.Height - 10) >= 10)
                    {
                        Map.ChangeGridSize(Map.Grid.Width, (Map.Grid.Height - 10));
                    }
                }
                else if (m_mapEditorText.DrawButton(m_parentGUI.CheckpointIcons[0], (int)m_contextMessageStartLoc.X + 110, (int)m_contextMessageStartLoc.Y + 30, m_editorMouse.CurrentX, m_editorMouse.CurrentY, isDown, false))
                {
                    // Stunt time stays within 0 to 999.
                    Map.StuntTime = (int)MathHelper.Clamp(Map.StuntTime + 1, 0, 999);
                }
                else if (m_mapEditorText.DrawButton(m_parentGUI.CheckpointIcons[1], (int)m_contextMessageStartLoc.X + 125, (int)m_contextMessageStartLoc.Y + 30, m_editorMouse.CurrentX, m_editorMouse.CurrentY, isDown, false))
                {
                    Map.StuntTime = (int)MathHelper.Clamp(Map.StuntTime - 1, 0, 999);
                }
                else if (m_mapEditorText.DrawButton(m_parentGUI.CheckpointIcons[0], (int)m_contextMessageStartLoc.X + 110, (int)m_contextMessageStartLoc.Y + 45, m_editorMouse.CurrentX, m_editorMouse.CurrentY, isDown, false))
                {
                    // Laps stay within 0 to 99.
                    Map.NumberOfLaps = (int)MathHelper.Clamp(Map.NumberOfLaps + 1, 0, 99);
                }
                else if (m_mapEditorText.DrawButton(m_parentGUI.CheckpointIcons[1], (int)m_contextMessageStartLoc.X + 125, (int)m_contextMessageStartLoc.Y + 45, m_editorMouse.CurrentX, m_editorMouse.CurrentY, isDown, false))
                {
                    Map.NumberOfLaps = (int)MathHelper.Clamp(Map.NumberOfLaps - 1, 0, 99);
                }

                m_parentGUI.SpriteBatch.End();
            }
        }

        /// <summary>
        /// Remove information text on map editor GUI State and corkscrew editing mini state
        /// called when leaving that state and entering another, or to just clear the info text 
        /// when the information is no longer relevant
        /// </summary>
        private void ResetInfoText()
        {
            // Called without a message type, unlike the error-only calls elsewhere in this class.
            m_parentGUI.RemoveAllMessages();
            // -1 is the same no-selection index the jet engine state gets from the palette.
            this.m_jetEnginePlacementState.DrawJetEngineInfoText(-1);
        }
    }
}
