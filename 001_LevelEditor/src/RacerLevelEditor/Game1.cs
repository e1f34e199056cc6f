using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RacerLevelEditor
{
    /// <summary>
    /// Starts the level editor: a 1280x720 window that runs the EditorGUI
    /// </summary>
    public class Game1 : Game
    {
        private readonly int SCREEN_WIDTH = 1280;
        private readonly int SCREEN_HEIGHT = 720;

        private GraphicsDeviceManager m_graphics;
        private SpriteBatch m_spriteBatch;
        private EditorGUI m_editorGUI;

        public Game1()
        {
            m_graphics = new GraphicsDeviceManager(this);
            m_graphics.PreferredBackBufferWidth = SCREEN_WIDTH;
            m_graphics.PreferredBackBufferHeight = SCREEN_HEIGHT;

            //the asset names in the code start below the built content folder ("Content/LeftArrow", "SharedContent/TrackList")
            Content.RootDirectory = "Content";
            IsMouseVisible = true;

            //one update a draw: the context window's buttons read the click while drawing, from a flag that lasts one update
            IsFixedTimeStep = false;
        }

        protected override void LoadContent()
        {
            //levels are read from and written to data/PATH.mtg
            Directory.CreateDirectory("data");

            m_spriteBatch = new SpriteBatch(GraphicsDevice);
            m_editorGUI = new EditorGUI(Content, m_spriteBatch, SCREEN_WIDTH, SCREEN_HEIGHT,
                GraphicsDevice.Adapter.CurrentDisplayMode.Width, GraphicsDevice.Adapter.CurrentDisplayMode.Height);
            m_editorGUI.LoadContent();
            m_editorGUI.SetSelectedBackground();
        }

        protected override void Update(GameTime gameTime)
        {
            m_editorGUI.Update(gameTime);

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.CornflowerBlue);

            m_editorGUI.Draw();

            base.Draw(gameTime);
        }
    }
}
