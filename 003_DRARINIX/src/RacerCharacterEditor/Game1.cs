/*
 * Loads the character definition at start, shows in the title how many animations and frames have
 * names, and writes the definition on Ctrl+S. The keyboard state is kept from one update to the
 * next, so holding S saves only once.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace RacerCharacterEditor
{
    /// <summary>
    /// Starts the character editor: reads the character definition data/PATH.zmx when it exists, and Ctrl+S writes it
    /// </summary>
    public class Game1 : Game
    {
        GraphicsDeviceManager m_graphics;
        CharDef m_charDef;
        KeyboardState m_previousKeyboardState;

        public Game1()
        {
            m_graphics = new GraphicsDeviceManager(this);
            IsMouseVisible = true;
        }

        protected override void Initialize()
        {
            m_charDef = new CharDef();
            m_charDef.Initialize();

            // Without a saved file, the definition keeps the state Initialize gave it.
            if (File.Exists("data/" + m_charDef.Path + ".zmx"))
            {
                m_charDef.Read(true);
            }

            // Only slots with a nonempty name are counted.
            int animations = 0;
            foreach (Animation animation in m_charDef.Animations)
            {
                if (animation.Name.Length > 0)
                    animations++;
            }

            int frames = 0;
            foreach (Frame frame in m_charDef.Frames)
            {
                if (frame.m_name.Length > 0)
                    frames++;
            }

            Window.Title = "RacerCharacterEditor - " + m_charDef.Path + ": " + animations + " animations, " + frames + " frames";

            base.Initialize();
        }

        protected override void Update(GameTime gameTime)
        {
            KeyboardState keyboardState = Keyboard.GetState();

            // Saving triggers on the update where S goes down while either Ctrl is held. The first
            // update compares against a default state, in which every key is up.
            if ((keyboardState.IsKeyDown(Keys.LeftControl) || keyboardState.IsKeyDown(Keys.RightControl)) &&
                keyboardState.IsKeyDown(Keys.S) && m_previousKeyboardState.IsKeyUp(Keys.S))
            {
                //CharDef.Write needs the data folder
                Directory.CreateDirectory("data");
                m_charDef.Write(Content);
            }

            m_previousKeyboardState = keyboardState;

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.CornflowerBlue);

            base.Draw(gameTime);
        }
    }
}
