/*
 * Loads each custom content type through the content manager the way the game does, prints what
 * was read to the console, and exits. All of the work happens in LoadContent, which runs once Run
 * has created the graphics device. Exit there then ends the loop, so Run returns.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RacerCustomPipelineRuntime;

namespace RacerCustomPipelineExample
{
    /// <summary>
    /// Loads a sprite sheet, a background, a background layer and the medal times the way the game does, prints them and exits
    /// </summary>
    class Program : Game
    {
        GraphicsDeviceManager m_graphics;

        Program()
        {
            //textures need a graphics device
            m_graphics = new GraphicsDeviceManager(this);
            // The asset names below are relative to Content.
            Content.RootDirectory = "Content";
        }

        protected override void LoadContent()
        {
            //sprite sheets
            SpriteSheet spriteSheet = Content.Load<SpriteSheet>("SharedContent/Tracks/TrackSheet");
            Console.WriteLine("SpriteSheet TrackSheet: " + spriteSheet.Type + ", " + spriteSheet.Count + " sprites: " + string.Join(", ", spriteSheet.SpriteNames));
            // Looks up jet_1 by name, then prints its rectangle both by name and by index, so the
            // two lookups can be compared.
            int jetIndex = spriteSheet.GetIndex("jet_1");
            Console.WriteLine("  jet_1 is sprite " + jetIndex + ": " + spriteSheet.SourceRectangle("jet_1") + "; sprite " + jetIndex + " is " +
                spriteSheet.GetName(jetIndex) + ": " + spriteSheet.SourceRectangle(jetIndex));

            //backgrounds and their layers
            Background background = Content.Load<Background>("SharedContent/Backgrounds/Sky");
            Console.WriteLine("Background Sky: texture " + background.BackTextureName + ", position " + background.BackTexturePosition +
                ", scroll speed " + background.BackScrollSpeed + ", scroll type " + background.BackScrollType);

            Background.LayerInformation layer = Content.Load<Background.LayerInformation>("SharedContent/Backgrounds/SkyClouds");
            Console.WriteLine("Layer SkyClouds: texture " + layer.m_textureName + ", position " + layer.m_position + ", repeat " +
                layer.m_repeatNumber + ", spacing " + layer.m_repeatSpacing + ", auto scroll " + layer.m_autoScroll);

            // The layer's texture name is itself an asset name, and the texture is loaded so the
            // layer can be laid out.
            Texture2D layerTexture = Content.Load<Texture2D>(layer.m_textureName);
            Vector2 initialScroll = new Vector2(16, 0);
            List<Rectangle> currentDestinations = new List<Rectangle>();
            List<Rectangle> origDestinations = new List<Rectangle>();
            // The Y of the repeat count is passed before its X, and both destination lists are
            // filled through ref, with a scroll of 16 in x.
            background.CalculateInitialDestinations((int)layer.m_repeatNumber.Y, (int)layer.m_repeatNumber.X, layer.m_position,
                layer.m_repeatSpacing, initialScroll, layerTexture, ref currentDestinations, ref origDestinations);
            Console.WriteLine("  " + layerTexture.Width + "x" + layerTexture.Height + " laid out with scroll " + initialScroll + ": " +
                string.Join(" ", currentDestinations));

            //medal times
            MedalTimes medalTimes = Content.Load<MedalTimes>("SharedContent/MedalTimes");
            // Each entry maps a level name to its list of times.
            foreach (KeyValuePair<string, List<float>> level in medalTimes.MedalTimesCollection)
            {
                Console.WriteLine("MedalTimes " + level.Key + ": " + string.Join(" ", level.Value));
            }
            Console.WriteLine("  GetMedalTime(\"maps\"): " + string.Join(" ", medalTimes.GetMedalTime("maps")));
            // Shows what GetMedalTime returns for a name that is not in the collection, printing
            // only its count.
            Console.WriteLine("  GetMedalTime(\"unknown\"): " + medalTimes.GetMedalTime("unknown").Count + " times");

            // Exit follows the printing, so the program closes once loading is done.
            Exit();
        }

        static void Main(string[] args)
        {
            using (Program program = new Program())
            {
                program.Run();
            }
        }
    }
}
