using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SnapStyle = RacerLevelEditor.Template.SnapStyle;

namespace RacerLevelEditor
{
    /// <summary>
    /// A track segment is the set of points that are on the track; the shape of the course
    /// </summary>
    public class TrackSegment
    {
        //List of points that are on the track
        private List<Vector2> m_points;

        //left most anchor point
        Vector2 m_leftmost;

        //right most anchor point
        Vector2 m_rightmost;

        //Snap Style for the left-most point
        SnapStyle m_leftPointSnapStyle;

        //Snap Style for the right-most point
        SnapStyle m_rightPointSnapStyle;

        //Minimum amount of pixels that the track point must be separated by
        private float m_minProximity = 2.0f;

        /// <summary>
        /// Constructs a new instance of TrackSegment
        /// </summary>
        public TrackSegment()
        {
            m_points = new List<Vector2>();
            // Both ends start at the (-1, -1) empty marker and both styles start at Grid until a
            // snap sets them.
            m_leftmost = new Vector2(-1, -1);
            m_rightmost = new Vector2(-1, -1);
            m_leftPointSnapStyle = SnapStyle.Grid;
            m_rightPointSnapStyle = SnapStyle.Grid;
        }

        public SnapStyle LeftMostSnapStyle
        {
            get { return m_leftPointSnapStyle; }
            set { m_leftPointSnapStyle = value; }
        }

        public SnapStyle RightMostSnapStyle
        {
            get { return m_rightPointSnapStyle; }
            set { m_rightPointSnapStyle = value; }
        }

        /// <summary>
        /// Gets the number of track points
        /// </summary>
        public int Count
        {
            get { return m_points.Count(); }
        }

        /// <summary>
        /// Returns the point in the track that is left most
        /// </summary>
        public Vector2 FindLeftMost()
        {
            //if there are points in the segment
            if (m_points.Count > 0)
            {
                //return the left most point 
                return m_points[0];
            }

            //return an invalid point
            return new Vector2(-1, -1);
        }

        /// <summary>
        /// Returns the point in the track that is top most
        /// </summary>
        public Vector2 FindTopMost()
        {
            //if there are points in the segment
            if (m_points.Count > 0)
            {
                //if the top most point is the leftmost point
                if (m_points[0].Y <= m_points[m_points.Count - 1].Y)
                {
                    //return the top most point
                    return m_points[0];
                }

                //return the rightmost point
                return m_points[m_points.Count - 1];
            }

            //return an invalid point
            return new Vector2(-1, -1);
        }

        /// <summary>
        /// Returns the point in the track that is right most
        /// </summary>
        public Vector2 FindRightMost()
        {
            //if there are points in the segment
            if (m_points.Count > 0)
            {
                //return the right most point 
                return m_points[m_points.Count - 1];
            }

            //return an invalid point
            return new Vector2(-1, -1);
        }

        /// <summary>
        /// Returns the point in the track that is bottom most
        /// </summary>
        public Vector2 FindBottomMost()
        {
            //if there are points in the segment
            if (m_points.Count > 0)
            {
                //if the bottom most point is the leftmost point
                if (m_points[0].Y > m_points[m_points.Count - 1].Y)
                {
                    //return the leftmost point
                    return m_points[0];
                }

                //return the rightmost point
                return m_points[m_points.Count - 1];
            }

            //return an invalid point
            return new Vector2(-1, -1);
        }

        /// <summary>
        /// Returns the list of points that represent this track segment
        /// </summary>
        public List<Vector2> Points
        {
            // This is the live list, so points added or changed through it skip the proximity
            // check, sorting and snapping. The Find methods take the ends by index, and they give
            // the leftmost and rightmost only while the list stays sorted by ComparePoint.
            get { return m_points; }
        }

