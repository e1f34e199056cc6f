/*
 * Describes a warp zone as a rectangle spanned by two corner points plus a destination point. Both
 * constructors set the corners, segment type and layer, then call UpdateZone, which rebuilds
 * Rectangle and the polygon from the corners at the given scale. Draw turns world positions into
 * screen positions by multiplying by scale and subtracting scroll, and skips any part whose point
 * still holds the -1 marker. Setting Location moves only Rectangle; the corners and polygon keep
 * their values, and the next UpdateZone rebuilds Rectangle from the corners.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RacerLevelEditor
{
    /// <summary>
    /// Represents a zone that warps the player's position
    /// </summary>
    public class WarpZone : SpecialSegment
    {
        /// <summary>
        /// The polygon that represents the zone
        /// </summary>
        public Polygon Polygon
        { get { return m_poly; } }

        /// <summary>
        /// Where the player will be warped to after getting to this zone
        /// </summary>
        public Vector2 WarpToLocation
        { get; set; }

        public Rectangle Rectangle
        {
            get;
            set;
        }

        public Vector2 UpperLeftCorner
        {
            get;
            set;
        }

        public Vector2 LowerRightCorner
        {
            get;
            set;
        }

        /// <summary>
        /// The location of the zone on the level
        /// </summary>
        public Vector2 Location
        {
            get { return m_location; }
            set
            {
                m_location = value;
                // Keeps the current Width and Height and truncates the new position, so Location
                // (10.7, 5.2) gives a Rectangle at X=10, Y=5.
                Rectangle = new Rectangle((int)m_location.X, (int)m_location.Y, Rectangle.Width, Rectangle.Height);
            }
        }

        /// <summary>
        /// Initializes a new instance of the warpzone class
        /// </summary>
        public WarpZone(int layer)
        {
            // The -1 values mark the corners and destination as unset; Draw tests for -1 to skip
            // them. Here UpdateZone(1) yields a zero-size Rectangle at (-1, -1).
            UpperLeftCorner = new Vector2(-1, -1);
            LowerRightCorner = new Vector2(-1, -1);
            WarpToLocation = new Vector2(-1, -1);
            m_segmentType = Template.SpecialSegmentType.Warpzone;
            Layer = layer;
            UpdateZone(1);
        }

        public WarpZone(Vector2 upperLeftCorner, Vector2 lowerRightCorner, int layer)
        {
            UpperLeftCorner = upperLeftCorner;
            LowerRightCorner = lowerRightCorner;

            // This Rectangle always starts at UpperLeftCorner, but UpdateZone below replaces it
            // with the per-axis minimum. Corners (50,40) and (10,100) give width 40 and height 60
            // here, then a Rectangle at X=10, Y=40.
            int width = System.Math.Abs((int)(UpperLeftCorner.X - LowerRightCorner.X));
            int height = System.Math.Abs((int)(UpperLeftCorner.Y - LowerRightCorner.Y));
            Rectangle = new Rectangle((int)UpperLeftCorner.X, (int)UpperLeftCorner.Y, width, height);

            m_segmentType = Template.SpecialSegmentType.Warpzone;
            Layer = layer;
            UpdateZone(1.0f);
        }

        public override void UpdateZone(float scale)
        {
            int width = System.Math.Abs((int)(UpperLeftCorner.X - LowerRightCorner.X));
            int height = System.Math.Abs((int)(UpperLeftCorner.Y - LowerRightCorner.Y));
            // Taking the minimum on each axis keeps the size positive whichever way the corners
            // were placed.
            Rectangle = new Rectangle((int)System.Math.Min(UpperLeftCorner.X, LowerRightCorner.X), (int)System.Math.Min(UpperLeftCorner.Y, LowerRightCorner.Y), width, height);
            // The first argument is always the zero vector; the polygon is built from the scaled
            // corner offset and then handed the scaled upper-left corner with rotation 0.
            m_poly  = new Polygon((UpperLeftCorner - UpperLeftCorner) * scale,
                                           (LowerRightCorner - UpperLeftCorner) * scale);
            m_poly.Transform(UpperLeftCorner * scale, 0);
        }

        public override void DrawDebugText(SpriteBatch sprite, SpriteFont font, Vector2 startPosition)
        {
            sprite.DrawString(font, "Location: " + m_location.ToString(), startPosition, Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);
            startPosition.Y += 10;
            sprite.DrawString(font, "Type: " + this.GetType().ToString(), startPosition, Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);
            startPosition.Y += 10;
            sprite.DrawString(font, "WarpToLocation: " + this.WarpToLocation.ToString(), startPosition, Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);
            startPosition.Y += 10;
        }

        public override void Draw(SpriteBatch sprite, Vector2 scroll, float scale, Texture2D nullTexture, Color color, float gridSize, RacerCustomPipelineRuntime.SpriteSheet spriteSheet)
        {
            Rectangle source = new Rectangle((int)(gridSize * scale), (int)(gridSize * scale), (int)gridSize, (int)gridSize);

            // Only LowerRightCorner is checked, because it is the corner left at -1 until the zone
            // has been given a size.
            if (LowerRightCorner.X != -1 && LowerRightCorner.Y != -1)
            {
                Rectangle zone = new Rectangle((int)(Rectangle.X * scale - scroll.X), (int)(Rectangle.Y * scale - scroll.Y),
                    (int)(Rectangle.Width * scale), (int)(Rectangle.Height * scale));
                // Alpha 75 keeps the filled zone see-through, so the track beneath stays visible.
                sprite.Draw(nullTexture, zone, new Color(color.R, color.G, color.B, (byte)75));
            }

            if (WarpToLocation.X != -1 && WarpToLocation.Y != -1)
            {
                DrawLineBetweenZoneAndWarpTo(sprite, scroll, scale, nullTexture, color, gridSize, source);
            }
        }

        private void DrawLineBetweenZoneAndWarpTo(SpriteBatch sprite, Vector2 scroll, float scale, Texture2D nullTexture, Color color, float gridSize, Rectangle source)
        {
            int width = System.Math.Abs((int)((UpperLeftCorner.X - LowerRightCorner.X) * scale));
            int height = System.Math.Abs((int)((UpperLeftCorner.Y - LowerRightCorner.Y) * scale));
            // The half sizes use integer division of the already scaled size, so a scaled width of
            // 41 puts the centre 20 pixels right of the zone's scaled X.
            Vector2 warpZoneCenterPoint = new Vector2((Rectangle.X * scale) + (width / 2), (Rectangle.Y * scale) + (height / 2));
            List<Vector2> points = new List<Vector2>();
            points.Add(warpZoneCenterPoint);
            // Both points are kept in scaled world space; scroll is subtracted per point inside
            // the loop.
            points.Add(WarpToLocation * scale);


            Color currentColor = new Color();
            Vector2 nextPoint = Vector2.Zero;
            for (int i = 0; i < points.Count; i++)
            {
                Vector2 currentPoint = points[i] - scroll;
                currentColor = Color.Yellow;
                sprite.Draw(nullTexture, currentPoint, source, currentColor, 0, Vector2.Zero, 0.15f, SpriteEffects.None, 0);

                if (i != points.Count - 1)
                {
                    // Dots sit at fractions 0 to 0.95 of the way; the end point is drawn by the
                    // next outer pass with the larger 0.15 dot.
                    for (int j = 0; j < 20; j++)
                    {
                        nextPoint = points[i + 1] - scroll;
                        Vector2 pointBetweenPoints = (nextPoint - currentPoint) * ((float)j / 20f) + currentPoint;
                        sprite.Draw(nullTexture, pointBetweenPoints, source, currentColor, 0, Vector2.Zero, .08f, SpriteEffects.None, 0);
                    }
                }
            }
        }

        private Polygon m_poly;
    }
}
