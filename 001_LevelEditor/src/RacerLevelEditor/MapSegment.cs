using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using RacerCustomPipelineRuntime;

namespace RacerLevelEditor
{
	public static class GUIStateEventManager
	{
		public delegate void GUIStateEventHandler(object sender, GUIStateChangeArgs e);

		static event GUIStateEventHandler _stateChanged;

		public static event GUIStateEventHandler StateChanged
		{
			add { _stateChanged += value; }
			remove { _stateChanged -= value; }
		}

		/// <summary>
		/// Fires only when there are subscribers, because raising a null event would throw.
		/// Handlers registered on this static event stay reachable until they are removed.
		/// </summary>
		public static void FireStateChangedEvent(GUIState objectWhoFired, string TypeToSetFocus, int extraInfo = 0)
		{
			//If there is anything to notify, notify everything that's listening
			if (_stateChanged != null)
			{
				GUIStateChangeArgs args = new GUIStateChangeArgs(TypeToSetFocus,extraInfo);

				//notify all the subscribed listeners
				_stateChanged(objectWhoFired, args);
			}
		}

		public static void FireStateChangedEvent(GUIState objectWhoFired, string TypeToSetFocus, int extraInfo,int extraInfo2)
		{
			//If there is anything to notify, notify everything that's listening
			if (_stateChanged != null)
			{
				GUIStateChangeArgs args = new GUIStateChangeArgs(TypeToSetFocus, extraInfo, extraInfo2);

				//notify all the subscribed listeners
				_stateChanged(objectWhoFired, args);
			}

		}
	}


	/// <summary>
	/// A segment placed on the map from a Template. Width and Height hold the current footprint and
	/// are swapped on every quarter turn. Track points are kept in the segment's own space, with
	/// (0,0) at m_location.
	/// </summary>
	public class MapSegment
	{
		#region variables

		public enum Rotation { Rotate0, Rotate90, Rotate180, Rotate270 };
		public Vector2 m_location;
		protected float m_rotation;
		protected int m_width;
		protected int m_height;
		protected TrackSegment[] m_trackSegments;
		protected Template m_template;
		protected bool m_trackFlipped;
		private MapSegment m_leftConnectedSegment;
		private MapSegment m_rightConnectedSegment;
		private SpriteEffects m_currentFlip;
		
		#endregion

		#region Properties

		public Vector2 RotationVector
		{
			get
			{
				switch (CurrentRotation)
				{
					case Rotation.Rotate0:
						return new Vector2(1.0f, 0.0f);
					case Rotation.Rotate90:
						return new Vector2(0.0f, 1.0f);
					case Rotation.Rotate180:
						return new Vector2(-1.0f, 0.0f);
					case Rotation.Rotate270:
						return new Vector2(0.0f, -1.0f);
					default:
						// A sentinel for a value outside the four enum members.
						return new Vector2(-1.0f, -1.0f);
				}
			}
		}
		
		public Vector2 Location
		{
			get { return m_location; }
			set { m_location = value; }
		}
		
		public int ActiveTrackSegmentIndex
		{
			get;
			set;
		}
		public bool IsGlowActive
		{
			get;
			set;
		}
		public Rotation CurrentRotation
		{
			get;
			set;
		}
		
		public int TemplateIndex
		{
			get;
			set;
		}
		
		public int TrackIndex
		{
			get;
			set;
		}
		public bool IsDragged 
		{ 
			get;
			set;
			
		}
		public int Layer
		{
			get;
			set;
		}

		public TrackSegment ActiveTrackSegment
		{
			// This needs m_trackSegments allocated and filled at this index. The protected
			// constructor allocates none, and the rotationValue constructor leaves entries null.
			get { return m_trackSegments[ActiveTrackSegmentIndex]; }
		}

		public bool TrackFlipped
		{
			get { return m_trackFlipped; } 
		}
		public SpriteEffects CurrentFlip
		{
			get { return m_currentFlip; } 
		}

		public TrackSegment[] TrackSegments
		{
			get { return m_trackSegments; } 
		}


		public float RotationValue
		{
			get { return m_rotation; }
			set { m_rotation = value; }
		}

		public int Width
		{
			get { return m_width; }
		}

		public int Height
		{
			get { return m_height; }
		}

		public MapSegment LeftConnectedSegment
		{
			get { return m_leftConnectedSegment; }
			set { m_leftConnectedSegment = value; }
		}

		public MapSegment RightConnectedSegment
		{
			get { return m_rightConnectedSegment; }
			set { m_rightConnectedSegment = value; }
		}