        /// <summary>
        /// Will check a potential new point to see if it is too close to an existing point
        /// if it is, the point will be ignored, otherwise it will be added to the segment
        /// </summary>
        /// <param name="point">The point to add</param>
        /// <param name="gridSize">The current grid size</param>
        /// <param name="snapStyle">The snap style to use when adding this point</param>
        /// <param name="sort">a value indicating if the points should be sorted</param>
        /// <param name="cleanup">a value indicating if the track should be cleanup after sorting</param>
        public void AddPoint(Vector2 point, int gridSize, SnapStyle snapStyle, bool sort, bool cleanup)
        {
            //iterate through every point already in the segment
            for (int i = 0; i < m_points.Count; i++)
            {
                //get the difference between the new point and the current point
                float diffX = m_points[i].X - point.X;
                // The proximity test is a box, not a distance: a point within 2 pixels on both
                // axes of any existing point is dropped. With an existing (10, 10), (12, 8) is
                // ignored and (13, 10) is added.
                float diffY = m_points[i].Y - point.Y;

                //if the overall difference between points is too small
                if (System.Math.Abs(diffX) <= m_minProximity && System.Math.Abs(diffY) <= m_minProximity)
                {
                    //do not add the point
                    return;
                }
            }

            //get the current points
            Vector2 currentLeftMost = FindLeftMost();
            // The ends are read before the add so SortSnapAndCleanup can tell whether the new
            // point became an end.
            Vector2 currentRightMost = FindRightMost();               
                
            //add the point
            m_points.Add(point);

            //sort and snap the points
            SortSnapAndCleanup(currentLeftMost, currentRightMost, gridSize, snapStyle, sort, cleanup);
        }

        /// <summary>
        /// Removes a point in the segment, if the point can be found
        /// </summary>
        public void RemovePoint(Vector2 point, int gridSize, SnapStyle snapStyle, bool sort, bool cleanup)
        {
            //iterate through every point already in the segment
            for (int i = 0; i < m_points.Count; i++)
            {
                //get the difference between the new point and the current point
                float diffX = m_points[i].X - point.X;
                // This uses the same 2-pixel box as AddPoint. Only the first match in list order
                // is removed.
                float diffY = m_points[i].Y - point.Y;

                //if the overall difference between points is too small
                if (System.Math.Abs(diffX) <= m_minProximity && System.Math.Abs(diffY) <= m_minProximity)
                {
                    //get the current points
                    Vector2 currentLeftMost = FindLeftMost();
                    // Read before RemoveAt for the same reason as in AddPoint. Removing an end
                    // makes its neighbour the new end, which then gets snapped.
                    Vector2 currentRightMost = FindRightMost();   

                    //remove the point
                    m_points.RemoveAt(i);

                    //sort and snap the points
                    SortSnapAndCleanup(currentLeftMost, currentRightMost, gridSize, snapStyle, sort, cleanup);

                    //stop
                    return;
                }
            }
        }
        /// <summary>
        /// Will snap the first and last points if anb update is required
        /// </summary>
        /// <param name="currentLeftMost">the current left most point</param>
        /// <param name="currentRightMost">the current right most point</param>
        /// <param name="gridSize">the current grid size</param>
        /// <param name="snapStyle">the current snap style</param>
        /// <param name="sort">a value indicating if the points should be sorted</param>
        /// <param name="cleanup">a value indicating if the track should be cleanup after sorting</param>
        private void SortSnapAndCleanup(Vector2 currentLeftMost, Vector2 currentRightMost, int gridSize, 
            SnapStyle snapStyle, bool sort, bool cleanup)
        {
            //if the points need sorting
            if (sort)
            {
                //sort the points
                m_points.Sort(ComparePoint);
            }

            // The ends captured before the add or remove are compared with the ends after sorting.
            // Only a changed end, or a captured X of -1 meaning the segment had no point before,
            // is snapped; interior points are never snapped here.
            bool updateLeftCoord = false;
            bool updateRightCoord = false;

            //if the left most point has changed
            if (currentLeftMost != FindLeftMost() || currentLeftMost.X == -1)
            {
                //indicate the left most point needs it's coordinates updated
                updateLeftCoord = true;
                // The style is recorded even if snapStyle is neither Grid nor Wall; in that case
                // the switch below snaps nothing.
                LeftMostSnapStyle = snapStyle;
            }

            //if the right most point has changed
            if (currentRightMost != FindRightMost() || currentRightMost.X == -1)
            {
                //indicate the right most point needs it's coordinates updated
                updateRightCoord= true;
                RightMostSnapStyle = snapStyle;
            }

            //if the coordinates need updating
            if (updateLeftCoord || updateRightCoord)
            {
                //based on the snap style
                switch (snapStyle)
                {
                    //if grid
                    case SnapStyle.Grid:
                        // Both flags are passed so a changed end is snapped and an unchanged one
                        // is left alone. Cleanup, when asked for, runs inside the snap call after
                        // the ends have moved.
                        SnapToGrid(gridSize, updateLeftCoord, updateRightCoord, cleanup);
                        break;
                    //if wall
                    case SnapStyle.Wall:
                        SnapToWall(gridSize, updateLeftCoord, updateRightCoord, cleanup);
                        break;
                }
            }
        }

