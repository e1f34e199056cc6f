#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RacerCustomPipelineRuntime;
using Microsoft.Xna.Framework.Input;
#endregion

namespace RacerLevelEditor
{
	// <summary>
	// The state for placing a corkscrew.
	// </summary>
	internal class CorkscrewPlacementState : GUIState
	{
		/// <summary>
		/// GetCorkscrewOnCursor creates the corkscrew and centres it on the mouse. PlaceCorkscrew
		/// then drags it by mouse deltas until a left click places it.
		/// </summary>
		enum CorkscrewSubStates
		{
			GetCorkscrewOnCursor,
			PlaceCorkscrew,
		}

		Int16 m_currentCorkScrewIndex;
		int m_templateIndex;
		CorkscrewSubStates m_currentSubState;
		CorkscrewSubStates m_previousSubState;
		MapSegment.Rotation m_previousRotation;

		/// <summary>
		/// Constructor for the class.
		/// </summary>
		/// <param name="parentGui"> The EditorGUI that owns this state. </param>
		/// <param name="isSubState"> Whether or not this state is a sub state. </param>
		/// <param name="parentState"> The state that owns this state. </param>
		public CorkscrewPlacementState(EditorGUI parentGui, bool isSubState, GUIState parentState)
			: base(parentGui, isSubState, parentState) 
		{
			m_currentSubState = CorkscrewSubStates.GetCorkscrewOnCursor;
			// -1 means no corkscrew exists yet. Update creates one on the first focused frame.
			m_currentCorkScrewIndex = -1;

			// These handlers stay subscribed for the life of the state. Each one checks HasFocus,
			// so they do nothing while another state is active.
			parentGui.EditorMouse.LeftButtonDown += new EventHandler(LeftMousePressed);
			parentGui.EditorInput.DeleteDown += new EventHandler(DeletePressed);
			parentGui.EditorInput.LeftAltDown += new EventHandler(LeftAltPressed);

			parentGui.EditorMouse.RightButtonDown += new EventHandler(RightMousePressed);
		}

		/// <summary>
		/// Called to update the state.
		/// </summary>
		/// <param name="sender"> The thing telling us we are leaving the state. </param>
		/// <param name="e"> Extra info about the state change. </param>
		protected override void ProcessStateChanged(object sender, GUIStateChangeArgs e)
		{
			// Reacts only to change requests from other senders that name this type. The extra
			// info carries the template index and the starting rotation.
			if (sender != this && e.m_typeToChangeTo == this.GetType().ToString())
			{
				m_hasFocus = true;
				m_templateIndex = e.m_extraInfo;
				m_previousRotation = (MapSegment.Rotation)e.m_extraInfo2;
			}
		}

		/// <summary>
		/// Called when the alt key is pressed.
		/// </summary>
		/// <param name="sender">The thing telling us the key was pressed.</param>
		/// <param name="e">Extra info about the event.</param>
		protected override void LeftAltPressed(object sender, EventArgs e)
		{
			base.LeftAltPressed(sender, e);

			// Relies on Update having already created the corkscrew on the current layer, so the
			// index is valid.
			if (HasFocus)
			{
				((Corkscrew)m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentCorkScrewIndex]).UpdateActiveTrackSegment();
			}
		}