		public Template Template
		{
			get { return m_template; }
		}
		/// <summary>
		/// Gets the left-most point located on the left-most track.
		/// </summary>
		/// <returns>Returns a Vector2 that is equal to the left-most point of the left-most track.</returns>
		public Vector2 LeftMostTrackPoint
		{
			get
			{
				// FindLeftMost's (-1,-1) result is passed through unchanged. A point is moved into
				// map space only when neither component is -1.
				Vector2 leftMost = m_trackSegments[ActiveTrackSegmentIndex].FindLeftMost();
				Vector2 point = new Vector2(-1.0f,-1.0f);

				if (leftMost.X != -1.0f && leftMost.Y != -1.0f)
				{
					point = new Vector2((leftMost.X + m_location.X), (leftMost.Y + m_location.Y));
				}
				return point;
			}
		}
		/// <summary>
		/// gets the right most point located on the right-most track.
		/// </summary>
		/// <returns>Returns a Vector2 that is equal to the right-most point on the right-most track.</returns>
		public Vector2 RightMostTrackPoint
		{
			get
			{
				Vector2 rightMost = m_trackSegments[ActiveTrackSegmentIndex].FindRightMost();
				Vector2 point = new Vector2(-1.0f, -1.0f);

				if (rightMost.X != -1.0f && rightMost.Y != -1.0f)
				{
					point = new Vector2((rightMost.X + m_location.X), (rightMost.Y + m_location.Y));
				}
				return point;
			}
		}
		public bool IsRendered
		{
			get;
			set;
		}
		#endregion

		#region Methods

		/// <summary>
		/// PROTECTED METHOD: Creates an empty segment with default values for use by derived classes.
		/// </summary>
		protected MapSegment():base()
		{
			ActiveTrackSegmentIndex = 0;
			IsDragged = false;
			m_location = Vector2.Zero;
			m_rotation = 0;
			m_width = 0;
			m_height = 0;
			Layer = 0;
			IsRendered = true;
		}
		/// <summary>
		/// PUBLIC METHOD: Creates a segment from a template with the given rotation value,
		/// without loading the template's track points.
		/// </summary>
		/// <param name="temp"></param>
		/// <param name="rotationValue"></param>
		public MapSegment(Template temp, float rotationValue)
		{
			ActiveTrackSegmentIndex = 0;
			m_template = temp;
			TrackIndex = -1;
			IsDragged = false;
			m_rotation = 0;
			m_width = temp.Width; 
			m_height = temp.Height;
			IsGlowActive = false;
			m_trackSegments = new TrackSegment[RacerLevelEditor.Template.MaximumTrackSegments];
			// This overwrites the m_rotation = 0 above with the given angle.
			this.RotationValue = rotationValue;
			IsRendered = true;
			CurrentRotation = Rotation.Rotate0;
		}
		/// <summary>
		/// PUBLIC METHOD: This is the important method that loads the pointer to the reference of
		/// a specific template. By passing in a template when we add a segment to a level, we're able to read
		/// its dimensions and other key things/assets that we need.
		/// </summary>
		/// <param name="temp"></param>
		/// <param name="startRotation"></param>
		/// <param name="startFlip"></param>
		public MapSegment(Template temp, Rotation startRotation, SpriteEffects startFlip, bool trackFlipped)
		{
			ActiveTrackSegmentIndex = 0;
			m_template = temp;
			TrackIndex =-1;
			IsDragged = false;
			m_rotation = 0;
			m_width = temp.Width; 
			m_height = temp.Height;
			m_trackSegments = new TrackSegment[RacerLevelEditor.Template.MaximumTrackSegments];
			for (int j = 0; j < RacerLevelEditor.Template.MaximumTrackSegments; j++)
			{
				m_trackSegments[j] = new TrackSegment();

				// FindLeftMost/FindRightMost are checked against the points added so far, so the
				// result depends on the template's point order.
				foreach (Vector2 vec in temp.TrackSegments[j].Points)
				{
					if (vec == m_trackSegments[j].FindLeftMost())
					{
						m_trackSegments[j].AddPoint(vec, 32, m_trackSegments[j].LeftMostSnapStyle, true,true);
					}
					else if(vec == m_trackSegments[j].FindRightMost())
					{
						m_trackSegments[j].AddPoint(vec, 32, m_trackSegments[j].RightMostSnapStyle, true, true);
					}
					else
					{
						m_trackSegments[j].AddPoint(vec, 32, Template.SnapStyle.None, true, true);
					}
				}
			}
			CurrentRotation = startRotation;
			m_currentFlip = startFlip;
			m_trackFlipped = trackFlipped;
			// Rotation is applied before the flip because FlipTrack chooses the flip axis from
			// CurrentRotation. A scale of 1 is used for the location shift.
			Rotate(startRotation, 1.0f);
			if (trackFlipped)
			{
				FlipTrack(startFlip);
			}
			IsGlowActive = false;
			IsRendered = true;
		}

