using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using RacerLevelEditor;
using Xunit;

namespace RacerTests
{
    [Collection("Editor")]
    public class LevelEditorTests
    {
        readonly EditorFixture m_editor;

        public LevelEditorTests(EditorFixture editor)
        {
            m_editor = editor;
        }

        Map Map
        {
            get { return m_editor.Gui.Map; }
        }

        // picks a template up as the palette does, moves it to location and clicks the grid; returns its segment index
        int Drop(string templateName, Vector2 location)
        {
            m_editor.MapEditor.Pickup(m_editor.TemplateIndex(templateName), MapSegment.Rotation.Rotate0, SpriteEffects.None, false);
            int segment = (int)EditorFixture.Field(m_editor.MapEditor, "m_mouseDragTemplate");
            Map.MapSegments[m_editor.Gui.CurrentLayer, segment].m_location = location;
            m_editor.MapEditor.ProcessGrid();
            return segment;
        }

        [Fact]
        public void DroppedSegmentIsSavedAndLoadedBack()
        {
            m_editor.Do(() =>
            {
                int segment = Drop("straight_1", new Vector2(100, 70));

                Assert.Equal(new Vector2(96, 64), Map.MapSegments[0, segment].m_location);
                Assert.False(Map.MapSegments[0, segment].IsDragged);

                Map.PlayerStartInformation = new Map.PlayerStart(new Vector2(120, 80), new Vector2(0, -1));
                Map.SaveLevel();
                Map.LoadLevel(Map.Path);

                Assert.Equal("straight_1", Map.MapSegments[0, segment].Template.Name);
                Assert.Equal(new Vector2(96, 64), Map.MapSegments[0, segment].m_location);
                Assert.Equal(segment, Map.Grid.GetGridValue(6, 3));
                Assert.Equal(new Vector2(120, 80), Map.PlayerStartInformation.m_location);
            });
        }

        [Fact]
        public void SegmentIsRefusedOnTakenCellsAndOffTheGrid()
        {
            m_editor.Do(() =>
            {
                int placed = Drop("straight_1", new Vector2(640, 640));

                int overlapping = Drop("curve_1", new Vector2(704, 608));
                Assert.True(Map.MapSegments[0, overlapping].IsDragged);
                m_editor.MapEditor.DeleteSegment();

                int offTheGrid = Drop("curve_1", new Vector2(-64, 0));
                Assert.True(Map.MapSegments[0, offTheGrid].IsDragged);
                m_editor.MapEditor.DeleteSegment();

                Assert.Equal(placed, Map.Grid.GetGridValue(22, 21));
                Assert.Null(Map.MapSegments[0, overlapping]);
            });
        }

        [Fact]
        public void KeysHandFocusToThePlacementStatesAndBack()
        {
            m_editor.Do(() =>
            {
                GUIState warpZoneState = (GUIState)EditorFixture.Field(m_editor.MapEditor, "m_warpZonePlacementState");

                m_editor.Press(Keys.W);
                Assert.True(warpZoneState.HasFocus);
                Assert.False(m_editor.MapEditor.HasFocus);

                m_editor.Press(Keys.Delete);
                Assert.False(warpZoneState.HasFocus);
                Assert.True(m_editor.MapEditor.HasFocus);
            });
        }

        [Fact]
        public void KeyEventsAreRaisedOncePerPressAndCtrlOnEveryUpdate()
        {
            m_editor.Do(() =>
            {
                int sPressed = 0, ctrlPressed = 0;
                EventHandler countS = (sender, e) => sPressed++;
                EventHandler countCtrl = (sender, e) => ctrlPressed++;
                m_editor.Gui.EditorInput.SDown += countS;
                m_editor.Gui.EditorInput.CtrlDown += countCtrl;

                m_editor.Frame(Keys.S);
                m_editor.Frame(Keys.S);
                m_editor.Frame();
                m_editor.Frame(Keys.S);
                m_editor.Frame(Keys.LeftControl);
                m_editor.Frame(Keys.LeftControl);
                m_editor.Frame();

                m_editor.Gui.EditorInput.SDown -= countS;
                m_editor.Gui.EditorInput.CtrlDown -= countCtrl;
                Assert.Equal(2, sPressed);
                Assert.Equal(2, ctrlPressed);
            });
        }

        [Fact]
        public void TypingThePathChangesItUntilEnter()
        {
            m_editor.Do(() =>
            {
                m_editor.Gui.EditorInput.EditMode = EditorInput.EditingMode.Path;

                foreach (Keys key in new[] { Keys.Back, Keys.Back, Keys.T, Keys.D2, Keys.Enter, Keys.X })
                {
                    m_editor.Press(key);
                }

                Assert.Equal("mat2", Map.Path);
                Assert.Equal(EditorInput.EditingMode.Regular, m_editor.Gui.EditorInput.EditMode);
                Map.Path = "maps";
            });
        }

