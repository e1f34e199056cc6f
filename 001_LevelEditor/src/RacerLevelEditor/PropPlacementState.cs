/*
 * Places a prop segment on the current map layer and then lets the user pick an optional end point
 * for it, while this state has focus. A state-change event gives the prop and template indices.
 * Update adds a prop when the index is -1, centres it on the cursor, then moves it with the mouse,
 * or turns it by vertical mouse motion while middle-click rotation is on. A left click accepted by
 * CanPlaceSegment records the prop's grid cells and marks them in the map grid. A second left
 * click keeps the end point tracked from the mouse, updates velocity when there is one, and
 * returns focus to the map editor state. Delete removes the prop and also returns focus.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace RacerLevelEditor
{
    public class PropPlacementState : GUIState
    {
        /// <summary>
        /// GetPropOnCursor lasts a single Update. PlaceProp moves or rotates the prop until a valid
        /// click. PlacePropMovePoint tracks the end point until the next click.
        /// </summary>
        private enum PropSubStates
        {
            ShowContext,
            GetPropOnCursor,
            PlaceProp,
            PlacePropMovePoint
        }

        // the spot where the user wants to place the segment
        private short m_currentPropIndex;
        private PropSubStates m_currentSubState, m_previousSubState;

        private Vector2 m_rotationTextStartLoc, m_forceTextStartLoc, m_contextMessageStartLoc;

        private int m_templateIndex;

        /// <summary>
        /// Toggled by the middle button; while true, PlaceProp rotates the prop instead of moving
        /// it. Placement and Delete reset it to false.
        /// </summary>
        bool m_performRotation;

        /// <summary>
        /// Handlers stay subscribed for the state's lifetime and check HasFocus themselves; -1
        /// means Update must add a new prop.
        /// </summary>
        public PropPlacementState(EditorGUI parentGui, bool isSubState, GUIState parentState)
            : base(parentGui, isSubState, parentState)
        {
            m_currentSubState = PropSubStates.GetPropOnCursor;
            m_currentPropIndex = -1;

            parentGui.EditorMouse.LeftButtonDown += new EventHandler(LeftMousePressed);
            parentGui.EditorMouse.MiddleButtonDown += new EventHandler(MiddleMousePressed);
            parentGui.EditorInput.DeleteDown += new EventHandler(DeletePressed);

            m_rotationTextStartLoc = new Vector2(parentGui.ContextWindowPosition.X, parentGui.ContextWindowPosition.Y);
            m_forceTextStartLoc = new Vector2(parentGui.ContextWindowPosition.X, parentGui.ContextWindowPosition.Y + 20);
            m_contextMessageStartLoc = new Vector2(parentGui.ContextWindowPosition.X, parentGui.ContextWindowPosition.Y + 40);
        }

        /// <summary>
        /// Same activation rule as the jet engine state: only other states' events naming this type
        /// are handled, and the indices come from the event args.
        /// </summary>
        protected override void ProcessStateChanged(object sender, GUIStateChangeArgs e)
        {
            if(sender != this)
            {
                if(e.m_typeToChangeTo == this.GetType().ToString())
                {
                    m_hasFocus = true;
                    m_currentPropIndex = (short)e.m_extraInfo2;
                    m_templateIndex = e.m_extraInfo;
                }
            }
        }

        /// <summary>
        /// The flag only matters in PlaceProp, but it keeps its value across other sub-states until
        /// placement or Delete clears it.
        /// </summary>
        protected override void MiddleMousePressed(object sender, EventArgs e)
        {
            // the event comes on every update while the button is held: toggle once a click
            if (HasFocus && m_editorMouse.PreviousState.MiddleButton != ButtonState.Pressed)
            {
                m_performRotation = !m_performRotation;
            }
            base.MiddleMousePressed(sender, e);
        }

        protected override void LeftMousePressed(object sender, EventArgs e)
        {
            base.LeftMousePressed(sender, e);

            if(HasFocus)
            {
                Vector2 newSegmentLocation = Vector2.Zero;

                switch(m_currentSubState)
                {
                    case PropSubStates.PlaceProp:
                        // The stored location is divided by Scale into map pixels but, unlike the
                        // jet engine, not snapped. Example: (300, 90) at Scale 0.5 becomes (600,
                        // 180); with GridSize 32 the integer cell is (18, 5).
                        newSegmentLocation = m_parentGUI.Map.PropSegments[m_parentGUI.CurrentLayer][m_currentPropIndex].Location;

                        // divide when scrolled out
                        newSegmentLocation = newSegmentLocation / m_parentGUI.Map.Scale;

                        if (CanPlaceSegment((int)newSegmentLocation.X / m_parentGUI.Map.GridSize, (int)newSegmentLocation.Y / m_parentGUI.Map.GridSize, 
                            m_parentGUI.Map.PropSegments[m_parentGUI.CurrentLayer][m_currentPropIndex].Width, m_parentGUI.Map.PropSegments[m_parentGUI.CurrentLayer][m_currentPropIndex].Height))
                        {
                            // update the specialsegment location
                            m_parentGUI.Map.PropSegments[m_parentGUI.CurrentLayer][m_currentPropIndex].Location = newSegmentLocation;

                            // set the grid information in that spot
                            PlacePropSegment((int)newSegmentLocation.X / m_parentGUI.Map.GridSize, (int)newSegmentLocation.Y / m_parentGUI.Map.GridSize, m_currentPropIndex);

                            // set is dragged right away, next update will not move it to mouse location
                            m_parentGUI.Map.PropSegments[m_parentGUI.CurrentLayer][m_currentPropIndex].IsDragged = false;

                            m_previousSubState = m_currentSubState;
                            // From here Update keeps moving the end point with the mouse until the
                            // next left click.
                            m_currentSubState = PropSubStates.PlacePropMovePoint;

                            m_performRotation = false;
                        }

                        break;
                    // An EndPoint of (-1, -1) means none was chosen; Update sets that value while
                    // the mouse is over the prop itself. m_currentPropIndex is left as is, and
                    // ProcessStateChanged overwrites it on the next activation.
                    case PropSubStates.PlacePropMovePoint:
                        if(m_parentGUI.Map.PropSegments[m_parentGUI.CurrentLayer][m_currentPropIndex].EndPoint.X != -1 && m_parentGUI.Map.PropSegments[m_parentGUI.CurrentLayer][m_currentPropIndex].EndPoint.Y != -1)
                        {
                            m_parentGUI.Map.PropSegments[m_parentGUI.CurrentLayer][m_currentPropIndex].UpdateVelocity();
                        }

                        m_previousSubState = m_currentSubState;
                        m_currentSubState = PropSubStates.GetPropOnCursor;

                        HasFocus = false;
                        GUIStateEventManager.FireStateChangedEvent(this, "RacerLevelEditor.MapEditorState");

                        break;
                }
            }
        }

        /// <summary>
        /// Works only in Regular edit mode. An existing prop is removed whether or not it was
        /// placed. The index, sub-state and rotation flag are reset before focus goes to
        /// MapEditorState.
        /// </summary>
        protected override void DeletePressed(object sender, EventArgs e)
        {
            base.DeletePressed(sender, e);

            if (HasFocus && m_editorInput.EditMode == EditorInput.EditingMode.Regular)
            {
                if (m_currentPropIndex > -1)
                {
                    Vector2 segmentLocation = m_parentGUI.Map.PropSegments[m_parentGUI.CurrentLayer][m_currentPropIndex].Location;

                    segmentLocation.X = segmentLocation.X - (segmentLocation.X % m_parentGUI.Map.GridSize);
                    segmentLocation.Y = segmentLocation.Y - (segmentLocation.Y % m_parentGUI.Map.GridSize);

                    // remove it
                    RemovePropSegment((int)segmentLocation.X / m_parentGUI.Map.GridSize, (int)segmentLocation.Y / m_parentGUI.Map.GridSize, m_currentPropIndex);
                }

                m_parentGUI.RemoveAllMessages();

                m_currentPropIndex = -1;
                m_previousSubState = m_currentSubState;
                m_currentSubState = PropSubStates.GetPropOnCursor;

                m_performRotation = false;

                HasFocus = false;
                GUIStateEventManager.FireStateChangedEvent(this, "RacerLevelEditor.MapEditorState");
            }
        }

        // frees only the grid cells the prop holds (none while a new prop is still dragged), not the block at x, y
        protected void RemovePropSegment(int x, int y, int segmentIndex)
        {
            // Each recorded cell is freed one at a time, then the prop is dropped from the current
            // layer's list.
            foreach (Vector2 gridLocation in m_parentGUI.Map.PropSegments[m_parentGUI.CurrentLayer][segmentIndex].GridLocations)
            {
                m_parentGUI.Map.Grid.FreeBlock((int)gridLocation.X, (int)gridLocation.Y, 1, 1);
            }

            m_parentGUI.Map.RemovePropSegment(m_parentGUI.CurrentLayer, segmentIndex);
        }

        /// <summary>
        /// The cell counts use integer division, so a partial cell is not counted: a width of 80
        /// with GridSize 32 gives 2 cells. The prop's occupied-cell list is cleared and refilled,
        /// so placing it again does not pile up old cells.
        /// </summary>
        protected void PlacePropSegment(int x, int y, short segmentIndex)
        {
            int widthOfSegment = m_parentGUI.Map.PropSegments[m_parentGUI.CurrentLayer][segmentIndex].Width / m_parentGUI.Map.GridSize;
            int heightOfSegment = m_parentGUI.Map.PropSegments[m_parentGUI.CurrentLayer][segmentIndex].Height / m_parentGUI.Map.GridSize;
            
            m_parentGUI.Map.PropSegments[m_parentGUI.CurrentLayer][segmentIndex].SpecialSegmentIndex = segmentIndex;

            m_parentGUI.Map.PropSegments[m_parentGUI.CurrentLayer][segmentIndex].ClearOccupyGrid();

            // Example: x 18, y 5 with a 2 by 3 cell prop records the six cells (18..19, 5..7). The
            // same block is then marked in the map grid.
            for(int n = x; n < x + widthOfSegment; n++)
            {
                for (int i = y; i < y + heightOfSegment; i++)
                {
                    m_parentGUI.Map.PropSegments[m_parentGUI.CurrentLayer][segmentIndex].AddGridSquare(new Vector2(n, i));
                }
            }

            // add the collecion spot
            m_parentGUI.Map.Grid.AddBlock(x, y, widthOfSegment, heightOfSegment, -3);
        }

        /// <summary>
        /// Runs only with focus. Every sub-state ends with the prop's own Update at the current map
        /// scale.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (HasFocus)
            {
                Vector2 newSegmentLocation = Vector2.Zero;

                // sub state table : update
                if (m_currentSubState == PropSubStates.GetPropOnCursor)
                {
                    // if start of placing, call add prop as we have not added one in the curr change
                    if (m_currentPropIndex == -1)
                    {
                        // add it
                        m_currentPropIndex = m_parentGUI.Map.AddPropSegment(m_parentGUI.CurrentLayer, newSegmentLocation, 0, 1, new Vector2(-1, -1), (short)m_templateIndex);
                    }

                    // IsDragged stays true until LeftMousePressed places the prop.
                    m_parentGUI.Map.PropSegments[m_parentGUI.CurrentLayer][m_currentPropIndex].IsDragged = true;

                    // force middle of the segment to attach directly to the cursor
                    newSegmentLocation.X = m_editorMouse.CurrentX - ((m_parentGUI.Map.PropSegments[m_parentGUI.CurrentLayer][m_currentPropIndex].Width * m_parentGUI.Map.Scale) / 2) + m_parentState.Scroll.X;
                    newSegmentLocation.Y = m_editorMouse.CurrentY - ((m_parentGUI.Map.PropSegments[m_parentGUI.CurrentLayer][m_currentPropIndex].Height * m_parentGUI.Map.Scale) / 2) + m_parentState.Scroll.Y;

                    m_parentGUI.Map.PropSegments[m_parentGUI.CurrentLayer][m_currentPropIndex].Location = newSegmentLocation;

                    m_previousSubState = m_currentSubState;
                    // advance to state two
                    m_currentSubState = PropSubStates.PlaceProp;
                }
                else if (m_currentSubState == PropSubStates.PlaceProp)
                {
                    if (m_performRotation)
                    {
                        // Vertical mouse motion drives rotation: moving down 8 pixels adds 2 to
                        // RotationValue, and moving up subtracts.
                        m_parentGUI.Map.PropSegments[m_parentGUI.CurrentLayer][m_currentPropIndex].RotationValue += (m_editorMouse.CurrentY - m_editorMouse.PreviousY) * 0.25f;
                    }
                    else
                    {
                        // just move it to the mouse
                        newSegmentLocation = m_parentGUI.Map.PropSegments[m_parentGUI.CurrentLayer][m_currentPropIndex].Location;

                        newSegmentLocation.X += (m_editorMouse.CurrentX - m_editorMouse.PreviousX);
                        newSegmentLocation.Y += (m_editorMouse.CurrentY - m_editorMouse.PreviousY);

                        m_parentGUI.Map.PropSegments[m_parentGUI.CurrentLayer][m_currentPropIndex].Location = newSegmentLocation;
                    }
                }
                else if (m_currentSubState == PropSubStates.PlacePropMovePoint)
                {
                    // Mouse plus scroll, divided by Scale, puts the candidate end point in the
                    // same map pixel space as the stored Location.
                    newSegmentLocation = new Vector2(m_editorMouse.CurrentX + m_parentState.Scroll.X, m_editorMouse.CurrentY + m_parentState.Scroll.Y);

                    newSegmentLocation = newSegmentLocation / m_parentGUI.Map.Scale;

                    Rectangle segmentOffset = new Rectangle((int)m_parentGUI.Map.PropSegments[m_parentGUI.CurrentLayer][m_currentPropIndex].Location.X, (int)m_parentGUI.Map.PropSegments[m_parentGUI.CurrentLayer][m_currentPropIndex].Location.Y,
                        m_parentGUI.Map.PropSegments[m_parentGUI.CurrentLayer][m_currentPropIndex].Width, m_parentGUI.Map.PropSegments[m_parentGUI.CurrentLayer][m_currentPropIndex].Height);

                    // A point inside the prop's own rectangle clears the end point. Example: a
                    // prop at (600, 180) sized 64 by 64 with the mouse at map (700, 200) is
                    // outside, so the end point becomes (700, 200).
                    if(segmentOffset.Contains((int)newSegmentLocation.X, (int)newSegmentLocation.Y))
                    {
                        m_parentGUI.Map.PropSegments[m_parentGUI.CurrentLayer][m_currentPropIndex].EndPoint = new Vector2(-1, -1);
                    }
                    else
                    {
                        m_parentGUI.Map.PropSegments[m_parentGUI.CurrentLayer][m_currentPropIndex].EndPoint = newSegmentLocation;
                    }                    
                }

                m_parentGUI.Map.PropSegments[m_parentGUI.CurrentLayer][m_currentPropIndex].Update(gameTime, m_parentGUI.Map.Scale);
            }
        }     

        /// <summary>
        /// Draws nothing of its own; as a focused sub-state it draws the parent state.
        /// </summary>
        public override void Draw()
        {
            if (HasFocus)
            {
                if (isSubState)
                {
                    // draw the prev state
                    m_parentState.Draw();
                }
            }
        }
    }
}
