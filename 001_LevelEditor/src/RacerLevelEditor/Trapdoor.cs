using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RacerCustomPipelineRuntime;

namespace RacerLevelEditor
{
	/// <summary>
	/// Extends the special segment class to implement trapdoors that close again after a delay.
	/// </summary>
	public class Trapdoor : SpecialSegment
	{
		/// <summary>
		/// Only OpenNoProximity counts down toward closing; OpenProximity holds the door open and
		/// Closed does nothing in UpdateState.
		/// </summary>
		public enum State
		{
			OpenProximity,
			OpenNoProximity,
			Closed,
		}

		/// <summary>
		/// Delay in milliseconds: 2000 ms is about 125 updates at 16 ms each.
		/// </summary>
		float m_timeToClose = 2000;
		float m_currentTimeToClose;

		public State CurrentState { get; set; }

		/// <summary>
		/// Constructor for the class.
		/// </summary>
		/// <param name="template"> The template used to construct the base special segment. </param>
		public Trapdoor(Template template)
			: base(template, MapSegment.Rotation.Rotate0)
		{
			CurrentState = State.Closed;
			m_currentTimeToClose = m_timeToClose;
			m_segmentType = Template.SpecialSegmentType.Trapdoor;
		}

		/// <summary>
		/// Updates the state of this segment.
		/// </summary>
		/// <param name="gameTime"> The game's current time. </param>
		public override void UpdateState(GameTime gameTime)
		{
			base.UpdateState(gameTime);

			if (CurrentState == State.OpenNoProximity)
			{
				m_currentTimeToClose -= gameTime.ElapsedGameTime.Milliseconds;
				// Uses <= because a frame's elapsed time can step past zero.
				if (m_currentTimeToClose <= 0)
				{
					CurrentState = State.Closed;
					// Reset here so the next opening waits the full delay again.
					m_currentTimeToClose = m_timeToClose;
				}
			}
			else if (CurrentState == State.OpenProximity)
			{
				// While in proximity the countdown is held at the full delay, so closing waits the
				// whole delay after proximity ends, not the remainder.
				m_currentTimeToClose = m_timeToClose;
			}
		}

		/// <summary>
		/// Draws the segment.
		/// </summary>
		/// <param name="sprite"> The sprite batch to draw with. </param>
		/// <param name="scroll"> The gui's current scroll values. </param>
		/// <param name="scale"> The current scale to draw the segments at. </param>
		/// <param name="nullTexture"> The "null" texture to draw if there is a texture error. </param>
		/// <param name="color"> The color to draw the segment. </param>
		/// <param name="gridSize"> The size of the grid. </param>
		/// <param name="spriteSheet"> The spritesheet to get the texture data from. </param>
		public override void Draw(SpriteBatch sprite, Vector2 scroll, float scale, Texture2D nullTexture, Color color, float gridSize, SpriteSheet spriteSheet)
		{
			base.Draw(sprite, scroll, scale, nullTexture, color, spriteSheet);
		}

		/// <summary>
		/// Temporary location for debug draw, since we won't have special segments that have separate debug data in this iteration.
		/// </summary>
		/// <param name="sprite"> The sprite batch to draw with. </param>
		/// <param name="font"> The font to draw the text with. </param>
		/// <param name="startPosition"> The position to start drawing the text. </param>
		public override void DrawDebugText(SpriteBatch sprite, SpriteFont font, Vector2 startPosition)
		{
			//draw segment information (location)
			sprite.DrawString(font, "Location: " + m_location.ToString(), startPosition, Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);
			// Advances 10 pixels per line to suit the 0.5 text scale.
			startPosition.Y += 10;
			//draw segment information (name)
			sprite.DrawString(font, "Name: " + Template.Name, startPosition, Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);
			startPosition.Y += 10;
			//draw segment information (type)
			sprite.DrawString(font, "Type: " + Template.Flag, startPosition, Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);
			startPosition.Y += 10;
		}
	}
}
