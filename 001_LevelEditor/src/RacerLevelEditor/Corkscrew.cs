/*
 * Models a corkscrew track piece in the level editor: a special segment with a rectangular polygon
 * zone, begin and end track points and indices, and a link to a neighbouring corkscrew on each
 * side. The polygon is rebuilt when the location is set, when the piece is rotated, and when
 * Update or UpdateZone run, so it follows the piece's size and the current scale. CheckConnection
 * compares the extreme track points of two corkscrews. When a pair of ends matches and both ends
 * are free, it links the pieces in both directions, and the chain walkers then follow those links
 * to either end. DrawDebugText prints the fields as a stack of half-scale lines.
 */
#region Using Statements...
using System;

using RacerCustomPipelineRuntime;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace RacerLevelEditor
{
    public class Corkscrew : SpecialSegment
    {
        #region Private Variables...
        private Vector2 m_beginPoint;
        private Vector2 m_endPoint;
        /// <summary>
        /// Both track indices start at -1 in the constructor, and the debug text shows that value
        /// until something assigns them.
        /// </summary>
        private int m_beginTrackIndex;
        private int m_endTrackIndex;
        /// <summary>
        /// Neighbour links, which CheckConnection sets in pairs, so a linked corkscrew points back
        /// at this one from the side that matched.
        /// </summary>
        private Corkscrew m_rightConnectedCorkScrew;
        private Corkscrew m_leftConnectedCorkScrew;
        /// <summary>
        /// Axis-aligned zone from the location to the location plus the size; each recalculation
        /// replaces it with a new Polygon instead of changing it in place.
        /// </summary>
        private Polygon m_poly;
        #endregion

        #region Accessors...
        public Polygon Polygon 
        { 
            get { return m_poly; }
        }
        #endregion

        #region Properties...
        public Vector2 Location 
        { 
            get 
            { 
                return m_location; 
            }
            set
            {
                m_location = value;

                // Setting the location rebuilds the polygon from the template's width and height,
                // unscaled; with no template the old polygon is kept.
                if (m_template != null)
                {
                    m_poly = new Polygon(m_location, new Vector2(m_location.X + m_template.Width,
                        m_location.Y + m_template.Height));
                }
            }
        }
        public Vector2 BeginTrackPoint 
        { 
            get 
            { 
                return m_beginPoint; 
            }

            set
            {
                m_beginPoint = value;
            }
        }

        public Vector2 EndTrackPoint
        {
            get
            {
                return m_endPoint;
            }

            set
            {
                m_endPoint = value;
            }
        }

        public int BeginTrackIndex
        {
            get
            {
                return m_beginTrackIndex;
            }

            set
            {
                m_beginTrackIndex = value;
            }
        }

        public int EndTrackIndex
        {
            get
            {
                return m_endTrackIndex;
            }

            set
            {
                m_endTrackIndex = value;
            }
        }

        public Corkscrew LeftConnectedSegment
        {
            get { return m_leftConnectedCorkScrew; }
            set
            {
                m_leftConnectedCorkScrew = value;
            }
        }

        public Corkscrew RightConnectedSegment
        {
            get { return m_rightConnectedCorkScrew; }
            set { m_rightConnectedCorkScrew = value; }
        }
        #endregion

        #region Constructors...
        public Corkscrew(Template template, Rotation startRotation)
            : base(template, startRotation)
        {
            // -1 marks an index not yet assigned, and both track points start at the origin.
            m_beginTrackIndex = -1;
            m_endTrackIndex = -1;
            m_beginPoint = Vector2.Zero;
            m_endPoint = Vector2.Zero;

            m_segmentType = Template.SpecialSegmentType.Corkscrew;
            // Built at scale 1; UpdateZone or Update rescale it later.
            m_poly = new Polygon(m_location, new Vector2(m_location.X + Width, m_location.Y + Height));
        }
        #endregion

        #region Overriden Methods...
        public override void UpdateZone(float scale)
        {
            // Scales both the corner and the size. At scale 0.5, with location (100,40) and a
            // 64x32 piece, the polygon runs from (50,20) to (82,36).
            Vector2 newLoc = m_location * scale;
            m_poly = new Polygon(newLoc, new Vector2(newLoc.X + (Width * scale), newLoc.Y + (Height * scale)));
        }

        public override void Update(GameTime gameTime, float scale)
        {
            // Only the size is scaled here and the corner stays at the unscaled location. At scale
            // 0.5, with location (100,40) and a 64x32 piece, the polygon runs from (100,40) to
            // (132,56).
            m_poly = new Polygon(m_location, new Vector2(m_location.X + (Width * scale), 
                m_location.Y + (Height * scale)));
        }

		public override void Draw(SpriteBatch sprite, Vector2 scroll, float scale, Texture2D nullTexture, Color color, float gridSize, SpriteSheet spriteSheet)
		{
			// gridSize is not passed on; the six-argument call resolves to the inherited
			// map-segment Draw.
			base.Draw(sprite, scroll, scale, nullTexture, color, spriteSheet);
		}

        /// <summary>
        /// Each line is drawn at half scale, and the position moves down 10 pixels after it. The
        /// neighbour lines appear only when a link is set, and the right-hand one does not advance
        /// the position because nothing is drawn after it.
        /// </summary>
        public override void DrawDebugText(SpriteBatch sprite, SpriteFont font, Vector2 startPosition)
        {
            //draw location
            sprite.DrawString(font, "Location: " + m_location.ToString(), startPosition, Color.White, 
                0, Vector2.Zero, .5f, SpriteEffects.None, 0);
            startPosition.Y += 10;

            //draw type
            sprite.DrawString(font, "Type: " + this.GetType().ToString(), startPosition, Color.White, 
                0, Vector2.Zero, .5f, SpriteEffects.None, 0);
            startPosition.Y += 10;

            //draw name
            sprite.DrawString(font, "Name: " + Template.Name, startPosition, Color.White, 
                0, Vector2.Zero, .5f, SpriteEffects.None, 0);
            startPosition.Y += 10;

            //draw flag
            sprite.DrawString(font, "Flag: " + Template.Flag, startPosition, Color.White, 
                0, Vector2.Zero, .5f, SpriteEffects.None, 0);
            startPosition.Y += 10;

            //draw current rotation state
            sprite.DrawString(font, "Rotation: " + CurrentRotation, startPosition, Color.White, 
                0, Vector2.Zero, .5f, SpriteEffects.None, 0);
            startPosition.Y += 10;

            //draw begin track index
            sprite.DrawString(font, "BeginTrackIndex: " + BeginTrackIndex, startPosition, Color.White, 
                0, Vector2.Zero, .5f, SpriteEffects.None, 0);
            startPosition.Y += 10;

            //draw end track index
            sprite.DrawString(font, "EndTrackIndex: " + EndTrackIndex, startPosition, Color.White, 
                0, Vector2.Zero, .5f, SpriteEffects.None, 0);
            startPosition.Y += 10;

            //draw the corkscrew begin point
            sprite.DrawString(font, "BeginTrackPoint: " + BeginTrackPoint.ToString(), startPosition, 
                Color.White, 0, Vector2.Zero, .5f, SpriteEffects.None, 0);
            startPosition.Y += 10;

            //draw the corkscrew end point
            sprite.DrawString(font, "EndTrackPoint: " + EndTrackPoint.ToString(), startPosition, 
                Color.White, 0, Vector2.Zero, .5f, SpriteEffects.None, 0);
            startPosition.Y += 10;

            //draw the left connected corkscrew
            if (LeftConnectedSegment != null)
            {
                sprite.DrawString(font, "LeftConnectedSegment: " + LeftConnectedSegment.GetType().ToString(), startPosition, 
                    Color.White, 0, Vector2.Zero, .5f, SpriteEffects.None, 0);
                startPosition.Y += 10;
            }

            //draw the right connected corkscrew
            if (RightConnectedSegment != null)
            {
                sprite.DrawString(font, "RightConnectedSegment: " + RightConnectedSegment.GetType().ToString(), startPosition, 
                    Color.White, 0, Vector2.Zero, .5f, SpriteEffects.None, 0);   
            }
        }
        #endregion

        #region Public Methods...
        /// <summary>
        /// Returns which ends touch: 0 for left-left, 1 for left-right, 2 for right-left, 3 for
        /// right-right, or -1 for none. The pairs are tested in that order, so only the first match
        /// counts. The links are written only when both matched ends are still free, but the code
        /// is returned either way, so a non-negative result does not mean a link was made. Example:
        /// this piece's right end meets the other's left end and both are free, so Right = segment,
        /// segment.Left = this, and 2 is returned.
        /// </summary>
        public int CheckConnection(Corkscrew segment)
        {
            // Each of these properties searches the active track segment, so they are read once
            // here rather than once per comparison.
            Vector2 leftMostPoint = LeftMostTrackPoint;
            Vector2 rightMostPoint = RightMostTrackPoint;
            Vector2 segLeftMostPoint = segment.LeftMostTrackPoint;
            Vector2 segRightMostPoint = segment.RightMostTrackPoint;

            if (CheckPoints(leftMostPoint, segLeftMostPoint))
            {
                if (segment.LeftConnectedSegment == null && LeftConnectedSegment == null)
                {
                    LeftConnectedSegment = segment;
                    segment.LeftConnectedSegment = this;
                }

                return 0;
            }
            else if (CheckPoints(leftMostPoint, segRightMostPoint))
            {
                if (segment.RightConnectedSegment == null && LeftConnectedSegment == null)
                {
                    LeftConnectedSegment = segment;
                    segment.RightConnectedSegment = this;
                }

                return 1;
            }
            else if (CheckPoints(rightMostPoint, segLeftMostPoint))
            {
                if (segment.LeftConnectedSegment == null && RightConnectedSegment == null)
                {
                    RightConnectedSegment = segment;
                    segment.LeftConnectedSegment = this;
                }

                return 2;
            }
            else if (CheckPoints(rightMostPoint, segRightMostPoint))
            {
                if (segment.RightConnectedSegment == null && RightConnectedSegment == null)
                {
                    RightConnectedSegment = segment;
                    segment.RightConnectedSegment = this;
                }

                return 3;
            }

            return -1;
        }

        /// <summary>
        /// For a portrait piece (taller than wide) the bottom-most point of the active track
        /// segment counts as the left end; otherwise the left-most point does. The result is moved
        /// from piece-local to map coordinates by adding the location.
        /// </summary>
        public Vector2 LeftMostTrackPoint
        {
            get
            {
                Vector2 point = new Vector2(-1, -1);

                //get the left most point depending on the aspect of the corkscrew being a position or landscape
                if (Height > Width)
                {
                    //position
                    point = m_trackSegments[ActiveTrackSegmentIndex].FindBottomMost();
                }
                else
                {
                    //landscape
                    point = m_trackSegments[ActiveTrackSegmentIndex].FindLeftMost();
                }

                //if the point has been set adjust the point for the corkscrew's offset
                Vector2 newPoint = new Vector2(-1, -1);
                // (-1,-1) means no point was found. If either coordinate is -1, the method returns
                // (-1,-1) unshifted instead of offsetting it. With location (200,100) and local
                // point (10,30), the result is (210,130).
                if (point.X != -1 && point.Y != -1)
                {
                    newPoint = new Vector2(point.X + m_location.X, point.Y + m_location.Y);
                }

                return newPoint;
            }
        }

        /// <summary>
        /// Mirrors LeftMostTrackPoint: a portrait piece uses the top-most point as its right end,
        /// otherwise the right-most point, with the same (-1,-1) result and location offset.
        /// </summary>
        public Vector2 RightMostTrackPoint
        {
            get
            {
                Vector2 point = new Vector2(-1, -1);

                //get the right most point depending on the aspect of the corkscrew being a position or landscape
                if (Height > Width)
                {
                    //position
                    point = m_trackSegments[ActiveTrackSegmentIndex].FindTopMost();
                }
                else
                {
                    //landscape
                    point = m_trackSegments[ActiveTrackSegmentIndex].FindRightMost();
                }

                //if the point has been set adjust the point for the corkscrew's offset
                Vector2 newPoint = new Vector2(-1, -1);
                if (point.X != -1 && point.Y != -1)
                {
                    newPoint = new Vector2(point.X + m_location.X, point.Y + m_location.Y);
                }

                return newPoint;
            }
        }

        /// <summary>
        /// Follows right links from this piece and returns the last piece reached. It returns null
        /// when this piece has no right neighbour and never returns this piece itself.
        /// </summary>
        public Corkscrew GetRightMostCorkScrewInChain()
        {
            Corkscrew rightMostSeg = RightConnectedSegment;

            while (rightMostSeg != null)
            {
                if (rightMostSeg.RightConnectedSegment != null)
                {
                    rightMostSeg = rightMostSeg.RightConnectedSegment;
                }
                else
                {
                    return rightMostSeg;
                }
            }
            return rightMostSeg;
        }

        /// <summary>
        /// Same walk along the left links, giving null when there is no left neighbour.
        /// </summary>
        public Corkscrew GetLeftMostCorkScrewInChain()
        {
            Corkscrew leftMostSeg = LeftConnectedSegment;

            while (leftMostSeg != null)
            {
                if (leftMostSeg.LeftConnectedSegment != null)
                {
                    leftMostSeg = leftMostSeg.LeftConnectedSegment;
                }
                else
                {
                    return leftMostSeg;
                }
            }
            return leftMostSeg;
        }

        public override void Rotate(float currentScale)
        {
            // After the base rotation, UpdateZone rebuilds the polygon at the current scale.
            base.Rotate(currentScale);

            UpdateZone(currentScale);
        }

        public override void Rotate(Rotation rotation, float currentScale)
        {
            // Same as the other overload: rotate first, then rebuild the scaled zone.
            base.Rotate(rotation, currentScale);

            UpdateZone(currentScale);
        }
        #endregion

    }
}
