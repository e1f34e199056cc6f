using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RacerLevelEditor
{
    /// <summary>
    /// A line that connects all the points of the level's layout
    /// </summary>
    public class Track
    {
        /// <summary>
        /// Cycled by ChangeDirection in the order None, Left, Right, then back to None.
        /// </summary>
        public enum TrackDirection
        {
            None,
            Left,
            Right
        }
        /// <summary>
        /// Initializes a new Track instance
        /// </summary>
        public Track()
        {
            // The segment lists (normals, types, layers, rotation vectors, enabled flags) hold one
            // entry per pair of neighbouring points, at the lower point's index. AddPoint does not
            // extend them, so callers must keep them in step.
            m_points = new List<Vector2>();
            m_normals = new List<Vector2>();
            m_trackEnabled = new List<bool>();
            m_trackType = new List<Template.Flags>();
            m_trackLayers = new List<int>();
            m_rotationVectors = new List<Vector2>();
            m_isLoop = false;
            // -1 means no corkscrew index is set at either end.
            m_beginCorkScrewIndex = -1;
            m_endCorkScrewIndex = -1;
            m_trackDirection = TrackDirection.None;
        }

        public TrackDirection CurrentTrackDirection
        {
            get { return m_trackDirection; }
            set { m_trackDirection = value; }
        }

        public List<int> TrackLayers
        { get { return m_trackLayers; } }

        public int BeginCorkScrewIndex
        { get { return m_beginCorkScrewIndex; } set { m_beginCorkScrewIndex = value; } }

        public int EndCorkScrewIndex
        { get { return m_endCorkScrewIndex; } set { m_endCorkScrewIndex = value; } }

        public Corkscrew BeginCorkScrew
        { get { return m_beginCorkScrew; } set { m_beginCorkScrew = value; } }

        public Corkscrew EndCorkScrew
        { get { return m_endCorkScrew; } set { m_endCorkScrew = value; } }

        public int BeginCorkscrewLayer { get; set; }

        public int EndCorkscrewLayer { get; set; }

        public List<Vector2> Points { get { return m_points; } }

        public bool IsLoop { get { return m_isLoop; } set { m_isLoop = value; } }
        // 1 is forward, -1 is backwards, 0 is both
        public int NormalDirection { get { return m_normalDirection; } set { m_normalDirection = value; } }

        public List<Template.Flags> TrackType { get { return m_trackType; } }

        public List<Vector2> RotationVector { get { return m_rotationVectors; } }

        /// <summary>
        /// Needs at least one point, because m_points[0] throws on an empty list. With a single
        /// point, the first check matches, so the begin corkscrew wins.
        /// </summary>
        public Corkscrew GetConnectedSpecialSegment(Vector2 point)
        {
            if (point == m_points[0])
            {
                return m_beginCorkScrew;
            }
            
            if (point == m_points[m_points.Count - 1])
            {
                return m_endCorkScrew;
            }

            return null;
        }

        public void AddPoint(Vector2 point)
        {
            m_points.Add(point);
        }

        public void RemovePoint(Vector2 point)
        {
            // Removes only the first point equal by value. The per-segment lists are left as they
            // are, so UpdateTrackNormals must run again before normals are drawn.
            m_points.Remove(point);
        }
        /// <summary>
        /// Add Track type for each set of points (so point 0, 1 , 2, 3 after first click, would have 2 track types)
        /// </summary>
        public void AddTrackType(Template.Flags flag)
        {
            m_trackType.Add(flag);
        }

        public void AddRotationVector(Vector2 rotationVector)
        {
            m_rotationVectors.Add(rotationVector);
        }
        /// <summary>
        /// Add layer for each set of points
        /// </summary>
        public void AddLayer(int layer)
        {
            m_trackLayers.Add(layer);
        }

        /// <summary>
        /// Calculates the normal for each set of points in layout
        /// </summary>
        public void UpdateTrackNormals()
        {
            // Builds new lists and swaps them in, so every enabled flag is reset to true on each
            // rebuild.
            List<Vector2> normals = new List<Vector2>();
            List<bool> trackEnabled = new List<bool>();

            // Fewer than two points means no segments, so both lists end up empty.
            if(m_points.Count == 0 || m_points.Count == 1)
            {
                m_normals = normals;
                m_trackEnabled = trackEnabled;
                return;
            }

            // n points give n - 1 normals. For example, 4 points give normals for 0-1, 1-2 and
            // 2-3.
            for (int i = 0; i < m_points.Count - 1; i++)
            {
                normals.Add(CalcNormal(m_points[i], m_points[i + 1]));
                trackEnabled.Add(true);
            }

            m_normals = normals;
            m_trackEnabled = trackEnabled;
        }
        /// <summary>
        /// Finds all the information on track between two points
        /// </summary>
        /// <param name="point1">First point of the two</param>
        /// <param name="point2">Second point of the two</param>
        /// <returns>Returns a struct that contains all the information on track between point1 and point2</returns>
        public TrackInfo FindTrackInfoBetween(int point1, int point2)
        {
            // Any index outside the lists yields a default TrackInfo instead. This includes the -1
            // that GetPointIndex returns for an unknown point. That default carries a null track,
            // so its NormalDirection cannot be read.
            try
            {
                Vector2 normal;
                Vector2 rotationVector;
                Template.Flags trackType;
                bool trackEnabled;
                int layer;
                // Segment data is keyed by the smaller index, so argument order does not matter:
                // (3, 2) and (2, 3) both read entry 2. Adjacency is not checked, so (0, 5) reads
                // entry 0.
                if (point2 > point1)
                {
                    normal = m_normals[point1];
                    rotationVector = m_rotationVectors[point1];
                    trackType = m_trackType[point1];
                    layer = m_trackLayers[point1];
                    trackEnabled = m_trackEnabled[point1];
                }
                else
                {
                    normal = m_normals[point2];
                    rotationVector = m_rotationVectors[point2];
                    trackType = m_trackType[point2];
                    layer = m_trackLayers[point2];
                    trackEnabled = m_trackEnabled[point2];
                }
                TrackInfo returnStruct = new TrackInfo(normal, trackType, trackEnabled, this, layer, rotationVector);
                return returnStruct;
            }
            catch (System.ArgumentOutOfRangeException)
            {
                return new TrackInfo();
            }
        }
        /// <summary>
        /// Finds all the information on track between two points
        /// </summary>
        /// <param name="point1">First point of the two</param>
        /// <param name="point2">Second point of the two</param>
        /// <returns>Returns a struct that contains all the information on track between point1 and point2</returns>
        public TrackInfo FindTrackInfoBetween(Vector2 point1, Vector2 point2)
        {
            // Points are matched by exact value. A point that is not on the track gives -1, which
            // ends in the default TrackInfo.
            int p1 = GetPointIndex(point1);
            int p2 = GetPointIndex(point2);
            return FindTrackInfoBetween(p1, p2);
        }
        /// <summary>
        /// Finds the normal between two points
        /// </summary>
        /// <param name="point1">First point of the two</param>
        /// <param name="point2">Second point of the two</param>
        /// <returns>Returns vector2 that is the normal of the track between point1 and point2</returns>
        public Vector2 FindNormalBetween(Vector2 point1, Vector2 point2)
        {
            int p1 = GetPointIndex(point1);
            int p2 = GetPointIndex(point2);
            return FindNormalBetween(p1, p2);
        }
        /// <summary>
        /// Finds the normal between two points
        /// </summary>
        /// <param name="point1">First point of the two</param>
        /// <param name="point2">Second point of the two</param>
        /// <returns>Returns vector2 that is the normal of the track between point1 and point2</returns>
        public Vector2 FindNormalBetween(int point1, int point2)
        {
            // An out-of-range index returns Vector2.Zero. In the TestCollision methods the dot
            // product is then 0, so no collision is reported.
            try
            {
                if (point2 > point1)
                {
                    return m_normals[point1];
                }

                else
                {
                    return m_normals[point2];
                }
            }
            catch (System.ArgumentOutOfRangeException)
            {
                return Vector2.Zero;
            }
        }
        /// <summary>
        /// Gets the point index
        /// </summary>
        /// <param name="point">The point you need the index of</param>
        /// <returns>An positive index if the point is in the track, or -1 otherwise</returns>
        public int GetPointIndex(Vector2 point)
        {
            // Returns the first match, so duplicate positions resolve to the lowest index.
            int pointIndex = -1;
            for (int i = 0; i < m_points.Count; i++)
            {
                if (m_points[i] == point)
                {
                    return i;
                }
            }

            return pointIndex;
        }
        /// <summary>
        /// Gets the next point in the level layout
        /// </summary>
        /// <param name="point"></param>
        /// <returns>The next point, or null if the point does not have a next</returns>
        public Vector2? NextPoint(Vector2 point)
        {
            for (int i = 0; i < m_points.Count; i++)
            {
                if (point == m_points[i])
                {
                    if (i == m_points.Count - 1)
                    {
                        return null;
                    }

                    else
                    {
                        return m_points[i + 1];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Only the last index returns -1. IsLoop is not consulted, and other out-of-range inputs
        /// are passed through as point + 1.
        /// </summary>
        public int NextPoint(int point)
        {
            if (point == (m_points.Count - 1))
            {
                return -1;
            }

            else
            {
                return point + 1;
            }
        }
        /// <summary>
        /// Gets the previous point in the level layout
        /// </summary>
        /// <param name="point"></param>
        /// <returns>The previous point, or null if the point does not have a previous</returns>
        public Vector2? PreviousPoint(Vector2 point)
        {
            for (int i = 0; i < m_points.Count; i++)
            {
                if (point == m_points[i])
                {
                    if (i == 0)
                    {
                        return null;
                    }

                    else
                    {
                        return m_points[i - 1];
                    }
                }
            }

            return null;
        }

        public int PreviousPoint(int point)
        {
            if (point == 0)
            {
                return -1;
            }

            else
            {
                return point - 1;
            }
        }
        /// <summary>
        /// Calculates the normal between two points
        /// </summary>
        /// <param name="point1"></param>
        /// <param name="point2"></param>
        /// <returns>Normalized normal</returns>
        public Vector2 CalcNormal(Vector2 point1, Vector2 point2)
        {
            // Perpendicular (dy, -dx) of the segment. For example, (0,0) to (10,0) gives (0,-10),
            // which normalizes to (0,-1). Coincident points give a zero vector, which Normalize
            // turns into NaN components.
            Vector2 normal = new Vector2(point2.Y - point1.Y, point1.X - point2.X);
            normal.Normalize();
            return normal;
        }
        /// <summary>
        /// Inverses the normal direction
        /// </summary>
        public void ReverseNormals()
        {
            // Steps through 1, then -1, then 0, then back to 1. NormalDirection uses the same
            // meanings: 1 forward, -1 backwards, 0 both.
            if (m_normalDirection == 1)
            {
                m_normalDirection = -1;
            }

            else
            {
                m_normalDirection++;
            }
        }

        public void ChangeDirection()
        {
            switch (CurrentTrackDirection)
            {
                case TrackDirection.None:
                    m_trackDirection = Track.TrackDirection.Left;
                    break;
                case TrackDirection.Left:
                    m_trackDirection = Track.TrackDirection.Right;
                    break;
                case TrackDirection.Right:
                    m_trackDirection = Track.TrackDirection.None;
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Draws the lines and normals for the track
        /// </summary>
        public void Draw(SpriteBatch sprite, Vector2 scroll, float scale, Texture2D nullTexture, float gridSize, Color trackColor)
        {
            Rectangle sourceRectangle = new Rectangle((int)(gridSize * scale), (int)(gridSize * scale), (int)gridSize, (int)gridSize);
            Vector2 currentPoint;
            Vector2 nextPoint = Vector2.Zero;
            for (int i = 0; i < m_points.Count; i++)
            {
                // World to screen: scale first, then subtract scroll. The same mapping is used by
                // the normals and the debug text.
                currentPoint = m_points[i] * scale - scroll;
                sprite.Draw(nullTexture, currentPoint, sourceRectangle, trackColor, 0, Vector2.Zero, 0.15f, SpriteEffects.None, 0);
                
                if (i != m_points.Count - 1)
                {
                    // Twenty dots per segment at fractions 0, 0.05 ... 0.95. For example, a 100 px
                    // segment gets a dot every 5 px. The segment's end is marked by the next
                    // point's own larger dot.
                    for (int j = 0; j < 20; j++)
                    {
                        nextPoint = m_points[i + 1] * scale - scroll;
                        Vector2 pointBetweenPoints = (nextPoint - currentPoint) * (j / 20f) + currentPoint;
                        sprite.Draw(nullTexture, pointBetweenPoints, sourceRectangle, trackColor, 0, Vector2.Zero, .08f, SpriteEffects.None, 0);
                    }
                }
            }
            DrawNormals(sprite, scroll, scale, nullTexture, gridSize);
        }
        /// <summary>
        /// Draws the points (+10 on X and -10 on Y) offset for the track
        /// </summary>
        public void DrawDebugText(SpriteBatch sprite, SpriteFont font, float scale, Vector2 scroll)
        {
            Vector2 nTextPoint;
            foreach (Vector2 point in m_points)
            {
                // The offset is added before scaling, so it grows with zoom. At scale 2 the text
                // sits 20 px right and 20 px up.
                nTextPoint = new Vector2(point.X + 10, point.Y - 10) * scale - scroll;
                sprite.DrawString(font, point.ToString(), nTextPoint, Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);
            }
        }
        
        /// <summary>
        /// Draws different text
        /// 
        ///     BeginCorkScrewIndex
        ///     BeginCorkScrewLayer
        ///     EndCorkScrewIndex
        ///     EndCorkScrewLayer
        /// </summary>
        public void DrawDebugText(SpriteBatch sprite, SpriteFont font, Vector2 initialPosition)
        {
            sprite.DrawString(font, "BeginCorkScrewIndex: " + BeginCorkScrewIndex.ToString(), initialPosition, Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);
            // Each line sits 10 px below the one before.
            initialPosition.Y += 10;
            sprite.DrawString(font, "BeginCorkScrewLayer: " + BeginCorkscrewLayer.ToString(), initialPosition, Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);
            initialPosition.Y += 10;
            sprite.DrawString(font, "EndCorkScrewIndex: " + EndCorkScrewIndex.ToString(), initialPosition, Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);
            initialPosition.Y += 10;
            sprite.DrawString(font, "EndCorkScrewLayer: " + EndCorkscrewLayer.ToString(), initialPosition, Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);
            initialPosition.Y += 10;
        }

        /// <summary>
        /// Draws all the normals at the middle point for each set of points in the track (so 4 points after the first click have their normals drawn in the middle of points 0-1, 1-2, 2-3)
        /// </summary>
        private void DrawNormalsWithDirection(SpriteBatch sprite, Vector2 scroll, float scale, Texture2D nullTexture, float gridSize, int direction)
        {
            Rectangle sourceRectangle = new Rectangle((int)(gridSize * scale), (int)(gridSize * scale), (int)gridSize, (int)gridSize);
            // Driven by the normal count, which assumes m_normals was rebuilt after the last point
            // change. Otherwise m_points[i + 1] may be missing or stale.
            for (int i = 0; i < m_normals.Count; i++)
            {
                Vector2 normalStart = (m_points[i + 1] + m_points[i]) / 2;
                normalStart *= scale;
                normalStart -= scroll;
                Vector2 normalDrawing = normalStart;
                // The step grows each pass and is added cumulatively. Dots land 0, 2, 6, 12 and 20
                // px along the normal, unscaled by zoom.
                for (int j = 0; j < 5; j++)
                {
                    normalDrawing += (m_normals[i] * (float)direction) * ((float)j * 2);
                    Color c = Color.Blue;

                    sprite.Draw(nullTexture, normalDrawing, sourceRectangle, c, 0, Vector2.Zero, 0.08f, SpriteEffects.None, 0);
                }
            }
        }

        /// <summary>
        /// Draws all the normals at the middle point for each set of points in the track (so 4 points after the first click have their normals drawn in the middle of points 0-1, 1-2, 2-3)
        /// </summary>
        private void DrawNormals(SpriteBatch sprite, Vector2 scroll, float scale, Texture2D nullTexture, float gridSize)
        {
            // Any value other than 1 or -1 draws the normals both ways.
            if ((m_normalDirection == 1) || (m_normalDirection == -1))
                DrawNormalsWithDirection(sprite, scroll, scale, nullTexture, gridSize, m_normalDirection);
            else
            {
                DrawNormalsWithDirection(sprite, scroll, scale, nullTexture, gridSize, 1);
                DrawNormalsWithDirection(sprite, scroll, scale, nullTexture, gridSize, -1);
            }
        }

        /// <summary>
        /// One-sided collision: the segment is only tested when the movement points against the
        /// directed normal. For example, with normal (0,-1) and direction 1, moving (0,5) gives a
        /// dot of -5, so it is tested. A zero movement gives 0 and returns null.
        /// </summary>
        public Vector2? TestCollision(Vector2 point1, Vector2 point2, Vector2 position, Vector2 newPosition)
        {
            //If normalDirection is zero the track collides from both sides
            if (m_normalDirection == 0)
            {
                return RayToLineSegmentIntersection(point1, point2, position, newPosition);
            }

            //Otherwise test the (position -> newPosition) with the FindNormalBetween as usual
            Vector2 traveling = newPosition - position;
            Vector2 normal = FindNormalBetween(point1, point2) * m_normalDirection;
            bool travelCheck = (Vector2.Dot(traveling, normal)) < 0;
            if (travelCheck)
            {
                return RayToLineSegmentIntersection(point1, point2, position, newPosition);
            }
            
            return null;
        }

        /// <summary>
        /// Same side test as TestCollision, but the hit is not confined between point1 and point2.
        /// The track is treated as running on past point2.
        /// </summary>
        public Vector2? TestCollision2(Vector2 point1, Vector2 point2, Vector2 position, Vector2 newPosition)
        {
            if (m_normalDirection == 0)
            {
                return RayToLineIntersection(point1, point2, position, newPosition);
            }

            Vector2 traveling = newPosition - position;
            Vector2 normal = FindNormalBetween(point1, point2) * m_normalDirection;
            bool travelCheck = (Vector2.Dot(traveling, normal)) < 0;
            if (travelCheck)
            {
                return RayToLineIntersection(point1, point2, position, newPosition);
            }

            return null;
        }

        /// <summary>
        /// Returns false for two-sided tracks even though they collide from both sides.
        /// </summary>
        public bool TestNormal(Vector2 point1, Vector2 point2, Vector2 position, Vector2 newPosition)
        {
            if (m_normalDirection == 0)
            {
                return false;
            }

            //Otherwise test the (position -> newPosition) with the FindNormalBetween as usual
            Vector2 traveling = newPosition - position;
            Vector2 normal = FindNormalBetween(point1, point2) * m_normalDirection;
            bool travelCheck = (Vector2.Dot(traveling, normal)) < 0;
            if (travelCheck)
            {
                return true;
            }

            return false;
        }

        #region RayTracing Method
        /// <summary>
        /// Using Ray Tracing to see if the velocity vector intersects the line
        /// </summary>
        private Vector2? RayToLineSegmentIntersection(Vector2 point1, Vector2 point2, Vector2 point3, Vector2 point4)
        {
            Vector2? returnIntersection = null;
            // Float division by zero gives infinity or NaN instead of throwing. Parallel lines
            // that get past this slope test are caught by the denom check below.
            if (((point2.Y - point1.Y) / (point2.X - point1.X)) != ((point4.Y - point3.Y) / (point4.X - point3.X)))
            {
                float ua, ub;
                float denom = (point2.X - point1.X) * (point4.Y - point3.Y) - (point2.Y - point1.Y) * (point4.X - point3.X);
                if (denom != 0)
                {
                    // ua is the position along point1-point2 (the track) and ub the position along
                    // point3-point4 (the movement). 0 is the start and 1 the end.
                    ua = ((point1.Y - point3.Y) * (point4.X - point3.X) - (point1.X - point3.X) * (point4.Y - point3.Y)) / denom;
                    ub = ((point1.Y - point3.Y) * (point2.X - point1.X) - (point1.X - point3.X) * (point2.Y - point1.Y)) / denom;

                    // The movement is bounded to [0,1], but the track only from below. The on-line
                    // checks then cut the track at point2.
                    if (ua >= 0 && ub >= 0 && ub <= 1)
                    {
                        returnIntersection = new Vector2(point1.X + ua * (point2.X - point1.X), point1.Y + ua * (point2.Y - point1.Y));

                        if (CheckPointOnLine(point1, point2, returnIntersection.Value) && CheckPointOnLine(point3, point4, returnIntersection.Value))
                        {
                            return returnIntersection;
                        }

                        else 
                        {
                            return null;
                        }
                    }
                }
            }

            return returnIntersection;
        }

        /// <summary>
        /// Using Ray Tracing to see if the velocity vector intersects the line
        /// </summary>
        private Vector2? RayToLineIntersection(Vector2 point1, Vector2 point2, Vector2 point3, Vector2 point4)
        {
            Vector2? returnIntersection = null;
            if (((point2.Y - point1.Y) / (point2.X - point1.X)) != ((point4.Y - point3.Y) / (point4.X - point3.X)))
            {
                float ua, ub;
                float denom = (point2.X - point1.X) * (point4.Y - point3.Y) - (point2.Y - point1.Y) * (point4.X - point3.X);
                if (denom != 0)
                {
                    ua = ((point1.Y - point3.Y) * (point4.X - point3.X) - (point1.X - point3.X) * (point4.Y - point3.Y)) / denom;
                    ub = ((point1.Y - point3.Y) * (point2.X - point1.X) - (point1.X - point3.X) * (point2.Y - point1.Y)) / denom;

                    if (ua >= 0 && ub >= 0 && ub <= 1)
                    {
                        returnIntersection = new Vector2(point1.X + ua * (point2.X - point1.X), point1.Y + ua * (point2.Y - point1.Y));
                        return returnIntersection;
                    }
                }
            }

            return returnIntersection;
        }

        //Using the line segment to line segment intersection formula to find out if the point lies on line segment to line segment intersect
        public Vector2? LineSegmentToLineSegmentIntersection(Vector2 point1, Vector2 point2, Vector2 point3, Vector2 point4)
        {
            Vector2? returnIntersection = null;
            
            // Each line becomes a1·x + b1·y = c1 and is solved by Cramer's rule.
            Vector2 a = point2 - point1;
            Vector2 b = point4 - point3;

            float a1 = a.Y;
            float b1 = -a.X;

            float a2 = b.Y;
            float b2 = -b.X;

            float c1 = (point1.X * a.Y - point1.Y * a.X);
            float c2 = (point3.X * b.Y - point3.Y * b.X);

            float determinantNumeratorX = (b2 * c1 - b1 * c2);
            float determinantNumeratorY = (a1 * c2 - a2 * c1);
            float determinantDenominator = (a1 * b2 - a2 * b1);
            // This is the same expression as determinantDenominator, so the test reduces to a
            // nonzero determinant. Parallel or collinear segments return null.
            float determinantDenominator2 = (a1 * b2 - a2 * b1);

            if (determinantDenominator != 0 || determinantDenominator2 != 0)
            {
                returnIntersection = new Vector2(determinantNumeratorX / determinantDenominator, determinantNumeratorY / determinantDenominator2);
                if (CheckPointOnLine(point1, point2, returnIntersection.Value) && CheckPointOnLine(point3, point4, returnIntersection.Value))
                {
                    return returnIntersection;
                }
            }

            return null;
        }

        /// <summary>
        /// The line segment to line segment intersection does not check the segment, so this is used to see if the line contains the point
        /// </summary>
        private bool CheckPointOnLine(Vector2 linePoint1, Vector2 linePoint2, Vector2 point)
        {
            // Projects onto the line direction and accepts a projection between 0 and the length.
            // Perpendicular distance is ignored, so (4,3) passes for (0,0)-(10,0). This is only
            // meaningful for points already known to lie on the line.
            Vector2 a = point - linePoint1;
            Vector2 b = linePoint2 - linePoint1;
            // With coincident line points this becomes NaN. Both comparisons are then false, so
            // the method returns true.
            b.Normalize();
            float distValue = (linePoint2 - linePoint1).Length();
            float dot = Vector2.Dot(b, a);
            if (dot < 0 || dot > distValue)
            {
                return false;
            }

            return true;
        }
        #endregion

        /// <summary>
        /// A snapshot of one segment's data, except NormalDirection, which is read from the owning
        /// track at call time.
        /// </summary>
        public struct TrackInfo
        {
            public TrackInfo(Vector2 normal, Template.Flags trackType, bool trackEnabled, Track outerTrack, int layer, Vector2 rotationVector)
            {
                m_normal        = normal;
                m_trackType     = trackType;
                m_trackEnabled  = trackEnabled;
                m_outerTrack    = outerTrack;
                m_trackLayer = layer;
                m_rotationVector = rotationVector;
            }

            public Vector2 Normal
            { get { return m_normal; } }

            public Template.Flags TrackType
            { get { return m_trackType; } }

            public bool TrackEnabled
            { get { return m_trackEnabled; } }

            public int NormalDirection
            { get { return m_outerTrack.NormalDirection; } }

            public int TrackLayer
            { get { return m_trackLayer; } }
            public Vector2 RotationVector
            { get { return m_rotationVector; } }
            private Track m_outerTrack;

            private Vector2 m_normal;

            private Template.Flags m_trackType;

            private int m_trackLayer;

            private bool m_trackEnabled;

            private Vector2 m_rotationVector;
        }

        private List<Vector2>       m_points;

        private Corkscrew           m_beginCorkScrew;

        private Corkscrew           m_endCorkScrew;

        private int                 m_beginCorkScrewIndex;

        private int                 m_endCorkScrewIndex;

        private List<Vector2>       m_normals;

        private List<Vector2>       m_rotationVectors;

        private List<Template.Flags>      m_trackType;

        private List<bool>          m_trackEnabled;

        private List<int>           m_trackLayers;

        private bool                m_isLoop;

        /// <summary>
        /// New tracks start with one-sided collision, facing forward.
        /// </summary>
        private int                 m_normalDirection = 1;

        private TrackDirection      m_trackDirection;
    }
}
