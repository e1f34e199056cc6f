/*
 * Holds an editable racing level: per-layer slots of placed map segments, per-layer lists of
 * special segments and props, a grid per layer, and the tracks derived from how segments connect.
 * The constructor loads the sprite sheets listed in content and turns their sprite names into the
 * template table that the add methods index. PlaceSegment with rescanning and RemoveSegment call
 * RescanTracks when the segment carries track points, which rebuilds all tracks by walking left
 * and right neighbours, merges close points, then reattaches corkscrews to track ends.
 * CurrentState decides what Draw culls and hides, and saving and loading hand the map itself to
 * MapFileController.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using RacerCustomPipelineRuntime;

namespace RacerLevelEditor
{
    /// <summary>
    /// Segments are addressed throughout by a (layer, index) pair. Removing a map segment only
    /// nulls its slot, so indices held elsewhere, such as Checkpoint.MapSegmentIndex, keep pointing
    /// at the same segment. Special segments are instead renumbered on removal.
    /// </summary>
    public class Map
    {
        #region Enums
        /// <summary>
        /// Starting placement for the player. Because this is a struct, reading
        /// PlayerStartInformation yields a copy, so changing one field through the property's
        /// result does not reach the map.
        /// </summary>
        public struct PlayerStart
        {
            public Vector2? m_location;
            public Vector2? m_rotation;
            public int m_layer;
            public int m_trackIndex;
            public int m_nextPointIndex;
            public int m_previousPointIndex;
            public enum Facing {Left,Right};
            public Facing m_startFacing;
            /// <summary>
            /// Sets the layer and all three index fields to -1 and facing to Right. Only this
            /// constructor does so; the parameterless default leaves them at 0, with null location
            /// and rotation.
            /// </summary>
            public PlayerStart(Vector2? location, Vector2? rotation)
            {
                m_location = location;
                m_rotation = rotation;

                m_layer = -1;
                m_trackIndex = -1;
                m_nextPointIndex = -1;
                m_previousPointIndex = -1;
                m_startFacing = Facing.Right;
            }
        }

        /// <summary>
        /// In LevelEditor state, view culling is bypassed. In Game state, DrawSegments culls by
        /// view and hides special segments, props, and map segments whose template is neither
        /// Regular nor Loop.
        /// </summary>
        public enum State
        {
            LevelEditor,
            Game
        };
        #endregion

        #region Readonly global variables
        /// <summary>
        /// Allow for backwards compatibility with previous versions
        /// </summary>
        readonly string PREVIOUS_FILE_VERSION = "101";
        /// <summary>
        /// Reported to callers through CurrentLevelVersion.
        /// </summary>
        readonly string CURRENT_FILE_VERSION = "102";
        /// <summary>
        /// Each layer's grid starts this many cells wide and high; ChangeGridSize can alter it
        /// later.
        /// </summary>
        readonly int DEFAULT_GRID_WIDTH = 200;
        readonly int DEFAULT_GRID_HEIGHT = 200;
        #endregion

        #region Load-Time variables
        ContentManager m_content = null;
        /// <summary>
        /// Order matters: when drawing, a template's SpriteSheetNumber is used directly as a
        /// position in this list.
        /// </summary>
        List<SpriteSheet> m_spriteSheets = null;
        //All of the templates
        Template[] m_templates;

        /// <summary>
        /// Performs the actual file reading and writing; the Map passes itself to it on save and
        /// load.
        /// </summary>
        MapFileController m_mapFileController;
        #endregion

        #region In-Program variables
        /// <summary>
        /// Array containing the map segments of each layer
        /// Used to draw out the map
        /// Used to load elements onto the map
        /// </summary>
        MapSegment[,] m_mapSegments = null;

        //Segments containing special track instructions
        List<List<SpecialSegment>> m_specialSegments;
        //Segments containing props
        List<List<Prop>> m_propSegments;

        /// <summary>
        /// How many segments are currently loaded
        /// </summary>
        int m_numberOfSegments = 64;
        /// <summary>
        /// How many layers of the map currently exsist
        /// </summary>
        int m_numberOfLayers;
        /// <summary>
        /// All the grid elements for each level, only 1 layer is actually shown to the user
        /// </summary>
        List<Grid> m_gridList;
        /// <summary>
        /// The currently loaded grid item
        /// </summary>
        Grid m_grid;
        /// <summary>
        /// The grid size, all of the grid items on the map are the same size
        /// </summary>
        int m_gridSize;
        /// <summary>
        /// All the tracks loaded onto the map
        /// </summary>
        List<Track> m_trackList;

        public int StuntTime { get; set; }

        /// <summary>
        /// Public backing field for PlayerStartInformation; single members can be changed here in
        /// place, unlike on the copy the property returns.
        /// </summary>
        public PlayerStart m_playerStartInformation;

        /// <summary>
        /// Collects checkpoints from all layers and applies Distinct, which uses Checkpoint's
        /// default equality comparer. Whether two entries count once therefore depends on how
        /// Checkpoint defines equality. NumberOfTotalCheckPoints counts every entry instead.
        /// </summary>
        public int NumberOfCheckPoints
        {
            get
            {

                List<Checkpoint> checkpoints = new List<Checkpoint>();
                for (int i = 0; i < m_specialSegments.Count; i++)
                {
                    for (int j = 0; j < m_specialSegments[i].Count; j++)
                    {
                        if (m_specialSegments[i][j].SegmentType == Template.SpecialSegmentType.Checkpoint)
                        {
                            checkpoints.Add(m_specialSegments[i][j] as Checkpoint);
                        }
                    }
                }

                IEnumerable<Checkpoint> uniqueCheckpoint = checkpoints.Distinct();
                return uniqueCheckpoint.ToList().Count;
            }
        }

        /// <summary>
        /// Counts each special segment of type Checkpoint on each layer, duplicates included; with
        /// no layers it returns 0.
        /// </summary>
        public int NumberOfTotalCheckPoints
        {
            get
            {
                int i = 0;
                for (int j = 0; j < m_specialSegments.Count; j++)
                {
                    for (int k = 0; k < m_specialSegments[j].Count; k++)
                    {
                        if (m_specialSegments[j][k].SegmentType == Template.SpecialSegmentType.Checkpoint)
                        {
                            i++;
                        }
                    }
                }
                return i;
            }
        }

        /// <summary>
        /// Gets all the spritesheets loaded onto the map
        /// </summary>
        public List<SpriteSheet> SpriteSheets
        {
            get { return m_spriteSheets; }
        }
        /// <summary>
        /// Gets and sets the number of segments to allow paging
        /// </summary>
        public int NumberOfSegments
        {
            get { return m_numberOfSegments; }
            // Loops throughout the class run up to m_numberOfSegments as the second dimension of
            // MapSegments. A value larger than the array's width makes them index past its end.
            set { m_numberOfSegments = value; }
        }

        public float ScaledGridSize
        {
            // Cell size of the current layer's grid times Scale; for example, a cell size of 32 at
            // Scale 0.5 gives 16.
            get { return m_grid.GridCellSize * Scale; }
        }


        /// <summary>
        /// Starts at 1.0. It is used for track drawing, for the single-layer Draw overload, and as
        /// the value handed to each new Checkpoint.
        /// </summary>
        public float Scale { get; set; }

        /// <summary>
        /// Sets the Current State of the map to allow for different bahviors
        /// </summary>
        public State CurrentState { get; set; }

        /// <summary>
        /// Get and sets the background element to the name of the current background
        /// </summary>
        public string BackgroundName { get; set; }

        /// <summary>
        /// Gets and sets a single grid element
        /// </summary>
        public Grid Grid
        {
            get { return m_grid; }
            // Replaces the current grid without changing m_gridList. SetCurrentLayer, by contrast,
            // switches to a grid that is in the list.
            set { m_grid = value; }
        }

        /// <summary>
        /// Gets the list of grid elements to allow for different behavior based off the current state
        /// </summary>
        public List<Grid> GridList
        {
            get { return m_gridList; }
        }
        /// <summary>
        /// Gets the global grid size
        /// </summary>
        public int GridSize
        {
            get { return m_gridSize; }
        }

        /// <summary>
        /// Gets the grid width of the current level from the grid element
        /// </summary>
        public int GridWidth
        {
            // Follows m_grid, so it reports the layer last selected by SetCurrentLayer or the Grid
            // setter.
            get { return this.Grid.Width; }
        }

        /// <summary>
        /// Gets the grid height of the current level from the grid element
        /// </summary>
        public int GridHeight
        {
            get { return this.Grid.Height; }
        }

        public int NumberOfLayers
        {
            get { return m_numberOfLayers; }
            set { m_numberOfLayers = value; }
        }
        /// <summary>
        /// Set to 1 in the constructor.
        /// </summary>
        public int NumberOfLaps { get; set; }
        public string CurrentLevelVersion
        {
            get { return CURRENT_FILE_VERSION; }
        }
        public List<Track> TrackList
        {
            get { return m_trackList; }
        }

        /// <summary>
        /// Gets and Sets the path of the level file
        /// </summary>
        public string Path { get; set; }
        /// <summary>
        /// Gets all the templates used by the level editor
        /// </summary>
        public Template[] Templates
        {
            get { return m_templates; }
        }
        /// <summary>
        /// Gets and Sets all the map segments
        /// </summary>
        public MapSegment[,] MapSegments
        {
            get { return m_mapSegments; }
            set { m_mapSegments = value; }
        }
        /// <summary>
        /// Gets list of all the special segments for each layer
        /// </summary>
        public List<List<SpecialSegment>> SpecialSegments
        {
            get { return m_specialSegments; }
        }
        /// <summary>
        /// Gets the list of all the prop segments for each layer
        /// </summary>
        public List<List<Prop>> PropSegments
        {
            get { return m_propSegments; }
        }

        public PlayerStart PlayerStartInformation
        {
            get
            {
                return m_playerStartInformation;
            }
            set
            {
                m_playerStartInformation = value;
            }
        }
        #endregion

        #region Some-Default Initilizations
        /// <summary>
        /// size is the cell size shared by every layer's grid. Steps run in a fixed order:
        /// per-layer collections first, then sprite sheets, then ReadSegmentDefinitions, which
        /// needs the sheets loaded before it can build templates.
        /// </summary>
        public Map(int size,int numberOfLayers, ContentManager content)
        {
            CurrentState = State.LevelEditor;
            Scale = 1.0f;
            // Default level path until LoadLevel, LoadDefaultTemplateData or a caller sets it.
            Path = "maps";
            StuntTime = 0;
            NumberOfLaps = 1;

            m_content = content;

            m_gridSize = size;


            // Fixed capacity of 512 templates. ReadSegmentDefinitions writes them in order and
            // would index past the end if more sprites qualified.
            m_templates = new Template[512];
            // Rows are layers and columns are slots. The slot count starts at m_numberOfSegments
            // (64), and AddSegment grows it when a layer runs out of free slots.
            m_mapSegments = new MapSegment[numberOfLayers,m_numberOfSegments];

            m_specialSegments = new List<List<SpecialSegment>>();

            m_propSegments = new List<List<Prop>>();

            m_numberOfLayers = numberOfLayers;
            m_trackList = new List<Track>();
            m_gridList = new List<Grid>();

            /*
             * Set all the static elements to safe defaults
             */
            BackgroundName = "none";
            m_mapFileController = new MapFileController();

            // Each layer gets its own grid, special segment list and prop list. These three
            // collections therefore hold one entry per layer and are indexed by the same layer
            // number.
            for (int i = 0; i < m_numberOfLayers; i++)
            {
                m_gridList.Add(new Grid(DEFAULT_GRID_WIDTH, DEFAULT_GRID_HEIGHT, m_gridSize));
                m_specialSegments.Add(new List<SpecialSegment>());
                    m_propSegments.Add(new List<Prop>());
            }

            // With zero layers there is no grid to select and m_grid stays null, so
            // ScaledGridSize, GridWidth and GridHeight would fail.
            if (m_gridList.Count > 0)
                m_grid = m_gridList[0];
                

            // Uses the struct's parameterless default, so the layer and indices are 0 rather than
            // the -1 the two-argument constructor sets.
            PlayerStartInformation = new PlayerStart();

            // The content asset is an array of sprite sheet asset names. Each name is loaded in
            // turn, and the list keeps their order.
            string[] spriteSheets = content.Load<string[]>("SharedContent/TrackList");
            m_spriteSheets = new List<SpriteSheet>();
            foreach (string sheetName in spriteSheets)
            {
                SpriteSheet temp = content.Load<SpriteSheet>(sheetName);
                // Names each sheet by the last backslash-separated part of its asset name, so
                // Sheets\Road becomes Road. GetSpriteSheet and GetSpriteSheetIndex match against
                // this short name.
                string[] seperated = sheetName.Split('\\');
                temp.Name = seperated[seperated.Length - 1];
                m_spriteSheets.Add(temp);
            }

            //Load the definition for each segment
            ReadSegmentDefinitions();
        }
        #endregion
        #region Resource Retreival Methods
        /// <summary>
        /// Linear search by short name; returns the first match, or null when no sheet has that
        /// name.
        /// </summary>
        public SpriteSheet GetSpriteSheet(string name)
        {
            foreach (SpriteSheet sheet in m_spriteSheets)
            {
                if (sheet.Name == name)
                    return sheet;
            }
            return null;
        }

        /// <summary>
        /// No range check here; an index outside the list throws ArgumentOutOfRangeException.
        /// </summary>
        public SpriteSheet GetSpriteSheet(int index)
        {
            return m_spriteSheets[index];
        }

        /// <summary>
        /// Same search as GetSpriteSheet but returns the position, which matches a template's
        /// SpriteSheetNumber. Returns -1 when the name is absent.
        /// </summary>
        public int GetSpriteSheetIndex(string name)
        {
            for (int i = 0; i < m_spriteSheets.Count; i++)
            {
                if (m_spriteSheets[i].Name == name)
                    return i;
            }

            return -1;
        }
        #endregion

        #region Resizing Methods
        /// <summary>
        /// Resizes each layer's grid that can take the new size without losing cells. A grid whose
        /// cut-off rows or columns hold any value other than -1 keeps its old size, and no error is
        /// reported. Growing always passes both checks.
        /// </summary>
        public void ChangeGridSize(int newWidth, int newHeight)
        {
            foreach (Grid currentGrid in m_gridList)
            {
                if (CheckGridHeightForShrink(currentGrid, newHeight) && CheckGridWidthForShrink(currentGrid, newWidth))
                {
                    currentGrid.Width = newWidth;
                    currentGrid.Height = newHeight;
                }
            }
        }

        /// <summary>
        /// Parse through each side on the new dimensions so that information in grid
        /// doesn't get lost
        /// </summary>
        private bool CheckGridWidthForShrink(Grid grid, int newWidth)
        {
            // Only shrinking needs a check. It scans columns newWidth through Width-1 in every
            // row; narrowing from 200 to 150, for example, inspects columns 150 to 199 and fails
            // on the first occupied cell.
            if (newWidth < grid.Width)
            {
                int start = newWidth;

                //Checking the right side of the new width
                for (int k = 0; k < grid.Height; k++)
                {
                    for (int j = start; j < grid.Width; j++)
                    {
                        // -1 marks an empty cell for this check.
                        if (grid.GetGridValue(j, k) != -1)
                        {
                            return false;
                        }
                    }
                }

                return true;
            }

            return true;
        }

        private bool CheckGridHeightForShrink(Grid grid, int newHeight)
        {
            // Same check for rows: every column of rows newHeight through Height-1 must hold -1.
            if (newHeight < grid.Height)
            {
                int start = newHeight;
                for (int k = start; k < grid.Height; k++)
                {
                    for (int j = 0; j < grid.Width; j++)
                    {
                        if (grid.GetGridValue(j, k) != -1)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }

            return true;

        }
        #endregion

        #region Special-Load Methods
        /// <summary>
        /// Builds the corkscrew from the template and registers it through AddSpecialSegment, which
        /// returns its list position. Connecting it to neighbouring corkscrews is a separate step
        /// done by PlaceCorkscrewSegment.
        /// </summary>
        public short AddCorkscrewSegment(int layer,Vector2 location,MapSegment.Rotation rotation,int templateIndex)
        {
            //Location already set outside to the grid spot (x,y)
            Corkscrew newCorkscrew = new Corkscrew(Templates[templateIndex], rotation);
            newCorkscrew.Location = location;
            newCorkscrew.Layer = layer;

            //Add the new Special Segment
            return AddSpecialSegment(layer, newCorkscrew, templateIndex);
        }

        /// <summary>
        /// Same pattern as AddCorkscrewSegment but without a rotation. The returned short is the
        /// trapdoor's position in its layer's list.
        /// </summary>
        public short AddTrapdoorSegment(int layer, Vector2 location, int templateIndex)
        {
            Trapdoor newTrapdoor = new Trapdoor(Templates[templateIndex]);
            //Location is already set(set outside to a grid spot (x,y)
            newTrapdoor.Location = location;
            newTrapdoor.Layer = layer;
           return AddSpecialSegment(layer, newTrapdoor, templateIndex);

        }

        /// <summary>
        /// Unlike the corkscrew, the rotation here is a float handed to the JetEngine constructor
        /// rather than a MapSegment.Rotation value.
        /// </summary>
        public short AddJetEngineSegment(int layer, Vector2 location, float rotation, int templateIndex)
        {
            JetEngine newJetEngine = new JetEngine(m_templates[templateIndex], rotation);

            //Location is already set (set otuside to a grid spot (x,y)
            newJetEngine.Location = location;
            newJetEngine.Layer = layer;

            return AddSpecialSegment(layer, newJetEngine, templateIndex);
        }

        /// <summary>
        /// Props live in m_propSegments, not in the special segment list, so no SpecialSegmentIndex
        /// is set. The return value is the prop's position in its layer's list, which shifts when
        /// an earlier prop is removed.
        /// </summary>
        public short AddPropSegment(int layer, Vector2 location, float rotation, float speedFactor, Vector2 endpoint,int templateIndex)
        {
            Prop newProp = new Prop(m_templates[templateIndex], rotation, speedFactor, endpoint);
            //Location already set outside the method
            newProp.Location = location;
            newProp.Layer = layer;
            newProp.TemplateIndex = templateIndex;
            m_propSegments[layer].Add(newProp);

            //Return the index for it
            return (short)(m_propSegments[layer].Count - 1);
        }

        /// <summary>
        /// number is the checkpoint's order number, and the current Scale is handed to the
        /// Checkpoint constructor at creation time. mapSegmentIndex ties the checkpoint to a slot
        /// in MapSegments, which keeps its meaning because segment removal only nulls slots.
        /// </summary>
        public short AddCheckpointSegment(int number, int layer, Vector2 location, int templateIndex, int mapSegmentIndex)
        {
            Checkpoint newCheckpoint = new Checkpoint(Templates[templateIndex], number, layer, Scale);
            //Location already set to (x,y) of grid by calling method
            newCheckpoint.Location = location;
            //Adding Checkpoint to the Map Object
            newCheckpoint.MapSegmentIndex = mapSegmentIndex;

            return AddSpecialSegment(layer, newCheckpoint, templateIndex);
        }

        /// <summary>
        /// Returns the first special segment on the layer whose OccupyGrid reports the grid cell
        /// (x, y). Where segments overlap, the lowest list position wins; -1 means none.
        /// </summary>
        public int GetSpecialSegmentIndex(int layer, int x, int y)
        {
            for (int i = 0; i < m_specialSegments[layer].Count; i++)
            {
                if (m_specialSegments[layer][i].OccupyGrid(new Vector2(x, y)))
                    return i;
            }

            return -1;

        }

        /// <summary>
        /// Same lookup as GetSpecialSegmentIndex, over the layer's props.
        /// </summary>
        public int GetPropSegmentIndex(int layer, int x, int y)
        {
            for (int i = 0; i < m_propSegments[layer].Count; i++)
            {
                if (m_propSegments[layer][i].OccupyGrid(new Vector2(x, y)))
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Removes without renumbering. Later props shift down by one, so positions that
        /// AddPropSegment returned earlier past this index no longer match.
        /// </summary>
        public void RemovePropSegment(int layer, int index)
        {
            m_propSegments[layer].RemoveAt(index);
        }

        /// <summary>
        /// Does nothing when the layer's list is empty; otherwise index must be in range.
        /// </summary>
        public void RemoveSpecialSegment(int layer, int index)
        {
            if (m_specialSegments[layer].Count > 0)
            {
                // Checkpoint numbers above the removed one are shifted down first, while the
                // segment can still be read at index.
                if (m_specialSegments[layer][index].SegmentType == Template.SpecialSegmentType.Checkpoint)
                {
                    ReorderCheckpoints(layer, index);
                }
                else if (m_specialSegments[layer][index].SegmentType == Template.SpecialSegmentType.Corkscrew)
                {
                    (m_specialSegments[layer][index] as Corkscrew).RemoveSegment();

                    // Detaches the corkscrew from its neighbours, then recomputes the
                    // track-to-corkscrew links for all tracks.
                    ScanForSpecialSegmentConnections();
                }
                m_specialSegments[layer].RemoveAt(index);

                // Restores the rule that SpecialSegmentIndex equals list position. For example,
                // removing position 1 of five makes the old positions 2, 3 and 4 become 1, 2 and
                // 3.
                for (int i = 0; i < m_specialSegments[layer].Count; i++)
                {
                    m_specialSegments[layer][i].SpecialSegmentIndex = (short)i;
                }
            }
        }

        private void ReorderCheckpoints(int layer, int removedIndex)
        {

            // Renumbering spans all layers, so checkpoint numbers are treated as one sequence
            // across the map. Removing number 2 from 1, 2, 3, 4 turns 3 and 4 into 2 and 3; any
            // other checkpoint also numbered 2 keeps its number.
            int removedCheckpointNumber = (m_specialSegments[layer][removedIndex] as Checkpoint).CheckPointNumber;

            for (int k = 0; k < m_specialSegments.Count; k++)
            {
                for (int j = 0; j < m_specialSegments[k].Count; j++)
                {
                    if (m_specialSegments[k][j].SegmentType == Template.SpecialSegmentType.Checkpoint)
                    {
                        if ((m_specialSegments[k][j] as Checkpoint).CheckPointNumber > removedCheckpointNumber)
                        {
                            (m_specialSegments[k][j] as Checkpoint).CheckPointNumber = (m_specialSegments[k][j] as Checkpoint).CheckPointNumber - 1;

                        }
                    }
                }

            }
        }


        /// <summary>
        /// Sets TemplateIndex (-1 by default) and records the new position in SpecialSegmentIndex,
        /// keeping index and position equal. The same position is returned as a short.
        /// </summary>
        public short AddSpecialSegment(int layer, SpecialSegment newSegment, int templateIndex = -1)
        {
            

            newSegment.TemplateIndex = templateIndex;
            m_specialSegments[layer].Add(newSegment);
            m_specialSegments[layer][m_specialSegments[layer].Count-1].SpecialSegmentIndex = (short)(m_specialSegments[layer].Count - 1);
            return (short)(m_specialSegments[layer].Count - 1);
        }

        #endregion

        #region Segment Add/Remove Methods
        /// <summary>
        /// Add a segment to the main block array
        /// </summary>
        /// <param name="index">the template index of the segment to be added</param>
        public int AddSegment(int layer, int index, MapSegment.Rotation rotation, SpriteEffects flip,bool trackFlipped)
        {
            bool segmentAdded = false;
            // Reuses the first empty slot in the layer, including slots emptied by RemoveSegment,
            // and returns its index.
            for (int i = 0; i < m_numberOfSegments; i++)
            {
                if (m_mapSegments[layer, i] == null)
                {
                    m_mapSegments[layer, i] = new MapSegment(m_templates[index], rotation, flip,trackFlipped);
                    m_mapSegments[layer, i].TemplateIndex = index;
                    m_mapSegments[layer, i].Layer = layer;
                    return i;
                }
            }

            if (!segmentAdded)
            {
                // When every slot is taken, all layers grow together by 10 slots because the array
                // is rectangular, and existing entries are copied to the same positions. From 64
                // slots the array becomes 74 wide, and the new segment lands in slot 64, which is
                // newSize minus 10.
                int newSize = this.m_numberOfSegments + 10;
                MapSegment[,] temp = new MapSegment[m_numberOfLayers,newSize];
                for (int i = 0; i < m_numberOfLayers; i++)
                {
                    for (int j = 0; j < m_numberOfSegments; j++)
                    {
                        temp[i, j] = m_mapSegments[i, j];
                    }
                }
                m_mapSegments = temp;

                // Placed at the old slot count, the first of the ten new slots, before
                // m_numberOfSegments is updated.
                m_mapSegments[layer, m_numberOfSegments] = new MapSegment(m_templates[index], rotation, flip,trackFlipped);
                m_mapSegments[layer, m_numberOfSegments].TemplateIndex = index;
                m_mapSegments[layer, m_numberOfSegments].Layer = layer;

                m_numberOfSegments = newSize;
                return m_numberOfSegments - 10;
            }

            /*
             * A complete track rescan must be called per segment add because it
             * does not effect changes above it.
             */

            RescanTracks();
            return -1;
        }

        /// <summary>
        /// Remove a track block at the given index
        /// </summary>
        /// <param name="index">the index of the removed segment</param>
        /// <returns>the removed segment</returns>
        public MapSegment RemoveSegment(int layer, int index)
        {
            // Nulls the slot rather than compacting the array, so the indices of other segments do
            // not change.
            MapSegment returnValue = m_mapSegments[layer, index];
            m_mapSegments[layer, index] = null;
            // Called on the removed segment after it has left the array; the segment itself is
            // then returned to the caller.
            returnValue.RemoveSegment();

            
            // Tracks are rebuilt only when the removed segment contributed track points; other
            // segments skip the rebuild.
            if (returnValue.ActiveTrackSegment != null && returnValue.ActiveTrackSegment.Points.Count > 0)
            {
                RescanTracks();
            }
            return returnValue;
        }
        #endregion

        #region Drawing methods
        /// <summary>
        /// Draws every layer and then the tracks in one SpriteBatch pass. currentLayer,
        /// currentTrack, currentSpecialSegment and currentProp pick which items are highlighted
        /// red, and tintOtherLayer fades the layers other than currentLayer.
        /// </summary>
        public void Draw(SpriteBatch sprite, Vector2 scroll, Texture2D nullTexture, float scale, bool tintOtherLayer, int currentLayer, int currentTrack, int currentSpecialSegment, int currentProp)
        {
            sprite.Begin(SpriteBlendMode.AlphaBlend);
            // Layers go from the highest index down to 0. Lower-numbered layers are therefore
            // drawn later and appear over higher ones within this batch.
            for (int i = m_numberOfLayers - 1; i >= 0; i--)
            {
                DrawSegments(i, sprite, scroll, nullTexture, scale, tintOtherLayer, currentLayer, currentSpecialSegment, currentProp);
            }
            // Tracks are drawn after all layers so they appear over the segments.
            DrawTrack(sprite, scroll, nullTexture, currentTrack);
            sprite.End();
        }

        /// <summary>
        /// Draws only the given layer at the map's own Scale with no fading. Because 0 is passed as
        /// the highlighted special segment and prop, the first of each on that layer is drawn red.
        /// </summary>
        public void Draw(SpriteBatch sprite, Vector2 scroll, Texture2D nullTexture, int currentLayer)
        {
            sprite.Begin(SpriteBlendMode.AlphaBlend);
            DrawSegments(currentLayer, sprite, scroll, nullTexture, Scale, false, currentLayer, 0, 0);
            sprite.End();
        }
        /// <summary>
        /// The selected track is drawn red and the others white at alpha 90. Uses the Scale
        /// property, not the scale passed to Draw.
        /// </summary>
        private void DrawTrack(SpriteBatch sprite, Vector2 scroll, Texture2D nullTexture, int currentTrack)
        {
            for (int i = 0; i < m_trackList.Count; i++)
            {
                if (i == currentTrack)
                    m_trackList[i].Draw(sprite, scroll, Scale, nullTexture, m_gridSize, Color.Red);
                else
                    m_trackList[i].Draw(sprite, scroll, Scale, nullTexture, m_gridSize, new Color(255, 255, 255, 90));
            }
        }
        /// <summary>
        /// Draw the map blocks
        /// </summary>
        /// <param name="sprite"></param>
        private void DrawSegments(int layer, SpriteBatch sprite, Vector2 scroll, Texture2D nullTexture, float scale, bool tintOtherLayer, int currentLayer, int currentSpecialSegment, int currentProp)
        {
            // Three passes per layer: map segments, then special segments, then props, which are
            // drawn only outside Game state.
            SpriteSheet currentSheet;

            for (int i = 0; i < m_numberOfSegments; i++)
            {
                if (m_mapSegments[layer, i] != null)
                {


                    // The rectangle is in screen space, location minus scroll. In LevelEditor
                    // state the cull result is ignored and every non-null segment proceeds.
                    if (DrawCull.CheckCull(new Rectangle((int)(m_mapSegments[layer, i].m_location.X - scroll.X),
                    (int)(m_mapSegments[layer, i].m_location.Y - scroll.Y), m_mapSegments[layer, i].Width, m_mapSegments[layer, i].Height))
                    || CurrentState == State.LevelEditor)
                    {
                        // Segments whose IsRendered is false are skipped in every state.
                        if (m_mapSegments[layer, i].IsRendered)
                        {
                            // In Game state only Regular or Loop templates are drawn; any other
                            // template is drawn only outside Game.
                            if (m_mapSegments[layer, i].Template.IsFlagOn(Template.Flags.Regular) || m_mapSegments[layer, i].Template.IsFlagOn(Template.Flags.Loop) || CurrentState != State.Game)
                            {

                                Color tint;
                                if (tintOtherLayer && layer != currentLayer)
                                {
                                    // Purple at partial alpha marks map segments on layers other
                                    // than the current one.
                                    tint = new Color(128, 0, 128, 75);
                                }
                                else
                                {
                                    tint = Color.White;
                                }

                                // The template's SpriteSheetNumber indexes m_spriteSheets
                                // directly, which relies on the sheet list keeping the order used
                                // when the templates were built.
                                currentSheet = m_spriteSheets[m_mapSegments[layer, i].Template.SpriteSheetNumber];

                                m_mapSegments[layer, i].Draw(sprite, scroll, scale, nullTexture, tint, currentSheet);
                            }

                        }
                    }
                }
            }
            for (int i = 0; i < m_specialSegments[layer].Count; i++)
            {
                if (DrawCull.CheckCull(new Rectangle((int)(m_specialSegments[layer][i].Location.X - scroll.X),
                (int)(m_specialSegments[layer][i].Location.Y - scroll.Y), m_specialSegments[layer][i].Width, m_specialSegments[layer][i].Height)) || CurrentState == State.LevelEditor)
                {
                    // Each of the four known special types is cast to reach its Template and
                    // sprite sheet; any other type gets a null sheet.
                    if (m_specialSegments[layer][i].SegmentType == Template.SpecialSegmentType.Checkpoint)
                    {
                        currentSheet = m_spriteSheets[(m_specialSegments[layer][i] as Checkpoint).Template.SpriteSheetNumber];
                    }
                    else if (m_specialSegments[layer][i].SegmentType == Template.SpecialSegmentType.Corkscrew)
                    {
                        currentSheet = m_spriteSheets[(m_specialSegments[layer][i] as Corkscrew).Template.SpriteSheetNumber];
                    }
                    else if (m_specialSegments[layer][i].SegmentType == Template.SpecialSegmentType.Trapdoor)
                    {
                        currentSheet = m_spriteSheets[(m_specialSegments[layer][i] as Trapdoor).Template.SpriteSheetNumber];
                    }
                    else if (m_specialSegments[layer][i].SegmentType == Template.SpecialSegmentType.JetEngine)
                    {
                        currentSheet = m_spriteSheets[(m_specialSegments[layer][i] as JetEngine).Template.SpriteSheetNumber];
                    }
                    else
                    {
                        currentSheet = null;
                    }

                    // In Game state trapdoors are excluded here, and the draw call below is
                    // skipped for all types, so no special segment is drawn while playing.
                    if (m_specialSegments[layer][i].SegmentType != Template.SpecialSegmentType.Trapdoor || CurrentState != State.Game)
                    {
                        Color toUse;
                        // Only the selected segment on the current layer turns red.
                        if (i == currentSpecialSegment && layer == currentLayer)
                            toUse = Color.Red;
                        else
                            toUse = Color.White;

                        if (tintOtherLayer && layer != currentLayer)
                        {
                            // This branch runs only for layers other than the current one, where
                            // the colour is always White. Halving 0xFFFFFFFF gives 0x7FFFFFFF,
                            // which leaves the colour channels at 255, and A is then set to 75, so
                            // the result is white at alpha 75.
                            toUse.PackedValue = toUse.PackedValue / 2;
                            toUse.A = 75;
                        }

                        if (CurrentState != State.Game)
                        {
                            m_specialSegments[layer][i].Draw(sprite, scroll, scale, nullTexture, toUse, m_gridSize, currentSheet);
                        }

                    }

                }
            }
            // Props are drawn only outside Game state.
            if (CurrentState != State.Game)
            {
                for (int i = 0; i < m_propSegments[layer].Count; i++)
                {
                    Color toUse;
                    if (i == currentProp && layer == currentLayer)
                        toUse = Color.Red;
                    else
                        toUse = Color.White;

                    if (tintOtherLayer && layer != currentLayer)
                    {
                        toUse.PackedValue = toUse.PackedValue / 2;
                        toUse.A = 75;
                    }

                    currentSheet = m_spriteSheets[m_propSegments[layer][i].Template.SpriteSheetNumber];
                    m_propSegments[layer][i].Draw(sprite, scroll, scale, nullTexture, toUse, m_gridSize, currentSheet, false);
                }
            }
        }

        /// <summary>
        /// Convenience overload for all layers with no fading. Layer 0 counts as current, and track
        /// 0, special segment 0 and prop 0 on layer 0 are highlighted red.
        /// </summary>
        public void Draw(SpriteBatch sprite, Vector2 scroll, Texture2D nullTexture, float scale)
        {
            Draw(sprite, scroll, nullTexture, scale, false, 0, 0, 0, 0);
        }
        #endregion

        #region File-IO
        /// <summary>
        /// Save map to the current path
        /// </summary>
        public void SaveLevel()
        {
            // FileMode.Create creates the file at Path, or truncates an existing one, before
            // MapFileController writes the map; the handle is closed afterwards.
            m_mapFileController.OpenFileHandle(Path, FileMode.Create, FileAccess.ReadWrite);
            m_mapFileController.SaveLevel(this);
            m_mapFileController.CloseFileHandle();
        }

        /// <summary>
        /// Sets Path and lets the controller read template data from that file into this map.
        /// </summary>
        public void LoadDefaultTemplateData(string name)
        {
            Path = name;
            m_mapFileController.OpenFileHandle(Path, FileMode.Open, FileAccess.Read);
            // A class instance cannot pass this by ref, so the reference is copied into a local
            // first; the controller still receives this same map.
            Map map = this;
            m_mapFileController.LoadDefaultTemplateData(Path, ref map);
        }

        /// <summary>
        /// Load map from selected file
        /// </summary>
        /// <param name="name">String for file path</param>
        public void LoadLevel(string name)
        {
            // Order: open the file, empty the map's lists, let the controller fill the map, close
            // the file, then append one more empty grid, special segment list and prop list.
            Path = name;
            m_mapFileController.OpenFileHandle(Path, FileMode.Open, FileAccess.Read);
            ResetMap();
            Map map = this;
            m_mapFileController.LoadLevel(name, ref map);
            m_mapFileController.CloseFileHandle();
            // The extra grid takes the current Grid's width and height and the shared cell size.
            // Afterwards GridList, SpecialSegments and PropSegments each have one entry more than
            // loading produced.
            map.GridList.Add(new Grid(GridWidth, GridHeight, GridSize));
            map.SpecialSegments.Add(new List<SpecialSegment>());
            map.PropSegments.Add(new List<Prop>());
        }

        /// <summary>
        /// Empties only the list-based collections; MapSegments, the current Grid and the layer
        /// count are not touched here.
        /// </summary>
        private void ResetMap()
        {
            
            m_gridList.Clear();
            m_trackList.Clear();
            m_specialSegments.Clear();
            m_propSegments.Clear();
        }
        #endregion
        #region MapScanning Methods
        /// <summary>
        /// Rebuilds the links between each track and any corkscrew touching its ends, then shares
        /// those links along chains of connected corkscrews. It reads m_trackList, so it must run
        /// after tracks are rebuilt, which is why RescanTracks calls it last.
        /// </summary>
        public void ScanForSpecialSegmentConnections()
        {
            {

                for (int i = 0; i < m_trackList.Count; i++)
                {
                    // Clears earlier links so that a track no longer touching a corkscrew ends up
                    // with none.
                    m_trackList[i].BeginCorkScrew = null;
                    m_trackList[i].EndCorkScrew = null;
                    m_trackList[i].BeginCorkScrewIndex = -1;
                    m_trackList[i].EndCorkScrewIndex = -1;
                    // Every track needs at least one point here, because the first and last points
                    // are read directly.
                    Vector2 trackBegin = m_trackList[i].Points[0];
                    Vector2 trackEnd = m_trackList[i].Points[m_trackList[i].Points.Count - 1];
                    for (int layer = 0; layer < m_specialSegments.Count; layer++)
                    {
                        for (int j = 0; j < m_specialSegments[layer].Count; j++)
                        {
                            if (m_specialSegments[layer][j].SegmentType == Template.SpecialSegmentType.Corkscrew)
                            {

                                // Only the corkscrew's active track segment is used. Its points
                                // are local and are offset by the corkscrew's Location below.
                                TrackSegment curTrackSegment = (m_specialSegments[layer][j] as Corkscrew).TrackSegments[m_specialSegments[layer][j].ActiveTrackSegmentIndex];

                                if (curTrackSegment.Points.Count > 0)
                                {
                                    /*
                                     * Checking for the begin track point at an intersection
                                     * to determine if the track attaches to the begining of the Corkscrew
                                     */
                                    Vector2 endSpecialBegin = Vector2.Zero;
                                    // A corkscrew taller than it is wide counts as vertical, so
                                    // its entry is the bottom-most point and its exit the
                                    // top-most. Otherwise the entry is the left-most point and the
                                    // exit the right-most.
                                    if ((m_specialSegments[layer][j] as Corkscrew).Height > (m_specialSegments[layer][j] as Corkscrew).Width)
                                    {
                                        endSpecialBegin = curTrackSegment.FindBottomMost() + (m_specialSegments[layer][j] as Corkscrew).Location;
                                    }
                                    else
                                    {
                                        endSpecialBegin = curTrackSegment.FindLeftMost() + (m_specialSegments[layer][j] as Corkscrew).Location;
                                    }
                                    float xDiff = Math.Abs(endSpecialBegin.X - trackBegin.X);
                                    float yDiff = Math.Abs(endSpecialBegin.Y - trackBegin.Y);

                                    // The combined condition amounts to both differences being at
                                    // most 3. For example, an entry at (120, 64) and a track start
                                    // at (122, 65) differ by 2 and 1, so they match.
                                    if ((xDiff <= 3 && yDiff <= 3) || (xDiff <= 3 && yDiff == 0) ||
                                        (yDiff <= 3 && xDiff == 0) || (xDiff == 0 && yDiff <= 3) ||
                                        (xDiff == 0 && yDiff == 0))
                                    {
                                        m_trackList[i].BeginCorkScrew = (m_specialSegments[layer][j] as Corkscrew);
                                        m_trackList[i].BeginCorkScrewIndex = j;
                                        m_trackList[i].BeginCorkscrewLayer = layer;
                                        (m_specialSegments[layer][j] as Corkscrew).BeginTrackPoint = trackBegin;
                                        (m_specialSegments[layer][j] as Corkscrew).BeginTrackIndex = i;
                                    }


                                    /*
                                     * Checking for the track begin intersection at the ending of the corkscrew
                                     * to determine if the track attaches to the ending of the Corkscrew
                                     */
                                    Vector2 endSpecialEnd = Vector2.Zero;
                                    if ((m_specialSegments[layer][j] as Corkscrew).Height > (m_specialSegments[layer][j] as Corkscrew).Width)
                                    {
                                        endSpecialEnd = curTrackSegment.FindTopMost() + (m_specialSegments[layer][j] as Corkscrew).Location;
                                    }
                                    else
                                    {
                                        endSpecialEnd = curTrackSegment.FindRightMost() + (m_specialSegments[layer][j] as Corkscrew).Location;
                                    }
                                    xDiff = Math.Abs(endSpecialEnd.X - trackBegin.X);
                                    yDiff = Math.Abs(endSpecialEnd.Y - trackBegin.Y);

                                    // A track whose first point meets the corkscrew's exit is
                                    // still stored as that track's BeginCorkScrew, while the
                                    // corkscrew records the track as its end track.
                                    if ((xDiff <= 3 && yDiff <= 3) || (xDiff <= 3 && yDiff == 0)
                                        || (yDiff <= 3 && xDiff == 0) || (xDiff == 0 && yDiff <= 3)
                                        || (xDiff == 0 && yDiff == 0))
                                    {
                                        m_trackList[i].BeginCorkScrew = (m_specialSegments[layer][j] as Corkscrew);
                                        m_trackList[i].BeginCorkScrewIndex = j;
                                        m_trackList[i].BeginCorkscrewLayer = layer;
                                        (m_specialSegments[layer][j] as Corkscrew).EndTrackPoint = trackBegin;
                                        (m_specialSegments[layer][j] as Corkscrew).EndTrackIndex = i;
                                    }

                                    // The same two comparisons repeat for the track's last point
                                    // and fill EndCorkScrew on the track. When several corkscrews
                                    // match, the one scanned last wins.
                                    xDiff = Math.Abs(endSpecialBegin.X - trackEnd.X);
                                    yDiff = Math.Abs(endSpecialBegin.Y - trackEnd.Y);

                                    if ((xDiff <= 3 && yDiff <= 3) || (xDiff <= 3 && yDiff == 0) ||
                                        (yDiff <= 3 && xDiff == 0) || (xDiff == 0 && yDiff <= 3)
                                        || (xDiff == 0 && yDiff == 0))
                                    {
                                        m_trackList[i].EndCorkScrew = (m_specialSegments[layer][j] as Corkscrew);
                                        m_trackList[i].EndCorkScrewIndex = j;
                                        m_trackList[i].EndCorkscrewLayer = layer;
                                        (m_specialSegments[layer][j] as Corkscrew).BeginTrackPoint = trackEnd;
                                        (m_specialSegments[layer][j] as Corkscrew).BeginTrackIndex = i;
                                    }

                                    xDiff = Math.Abs(endSpecialEnd.X - trackEnd.X);
                                    yDiff = Math.Abs(endSpecialEnd.Y - trackEnd.Y);

                                    if ((xDiff <= 3 && yDiff <= 3) || (xDiff <= 3 && yDiff == 0)
                                        || (yDiff <= 3 && xDiff == 0) || (xDiff == 0 && yDiff <= 3) ||
                                        (xDiff == 0 && yDiff == 0))
                                    {
                                        m_trackList[i].EndCorkScrew = (m_specialSegments[layer][j] as Corkscrew);
                                        m_trackList[i].EndCorkScrewIndex = j;
                                        m_trackList[i].EndCorkscrewLayer = layer;
                                        (m_specialSegments[layer][j] as Corkscrew).EndTrackPoint = trackEnd;
                                        (m_specialSegments[layer][j] as Corkscrew).EndTrackIndex = i;
                                    }
                                }

                            }
                        }
                    }

                }


            }

            // Second pass over corkscrew chains. The right-most member copies the begin track from
            // the left-most corkscrew, and the left-most member copies the end track from the
            // right-most, so both ends know both attached tracks. Corkscrews in the middle of a
            // chain are left as they are.
            for (int i = 0; i < m_specialSegments.Count; i++)
            {
                for (int j = 0; j < m_specialSegments[i].Count; j++)
                {
                    if (m_specialSegments[i][j].SegmentType == Template.SpecialSegmentType.Corkscrew)
                    {
                        if ((m_specialSegments[i][j] as Corkscrew).LeftConnectedSegment != null && (m_specialSegments[i][j] as Corkscrew).RightConnectedSegment == null)
                        {
                            Corkscrew leftCorkscrew = (m_specialSegments[i][j] as Corkscrew).GetLeftMostCorkScrewInChain();
                            (m_specialSegments[i][j] as Corkscrew).BeginTrackIndex = leftCorkscrew.BeginTrackIndex;
                            (m_specialSegments[i][j] as Corkscrew).BeginTrackPoint = leftCorkscrew.BeginTrackPoint;
                        }
                        else if ((m_specialSegments[i][j] as Corkscrew).LeftConnectedSegment == null && (m_specialSegments[i][j] as Corkscrew).RightConnectedSegment != null)
                        {
                            Corkscrew rightCorkscrew = (m_specialSegments[i][j] as Corkscrew).GetRightMostCorkScrewInChain();
                            (m_specialSegments[i][j] as Corkscrew).EndTrackIndex = rightCorkscrew.EndTrackIndex;
                            (m_specialSegments[i][j] as Corkscrew).EndTrackPoint = rightCorkscrew.EndTrackPoint;
                        }

                    }
                }
            }


        }

        /// <summary>
        /// With rescanTrack false, only the segment's connections to every other segment are
        /// checked and m_trackList is left as it was. RescanTracks must then run before tracks
        /// reflect the new connections.
        /// </summary>
        public void PlaceSegment(int layer, int segmentIndex,bool rescanTrack)
        {
            if (rescanTrack)
                PlaceSegment(layer, segmentIndex);
            else
            {
                MapSegment newSegment = m_mapSegments[layer, segmentIndex];
                for (int i = 0; i < m_numberOfLayers; i++)
                {
                    for (int j = 0; j < m_numberOfSegments; j++)
                    {
                        if (m_mapSegments[i, j] != null)
                        {
                            // Compared as object so that reference identity is used, whatever ==
                            // operator MapSegment might define; a segment is never connected to
                            // itself.
                            if (((object)newSegment) != ((object)m_mapSegments[i, j]))
                            {
                                newSegment.CheckConnection(m_mapSegments[i, j]);

                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks the segment against every other segment on every layer, so the cost grows with
        /// layers times slots.
        /// </summary>
        public void PlaceSegment(int layer, int segmentIndex)
        {
            MapSegment newSegment = m_mapSegments[layer, segmentIndex];
            for (int i = 0; i < m_numberOfLayers; i++)
            {
                for (int j = 0; j < m_numberOfSegments; j++)
                {
                    if (m_mapSegments[i, j] != null)
                    {
                        if (((object)newSegment) != ((object)m_mapSegments[i, j]))
                        {
                            newSegment.CheckConnection(m_mapSegments[i, j]);

                        }
                    }
                }
            }
            // Rebuilds tracks only when the placed segment has track points.
            if (newSegment.ActiveTrackSegment != null && newSegment.ActiveTrackSegment.Points.Count > 0)
            {
                RescanTracks();
            }

        }

        /// <summary>
        /// Place a corkscrew and scan for other corkscrews that need to be connected
        /// </summary>
        /// <param name="segmentIndex">the segment being added</param>
        public void PlaceCorkscrewSegment(int segmentIndex, int layer)
        {
            // Tests the new corkscrew against every other corkscrew on every layer, then
            // recomputes track links so the ends of the new chain pick up their attached tracks.
            for (int i = 0; i < SpecialSegments.Count; i++)
            {
                for (int j = 0; j < SpecialSegments[i].Count; j++)
                {
                    SpecialSegment checkSegment = SpecialSegments[i][j];
                    if (checkSegment.SegmentType == Template.SpecialSegmentType.Corkscrew)
                    {
                        if (((object)checkSegment) != ((object)SpecialSegments[layer][segmentIndex]))
                        {
                            (SpecialSegments[layer][segmentIndex] as Corkscrew).CheckConnection((checkSegment as Corkscrew));
                        }
                    }

                }
            }
            ScanForSpecialSegmentConnections();
        }
        #endregion

        #region Track Methods
        /// <summary>
        /// Turns the sprites of each sheet into templates, skipping numbered variants. Names are
        /// split on underscores: a name without one, a name whose last part is not a number, or a
        /// last part of exactly 1 makes a template. So road_1 and road_straight are kept, while
        /// road_2 is skipped.
        /// </summary>
        private void ReadSegmentDefinitions()
        {
            //Read in all the template definitions
            int templateIndex = 0;
            for (int k = 0; k < m_spriteSheets.Count; k++)
            {
                SpriteSheet curSheet = m_spriteSheets[k];
                for (int i = 0; i < curSheet.SourceRectangles.Length; i++)
                {
                    string numberCheck = "";
                    string[] temp = curSheet.SpriteNames[i].Split('_');

                    numberCheck = temp[temp.Length - 1];

                    try
                    {
                        if (temp.Length == 1)
                        {
                            Template defaultTemplate = new Template(k, i, curSheet.SpriteNames[i], curSheet.SourceRectangle(i).Width, curSheet.SourceRectangle(i).Height);
                            m_templates[templateIndex] = defaultTemplate;
                            templateIndex++;
                        }
                        else if (int.Parse(numberCheck) == 1)
                        {
                            Template defaultTemplate = new Template(k, i, curSheet.SpriteNames[i], curSheet.SourceRectangle(i).Width, curSheet.SourceRectangle(i).Height);
                            m_templates[templateIndex] = defaultTemplate;
                            templateIndex++;
                        }
                    }
                    catch (FormatException)
                    {
                        // A non-numeric last part makes int.Parse throw FormatException, which is
                        // caught here and treated like a plain name.
                        Template defaultTemplate = new Template(k, i, curSheet.SpriteNames[i], curSheet.SourceRectangle(i).Width, curSheet.SourceRectangle(i).Height);
                        m_templates[templateIndex] = defaultTemplate;
                        templateIndex++;
                    }



                }
            }
        }

        /// <summary>
        /// Full rebuild: forget every track, mark every segment unassigned with TrackIndex -1,
        /// build tracks from scratch, then relink corkscrews. The reset is needed because
        /// CreateTracks only starts from segments whose TrackIndex is below 0.
        /// </summary>
        public void RescanTracks()
        {
            m_trackList.Clear();
            for (int i = 0; i < m_numberOfLayers; i++)
            {
                for (int j = 0; j < m_numberOfSegments; j++)
                {

                    MapSegment curSegment = m_mapSegments[i, j];

                    if (curSegment != null)
                    {
                        curSegment.TrackIndex = -1;
                    }
                }
            }

            CreateTracks();
            ScanForSpecialSegmentConnections();
            
        }
        /// <summary>
        /// Works in two passes so that open tracks start at an end. The first pass starts a track
        /// from an unvisited segment that lacks a neighbour on one side, and defers segments
        /// connected on both sides. Deferred segments still unvisited afterwards start tracks of
        /// their own, which covers closed loops.
        /// </summary>
        private void CreateTracks()
        {
            List<int> segmentsWithRightConnections = new List<int>();
            List<int> layersOfRightConnections = new List<int>();
            //Create a new track and start adding all the correct Vector2's together
            Track newTrack = new Track();
            int trackIndex = 0;
            for (int k = 0; k < m_numberOfLayers; k++)
            {
                for (int i = 0; i < m_numberOfSegments; i++)
                {
                    MapSegment curSegment = m_mapSegments[k, i];

                    if (curSegment != null)
                    {
                        // Dragged segments, segments without points in their active track segment,
                        // and segments already assigned to a track are not used as starting
                        // points.
                        if (!curSegment.IsDragged
                        && curSegment.Template.TrackSegments[curSegment.ActiveTrackSegmentIndex].Points.Count > 0 &&
                        curSegment.TrackIndex < 0)
                        {
                            if (curSegment.LeftConnectedSegment == null || curSegment.RightConnectedSegment == null)
                            {
                                IterateTrack(ref newTrack, trackIndex, curSegment);
                                m_trackList.Add(newTrack);
                                trackIndex++;
                                newTrack = new Track();
                            }
                            else if (curSegment.RightConnectedSegment != null)
                            {
                                //Add this index to a list of track indexs that need to be iterated before
                                segmentsWithRightConnections.Add(i);
                                layersOfRightConnections.Add(k);
                            }
                        }
                    }
                }

            }
            for (int i = 0; i < segmentsWithRightConnections.Count; i++)
            {
                MapSegment curSegment = m_mapSegments[layersOfRightConnections[i], segmentsWithRightConnections[i]];
                // Segments reached by an earlier walk already have a track index and are skipped,
                // so each loop becomes one track.
                if (curSegment.TrackIndex < 0)
                {
                    IterateTrack(ref newTrack, trackIndex, curSegment);
                    m_trackList.Add(newTrack);
                    trackIndex++;
                    newTrack = new Track();
                }
            }

            //Combine all the Track Points
            for (int i = 0; i < m_trackList.Count; i++)
            {
                // Empty tracks stay in the list unmerged; the others are replaced by their merged
                // copy and get fresh normals.
                if (m_trackList[i].Points.Count > 0)
                {
                    // CombinePoints returns a new Track, so the list entry is replaced rather than
                    // modified.
                    m_trackList[i] = CombinePoints(m_trackList[i]);
                    m_trackList[i].UpdateTrackNormals();
                }
            }
        }

        /// <summary>
        /// Follows a chain one segment per call. Entering from the left neighbour adds the
        /// segment's points in stored order and moves right; entering from the right adds them
        /// reversed and moves left. The walk stops at a missing neighbour or on reaching the
        /// starting segment again, which marks the track as a loop. Recursion depth equals the
        /// chain length.
        /// </summary>
        private MapSegment IterateTrackRecursive(ref Track track, int currentTrackIndex, MapSegment currentSegment, MapSegment previousSegment, MapSegment originalSegment)
        {
            if (currentSegment != null)
            {
                // Marking the segment stops CreateTracks from starting another track from it.
                currentSegment.TrackIndex = currentTrackIndex;
                //Check which side connects to the other segment
                if (currentSegment.LeftConnectedSegment == previousSegment)
                {
                    List<Vector2> tempList = currentSegment.ActiveTrackSegment.Points;

                    for (int i = 0; i < tempList.Count; i++)
                    {
                        // Each point appends one entry to four parallel lists (point, type flag,
                        // rotation vector, layer), which CombinePoints reads by the same index.
                        track.AddPoint(currentSegment.TranslateToWorld(tempList[i]));
                        track.AddTrackType(currentSegment.Template.Flag);
                        track.AddRotationVector(currentSegment.RotationVector);
                        track.AddLayer(currentSegment.Layer);
                    }

                    if (currentSegment.RightConnectedSegment == originalSegment)
                    {
                        track.IsLoop = true;
                        return currentSegment;
                    }
                    else
                    {
                        return IterateTrackRecursive(ref track, currentTrackIndex, currentSegment.RightConnectedSegment, currentSegment, originalSegment);
                    }

                }
                else if (currentSegment.RightConnectedSegment == previousSegment)
                {
                    // The points are copied before reversing so the segment's own list keeps its
                    // order.
                    List<Vector2> tempList = new List<Vector2>();
                    foreach (Vector2 point in currentSegment.ActiveTrackSegment.Points)
                        tempList.Add(point);
                    tempList.Reverse();
                    for (int i = 0; i < tempList.Count; i++)
                    {
                        track.AddPoint(currentSegment.TranslateToWorld(tempList[i]));
                        track.AddTrackType(currentSegment.Template.Flag);
                        track.AddRotationVector(currentSegment.RotationVector);
                        track.AddLayer(currentSegment.Layer);
                    }

                    if (currentSegment.LeftConnectedSegment == originalSegment)
                    {
                        track.IsLoop = true;

                        return currentSegment;

                    }
                    else
                    {
                        return IterateTrackRecursive(ref track, currentTrackIndex, currentSegment.LeftConnectedSegment, currentSegment, originalSegment);
                    }

                }
                else
                {
                    // Neither neighbour is the previous segment. This happens, for example, for a
                    // lone segment, which IterateTrack passes as its own previous; its points go
                    // in forward and the walk moves left.
                    List<Vector2> tempList = currentSegment.ActiveTrackSegment.Points;

                    for (int i = 0; i < tempList.Count; i++)
                    {
                        track.AddPoint(currentSegment.TranslateToWorld(tempList[i]));
                        track.AddTrackType(currentSegment.Template.Flag);
                        track.AddRotationVector(currentSegment.RotationVector);
                        track.AddLayer(currentSegment.Layer);
                    }

                    return IterateTrackRecursive(ref track, currentTrackIndex, currentSegment.LeftConnectedSegment, currentSegment, originalSegment);
                }
            }
            else
            {
                // A null neighbour ends an open track.
                return currentSegment;
            }
        }

        /// <summary>
        /// Adds the starting segment's points and starts the walk away from its free end, so a
        /// track begins at an open end when it has one.
        /// </summary>
        private void IterateTrack(ref Track track, int currentTrackIndex, MapSegment currentSegment)
        {
            // A segment with no neighbours is handed whole to the recursive walk, which adds its
            // points once.
            if (currentSegment.RightConnectedSegment == null && currentSegment.LeftConnectedSegment == null)
            {
                IterateTrackRecursive(ref track, currentTrackIndex, currentSegment, currentSegment, currentSegment);

            }
            else if (currentSegment.LeftConnectedSegment == null)
            {
                // Free on the left: points go in forward and the walk moves right.
                currentSegment.TrackIndex = currentTrackIndex;
                List<Vector2> tempList = currentSegment.ActiveTrackSegment.Points;
                for (int i = 0; i < tempList.Count; i++)
                {
                    track.AddPoint(currentSegment.TranslateToWorld(tempList[i]));
                    track.AddTrackType(currentSegment.Template.Flag);
                    track.AddRotationVector(currentSegment.RotationVector);
                    track.AddLayer(currentSegment.Layer);
                }

                IterateTrackRecursive(ref track, currentTrackIndex, currentSegment.RightConnectedSegment, currentSegment, currentSegment);

            }
            else if (currentSegment.RightConnectedSegment == null)
            {
                // Free on the right: points go in reversed and the walk moves left, so the track
                // still starts at the free end.
                currentSegment.TrackIndex = currentTrackIndex;
                List<Vector2> tempList = new List<Vector2>();
                foreach (Vector2 point in currentSegment.ActiveTrackSegment.Points)
                    tempList.Add(point);
                tempList.Reverse();

                for (int i = 0; i < tempList.Count; i++)
                {
                    track.AddPoint(currentSegment.TranslateToWorld(tempList[i]));
                    track.AddTrackType(currentSegment.Template.Flag);
                    track.AddRotationVector(currentSegment.RotationVector);
                    track.AddLayer(currentSegment.Layer);
                }

                IterateTrackRecursive(ref track, currentTrackIndex, currentSegment.LeftConnectedSegment, currentSegment, currentSegment);
            }
            else
            {
                // Connected on both sides, which only comes from CreateTracks' second pass. Points
                // go in forward and the walk moves right until it reaches this segment again.
                currentSegment.TrackIndex = currentTrackIndex;

                List<Vector2> tempList = currentSegment.ActiveTrackSegment.Points;
                for (int i = 0; i < tempList.Count; i++)
                {
                    track.AddPoint(currentSegment.TranslateToWorld(tempList[i]));
                    track.AddTrackType(currentSegment.Template.Flag);
                    track.AddRotationVector(currentSegment.RotationVector);
                    track.AddLayer(currentSegment.Layer);
                }

                IterateTrackRecursive(ref track, currentTrackIndex, currentSegment.RightConnectedSegment, currentSegment, currentSegment);

            }
        }

        /// <summary>
        /// Builds a new track in which a pair of consecutive points lying within 3 units of each
        /// other collapses into one point. Requires at least two entries in TrackType. Example:
        /// (100, 50) followed by (101, 50) differ by 1 horizontally, so only (101, 50) is kept and
        /// the scan jumps past both.
        /// </summary>
        private Track CombinePoints(Track currentTrack)
        {
            int lastCount = 1;
            Track combinedTrack = new Track();
            combinedTrack.AddPoint(currentTrack.Points[0]);
            // The first point's attributes are kept only when the first two points share a track
            // type. The attribute lists can therefore end up shorter than the point list.
            if (currentTrack.TrackType[0] == currentTrack.TrackType[1])
            {
                combinedTrack.AddTrackType(currentTrack.TrackType[0]);
                combinedTrack.AddRotationVector(currentTrack.RotationVector[0]);
                combinedTrack.AddLayer(currentTrack.TrackLayers[0]);
            }
            for (int i = 1; i < currentTrack.Points.Count; )
            {
                // The last point is added without attributes and ends the loop.
                if (i == currentTrack.Points.Count - 1)
                {
                    combinedTrack.AddPoint(currentTrack.Points[i]);
                    i++;
                }
                else
                {
                    Vector2 first = currentTrack.Points[i];
                    Vector2 second = currentTrack.Points[i + 1];
                    lastCount += 2;
                    Vector2 Final = Vector2.Zero;

                    float x = second.X - first.X;
                    float y = second.Y - first.Y;



                    // Mostly horizontal close pair: keep the point with the larger X, or the other
                    // one if it is already in the merged track; attributes come from the second
                    // point. When the X values are equal, the first point is kept.
                    if (Math.Abs(x) <= 3 && Math.Abs(y) <= 3 && Math.Abs(x) >= Math.Abs(y))
                    {
                        if (second.X > first.X)
                        {
                            Final = second;
                            if (combinedTrack.Points.Contains(Final))
                                Final = first;
                            combinedTrack.AddTrackType(currentTrack.TrackType[(i + 1)]);
                            combinedTrack.AddRotationVector(currentTrack.RotationVector[(i + 1)]);
                            combinedTrack.AddLayer(currentTrack.TrackLayers[(i + 1)]);
                        }
                        else
                        {
                            Final = first;
                            if (combinedTrack.Points.Contains(Final))
                                Final = second;
                            combinedTrack.AddTrackType(currentTrack.TrackType[(i + 1)]);
                            combinedTrack.AddRotationVector(currentTrack.RotationVector[(i + 1)]);
                            combinedTrack.AddLayer(currentTrack.TrackLayers[(i + 1)]);
                        }
                        combinedTrack.AddPoint(Final);
                        i = i + 2;
                    }
                    else if (Math.Abs(y) <= 3 && Math.Abs(x) <= 3)
                    {
                        // Mostly vertical close pair: the same rule applied to Y, keeping the
                        // point with the larger Y.
                        if (second.Y > first.Y)
                        {
                            Final = second;
                            if (combinedTrack.Points.Contains(Final))
                                Final = first;
                            combinedTrack.AddTrackType(currentTrack.TrackType[(i + 1)]);
                            combinedTrack.AddRotationVector(currentTrack.RotationVector[(i + 1)]);
                            combinedTrack.AddLayer(currentTrack.TrackLayers[(i + 1)]);
                        }
                        else
                        {
                            Final = first;
                            if (combinedTrack.Points.Contains(Final))
                                Final = second;
                            combinedTrack.AddTrackType(currentTrack.TrackType[(i + 1)]);
                            combinedTrack.AddRotationVector(currentTrack.RotationVector[(i + 1)]);
                            combinedTrack.AddLayer(currentTrack.TrackLayers[(i + 1)]);
                        }
                        combinedTrack.AddPoint(Final);
                        i = i + 2;
                    }
                    else if (Math.Abs(y) == 0 && Math.Abs(x) <= 0)
                    {
                        Final = first;
                        if (combinedTrack.Points.Contains(Final))
                            Final = second;
                        combinedTrack.AddTrackType(currentTrack.TrackType[(i + 1)]);
                        combinedTrack.AddRotationVector(currentTrack.RotationVector[(i + 1)]);
                        combinedTrack.AddLayer(currentTrack.TrackLayers[(i + 1)]);
                        combinedTrack.AddPoint(Final);
                        i = i + 2;
                    }
                    else
                    {
                        // Points further apart than 3 are copied one at a time, and attributes
                        // follow only when this point and the next share a track type.
                        combinedTrack.AddPoint(currentTrack.Points[i]);
                        if (currentTrack.TrackType[i] == currentTrack.TrackType[i + 1])
                        {
                            combinedTrack.AddTrackType(currentTrack.TrackType[i]);
                            combinedTrack.AddRotationVector(currentTrack.RotationVector[i]);
                            combinedTrack.AddLayer(currentTrack.TrackLayers[i]);
                        }
                        i = i + 1;
                    }
                }
            }

            // Repeats the nudging pass until no two points are equal, since one pass can create a
            // new clash.
            while (FindDuplicatePoints(combinedTrack))
            {
                FixDuplicatePoints(combinedTrack);
            }
            // Loop status carries over from the unmerged track.
            if (currentTrack.IsLoop)
                combinedTrack.IsLoop = currentTrack.IsLoop;

            return combinedTrack;
        }

        /// <summary>
        /// Moves duplicated points 0.5 along X. Updates happen in place, so for two points at (40,
        /// 20) the first becomes (40.5, 20), and the second then finds no partner and stays.
        /// </summary>
        private void FixDuplicatePoints(Track track)
        {
            for (int i = 0; i < track.Points.Count; i++)
            {
                int count = 0;
                for (int j = 0; j < track.Points.Count; j++)
                {
                    if (track.Points[i] == track.Points[j])
                        count++;
                }
                if (count > 1)
                {
                    Vector2 tempPoint = track.Points[i];
                    tempPoint.X += 0.5f;
                    track.Points[i] = tempPoint;
                }

            }
        }


        /// <summary>
        /// True as soon as any point appears more than once. Comparison uses ==, which for Vector2
        /// is exact equality of components.
        /// </summary>
        private bool FindDuplicatePoints(Track track)
        {
            foreach (Vector2 point in track.Points)
            {
                int count = 0;
                foreach (Vector2 point2 in track.Points)
                {
                    if (point2 == point)
                        count++;
                }
                if (count > 1)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the world-space points of the segment's part of its track; props yield an empty
        /// list. The segment's TrackIndex must refer to an entry in m_trackList, so tracks must
        /// have been rebuilt since the segment was connected.
        /// </summary>
        public List<Vector2> GetSegmentTrackPoints(MapSegment currentSegment)
        {
            if (currentSegment.Template.IsFlagOn(Template.Flags.Prop))
                return new List<Vector2>();
            List<Vector2> toReturn = new List<Vector2>();

            Track curTrack = m_trackList[currentSegment.TrackIndex];

            // A track point within 3 units of the segment's right-most or left-most track point on
            // both axes counts as one of its ends. For a right-most point at (200, 100), that
            // window is X 197 to 203 and Y 97 to 103.
            int variance = 3;
            int beginIndex = -1;
            int endIndex = -1;

            float rightMaxXVariant = currentSegment.RightMostTrackPoint.X + variance;
            float rightMinXVariant = currentSegment.RightMostTrackPoint.X - variance;
            float rightMaxYVariant = currentSegment.RightMostTrackPoint.Y + variance;
            float rightMinYVariant = currentSegment.RightMostTrackPoint.Y - variance;

            float leftMaxXVariant = currentSegment.LeftMostTrackPoint.X + variance;
            float leftMinXVariant = currentSegment.LeftMostTrackPoint.X - variance;
            float leftMaxYVariant = currentSegment.LeftMostTrackPoint.Y + variance;
            float leftMinYVariant = currentSegment.LeftMostTrackPoint.Y - variance;

            bool isRightSide = false;

            // The first matching point becomes beginIndex and the second becomes endIndex, and
            // isRightSide records which end was met first. Matches after the second are ignored.
            for (int i = 0; i < curTrack.Points.Count; i++)
            {
                if (curTrack.Points[i].X >= rightMinXVariant && curTrack.Points[i].X <= rightMaxXVariant && curTrack.Points[i].Y >= rightMinYVariant && curTrack.Points[i].Y <= rightMaxYVariant)
                {
                    if (beginIndex == -1)
                    {
                        beginIndex = i;
                        isRightSide = true;
                    }
                    else if (endIndex == -1)
                    {
                        endIndex = i;
                    }
                }
                if (curTrack.Points[i].X >= leftMinXVariant && curTrack.Points[i].X <= leftMaxXVariant && curTrack.Points[i].Y >= leftMinYVariant && curTrack.Points[i].Y <= leftMaxYVariant)
                {
                    if (beginIndex == -1)
                    {
                        beginIndex = i;
                        isRightSide = false;
                    }
                    else if (endIndex == -1)
                    {
                        endIndex = i;
                    }
                }

            }

            // With no match, both indices stay -1 and nothing is copied.
            for (int i = beginIndex; i <= endIndex; i++)
            {
                toReturn.Add(curTrack.Points[i]);
            }

            // A length that differs from the segment's own point count means merging changed this
            // stretch. The result is then rebuilt from the two matched end points, with the
            // interior taken from the segment in world space, and reversed when the left end was
            // met first; this needs at least one match.
            if (toReturn.Count != currentSegment.ActiveTrackSegment.Count)
            {
                List<Vector2> final = new List<Vector2>();
                final.Add(toReturn[0]);
                for (int i = 1; i < currentSegment.ActiveTrackSegment.Count - 1; i++)
                {
                    final.Add(currentSegment.TranslateToWorld(currentSegment.ActiveTrackSegment.Points[i]));
                }
                final.Add(toReturn[toReturn.Count - 1]);
                if (!isRightSide)
                    final.Reverse();

                return final;
            }
            else
            {
                return toReturn;
            }
        }

        #endregion
        /// <summary>
        /// Selects the grid used by Grid, GridWidth, GridHeight and ScaledGridSize; layer must be
        /// below GridList.Count.
        /// </summary>
        public void SetCurrentLayer(int layer)
        {
            m_grid = m_gridList[layer];            
        }
    }
}
