/*
 * xUnit tests that load built content through the shared editor game and check what the runtime
 * types report: sprite sheet lookups and pixels, background and layer fields, medal times, and the
 * tiled layout of background destinations. Each test runs its whole body inside m_editor.Do, so
 * content loading and texture creation happen through the fixture's game.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RacerCustomPipelineRuntime;
using Xunit;

namespace RacerTests
{
    /// <summary>
    /// Tests in the same xUnit collection share one fixture instance and are not run in parallel
    /// with each other.
    /// </summary>
    [Collection("Editor")]
    public class RuntimeTests
    {
        readonly EditorFixture m_editor;

        /// <summary>
        /// xUnit supplies the collection's EditorFixture here.
        /// </summary>
        public RuntimeTests(EditorFixture editor)
        {
            m_editor = editor;
        }

        [Fact]
        public void SpriteSheetLoadsItsPackedSprites()
        {
            m_editor.Do(() =>
            {
                SpriteSheet spriteSheet = m_editor.Game.Content.Load<SpriteSheet>("SharedContent\\Tracks\\TrackSheet");

                Assert.Equal(14, spriteSheet.Count);
                Assert.Equal(SpriteSheet.SpriteSheetType.Multi, spriteSheet.Type);
                Assert.Equal("straight_1", spriteSheet.SpriteNames[0]);
                // Index and name lookups must agree: index 5 maps to "jet_1" and back.
                Assert.Equal("jet_1", spriteSheet.GetName(5));
                Assert.Equal(5, spriteSheet.GetIndex("jet_1"));
                Assert.Equal(new Rectangle(512, 0, 64, 32), spriteSheet.SourceRectangle("jet_1"));
                Assert.Equal(spriteSheet.SourceRectangle("jet_1"), spriteSheet.SourceRectangle(5));

                //the jet image is orange where its rectangle says it is
                Color[] pixels = new Color[64 * 32];
                // The buffer holds exactly 64 by 32 pixels, matching the size of the jet source
                // rectangle.
                spriteSheet.Texture.GetData(0, spriteSheet.SourceRectangle(5), pixels, 0, pixels.Length);
                Assert.All(pixels, pixel => Assert.Equal(new Color(255, 140, 0), pixel));
            });
        }

        [Fact]
        public void BackgroundAndLayerLoadTheirValues()
        {
            m_editor.Do(() =>
            {
                Background background = m_editor.Game.Content.Load<Background>("SharedContent\\Backgrounds\\Sky");
                Assert.Equal("SharedContent/Backgrounds/SkyTexture", background.BackTextureName);
                Assert.Equal(Vector2.Zero, background.BackTexturePosition);
                Assert.Equal(0, background.BackScrollSpeed);
                Assert.Equal(Background.ScrollType.None, background.BackScrollType);

                // This asset path uses forward slashes, while the sprite sheet path uses
                // backslashes.
                Background.LayerInformation layer = m_editor.Game.Content.Load<Background.LayerInformation>("SharedContent/Backgrounds/SkyClouds");
                Assert.Equal("SharedContent/Backgrounds/CloudTexture", layer.m_textureName);
                Assert.Equal(new Vector2(0, 64), layer.m_position);
                Assert.Equal(new Vector2(2, 3), layer.m_repeatNumber);
                Assert.Equal(new Vector2(32, 16), layer.m_repeatSpacing);
                Assert.True(layer.m_autoScroll);
            });
        }

        [Fact]
        public void MedalTimesOfAKnownAndAnUnknownLevel()
        {
            m_editor.Do(() =>
            {
                MedalTimes medalTimes = m_editor.Game.Content.Load<MedalTimes>("SharedContent/MedalTimes");

                Assert.Equal(new List<float> { 30, 45, 60 }, medalTimes.GetMedalTime("maps"));
                // An unknown level yields an empty list rather than an exception.
                Assert.Empty(medalTimes.GetMedalTime("unknown"));
            });
        }

        [Fact]
        public void InitialDestinationsAreLaidOutInRowsAndColumns()
        {
            m_editor.Do(() =>
            {
                Texture2D texture = new Texture2D(m_editor.Game.GraphicsDevice, 20, 10);
                List<Rectangle> current = new List<Rectangle>();
                List<Rectangle> original = new List<Rectangle>();

                // With a 20x10 texture, the expected result is two rows of three. Columns step by
                // 20+5=25 and rows by 10+2=12, starting at (100-4, 50-1) = (96, 49).
                new Background().CalculateInitialDestinations(2, 3, new Vector2(100, 50), new Vector2(5, 2), new Vector2(4, 1),
                    texture, ref current, ref original);

                Assert.Equal(new[] {
                    new Rectangle(96, 49, 20, 10), new Rectangle(121, 49, 20, 10), new Rectangle(146, 49, 20, 10),
                    new Rectangle(96, 61, 20, 10), new Rectangle(121, 61, 20, 10), new Rectangle(146, 61, 20, 10) }, current);
                // Right after this call, both output lists hold the same rectangles.
                Assert.Equal(current, original);
            });
        }
    }
}
