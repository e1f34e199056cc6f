/*
 * Models a race checkpoint as a special map segment drawn as a dotted vertical line between
 * TopPoint and BottomPoint, both derived from the segment location. Constructing a checkpoint,
 * setting Location through a Checkpoint reference, or calling UpdateZone or Update rebuilds those
 * points. DrawLine reads the points after subtracting the scroll. Checkpoints compare, hash and
 * test equal by CheckPointNumber alone, so sorting orders them by number, while Identifier is a
 * separate counter-based id.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RacerCustomPipelineRuntime;
using RacerLevelEditor;

namespace RacerLevelEditor
{
    public class Checkpoint : SpecialSegment, IComparable<Checkpoint>, IEquatable<Checkpoint>
    {
        #region Constants

        /// <summary>
        /// Offsets and sizes in unscaled map units that place the line; UpdateZone and Update
        /// multiply them by the current scale before use.
        /// </summary>
        private const short CHECKPOINT_XOFFSET = 70;
        private const short CHECKPOINT_YOFFSET = 140;
        private const short CHECKPOINT_WIDTH = 50;
        private const short CHECKPOINT_HEIGHT = 62;

        #endregion //Constants

        #region Static Fields
        /// <summary>
        /// Counter shared by all checkpoints. Each constructor takes its current value as
        /// Identifier and then increments it, so the first checkpoint created gets 0.
        /// </summary>
        static int m_uniqueIdentifier;
        #endregion //Static Fields

        #region Fields
        /// <summary>
        /// Last scale passed to UpdateZone. The Location setter reuses it, so moving a checkpoint
        /// keeps the line at the current zoom.
        /// </summary>
        private float DrawScale = 1f;
        #endregion //Fields

        #region Properties

        public int MapSegmentIndex
        {
            get;
            set;
        }

        public int Identifier
        {
            get;
            set;
        }

        public int CheckPointNumber
        {
            get;
            set;
        }

        public Vector2 TopPoint
        {
            get;
            set; 
        }

        public Vector2 BottomPoint
        {
            get;
            set;
        }

        /// <summary>
        /// This hides rather than overrides the base property, so only assignments made through a
        /// Checkpoint-typed reference rebuild TopPoint and BottomPoint.
        /// </summary>
        public new Vector2 Location
        {
            get
            {
                return m_location;
            }
            set
            {
                m_location = value;
                UpdateZone(DrawScale);
            }
        }

        #endregion //Properties

        #region Methods

        /// <summary>
        /// Rotation is fixed at zero and the zone is first built at scale 1. The number is chosen
        /// by the caller and may repeat, and two checkpoints with the same number count as equal.
        /// </summary>
        public Checkpoint(Template template, int number, int layer) : base(template, MapSegment.Rotation.Rotate0)
        {
            this.CheckPointNumber = number;
            this.Identifier = Checkpoint.m_uniqueIdentifier++;
            m_segmentType = RacerLevelEditor.Template.SpecialSegmentType.Checkpoint;
            this.Layer = layer;
            UpdateZone(this.DrawScale);
        }

        /// <summary>
        /// Runs the three-argument constructor first, which builds the zone at scale 1, then
        /// rebuilds it at the given scale.
        /// </summary>
        public Checkpoint(Template template, int number, int layer, float scale) : this(template, number, layer)
        {
            DrawScale = scale;
            UpdateZone(scale);
        }

        /// <summary>
        /// Equality ignores Identifier and location. A null argument throws NullReferenceException
        /// when its number is read.
        /// </summary>
        public bool Equals(Checkpoint checkpoint)
        {
            if (checkpoint.CheckPointNumber == this.CheckPointNumber)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            return this.CheckPointNumber.GetHashCode();
        }

        /// <summary>
        /// Orders checkpoints ascending by CheckPointNumber, so List.Sort puts checkpoint 1 before
        /// 2. Equal numbers compare as 0.
        /// </summary>
        public int CompareTo(Checkpoint checkpoint)
        {
            if (this.CheckPointNumber < checkpoint.CheckPointNumber)
            {
                return -1;
            }
            else if (this.CheckPointNumber > checkpoint.CheckPointNumber)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// This overload draws nothing; a checkpoint appears only through the overload that takes a
        /// grid size.
        /// </summary>
        public override void Draw(SpriteBatch sprite, Vector2 scroll, float scale, Texture2D nullTexture, Color color, SpriteSheet spriteSheet)
        {
            
        }

        public override void Draw(SpriteBatch sprite, Vector2 scroll, float scale, Texture2D nullTexture, Color color, float gridSize, SpriteSheet spriteSheet)
        {
            DrawLine(sprite, scroll, scale, nullTexture, gridSize, color);
        }

        /// <summary>
        /// startPosition is a copy, so the 10-pixel steps only space these two lines and do not
        /// move the caller's position.
        /// </summary>
        public override void DrawDebugText(SpriteBatch sprite, SpriteFont font, Vector2 startPosition)
        {
            sprite.DrawString(font, "Location: " + m_location.ToString(), startPosition, Color.White, 0, Vector2.Zero, .5f, SpriteEffects.None, 0);
            startPosition.Y += 10;
            sprite.DrawString(font, "Type: " + GetType().ToString(), startPosition, Color.White, 0, Vector2.Zero, .5f, SpriteEffects.None, 0);
            startPosition.Y += 10;
        }

        /// <summary>
        /// Worked example with location (100,200) and scale 0.5: the scaled location is (50,100)
        /// and the X offset gives 85. TopPoint is then (97.5, 10) and BottomPoint (97.5, 201). The
        /// line sits at the horizontal centre of the checkpoint width, 180 units above and 202
        /// below the location before scaling.
        /// </summary>
        public override void UpdateZone(float scale)
        {
            DrawScale = scale;
            Vector2 scaledLocation = m_location * scale;
            Vector2 offsetLocation = new Vector2(scaledLocation.X + CHECKPOINT_XOFFSET * scale, scaledLocation.Y);
            this.TopPoint = new Vector2(offsetLocation.X + CHECKPOINT_WIDTH * scale / 2, offsetLocation.Y - 180 * scale);
            this.BottomPoint = new Vector2(this.TopPoint.X, offsetLocation.Y + (CHECKPOINT_HEIGHT + CHECKPOINT_YOFFSET) * scale);
        }

        /// <summary>
        /// Unlike UpdateZone, this uses the unscaled location with only the offsets scaled, and it
        /// does not store the scale.
        /// </summary>
        public override void Update(GameTime gameTime, float scale)
        {
            Vector2 offsetLocation = new Vector2(m_location.X + CHECKPOINT_XOFFSET, m_location.Y);
            this.TopPoint = new Vector2(offsetLocation.X + CHECKPOINT_WIDTH * scale / 2, offsetLocation.Y - 180 * scale / 2);
            this.BottomPoint = new Vector2(this.TopPoint.X, offsetLocation.Y + (CHECKPOINT_HEIGHT + CHECKPOINT_YOFFSET) * scale);
        }

        private void DrawLine(SpriteBatch sprite, Vector2 scroll, float scale, Texture2D nullTexture, float gridSize, Color trackColor)
        {
            
            // Source rectangle in nullTexture that starts at gridSize*scale and is gridSize wide;
            // with gridSize 32 and scale 0.5 it is (16,16,32,32).
            Rectangle rect = new Rectangle((int)(gridSize * scale), (int)(gridSize * scale), (int)gridSize, (int)gridSize);
            Vector2 newPoint = Vector2.Zero;
            Vector2 startNewPoint = TopPoint - scroll;

            Color clr = Color.Yellow;
            sprite.Draw(nullTexture, startNewPoint , rect, trackColor, 0.0f, Vector2.Zero, .15f, SpriteEffects.None, 0);
            // Draws twenty small dots at fractions 0, 0.05 … 0.95 of the way from top to bottom.
            // For top (0,0) and bottom (0,200) they fall at y 0, 10 … 190, and the large end dot
            // drawn next covers 200.
            for (int i = 0; i < 20; i++)
            {
                newPoint = BottomPoint - scroll;
                Vector2 direction = (newPoint - startNewPoint) * ((float)i / 20) + startNewPoint;
                Color bubbleColor = new Color(255, 255, 255, 90);
                sprite.Draw(nullTexture, direction, rect, trackColor, 0.0f, Vector2.Zero, .08f, SpriteEffects.None, 0);
            }
            startNewPoint = BottomPoint - scroll;
            clr = Color.Yellow;
            sprite.Draw(nullTexture, startNewPoint, rect, trackColor, 0.0f, Vector2.Zero, .15f, SpriteEffects.None, 0);
        }

        #endregion // Methods
    }
}
