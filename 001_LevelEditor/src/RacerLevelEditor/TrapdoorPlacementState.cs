/*
 * Drives the placement of one trapdoor. Once an editor state-change event names this state, Update
 * adds a trapdoor segment to the map's current layer, centres it under the cursor and then moves
 * it by each mouse delta. A left click snaps its location to the grid, places it if
 * CanPlaceSegment allows and hands control back to MapEditorState; Delete removes it and hands
 * control back instead. m_currentTrapdoorIndex ties these handlers to the segment in
 * SpecialSegments and is -1 whenever no trapdoor is held.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace RacerLevelEditor
{
    public class TrapdoorPlacementState : GUIState
    {
        #region Fields

        private TrapdoorSubStates m_currentSubState;
        private TrapdoorSubStates m_previousSubState;
        /// <summary>
        /// Index into the current layer's SpecialSegments list, where -1 means none is held.
        /// Because it is a short, it assumes the layer holds fewer than 32768 special segments.
        /// </summary>
        private short m_currentTrapdoorIndex;
        /// <summary>
        /// Template chosen by whoever fired the state change, passed in the event's extra-info
        /// field.
        /// </summary>
        private int m_templateIndex;

        #endregion // Fields

        #region Methods
        
        /// <summary>
        /// The handlers stay subscribed to the parent GUI's mouse and input and act only while this
        /// state has focus.
        /// </summary>
        public TrapdoorPlacementState(EditorGUI parentGui, bool isSubState, GUIState parentState) : base(parentGui, isSubState, parentState) 
        {
            m_currentSubState = TrapdoorSubStates.GetTrapdoorOnCursor;
            this.m_currentTrapdoorIndex = -1;
            parentGui.EditorMouse.LeftButtonDown += new EventHandler(LeftMousePressed);
            parentGui.EditorInput.DeleteDown += new EventHandler(DeletePressed);
        }
        
        /// <summary>
        /// Takes focus only for events from other senders whose target is this class's full type
        /// name, so it ignores events it fired itself.
        /// </summary>
        protected override void ProcessStateChanged(Object sender, GUIStateChangeArgs e)
        {
            if (sender != this && e.m_typeToChangeTo == this.GetType().ToString())
            {
                m_hasFocus = true;
                m_templateIndex = e.m_extraInfo;
            }
        }
        
        protected override void LeftMousePressed(Object sender, EventArgs e)
        {
            base.LeftMousePressed(sender, e);
            if (this.HasFocus == true)
            {
                Vector2 position = new Vector2();
                switch (this.m_currentSubState)
                {
                    case TrapdoorSubStates.PlaceTrapdoor:
                        // Attempt to place the trapdoor
                        position = m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentTrapdoorIndex].Location;
                        // Snaps to the grid by dividing by the scale to get map units, then
                        // subtracting the remainder to round down to a grid multiple. With
                        // location (250,130), scale 0.5 and grid 32, 500 becomes 480 and 260
                        // becomes 256, which is cell (15, 8).
                        position.X = position.X / m_parentGUI.Map.Scale - (position.X / m_parentGUI.Map.Scale % m_parentGUI.Map.GridSize);
                        position.Y = position.Y / m_parentGUI.Map.Scale - (position.Y / m_parentGUI.Map.Scale % m_parentGUI.Map.GridSize);                       

                        // If placement fails nothing changes, and the trapdoor stays on the cursor
                        // in PlaceTrapdoor until another click. On success the held segment is
                        // cast to Trapdoor, which throws if it is another segment type.
                        if (this.CanPlaceSegment((int)position.X / m_parentGUI.Map.GridSize, (int)position.Y / m_parentGUI.Map.GridSize,
                                                     this.m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentTrapdoorIndex].Width, this.m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentTrapdoorIndex].Height) == true)
                        {
                            ((Trapdoor)this.m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentTrapdoorIndex]).Location = position;
                            PlaceSpecialSegment((int)position.X / m_parentGUI.Map.GridSize, (int)position.Y / m_parentGUI.Map.GridSize, m_currentTrapdoorIndex);
                            // The location was just stored in unscaled map units, so UpdateZone is
                            // given the map scale to rebuild the zone.
                            this.m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentTrapdoorIndex].UpdateZone(this.m_parentGUI.Map.Scale);
                            this.m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentTrapdoorIndex].IsDragged = false;
                            // Clearing the index and returning to GetTrapdoorOnCursor makes the
                            // next focus create a fresh trapdoor rather than reuse this placed
                            // one.
                            this.m_currentTrapdoorIndex = -1;
                            m_previousSubState = m_currentSubState;
                            m_currentSubState = TrapdoorSubStates.GetTrapdoorOnCursor;
                            this.HasFocus = false;
                            // Hands control back to MapEditorState with extra info 0.
                            GUIStateEventManager.FireStateChangedEvent(this, typeof(MapEditorState).ToString(), 0);
                        }
                        break;
                }
            }
        }
        
        protected override void DeletePressed(Object sender, EventArgs e)
        {
            base.DeletePressed(sender, e);
            // If we have focus, and we're in Insert mode then we can delete things
            if (this.HasFocus == true && this.m_editorInput.EditMode == EditorInput.EditingMode.Regular)
            {
                // Only a held trapdoor is removed. The reset below runs even when none is held, so
                // Delete always leaves this state while it has focus in Regular mode.
                if (this.m_currentTrapdoorIndex > -1)
                {
                    Vector2 position = m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentTrapdoorIndex].Location;
                    position.X = position.X - (position.X % m_parentGUI.Map.GridSize);
                    position.Y = position.Y - (position.Y % m_parentGUI.Map.GridSize);
                    this.RemoveSpecialSegment((int)position.X / m_parentGUI.Map.GridSize, (int)position.Y / m_parentGUI.Map.GridSize, m_currentTrapdoorIndex);
                    
                }
                this.m_currentTrapdoorIndex = -1;
                m_previousSubState = m_currentSubState;
                m_currentSubState = TrapdoorSubStates.GetTrapdoorOnCursor;
                this.HasFocus = false;
                GUIStateEventManager.FireStateChangedEvent(this, typeof(MapEditorState).ToString(), 0);
            }
        }
        
        public override void Update(GameTime gameTime)
        {
            if (this.HasFocus == true)
            {
                Vector2 position = Vector2.Zero;
                switch (this.m_currentSubState)
                {
                    case TrapdoorSubStates.GetTrapdoorOnCursor:

                        // Add a new one if there isn't one already
                        if (this.m_currentTrapdoorIndex == -1)
                        {
                            this.m_currentTrapdoorIndex = (short)m_parentGUI.Map.AddTrapdoorSegment(m_parentGUI.CurrentLayer, position, (short)this.m_templateIndex);
                        }

                        this.m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentTrapdoorIndex].IsDragged = true;
                        // Centres the trapdoor on the cursor in scrolled, scaled pixels: mouse X
                        // 400, width 64, scale 0.5 and scroll 100 give 400 - 16 + 100 = 484.
                        position.X = m_editorMouse.CurrentX - (this.m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentTrapdoorIndex].Width) * this.m_parentGUI.Map.Scale / 2 + this.m_parentState.Scroll.X;
                        position.Y = m_editorMouse.CurrentY - (this.m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentTrapdoorIndex].Height) * this.m_parentGUI.Map.Scale / 2 + this.m_parentState.Scroll.Y;
                        this.m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentTrapdoorIndex].Location = position;
                        m_previousSubState = m_currentSubState;
                        // This substate lasts one frame; from the next Update on, the trapdoor
                        // follows mouse deltas instead.
                        m_currentSubState = TrapdoorSubStates.PlaceTrapdoor;
                        break;

                    case TrapdoorSubStates.PlaceTrapdoor:

                        // Update so that it can follow the mouse
                        position = this.m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentTrapdoorIndex].Location;
                        // Moving by the mouse delta instead of the absolute cursor keeps the
                        // centring offset set in the previous substate.
                        position.X += this.m_editorMouse.CurrentX - this.m_editorMouse.PreviousX;
                        position.Y += this.m_editorMouse.CurrentY - this.m_editorMouse.PreviousY;
                        this.m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentTrapdoorIndex].Location = position;
                        break;
                }
                // Runs after either substate, and both leave a valid index here, so the segment
                // recalculates its zone each frame with the map scale.
                this.m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentTrapdoorIndex].Update(gameTime, m_parentGUI.Map.Scale);
            }
        }
        
        public override void Draw()
        {
            base.Draw();
            // As a focused substate it also draws its parent state, after its own base drawing, so
            // the map stays visible while the trapdoor is carried.
            if (this.HasFocus == true && this.isSubState == true)
            {
                this.m_parentState.Draw();
            }
        }

        #endregion // Methods

        #region Enums

        private enum TrapdoorSubStates
        {
            GetTrapdoorOnCursor,
            PlaceTrapdoor
        }

        #endregion // Enums

    }
}
