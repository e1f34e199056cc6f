/*
 * Represents a placeable map object that may move from its location toward an end point at a set
 * speed. The constructor and UpdateVelocity derive Velocity as the unit direction to EndPoint
 * times SpeedFactor. An end point with a -1 coordinate marks a prop without a path. Drawing hands
 * the sprite to the base segment and, when a path exists, adds a dotted yellow line from the
 * sprite centre to the end point.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using RacerCustomPipelineRuntime;
using Microsoft.Xna.Framework.Graphics;

namespace RacerLevelEditor
{
    public class Prop : SpecialSegment
    {
        private Vector2 m_endPoint;
        private float m_speedFactor;
        private Vector2 m_velocity;

        public Vector2 EndPoint { get { return m_endPoint; } set { m_endPoint = value; } }
        public Vector2 Velocity { get { return m_velocity; } set { m_velocity = value; } }
        public float SpeedFactor { get { return m_speedFactor; } set { m_speedFactor = value; } }

        public Prop(Template template, float rotation, float speedFactor, Vector2 endPoint) : base(template, rotation)
        {
            m_speedFactor = speedFactor;
            m_endPoint = endPoint;
            // If either coordinate equals -1 there is no end point and velocity stays zero. For
            // example, location (0,0), end (30,40) and speed 2 give direction (0.6,0.8) and
            // velocity (1.2,1.6).
            if (m_endPoint.X != -1 && m_endPoint.Y != -1)
            {
                m_velocity = Vector2.Normalize(endPoint - m_location) * speedFactor;
            }
            m_segmentType = RacerLevelEditor.Template.SpecialSegmentType.Prop;
        }

        public override void Update(GameTime gameTime, float scale)
        {
            base.Update(gameTime, scale);
        }

        /// <summary>
        /// Call this after changing EndPoint or SpeedFactor, as their setters do not recompute the
        /// velocity. If the end point equals the location, the direction has zero length and
        /// Normalize yields NaN components.
        /// </summary>
        public void UpdateVelocity()
        {
            m_velocity = Vector2.Normalize(m_endPoint - m_location) * m_speedFactor;
        }

        /// <summary>
        /// This is an overload, not an override, so it is reached only through a Prop reference.
        /// The source rectangle is 32*scale in size and offset, giving (16,16,16,16) at scale 0.5.
        /// </summary>
        public void Draw(SpriteBatch sprite, Vector2 scroll, float scale, Texture2D nullTexture, Color color, float gridSize, SpriteSheet spriteSheet, bool isDebugOn)
        {
            Rectangle movingPlatformLineTexture = new Rectangle();
            movingPlatformLineTexture.X = (int)(32 * scale);
            movingPlatformLineTexture.Y = (int)(32 * scale);
            movingPlatformLineTexture.Width = (int)(32 * scale);
            movingPlatformLineTexture.Height = (int)(32 * scale);
            
            
            // Normal Drawing Position
            base.Draw(sprite, scroll, scale, nullTexture, color, spriteSheet);

            // Draw line to end point
            if (m_endPoint.X != -1 && m_endPoint.Y != -1)
            {
                DrawLineBetweenLocationAndEndPoint(sprite, scroll, scale, nullTexture, color, gridSize, movingPlatformLineTexture, spriteSheet);
            }
        }

        private void DrawLineBetweenLocationAndEndPoint(SpriteBatch sprite, Vector2 scroll, float scale, Texture2D nullTexture, Color color, float gridSize, Rectangle source, SpriteSheet spriteSheet)
        {
            List<Vector2> points = new List<Vector2>();
            // The start point is the sprite centre: the location plus half the sprite sheet source
            // size (halves rounded down), then scaled. The end point is scaled as it is, so the
            // line ends at its exact position rather than at a centre.
            points.Add((m_location + new Vector2(spriteSheet.SourceRectangle(m_template.SpriteSheetIndex).Width/2, spriteSheet.SourceRectangle(m_template.SpriteSheetIndex).Height/2)) * scale);
            points.Add(m_endPoint * scale);
            Color clr = new Color();
            Vector2 newPoint = Vector2.Zero;
            // Each point gets a large dot, and 20 small dots are drawn only between point j and
            // j+1, so two points give one dotted run.
            for (int j = 0; j < points.Count; j++)
            {
                Vector2 startNewPoint = points[j] - scroll;
                clr = Color.Yellow;
                sprite.Draw(nullTexture, startNewPoint, source, clr, 0.0f, Vector2.Zero, .15f, SpriteEffects.None, 0);
                if (j != points.Count - 1)
                {
                    for (int i = 0; i < 20; i++) // 20 dots for each segment
                    {
                        newPoint = points[j + 1] - scroll;
                        Vector2 direction = (newPoint - startNewPoint) * ((float)i / 20) + startNewPoint;
                        // Create the color for the pixel
                        Color bubbleColor = new Color(255, 255, 255, 90);
                        sprite.Draw(nullTexture, direction, source, clr, 0.0f, Vector2.Zero, .08f, SpriteEffects.None, 0);
                    }
                }
            }

        }

        /// <summary>
        /// Prints seven half-size lines spaced 10 pixels apart; startPosition is a copy, so the
        /// caller's value is unchanged.
        /// </summary>
        public override void DrawDebugText(SpriteBatch sprite, SpriteFont font, Vector2 startPosition)
        {
            sprite.DrawString(font, "Location: " + m_location.ToString(), startPosition, Color.White, 0, Vector2.Zero, .5f, SpriteEffects.None, 0);
            startPosition.Y += 10;
            sprite.DrawString(font, "Type: " + GetType().ToString(), startPosition, Color.White, 0, Vector2.Zero, .5f, SpriteEffects.None, 0);
            startPosition.Y += 10;
            sprite.DrawString(font, "Name: " + this.Template.Name, startPosition, Color.White, 0, Vector2.Zero, .5f, SpriteEffects.None, 0);
            startPosition.Y += 10;
            sprite.DrawString(font, "Flag: " + this.Template.Flag, startPosition, Color.White, 0, Vector2.Zero, .5f, SpriteEffects.None, 0); 
            startPosition.Y += 10;
            sprite.DrawString(font, "Rotation: " + this.RotationValue, startPosition, Color.White, 0, Vector2.Zero, .5f, SpriteEffects.None, 0); 
            startPosition.Y += 10;
            sprite.DrawString(font, "Velocity: " + this.Velocity, startPosition, Color.White, 0, Vector2.Zero, .5f, SpriteEffects.None, 0); 
            startPosition.Y += 10;
            sprite.DrawString(font, "EndPoint: " + this.EndPoint, startPosition, Color.White, 0, Vector2.Zero, .5f, SpriteEffects.None, 0); 
            startPosition.Y += 10; 
        }

    }
}
