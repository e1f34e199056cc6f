/*
 * Tests that drive the level editor the way a user would and then check the map data it builds.
 * Each test that touches the editor runs its body through the fixture's Do, so the work happens on
 * the game thread. Nearly all of those tests call Reset first, because one EditorFixture is shared
 * by every test in the "Editor" collection and editor state carries over from one test to the
 * next. Input comes from held-key frames (Frame and Press), from mouse events raised directly
 * (Click and Raise), and from writing private fields by reflection. The asserts read Map, its
 * grids, TrackList, SpecialSegments and PropSegments. The last three tests build JetEngine,
 * Polygon and template objects directly, without Do.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using RacerLevelEditor;
using Xunit;

namespace RacerTests
{
    /// <summary>
    /// The level editor's jobs, driven through its keys, its mouse events and MapEditorState as EditorGUI joins them
    /// </summary>
    [Collection("Editor")]
    public class LevelEditorTests
    {
        // where the editor draws its palette slots, icons and texts (EditorGUI's layout for a 1280x720 screen)
        static readonly int[] PaletteSlotY = { 78, 138, 198, 258, 318, 378, 438 };
        /// <summary>
        /// Screen points of the palette page arrows and the load and save icons in the editor's
        /// side panel. Clicks are raised at these points without moving a real mouse.
        /// </summary>
        static readonly Point LeftIcon = new Point(1130, 560), RightIcon = new Point(1165, 560);
        static readonly Point LoadIcon = new Point(1200, 560), SaveIcon = new Point(1230, 560);
        /// <summary>
        /// Points inside clickable panel texts. A left click on each one steps that setting
        /// forward: the layer, the current track, the selected special segment.
        /// </summary>
        static readonly Point LayerText = new Point(1125, 515), TrackText = new Point(1190, 515);
        /// <summary>
        /// ZoomResetTextEnd lies 12 pixels right of ZoomResetText, so clicking it checks that the
        /// reset text's hit area reaches that far.
        /// </summary>
        static readonly Point SpecialSegmentText = new Point(1125, 540), ZoomResetText = new Point(1232, 540), ZoomResetTextEnd = new Point(1244, 540);
        static readonly Point PathText = new Point(1125, 15), BackgroundText = new Point(1125, 35);
        /// <summary>
        /// These values are only clickable once the selected jet engine's panel has been drawn, so
        /// the tests call Draw before clicking them.
        /// </summary>
        static readonly Point RotationValue = new Point(1189, 597), ForceValue = new Point(1172, 617);
        static readonly Point GridWidthUp = new Point(1238, 596), GridWidthDown = new Point(1252, 596);

        /// <summary>
        /// The collection fixture shared by every test in the "Editor" collection. The game, the
        /// map and any global keyboard state live on in it between tests.
        /// </summary>
        readonly EditorFixture m_editor;

        /// <summary>
        /// xUnit passes in the one EditorFixture for the collection, as declared by
        /// EditorCollection.
        /// </summary>
        public LevelEditorTests(EditorFixture editor)
        {
            m_editor = editor;
        }

        Map Map
        {
            // Read through Gui on every use rather than kept in a field.
            get { return m_editor.Gui.Map; }
        }

        int Dragged
        {
            // Index of the map segment that is on the cursor. The tests treat -1 as nothing being
            // dragged.
            get { return (int)EditorFixture.Field(m_editor.MapEditor, "m_mouseDragTemplate"); }
        }

        // picks a template up as the palette does, moves it to location and clicks the grid; returns its segment index
        int Drop(string templateName, Vector2 location)
        {
            // Puts a new segment of that template on the cursor, with no rotation and no flip, as
            // a palette click would. The new segment's index is then read from Dragged.
            m_editor.MapEditor.Pickup(m_editor.TemplateIndex(templateName), MapSegment.Rotation.Rotate0, SpriteEffects.None, false);
            int segment = Dragged;
            // The location is set directly instead of moving the mouse. The click that follows is
            // what snaps the segment to the grid and places it, or leaves it dragged if the cells
            // are refused.
            Map.MapSegments[m_editor.Gui.CurrentLayer, segment].m_location = location;
            // The 8-pixel offset puts the click inside the segment's first grid cell. For example,
            // a drop at (640,640) clicks at (648,648).
            m_editor.Click((int)location.X + 8, (int)location.Y + 8);
            return segment;
        }

        // a special segment the placement state has on the cursor is moved to location and clicked down
        void PlaceSpecialSegment(SpecialSegment segment, Vector2 location)
        {
            // Same as Drop, but for a special segment or prop already created by a key and held on
            // the cursor.
            segment.Location = location;
            m_editor.Click((int)location.X + 8, (int)location.Y + 8);
        }

        // a template with a track from its left to its right side, as the template editor or a maps file gives it
        int TemplateWithTrack(string name)
        {
            // Appends a straight track across the template at height 32. Reset reloads the
            // templates from the empty level, so these points do not pile up from one test to the
            // next.
            int template = m_editor.TemplateIndex(name);
            // Points are snapped to the grid, so (0,32) and (128,32) become the track's two ends.
            // They line up with the ends of neighbouring segments placed 128 pixels apart.
            Map.Templates[template].AddPoint(0, new Vector2(0, 32), Map.GridSize, Template.SnapStyle.Grid, true, true);
            Map.Templates[template].AddPoint(0, new Vector2(128, 32), Map.GridSize, Template.SnapStyle.Grid, true, true);
            return template;
        }

        List<EditorGUI.DisplayMessage> ErrorMessages
        {
            // The editor's private list of error messages on screen. Tests read the single newest
            // entry from it.
            get { return (List<EditorGUI.DisplayMessage>)EditorFixture.Field(m_editor.Gui, "m_errorMessages"); }
        }

        [Fact]
        public void StartShowsThePaletteOfEverySpriteAndDraws()
        {
            m_editor.Do(() =>
            {
                // Reset loads the "empty" level saved by the fixture. That clears segments, tracks
                // and template track points left by earlier tests.
                m_editor.Reset();

                // Map.Templates has empty slots, so only the filled ones are counted.
                Assert.Equal(14, Map.Templates.Count(template => template != null));
                // On page 0, palette slot 6 holds trap_1.
                Assert.Equal(m_editor.TemplateIndex("trap_1"), m_editor.Gui.Palette.GetTemplateIndex(6));
                // The background choices are "none" followed by the names of the content's
                // backgrounds.
                Assert.Equal(new[] { "none", "Sky" }, (string[])EditorFixture.Field(m_editor.Gui, "m_backgroundList"));
                // Draw is run only to show that a full frame draws without throwing.
                m_editor.Gui.Draw();
            });
        }

        [Fact]
        public void PaletteTemplateIsDraggedTurnedAndDroppedOnTheGrid()
        {
            m_editor.Do(() =>
            {
                m_editor.Reset();
                // A left click on the first palette slot picks up that slot's template. The picked
                // segment's index is read from Dragged.
                m_editor.Click(1130, PaletteSlotY[0]);
                int segment = Dragged;

                // A right click while the segment is dragged comes before the key presses that
                // turn and flip it.
                m_editor.Click(300, 300, "RightButtonDown");
                // Space gives a vertical flip. Tab then gives a plain horizontal flip, which
                // replaces the vertical one rather than adding to it.
                m_editor.Press(Keys.Space);
                Assert.Equal(SpriteEffects.FlipVertically, Map.MapSegments[0, segment].CurrentFlip);
                m_editor.Press(Keys.Tab);
                Assert.Equal(SpriteEffects.FlipHorizontally, Map.MapSegments[0, segment].CurrentFlip);
                // LeftAlt turns the segment a quarter turn. It also flips the segment's track and
                // makes track segment 1 the active one.
                m_editor.Press(Keys.LeftAlt);
                Assert.Equal(MapSegment.Rotation.Rotate90, Map.MapSegments[0, segment].CurrentRotation);
                Assert.True(Map.MapSegments[0, segment].TrackFlipped);
                Assert.Equal(1, Map.MapSegments[0, segment].ActiveTrackSegmentIndex);

                // Set off the grid on purpose. The click snaps it to 32-pixel cells: 100 becomes
                // 96 and 70 becomes 64.
                Map.MapSegments[0, segment].m_location = new Vector2(100, 70);
                m_editor.Click(300, 300);

                Assert.Equal(new Vector2(96, 64), Map.MapSegments[0, segment].m_location);
                Assert.False(Map.MapSegments[0, segment].IsDragged);
                // Cell (4,5) falls inside the placed segment's footprint, so the grid now holds
                // its index there.
                Assert.Equal(segment, Map.Grid.GetGridValue(4, 5));
            });
        }

        [Fact]
        public void SegmentIsRefusedOnTakenCellsAndOffTheGrid()
        {
            m_editor.Do(() =>
            {
                m_editor.Reset();
                // A straight at (640,640) covers cell (22,21), among others. That is the cell
                // checked at the end of the test.
                int placed = Drop("straight_1", new Vector2(640, 640));

                // The curve's cells overlap the straight, so the click refuses it and it stays on
                // the cursor. Delete then removes the dragged segment, and its slot becomes null.
                int overlapping = Drop("curve_1", new Vector2(704, 608));
                Assert.True(Map.MapSegments[0, overlapping].IsDragged);
                m_editor.Press(Keys.Delete);

                // At x -64 the segment lies partly off the grid and is refused the same way.
                int offTheGrid = Drop("curve_1", new Vector2(-64, 0));
                Assert.True(Map.MapSegments[0, offTheGrid].IsDragged);
                m_editor.Press(Keys.Delete);

                Assert.Equal(placed, Map.Grid.GetGridValue(22, 21));
                Assert.Null(Map.MapSegments[0, overlapping]);
                // After both Deletes nothing is left on the cursor.
                Assert.Equal(-1, Dragged);
            });
        }

        [Fact]
        public void PlacedSegmentIsPickedUpAndMoved()
        {
            m_editor.Do(() =>
            {
                m_editor.Reset();
                Drop("straight_1", new Vector2(320, 320));

                // A click inside a placed segment picks it up again and clears its cells. Cell
                // (10,10) is the one holding its corner at (320,320).
                m_editor.Click(330, 330);
                int moved = Dragged;
                Assert.Equal(-1, Map.Grid.GetGridValue(10, 10));
                // Moved to (512,320) and clicked, which makes its corner cell (16,10) with
                // 32-pixel cells. The old cell stays free.
                Map.MapSegments[0, moved].m_location = new Vector2(512, 320);
                m_editor.Click(520, 330);

                Assert.Equal(moved, Map.Grid.GetGridValue(16, 10));
                Assert.Equal(-1, Map.Grid.GetGridValue(10, 10));
            });
        }

        [Fact]
        public void PalettePagesTurnWithTheIconsAndTheWheel()
        {
            m_editor.Do(() =>
            {
                m_editor.Reset();

                // The right arrow turns to page 1, whose first slot is corkscrew_1.
                m_editor.Click(RightIcon.X, RightIcon.Y);
                Assert.Equal(1, m_editor.Gui.Palette.CurrentPage);
                Assert.Equal(m_editor.TemplateIndex("corkscrew_1"), m_editor.Gui.Palette.GetTemplateIndex(0));

                // The wheel event is raised by reflection with a value 120 above the last wheel
                // value the map editor stored. That reads as a move up, which turns back to page
                // 0.
                int wheel = (int)EditorFixture.Field(m_editor.MapEditor, "m_previousScrollWheelValue") + 120;
                ((EventHandler<ScrollWheelEventArgs>)typeof(EditorMouse).GetField("ScrollWheelChanged", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .GetValue(m_editor.Gui.EditorMouse))(m_editor.Gui.EditorMouse, new ScrollWheelEventArgs(wheel));
                Assert.Equal(0, m_editor.Gui.Palette.CurrentPage);

                // From page 0 the left arrow lands on page 1, so turning left off the first page
                // wraps around.
                m_editor.Click(LeftIcon.X, LeftIcon.Y);
                Assert.Equal(1, m_editor.Gui.Palette.CurrentPage);
            });
        }

        [Fact]
        public void TemplateTrackEditorGivesItsSegmentsTheNewPoints()
        {
            m_editor.Do(() =>
            {
                m_editor.Reset();
                // A loop is placed before its template is edited, so the test can check that
                // segments already on the map take up the edited track.
                int segment = Drop("loop_1", new Vector2(320, 320));
                m_editor.Click(RightIcon.X, RightIcon.Y);

                // A right click on a palette slot opens the template track editor for that slot's
                // template, and the map editor loses focus.
                m_editor.Click(1130, PaletteSlotY[1], "RightButtonDown");
                Assert.False(m_editor.MapEditor.HasFocus);
                // These clicks and the right click edit the template's track 0. Delete closes the
                // template editor and gives focus back to the map editor.
                m_editor.Click(10, 128);
                m_editor.Click(246, 128);
                m_editor.Click(128, 140);
                m_editor.Click(128, 140, "RightButtonDown");
                m_editor.Press(Keys.Delete);

                Assert.True(m_editor.MapEditor.HasFocus);
                // The placed loop now has the template's edited track, and the map holds exactly
                // one track.
                Assert.Equal(2, Map.MapSegments[0, segment].TrackSegments[0].Points.Count);
                Assert.Single(Map.TrackList);
            });
        }

        [Fact]
        public void SegmentsWhoseEndsMeetAreJoinedIntoTracks()
        {
            m_editor.Do(() =>
            {
                m_editor.Reset();
                // Each slope_1 now has a track from x 0 to x 128 at height 32. Slopes at (64,64)
                // and (192,64) meet at x 192 and join into one track spanning x 64 to 320. The
                // slope at (64,320) makes a second track.
                TemplateWithTrack("slope_1");
                Drop("slope_1", new Vector2(64, 64));
                Drop("slope_1", new Vector2(192, 64));
                Drop("slope_1", new Vector2(64, 320));

                Assert.Equal(2, Map.TrackList.Count);
                Assert.Contains(Map.TrackList, track => track.Points.Min(point => point.X) == 64 && track.Points.Max(point => point.X) == 320);

                // Clicking the track text steps the current track from 0 to 1.
                m_editor.Click(TrackText.X, TrackText.Y);
                Assert.Equal(1, m_editor.Gui.CurrentTrack);

                // Starting from a normal direction of 1, Tab and LeftShift with track 1 current
                // leave it at -1 with direction Left.
                Map.TrackList[1].NormalDirection = 1;
                m_editor.Press(Keys.Tab);
                m_editor.Press(Keys.LeftShift);
                Assert.Equal(-1, Map.TrackList[1].NormalDirection);
                Assert.Equal(Track.TrackDirection.Left, Map.TrackList[1].CurrentTrackDirection);
                // Track 0 is made current again so that later steps work on the first track.
                m_editor.Gui.CurrentTrack = 0;

                // two segments whose ends meet on both sides make a ring track that repeats no point
                int over = m_editor.TemplateIndex("fastright_1"), under = m_editor.TemplateIndex("reverse_1");
                // fastright_1 ends at height 64 and reverse_1 at height 0, and both bend through
                // (64,32). reverse_1 is dropped 64 pixels lower, so both segments end at (640,128)
                // and (768,128). Their two ends meet and close a ring.
                foreach (int y in new[] { 0, 64 })
                {
                    int template = y == 0 ? under : over;
                    // The old points are cleared first, so each template has exactly these three
                    // points.
                    Map.Templates[template].TrackSegments[0].Points.Clear();
                    Map.Templates[template].AddPoint(0, new Vector2(0, y), Map.GridSize, Template.SnapStyle.Grid, true, true);
                    // The middle point is not snapped, so it stays at (64,32) between grid points.
                    Map.Templates[template].AddPoint(0, new Vector2(64, 32), Map.GridSize, Template.SnapStyle.None, true, true);
                    Map.Templates[template].AddPoint(0, new Vector2(128, y), Map.GridSize, Template.SnapStyle.Grid, true, true);
                }
                Drop("fastright_1", new Vector2(640, 64));
                Drop("reverse_1", new Vector2(640, 128));
                Track ring = Map.TrackList.Single(track => track.Points.Min(point => point.X) == 640);
                Assert.Equal(5, ring.Points.Distinct().Count());

                // the ends of two stacked segments a pixel apart are merged into the lower one
                int caps = m_editor.TemplateIndex("caps_1");
                // caps_1's track runs from (32,0) to (32,63). Stacked at y 64 and y 128, the first
                // ends at (928,127) and the second starts at (928,128). The two ends are one pixel
                // apart and are merged onto the lower point.
                Map.Templates[caps].AddPoint(0, new Vector2(32, 0), Map.GridSize, Template.SnapStyle.Grid, true, true);
                Map.Templates[caps].AddPoint(0, new Vector2(32, 63), Map.GridSize, Template.SnapStyle.None, true, true);
                Drop("caps_1", new Vector2(896, 64));
                Drop("caps_1", new Vector2(896, 128));
                Track stacked = Map.TrackList.Single(track => track.Points.Min(point => point.X) == 928);
                Assert.Equal(new[] { new Vector2(928, 64), new Vector2(928, 128), new Vector2(928, 191) }, stacked.Points);
            });
        }

        [Fact]
        public void CheckpointsAreNumberedAndSelected()
        {
            m_editor.Do(() =>
            {
                m_editor.Reset();
                // Checkpoint and goal pieces each add a Checkpoint special segment. They are
                // numbered in the order they are dropped: 0, then 1.
                Drop("checkpoint_1", new Vector2(64, 64));
                Drop("goal_1", new Vector2(192, 64));

                Checkpoint[] checkpoints = Map.SpecialSegments[0].OfType<Checkpoint>().ToArray();
                Assert.Equal(new[] { 0, 1 }, checkpoints.Select(checkpoint => checkpoint.CheckPointNumber));

                // Clicking the special segment text selects entry 1 of the layer's special
                // segments.
                m_editor.Click(SpecialSegmentText.X, SpecialSegmentText.Y);
                Assert.Equal(1, m_editor.Gui.SelectedSegment);
                m_editor.Gui.Draw();

                // the goal, picked in the list, is merged with the next checkpoint, which is on another layer
                m_editor.Click(LayerText.X, LayerText.Y);
                Drop("checkpoint_1", new Vector2(64, 64));
                Checkpoint next = Map.SpecialSegments[1].OfType<Checkpoint>().Single();
                m_editor.Gui.CurrentLayer = 0;
                // The held press and the click are each followed by Draw, as with the prop speed
                // button later on, because Draw handles clicks on the drawn list.
                m_editor.Raise("LeftButtonDown", new Point(1125, 612), new Point(1125, 612), true);
                m_editor.Gui.Draw();
                m_editor.Click(1225, 612);
                m_editor.Gui.Draw();
                // The merge keeps the existing numbers: the goal and the checkpoint on layer 1
                // share number 1.
                Assert.Equal(new[] { 0, 1 }, checkpoints.Select(checkpoint => checkpoint.CheckPointNumber));
                Assert.Equal(1, next.CheckPointNumber);
            });
        }

        [Fact]
        public void WarpZoneIsPlacedWithThreeClicksOrCancelled()
        {
            m_editor.Do(() =>
            {
                m_editor.Reset();
                // W starts warp zone placement. The first two clicks set the corners, snapped to
                // the grid ((100,100) becomes (96,96), (200,200) becomes (192,192)). The third
                // click sets the warp target unsnapped.
                m_editor.Press(Keys.W);
                m_editor.Click(100, 100);
                m_editor.Click(200, 200);
                m_editor.Click(300, 250);

                WarpZone warpZone = Map.SpecialSegments[0].OfType<WarpZone>().Single();
                Assert.Equal(new Vector2(96, 96), warpZone.UpperLeftCorner);
                Assert.Equal(new Vector2(192, 192), warpZone.LowerRightCorner);
                Assert.Equal(new Vector2(300, 250), warpZone.WarpToLocation);
                Assert.True(m_editor.MapEditor.HasFocus);
                m_editor.Gui.Draw();

                // One corner click and then Delete cancels the half-placed zone. Only the first
                // zone remains and the map editor gets focus back.
                m_editor.Press(Keys.W);
                m_editor.Click(400, 400);
                m_editor.Press(Keys.Delete);
                Assert.Single(Map.SpecialSegments[0]);
                Assert.True(m_editor.MapEditor.HasFocus);

                // a zone placed from its lower right corner covers the same area
                m_editor.Press(Keys.W);
                // Corners given lower-right first still give the same rectangle as before.
                m_editor.Click(200, 200);
                m_editor.Click(100, 100);
                m_editor.Click(300, 250);
                Assert.Equal(warpZone.Rectangle, Map.SpecialSegments[0].OfType<WarpZone>().Last().Rectangle);
            });
        }

        [Fact]
        public void PlayerStartSnapsOntoTheTrackItIsClickedOn()
        {
            m_editor.Do(() =>
            {
                m_editor.Reset();
                // The slope's track runs from (64,96) to (192,96) once it is dropped at (64,64).
                TemplateWithTrack("slope_1");
                Drop("slope_1", new Vector2(64, 64));

                // Delete before the player start is on a track clears it and gives the map editor back
                m_editor.Press(Keys.P);
                m_editor.Click(600, 600);
                m_editor.Press(Keys.Delete);
                Assert.True(m_editor.MapEditor.HasFocus);
                Assert.Null(Map.PlayerStartInformation.m_location);

                m_editor.Press(Keys.P);
                // The click off the map, the two clicks at (100,90) above the track, and the two
                // Deletes leave the start on track 0. Its x of 100 is kept and its y is moved down
                // onto the track at 96.
                m_editor.Click(-50, -50);
                m_editor.Click(100, 90);
                m_editor.Click(100, 90);
                m_editor.Press(Keys.Delete);
                m_editor.Press(Keys.Delete);

                Assert.Equal(new Vector2(100, 96), Map.PlayerStartInformation.m_location);
                Assert.Equal(0, Map.PlayerStartInformation.m_trackIndex);
                Assert.Equal(Map.PlayerStart.Facing.Left, Map.PlayerStartInformation.m_startFacing);
                Assert.True(m_editor.MapEditor.HasFocus);
                m_editor.Gui.Draw();
            });
        }

        [Fact]
        public void JetEngineIsDroppedTurnedAndItsBeamResized()
        {
            m_editor.Do(() =>
            {
                m_editor.Reset();
                // D6 creates a jet engine as the only special segment on layer 0 and puts it on
                // the cursor.
                m_editor.Press(Keys.D6);
                JetEngine jetEngine = (JetEngine)Map.SpecialSegments[0].Single();
                PlaceSpecialSegment(jetEngine, new Vector2(320, 320));

                // the drawn values are clicked and typed
                m_editor.Gui.Draw();
                m_editor.Click(RotationValue.X, RotationValue.Y);
                // Back, then 3, 1 and 5 type 315 degrees, which is kept in radians: 315 × π / 180
                // ≈ 5.498. The force is typed the same way as 75.
                foreach (Keys key in new[] { Keys.Back, Keys.D3, Keys.D1, Keys.D5, Keys.Enter })
                {
                    m_editor.Press(key);
                }
                m_editor.Click(ForceValue.X, ForceValue.Y);
                foreach (Keys key in new[] { Keys.D7, Keys.D5, Keys.Enter })
                {
                    m_editor.Press(key);
                }
                Assert.Equal(5.498f, jetEngine.RotationValue, 3);
                Assert.Equal(75f, jetEngine.Force);

                // Ctrl is held for two updates, then Up, Left and Delete are pressed. Together
                // they leave the location unchanged, add 0.02 radians to the rotation (5.498
                // becomes 5.518), and move the beam factors a quarter step each from 1.
                m_editor.Frame(Keys.LeftControl);
                m_editor.Frame(Keys.LeftControl);
                m_editor.Press(Keys.Up);
                m_editor.Press(Keys.Left);
                m_editor.Press(Keys.Delete);

                Assert.True(m_editor.MapEditor.HasFocus);
                Assert.Equal(new Vector2(320, 320), jetEngine.Location);
                Assert.Equal(5.518f, jetEngine.RotationValue, 3);
                Assert.Equal(1.25f, jetEngine.LengthFactor);
                Assert.Equal(0.75f, jetEngine.WidthFactor);
                // Special segments mark their grid cells with -2. Free cells read -1 and props
                // read -3.
                Assert.Equal(-2, Map.Grid.GetGridValue(11, 10));
                m_editor.Gui.Draw();

                // Delete held while a jet engine is taken from the palette cancels it before it is on the cursor
                m_editor.Click(1130, PaletteSlotY[5]);
                m_editor.Frame(Keys.Delete);
                m_editor.Frame();
                Assert.True(m_editor.MapEditor.HasFocus);
                Assert.Single(Map.SpecialSegments[0]);
            });
        }

        [Fact]
        public void CorkscrewIsTurnedDroppedAndJoined()
        {
            m_editor.Do(() =>
            {
                m_editor.Reset();
                // Page 1 must be showing for D1 to create a corkscrew.
                m_editor.Click(RightIcon.X, RightIcon.Y);
                m_editor.Press(Keys.D1);
                Corkscrew corkscrew = (Corkscrew)Map.SpecialSegments[0].Single();

                // As with map segments, a right click comes before LeftAlt, which turns the
                // corkscrew a quarter turn and makes its track segment 1 active.
                m_editor.Click(300, 300, "RightButtonDown");
                m_editor.Press(Keys.LeftAlt);
                corkscrew.Location = new Vector2(320, 320);
                m_editor.Click(330, 330);

                Assert.True(m_editor.MapEditor.HasFocus);
                Assert.Equal(MapSegment.Rotation.Rotate90, corkscrew.CurrentRotation);
                Assert.Equal(1, corkscrew.ActiveTrackSegmentIndex);
                // Once turned, the corkscrew placed at (320,320) covers cell (13,15) and leaves
                // cell (14,10) free.
                Assert.Equal(-2, Map.Grid.GetGridValue(13, 15));
                Assert.Equal(-1, Map.Grid.GetGridValue(14, 10));

                // a track ending where a corkscrew is dropped, and a second corkscrew beside it, are joined to it at once
                int corkscrewTemplate = TemplateWithTrack("corkscrew_1");
                Map.Templates[corkscrewTemplate].AddPoint(0, new Vector2(192, 32), Map.GridSize, Template.SnapStyle.Grid, true, true);
                TemplateWithTrack("slope_1");
                Drop("slope_1", new Vector2(64, 64));
                m_editor.Press(Keys.D1);
                // Entry 0 is the turned corkscrew from above, so the new corkscrews are entries 1
                // and 2.
                PlaceSpecialSegment(Map.SpecialSegments[0][1], new Vector2(192, 64));
                m_editor.Press(Keys.D1);
                PlaceSpecialSegment(Map.SpecialSegments[0][2], new Vector2(384, 64));

                Corkscrew joined = (Corkscrew)Map.SpecialSegments[0][1];
                // The slope's track records corkscrew 1 at its end, and corkscrew 1 records track
                // 0 as its start and corkscrew 2 as its right neighbour.
                Assert.Equal(1, Map.TrackList.Single().EndCorkScrewIndex);
                Assert.Equal(0, joined.BeginTrackIndex);
                Assert.Same(Map.SpecialSegments[0][2], joined.RightConnectedSegment);
            });
        }

        [Fact]
        public void TrapdoorIsDropped()
        {
            m_editor.Do(() =>
            {
                m_editor.Reset();
                int straight = Drop("straight_1", new Vector2(64, 64));

                // a trapdoor cancelled over the straight leaves its cells taken
                m_editor.Press(Keys.D7);
                // D7 puts a trapdoor on the cursor. Deleting it while it sits over the straight
                // must not free the straight's cells.
                Map.SpecialSegments[0].Single().Location = new Vector2(64, 64);
                m_editor.Press(Keys.Delete);
                Assert.Equal(straight, Map.Grid.GetGridValue(2, 2));

                m_editor.Press(Keys.D7);
                // Dropped over the straight, the trapdoor is refused and stays on the cursor, so
                // focus does not return. The next drop on free cells places it.
                PlaceSpecialSegment(Map.SpecialSegments[0].Single(), new Vector2(64, 64));
                Assert.False(m_editor.MapEditor.HasFocus);
                PlaceSpecialSegment(Map.SpecialSegments[0].Single(), new Vector2(320, 320));

                Assert.True(m_editor.MapEditor.HasFocus);
                Assert.IsType<Trapdoor>(Map.SpecialSegments[0].Single());
                Assert.Equal(-2, Map.Grid.GetGridValue(11, 10));

                // deleting the placed trapdoor frees its own cells
                m_editor.Press(Keys.Delete);
                Assert.Equal(-1, Map.Grid.GetGridValue(11, 10));
                Assert.Equal(straight, Map.Grid.GetGridValue(2, 2));
            });
        }

        [Fact]
        public void PropIsDroppedSelectedAndSpedUp()
        {
            m_editor.Do(() =>
            {
                m_editor.Reset();
                int straight = Drop("straight_1", new Vector2(64, 64));
                m_editor.Click(RightIcon.X, RightIcon.Y);
                // The prop placement state and its turning flag are read before the prop is
                // created, so the test can check that the flag changes.
                object propState = EditorFixture.Field(m_editor.MapEditor, "m_propPlacementState");
                bool turning = (bool)EditorFixture.Field(propState, "m_performRotation");

                // a prop cancelled over the straight leaves its cells taken
                m_editor.Press(Keys.D3);
                Map.PropSegments[0].Single().Location = new Vector2(64, 64);
                m_editor.Press(Keys.Delete);
                Assert.Equal(straight, Map.Grid.GetGridValue(2, 2));

                m_editor.Press(Keys.D3);
                Prop prop = Map.PropSegments[0].Single();

                // a middle click, held for two updates, toggles turning the prop once
                m_editor.Raise("MiddleButtonDown", new Point(300, 300), new Point(300, 300));
                m_editor.Raise("MiddleButtonDown", new Point(300, 300), new Point(300, 300), true);
                Assert.NotEqual(turning, (bool)EditorFixture.Field(propState, "m_performRotation"));
                PlaceSpecialSegment(prop, new Vector2(320, 320));
                // After the prop is dropped, a click at (600,600) ends placement and focus
                // returns. The prop's cell (11,11) reads -3.
                m_editor.Click(600, 600);

                Assert.True(m_editor.MapEditor.HasFocus);
                Assert.Equal(-3, Map.Grid.GetGridValue(11, 11));

                // A click on the placed prop selects it as prop 0.
                m_editor.Click(330, 330);
                Assert.Equal(0, m_editor.Gui.SelectedProp);
                // Draw handles the speed button, so the mouse state and isLeftButtonDown are set
                // before Draw. One press raises the speed factor to 1.1.
                m_editor.Gui.EditorMouse.CurrentState = new MouseState(1225, 596, 0, ButtonState.Pressed, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
                m_editor.Gui.EditorMouse.isLeftButtonDown = true;
                m_editor.Gui.Draw();
                Assert.Equal(1.1f, prop.SpeedFactor, 4);

                // A second click on the selected prop picks it up and takes focus away. Delete
                // then removes it.
                m_editor.Click(330, 330);
                Assert.False(m_editor.MapEditor.HasFocus);
                m_editor.Press(Keys.Delete);
                Assert.Empty(Map.PropSegments[0]);
            });
        }

        [Fact]
        public void LayersCycleAndKeepTheirOwnSegments()
        {
            m_editor.Do(() =>
            {
                m_editor.Reset();
                // Added straight to layer 0 without the mouse, then selected through the special
                // segment text, so Draw has a selected jet engine to show.
                Map.AddJetEngineSegment(0, new Vector2(64, 64), 0, m_editor.TemplateIndex("jet_1"));
                m_editor.Click(SpecialSegmentText.X, SpecialSegmentText.Y);
                m_editor.Gui.Draw();

                // After the layer text click, the dropped checkpoint belongs to layer 1. Map.Grid
                // now points at layer 1's grid, and layer 0's grid stays empty.
                m_editor.Click(LayerText.X, LayerText.Y);
                int segment = Drop("checkpoint_1", new Vector2(320, 320));

                Assert.Equal(1, Map.MapSegments[1, segment].Layer);
                Assert.Same(Map.GridList[1], Map.Grid);
                Assert.Equal(-1, Map.GridList[0].GetGridValue(10, 10));
                m_editor.Gui.Draw();

                // Three clicks starting from layer 0 return to layer 0.
                m_editor.Click(LayerText.X, LayerText.Y);
                m_editor.Click(LayerText.X, LayerText.Y);
                Assert.Equal(0, m_editor.Gui.CurrentLayer);
            });
        }

        [Fact]
        public void ViewZoomsScrollsAndShowsHelpAndDebugText()
        {
            m_editor.Do(() =>
            {
                m_editor.Reset();
                // Up zooms in by 0.25 and Down zooms out by 0.25. Clicking anywhere from the start
                // to the end of the zoom reset text sets the scale back to 1.
                m_editor.Press(Keys.Up);
                Assert.Equal(1.25f, Map.Scale);
                m_editor.Click(ZoomResetText.X, ZoomResetText.Y);
                Assert.Equal(1.0f, Map.Scale);
                m_editor.Press(Keys.Up);
                m_editor.Click(ZoomResetTextEnd.X, ZoomResetTextEnd.Y);
                Assert.Equal(1.0f, Map.Scale);
                m_editor.Press(Keys.Down);
                Assert.Equal(0.75f, Map.Scale);

                Vector2 scroll = m_editor.MapEditor.Scroll;
                // A middle-button drag of (50,20) moves the scroll by (-100,-40). That is twice
                // the mouse move, in the opposite direction.
                m_editor.Raise("MiddleButtonDown", new Point(100, 100), new Point(150, 120));
                Assert.Equal(scroll + new Vector2(-100, -40), m_editor.MapEditor.Scroll);

                // H turns the help screen on and CapsLock turns the debug text on. Both are
                // pressed again at the end to switch them off, since the fixture is shared.
                m_editor.Press(Keys.H);
                Assert.True((bool)EditorFixture.Field(m_editor.MapEditor, "m_helpScreenDisplay"));
                m_editor.Press(Keys.CapsLock);
                Assert.True((bool)typeof(MapEditorState).GetProperty("DisplayMouseContextDebugInformation", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(m_editor.MapEditor));
                m_editor.Gui.Draw();
                m_editor.Press(Keys.H);
                m_editor.Press(Keys.CapsLock);
            });
        }

        [Fact]
        public void MapSettingsChangeButTheGridNeverShrinksOverPieces()
        {
            m_editor.Do(() =>
            {
                m_editor.Reset();
                // One plain update runs before the grid width buttons are clicked.
                m_editor.Frame();
                // One click on the up arrow raises the grid width to 210.
                m_editor.Click(GridWidthUp.X, GridWidthUp.Y);
                Assert.Equal(210, Map.GridWidth);

                // A straight at x 6336 starts in column 198 (6336 / 32). With a piece there, the
                // down arrow leaves the width at 210.
                Drop("straight_1", new Vector2(6336, 0));
                m_editor.Click(GridWidthDown.X, GridWidthDown.Y);
                Assert.Equal(210, Map.GridWidth);
            });
        }

        [Fact]
        public void BackgroundIsChosenDrawnAndSaved()
        {
            m_editor.Do(() =>
            {
                m_editor.Reset();
                // Clicking the background text steps from "none" to "Sky" and loads its texture.
                m_editor.Click(BackgroundText.X, BackgroundText.Y);
                Assert.Equal("Sky", Map.BackgroundName);
                Assert.NotNull(EditorFixture.Field(m_editor.MapEditor, "m_backTexture"));
                m_editor.Gui.Draw();

                // Changing BackgroundName after saving shows that the reload sets it back from the
                // file.
                Map.SaveLevel();
                Map.BackgroundName = "none";
                Map.LoadLevel(Map.Path);
                Assert.Equal("Sky", Map.BackgroundName);
            });
        }

        [Fact]
        public void PathIsTypedAfterClickingItUntilEnter()
        {
            m_editor.Do(() =>
            {
                m_editor.Reset();
                // Clicking the path text switches input to path editing.
                m_editor.Click(PathText.X, PathText.Y);
                Assert.Equal(EditorInput.EditingMode.Path, m_editor.Gui.EditorInput.EditMode);

                // Starting from "maps", two Backs give "ma", then T and 2 give "mat2". Enter ends
                // editing, so the X after it is not added.
                foreach (Keys key in new[] { Keys.Back, Keys.Back, Keys.T, Keys.D2, Keys.Enter, Keys.X })
                {
                    m_editor.Press(key);
                }

                Assert.Equal("mat2", Map.Path);
                Assert.Equal(EditorInput.EditingMode.Regular, m_editor.Gui.EditorInput.EditMode);
            });
        }

        [Fact]
        public void SaveIsRefusedUntilThePlayerStartIsPlaced()
        {
            m_editor.Do(() =>
            {
                m_editor.Reset();
                Map.Path = "nostart";
                // A start with null location and facing counts as not placed.
                Map.PlayerStartInformation = new Map.PlayerStart(null, null);
                m_editor.Click(SaveIcon.X, SaveIcon.Y);

                // The map is saved under data/ with the .mtg extension. Here nothing is written
                // and an error message is shown instead.
                Assert.False(File.Exists("data/nostart.mtg"));
                Assert.Equal("Place Player Start Before Saving!", ErrorMessages.Single().m_currentMessage);
            });
        }

        [Fact]
        public void LevelIsSavedAndLoadedBackWithTheIcons()
        {
            m_editor.Do(() =>
            {
                m_editor.Reset();
                int template = TemplateWithTrack("slope_1");
                // The straight goes on layer 1, so the load must also bring back which layer's
                // grid is current.
                m_editor.Click(LayerText.X, LayerText.Y);
                int segment = Drop("straight_1", new Vector2(100, 70));
                Map.PlayerStartInformation = new Map.PlayerStart(new Vector2(120, 80), new Vector2(0, -1));
                m_editor.Click(SaveIcon.X, SaveIcon.Y);
                // The bytes of the first save, to compare with a second save after the reload.
                byte[] saved = File.ReadAllBytes("data/maps.mtg");

                // The segment, the template points and the player start are all changed after
                // saving, so the load has to restore each one.
                Map.RemoveSegment(1, segment);
                Map.Templates[template].AddPoint(0, new Vector2(64, 16), Map.GridSize, Template.SnapStyle.Grid, true, true);
                Map.PlayerStartInformation = new Map.PlayerStart(null, null);
                m_editor.Click(LoadIcon.X, LoadIcon.Y);

                // the grid is that of the layer shown, and the templates hold the file's track points and snap styles
                Assert.Equal("straight_1", Map.MapSegments[1, segment].Template.Name);
                Assert.Equal(new Vector2(96, 64), Map.MapSegments[1, segment].m_location);
                Assert.Same(Map.GridList[1], Map.Grid);
                // Cell (6,3) lies inside the straight that was snapped to (96,64).
                Assert.Equal(segment, Map.Grid.GetGridValue(6, 3));
                Assert.Equal(new Vector2(120, 80), Map.PlayerStartInformation.m_location);
                Assert.Equal(2, Map.Templates[template].TrackSegments[0].Points.Count);
                // Saving the reloaded level gives the same bytes, so the load kept everything the
                // save writes.
                m_editor.Click(SaveIcon.X, SaveIcon.Y);
                Assert.Equal(saved, File.ReadAllBytes("data/maps.mtg"));

                Map.Path = "nofile";
                // Loading a missing file shows an error and leaves the map as it was.
                m_editor.Click(LoadIcon.X, LoadIcon.Y);
                Assert.Equal("nofile does not exist!", ErrorMessages.Single().m_currentMessage);
                Assert.NotNull(Map.MapSegments[1, segment]);
            });
        }

        [Fact]
        public void OlderAndChangedLevelFilesAreReadInTheirOwnLayout()
        {
            m_editor.Do(() =>
            {
                m_editor.Reset();

                // a level of the previous file version: no laps, props or start facing, templates by index
                using (BinaryWriter writer = new BinaryWriter(File.Create("data/old.mtg")))
                {
                    writer.Write("101");
                    writer.Write(3);
                    writer.Write("Sky");
                    foreach (int value in new[] { 1, 3, 32, 40, 30, 0, m_editor.TemplateIndex("straight_1"), 0, 0 })
                    {
                        writer.Write(value);
                    }
                    writer.Write(false);
                    writer.Write(-1);
                    writer.Write(64f);
                    writer.Write(64f);
                    foreach (int value in new[] { 0, 0, -1, -1, 0, 0, 0, 0, 0 })
                    {
                        writer.Write(value);
                    }
                    foreach (float value in new[] { 96f, 80f, 0f, -1f })
                    {
                        writer.Write(value);
                    }
                    foreach (int value in new[] { 0, 0, 0 })
                    {
                        writer.Write(value);
                    }
                }
                Map.LoadLevel("old");

                Assert.Equal(3, Map.StuntTime);
                Assert.Equal("Sky", Map.BackgroundName);
                Assert.Equal(40, Map.GridWidth);
                Assert.Equal(new Vector2(64, 64), Map.MapSegments[0, 0].m_location);
                Assert.Equal(0, Map.Grid.GetGridValue(3, 2));
                Assert.Equal(new Vector2(96, 80), Map.PlayerStartInformation.m_location);
                // Draw shows that a level loaded from the old layout draws without throwing.
                m_editor.Gui.Draw();

                // a prop whose template is gone is skipped, and what follows it still loads
                m_editor.Reset();
                Map.Path = "changed";
                // A prop is saved so that its template name, prop_1, appears in the file exactly
                // once.
                Map.AddPropSegment(0, new Vector2(320, 320), 0, 1, new Vector2(-1, -1), (short)m_editor.TemplateIndex("prop_1"));
                Map.PlayerStartInformation = new Map.PlayerStart(new Vector2(120, 80), new Vector2(0, -1));
                Map.SaveLevel();
                byte[] file = File.ReadAllBytes("data/changed.mtg");
                byte[] name = System.Text.Encoding.ASCII.GetBytes("prop_1");
                // Single finds the one offset of the name. gone_1 has the same length, so every
                // later byte stays at its offset.
                int at = Enumerable.Range(0, file.Length - name.Length).Single(i => file.Skip(i).Take(name.Length).SequenceEqual(name));
                System.Text.Encoding.ASCII.GetBytes("gone_1").CopyTo(file, at);
                File.WriteAllBytes("data/changed.mtg", file);
                Map.LoadLevel("changed");

                // With no template of that name the prop is dropped. The player start, stored
                // after it, still loads.
                Assert.Empty(Map.PropSegments[0]);
                Assert.Equal(new Vector2(120, 80), Map.PlayerStartInformation.m_location);
            });
        }

        [Fact]
        public void DeletingASelectedCheckpointRemovesItsOwnFlagPiece()
        {
            m_editor.Do(() =>
            {
                m_editor.Reset();
                // A straight at (64,1024) and a goal at (256,1024) put their corner cells at
                // (2,32) and (8,32).
                int straight = Drop("straight_1", new Vector2(64, 1024));
                int goal = Drop("goal_1", new Vector2(256, 1024));
                // The goal's checkpoint is selected before Delete, the way the special segment
                // list would select it.
                m_editor.Gui.SelectedSegment = Map.SpecialSegments[0].FindIndex(segment => segment is Checkpoint);

                // Deleting the selected checkpoint removes the goal's map segment along with it.
                // The straight is kept and cell (8,32) is freed.
                m_editor.Press(Keys.Delete);

                Assert.Null(Map.MapSegments[0, goal]);
                Assert.NotNull(Map.MapSegments[0, straight]);
                Assert.Empty(Map.SpecialSegments[0]);
                Assert.Equal(-1, Map.Grid.GetGridValue(8, 32));
            });
        }

        [Fact]
        public void KeyEventsAreRaisedOncePerPressAndCtrlOnEveryUpdate()
        {
            m_editor.Do(() =>
            {
                int sPressed = 0, ctrlPressed = 0;
                // Counting handlers are added to the editor's input. They are removed before the
                // asserts, so a failed assert cannot leave them attached.
                EventHandler countS = (sender, e) => sPressed++;
                EventHandler countCtrl = (sender, e) => ctrlPressed++;
                m_editor.Gui.EditorInput.SDown += countS;
                m_editor.Gui.EditorInput.CtrlDown += countCtrl;

                // S held for two updates, released, then pressed again gives two SDown events, one
                // per press. Ctrl held for two updates gives one CtrlDown on each update.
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
        public void JetEngineIsSavedAndLoadedBack()
        {
            m_editor.Do(() =>
            {
                m_editor.Reset();
                // AddJetEngineSegment returns the engine's index in the layer's special segments.
                // The reload is checked at that same index on layer 1.
                short index = Map.AddJetEngineSegment(1, new Vector2(320, 256), 0.5f, m_editor.TemplateIndex("jet_1"));
                JetEngine jetEngine = (JetEngine)Map.SpecialSegments[1][index];
                jetEngine.Force = 12.5f;
                // One LengthenBeam takes the length factor from 1 to 1.25, and one NarrowBeam
                // takes the width factor from 1 to 0.75.
                jetEngine.LengthenBeam();
                jetEngine.NarrowBeam();
                // The grid square is added by hand. The reload must mark cell (10,8) of layer 1's
                // grid with -2.
                jetEngine.AddGridSquare(new Vector2(10, 8));
                jetEngine.UpdateZone(1.0f);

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
            // This test runs outside Do and touches only the template and a new JetEngine.
            JetEngine jetEngine = new JetEngine(Map.Templates[m_editor.TemplateIndex("jet_1")], 0);

            // Ten steps down stop at a factor of 0.25 instead of reaching 0.
            for (int i = 0; i < 10; i++)
            {
                jetEngine.ShortenBeam();
                jetEngine.NarrowBeam();
            }
            Assert.Equal(0.25f, jetEngine.LengthFactor);
            Assert.Equal(0.25f, jetEngine.WidthFactor);

            // One step up from 0.25 gives 0.5. After UpdateZone, the beam's length edge is 64 ×
            // 0.5 and its width edge is 32 × 0.5.
            jetEngine.LengthenBeam();
            jetEngine.WidenBeam();
            jetEngine.UpdateZone(1.0f);
            Assert.Equal(64 * 0.5f, Vector2.Distance(jetEngine.Polygon.Vertices[0], jetEngine.Polygon.Vertices[1]), 3);
            Assert.Equal(32 * 0.5f, Vector2.Distance(jetEngine.Polygon.Vertices[1], jetEngine.Polygon.Vertices[2]), 3);
        }

        [Fact]
        public void PolygonTurnsAboutTheOriginThenMoves()
        {
            // The rectangle's corners (0,0), (4,0), (4,2) and (0,2) are turned a quarter turn
            // about the origin, giving (0,0), (0,4), (-2,4) and (-2,0). They are then moved by
            // (10,20).
            Polygon polygon = new Polygon(Vector2.Zero, new Vector2(4, 2));
            polygon.Transform(new Vector2(10, 20), MathHelper.PiOver2);

            Vector2[] expected = { new Vector2(10, 20), new Vector2(10, 24), new Vector2(8, 24), new Vector2(8, 20) };
            for (int i = 0; i < expected.Length; i++)
            {
                // Compared to 4 decimal places, because a float quarter turn does not give exact
                // zeros.
                Assert.Equal(expected[i].X, polygon.Vertices[i].X, 4);
                Assert.Equal(expected[i].Y, polygon.Vertices[i].Y, 4);
            }
        }

        [Fact]
        public void OnlyPropTemplatesAreFlaggedAsProps()
        {
            // Only prop_1 has the Prop flag, and it does not also have the Regular flag.
            Assert.True(Map.Templates[m_editor.TemplateIndex("prop_1")].IsFlagOn(Template.Flags.Prop));
            Assert.False(Map.Templates[m_editor.TemplateIndex("prop_1")].IsFlagOn(Template.Flags.Regular));
            Assert.False(Map.Templates[m_editor.TemplateIndex("straight_1")].IsFlagOn(Template.Flags.Prop));
        }
    }
}
