/*
 * Handles placing a warp zone with three left clicks: the upper-left corner, the lower-right
 * corner, then the point to warp to. The first click creates the zone and adds it to the map on
 * the current layer. The returned index is kept so later clicks and Delete can reach the zone, and
 * the sub-state records which click comes next. Context messages are replaced at each step.
 * Finishing or pressing Delete resets the sub-state and index, drops focus, clears messages and
 * switches back to the map editor state. Delete also removes a partly placed zone.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using RacerCustomPipelineRuntime;
using RacerLevelEditor;

namespace RacerLevelEditor
{
	#region GUIState Classes...

	class WarpZonePlacementState : GUIState
	{
		private enum WarpZoneSubStates
		{
			PlaceUpperLeft,
			PlaceLowerRight,
			PlaceWarpToLoc
		}

		private WarpZone m_currentWarpZone;
		/// <summary>
		/// -1 while no zone is being built; DeletePressed uses it to decide whether there is a zone
		/// to remove.
		/// </summary>
		private int m_currentWarpZoneIndex;
		private WarpZoneSubStates m_currentSubState;
		private Vector2 m_contextMessageStartLoc;

		public WarpZonePlacementState(EditorGUI parentGui, Boolean isSubState, GUIState parentState)
			: base(parentGui, isSubState, parentState)
		{
			m_currentSubState = WarpZoneSubStates.PlaceUpperLeft;
            m_currentWarpZoneIndex = -1;

			m_contextMessageStartLoc = new Vector2(parentGui.ContextWindowPosition.X, parentGui.ContextWindowPosition.Y);

			//register with input managers
			parentGui.EditorMouse.LeftButtonDown += new System.EventHandler(LeftMousePressed);
			// These handlers stay attached to the shared input managers, so each handler checks
			// HasFocus before acting.
			parentGui.EditorInput.DeleteDown += new System.EventHandler(DeletePressed);
		}

		/// <summary>
		/// Ignores events this state fired itself. When another state asks for this class by full
		/// type name, it shows the first prompt and takes focus. The sub-state is not reset here;
		/// the finishing click and DeletePressed reset it on the way out.
		/// </summary>
		protected override void ProcessStateChanged(object sender, GUIStateChangeArgs e)
		{
			//if the message is sent from this state do nothing
			//if the message is not sent from this state and the type to change to matches this state
			//set this state to its default starting values
			if (sender != this && e.m_typeToChangeTo == GetType().ToString())
			{
				//display context sesitive information to the user on this state
                m_parentGUI.AddMessage("LEFT CLICK to place", "warpMsg", -1, m_contextMessageStartLoc);
                m_parentGUI.AddMessage("upper left point.", "warpMsg", -1, new Vector2(m_contextMessageStartLoc.X, 
					m_contextMessageStartLoc.Y + 20));
                m_parentGUI.AddMessage("DEL to cancel.", "warpMsg", -1, new Vector2(m_contextMessageStartLoc.X, m_contextMessageStartLoc.Y + 40));

				//give this state focus
				m_hasFocus = true;
			}
		}

		public override void Update(GameTime gameTime)
		{
			
		}

		public override void Draw()
		{
			// Draws only the parent state, and only while this sub-state has focus.
			if (HasFocus && isSubState)		//draw the parent state as the top state is a sub state and the parent state has focus
			{
				m_parentState.Draw();
			}
		}

		protected override void LeftMousePressed(object sender, EventArgs e)
		{
			base.LeftMousePressed(sender, e);
			if (HasFocus)
			{
				Vector2 mouseLoc = Vector2.Zero;

				switch (m_currentSubState)
				{
					case WarpZoneSubStates.PlaceUpperLeft:
						m_currentWarpZone = new WarpZone(m_parentGUI.CurrentLayer);
						// Screen position plus the parent's scroll gives the position on the
						// scaled map.
						mouseLoc = new Vector2(m_editorMouse.CurrentX + m_parentState.Scroll.X, m_editorMouse.CurrentY + m_parentState.Scroll.Y);

						//convert mouse data correctly
						mouseLoc.X = (mouseLoc.X / m_parentGUI.Map.Scale) - ((mouseLoc.X / m_parentGUI.Map.Scale) % m_parentGUI.Map.GridSize);
						// Dividing by Scale converts to map units, and subtracting the remainder
						// snaps down to the grid. Example: screen 250 plus scroll 50 is 300; at
						// scale 2 that is 150; with grid 32 it snaps to 150 - 22 = 128.
						mouseLoc.Y = (mouseLoc.Y / m_parentGUI.Map.Scale) - ((mouseLoc.Y / m_parentGUI.Map.Scale) % m_parentGUI.Map.GridSize);

						m_currentWarpZone.UpperLeftCorner = mouseLoc;
						// The zone is in the map from this point on, so a cancel after this click
						// has to remove it.
						m_currentWarpZoneIndex = m_parentGUI.Map.AddSpecialSegment(m_parentGUI.CurrentLayer, m_currentWarpZone);

						m_currentSubState = WarpZoneSubStates.PlaceLowerRight;

						m_parentGUI.RemoveAllMessages();
						m_parentGUI.AddMessage("LEFT CLICK to place", "warpMsg", -1, m_contextMessageStartLoc);
						m_parentGUI.AddMessage("lower right point.", "warpMsg", -1, new Vector2(m_contextMessageStartLoc.X, 
							m_contextMessageStartLoc.Y + 20));
						m_parentGUI.AddMessage("DEL to cancel.", "warpMsg", -1, new Vector2(m_contextMessageStartLoc.X, m_contextMessageStartLoc.Y + 40));
						break;
					case WarpZoneSubStates.PlaceLowerRight:
						// Same snapping as for the first corner. The zone is reached through the
						// stored index on the current layer, and UpdateZone runs after the corner
						// is set so the zone matches the new size at the map scale.
						mouseLoc = new Vector2(m_editorMouse.CurrentX + m_parentState.Scroll.X, m_editorMouse.CurrentY + m_parentState.Scroll.Y);

						//convert mouse data correctly
						mouseLoc.X = (mouseLoc.X / m_parentGUI.Map.Scale) - ((mouseLoc.X / m_parentGUI.Map.Scale) % m_parentGUI.Map.GridSize);
						mouseLoc.Y = (mouseLoc.Y / m_parentGUI.Map.Scale) - ((mouseLoc.Y / m_parentGUI.Map.Scale) % m_parentGUI.Map.GridSize);

						((WarpZone)m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentWarpZoneIndex]).LowerRightCorner = mouseLoc;
						((WarpZone)m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentWarpZoneIndex]).UpdateZone(m_parentGUI.Map.Scale);

						m_currentSubState = WarpZoneSubStates.PlaceWarpToLoc;

						m_parentGUI.RemoveAllMessages();
						m_parentGUI.AddMessage("LEFT CLICK to place", "warpMsg", -1, m_contextMessageStartLoc);
						m_parentGUI.AddMessage("warp to point.", "warpMsg", -1, new Vector2(m_contextMessageStartLoc.X, 
							m_contextMessageStartLoc.Y + 20));
						m_parentGUI.AddMessage("DEL to cancel.", "warpMsg", -1, new Vector2(m_contextMessageStartLoc.X, 
							m_contextMessageStartLoc.Y + 40));
						break;
					case WarpZoneSubStates.PlaceWarpToLoc:
						// The warp-to point is only converted to map units, not snapped, so it can
						// fall between grid lines.
						mouseLoc = new Vector2(m_editorMouse.CurrentX + m_parentState.Scroll.X, m_editorMouse.CurrentY + m_parentState.Scroll.Y);

						//convert mouse data correctly
						mouseLoc /= m_parentGUI.Map.Scale;

						((WarpZone)m_parentGUI.Map.SpecialSegments[m_parentGUI.CurrentLayer][m_currentWarpZoneIndex]).WarpToLocation = mouseLoc;

						// Reset before handing control back, so the next entry into this state
						// starts at the first corner.
						m_currentSubState = WarpZoneSubStates.PlaceUpperLeft;

						m_currentWarpZoneIndex = -1;

						HasFocus = false;

						//remove all messages
						m_parentGUI.RemoveAllMessages();

						//change state
						GUIStateEventManager.FireStateChangedEvent(this, "RacerLevelEditor.MapEditorState");
						break;
				}
			}
		}

		protected override void DeletePressed(object sender, EventArgs e)
		{
			base.DeletePressed(sender, e);
			if (HasFocus)
			{
				// A zone exists in the map only after the first click; before that the index is -1
				// and nothing is removed.
				if (m_currentWarpZoneIndex > -1)
                {
                    //remove the last warp zone
                    m_parentGUI.Map.RemoveSpecialSegment(m_parentGUI.CurrentLayer, m_currentWarpZoneIndex);
				}

				m_currentSubState = WarpZoneSubStates.PlaceUpperLeft;

				m_currentWarpZoneIndex = -1;

				HasFocus = false;

				//remove all messages
				m_parentGUI.RemoveAllMessages();

				//change state
				GUIStateEventManager.FireStateChangedEvent(this, "RacerLevelEditor.MapEditorState");
			}
		}

	}

	#endregion
}