        /// <summary>
        /// Will draw a segment
        /// </summary>
        /// <param name="sprite">The sprite batch to use to draw the segment</param>
        /// <param name="scale">The current scale of the segment</param>
        /// <param name="lineColor">The color to draw the lines between the points</param>
        /// <param name="gridSize">The grid size to use while looking for points in the segment</param>
        /// <param name="nullTexture">The null texture</param>
        public void Draw(SpriteBatch sprite, Vector2 location, Vector2 scroll, float scale, 
            Color lineColor, float gridSize, Texture2D nullTexture)
        {
            //create the rectangle for drawing the lines
            Rectangle lineRect = new Rectangle();
            // lineRect is the source rectangle taken from nullTexture. Its offset follows gridSize
            // * scale and its size is gridSize, so with gridSize 32 and the 0.15 draw scale a mark
            // is about 4.8 pixels wide.
            lineRect.X = (int)(gridSize * scale);
            lineRect.Y = (int)(gridSize * scale);
            lineRect.Width = (int)gridSize;
            lineRect.Height = (int)gridSize;

            //iterate thourgh the points
            for (int i = 0; i < this.Count; i++)
            {
                //get the current point and adjust based on scale
                Vector2 currentPoint = this.FindPointAt(i) * scale;

                //adjust for location and scroll
                currentPoint += location;
                // Scale is applied before location and scroll, so those two are in screen pixels.
                // With scale 2, point (10, 5), location (100, 0) and scroll (20, 0), the mark
                // lands at (100, 10).
                currentPoint -= scroll;

                //default the color to yellow
                Color color = Color.Yellow;

                //if this is the left or right most point
                if (i == 0 || i == this.Count - 1)
                {
                    //change the color to turquoise
                    color = Color.DarkTurquoise;
                }
                //dispaly the current point mark
                sprite.Draw(nullTexture, currentPoint, lineRect, color, 0, 
                    Vector2.Zero, 0.15f, SpriteEffects.None, 0);

                //if there is a point after the current one
                if (i < this.Count - 1)
                {
                    //get the next point and adjust based on scale
                    Vector2 nextPoint = this.FindPointAt(i + 1) * scale;

                    //adjust for location and scroll
                    nextPoint += location;
                    // Nine dots fall at 10% through 90% of the way. 0% and 100% are left out
                    // because the point marks already cover them.
                    nextPoint -= scroll;

                    //create a linear set of points
                    for (int j = 1; j < 10; j++)
                    {
                        //get a point indicating 10% increments away from the current point
                        Vector2 tempPoint = ((nextPoint - currentPoint) * (j / 10.0f) + currentPoint);

                        //draw a smaller dot
                        sprite.Draw(nullTexture, tempPoint, lineRect, lineColor, 0,
                            Vector2.Zero, 0.08f, SpriteEffects.None, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Will update the segment, so that proper drawing is easy
        /// </summary>
        /// <param name="gridSize">The current grid size</param>
        /// <param name="snapStyle">The snap style to use when updating the points</param>
        /// <param name="cleanup">a value indicating if the track should be cleanup after sorting</param>
       public void Update(int gridSize, SnapStyle snapStyle, bool cleanup)
        {
           //if the segment is empty
           if (m_points.Count == 0)
           {
               //create an invalid left and right points
               m_leftmost = new Vector2(-1, -1);
               // (-1, -1) marks an empty segment, the same value the Find methods return. Update
               // does not sort, so the cached ends follow the list's current order.
               m_rightmost = new Vector2(-1, -1);
           }
           //if the segment only has one point in it
           else if(m_points.Count == 1)
           {
               //set both the left and right points to the only point in the segment
               m_leftmost = m_points[0];
               m_rightmost = m_points[m_points.Count - 1];
           }
           //if the segment has more than one point in it
           else
           {
               //set the left most point to the point at the first index
               m_leftmost = m_points[0];

               //set the right most point to the point at the last index
               m_rightmost = m_points[m_points.Count - 1];
           }
        }
       
       /// <summary>
       /// Returns a track point at the specified index within the internal track array
       /// </summary>
       /// <param name="index">the index of the track point</param>
       public Vector2 FindPointAt(int index)
       {
           //if there are any points in the segment and the index is valid
            if (m_points.Count > 0 && index >= 0 && index < m_points.Count)
            {
                //return the point
                return m_points[index];
            }

           //return an invalid point
           return new Vector2(-1, -1);
       }

        /// <summary>
        /// Comparator that is used when sorting points
        /// </summary>
        /// <param name="x">the first vector</param>
        /// <param name="y">the second vector</param>
        private static int ComparePoint(Vector2 x, Vector2 y)
        {
            //if neither one is equal
            if (x.X != y.X)
            {
                //compare the x coordinates
                return x.X.CompareTo(y.X);
            }

            //if the x coordinates are the same, compare the y coordinates
            return x.Y.CompareTo(y.Y); 
        }

        /// <summary>
        /// Checks to see if the track is valid
        /// </summary>
        public bool IsValid()
        {
            return true;
        }

        /// <summary>
        /// Will snap the end points of the track to the nearest wall of their grid cell
        /// </summary>
        /// <param name="gridSize">the grid size used to scale the points</param>
        /// <param name="updateLeftMostPoint">should the first point be updated?</param>
        /// <param name="updateRightMostPoint">should the last point be updated?</param>
        /// <param name="cleanupTrack">a value indicating if the track should be cleaned up after snapping</param>
        public void SnapToWall(int gridSize, bool updateLeftMostPoint, bool updateRightMostPoint, bool cleanupTrack)
        {
            // Returns before any indexing on an empty list, and the cached ends go back to the
            // (-1, -1) empty marker.
            if (m_points.Count == 0)
            {
                m_leftmost = new Vector2(-1, -1);
                m_rightmost = new Vector2(-1, -1);
                return;
            }

            //get the bounds
            Vector2 leftBound = m_points[0];
            // Both ends are copied before either is written. The right block below therefore works
            // from the value the last point had on entry.
            Vector2 rightBound = m_points[m_points.Count - 1];

            //equate the left most point to the left bound
            Vector2 nominalizedLeftBound = new Vector2(leftBound.X, leftBound.Y);

            //perform the operation of updating the left bound if required
            if (updateLeftMostPoint)
            {
                //indicate a wall snap style was used
                m_leftPointSnapStyle = SnapStyle.Wall;

                //nomilaize the points between regular and scaled grid 
                int row = (int)nominalizedLeftBound.X / gridSize;
                // These are cell indexes along X and Y. The float is truncated to int before the
                // integer division, and a gridSize of 0 throws here. With gridSize 32 and X 50 the
                // index is 1 and the remainder below is 18.
                int col = (int)nominalizedLeftBound.Y / gridSize;

                //get just the magnitude of the coordinates
                nominalizedLeftBound.X = nominalizedLeftBound.X % gridSize;
                // gridSize / 2 in the quadrant tests below is integer division. An odd gridSize of
                // 5 splits at 2, so remainders below 2 count as the low half. The float remainder
                // keeps any fraction.
                nominalizedLeftBound.Y = nominalizedLeftBound.Y % gridSize;

                //top left quadrant
                if (nominalizedLeftBound.X < gridSize / 2 && nominalizedLeftBound.Y < gridSize / 2)
                {
                    //if closer to the top, adjust y 
                    if (nominalizedLeftBound.X > nominalizedLeftBound.Y)
                    {
                        // Only one coordinate moves, onto the nearer wall of the cell. With
                        // gridSize 32 and point (40, 37) the remainders are (8, 5), so the top
                        // wall is nearer and the point becomes (40, 32). Equal remainders move X
                        // instead.
                        leftBound.Y = col * gridSize;
                    }
                    //if closer to the left, adjust x 
                    else
                    {
                        leftBound.X = row * gridSize;
                    }
                }
                //top right quadrant
                else if (nominalizedLeftBound.X >= gridSize / 2 && nominalizedLeftBound.Y < gridSize / 2)
                {
                    //if closer to the top, adjust y
                    if (gridSize - nominalizedLeftBound.X > nominalizedLeftBound.Y)
                    {
                        leftBound.Y = col * gridSize;
                    }
                    //if closer to the right, adjust x
                    else
                    {
                        // The far wall is the last pixel inside the cell, row * gridSize +
                        // gridSize - 1, so the point stays in its own cell; with gridSize 32 and
                        // cell 1 that is 63.
                        leftBound.X = row * gridSize + gridSize - 1;
                    }
                }
                //bottom left quadrant
                else if (nominalizedLeftBound.X < gridSize / 2 && nominalizedLeftBound.Y >= gridSize / 2)
                {
                    //if closer to the bottom, adjust y
                    if (nominalizedLeftBound.X > gridSize - nominalizedLeftBound.Y)
                    {
                        // The X remainder is the gap to the left wall and gridSize minus the Y
                        // remainder is the gap to the bottom. With gridSize 32 and remainders (6,
                        // 30) the bottom gap is 2, so Y moves.
                        leftBound.Y = col * gridSize + gridSize - 1;
                    }
                    //if closer to the left, adjust x
                    else
                    {
                        leftBound.X = row * gridSize;
                    }
                }
                //bottom right quadrant
                else if (nominalizedLeftBound.X >= gridSize / 2 && nominalizedLeftBound.Y >= gridSize / 2)
                {
                    //if closer to the bottom, adjust y
                    if (gridSize - nominalizedLeftBound.X > gridSize - nominalizedLeftBound.Y)
                    {
                        // The gaps to the right and bottom walls are gridSize minus each
                        // remainder. With gridSize 32 and remainders (20, 28) the gaps are 12 and
                        // 4, so Y moves to the bottom wall.
                        leftBound.Y = col * gridSize + gridSize - 1;
                    }
                    //if closer to the right, adjust x
                    else
                    {
                        leftBound.X = row * gridSize + gridSize - 1;
                    }
                }

                //save the changes made
                m_points[0] = leftBound;
            }

            //if the right bound is to be updated
            if (updateRightMostPoint)
            {
                //indicate a wall snap style was used
                m_rightPointSnapStyle = SnapStyle.Wall;

                //equate the right most point to the right bound
                nominalizedLeftBound = new Vector2(rightBound.X, rightBound.Y);

                //nomilaize the points between regular and scaled grid 
                int row = (int)nominalizedLeftBound.X / gridSize;
                // With a single point the first and last index are the same slot. This block
                // starts from the unsnapped copy and its write replaces the one made by the left
                // block.
                int col = (int)nominalizedLeftBound.Y / gridSize;

                //get just the magnitude of the coordinates
                nominalizedLeftBound.X = nominalizedLeftBound.X % gridSize;
                nominalizedLeftBound.Y = nominalizedLeftBound.Y % gridSize;

                //top left quadrant
                if (nominalizedLeftBound.X < gridSize / 2 && nominalizedLeftBound.Y < gridSize / 2)
                {
                    //if closer to the top, adjust y 
                    if (nominalizedLeftBound.X > nominalizedLeftBound.Y)
                    {
                        rightBound.Y = col * gridSize;
                    }
                    //if closer to the left, adjust x 
                    else
                    {
                        rightBound.X = row * gridSize;
                    }
                }
                    //top right quadrant
                else if (nominalizedLeftBound.X >= gridSize / 2 && nominalizedLeftBound.Y < gridSize / 2)
                {
                    //if closer to the top, adjust y
                    if (gridSize - nominalizedLeftBound.X > nominalizedLeftBound.Y)
                    {
                        rightBound.Y = col * gridSize;
                    }
                    //if closer to the right, adjust x
                    else
                    {
                        rightBound.X = row * gridSize + gridSize - 1;
                    }
                }
                    //bottom left quadrant
                else if (nominalizedLeftBound.X < gridSize / 2 && nominalizedLeftBound.Y >= gridSize / 2)
                {
                    //if closer to the bottom, adjust y
                    if (nominalizedLeftBound.X > gridSize - nominalizedLeftBound.Y)
                    {
                        rightBound.Y = col * gridSize + gridSize - 1;
                    }
                    //if closer to the left, adjust x
                    else
                    {
                        rightBound.X = row * gridSize;
                    }
                }
                    //bottom right quadrant
                else if (nominalizedLeftBound.X >= gridSize / 2 && nominalizedLeftBound.Y >= gridSize / 2)
                {
                    //if closer to the bottom, adjust y
                    if (gridSize - nominalizedLeftBound.X > gridSize - nominalizedLeftBound.Y)
                    {
                        rightBound.Y = col * gridSize + gridSize - 1;
                    }
                    //if closer to the right, adjust x
                    else
                    {
                        rightBound.X = row * gridSize + gridSize - 1;
                    }
                }

                //save the changes made
                m_points[m_points.Count - 1] = rightBound;
            }

            //if the track needs to be cleanup
            if (cleanupTrack)
            {
                //cleanup the track
                CleanupTrack();
            }
        }

        /// <summary>
        /// Will snap a given point to the closest grid point
        /// </summary>
        /// <param name="point">The point to snap</param>
        /// <param name="gridSize">The current grid size</param>
        /// <param name="cleanupTrack">a value indicating if the track should be cleaned up after sorting</param>
        public Vector2 SnapToGrid(Vector2 point, int gridSize, bool cleanupTrack)
        {
            //nomilaize the points between regular and scaled grid 
            Vector2 nominalizedPoint = new Vector2(point.X, point.Y);
            // This overload returns the snapped value and leaves the segment's points as they are.
            // gridSize must be nonzero or the integer division throws.
            int row = (int)nominalizedPoint.X / gridSize;
            int col = (int)nominalizedPoint.Y / gridSize;

            //get just the magnitude of the coordinates
            nominalizedPoint.X = nominalizedPoint.X % gridSize;
            nominalizedPoint.Y = nominalizedPoint.Y % gridSize;

            //top left quadrant
            if (nominalizedPoint.X < gridSize / 2 && nominalizedPoint.Y < gridSize / 2)
            {
                point.X = row * gridSize;
                point.Y = col * gridSize;
            }
            //top right quadrant
            else if (nominalizedPoint.X >= gridSize / 2 && nominalizedPoint.Y < gridSize / 2)
            {
                point.X = row * gridSize + gridSize - 1;
                point.Y = col * gridSize;
            }
            //bottom left quadrant
            else if (nominalizedPoint.X < gridSize / 2 && nominalizedPoint.Y >= gridSize / 2)
            {
                // Both coordinates move to the nearest corner of the cell, with the far edge at
                // gridSize - 1. With gridSize 32, (40, 50) has remainders (8, 18) and becomes (32,
                // 63).
                point.X = row * gridSize;
                point.Y = col * gridSize + gridSize - 1;
            }
            //bottom right quadrant
            else if (nominalizedPoint.X >= gridSize / 2 && nominalizedPoint.Y >= gridSize / 2)
            {
                point.X = row * gridSize + gridSize - 1;
                point.Y = col * gridSize + gridSize - 1;
            }

            //return the updated point
            return point;
        }

        /// <summary>
        /// Will snap a points in the track that have grid snap style to their nearest grid coordinate
        /// </summary>
        /// <param name="gridSize">the grid size used to scale the points</param>
        /// <param name="updateLeftMostPoint">should the left most point be updated</param>
        /// <param name="updateRightMostPoint">should the right most point be updated</param>
        /// <param name="cleanupTrack">a value indicating if the track should be cleaned up after sorting</param>
        public void SnapToGrid(int gridSize, bool updateLeftMostPoint, bool updateRightMostPoint, bool cleanupTrack)
        {
            // Returns before any indexing, since m_points[0] would throw on an empty list. The
            // cached ends are reset to the (-1, -1) empty marker.
            if (m_points.Count == 0)
            {
                m_leftmost = new Vector2(-1, -1);
                m_rightmost = new Vector2(-1, -1);
                return;
            }

            Vector2 nominalizedPoint;
            int row, col;
            Vector2 leftBound = m_points[0];
            // This stays at zero when there is one point. The check below turns the right update
            // off, so the value is never written back and the lone point is snapped once, as the
            // left end.
            Vector2 rightBound = new Vector2();

            //if there is only one point
            if (m_points.Count < 2)
            {
                //dont update the right most point
                updateRightMostPoint = false;
            }
            //otherwise
            else
            {
                //set the right bound
                rightBound = m_points[m_points.Count - 1];
            }

            //if the left bound is to be updated
            if (updateLeftMostPoint)
            {
                // Set here as well as in SortSnapAndCleanup, so a direct call also records the
                // style of the end it moves.
                m_leftPointSnapStyle = SnapStyle.Grid;
                //equate the left most point to the left bound
                nominalizedPoint = new Vector2(leftBound.X, leftBound.Y);

                //nomilaize the points between regular and scaled grid 
                row = (int)nominalizedPoint.X / gridSize;
                col = (int)nominalizedPoint.Y / gridSize;

                //get just the magnitude of the coordinates
                nominalizedPoint.X = nominalizedPoint.X % gridSize;
                nominalizedPoint.Y = nominalizedPoint.Y % gridSize;

                //top left quadrant
                if (nominalizedPoint.X < gridSize / 2 && nominalizedPoint.Y < gridSize / 2)
                {
                    leftBound.X = row * gridSize;
                    leftBound.Y = col * gridSize;
                }
                //top right quadrant
                else if (nominalizedPoint.X >= gridSize / 2 && nominalizedPoint.Y < gridSize / 2)
                {
                    leftBound.X = row * gridSize + gridSize - 1;
                    leftBound.Y = col * gridSize;
                }
                //bottom left quadrant
                else if (nominalizedPoint.X < gridSize / 2 && nominalizedPoint.Y >= gridSize / 2)
                {
                    leftBound.X = row * gridSize;
                    leftBound.Y = col * gridSize + gridSize - 1;
                }
                //bottom right quadrant
                else if (nominalizedPoint.X >= gridSize / 2 && nominalizedPoint.Y >= gridSize / 2)
                {
                    leftBound.X = row * gridSize + gridSize - 1;
                    leftBound.Y = col * gridSize + gridSize - 1;
                }

                //save the changes made
                m_points[0] = leftBound;
            }

            //if the right bound is to be updated
            if (updateRightMostPoint)
            {
                m_rightPointSnapStyle = SnapStyle.Grid;
                //equate the right most point to the right bound
                nominalizedPoint = new Vector2(rightBound.X, rightBound.Y);

                //nomilaize the points between regular and scaled grid 
                row = (int)nominalizedPoint.X / gridSize;
                col = (int)nominalizedPoint.Y / gridSize;

                //get just the magnitude of the coordinates
                nominalizedPoint.X = nominalizedPoint.X % gridSize;
                nominalizedPoint.Y = nominalizedPoint.Y % gridSize;

                //top left quadrant
                if (nominalizedPoint.X < gridSize / 2 && nominalizedPoint.Y < gridSize / 2)
                {
                    rightBound.X = row * gridSize;
                    rightBound.Y = col * gridSize;
                }
                //top right quadrant
                else if (nominalizedPoint.X >= gridSize / 2 && nominalizedPoint.Y < gridSize / 2)
                {
                    rightBound.X = row * gridSize + gridSize - 1;
                    rightBound.Y = col * gridSize;
                }
                //bottom left quadrant
                else if (nominalizedPoint.X < gridSize / 2 && nominalizedPoint.Y >= gridSize / 2)
                {
                    rightBound.X = row * gridSize;
                    rightBound.Y = col * gridSize + gridSize - 1;
                }
                //bottom right quadrant
                else if (nominalizedPoint.X >= gridSize / 2 && nominalizedPoint.Y >= gridSize / 2)
                {
                    rightBound.X = row * gridSize + gridSize - 1;
                    rightBound.Y = col * gridSize + gridSize - 1;
                }

                //save the changes made
                m_points[m_points.Count - 1] = rightBound;
            }

            //if the track needs to be cleanup
            if (cleanupTrack)
            {
                //cleanup the track
                CleanupTrack();
            }
        }

        /// <summary>
        /// Will remove any points between the anchors that lie to the left of the first 
        /// or to the right of the last anchor point
        /// </summary>
        private void CleanupTrack()
        {
            //if there are track points that are not anchor points
            if (m_points.Count > 2)
            {
                //iterate through the track segments starting with the second
                int i = 1;
                // This runs after snapping because moving an end point can carry it past interior
                // points. Any interior point whose X lies outside the first and last X is dropped;
                // an equal X is kept, and Y is never compared.
                while (i < m_points.Count - 1)
                {
                    //if the current point is less or greater than an anchor point, 
                    //remove it because it is overlapping the anchor
                    if (m_points[i].X < m_points[0].X || 
                        m_points[i].X > m_points[m_points.Count - 1].X)
                    {
                        // RemoveAt shifts the next point into index i, so i is not advanced here;
                        // advancing would skip that point. Index 0 and the last index are never
                        // removed, so the anchors read above stay the two ends.
                        m_points.RemoveAt(i);
                    }
                    //otherwise
                    else
                    {
                        //check the next point
                        i++;
                    }
                }
            }
        }
    }
}
