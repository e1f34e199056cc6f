/*
 * Checks that a CharDef written to the data folder reads back the same. One test fills the first
 * two animations and frames and compares them after a round trip; the other writes a new
 * definition. Both write and read the same data file, and tests in one xUnit collection do not run
 * in parallel.
 */
using System.IO;
using Microsoft.Xna.Framework;
using RacerCharacterEditor;
using Xunit;

namespace RacerTests
{
    [Collection("Editor")]
    public class CharacterEditorTests
    {
        // as the character editor's Game1 does: a new, initialized CharDef
        static CharDef NewCharDef()
        {
            CharDef charDef = new CharDef();
            charDef.Initialize();
            // Write needs the data folder to exist.
            Directory.CreateDirectory("data");
            return charDef;
        }

        [Fact]
        public void CharacterIsWrittenAndReadBack()
        {
            CharDef written = NewCharDef();
            written.SpriteSheetNames.Add("SharedContent\\Characters\\Body");
            written.SpriteSheetName = "Body";
            written.WheelWidth = 48;
            written.BodyHeight = 96;
            for (int i = 0; i < 2; i++)
            {
                Animation animation = written.Animations[i];
                animation.Name = "animation" + i;
                animation.IsLooping = i == 0;
                // Loop A, loop B and the looping flag differ per index, so a swapped animation
                // would fail the compare.
                animation.KeyFrameLoopA = i;
                animation.KeyFrameLoopB = i + 2;
                animation.KeyFrames[1].FrameReference = i;
                animation.KeyFrames[1].Duration = 10 + i;
                animation.KeyFrames[1].Scripts[2] = "play sound" + i;

                Frame frame = written.Frames[i];
                frame.m_name = "frame" + i;
                frame.ArrayPart[3].m_location = new Vector2(i, -4);
                frame.ArrayPart[3].Rotation = 0.5f;
                frame.ArrayPart[3].m_scaling = new Vector2(2, 3);
                frame.ArrayPart[3].Flip = 1;
                frame.ArrayPart[3].SpriteSheet = "Body";
                frame.ArrayPart[3].SpriteName = "wheel" + i;
            }
            written.Write(null);

            CharDef read = NewCharDef();
            read.Read(true);

            Assert.Equal(written.SpriteSheetNames, read.SpriteSheetNames);
            Assert.Equal("Body", read.SpriteSheetName);
            // WheelHeight and BodyWidth are never set, so the expected 64 and 128 are the values a
            // new definition read back gives them.
            Assert.Equal(new[] { 48, 64, 96, 128 }, new[] { read.WheelWidth, read.WheelHeight, read.BodyHeight, read.BodyWidth });
            // Index 2 was left untouched, so the third pass compares slots that were never
            // changed.
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(written.Animations[i].Name, read.Animations[i].Name);
                Assert.Equal(written.Animations[i].IsLooping, read.Animations[i].IsLooping);
                Assert.Equal(written.Animations[i].KeyFrameLoopA, read.Animations[i].KeyFrameLoopA);
                Assert.Equal(written.Animations[i].KeyFrameLoopB, read.Animations[i].KeyFrameLoopB);
                Assert.Equal(written.Animations[i].KeyFrames[1].FrameReference, read.Animations[i].KeyFrames[1].FrameReference);
                Assert.Equal(written.Animations[i].KeyFrames[1].Duration, read.Animations[i].KeyFrames[1].Duration);
                // Scripts is compared whole, so every script slot must read back, not only the one
                // that was set.
                Assert.Equal(written.Animations[i].KeyFrames[1].Scripts, read.Animations[i].KeyFrames[1].Scripts);

                Part writtenPart = written.Frames[i].ArrayPart[3], readPart = read.Frames[i].ArrayPart[3];
                Assert.Equal(written.Frames[i].m_name, read.Frames[i].m_name);
                Assert.Equal(writtenPart.m_location, readPart.m_location);
                Assert.Equal(writtenPart.Rotation, readPart.Rotation);
                Assert.Equal(writtenPart.m_scaling, readPart.m_scaling);
                Assert.Equal(writtenPart.Flip, readPart.Flip);
                Assert.Equal(writtenPart.SpriteSheet, readPart.SpriteSheet);
                Assert.Equal(writtenPart.SpriteName, readPart.SpriteName);
            }
        }

        [Fact]
        public void NewCharacterIsWritten()
        {
            // Writing an untouched definition must succeed and read back with an empty sheet name
            // and the path CHAR.
            NewCharDef().Write(null);

            CharDef read = NewCharDef();
            read.Read(true);
            Assert.Equal("", read.SpriteSheetName);
            Assert.Equal("CHAR", read.Path);
        }
    }
}
