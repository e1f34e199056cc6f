/*
 * Places and edits one jet engine segment on the current map layer while this state has focus. A
 * state-change event supplies the segment index and template index. Update then adds an engine
 * when the index is -1, centres it on the cursor and makes it follow the mouse. A left click snaps
 * it to the grid and reserves its cells. After placement, CTRL turns the engine and the arrow keys
 * resize its beam. Clicking the rotation or force value starts typed entry, which Enter ends.
 * Delete discards an engine that was never placed, or keeps a placed one, and then hands focus
 * back to the map editor state. All handlers share m_currentJetEngineIndex and the sub-state pair,
 * and act only while HasFocus is true.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace RacerLevelEditor
{
    public class JetEnginePlacementState : GUIState
    {
        /// <summary>
        /// GetJetEngineOnCursor lasts a single Update. PlaceJetEngine follows the mouse until a
        /// valid click. RotateJetEngine is the placed state where CTRL and the arrows act.
        /// EditRotation and EditForce take typed digits until Enter restores m_previousSubState.
        /// </summary>
        private enum JetEngineSubStates
        {
            GetJetEngineOnCursor,
            PlaceJetEngine,
            RotateJetEngine,
            EditRotation,
            EditForce
        }

        // the spot where the user wants to place the segment
        private short m_currentJetEngineIndex;
        /// <summary>
        /// The previous sub-state is saved before every transition so EnterPressed can return from
        /// text entry to the sub-state that was active when the value was clicked.
        /// </summary>
        private JetEngineSubStates m_currentSubState, m_previousSubState;

        /// <summary>
        /// These labels are drawn ahead of the values. Their measured width, times the text size,
        /// gives the x where the clickable value begins, both when drawing and when hit-testing a
        /// click.
        /// </summary>
        private string m_jetEngineRotationText = "Rotation: ", m_jetEngineForceText = "Force: ";
        /// <summary>
        /// The three rows stack 20 pixels apart under the context window position: rotation row,
        /// force row, then the message row.
        /// </summary>
        private Vector2 m_rotationTextStartLoc, m_forceTextStartLoc, m_contextMessageStartLoc;
        /// <summary>
        /// Rebuilt on every DrawJetEngineInfoText call. LeftMousePressed reads its Size so the
        /// click test matches the scale the values were drawn at.
        /// </summary>
        private Text m_jetEngineText;

        // template index in template king jet engine segment
        private int m_templateIndex;

        /// <summary>
        /// The handlers stay subscribed to the shared editor mouse and input events for the life of
        /// the state; each one checks HasFocus, so only the focused state reacts. An index of -1
        /// means no engine yet, so the first focused Update adds one.
        /// </summary>
        public JetEnginePlacementState(EditorGUI parentGui, bool isSubState, GUIState parentState)
            : base(parentGui, isSubState, parentState)
        {
            m_currentSubState = JetEngineSubStates.GetJetEngineOnCursor;
            m_currentJetEngineIndex = -1;

            parentGui.EditorMouse.LeftButtonDown += new EventHandler(LeftMousePressed);
            parentGui.EditorInput.DeleteDown += new EventHandler(DeletePressed);
            parentGui.EditorInput.CtrlDown += new EventHandler(CtrlPressed);
            parentGui.EditorInput.EnterDown += new EventHandler(EnterPressed);
            parentGui.EditorInput.UpArrowDown += new EventHandler(UpArrowPressed);
            parentGui.EditorInput.DownArrowDown += new EventHandler(DownArrowPressed);
            parentGui.EditorInput.LeftArrowDown += new EventHandler(LeftArrowPressed);
            parentGui.EditorInput.RightArrowDown += new EventHandler(RightArrowPressed);

            m_rotationTextStartLoc = new Vector2(parentGui.ContextWindowPosition.X, parentGui.ContextWindowPosition.Y);
            m_forceTextStartLoc = new Vector2(parentGui.ContextWindowPosition.X, parentGui.ContextWindowPosition.Y + 20);
            m_contextMessageStartLoc = new Vector2(parentGui.ContextWindowPosition.X, parentGui.ContextWindowPosition.Y + 40);
        }

        /// <summary>
        /// Only change events raised by another state that name this type's full name are handled.
        /// m_extraInfo2 becomes the segment index, where -1 makes Update add a new engine, and
        /// m_extraInfo is the template passed to AddJetEngineSegment.
        /// </summary>
        protected override void ProcessStateChanged(object sender, GUIStateChangeArgs e)
        {
            if(sender != this)
            {
                if(e.m_typeToChangeTo == this.GetType().ToString())
                {
                    m_hasFocus = true;
                    m_currentJetEngineIndex = (short)e.m_extraInfo2;
                    m_templateIndex = e.m_extraInfo;
                    // The message is later removed by its text, so the string here must match the
                    // one passed to RemoveMessage after placement.
                    m_parentGUI.AddMessage("LEFT CLICK to place", "warpMsg", -1, m_contextMessageStartLoc, false);
                }
            }
        }

        /// <summary>
        /// Enter only ends typed entry by restoring the saved sub-state; in every other sub-state
        /// it does nothing.
        /// </summary>
        protected override void EnterPressed(object sender, EventArgs e)
        {
            if(HasFocus)
            {
                if(m_currentSubState == JetEngineSubStates.EditForce || m_currentSubState == JetEngineSubStates.EditRotation)
                {
                    m_currentSubState = m_previousSubState;
                }
            }
        }

        /// <summary>
        /// A click means one of two things. In PlaceJetEngine it commits the engine's position. In
        /// any other sub-state, a click on the rotation or force value switches to typed entry for
        /// that value.
        /// </summary>
        protected override void LeftMousePressed(object sender, EventArgs e)
        {
            base.LeftMousePressed(sender, e);

            if(HasFocus)
            {
                Vector2 newSegmentLocation = Vector2.Zero;

                switch(m_currentSubState)
                {
                    case JetEngineSubStates.PlaceJetEngine:
                        // Location is kept in scaled, scrolled screen space by Update, so dividing
                        // by Map.Scale gives map pixels before snapping. Example: (250, 130) at
                        // Scale 0.5 becomes (500, 260); with GridSize 32 it snaps to (480, 256),
                        // which is cell (15, 8).
                        newSegmentLocation = m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentJetEngineIndex].Location;

                        // divide when scrolled out
                        newSegmentLocation.X = newSegmentLocation.X / m_parentGUI.Map.Scale;
                        newSegmentLocation.Y = newSegmentLocation.Y / m_parentGUI.Map.Scale;

                        // snap
                        if(m_currentJetEngineIndex > -1)
                        {
                            newSegmentLocation.X = newSegmentLocation.X - (newSegmentLocation.X % m_parentGUI.Map.GridSize);
                            newSegmentLocation.Y = newSegmentLocation.Y - (newSegmentLocation.Y % m_parentGUI.Map.GridSize);
                        }

                        // The check gets the snapped corner's cell and the segment's width and
                        // height. If it fails, nothing changes and the engine keeps following the
                        // mouse in PlaceJetEngine.
                        if (CanPlaceSegment((int)newSegmentLocation.X / m_parentGUI.Map.GridSize, (int)newSegmentLocation.Y / m_parentGUI.Map.GridSize,
                            m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentJetEngineIndex].Width, m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentJetEngineIndex].Height))
                        {
                            // update the specialsegment location
                            m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentJetEngineIndex].Location = newSegmentLocation;

                            // set the grid information in that spot
                            PlaceSpecialSegment((int)newSegmentLocation.X / m_parentGUI.Map.GridSize, (int)newSegmentLocation.Y / m_parentGUI.Map.GridSize, m_currentJetEngineIndex);

                            // remove left click to place message
                            m_parentGUI.RemoveMessage("LEFT CLICK to place");

                            // add ctrl to set rotation message
                            m_parentGUI.AddMessage("CTRL to set rotation", "jetEngineMsg", -1, m_contextMessageStartLoc, false);
                            // The second hint sits 20 pixels below the first one.
                            m_parentGUI.AddMessage("DEL to place", "jetEngineMsg", -1, new Vector2(m_contextMessageStartLoc.X, m_contextMessageStartLoc.Y + 20), false);

                            // set is dragged right away, next update will not move it to mouse location
                            m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentJetEngineIndex].IsDragged = false;

                            // RotateJetEngine is where CTRL and the arrow keys take effect, and
                            // where Delete keeps the engine instead of removing it.
                            m_previousSubState = m_currentSubState;
                            m_currentSubState = JetEngineSubStates.RotateJetEngine;

                            (m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentJetEngineIndex] as JetEngine).IsBeingUpdated = true;
                        }
                        break;
                    // This branch covers RotateJetEngine, the two edit states and
                    // GetJetEngineOnCursor. The value strings and positions are built exactly as
                    // DrawJetEngineInfoText builds them, so the hit box matches the drawn text.
                    // Rotation is tested first, so it wins if both boxes contain the click.
                    default:
                        // only if we have a valid index
                        if(m_currentJetEngineIndex > -1)
                        {
                            // RotationValue is converted to degrees and formatted with G7, the
                            // same format used for display, so the measured text width is the
                            // same.
                            float segmentRotation = MathHelper.ToDegrees((m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentJetEngineIndex] as JetEngine).RotationValue);
                            float segmentForce = (m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentJetEngineIndex] as JetEngine).Force;

                            if (OnChangeableText(segmentRotation.ToString("G7"), new Vector2(m_rotationTextStartLoc.X + m_parentGUI.SpriteFont.MeasureString(m_jetEngineRotationText).X * m_jetEngineText.Size, m_rotationTextStartLoc.Y), m_jetEngineText.Size))
                            {
                                m_previousSubState = m_currentSubState;
                                m_currentSubState = JetEngineSubStates.EditRotation;
                            }
                            else if (OnChangeableText(segmentForce.ToString(), new Vector2(m_forceTextStartLoc.X + m_parentGUI.SpriteFont.MeasureString(m_jetEngineForceText).X * m_jetEngineText.Size, m_forceTextStartLoc.Y), m_jetEngineText.Size))
                            {
                                m_previousSubState = m_currentSubState;
                                m_currentSubState = JetEngineSubStates.EditForce;
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Delete ends the session. It is ignored outside Regular edit mode and while a value is
        /// being typed. An unplaced engine is removed from the grid and the map. A placed one, in
        /// RotateJetEngine, is kept and only stops being updated. Either way, focus passes to
        /// MapEditorState.
        /// </summary>
        protected override void DeletePressed(object sender, EventArgs e)
        {
            base.DeletePressed(sender, e);

            if (HasFocus && m_editorInput.EditMode == EditorInput.EditingMode.Regular &&
                m_currentSubState != JetEngineSubStates.EditForce && m_currentSubState != JetEngineSubStates.EditRotation)
            {
                if (m_currentSubState != JetEngineSubStates.RotateJetEngine)
                {
                    if (m_currentJetEngineIndex > -1)
                    {
                        Vector2 segmentLocation = m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentJetEngineIndex].Location;

                        // The location is snapped down to the grid before being turned into cell
                        // coordinates for RemoveSpecialSegment.
                        segmentLocation.X = segmentLocation.X - (segmentLocation.X % m_parentGUI.Map.GridSize);
                        segmentLocation.Y = segmentLocation.Y - (segmentLocation.Y % m_parentGUI.Map.GridSize);

                        // remove it
                        RemoveSpecialSegment((int)segmentLocation.X / m_parentGUI.Map.GridSize, (int)segmentLocation.Y / m_parentGUI.Map.GridSize, m_currentJetEngineIndex);
                    }
                }
                else
                {
                    // jet engine was placed, so stop updating it
                    (m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentJetEngineIndex] as JetEngine).IsBeingUpdated = false;
                }

                m_parentGUI.RemoveAllMessages();

                // With -1 the next activation's Update adds a fresh engine, unless the state
                // change supplies an index.
                m_currentJetEngineIndex = -1;
                m_previousSubState = m_currentSubState;
                m_currentSubState = JetEngineSubStates.GetJetEngineOnCursor;

                HasFocus = false;
                GUIStateEventManager.FireStateChangedEvent(this, "RacerLevelEditor.MapEditorState");
            }
        }

        /// <summary>
        /// Each CTRL event adds 0.01 to the rotation and wraps to 0 once it reaches 2π. Starting
        /// from 0, the 629th step passes 6.2832 and resets to 0.
        /// </summary>
        protected override void CtrlPressed(object sender, EventArgs e)
        {
            base.CtrlPressed(sender, e);

            if(HasFocus)
            {
                switch(m_currentSubState)
                {
                    case JetEngineSubStates.RotateJetEngine:
                        // update the jet engines rotation
                        float jetEngineRotation = m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentJetEngineIndex].RotationValue;

                        jetEngineRotation += 0.01f;

                        if (jetEngineRotation >= MathHelper.TwoPi)
                        {
                            jetEngineRotation = 0;
                        }

                        (m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentJetEngineIndex] as JetEngine).RotationValue = jetEngineRotation;                       
                        break;
                }
            }
        }

        /// <summary>
        /// All four arrow handlers only act in RotateJetEngine, after placement, and delegate the
        /// beam change to the JetEngine itself.
        /// </summary>
        protected override void UpArrowPressed(object sender, EventArgs e)
        {
            base.UpArrowPressed(sender, e);

            if (HasFocus)
            {
                switch (m_currentSubState)
                {
                    case JetEngineSubStates.RotateJetEngine:                        
                        JetEngine jetEngine = (JetEngine)m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentJetEngineIndex];

                        // lengthen the beam
                        jetEngine.LengthenBeam();                            

                        break;
                }
            }
        }

        /// <summary>
        /// Down shortens the beam; it is ignored in every sub-state other than RotateJetEngine.
        /// </summary>
        protected override void DownArrowPressed(object sender, EventArgs e)
        {
            base.DownArrowPressed(sender, e);

            if (HasFocus)
            {
                switch (m_currentSubState)
                {
                    case JetEngineSubStates.RotateJetEngine:
                        JetEngine jetEngine = (JetEngine)m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentJetEngineIndex];

                        // shorten the beam
                        jetEngine.ShortenBeam();                           

                        break;
                }
            }
        }

        /// <summary>
        /// Left narrows the beam, only after placement.
        /// </summary>
        protected override void LeftArrowPressed(object sender, EventArgs e)
        {
            base.LeftArrowPressed(sender, e);

            if (HasFocus)
            {
                switch (m_currentSubState)
                {
                    case JetEngineSubStates.RotateJetEngine:
                        JetEngine jetEngine = (JetEngine)m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentJetEngineIndex];

                        // narrow the beam
                        jetEngine.NarrowBeam();
                        break;
                }
            }
        }

        /// <summary>
        /// Right widens the beam, only after placement.
        /// </summary>
        protected override void RightArrowPressed(object sender, EventArgs e)
        {
            base.RightArrowPressed(sender, e);

            if (HasFocus)
            {
                switch (m_currentSubState)
                {
                    case JetEngineSubStates.RotateJetEngine:
                        JetEngine jetEngine = (JetEngine)m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentJetEngineIndex];

                        // widen the beam
                        jetEngine.WidenBeam();

                        break;
                }
            }
        }

        /// <summary>
        /// Runs only with focus. Whatever the sub-state, it ends by calling the segment's own
        /// Update with the map scale.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (HasFocus)
            {
                Vector2 newSegmentLocation = Vector2.Zero;

                // sub state table : update
                if (m_currentSubState == JetEngineSubStates.GetJetEngineOnCursor)
                {
                    // if start of placing jet engine, call add jet engine
                    if (m_currentJetEngineIndex == -1)
                    {
                        // add it
                        m_currentJetEngineIndex = m_parentGUI.Map.AddJetEngineSegment(m_parentGUI.CurrentLayer, newSegmentLocation, 0, (short)m_templateIndex);
                    }

                    // IsDragged stays true while the engine follows the cursor; LeftMousePressed
                    // clears it on placement.
                    m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentJetEngineIndex].IsDragged = true;

                    // force middle of the segment to attach directly to the cursor
                    newSegmentLocation.X = m_editorMouse.CurrentX - ((m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentJetEngineIndex].Width * m_parentGUI.Map.Scale) / 2) + m_parentState.Scroll.X;
                    newSegmentLocation.Y = m_editorMouse.CurrentY - ((m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentJetEngineIndex].Height * m_parentGUI.Map.Scale) / 2) + m_parentState.Scroll.Y;

                    m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentJetEngineIndex].Location = newSegmentLocation;

                    // This sub-state only creates and centres the engine, so the very next Update
                    // moves on to PlaceJetEngine.
                    m_previousSubState = m_currentSubState;
                    // advance to state two
                    m_currentSubState = JetEngineSubStates.PlaceJetEngine;
                }
                else if (m_currentSubState == JetEngineSubStates.PlaceJetEngine)
                {
                    // move it to the mouse (in case the mouse moved anywhere)
                    newSegmentLocation = m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentJetEngineIndex].Location;

                    // Moving by the mouse delta, rather than re-centring, keeps the engine's
                    // offset from the cursor that was set when it was created.
                    newSegmentLocation.X += (m_editorMouse.CurrentX - m_editorMouse.PreviousX);
                    newSegmentLocation.Y += (m_editorMouse.CurrentY - m_editorMouse.PreviousY);

                    m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentJetEngineIndex].Location = newSegmentLocation;
                }
                else if(m_currentSubState == JetEngineSubStates.EditForce)
                {
                    // allow only numbers
                    Keys[] currKeys = m_editorInput.CurrentKeyboardState.GetPressedKeys();
                    // A key counts as newly pressed only if it is absent from the previous
                    // keyboard state, so a held key is applied once. Each new key goes to
                    // TextEntry together with the current force string.
                    Keys[] oldKeys = m_editorInput.PreviousKeyboardState.GetPressedKeys();

                    float jetEngineForce = (m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentJetEngineIndex] as JetEngine).Force;

                    bool same = false;

                    for (int n = 0; n < currKeys.Length; n++)
                    {
                        same = false;
                        for (int i = 0; i < oldKeys.Length; i++)
                        {
                            if (currKeys[n] == oldKeys[i])
                            {
                                same = true;
                                break;
                            }
                        }
                        if (!same)
                        {
                            string jetEngineForceString = TextEntry(currKeys[n], jetEngineForce.ToString());

                            // An empty result is stored as 0 rather than passed to float.Parse.
                            if(jetEngineForceString == "")
                            {
                                jetEngineForceString = "0";
                            }

                            // float.Parse throws on text it cannot read as a number; the catch
                            // then stores 0.
                            try
                            {
                                (m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentJetEngineIndex] as JetEngine).Force = float.Parse(jetEngineForceString);
                            }
                            catch(Exception er)
                            {
                                string error = er.Message;
                                jetEngineForceString = "0";
                                (m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentJetEngineIndex] as JetEngine).Force = float.Parse(jetEngineForceString);
                            }
                        }
                    }
                }
                else if (m_currentSubState == JetEngineSubStates.EditRotation)
                {
                    // allow only numbers
                    Keys[] currKeys = m_editorInput.CurrentKeyboardState.GetPressedKeys();
                    Keys[] oldKeys = m_editorInput.PreviousKeyboardState.GetPressedKeys();

                    // Rotation is edited in degrees, formatted with G7 as it is displayed, and
                    // converted back with ToRadians when stored. Example: typing 90 stores about
                    // 1.5708.
                    float jetEngineRotation = MathHelper.ToDegrees((m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentJetEngineIndex] as JetEngine).RotationValue);

                    bool same = false;

                    for (int n = 0; n < currKeys.Length; n++)
                    {
                        same = false;
                        for (int i = 0; i < oldKeys.Length; i++)
                        {
                            if (currKeys[n] == oldKeys[i])
                            {
                                same = true;
                                break;
                            }
                        }
                        if (!same)
                        {
                            // The same new-key rule applies as for force, with each key applied to
                            // the G7 degree string.
                            string jetEngineRotationString = TextEntry(currKeys[n], jetEngineRotation.ToString("G7"));

                            if (jetEngineRotationString == "")
                            {
                                jetEngineRotationString = "0";
                            }

                            try
                            {
                                (m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentJetEngineIndex] as JetEngine).RotationValue = MathHelper.ToRadians(float.Parse(jetEngineRotationString));
                            }
                            catch(Exception er)
                            {
                                string error = er.Message;
                                jetEngineRotationString = "0";
                                (m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentJetEngineIndex] as JetEngine).RotationValue = MathHelper.ToRadians(float.Parse(jetEngineRotationString));
                            }
                        }
                    }
                }
                
                // update the segment
                m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentJetEngineIndex].Update(gameTime, m_parentGUI.Map.Scale);
            }
        }

        /// <summary>
        /// The context area shows only the rotation and force rows.
        /// </summary>
        public override void DrawContextInformation()
        {
            DrawJetEngineInfoText();
        }

        /// <summary>
        /// As a focused sub-state it draws the parent state first, so the map shows beneath it. The
        /// info text is requested even without focus, and DrawJetEngineInfoText's own checks decide
        /// whether anything appears.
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

            // draw the jet engine info text
            DrawContextInformation();
        }

        /// <summary>
        /// This overload draws nothing; it only selects, as a short, which engine the parameterless
        /// overload shows. It also changes the index the input handlers and Update use.
        /// </summary>
        public void DrawJetEngineInfoText(int index)
        {
            m_currentJetEngineIndex = (short)index;
        }

        /// <summary>
        /// Draws only when the index lies inside the current layer's list and that segment is a
        /// JetEngine. A value being edited is drawn as plain text with a trailing "*"; otherwise
        /// DrawClickText receives the mouse position.
        /// </summary>
        public void DrawJetEngineInfoText()
        {
            if (m_currentJetEngineIndex > -1 && m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer].Count > 0 &&
                m_currentJetEngineIndex < m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer].Count &&
                m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentJetEngineIndex] is JetEngine)
            {
                // Size 0.8 scales the label width used to place the value. Example: a label
                // measuring 70 pixels puts the value 56 pixels to the right of the row start.
                m_jetEngineText = new Text(m_parentGUI.SpriteBatch, m_parentGUI.SpriteFont);

                m_jetEngineText.Size = 0.8f;

                float jetEngineRotation = MathHelper.ToDegrees((m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentJetEngineIndex] as JetEngine).RotationValue);

                m_jetEngineText.DrawText(m_rotationTextStartLoc.X, m_rotationTextStartLoc.Y, m_jetEngineRotationText);

                if (m_currentSubState == JetEngineSubStates.EditRotation)
                {
                    m_jetEngineText.DrawText(m_rotationTextStartLoc.X + m_parentGUI.SpriteFont.MeasureString(m_jetEngineRotationText).X * m_jetEngineText.Size, m_rotationTextStartLoc.Y, 
                        jetEngineRotation.ToString("G7") + "*");
                }
                else
                {
                    m_jetEngineText.DrawClickText(m_rotationTextStartLoc.X + m_parentGUI.SpriteFont.MeasureString(m_jetEngineRotationText).X * m_jetEngineText.Size, m_rotationTextStartLoc.Y,
                        jetEngineRotation.ToString("G7"), m_editorMouse.CurrentX, m_editorMouse.CurrentY);
                }

                float jetEngineForce = (m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentJetEngineIndex] as JetEngine).Force;

                m_jetEngineText.DrawText(m_forceTextStartLoc.X, m_forceTextStartLoc.Y, m_jetEngineForceText);

                if (m_currentSubState == JetEngineSubStates.EditForce)
                {
                    m_jetEngineText.DrawText(m_forceTextStartLoc.X + m_parentGUI.SpriteFont.MeasureString(m_jetEngineForceText).X * m_jetEngineText.Size, m_forceTextStartLoc.Y, 
                        jetEngineForce.ToString() + "*");
                }
                else
                {
                    m_jetEngineText.DrawClickText(m_forceTextStartLoc.X + m_parentGUI.SpriteFont.MeasureString(m_jetEngineForceText).X * m_jetEngineText.Size, m_forceTextStartLoc.Y,
                        jetEngineForce.ToString(), m_editorMouse.CurrentX, m_editorMouse.CurrentY);
                }
            }
        }

        // be sure to call this before deleting the segment to delete the segment

        public void ResetJetEngineIndex()
        {
            // -1 makes DrawJetEngineInfoText show nothing and makes the next focused Update add a
            // new engine.
            m_currentJetEngineIndex = -1;
        }
    }
}