        [Fact]
        public void JetEngineIsSavedAndLoadedBack()
        {
            m_editor.Do(() =>
            {
                short index = Map.AddJetEngineSegment(1, new Vector2(320, 256), 0.5f, m_editor.TemplateIndex("jet_1"));
                JetEngine jetEngine = (JetEngine)Map.SpecialSegments[1][index];
                jetEngine.Force = 12.5f;
                jetEngine.LengthenBeam();
                jetEngine.NarrowBeam();
                jetEngine.AddGridSquare(new Vector2(10, 8));
                jetEngine.UpdateZone(1.0f);

                Map.PlayerStartInformation = new Map.PlayerStart(new Vector2(0, 0), new Vector2(0, -1));
                Map.SaveLevel();
                Map.LoadLevel(Map.Path);

                JetEngine loaded = (JetEngine)Map.SpecialSegments[1][index];
                Assert.Equal(jetEngine.Location, loaded.Location);
                Assert.Equal(0.5f, loaded.RotationValue);
                Assert.Equal(12.5f, loaded.Force);
                Assert.Equal(jetEngine.JetRotation, loaded.JetRotation);
                Assert.Equal(jetEngine.Center, loaded.Center);
                Assert.Equal(jetEngine.Offset, loaded.Offset);
                Assert.Equal(1.25f, loaded.LengthFactor);
                Assert.Equal(0.75f, loaded.WidthFactor);
                Assert.Equal(jetEngine.Polygon.Vertices, loaded.Polygon.Vertices);
                Assert.Equal(-2, Map.GridList[1].GetGridValue(10, 8));
            });
        }

        [Fact]
        public void BeamStepsNeverShrinkToNothing()
        {
            JetEngine jetEngine = new JetEngine(Map.Templates[m_editor.TemplateIndex("jet_1")], 0);

            for (int i = 0; i < 10; i++)
            {
                jetEngine.ShortenBeam();
                jetEngine.NarrowBeam();
            }
            Assert.Equal(0.25f, jetEngine.LengthFactor);
            Assert.Equal(0.25f, jetEngine.WidthFactor);

            jetEngine.LengthenBeam();
            jetEngine.WidenBeam();
            jetEngine.UpdateZone(1.0f);
            Assert.Equal(0.5f, jetEngine.LengthFactor);
            Assert.Equal(64 * 0.5f, Vector2.Distance(jetEngine.Polygon.Vertices[0], jetEngine.Polygon.Vertices[1]), 3);
            Assert.Equal(32 * 0.5f, Vector2.Distance(jetEngine.Polygon.Vertices[1], jetEngine.Polygon.Vertices[2]), 3);
        }

        [Fact]
        public void PolygonTurnsAboutTheOriginThenMoves()
        {
            Polygon polygon = new Polygon(Vector2.Zero, new Vector2(4, 2));
            polygon.Transform(new Vector2(10, 20), MathHelper.PiOver2);

            Vector2[] expected = { new Vector2(10, 20), new Vector2(10, 24), new Vector2(8, 24), new Vector2(8, 20) };
            for (int i = 0; i < expected.Length; i++)
            {
                Assert.Equal(expected[i].X, polygon.Vertices[i].X, 4);
                Assert.Equal(expected[i].Y, polygon.Vertices[i].Y, 4);
            }
        }

        [Fact]
        public void PropTemplatesStartPropPlacement()
        {
            m_editor.Do(() =>
            {
                Template prop = Map.Templates[m_editor.TemplateIndex("prop_1")];
                Assert.True(prop.IsFlagOn(Template.Flags.Prop));
                Assert.False(prop.IsFlagOn(Template.Flags.Regular));
            });
        }

        [Fact]
        public void DeletingASelectedCheckpointRemovesItsOwnFlagPiece()
        {
            m_editor.Do(() =>
            {
                int straight = Drop("straight_1", new Vector2(64, 1024));
                int goal = Drop("goal_1", new Vector2(256, 1024));
                int checkpoint = Map.SpecialSegments[0].FindIndex(segment => segment is Checkpoint && ((Checkpoint)segment).MapSegmentIndex == goal);

                m_editor.Gui.SelectedSegment = checkpoint;
                m_editor.Press(Keys.Delete);

                Assert.Null(Map.MapSegments[0, goal]);
                Assert.NotNull(Map.MapSegments[0, straight]);
                Assert.DoesNotContain(Map.SpecialSegments[0], segment => segment is Checkpoint && ((Checkpoint)segment).MapSegmentIndex == goal);
                Assert.Equal(-1, Map.Grid.GetGridValue(8, 32));
            });
        }
    }
}
