#region Using Statements...
using System;

using RacerCustomPipelineRuntime;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace RacerLevelEditor
{
    /// <summary>
    /// A jet that pushes the racer along its beam
    /// </summary>
    public class JetEngine : SpecialSegment
    {
        #region Constants...
        /// <summary>
        /// Step applied to both beam factors. The shorten and narrow methods also use it as the
        /// minimum.
        /// </summary>
        private const float BEAM_STEP = 0.25f;
        #endregion

        #region Private Variables...
        private Polygon m_poly;
        #endregion

        #region Accessors...
        /// <summary>
        /// The area of the beam
        /// </summary>
        public Polygon Polygon
        {
            get { return m_poly; }
            set { m_poly = value; }
        }
        #endregion

        #region Properties...
        public float Force { get; set; }

        /// <summary>
        /// The direction of the beam
        /// </summary>
        public Vector2 JetRotation { get; set; }

        /// <summary>
        /// The middle of the engine
        /// </summary>
        public Vector2 Center { get; set; }

        /// <summary>
        /// How far from the center, along the jet rotation, the beam starts
        /// </summary>
        public float Offset { get; set; }

        /// <summary>
        /// The width of the beam against the height of the engine
        /// </summary>
        public float WidthFactor { get; set; }

        /// <summary>
        /// The length of the beam against the width of the engine
        /// </summary>
        public float LengthFactor { get; set; }

        public bool IsBeingUpdated { get; set; }
        #endregion

        #region Constructors...
        public JetEngine(Template template, float rotation)
            : base(template, rotation)
        {
            m_segmentType = Template.SpecialSegmentType.JetEngine;
            Force = 0;
            WidthFactor = 1;
            LengthFactor = 1;
            // Starts the beam at the engine's edge on the side the rotation points to.
            Offset = Width / 2.0f;
            // Builds the beam at unit scale so Polygon is set before the first Update.
            UpdateZone(1.0f);
        }
        #endregion

        #region Public Methods...
        public void LengthenBeam()
        {
            LengthFactor += BEAM_STEP;
        }

        public void ShortenBeam()
        {
            // Never drops below one step, so the beam keeps a positive length: 0.25 stays 0.25.
            LengthFactor = Math.Max(BEAM_STEP, LengthFactor - BEAM_STEP);
        }

        public void WidenBeam()
        {
            WidthFactor += BEAM_STEP;
        }

        public void NarrowBeam()
        {
            WidthFactor = Math.Max(BEAM_STEP, WidthFactor - BEAM_STEP);
        }
        #endregion

        #region Overriden Methods...
        public override void Update(GameTime gameTime, float scale)
        {
            // Rebuilt every update so moves, turns and factor changes reach the beam.
            UpdateZone(scale);
        }

        public override void UpdateZone(float scale)
        {
            // Unit vector for m_rotation in radians.
            JetRotation = new Vector2((float)Math.Cos(m_rotation), (float)Math.Sin(m_rotation));

            //a dragged engine is still at screen scale
            Center = (IsDragged ? m_location / scale : m_location) + new Vector2(Width, Height) / 2;

            //build the beam at the origin, then turn it and move it to where it starts
            float halfBeamWidth = Height * WidthFactor / 2;
            // With Width 64, Height 32 and both factors at 1, the beam spans (0,-16) to (64,16)
            // before scaling. It lies along +X and is centred on the axis.
            m_poly = new Polygon(new Vector2(0, -halfBeamWidth) * scale, new Vector2(Width * LengthFactor, halfBeamWidth) * scale);
            // Center is unscaled, so the start point is scaled here to match the scaled polygon.
            m_poly.Transform((Center + JetRotation * Offset) * scale, m_rotation);
        }

        public override void Draw(SpriteBatch sprite, Vector2 scroll, float scale, Texture2D nullTexture, Color color, float gridSize, SpriteSheet spriteSheet)
        {
            base.Draw(sprite, scroll, scale, nullTexture, color, spriteSheet);

            //draw the outline of the beam
            Rectangle sourceRectangle = new Rectangle((int)(gridSize * scale), (int)(gridSize * scale), (int)gridSize, (int)gridSize);
            for (int i = 0; i < m_poly.Vertices.Length; i++)
            {
                Vector2 currentPoint = m_poly.Vertices[i] - scroll;
                // The modulo wraps the last vertex back to the first, closing the outline.
                Vector2 nextPoint = m_poly.Vertices[(i + 1) % m_poly.Vertices.Length] - scroll;
                sprite.Draw(nullTexture, currentPoint, sourceRectangle, color, 0, Vector2.Zero, 0.15f, SpriteEffects.None, 0);

                // Twenty small dots per edge. j stops at 19, so the next vertex gets its larger
                // dot from the next pass.
                for (int j = 0; j < 20; j++)
                {
                    Vector2 pointBetweenPoints = (nextPoint - currentPoint) * (j / 20f) + currentPoint;
                    sprite.Draw(nullTexture, pointBetweenPoints, sourceRectangle, color, 0, Vector2.Zero, .08f, SpriteEffects.None, 0);
                }
            }
        }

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

            //draw rotation
            sprite.DrawString(font, "Rotation: " + RotationValue, startPosition, Color.White,
                0, Vector2.Zero, .5f, SpriteEffects.None, 0);
            startPosition.Y += 10;

            //draw force
            sprite.DrawString(font, "Force: " + Force, startPosition, Color.White,
                0, Vector2.Zero, .5f, SpriteEffects.None, 0);
        }
        #endregion
    }
}
