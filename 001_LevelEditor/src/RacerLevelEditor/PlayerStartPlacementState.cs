using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace RacerLevelEditor
{
	/// <summary>
	/// The state for placing a player start within the map.
	/// </summary>
	public class PlayerStartPlacementState : GUIState
	{
		/// <summary>
		/// Order of steps: SetLocation, then SetTrack, then SetRotation or SetFacing. DEL moves
		/// SetRotation to SetFacing, and DEL in SetFacing commits and returns to MapEditorState.
		/// </summary>
		private enum PlayerStartPlacementSubState
		{
			SetLocation,
			SetTrack,
			SetRotation,
			SetFacing,
		}

		PlayerStartPlacementSubState m_currentSubState;
		Map.PlayerStart m_currentPlayerStart;
		Vector2 m_contextMessageStartLoc;

		/// <summary>
		/// Constructor for the class.
		/// </summary>
		/// <param name="parentGui"> The EditorGUI that owns this state. </param>
		/// <param name="isSubState"> Whether or not this state is a sub state. </param>
		/// <param name="parentState"> The state that owns this state. </param>
		public PlayerStartPlacementState(EditorGUI parentGui, bool isSubState, GUIState parentState)
			: base(parentGui, isSubState, parentState) 
		{
			// this class knows nothing specific until it's state changed event fires

			m_currentPlayerStart = new Map.PlayerStart();
			m_currentSubState = PlayerStartPlacementSubState.SetLocation;

			// These handlers stay subscribed for the life of the state, so each one checks
			// HasFocus before acting.
			parentGui.EditorMouse.LeftButtonDown += new EventHandler(LeftMousePressed);
			parentGui.EditorInput.DeleteDown += new EventHandler(DeletePressed);

			m_contextMessageStartLoc = new Vector2(parentGui.ContextWindowPosition.X, parentGui.ContextWindowPosition.Y);
		}

		/// <summary>
		/// Called to update the state.
		/// </summary>
		/// <param name="sender"> The thing telling us we are leaving the state. </param>
		/// <param name="e"> Extra info about the state change. </param>
		protected override void ProcessStateChanged(object sender, GUIStateChangeArgs e)
		{
			// Ignores changes this state raised itself. It reacts only when the target type name
			// matches this class.
			if (sender != this && e.m_typeToChangeTo == this.GetType().ToString())
			{
				m_parentGUI.AddMessage("LEFT CLICK to place", "playerStartMsg", -1, m_contextMessageStartLoc, false);
				m_hasFocus = true;
			}
		}

		/// <summary>
		/// Called when the left mouse button is pressed.
		/// </summary>
		/// <param name="sender">The thing telling us the button was pressed.</param>
		/// <param name="e">Extra information about the event.</param>
		protected override void LeftMousePressed(object sender, EventArgs e)
		{
			if (HasFocus)
			{
				// set the player start's location and layer
				if (m_currentSubState == PlayerStartPlacementSubState.SetLocation)
				{
					// Every click in this step starts over with a fresh start and puts it on the
					// map straight away.
					m_currentPlayerStart = new Map.PlayerStart(null, null);
					m_parentGUI.Map.PlayerStartInformation = m_currentPlayerStart;

					// get the segment we are pointing at
					int gridX = (int)((m_editorMouse.CurrentX + m_parentState.Scroll.X) / m_parentGUI.Map.ScaledGridSize);
					int gridY = (int)((m_editorMouse.CurrentY + m_parentState.Scroll.Y) / m_parentGUI.Map.ScaledGridSize);

					// make sure we are on the grid
					if (m_parentGUI.Map.Grid.OnGrid(gridX, gridY))
					{
						// Converts to map units: mouse / scale plus the truncated scroll / scale.
						// With scale 2, mouse 100 and scroll 51 this gives 50 + 25 = 75.
						SetPlayerStart(new Vector2(m_editorMouse.CurrentX / m_parentGUI.Map.Scale + (int)(m_parentState.Scroll.X / m_parentGUI.Map.Scale),
										m_editorMouse.CurrentY / m_parentGUI.Map.Scale + (int)(m_parentState.Scroll.Y / m_parentGUI.Map.Scale)), m_parentGUI.CurrentLayer);

						// The step only advances when the click is on the grid. The prompt
						// messages are replaced either way.
						m_currentSubState = PlayerStartPlacementSubState.SetTrack;
					}

					m_parentGUI.RemoveMessage("LEFT CLICK to place");
					m_parentGUI.AddMessage("LEFT CLICK segment", "playerStartMsg", -1, m_contextMessageStartLoc, false);
					m_parentGUI.AddMessage("to attach to track.", "playerStartMsg", -1, new Vector2(m_contextMessageStartLoc.X, m_contextMessageStartLoc.Y + 20), false);
				}

				// set the player start's track index
				if (m_currentSubState == PlayerStartPlacementSubState.SetTrack)
				{
					// This block is not an else-if. A successful location click also runs it, so
					// the start is placed and attached to the segment under the cursor with one
					// click.
					int gridX = (int)((m_editorMouse.CurrentX + m_parentState.Scroll.X) / m_parentGUI.Map.ScaledGridSize);
					int gridY = (int)((m_editorMouse.CurrentY + m_parentState.Scroll.Y) / m_parentGUI.Map.ScaledGridSize);

					// make sure we are on the grid
					if (m_parentGUI.Map.Grid.OnGrid(gridX, gridY))
					{
						int trackSegmentIndex = m_parentGUI.Map.Grid.GetSegment(m_editorMouse.CurrentX, m_editorMouse.CurrentY, m_parentState.Scroll, m_parentGUI.Map.Scale);
						// -1 means no segment is under the cursor; the track index is then cleared
						// to -1.
						if (trackSegmentIndex > -1)
						{
							SetPlayerStartTrackIndex(m_parentGUI.Map.MapSegments[m_parentGUI.CurrentLayer, trackSegmentIndex].TrackIndex, true);
						}
						else
						{
							SetPlayerStartTrackIndex(-1, false);
						}
					}

					// check if the track index is valid
					if (m_currentPlayerStart.m_trackIndex > -1)
					{
						// A non-zero normal direction sets the rotation and skips to facing. Zero
						// uses direction 1 and lets the user flip it in SetRotation.
						int normalDirection = 0;
						normalDirection = m_parentGUI.Map.TrackList[m_currentPlayerStart.m_trackIndex].NormalDirection;

						// set the proper variables based on what the track's normal direction is
						if (normalDirection != 0)
						{
							SetPlayerStartRotation(normalDirection);
							m_parentGUI.RemoveAllMessages();
							m_parentGUI.AddMessage("LEFT CLICK to set", "playerStartMsg", -1, m_contextMessageStartLoc, false);
							m_parentGUI.AddMessage("facing.", "playerStartMsg", -1, new Vector2(m_contextMessageStartLoc.X, m_contextMessageStartLoc.Y + 20), false);
							m_parentGUI.AddMessage("DEL to place.", "playerStartMsg", -1, new Vector2(m_contextMessageStartLoc.X, m_contextMessageStartLoc.Y + 40), false);
							m_currentSubState = PlayerStartPlacementSubState.SetFacing;
						}
						else
						{
							SetPlayerStartRotation(1);
							m_parentGUI.RemoveAllMessages();
							m_parentGUI.AddMessage("LEFT CLICK to set", "playerStartMsg", -1, m_contextMessageStartLoc, false);
							m_parentGUI.AddMessage("normal.", "playerStartMsg", -1, new Vector2(m_contextMessageStartLoc.X, m_contextMessageStartLoc.Y + 20), false);
							m_parentGUI.AddMessage("DEL to place.", "playerStartMsg", -1, new Vector2(m_contextMessageStartLoc.X, m_contextMessageStartLoc.Y + 40), false);
							m_currentSubState = PlayerStartPlacementSubState.SetRotation;
						}
					}
				}
				// set the player start's rotation
				else if (m_currentSubState == PlayerStartPlacementSubState.SetRotation)
				{
					ReversePlayerStartRotation();
				}
				else if (m_currentSubState == PlayerStartPlacementSubState.SetFacing)
				{
					ReversePlayerStartFacing();
				}
				// The start is assigned back to the map after every handled click.
				m_parentGUI.Map.PlayerStartInformation = m_currentPlayerStart;
			}
		}

		/// <summary>
		/// Called when the delete key is pressed.
		/// </summary>
		/// <param name="sender"> The thing telling us the key was pressed. </param>
		/// <param name="e"> Extra info about the event. </param>
		protected override void DeletePressed(object sender, EventArgs e)
		{
			if (HasFocus)
			{
				// if in the middle of placing, go back to the beginning
				if (m_currentSubState == PlayerStartPlacementSubState.SetRotation)
				{
					m_parentGUI.RemoveAllMessages();
					m_parentGUI.AddMessage("LEFT CLICK to set", "playerStartMsg", -1, m_contextMessageStartLoc, false);
					m_parentGUI.AddMessage("facing.", "playerStartMsg", -1, new Vector2(m_contextMessageStartLoc.X, m_contextMessageStartLoc.Y + 20), false);
					m_parentGUI.AddMessage("DEL to place.", "playerStartMsg", -1, new Vector2(m_contextMessageStartLoc.X, m_contextMessageStartLoc.Y + 40), false);
					m_currentSubState = PlayerStartPlacementSubState.SetFacing;
					return;
				}
				// DEL in SetFacing commits the start. DEL in SetLocation or SetTrack replaces it
				// with an empty one. Both paths drop focus and return to MapEditorState.
				if (m_currentSubState == PlayerStartPlacementSubState.SetFacing)
				{
					m_parentGUI.Map.PlayerStartInformation = m_currentPlayerStart;
					m_currentSubState = PlayerStartPlacementSubState.SetLocation;
					HasFocus = false;

					m_parentGUI.RemoveAllMessages();

					GUIStateEventManager.FireStateChangedEvent(this, typeof(MapEditorState).ToString());
				}
				else
				{
					m_parentGUI.Map.PlayerStartInformation = new Map.PlayerStart();
					m_currentSubState = PlayerStartPlacementSubState.SetLocation;
					HasFocus = false;

					m_parentGUI.RemoveAllMessages();

					GUIStateEventManager.FireStateChangedEvent(this, typeof(MapEditorState).ToString());
				}
			}
		}


		/// <summary>
		/// Callled to update the state.
		/// </summary>
		/// <param name="gameTime"> The game's current time. </param>
		public override void Update(GameTime gameTime)
		{
			// do nothing
		}

		/// <summary>
		/// Called when the main parent state needs to draw its contents.
		/// </summary>
		public override void Draw()
		{
			// Drawing is delegated to the parent, and only while this is a focused sub state.
			if (HasFocus && isSubState)
			{
				m_parentState.Draw();
			}
		}

		/// <summary>
		/// Sets the player start's information.
		/// </summary>
		/// <param name="location"> The location to attach it to. </param>
		/// <param name="layer"> The layer to put it on. </param>
		private void SetPlayerStart(Vector2 location, int layer)
		{
			m_currentPlayerStart.m_location = location;
			m_currentPlayerStart.m_layer = layer;
			// The rotation points up (0, -1) until a track normal replaces it.
			m_currentPlayerStart.m_rotation = new Vector2(0, -1);
		}

		/// <summary>
		/// Sets the player start's information.
		/// </summary>
		/// <param name="trackIndex"> The track to attach it to. </param>
		/// <param name="snapToTrack"> Whether or not to snap to the track. </param>
		private void SetPlayerStartTrackIndex(int trackIndex, bool snapToTrack)
		{
			m_currentPlayerStart.m_trackIndex = trackIndex;
			if (trackIndex > -1)
			{
				if (snapToTrack)
				{
					// The bracketing points must be picked from the unsnapped location before
					// snapping, because the snap uses those indices.
					SetPlayerStartPoints(m_currentPlayerStart.m_location.Value, trackIndex);
					m_currentPlayerStart.m_location = SnapLocationToTrack(m_currentPlayerStart.m_location.Value, trackIndex);
				}
			}
		}

		/// <summary>
		/// Snaps a location to the closest point on its two closest track points.
		/// </summary>
		/// <param name="location"> The location we want to snap. </param>
		/// <param name="trackIndex"> The track list index of the track we want to snap to. </param>
		/// <returns> The snapped location. </returns>
		private Vector2 SnapLocationToTrack(Vector2 location, int trackIndex)
		{
			Vector2 snapPoint = Vector2.Zero;

			snapPoint = ClosestPointOnLine(
							m_parentGUI.Map.TrackList[trackIndex].Points[m_currentPlayerStart.m_nextPointIndex], 
							m_parentGUI.Map.TrackList[trackIndex].Points[m_currentPlayerStart.m_previousPointIndex], 
						location);
			return snapPoint;
		}

		/// <summary>
		/// Since the point can exist anywhere inbetween the set of points, we need to find 2 points
		/// that this point is in between so we can make proper calculations with it.
		/// </summary>
		/// <param name="location"> The location of the point, relative to some point. </param>
		/// <param name="trackIndex"> The index of the segment we are looking at. </param>
		private void SetPlayerStartPoints(Vector2 location, int trackIndex)
		{
			Track track = m_parentGUI.Map.TrackList[trackIndex];

			int nextPointIndex = 0;
			int previousPointIndex = 0;

			// find the distance from the point to the current point in the list
			float distance = 9999999f;
			for (int i = 0; i < m_parentGUI.Map.TrackList[trackIndex].Points.Count; i++)
			{
				Vector2 currentPoint = m_parentGUI.Map.TrackList[trackIndex].Points[i];
				// Plain Euclidean distance. On ties the earlier index is kept because the
				// comparison is strict.
				float currentDistance = ((float)Math.Sqrt((currentPoint.X - location.X) * (currentPoint.X - location.X) + (currentPoint.Y - location.Y) * (currentPoint.Y - location.Y)));

				// get the distance and index of the closest point
				if (currentDistance < distance)
				{
					nextPointIndex = i;
					distance = currentDistance;
				}
			}

			// set the previous index to the appropriate neighbor
			if (nextPointIndex == 0)
			{
				previousPointIndex = 1;
			}
			else if (nextPointIndex == m_parentGUI.Map.TrackList[trackIndex].Points.Count - 1)
			{
				previousPointIndex = nextPointIndex - 1;
			}
			else
			{
				Vector2 previousPoint = m_parentGUI.Map.TrackList[trackIndex].Points[nextPointIndex - 1];
				Vector2 pointAfter = m_parentGUI.Map.TrackList[trackIndex].Points[nextPointIndex + 1];
				float previousPointDistance = ((float)Math.Sqrt((previousPoint.X - location.X) * (previousPoint.X - location.X) + (previousPoint.Y - location.Y) * (previousPoint.Y - location.Y)));
				float pointAfterDistance = ((float)Math.Sqrt((pointAfter.X - location.X) * (pointAfter.X - location.X) + (pointAfter.Y - location.Y) * (pointAfter.Y - location.Y)));

				if (previousPointDistance < pointAfterDistance)
				{
					previousPointIndex = nextPointIndex - 1;
				}
				else
				{
					previousPointIndex = nextPointIndex + 1;
				}
			}

			m_currentPlayerStart.m_nextPointIndex = nextPointIndex;
			m_currentPlayerStart.m_previousPointIndex = previousPointIndex;
		}

		/// <summary>
		/// Snaps to the closest point in the track list.
		/// </summary>
		/// <param name="linePoint1"> One of the points we want to snap to. </param>
		/// <param name="linePoint2"> One of the points we want to snap to. </param>
		/// <param name="point"> The point to snap. </param>
		/// <returns> The closest point on the line. </returns>
		private Vector2 ClosestPointOnLine(Vector2 linePoint1, Vector2 linePoint2, Vector2 point)
		{
			// Projects the point onto the segment and clamps the result to its ends. With ends
			// (0,0) and (10,0): (4,3) gives (4,0), (-2,5) gives (0,0), and (15,1) gives (10,0).
			Vector2 distance = point - linePoint1;
			Vector2 normalizedLineVector = linePoint2 - linePoint1;
			normalizedLineVector.Normalize();
			float lengthLine = (linePoint2 - linePoint1).Length();
			float distanceProjection = Vector2.Dot(normalizedLineVector, distance);

			if (distanceProjection < 0)
			{
				return linePoint1;
			}
			if (distanceProjection > lengthLine)
			{
				return linePoint2;
			}

			normalizedLineVector *= distanceProjection;
			return linePoint1 + normalizedLineVector;
		}

		/// <summary>
		/// Sets the player start's rotation based off of it's normal direction.
		/// </summary>
		/// <param name="normalDirection"> The direction to place it facing on its track. </param>
		private void SetPlayerStartRotation(int normalDirection)
		{
			if (m_currentPlayerStart.m_trackIndex != -1)
			{
				Track.TrackInfo trackInfo = m_parentGUI.Map.TrackList[m_currentPlayerStart.m_trackIndex].FindTrackInfoBetween(
					m_parentGUI.Map.TrackList[m_currentPlayerStart.m_trackIndex].Points[m_currentPlayerStart.m_nextPointIndex],
					m_parentGUI.Map.TrackList[m_currentPlayerStart.m_trackIndex].Points[m_currentPlayerStart.m_previousPointIndex]);
				// normalDirection scales the normal, so -1 points the start the other way along
				// it.
				Vector2 rotation = trackInfo.Normal * normalDirection;

				m_currentPlayerStart.m_rotation = rotation;
			}
			
		}

		/// <summary>
		/// "Flips" the player start about its y axis (vertically)
		/// </summary>
		private void ReversePlayerStartFacing()
		{
			// Any value other than Left becomes Left.
			if (m_currentPlayerStart.m_startFacing == Map.PlayerStart.Facing.Left)
			{
				m_currentPlayerStart.m_startFacing = Map.PlayerStart.Facing.Right;
			}
			else
			{
				m_currentPlayerStart.m_startFacing = Map.PlayerStart.Facing.Left;
			}
		}

		/// <summary>
		/// Reverses the player start's rotation if it is on a track.
		/// </summary>
		private void ReversePlayerStartRotation()
		{
			// Negating both components turns the start 180 degrees.
			Vector2 rotation = (Vector2)(m_currentPlayerStart.m_rotation * -1);
			m_currentPlayerStart.m_rotation = rotation;
		}
	}
}
