/*
 * Wraps a SpriteBatch and a SpriteFont to draw strings and small icon buttons for the editor GUI,
 * with a settable default colour and scale. Overloads that take a bool either open and close the
 * batch themselves (true) or draw into a batch the caller has already begun (false). DrawClickText
 * and DrawButton also hit-test the mouse against what they draw, highlight on hover and report a
 * click.
 */
#region Using Statements...
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace RacerLevelEditor
{
    public class Text
    {
        #region Private Variables...
        private SpriteFont m_font;
		private SpriteBatch m_sprite;
        private float m_size = 1.0f;
        private Color m_color = Color.White;
        #endregion

		public Text(SpriteBatch sprite, SpriteFont font)
		{
			m_font = font;
			m_sprite = sprite;
		}

        #region Properties...
        public float Size
        {
            get { return m_size; }
            set { m_size = value; }
        }

        public Color Color
        {
            get { return m_color; }
            set { m_color = value; }
        }
        #endregion

		public void DrawText(float x, float y, string text, float scale, bool spriteBatch)
		{
			// true routes to the overload with its own Begin/End; false assumes the caller is
			// already between Begin and End.
			if (spriteBatch)
			{
				DrawText(x, y, text, scale);
			}
			else
			{
				m_sprite.DrawString(m_font, text, new Vector2(x, y), m_color, 0, Vector2.Zero, scale, SpriteEffects.None, 1);
			}
		}

		public void DrawText(float x, float y, string text, bool spriteBatch)
		{
			if (spriteBatch)
			{
				DrawText(x, y, text);
			}
			else
			{
				m_sprite.DrawString(m_font, text, new Vector2(x, y), m_color, 0, Vector2.Zero, m_size, SpriteEffects.None, 1);
			}
		}

        public void DrawText(float x, float y, string text)
        {
			// XNA rejects a second Begin before End, so this overload must not be called while the
			// shared batch is open.
			m_sprite.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
            m_sprite.DrawString(m_font, text, new Vector2(x, y), m_color, 0, Vector2.Zero, m_size, SpriteEffects.None, 1);
			m_sprite.End();
		}

        public void DrawText(float x, float y, string text, float scale)
        {
			m_sprite.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
			m_sprite.DrawString(m_font, text, new Vector2(x, y), m_color, 0, Vector2.Zero, scale, SpriteEffects.None, 1);
			m_sprite.End();
        }

        public Boolean DrawClickText(float x, float y, string text, float mouseX, float mouseY, Boolean mouseClick = false)
        {
            // Uses white as the text colour.
            return DrawClickText(x, y, text, mouseX, mouseY, Color.White, mouseClick);
        }

        /// <summary>
        /// The configured colour is saved at the start and restored at the end, so the hover red
        /// does not stay. The hit box uses strict inequalities against the measured string
        /// multiplied by Size, so a mouse exactly on an edge counts as outside. Returns true only
        /// when the mouse is over the text and mouseClick is set.
        /// </summary>
        public Boolean DrawClickText(float x, float y, string text, float mouseX, float mouseY, Color textColor, Boolean mouseClick)
        {
            Color configuredColor = m_color;
            m_color = textColor;
            Boolean retVal = false;

            if ((mouseX > x && mouseY > y) &&
                 (mouseX < x + m_font.MeasureString(text).X * m_size && mouseY < y + m_font.MeasureString(text).Y * m_size))
            {
                m_color = Color.Red;
                
                if (mouseClick)
                {
                    retVal = true;
                }
            }

            // Draws through the self-batching overload, so this method also must not run inside an
            // open batch.
            DrawText(x, y, text);
            m_color = configuredColor;

            return retVal;
        }

		/// <summary>
		/// Draws the texture stretched into a 16x16 box at (x,y). On hover the box grows one pixel
		/// in each direction, so x=10, y=20 becomes (9,19,18,18). Rectangle.Contains counts the
		/// left and top edges but not the right and bottom ones. A click counts only while the
		/// mouse is over the button. With spriteBatch false, it draws into the caller's open batch.
		/// </summary>
		public Boolean DrawButton(Texture2D texture, int x, int y, int mouseX, int mouseY, Boolean mouseClick, Boolean spriteBatch)
		{
			if (spriteBatch)
			{
				return DrawButton(texture, x, y, mouseX, mouseY, mouseClick);
			}

			Boolean retVal = false;
			Rectangle sourceRect = new Rectangle(0, 0, texture.Width, texture.Height);
			Rectangle destRect = new Rectangle(x, y, 16, 16);

			if (destRect.Contains(mouseX, mouseY))
			{
				destRect.X -= 1;
				destRect.Y -= 1;
				destRect.Width += 2;
				destRect.Height += 2;

				if (mouseClick)
				{
					retVal = true;
				}
			}

			m_sprite.Draw(texture, destRect, sourceRect, Color.White);

			return retVal;
		}

        public Boolean DrawButton(Texture2D texture, int x, int y, int mouseX, int mouseY, Boolean mouseClick)
        {
            Boolean retVal = false;
            Rectangle sourceRect = new Rectangle(0, 0, texture.Width, texture.Height);
            Rectangle destRect = new Rectangle(x, y, 16, 16);
            
            if (destRect.Contains(mouseX, mouseY))
            {
                destRect.X -= 1;
                destRect.Y -= 1;
                destRect.Width += 2;
                destRect.Height += 2;

                if (mouseClick)
                {
                    retVal = true;
                }
            }

			// Same hit test and hover growth as the other overload, wrapped in its own Begin/End.
			m_sprite.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
			m_sprite.Draw(texture, destRect, sourceRect, Color.White);
			m_sprite.End();

            return retVal;
        }
    }
}