		public void UpdateActiveTrackSegment()
		{
			// Wraps to 0 after the last index, so ActiveTrackSegment stays inside the array.
			ActiveTrackSegmentIndex++;
			if (ActiveTrackSegmentIndex >= Template.MaximumTrackSegments)
				ActiveTrackSegmentIndex = 0;
		}

		/// <summary>
		/// PUBLIC METHOD: This is the parent segment update method that updates key variables when changes
		/// to the track occur.
		/// </summary>
		/// <param name="gridSize"></param>
		/// <param name="snapStyle"></param>
		public void UpdateTrack(int gridSize, Template.SnapStyle snapStyle)
		{
			// gridSize and snapStyle are not read here; points are always added with 32.
			m_trackSegments = new TrackSegment[Template.MaximumTrackSegments];
			for (int j = 0; j < Template.MaximumTrackSegments; j++)
			{
				m_trackSegments[j] = new TrackSegment();

				foreach (Vector2 vec in m_template.TrackSegments[j].Points)
				{
					if (vec == m_trackSegments[j].FindLeftMost())
					{
						m_trackSegments[j].AddPoint(vec, 32, m_trackSegments[j].LeftMostSnapStyle, true,true);
					}
					else if (vec == m_trackSegments[j].FindRightMost())
					{
						m_trackSegments[j].AddPoint(vec, 32, m_trackSegments[j].RightMostSnapStyle, true, true);
					}
					else
					{
						m_trackSegments[j].AddPoint(vec, 32, Template.SnapStyle.None, true, true);
					}
				}
			}
			// After rebuilding from unrotated template points, the current rotation is reapplied.
			// For 90 and 270, Width and Height are already swapped, so alreadyRotated=true makes
			// the pivot the template's own centre, while rOrigin is the centre of the current
			// footprint.
			switch (CurrentRotation)
			{
				case Rotation.Rotate0:
					CurrentRotation = Rotation.Rotate0;
					m_rotation = 0.0f;
					break;
				case Rotation.Rotate90:
					CurrentRotation = Rotation.Rotate90;
					m_rotation = (float)(Math.PI / 2);
					Vector2 rOrigin = new Vector2(Width / 2, Height / 2);

					RotateTrackSegment(m_rotation, rOrigin,true);
					break;
				case Rotation.Rotate180:
					CurrentRotation = Rotation.Rotate180;
					m_rotation = (float)(Math.PI);
					rOrigin = new Vector2(Width / 2, Height / 2);

					RotateTrackSegment(m_rotation, rOrigin,false);
					break;
				case Rotation.Rotate270:
					CurrentRotation = Rotation.Rotate270;
					m_rotation = (float)(Math.PI + ((float)Math.PI / 2));
					rOrigin = new Vector2(Width / 2, Height / 2);

					RotateTrackSegment(m_rotation, rOrigin,true);
					break;
			}
		}
		/// <summary>
		/// PUBLIC METHOD: This will flip a segment's flipping property across the Spritebatches flipping properties
		/// by switching between the different ranges. Vertical Flip, Horizontal Flip, No Flip.
		/// </summary>
		public void Flip()
		{
			// Only the sprite flip changes here; the track points are not mirrored. The flag
			// records that the track no longer follows the flip.
			m_trackFlipped = false;

			switch (m_currentFlip)
			{
				case SpriteEffects.None:
					m_currentFlip = SpriteEffects.FlipVertically;
					break;
				case SpriteEffects.FlipHorizontally:
					m_currentFlip = SpriteEffects.None;
					break;
				case SpriteEffects.FlipVertically:
					m_currentFlip = SpriteEffects.FlipHorizontally;
					break;
			}
		}
		/// <summary>
		/// PRIVATE METHOD: This is for loading the default flip format for a segment based
		/// on the flipped track segment from the template.
		/// </summary>
		/// <param name="flip"></param>
		private void FlipTrack(SpriteEffects flip)
		{
			// At 90 or 270 the sprite's local axes lie across the screen axes, so a horizontal
			// sprite flip mirrors the track vertically and the reverse.
			switch (flip)
			{
				case SpriteEffects.FlipHorizontally:

					if (CurrentRotation == Rotation.Rotate0 || CurrentRotation == Rotation.Rotate180)
					{
						FlipTrackHorizontal();
					}
					else
					{
						FlipTrackVertical();
					}
					break;
				case SpriteEffects.FlipVertically:

					if (CurrentRotation == Rotation.Rotate0 || CurrentRotation == Rotation.Rotate180)
					{
						FlipTrackVertical();
					}
					else
					{
						FlipTrackHorizontal();
					}
					break;

				default:
					break;
			}

		}
		/// <summary>
		/// PUBLIC METHOD: This is for flipping a track manually at different angles, and modifying the track flip 
		/// boolean flag for flipping later on.
		/// </summary>
		public void FlipTrack()
		{
			m_trackFlipped = true;

			// The sprite flip cycles None -> FlipVertically -> FlipHorizontally -> None, and the
			// track follows it. Going to FlipHorizontally applies both mirrors, which undoes the
			// vertical one and adds the horizontal one. Going back to None repeats the horizontal
			// mirror to undo it.
			switch (m_currentFlip)
			{
				case SpriteEffects.None:
					m_currentFlip = SpriteEffects.FlipVertically;
					if (CurrentRotation == Rotation.Rotate0 || CurrentRotation == Rotation.Rotate180)
					{
						FlipTrackVertical();
					}
					else
					{
						FlipTrackHorizontal();
					}
					break;
				case SpriteEffects.FlipHorizontally:
					m_currentFlip = SpriteEffects.None;
					if (CurrentRotation == Rotation.Rotate0 || CurrentRotation == Rotation.Rotate180)
					{
						FlipTrackHorizontal();
					}
					else
					{
						FlipTrackVertical();
					}
					break;
				case SpriteEffects.FlipVertically:
					m_currentFlip = SpriteEffects.FlipHorizontally;
					if (CurrentRotation == Rotation.Rotate0 || CurrentRotation == Rotation.Rotate180)
					{
						FlipTrackVertical();
						FlipTrackHorizontal();
					}
					else
					{
						FlipTrackHorizontal();
						FlipTrackVertical();
					}
					break;
			}
		}
		/// <summary>
		/// PRIVATE METHOD: This is for flipping a track segment at a horizontal angle.
		/// </summary>
		private void FlipTrackHorizontal()
		{
			Vector2 boundaries = new Vector2(Width, Height);
			for (int j = 0; j < Template.MaximumTrackSegments; j++)
			{
				// Mirroring in X swaps which end is left and which is right. Reversing first keeps
				// the list running in its original direction.
				m_trackSegments[j].Points.Reverse();
				for (int i = 0; i < m_trackSegments[j].Points.Count; i++)
				{
					// x becomes Width - x. For example, with Width 64, x=10 becomes 54.
					m_trackSegments[j].Points[i] = new Vector2((-1 * (m_trackSegments[j].Points[i].X) + boundaries.X), (m_trackSegments[j].Points[i].Y));

					if (m_trackSegments[j].Points[i] == m_trackSegments[j].FindLeftMost())
					{
						if (m_trackSegments[j].LeftMostSnapStyle == Template.SnapStyle.Grid)
						{
							m_trackSegments[j].Points[i] = m_trackSegments[j].SnapToGrid(m_trackSegments[j].Points[i], 32, false);
						}
						else if (m_trackSegments[j].LeftMostSnapStyle == Template.SnapStyle.Wall)
						{
							m_trackSegments[j].SnapToWall(32, true, false, false);
						}
					}

					else if (m_trackSegments[j].Points[i] == m_trackSegments[j].FindRightMost())
					{
						if (m_trackSegments[j].RightMostSnapStyle == Template.SnapStyle.Grid)
						{
							m_trackSegments[j].Points[i] = m_trackSegments[j].SnapToGrid(m_trackSegments[j].Points[i], 32, false);
						}
						else if (m_trackSegments[j].RightMostSnapStyle == Template.SnapStyle.Wall)
						{
							m_trackSegments[j].SnapToWall(32, false, true,false);
						}
					}
				}
			}
		}
		/// <summary>
		/// PRIVATE METHOD: This is for flipping a track segment at a vertical angle.
		/// </summary>
		private void FlipTrackVertical()
		{
			Vector2 boundaries = new Vector2(Width, Height);
			for (int j = 0; j < Template.MaximumTrackSegments; j++)
			{
				for (int i = 0; i < m_trackSegments[j].Points.Count; i++)
				{
					// y becomes Height - y. Left and right ends keep their order, so the list is
					// not reversed.
					m_trackSegments[j].Points[i] = new Vector2(m_trackSegments[j].Points[i].X, -1 * (m_trackSegments[j].Points[i].Y) + boundaries.Y);

					if (m_trackSegments[j].Points[i] == m_trackSegments[j].FindLeftMost())
					{
						if (m_trackSegments[j].LeftMostSnapStyle == Template.SnapStyle.Grid)
						{
							m_trackSegments[j].Points[i] = m_trackSegments[j].SnapToGrid(m_trackSegments[j].Points[i], 32, false);
						}
						else if (m_trackSegments[j].LeftMostSnapStyle == Template.SnapStyle.Wall)
						{
							m_trackSegments[j].SnapToWall(32, true, false,false);
						}
					}

					else if (m_trackSegments[j].Points[i] == m_trackSegments[j].FindRightMost())
					{
						if (m_trackSegments[j].RightMostSnapStyle == Template.SnapStyle.Grid)
						{
							m_trackSegments[j].Points[i] = m_trackSegments[j].SnapToGrid(m_trackSegments[j].Points[i], 32, false);
						}
						else if (m_trackSegments[j].RightMostSnapStyle == Template.SnapStyle.Wall)
						{
							m_trackSegments[j].SnapToWall(32, false, true,false);
						}
					}
				}
			}
		}
		/// <summary>
		/// PUBLIC VIRTUAL METHOD: This is for rotating a tilesheet and udating the internal variables/track segments
		/// based on a certain angle that is passed in. The method is virtual to be overrridden by derived versions of MapSegment
		/// </summary>
		/// <param name="rotation"></param>
		/// <param name="currentScale"></param>
		public virtual void Rotate(Rotation rotation, float currentScale)
		{
            Vector2 origin;

			// This is an absolute rotation that assumes the points are still unrotated, as they
			// are right after loading from the template. Only 90 and 270 move the location and
			// swap dimensions; a half turn keeps the same footprint.
			switch (rotation)
			{
				case Rotation.Rotate0:
					CurrentRotation = Rotation.Rotate0;
					m_rotation = 0.0f;
					break;
				case Rotation.Rotate90:
					CurrentRotation = Rotation.Rotate90;
					m_rotation = (float)(Math.PI / 2);
                    origin = new Vector2(Height / 2, Width / 2);
					//translate vectors to origin, rotate it, then add back to origin
					//use this vector to rotate the track segment by it's rotation
					RotateTrackSegment(m_rotation, origin, false);
					RotateLocation(currentScale);
					ExchangeDimensions();
					break;
				case Rotation.Rotate180:
					CurrentRotation = Rotation.Rotate180;
					m_rotation = (float)(Math.PI);
                    origin = new Vector2(Width / 2, Height / 2);
					//translate vectors to origin, rotate it, then add back to origin
					//use this vector to rotate the track segment by it's rotation;
					RotateTrackSegment(m_rotation, origin, false);
					break;
				case Rotation.Rotate270:
					CurrentRotation = Rotation.Rotate270;
					m_rotation = (float)(Math.PI+((float)Math.PI/2));
                    origin = new Vector2(Height / 2, Width / 2);
					//translate vectors to origin, rotate it, then add back to origin
					//use this vector to rotate the track segment by it's rotation
					RotateTrackSegment(m_rotation, origin, false);
					RotateLocation(currentScale);
					ExchangeDimensions();
					break;
			}

		}
		/// <summary>
		/// PUBLIC VIRTUAL METHOD: Overloaded rotation method that advances the current rotation
        /// by 90 degrees.
		/// </summary>
		/// <param name="currentScale"></param>
		public virtual void Rotate(float currentScale)
		{
			switch (CurrentRotation)
			{
				case Rotation.Rotate0:
					CurrentRotation = Rotation.Rotate90;
					m_rotation = (float)(Math.PI / 2);
					break;
				case Rotation.Rotate90:
					CurrentRotation = Rotation.Rotate180;
					m_rotation = (float)Math.PI;
					break;
				case Rotation.Rotate180:
					CurrentRotation = Rotation.Rotate270;
					m_rotation = (float)(Math.PI + ((float)Math.PI / 2));
					break;
				case Rotation.Rotate270:
					CurrentRotation = Rotation.Rotate0;
					m_rotation = 0;
					// This advances one quarter turn from the current state. The points are
					// already at the previous angle, so the track below is turned by a fixed PI/2
					// rather than by m_rotation. RotateLocation must run before ExchangeDimensions
					// because both it and the origin here read the pre-swap Width and Height.
					break;
			}

			// The rotated origin is the centre of the swapped footprint. For example, 64x32
			// becomes 32x64 and this gives (16,32).
			Vector2 origin = new Vector2(Height / 2, Width / 2);
			//translate vectors to origin, rotate it, then add back to origin
			//use this vector to rotate the track segment by it's rotation
			RotateLocation(currentScale);
			RotateTrackSegment((float)Math.PI / 2, origin, false);
			ExchangeDimensions();
		}
		/// <summary>
		/// PROTECTED METHOD: This is for rotating the location of a tilesheet
		/// based on the angles that are passed in.
		/// </summary>
		/// <param name="currentScale"></param>
		protected void RotateLocation(float currentScale)
		{
			// This keeps the footprint's centre in place while width and height trade places. For
			// example, with Width 64, Height 32, scale 1 and location (0,0), the centre is (32,16)
			// and the new location is (32,16)-(16,32) = (16,-16). It must run before
			// ExchangeDimensions.
			Vector2 origin = new Vector2(((Width * currentScale) / 2), ((Height * currentScale) / 2));
			Vector2 test = m_location + origin;

			Vector2 origin2 = new Vector2((Height * currentScale) / 2, (Width * currentScale) / 2);

			m_location = test - origin2;
		}
		/// <summary>
		/// PROTECTED METHOD: This is for the rotation matrix where we translate and pass around points
		/// with rotations based on a given angle.
		/// </summary>
		/// <param name="rotation"></param>
		/// <param name="rotatedOrigin"></param>
		/// <param name="alreadyRotated"></param>
		protected void RotateTrackSegment(float rotation, Vector2 rotatedOrigin, bool alreadyRotated)
		{
			Vector2 origin;

			//defines which origin to account for
			if (!alreadyRotated)
			{
				// When dimensions were already swapped, the pre-rotation centre is found by
				// reading them back in the other order.
				origin = new Vector2(Width / 2, Height / 2);
			}
			else
			{
				origin = new Vector2(Height / 2, Width / 2);
			}

			// A roll about Z is a rotation in the 2D plane. For example, at PI/2 on a 64x32
			// segment, the point (64,16) minus the origin (32,16) gives (32,0). That rotates to
			// (0,32), and adding the rotated origin (16,32) gives (16,64) inside the 32x64
			// footprint.
			Matrix rotationMatrix = Matrix.CreateFromYawPitchRoll(0, 0, rotation);
			for (int j = 0; j < Template.MaximumTrackSegments; j++)
			{
				TrackSegment newSegment = new TrackSegment();
				for (int i = 0; i < m_trackSegments[j].Points.Count; i++)
				{
					Vector2 test = m_trackSegments[j].Points[i];
					test -= origin;

					test = Vector2.Transform(test, rotationMatrix);

					test += rotatedOrigin;
					// Rounding to one decimal removes the tiny sin/cos residue (cos(PI/2) is not
					// exactly 0). This keeps the exact == comparisons against
					// FindLeftMost/FindRightMost meaningful.
					test.X = (float)Math.Round(test.X, 1);
					test.Y = (float)Math.Round(test.Y, 1);

					// Endpoints are identified on the old point list before it is replaced. Their
					// snap style comes from the template's matching track segment.
					if (m_trackSegments[j].Points[i] == m_trackSegments[j].FindLeftMost())
					{
						newSegment.AddPoint(test, 32, Template.TrackSegments[j].LeftMostSnapStyle, false,false);
					}
					else if (m_trackSegments[j].Points[i] == m_trackSegments[j].FindRightMost())
					{
						newSegment.AddPoint(test, 32, this.Template.TrackSegments[j].RightMostSnapStyle, false,false);
					}
					else
					{
						newSegment.AddPoint(test, 32, Template.SnapStyle.None, false,false);
					}
				}
				m_trackSegments[j] = newSegment;
			}
		}
		/// <summary>
		/// PROTECTED METHODD: This is for exchanging dimensions (width for height and height for width) for
		/// a rotation of 90 degrees clockwise or counterclockwise.
		/// </summary>
		protected void ExchangeDimensions()
		{
			int temp = m_width;
			m_width = m_height;
			m_height = temp;
		}
		/// <summary>
		/// PUBLIC METHOD: This method is used for checking if a Vector2 point is contained
		/// within the confines of a segment.
		/// </summary>
		/// <param name="point"></param>
		/// <param name="segment"></param>
		/// <returns></returns>
		public bool CheckPoint(Vector2 point, MapSegment segment)
		{
			if (segment == null)
			{
				return false;
			}

			float xPosition = segment.m_location.X + segment.Width;
			float yPosition = segment.m_location.Y + segment.Height;

			// The bounds are half-open: a point on the right or bottom edge is outside. The
			// unscaled Width and Height of the argument are used, not this segment's.
			if (point.X >= segment.m_location.X && point.X < xPosition && point.Y >= segment.m_location.Y && point.Y < yPosition)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// PUBLIC METHOD: This is used for translating a position vector on the screen into an in-world
		/// position vector in relation to the origin of the screen.
		/// </summary>
		/// <param name="point"></param>
		/// <returns>Returns a Vector2 of the translated coordinates.</returns>
		public Vector2 TranslateToWorld(Vector2 point)
		{
			point += m_location;

			return point;
		}
		/// <summary>
		/// PUBLIC METHOD: This is for removing a segment from the level by clearing the
		/// references that its left and right connected segments hold to it.
		/// </summary>
		public void RemoveSegment()
		{
			// Only the neighbours' references back to this segment are cleared. This segment's own
			// Left/Right links are left as they are.
			if (RightConnectedSegment != null)
			{
				MapSegment tempRight = RightConnectedSegment;
				if (tempRight.RightConnectedSegment == this)
				{
					tempRight.RightConnectedSegment = null;
				}
				if (tempRight.LeftConnectedSegment == this)
				{
					tempRight.LeftConnectedSegment = null;
				}
			}
			if (LeftConnectedSegment != null)
			{
				MapSegment tempLeft = LeftConnectedSegment;
				if (tempLeft.RightConnectedSegment == this)
				{
					tempLeft.RightConnectedSegment = null;
				}
				if (tempLeft.LeftConnectedSegment == this)
				{
					tempLeft.LeftConnectedSegment = null;
				}
			}
		}

		/// <summary>
		/// PUBLIC METHOD: This is for when two map segments have their track points checked
		/// and their track points are within a certain range, then connection of the map segment occurs as long
		/// as the two segments don't already have anything in left or right to connect to. Returning 0 = left to left connection,
		/// 1 = left to right connection, 2 = right to left connection, 3 = right to right connection, -1 = no connection.
		/// </summary>
		/// <param name="segment"></param>
		/// <returns></returns>
		public int CheckConnection(MapSegment segment)
		{
			Vector2 left = this.LeftMostTrackPoint;
			Vector2 right = this.RightMostTrackPoint;
			Vector2 left2 = segment.LeftMostTrackPoint;
			Vector2 right2 = segment.RightMostTrackPoint;

			// The first matching end pair wins, in the order left-left, left-right, right-left,
			// right-right. The code is returned even when no link is made because one side is
			// already taken. Links are always set on both segments together.
			if (CheckPoints(left,left2))
			{
				if (segment.LeftConnectedSegment == null && this.m_leftConnectedSegment == null)
				{
					m_leftConnectedSegment = segment;
					segment.LeftConnectedSegment = this;
				}
				return 0;
			}
			else if (CheckPoints(left,right2))
			{
				if (segment.RightConnectedSegment == null && this.m_leftConnectedSegment == null)
				{
					m_leftConnectedSegment = segment;
					segment.RightConnectedSegment = this;

				}
				return 1;
			}
			else if (CheckPoints(right,left2))
			{
				if (segment.LeftConnectedSegment == null && this.m_rightConnectedSegment == null)
				{
					m_rightConnectedSegment = segment;
					segment.LeftConnectedSegment = this;

				}
				return 2;
			}
			else if (CheckPoints(right,right2))
			{
				if (segment.RightConnectedSegment == null && this.m_rightConnectedSegment == null)
				{
					m_rightConnectedSegment = segment;
					segment.RightConnectedSegment = this;
				}
				return 3;
			}

			return -1;
		}
		/// <summary>
		/// PUBLIC METHOD: This is for checking the points of two vectors to see if they're connected or not.
		/// </summary>
		/// <param name="A"></param>
		/// <param name="B"></param>
		/// <returns></returns>
		public bool CheckPoints(Vector2 A, Vector2 B)
		{
			float difX = Math.Abs(A.X - B.X);
			float difY = Math.Abs(A.Y - B.Y);

			// In effect this is true whenever both differences are at most 3. For example, (10,10)
			// and (12,13) connect, while (10,10) and (14,10) do not.
			if ((difX <= 3.0f && difY == 0.0f) || (difX == 0.0f && difY <= 3.0f) || (difX <= 3.0f && difY <= 3.0f) || (difX == 0.0f && difY == 0.0f))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// PUBLIC METHOD: This is for drawing a single segment to the screen and sprite batch.
		/// </summary>
		/// <param name="sprite"></param>
		public virtual void Draw(SpriteBatch sprite, Vector2 scroll, float scale, Texture2D nullTexture, Color color, SpriteSheet spriteSheet)
		{
			Vector2 location = new Vector2();
			// The texture pivot is the template's unrotated centre. The draw position is the
			// centre of the current footprint, so rotation happens about the middle.
			Vector2 origin = new Vector2(m_template.Width / 2, m_template.Height / 2);
			Vector2 origin2 = new Vector2(Width / 2, Height / 2);
			
			// While dragged, m_location is drawn unscaled. Otherwise, for example, location
			// (100,50) at scale 0.5 with a 64x32 footprint and no scroll gives (50,25)+(16,8) =
			// (66,33).
			if (scale == 1 || IsDragged)
			{
				location.X = m_location.X - scroll.X;
				location.Y = m_location.Y - scroll.Y;
			}
			else if (scale != 1 && !IsDragged)
			{
				location.X = (m_location.X*scale) - scroll.X;
				location.Y = (m_location.Y*scale) - scroll.Y;
			}

			location.X = location.X + (origin2.X*scale);
			location.Y = location.Y + (origin2.Y*scale);

			sprite.Draw(spriteSheet.Texture, location, spriteSheet.SourceRectangle(m_template.SpriteSheetIndex), color, m_rotation, origin, scale, m_currentFlip, 0.0f);
		}
		/// <summary>
		/// PUBLIC METHOD: This is for drawing a track segment to the screen and sprite batch.
		/// </summary>
		/// <param name="sprite"></param>
		public void DrawTrack(SpriteBatch sprite, Vector2 scroll, float scale, Texture2D nullTexture, float gridSize)
		{
			Color color;

			if (m_trackSegments != null)
			{
				for (int j = 0; j < Template.MaximumTrackSegments; j++)
				{
					if (m_trackSegments[j] != null)
					{
						TrackSegment track = m_trackSegments[j];
						if (ActiveTrackSegmentIndex == j)
							color = Color.Red;
						else
							color = Color.White;
						// The dragged branch passes m_location unscaled, matching Draw.
						if (!IsDragged)
						{
							track.Draw(sprite, ((m_location * scale)), scroll, scale, color, gridSize, nullTexture);
						}
						else
						{
							track.Draw(sprite, m_location, scroll, scale, color, gridSize, nullTexture);
						}
					}
				}
			}
		}
		/// <summary>
		/// PUBLIC VIRTUAL METHOD: This is for drawing the debug text for a segment to the sprite batch and
		/// the screen/render target.
		/// </summary>
		/// <param name="sprite"></param>
		/// <param name="font"></param>
		/// <param name="startPosition"></param>
		public virtual void DrawDebugText(SpriteBatch sprite, SpriteFont font, Vector2 startPosition)
		{
			sprite.DrawString(font, "Location: " + this.m_location.ToString(), startPosition, Color.White, 0.0f, Vector2.Zero, 0.75f, SpriteEffects.None, 0.0f);
			startPosition.Y += 10.0f;
			sprite.DrawString(font, "BaseTemplateType: " + this.Template.Flag.ToString(), startPosition, Color.White, 0.0f, Vector2.Zero, 0.75f, SpriteEffects.None, 0.0f);
			startPosition.Y += 10.0f;
			sprite.DrawString(font, "Name: " + this.Template.Name, startPosition, Color.White, 0.0f, Vector2.Zero, 0.75f, SpriteEffects.None, 0.0f);
			startPosition.Y += 10.0f;
			sprite.DrawString(font, "Rotation: " + this.CurrentRotation.ToString(), startPosition, Color.White, 0.0f, Vector2.Zero, 0.75f, SpriteEffects.None, 0.0f);
			startPosition.Y += 10.0f;
			sprite.DrawString(font, "Flip: " + this.CurrentFlip.ToString(), startPosition, Color.White, 0.0f, Vector2.Zero, 0.75f, SpriteEffects.None, 0.0f);
			startPosition.Y += 10.0f;
			sprite.DrawString(font, "TrackIndex: " + this.TrackIndex, startPosition, Color.White, 0.0f, Vector2.Zero, 0.75f, SpriteEffects.None, 0.0f);
		}

		public void InitializeGlowEmitter(Map map, ContentManager content)
		{
		}

		#endregion

		
	}

}
