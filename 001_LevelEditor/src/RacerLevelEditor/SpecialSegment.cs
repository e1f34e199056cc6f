/*
 * Base class for special map segments. It adds a type tag, an active or inactive state, an index,
 * and a list of grid squares the segment occupies. It also provides empty virtual hooks for
 * update, state update and zone recalculation, which subclasses can override. Callers fill the
 * occupancy list with AddGridSquare, can empty it with ClearOccupyGrid, and query it with
 * OccupyGrid.
 */
#region Using Statements...
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace RacerLevelEditor
{
	public class SpecialSegment : MapSegment
	{
        #region Private Variables...
        List<Vector2> m_gridLocations;
		#endregion

		#region Protected Variables...
		protected Template.SpecialSegmentType m_segmentType;
		#endregion

		#region Accessors...
		public Template.SpecialSegmentType SegmentType
		{
			get { return m_segmentType; }
		}
        #endregion

        #region States
        public enum State
        {
            Active,
            Inactive,
        }
        #endregion

        #region Properties...
        public State CurrentState { get; set; }
        public short SpecialSegmentIndex { get; set; }
        public List<Vector2> GridLocations { get { return m_gridLocations; } }
        #endregion

        #region Constructors...
        /// <summary>
        /// Every constructor starts the segment as Active with an empty occupancy list.
        /// </summary>
        public SpecialSegment() 
        {
            m_gridLocations = new List<Vector2>();
            CurrentState = State.Active;
        }

		public SpecialSegment(Template temp, float rotationValue)
			: base(temp, rotationValue)
        {
            m_gridLocations = new List<Vector2>();
            CurrentState = State.Active;
        }

		public SpecialSegment(Template temp, Rotation startRotation)
			: base(temp, startRotation, SpriteEffects.None, false)
        {
            m_gridLocations = new List<Vector2>();
            CurrentState = State.Active;
        }
        #endregion

        #region Public Methods...
        public void ClearOccupyGrid()
        {
            m_gridLocations.Clear();
        }

        public void AddGridSquare(Vector2 gridLoc)
        {
            // No duplicate check: adding the same square twice stores two entries, and OccupyGrid
            // still reports a single hit.
            m_gridLocations.Add(gridLoc);
        }

        /// <summary>
        /// Linear search with exact Vector2 equality, so a square must match a stored value in both
        /// components; an empty list gives false.
        /// </summary>
        public Boolean OccupyGrid(Vector2 gridLoc)
        {
            Boolean occupied = false;

            foreach (Vector2 square in  m_gridLocations)
            {
                if (gridLoc == square)
                {
                    occupied = true;
                    break;
                }
            }

            return occupied;
        }

		public virtual void Draw(SpriteBatch sprite, Vector2 scroll, float scale, Texture2D nullTexture, Color color, float gridSize, RacerCustomPipelineRuntime.SpriteSheet spriteSheet)
		{
			// The gridSize argument is dropped, and the call goes to the six-argument base
			// overload.
			base.Draw(sprite, scroll, scale, nullTexture, color, spriteSheet);
		}

        /// <summary>
        /// Empty by default; Corkscrew overrides this and UpdateZone to rebuild its polygon.
        /// </summary>
        public virtual void Update(GameTime gameTime, float scale)
        {
            
        }

        public virtual void UpdateState(GameTime gameTime)
        {

        }

        public virtual void UpdateZone(float scale)
        {

        }
        #endregion
    }
}