		/// <summary>
		/// Called when the right mouse button is pressed.
		/// </summary>
		/// <param name="sender"> The thing that telling us the button was pressed. </param>
		/// <param name="e"> Extra info about the event. </param>
		protected override void RightMousePressed(object sender, EventArgs e)
		{
			base.RightMousePressed(sender, e);

			if (HasFocus)
			{
				// Rotates once per press rather than every frame the button is held.
				if (m_editorMouse.PreviousState.RightButton != ButtonState.Pressed)
				{
					((Corkscrew)m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentCorkScrewIndex]).Rotate(m_parentGUI.Map.Scale);
				}
			}
		}

		/// <summary>
		/// Called when the left mouse button is pressed.
		/// </summary>
		/// <param name="sender">The thing telling us the button was pressed.</param>
		/// <param name="e">Extra info about the event.</param>
		protected override void LeftMousePressed(object sender, EventArgs e)
		{
			base.LeftMousePressed(sender, e);

			if (HasFocus)
			{
				Vector2 location = Vector2.Zero;

				switch (m_currentSubState)
				{
					case CorkscrewSubStates.PlaceCorkscrew:

						location = m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentCorkScrewIndex].Location;
						// Converts screen units back to map units and snaps down to the grid. For
						// example, X 250 at scale 2 becomes 125, which snaps to 96 with a grid of
						// 32, giving cell 3.
						location.X = location.X / m_parentGUI.Map.Scale - (location.X / m_parentGUI.Map.Scale) % m_parentGUI.Map.GridSize;
						location.Y = location.Y / m_parentGUI.Map.Scale - (location.Y / m_parentGUI.Map.Scale) % m_parentGUI.Map.GridSize;

						// If the cells are occupied, nothing happens and the corkscrew stays on
						// the cursor.
						if (CanPlaceSegment((int) location.X / m_parentGUI.Map.GridSize, 
											(int) location.Y / m_parentGUI.Map.GridSize,
											m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentCorkScrewIndex].Width,
											m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentCorkScrewIndex].Height))
						{
							((Corkscrew)m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][
								m_currentCorkScrewIndex]).Location = location;
							PlaceSpecialSegment((int)location.X / m_parentGUI.Map.GridSize,
												(int)location.Y / m_parentGUI.Map.GridSize,
												m_currentCorkScrewIndex);

							// The Location setter built the polygon unscaled, so the zone is
							// rebuilt at map scale afterwards.
							m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentCorkScrewIndex].UpdateZone(m_parentGUI.Map.Scale);

							m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentCorkScrewIndex].IsDragged = false;

							// join it to the tracks and corkscrews that meet it, as the level loader does
							m_parentGUI.Map.PlaceCorkscrewSegment(m_currentCorkScrewIndex, m_parentGUI.CurrentLayer);

							// Resetting to -1 makes the next entry into this state create a fresh
							// corkscrew instead of reusing the placed one.
							m_currentCorkScrewIndex = -1;
							m_previousSubState = m_currentSubState;
							m_currentSubState = CorkscrewSubStates.GetCorkscrewOnCursor;
							HasFocus = false;

							GUIStateEventManager.FireStateChangedEvent(this, typeof(MapEditorState).ToString());
						}
						break;
				}
			}
		}

		/// <summary>
		/// Called when the delete key is pressed.
		/// </summary>
		/// <param name="sender"> The thing telling us the key was pressed. </param>
		/// <param name="e"> Extra info about the event. </param>
		protected override void DeletePressed(object sender, EventArgs e)
		{
			base.DeletePressed(sender, e);

			if (HasFocus && m_editorInput.EditMode == EditorInput.EditingMode.Regular)
			{
				// Removes the corkscrew being dragged, if one exists. In either case the state
				// gives up focus and returns to the map editor.
				if (m_currentCorkScrewIndex > -1)
				{
					Vector2 location = m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentCorkScrewIndex].Location;
					location.X = location.X - location.X % m_parentGUI.Map.GridSize;
					location.Y = location.Y - location.Y % m_parentGUI.Map.GridSize;

					RemoveSpecialSegment((int)location.X / m_parentGUI.Map.GridSize,
										(int)location.Y / m_parentGUI.Map.GridSize,
										m_currentCorkScrewIndex);
				}

				m_currentCorkScrewIndex = -1;
				m_previousSubState = m_currentSubState;
				m_currentSubState = CorkscrewSubStates.GetCorkscrewOnCursor;
				HasFocus = false;

				GUIStateEventManager.FireStateChangedEvent(this, typeof(MapEditorState).ToString());
			}
		}

		/// <summary>
		/// Callled to update the state.
		/// </summary>
		/// <param name="gameTime"> The game's current time. </param>
		public override void Update(GameTime gameTime)
		{
			if (HasFocus)
			{
				Vector2 location = Vector2.Zero;

				switch (m_currentSubState)
				{
					case CorkscrewSubStates.GetCorkscrewOnCursor:
						{
							if (m_currentCorkScrewIndex == -1)
							{
								// location is still zero here; it is overwritten just below.
								m_currentCorkScrewIndex = m_parentGUI.Map.AddCorkscrewSegment(m_parentGUI.CurrentLayer, location, m_previousRotation, (Int16)m_templateIndex);
							}

							m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentCorkScrewIndex].IsDragged = true;

							// Centres the corkscrew on the cursor and adds the scroll. For
							// example, width 128 at scale 0.5 puts the left edge 32 pixels left of
							// the mouse.
							location.X = m_editorMouse.CurrentX - (m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentCorkScrewIndex].Width * m_parentGUI.Map.Scale / 2) + m_parentState.Scroll.X;
							location.Y = m_editorMouse.CurrentY - (m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentCorkScrewIndex].Height * m_parentGUI.Map.Scale / 2) + m_parentState.Scroll.Y;

							m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentCorkScrewIndex].Location = location;

							m_previousSubState = m_currentSubState;
							m_currentSubState = CorkscrewSubStates.PlaceCorkscrew;
						}
						break;

					case CorkscrewSubStates.PlaceCorkscrew:
						location = m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentCorkScrewIndex].Location;
						// Moves by the mouse delta, so the offset grabbed in the first step is
						// kept.
						location.X = location.X + (m_editorMouse.CurrentX - m_editorMouse.PreviousX);
						location.Y = location.Y + (m_editorMouse.CurrentY - m_editorMouse.PreviousY);
						m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentCorkScrewIndex].Location = location;
						break;
				}

				// Refreshes the polygon every frame while dragging.
				m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentCorkScrewIndex].Update(gameTime, m_parentGUI.Map.Scale);
				
			}
		}

		/// <summary>
		/// Called when the main parent state needs to draw its contents.
		/// </summary>
		public override void Draw()
		{
			base.Draw();

			if (HasFocus && isSubState)
			{
				m_parentState.Draw();
			}
		}
	}
}
