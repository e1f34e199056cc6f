/*
 * Reads a binary level file into a Map, in either the current layout or an older one. The choice
 * depends on whether a leading version string equals map.CurrentLevelVersion. OpenFileHandle must
 * first open the reader, using any FileMode other than Create or CreateNew. LoadLevel or
 * LoadDefaultTemplateData then walks the sections strictly in file order, and each private loader
 * consumes exactly the bytes its Save counterpart wrote while sharing the same ref Map.
 * LoadInitialInformation runs first because it builds the per-layer grids and lists that later
 * sections fill, and special segments are read before tracks so tracks can resolve corkscrew
 * references. Entries whose template name no longer matches a loaded template are read and
 * discarded to keep the stream aligned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RacerLevelEditor
{
    public partial class MapFileController
    {
        #region Fields
        /// <summary>
        /// Writer used by the Save methods; OpenFileHandle sets it only for FileMode.Create or
        /// CreateNew, and CloseFileHandle clears it.
        /// </summary>
        private BinaryWriter m_fileHandle;
        /// <summary>
        /// Reader used by every Load method; each assumes OpenFileHandle has set it and that the
        /// stream sits exactly where the previous section stopped.
        /// </summary>
        private BinaryReader m_fileReaderHandle;
        #endregion

        #region Constructor

        /// <summary>
        /// Both handles start null, so CloseFileHandle does nothing harmful before anything is
        /// opened.
        /// </summary>
        public MapFileController()
        {
            m_fileHandle = null;
            m_fileReaderHandle = null;
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Opens one of the two handles and reports success. Create and CreateNew open the writer
        /// and every other mode opens the reader, so a second call replaces the handle of the same
        /// kind. Only FileNotFoundException becomes false; any other exception from File.Open
        /// reaches the caller.
        /// </summary>
        public bool OpenFileHandle(String path, FileMode fileMode, FileAccess fileAccess)
        {
            String pathToUse;
            // Only a backslash marks a real path: "track1" becomes "data/track1.mtg", and "maps/a"
            // also counts as a bare name and becomes "data/maps/a.mtg".
            if(!path.Contains("\\"))
            {
                pathToUse = "data/" + path + ".mtg";
            }
            else
            {
                pathToUse = path;
            }

            try
            {

                if (fileMode == FileMode.Create || fileMode == FileMode.CreateNew)
                {
                    m_fileHandle = new BinaryWriter(File.Open(pathToUse, fileMode, fileAccess));
                }
                else
                {
                    m_fileReaderHandle = new BinaryReader(File.Open(pathToUse, fileMode, fileAccess));
                }
                return true;
            }
            catch(FileNotFoundException)
            {
                // File.Open threw before any assignment, so both handle fields keep their previous
                // values.
                return false;
            }
        }
        /// <summary>
        /// Closes and clears whichever handles are open, so it works after a load, after a save, or
        /// twice in a row; it always returns true.
        /// </summary>
        public bool CloseFileHandle()
        {
            if (m_fileHandle != null)
            {
                m_fileHandle.Close();
                m_fileHandle = null;
            }
            if (m_fileReaderHandle != null)
            {
                m_fileReaderHandle.Close();
                m_fileReaderHandle = null;
            }
            return true;
        }
        /// <summary>
        /// Reads a whole level into map in the fixed order SaveLevel writes: header, optional
        /// templates, map segments, special segments, props, tracks, then player start. The reader
        /// must be at the start of the file. Every section has to be consumed even when its
        /// contents are discarded, because each one begins where the previous one stopped.
        /// </summary>
        public void LoadLevel(string name, ref Map map)
        {
            // Path is set first because LoadInitialInformation checks it for "maps" to decide
            // whether the template count belongs to the header or to the template section.
            map.Path = name;
            // ReadString reads the length-prefixed string that BinaryWriter.Write(string) produced
            // in SaveInitialInformation.
            String version = m_fileReaderHandle.ReadString();
            bool upToDate = false;
            // Any other version string, older or unknown, is read with the legacy layout.
            if (version == map.CurrentLevelVersion)
            {
                upToDate = true;
            }

            //load the data in the file
            LoadInitialInformation(ref map, upToDate);

            // Mirrors SaveLevel, which writes a template section only when map.Path contains
            // "maps"; the name given here must pass the same test as the path used when saving, or
            // every later section starts at the wrong offset.
            if (name.Contains("maps"))
            {
                LoadTemplateInformation(ref map, upToDate);
            }
            LoadMapSegmentInformation(ref map, upToDate);
            // Special segments come before tracks because LoadTrackInformation looks corkscrews up
            // in map.SpecialSegments by layer and index.
            LoadSpecialSegmentInformation(ref map, upToDate);
            LoadPropSegmentInformation(ref map, upToDate);
            LoadTrackInformation(ref map, upToDate);
            LoadPlayerStartInformation(ref map, upToDate);
            // This overrides the header's layer count only after loading, so the per-layer lists
            // built during loading follow the count stored in the file.
            map.NumberOfLayers = 3;
        }

        /// <summary>
        /// Reads only the header and the template section and leaves the rest of the file unread.
        /// The version string is consumed but ignored, and both sections are parsed in the current
        /// layout.
        /// </summary>
        public void LoadDefaultTemplateData(string name, ref Map map)
        {
            map.Path = name;
            String version = m_fileReaderHandle.ReadString();
            LoadInitialInformation(ref map, true);
            LoadTemplateInformation(ref map, true);
            
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Reads the level header and allocates one Grid, one special-segment list and one prop
        /// list per layer, all from the header's grid values; map.Path must already be set. The
        /// current layout has a lap count after the stunt time, and the legacy layout has no lap
        /// count and always carries a template count.
        /// </summary>
        void LoadInitialInformation(ref Map map,bool loadCurrentLevelVersion)
        {

           
            if (loadCurrentLevelVersion == true)
            {
                map.StuntTime = m_fileReaderHandle.ReadInt32();
                map.NumberOfLaps = m_fileReaderHandle.ReadInt32();
                map.BackgroundName = m_fileReaderHandle.ReadString();
                map.NumberOfSegments = m_fileReaderHandle.ReadInt32();
                map.NumberOfLayers = m_fileReaderHandle.ReadInt32();

                // The saver writes map.GridSize, then the width and height of layer 0's grid, and
                // every layer is built from these same three values.
                int gridSize = m_fileReaderHandle.ReadInt32();
                int gridWidth = m_fileReaderHandle.ReadInt32();
                int gridHeight = m_fileReaderHandle.ReadInt32();
                // The saver always ends the header with Template.Count. For "maps" paths that
                // value is left in the stream and read by LoadTemplateInformation as
                // templatesInUse; for other paths it is consumed here and discarded.
                if (!map.Path.Contains("maps"))
                {
                    int numberOfTemplates = m_fileReaderHandle.ReadInt32();
                }

               
                // The lists are appended to rather than replaced, so a fresh Map is expected, and
                // the GridList[0] lookup below needs at least one grid in the list.
                for (int i = 0; i < map.NumberOfLayers; i++)
                {
                    map.GridList.Add(new Grid(gridWidth, gridHeight, gridSize));
                    map.SpecialSegments.Add(new List<SpecialSegment>());
                    map.PropSegments.Add(new List<Prop>());
                }
                // Layer 0's grid becomes the active one.
                map.Grid = map.GridList[0];
               
            }
            else
            {
                map.StuntTime = m_fileReaderHandle.ReadInt32();
                map.BackgroundName = m_fileReaderHandle.ReadString();
                map.NumberOfSegments = m_fileReaderHandle.ReadInt32();
                map.NumberOfLayers = m_fileReaderHandle.ReadInt32();

                int gridSize = m_fileReaderHandle.ReadInt32(); 
                int gridWidth = m_fileReaderHandle.ReadInt32();
                int gridHeight = m_fileReaderHandle.ReadInt32();
                // The legacy layout always stores the template count here, whatever the path.
                int numberOfTemplates = m_fileReaderHandle.ReadInt32();

                for (int layerIndex = 0; layerIndex < map.NumberOfLayers; ++layerIndex)
                {
                    map.GridList.Add(new Grid(gridWidth, gridHeight, gridSize));
                    map.SpecialSegments.Add(new List<SpecialSegment>());
                    map.PropSegments.Add(new List<Prop>());
                }
                map.Grid = map.GridList[0];
            }
        }
        /// <summary>
        /// Walks a current-layout template section exactly as LoadTemplateInformation does but
        /// keeps nothing, leaving the stream just past the -1 terminator; for the legacy layout it
        /// reads nothing. Both outcomes of the name lookup consume the same bytes, so the lookup
        /// result never changes what is read.
        /// </summary>
        void LoadAndSkipTemplateInformation(ref Map map, bool loadCurrentLevelVersion)
        {
            
            if (loadCurrentLevelVersion == true)
            {
                int templatesInUse = m_fileReaderHandle.ReadInt32();
                // The position is remembered so the stream can be rewound after peeking at the
                // next four bytes.
                long templateStreamLocation = m_fileReaderHandle.BaseStream.Position;
                int endSeperator = m_fileReaderHandle.ReadInt32();
                while (endSeperator != -1)
                {
                    m_fileReaderHandle.BaseStream.Position = templateStreamLocation;
                    String templateName = m_fileReaderHandle.ReadString();
                    int templateIndex = FindTemplateIndexFromName(ref map, templateName);
                    if (templateIndex != -1)
                    {
                        for (int i = 0; i < Template.MaximumTrackSegments; ++i)
                        {
                            int trackCount = m_fileReaderHandle.ReadInt32();
                            int leftFlag = m_fileReaderHandle.ReadInt32();
                            int rightFlag = m_fileReaderHandle.ReadInt32();
                            for (int point = 0; point < trackCount; ++point)
                            {
                                Vector2 temp = new Vector2(m_fileReaderHandle.ReadSingle(), m_fileReaderHandle.ReadSingle());
                            }

                        }
                        // The template flag, read only to move past it.
                        int flag = m_fileReaderHandle.ReadInt32();
                    }
                    else // this track Segment was removed - load it and skip it.
                    {
                        for (int i = 0; i < Template.MaximumTrackSegments; ++i)
                        {
                            int trackCount = m_fileReaderHandle.ReadInt32();
                            int leftFlag = m_fileReaderHandle.ReadInt32();
                            int rightFlag = m_fileReaderHandle.ReadInt32();
                            for (int point = 0; point < trackCount; ++point)
                            {
                                float xPoint = m_fileReaderHandle.ReadSingle();
                                float yPoint = m_fileReaderHandle.ReadSingle();
                               
                            }

                        }
                        int flag = m_fileReaderHandle.ReadInt32();

                    }
                    templateStreamLocation = m_fileReaderHandle.BaseStream.Position;
                    endSeperator = m_fileReaderHandle.ReadInt32();
                }
            }
        }

        /// <summary>
        /// Reads the template section into map.Templates. In the current layout each entry is a
        /// name, then Template.MaximumTrackSegments segments (point count, left and right snap
        /// style, points), then a flag, and the list ends with a -1 Int32; entries are matched to
        /// existing templates by name. In the legacy layout entries have no name and are applied to
        /// map.Templates in file order from index 0.
        /// </summary>
        void LoadTemplateInformation(ref Map map, bool loadCurrentLevelVersion)
        {
            
            if (loadCurrentLevelVersion == true)
            {
                // Consumes the template count the saver wrote at the end of the header; the loop
                // below stops on the terminator, not on this count.
                int templatesInUse = m_fileReaderHandle.ReadInt32();
                long templateStreamLocation = m_fileReaderHandle.BaseStream.Position;
                // Peek: if these four bytes are not the -1 terminator, they are the start of the
                // next template's length-prefixed name, so the loop rewinds and rereads them as a
                // string.
                int endSeperator = m_fileReaderHandle.ReadInt32();
                while (endSeperator != -1)
                {
                    m_fileReaderHandle.BaseStream.Position = templateStreamLocation;
                    String templateName = m_fileReaderHandle.ReadString();
                    int templateIndex = FindTemplateIndexFromName(ref map, templateName);
                    // A name with no match, such as a template removed since the file was saved,
                    // goes to the else branch, which reads the same bytes and discards them.
                    if (templateIndex != -1)
                    {
                        // This count must equal the number of TrackSegments the saver wrote for
                        // each template, or every later entry is misread.
                        for (int i = 0; i < Template.MaximumTrackSegments; ++i)
                        {
                            int trackCount = m_fileReaderHandle.ReadInt32();
                            int leftFlag = m_fileReaderHandle.ReadInt32();
                            int rightFlag = m_fileReaderHandle.ReadInt32();
                            // Existing points are cleared so loading replaces the segment's shape
                            // instead of appending to it.
                            map.Templates[templateIndex].TrackSegments[i].Points.Clear();
                            for (int point = 0; point < trackCount; ++point)
                            {
                                Vector2 temp = new Vector2(m_fileReaderHandle.ReadSingle(), m_fileReaderHandle.ReadSingle());
                                // Points are added with SnapStyle.None, and the saved snap styles
                                // are applied after the loop.
                                map.Templates[templateIndex].AddPoint(i, temp, map.GridSize, Template.SnapStyle.None, true, true);
                            }
                            // after the points, as adding a point sets the snap styles
                            map.Templates[templateIndex].TrackSegments[i].LeftMostSnapStyle = (Template.SnapStyle)leftFlag;
                            map.Templates[templateIndex].TrackSegments[i].RightMostSnapStyle = (Template.SnapStyle)rightFlag;

                        }
                        // The flag is read so the stream stays aligned, but this branch does not
                        // assign it to the template.
                        int flag = m_fileReaderHandle.ReadInt32();
                    }
                    else // this track Segment was removed - load it and skip it.
                    {
                        for (int i = 0; i < Template.MaximumTrackSegments; ++i)
                        {
                            int trackCount = m_fileReaderHandle.ReadInt32();
                            int leftFlag = m_fileReaderHandle.ReadInt32();
                            int rightFlag = m_fileReaderHandle.ReadInt32();
                            for (int point = 0; point < trackCount; ++point)
                            {
                                float xPoint = m_fileReaderHandle.ReadSingle();
                                float yPoint = m_fileReaderHandle.ReadSingle();
                            }

                        }
                        int flag = m_fileReaderHandle.ReadInt32();

                    }
                    // Same peek as before the loop: remember where the next entry would start,
                    // then test for the terminator.
                    templateStreamLocation = m_fileReaderHandle.BaseStream.Position;
                    endSeperator = m_fileReaderHandle.ReadInt32();
                }
            }
            else
            {
                // The legacy count is read and not used; entries are consumed until the -1
                // terminator.
                int tempTemplateNumber = m_fileReaderHandle.ReadInt32();
                int tempTemplateIndex = 0;

                long tempTemplateLocationPosition = m_fileReaderHandle.BaseStream.Position;
                int endSeperator = m_fileReaderHandle.ReadInt32();

                while (endSeperator != -1)
                {
                    // Rewinds over the peeked Int32, which is really the first segment's point
                    // count.
                    m_fileReaderHandle.BaseStream.Position = tempTemplateLocationPosition;
                    for (int i = 0; i < Template.MaximumTrackSegments; ++i)
                    {
                        int totalTrackSegments = m_fileReaderHandle.ReadInt32();
                        // Legacy entries store both snap styles before the points, and they are
                        // assigned before any point is added.
                        map.Templates[tempTemplateIndex].TrackSegments[i].LeftMostSnapStyle = (Template.SnapStyle)m_fileReaderHandle.ReadInt32();
                        map.Templates[tempTemplateIndex].TrackSegments[i].RightMostSnapStyle = (Template.SnapStyle)m_fileReaderHandle.ReadInt32();
                        for (int pointIndex = 0; pointIndex < totalTrackSegments; ++pointIndex)
                        {
                            Vector2 tempPoint = new Vector2(m_fileReaderHandle.ReadSingle(), m_fileReaderHandle.ReadSingle());
                            map.Templates[tempTemplateIndex].AddPoint(i, tempPoint, map.GridSize, Template.SnapStyle.None, true, true);
                        }
                    }
                    int flagType = m_fileReaderHandle.ReadInt32();
                    // Unlike the current layout, the legacy layout applies each template's flag.
                    map.Templates[tempTemplateIndex].Flag = (Template.Flags)flagType;
                    // Templates are matched by position, so map.Templates must have at least as
                    // many entries as the file, in the same order.
                    ++tempTemplateIndex;
                    tempTemplateLocationPosition = m_fileReaderHandle.BaseStream.Position;
                    endSeperator = m_fileReaderHandle.ReadInt32();
                }
            }
        }

        /// <summary>
        /// Linear search that returns the first index whose non-null template has exactly this name
        /// (ordinal, case-sensitive equality), or -1 when none matches or the array is empty. With
        /// duplicate names the lowest index wins.
        /// </summary>
        private int FindTemplateIndexFromName(ref Map map, String name)
        {
            for (int i = 0; i < map.Templates.Length; ++i)
            {
                if (map.Templates[i] != null && map.Templates[i].Name == name)
                {
                    return i;
                }
            }
            return -1;
        }


        /// <summary>
        /// Fills map.MapSegments, a layers-by-segments array, one entry per slot with all of layer
        /// 0's slots first. Each placed segment also reserves its footprint in that layer's Grid
        /// through AddBlock, tagged with its slot index.
        /// </summary>
        void LoadMapSegmentInformation(ref Map map, bool loadCurrentLevelVersion)
        {
            if (loadCurrentLevelVersion == true)
            {

                // The first dimension is fixed at 3, so this branch needs NumberOfLayers to be at
                // most 3.
                map.MapSegments = new MapSegment[3, map.NumberOfSegments];
                //Load the Map Segments
                for (int layerIndex = 0; layerIndex < map.NumberOfLayers; ++layerIndex)
                {
                    for (int mapSegmentIndex = 0; mapSegmentIndex < map.NumberOfSegments; ++mapSegmentIndex)
                    {
                        String templateName;
                        templateName = m_fileReaderHandle.ReadString();
                        // The saver writes the text "null" for an empty slot and nothing more. A
                        // template actually named "null" would therefore also load as an empty
                        // slot.
                        if (templateName == "null")
                        {
                            map.MapSegments[layerIndex, mapSegmentIndex] = null;
                        }
                        else
                        {

                            int templateIndex = FindTemplateIndexFromName(ref map, templateName);
                            if (templateIndex != -1)
                            {
                                MapSegment.Rotation currentRotation;
                                SpriteEffects currentFlip;
                                bool trackFlip;
                                // Field order must match SaveMapSegmentInformation: rotation,
                                // flip, track flip, track index, X, Y, layer, active track
                                // segment.
                                currentRotation = (MapSegment.Rotation)m_fileReaderHandle.ReadInt32();
                                currentFlip = (SpriteEffects)m_fileReaderHandle.ReadInt32();
                                trackFlip = m_fileReaderHandle.ReadBoolean();
                                map.MapSegments[layerIndex, mapSegmentIndex] = new MapSegment(map.Templates[templateIndex], currentRotation, currentFlip, trackFlip);

                                map.MapSegments[layerIndex, mapSegmentIndex].TemplateIndex = templateIndex;
                                map.MapSegments[layerIndex, mapSegmentIndex].TrackIndex = m_fileReaderHandle.ReadInt32();
                                map.MapSegments[layerIndex, mapSegmentIndex].m_location.X = m_fileReaderHandle.ReadSingle();
                                map.MapSegments[layerIndex, mapSegmentIndex].m_location.Y = m_fileReaderHandle.ReadSingle();
                                map.MapSegments[layerIndex, mapSegmentIndex].Layer = m_fileReaderHandle.ReadInt32();
                                map.MapSegments[layerIndex, mapSegmentIndex].ActiveTrackSegmentIndex = m_fileReaderHandle.ReadInt32();

                                // The footprint in cells uses integer division: a segment 256 wide
                                // on 64-pixel cells covers 4 cells, and a width of 100 gives 1.
                                int width = map.MapSegments[layerIndex, mapSegmentIndex].Width / map.GridList[layerIndex].GridCellSize;
                                int height = map.MapSegments[layerIndex, mapSegmentIndex].Height / map.GridList[layerIndex].GridCellSize;
                                // The pixel location becomes a cell the same way, so X 640 with
                                // 64-pixel cells gives column 10. The block is tagged with
                                // mapSegmentIndex so a grid cell can be traced back to this slot.
                                map.GridList[layerIndex].AddBlock((int)map.MapSegments[layerIndex, mapSegmentIndex].m_location.X / map.GridList[layerIndex].GridCellSize, (int)map.MapSegments[layerIndex, mapSegmentIndex].m_location.Y / map.GridList[layerIndex].GridCellSize, width, height, mapSegmentIndex);
                                // PlaceSegment runs only in the level-editor state; in other
                                // states the segment is stored and blocked in the grid without it.
                                if (map.CurrentState == Map.State.LevelEditor)
                                {
                                    map.PlaceSegment(layerIndex, mapSegmentIndex, false);
                                }
                            }
                            else
                            {
                                // The template is gone, so the slot stays empty and its eight
                                // saved fields are read only to move past them.
                                map.MapSegments[layerIndex, mapSegmentIndex] = null;
                                int rotation = m_fileReaderHandle.ReadInt32();
                                int flip = m_fileReaderHandle.ReadInt32();
                                bool trackFlip = m_fileReaderHandle.ReadBoolean();
                                int trackIndex = m_fileReaderHandle.ReadInt32();
                                float xLoc = m_fileReaderHandle.ReadSingle();
                                float yLoc = m_fileReaderHandle.ReadSingle();
                                int layer = m_fileReaderHandle.ReadInt32();
                                int activeTrackSegIndex = m_fileReaderHandle.ReadInt32();
                            }
                        }
                    }
                }
            }
            else
            {
                // The legacy layout sizes the first dimension from the header's layer count.
                map.MapSegments = new MapSegment[map.NumberOfLayers, map.NumberOfSegments];
                //Load the Map Segments
                for (int layerIndex = 0; layerIndex < map.NumberOfLayers; ++layerIndex)
                {
                    for (int mapSegmentIndex = 0; mapSegmentIndex < map.NumberOfSegments; ++mapSegmentIndex)
                    {
                        // Legacy files refer to templates by array index instead of name, with -1
                        // marking an empty slot. Any other value indexes map.Templates directly
                        // and must be in range.
                        int templateIndex = m_fileReaderHandle.ReadInt32();
                        if (templateIndex == -1)
                        {
                            map.MapSegments[layerIndex, mapSegmentIndex] = null;
                        }
                        else
                        {

                            MapSegment.Rotation currentRotation ;
                            SpriteEffects currentFlip ;
                            bool trackFlip ;
                            currentRotation = (MapSegment.Rotation)m_fileReaderHandle.ReadInt32();
                            currentFlip = (SpriteEffects)m_fileReaderHandle.ReadInt32();
                            trackFlip = m_fileReaderHandle.ReadBoolean();
                            map.MapSegments[layerIndex, mapSegmentIndex] = new MapSegment(map.Templates[templateIndex], currentRotation, currentFlip, trackFlip);


                            map.MapSegments[layerIndex, mapSegmentIndex].TemplateIndex = templateIndex;
                            map.MapSegments[layerIndex, mapSegmentIndex].TrackIndex = m_fileReaderHandle.ReadInt32();
                            map.MapSegments[layerIndex, mapSegmentIndex].m_location.X = m_fileReaderHandle.ReadSingle();
                            map.MapSegments[layerIndex, mapSegmentIndex].m_location.Y = m_fileReaderHandle.ReadSingle();
                            map.MapSegments[layerIndex, mapSegmentIndex].Layer = m_fileReaderHandle.ReadInt32();
                            map.MapSegments[layerIndex, mapSegmentIndex].ActiveTrackSegmentIndex = m_fileReaderHandle.ReadInt32();

                            int width = map.MapSegments[layerIndex, mapSegmentIndex].Width / map.GridList[layerIndex].GridCellSize;
                            int height = map.MapSegments[layerIndex, mapSegmentIndex].Height / map.GridList[layerIndex].GridCellSize;
                            // In the legacy path PlaceSegment runs in every state, and before the
                            // grid block is added.
                            map.PlaceSegment(layerIndex, mapSegmentIndex, false);
                            map.GridList[layerIndex].AddBlock((int)map.MapSegments[layerIndex, mapSegmentIndex].m_location.X / map.GridList[layerIndex].GridCellSize, (int)map.MapSegments[layerIndex, mapSegmentIndex].m_location.Y / map.GridList[layerIndex].GridCellSize, width, height, mapSegmentIndex);
                            

                        }
                    }
                }
            }
        }




        /// <summary>
        /// Appends one Track per entry to map.TrackList and resolves corkscrew references against
        /// the special segments already loaded, so it must run after LoadSpecialSegmentInformation.
        /// The current layout adds a track direction, the layer of each end corkscrew and a list of
        /// rotation vectors. The legacy layout has none of these and always looks corkscrews up on
        /// layer 0.
        /// </summary>
        void LoadTrackInformation(ref Map map, bool loadCurrentLevelVersion)
        {
            if (loadCurrentLevelVersion == true)
            {
                int numberOfTracks = m_fileReaderHandle.ReadInt32();

                for (int trackIndex = 0; trackIndex < numberOfTracks; ++trackIndex)
                {
                    Track tempTrack = new Track();
                    //Load The Track
                    tempTrack.CurrentTrackDirection = (Track.TrackDirection)m_fileReaderHandle.ReadInt32();
                    tempTrack.BeginCorkScrewIndex = m_fileReaderHandle.ReadInt32();
                    tempTrack.EndCorkScrewIndex = m_fileReaderHandle.ReadInt32();
                    tempTrack.BeginCorkscrewLayer = m_fileReaderHandle.ReadInt32();
                    tempTrack.EndCorkscrewLayer = m_fileReaderHandle.ReadInt32();
                    // A negative index means the track has no corkscrew at that end.
                    if(tempTrack.BeginCorkScrewIndex >= 0)
                    {
                        // An empty list on that layer leaves BeginCorkScrew at the Track default.
                        // The layer index is used outside the try, so it must name an existing
                        // layer.
                        if(map.SpecialSegments[tempTrack.BeginCorkscrewLayer].Count > 0)
                        {
                            try
                            {
                                // The as cast gives null when the indexed segment is not a
                                // Corkscrew. An out-of-range index throws, the empty catch
                                // swallows it, and the reference keeps its default while loading
                                // continues.
                                tempTrack.BeginCorkScrew = map.SpecialSegments[tempTrack.BeginCorkscrewLayer][tempTrack.BeginCorkScrewIndex] as Corkscrew;
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    else
                    {
                        tempTrack.BeginCorkScrew = null;
                    }
                    if(tempTrack.EndCorkScrewIndex >= 0)
                    {
                        if (map.SpecialSegments[tempTrack.EndCorkscrewLayer].Count > 0)
                        {
                            try
                            {
                                tempTrack.EndCorkScrew = map.SpecialSegments[tempTrack.EndCorkscrewLayer][tempTrack.EndCorkScrewIndex] as Corkscrew;
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    else
                    {
                        tempTrack.EndCorkScrew = null;
                    }
                    tempTrack.IsLoop = m_fileReaderHandle.ReadBoolean();
                    tempTrack.NormalDirection = m_fileReaderHandle.ReadInt32();
                    //Load th track points
                    int numberOfTrackPoints = m_fileReaderHandle.ReadInt32();
                    for (int pointIndex = 0; pointIndex < numberOfTrackPoints; ++pointIndex)
                    {
                        // Points are added in file order, so the track keeps the saved point
                        // sequence.
                        tempTrack.AddPoint(new Vector2(m_fileReaderHandle.ReadSingle(), m_fileReaderHandle.ReadSingle()));
                    }

                    //Load the track flags
                    int numberOfTrackFlags = m_fileReaderHandle.ReadInt32();
                    for (int flagIndex = 0; flagIndex < numberOfTrackFlags; ++flagIndex)
                    {
                        tempTrack.AddTrackType((Template.Flags)m_fileReaderHandle.ReadInt32());
                    }

                    //Load the track layers
                    int numberOfTrackLayers = m_fileReaderHandle.ReadInt32();
                    for (int trackLayerIndex = 0; trackLayerIndex < numberOfTrackLayers; ++trackLayerIndex)
                    {
                        tempTrack.AddLayer(m_fileReaderHandle.ReadInt32());
                    }

                    int numberOfRotationVectors = m_fileReaderHandle.ReadInt32();
                    for (int index = 0; index < numberOfRotationVectors; ++index)
                    {
                        tempTrack.AddRotationVector(new Vector2(m_fileReaderHandle.ReadSingle(), m_fileReaderHandle.ReadSingle()));
                    }
                    // Normals are recomputed only once the points, flags, layers and rotation
                    // vectors are all in place.
                    tempTrack.UpdateTrackNormals();

                    map.TrackList.Add(tempTrack);
                }
            }
            else
            {
                //Track information
                int numberOfTracks = m_fileReaderHandle.ReadInt32();

                for (int trackIndex = 0; trackIndex < numberOfTracks; ++trackIndex)
                {
                    Track tempTrack = new Track();
                    //Load The Track
                    tempTrack.BeginCorkScrewIndex = m_fileReaderHandle.ReadInt32();
                    tempTrack.EndCorkScrewIndex = m_fileReaderHandle.ReadInt32();
                    // Legacy tracks always use layer 0's special segments, and with no try here an
                    // index past the end of that list throws.
                    if (tempTrack.BeginCorkScrewIndex >= 0 && map.SpecialSegments[0].Count > 0)
                    {
                        tempTrack.BeginCorkScrew = map.SpecialSegments[0][tempTrack.BeginCorkScrewIndex] as Corkscrew;
                    }
                    else
                    {
                        tempTrack.BeginCorkScrew = null;
                    }
                    if (tempTrack.EndCorkScrewIndex >= 0 && map.SpecialSegments[0].Count > 0)
                    {
                        tempTrack.EndCorkScrew = map.SpecialSegments[0][tempTrack.EndCorkScrewIndex] as Corkscrew;
                    }
                    else
                    {
                        tempTrack.EndCorkScrew = null;
                    }
                    tempTrack.IsLoop = m_fileReaderHandle.ReadBoolean();
                    tempTrack.NormalDirection = m_fileReaderHandle.ReadInt32();
                    //Load th track points
                    int numberOfTrackPoints = m_fileReaderHandle.ReadInt32();
                    for (int pointIndex = 0; pointIndex < numberOfTrackPoints; ++pointIndex)
                    {
                        tempTrack.AddPoint(new Vector2(m_fileReaderHandle.ReadSingle(), m_fileReaderHandle.ReadSingle()));
                    }

                    //Load the track flags
                    int numberOfTrackFlags = m_fileReaderHandle.ReadInt32();
                    for (int flagIndex = 0; flagIndex < numberOfTrackFlags; ++flagIndex)
                    {
                        tempTrack.AddTrackType((Template.Flags)m_fileReaderHandle.ReadInt32());
                    }

                    //Load the track layers
                    int numberOfTrackLayers = m_fileReaderHandle.ReadInt32();
                    for (int trackLayerIndex = 0; trackLayerIndex < numberOfTrackLayers; ++trackLayerIndex)
                    {
                        tempTrack.AddLayer(m_fileReaderHandle.ReadInt32());
                    }
                    tempTrack.UpdateTrackNormals();

                    map.TrackList.Add(tempTrack);
                }
            }
        }

        /// <summary>
        /// Reads the prop section in the current layout only. For a legacy file nothing is read, so
        /// the track section is expected to start right after the special segments.
        /// </summary>
        void LoadPropSegmentInformation(ref Map map, bool loadCurrentLevelVersion)
        {
            if (loadCurrentLevelVersion == true)
            {
                for (int layerIndex = 0; layerIndex < map.NumberOfLayers; ++layerIndex)
                {
                    // One count per layer, in the same layer order SavePropSegmentInformation
                    // uses.
                    int numOfProps = m_fileReaderHandle.ReadInt32();
                    for (int propIndex = 0; propIndex < numOfProps; ++propIndex)
                    {
                        String templateName = m_fileReaderHandle.ReadString();
                        int templateIndex = -1;
                        // "null" means the prop was saved without a template; it is never looked
                        // up and is skipped like a prop whose template was removed.
                        if (templateName != "null")
                        {
                            templateIndex = FindTemplateIndexFromName(ref map, templateName);
                        }
                        int layer = m_fileReaderHandle.ReadInt32();
                        if (templateIndex == -1) // this prop's template was removed - load it and skip it.
                        {
                            // The skipped fields are the Int16 special index, location, rotation,
                            // the grid cells, end point, speed factor and velocity, the same
                            // sequence the loading branch reads.
                            Int16 specialSegmentIndex = m_fileReaderHandle.ReadInt16();
                            float locX = m_fileReaderHandle.ReadSingle();
                            float locY = m_fileReaderHandle.ReadSingle();
                            float rotationValue = m_fileReaderHandle.ReadSingle();
                            int number = m_fileReaderHandle.ReadInt32();
                            for (int locIndex = 0; locIndex < number; ++locIndex)
                            {
                                float x = m_fileReaderHandle.ReadSingle();
                                float y = m_fileReaderHandle.ReadSingle();
                            }
                            float endX = m_fileReaderHandle.ReadSingle();
                            float endY = m_fileReaderHandle.ReadSingle();
                            float speedFactor = m_fileReaderHandle.ReadSingle();
                            float velocityX = m_fileReaderHandle.ReadSingle();
                            float velocityY = m_fileReaderHandle.ReadSingle();
                            continue;
                        }
                        // The zero rotation, speed and velocity given to the constructor are
                        // replaced from the file below.
                        Prop tempProp = new Prop(map.Templates[templateIndex], 0.0f, 0.0f, Vector2.Zero);
                        tempProp.Layer = layer;

                        // The saved SpecialSegmentIndex is read back as 16 bits, so the saved
                        // value must also be 16 bits wide for the stream to stay aligned.
                        Int16 sIndex = m_fileReaderHandle.ReadInt16();
                        tempProp.SpecialSegmentIndex = sIndex;
                        tempProp.Location = new Vector2(m_fileReaderHandle.ReadSingle(), m_fileReaderHandle.ReadSingle());
                        tempProp.RotationValue = m_fileReaderHandle.ReadSingle();

                        int numOfGridLocations = m_fileReaderHandle.ReadInt32();
                        for (int locIndex = 0; locIndex < numOfGridLocations; ++locIndex)
                        {
                            Vector2 tvec = new Vector2(m_fileReaderHandle.ReadSingle(), m_fileReaderHandle.ReadSingle());
                            tempProp.AddGridSquare(tvec);
                           // Each cell the prop covers is set to -3 in the grid of the prop's own
                           // stored layer, which can differ from the list it is added to. The
                           // float coordinates are truncated to ints.
                           map.GridList[tempProp.Layer].SetGridValue((int)tvec.X, (int)tvec.Y, -3);
                        }

                        tempProp.EndPoint = new Vector2(m_fileReaderHandle.ReadSingle(), m_fileReaderHandle.ReadSingle());
                        tempProp.SpeedFactor = m_fileReaderHandle.ReadSingle();
                        tempProp.Velocity = new Vector2(m_fileReaderHandle.ReadSingle(), m_fileReaderHandle.ReadSingle());
                        map.PropSegments[layerIndex].Add(tempProp);
                    }
                }
            }
        }

        /// <summary>
        /// Reads special segments layer by layer into map.SpecialSegments. Each entry starts with
        /// the full type name written by GetType().ToString(), which selects the case. In the
        /// current layout a template name follows, then the layer, then a type-specific payload
        /// whose field order must match SaveSpecialSegmentInformation. Entries whose template can't
        /// be found are read and discarded, except warp zones, which don't use one.
        /// </summary>
        void LoadSpecialSegmentInformation(ref Map map, bool loadCurrentLevelVersion)
        {
            if (loadCurrentLevelVersion == true)
            {
                //Load the Special Segments
                for (int layerIndex = 0; layerIndex < map.NumberOfLayers; ++layerIndex)
                {
                    int numOfSpecialSegments = m_fileReaderHandle.ReadInt32();
                    for (int i = 0; i < numOfSpecialSegments; ++i)
                    {
                        String specialSegType = m_fileReaderHandle.ReadString();
                        String templateName = m_fileReaderHandle.ReadString();
                        int templateIndex = -1;
                        if (templateName != "null")
                        {
                            templateIndex = FindTemplateIndexFromName(ref map, templateName);
                        }
                        // Every type's payload in the saver starts with the layer, so it is read
                        // once here before the switch.
                        int layer = m_fileReaderHandle.ReadInt32();
                        // A type string with no case here reads no payload, so every type the
                        // saver writes needs a case that reads the same fields.
                        switch (specialSegType)
                        {

                            case "RacerLevelEditor.WarpZone":
                                {

                                    Int16 sIndex = m_fileReaderHandle.ReadInt16();
                                    Vector2 upperLeft = new Vector2(m_fileReaderHandle.ReadSingle(), m_fileReaderHandle.ReadSingle());
                                    Vector2 lowerRight = new Vector2(m_fileReaderHandle.ReadSingle(), m_fileReaderHandle.ReadSingle());
                                    Vector2 warp = new Vector2(m_fileReaderHandle.ReadSingle(), m_fileReaderHandle.ReadSingle());
                                    // Warp zones take the layer from the file and ignore the
                                    // template name. Their grid cells are recorded on the zone but
                                    // not marked in the layer grid.
                                    WarpZone warpZone = new WarpZone(upperLeft, lowerRight, layer);
                                    warpZone.SpecialSegmentIndex = sIndex;
                                    warpZone.WarpToLocation = warp;

                                    int num = m_fileReaderHandle.ReadInt32();
                                    for (int locIndex = 0; locIndex < num; ++locIndex)
                                    {
                                        Vector2 loc = new Vector2(m_fileReaderHandle.ReadSingle(), m_fileReaderHandle.ReadSingle());
                                        warpZone.AddGridSquare(loc);
                                    }
                                    map.SpecialSegments[layerIndex].Add(warpZone);
                                }
                                break;
                            case "RacerLevelEditor.Checkpoint":
                                if (templateIndex != -1)
                                {
                                        Int16 sIndex = m_fileReaderHandle.ReadInt16();
                                        Vector2 location = new Vector2(m_fileReaderHandle.ReadSingle(), m_fileReaderHandle.ReadSingle());
                                        int number = m_fileReaderHandle.ReadInt32();
                                        Checkpoint checkpnt = new Checkpoint(map.Templates[templateIndex], number, layer);
                                        checkpnt.TemplateIndex = templateIndex;
                                        checkpnt.Location = location;
                                        checkpnt.SpecialSegmentIndex = sIndex;
                                        // MapSegmentIndex is the last field the saver writes for a
                                        // checkpoint.
                                        checkpnt.MapSegmentIndex = m_fileReaderHandle.ReadInt32();

                                        map.SpecialSegments[layerIndex].Add(checkpnt);


                                }
                                else
                                {
                                    // The four fields are read and thrown away; by the saver's
                                    // order, the two Int32 values are the checkpoint number and
                                    // the map segment index.
                                    Int16 sIndex = m_fileReaderHandle.ReadInt16(); 
                                    Vector2 location = new Vector2(m_fileReaderHandle.ReadSingle(), m_fileReaderHandle.ReadSingle());
                                    int templateNamePadding = m_fileReaderHandle.ReadInt32();
                                    int pos = m_fileReaderHandle.ReadInt32();
                                }
                                break;
                            case "RacerLevelEditor.JetEngine":
                                if (templateIndex != -1)
                                {

                                    Int16 sIndex = m_fileReaderHandle.ReadInt16();
                                    Vector2 location = new Vector2(m_fileReaderHandle.ReadSingle(), m_fileReaderHandle.ReadSingle());
                                    float rotationValue = m_fileReaderHandle.ReadSingle();
                                    JetEngine jetEngine = new JetEngine(map.Templates[templateIndex], rotationValue);
                                    jetEngine.Location = location;
                                    jetEngine.Layer = layer;
                                    jetEngine.SpecialSegmentIndex = sIndex;
                                    jetEngine.TemplateIndex = templateIndex;
                                     float jetForce = m_fileReaderHandle.ReadSingle();
                                    jetEngine.Force = jetForce;


                                    int num = m_fileReaderHandle.ReadInt32();
                                    for (int locIndex = 0; locIndex < num; ++locIndex)
                                    {
                                        Vector2 gridLoc = new Vector2(m_fileReaderHandle.ReadSingle(), m_fileReaderHandle.ReadSingle());
                                        jetEngine.AddGridSquare(gridLoc);
                                        // Each cell covered by a jet engine, corkscrew or trapdoor
                                        // is set to -2 in the grid of the segment's own layer.
                                        map.GridList[jetEngine.Layer].SetGridValue((int)gridLoc.X, (int)gridLoc.Y, -2);
                                    }
                                    jetEngine.JetRotation = new Vector2(m_fileReaderHandle.ReadSingle(), m_fileReaderHandle.ReadSingle());
                                    jetEngine.Center = new Vector2(m_fileReaderHandle.ReadSingle(), m_fileReaderHandle.ReadSingle());
                                    jetEngine.Offset = m_fileReaderHandle.ReadSingle();
                                    jetEngine.WidthFactor = m_fileReaderHandle.ReadSingle();
                                    jetEngine.LengthFactor = m_fileReaderHandle.ReadSingle();
                                    Vector2 pos = new Vector2(m_fileReaderHandle.ReadSingle(), m_fileReaderHandle.ReadSingle());
                                    Vector2 halfWidthAndHeight = new Vector2(m_fileReaderHandle.ReadSingle(), m_fileReaderHandle.ReadSingle());
                                    // The two vectors the saver took from polygon vertices 0 and 2
                                    // go to the Polygon constructor, and UpdateZone(1.0f) runs
                                    // only after every other property is set.
                                    jetEngine.Polygon = new Polygon(pos, halfWidthAndHeight);
                                    jetEngine.UpdateZone(1.0f);

                                    map.SpecialSegments[layerIndex].Add(jetEngine);
                                }
                                else
                                {
                                    // Skips the same payload as the loading branch, field for
                                    // field, down to the two polygon vectors.
                                    Int16 sIndex = m_fileReaderHandle.ReadInt16();
                                    float locX = m_fileReaderHandle.ReadSingle();
                                    float locY = m_fileReaderHandle.ReadSingle();
                                    float rotationValue = m_fileReaderHandle.ReadSingle();
                                    float jetForce = m_fileReaderHandle.ReadSingle();

                                    int num = m_fileReaderHandle.ReadInt32();
                                    for (int locIndex = 0; locIndex < num; ++locIndex)
                                    {
                                        float x = m_fileReaderHandle.ReadSingle();
                                        float y = m_fileReaderHandle.ReadSingle();
                                    }
                                    float jetRotationX = m_fileReaderHandle.ReadSingle();
                                    float jetRotationY = m_fileReaderHandle.ReadSingle();
                                    float centerX = m_fileReaderHandle.ReadSingle();
                                    float centerY = m_fileReaderHandle.ReadSingle();

                                    float offset = m_fileReaderHandle.ReadSingle();
                                    float widthFactor = m_fileReaderHandle.ReadSingle();
                                    float lengthFactor = m_fileReaderHandle.ReadSingle();
                                    float posX = m_fileReaderHandle.ReadSingle();
                                    float posY = m_fileReaderHandle.ReadSingle();
                                    float halfX = m_fileReaderHandle.ReadSingle();
                                    float halfY = m_fileReaderHandle.ReadSingle();
                                }
                                break;
                            case "RacerLevelEditor.Corkscrew":
                                if (templateIndex != -1)
                                {
                                        Int16 sIndex = m_fileReaderHandle.ReadInt16();
                                        Vector2 location = new Vector2(m_fileReaderHandle.ReadSingle(), m_fileReaderHandle.ReadSingle());
                                        int currentRotation = m_fileReaderHandle.ReadInt32();

                                        // The rotation is stored as Int32 and cast back to
                                        // MapSegment.Rotation, matching the int cast in the saver.
                                        Corkscrew cork = new Corkscrew(map.Templates[templateIndex], (MapSegment.Rotation)currentRotation);
                                        cork.Layer = layer;
                                        cork.Location = location;
                                        cork.TemplateIndex = templateIndex;
                                        cork.SpecialSegmentIndex = sIndex;


                                    Vector2 beginPoint = new Vector2(m_fileReaderHandle.ReadSingle(), m_fileReaderHandle.ReadSingle());
                                        cork.BeginTrackPoint = beginPoint;
                                        Vector2 endPoint = new Vector2(m_fileReaderHandle.ReadSingle(), m_fileReaderHandle.ReadSingle());
                                        cork.EndTrackPoint = endPoint;
                                        cork.BeginTrackIndex = m_fileReaderHandle.ReadInt32();
                                        cork.EndTrackIndex = m_fileReaderHandle.ReadInt32();
                                        cork.ActiveTrackSegmentIndex = m_fileReaderHandle.ReadInt32();
                                        int numOfLocs = m_fileReaderHandle.ReadInt32();
                                        for (int j = 0; j < numOfLocs; ++j)
                                        {
                                            Vector2 gridLoc = new Vector2(m_fileReaderHandle.ReadSingle(), m_fileReaderHandle.ReadSingle());
                                            cork.AddGridSquare(gridLoc);
                                            map.GridList[cork.Layer].SetGridValue((int)gridLoc.X, (int)gridLoc.Y, -2);
                                        }
                                        map.SpecialSegments[layerIndex].Add(cork);
                                        // PlaceCorkscrewSegment runs after the Add and only in the
                                        // level-editor state, with the saved SpecialSegmentIndex
                                        // and layer.
                                        if (map.CurrentState == Map.State.LevelEditor)
                                        {
                                            map.PlaceCorkscrewSegment(cork.SpecialSegmentIndex, cork.Layer);
                                        }

                                }
                                else
                                {
                                    Int16 sIndex = m_fileReaderHandle.ReadInt16();
                                    float locX = m_fileReaderHandle.ReadSingle();
                                    float locY = m_fileReaderHandle.ReadSingle();
                                    // By the saver's order this Int32 is the corkscrew's rotation,
                                    // read and discarded.
                                    int templateNamePadding = m_fileReaderHandle.ReadInt32();
                                    float beginX = m_fileReaderHandle.ReadSingle();
                                    float beginY = m_fileReaderHandle.ReadSingle();
                                    float endX = m_fileReaderHandle.ReadSingle();
                                    float endY = m_fileReaderHandle.ReadSingle();
                                    int beginIndex = m_fileReaderHandle.ReadInt32();
                                    int endIndex = m_fileReaderHandle.ReadInt32();
                                    int activeSegIndex = m_fileReaderHandle.ReadInt32();
                                    int number = m_fileReaderHandle.ReadInt32();
                                    for (int locIndex = 0; locIndex < number; ++locIndex)
                                    {
                                        float x = m_fileReaderHandle.ReadSingle();
                                        float y = m_fileReaderHandle.ReadSingle();
                                    }
                                }
                                break;
                            case "RacerLevelEditor.Trapdoor":
                                if (templateIndex != -1)
                                {
                                         Int16 sIndex = m_fileReaderHandle.ReadInt16();
                                         Vector2 location = new Vector2(m_fileReaderHandle.ReadSingle(), m_fileReaderHandle.ReadSingle());
                                       Trapdoor door = new Trapdoor(map.Templates[templateIndex]);
                                        door.TemplateIndex = templateIndex;
                                       door.Location = location;
                                       door.Layer = layer;
                                       door.SpecialSegmentIndex = sIndex;
                                        int number = m_fileReaderHandle.ReadInt32();
                                    for (int j = 0; j < number; ++j)
                                    {
                                        Vector2 gridLoc = new Vector2(m_fileReaderHandle.ReadSingle(), m_fileReaderHandle.ReadSingle());
                                        door.AddGridSquare(gridLoc);
                                        // Same -2 marking as the other grid-occupying special
                                        // segments, on the trapdoor's stored layer.
                                        map.GridList[door.Layer].SetGridValue((int)gridLoc.X, (int)gridLoc.Y, -2);
                                    }
                                    map.SpecialSegments[layerIndex].Add(door);


                                    
                                }
                                else
                                {
                                    Int16 sIndex = m_fileReaderHandle.ReadInt16();
                                    float locX = m_fileReaderHandle.ReadSingle();
                                    float locY = m_fileReaderHandle.ReadSingle();
                                    int number = m_fileReaderHandle.ReadInt32();
                                    for (int j = 0; j < number; ++j)
                                    {
                                        float x =  m_fileReaderHandle.ReadSingle();
                                        float y = m_fileReaderHandle.ReadSingle();
                                    }
                                }
                                break;

                        }
                    }
                }
            }
            else
            {
                // Legacy special segments have no template name. Types that need a template carry
                // its array index inside the payload at a type-specific position, and that index
                // must be valid in map.Templates.
                for (int layerIndex = 0; layerIndex < map.NumberOfLayers; ++layerIndex)
                {
                    int numOfSpecialSegments = m_fileReaderHandle.ReadInt32();
                    for (int i = 0; i < numOfSpecialSegments; ++i)
                    {
                        String specialSegType = m_fileReaderHandle.ReadString();
                        int layer = m_fileReaderHandle.ReadInt32();
                        switch (specialSegType)
                        {

                            case "RacerLevelEditor.WarpZone":
                                {
                                    Int16 sIndex = m_fileReaderHandle.ReadInt16();
                                    Vector2 upperLeft = new Vector2(m_fileReaderHandle.ReadSingle(), m_fileReaderHandle.ReadSingle());
                                    Vector2 lowerRight = new Vector2(m_fileReaderHandle.ReadSingle(), m_fileReaderHandle.ReadSingle());
                                    Vector2 warp = new Vector2(m_fileReaderHandle.ReadSingle(), m_fileReaderHandle.ReadSingle());
                                    WarpZone warpZone = new WarpZone(upperLeft, lowerRight, layer);
                                    warpZone.SpecialSegmentIndex = sIndex;
                                    warpZone.WarpToLocation = warp;
                                    int num = m_fileReaderHandle.ReadInt32();
                                    for (int locIndex = 0; locIndex < num; ++locIndex)
                                    {
                                        Vector2 loc = new Vector2(m_fileReaderHandle.ReadSingle(), m_fileReaderHandle.ReadSingle());
                                        warpZone.AddGridSquare(loc);
                                    }
                                    map.SpecialSegments[layerIndex].Add(warpZone);
                                }
                                break;
                            case "RacerLevelEditor.Checkpoint":
                                {
                                    Int16 sIndex = m_fileReaderHandle.ReadInt16();
                                    Vector2 location = new Vector2(m_fileReaderHandle.ReadSingle(), m_fileReaderHandle.ReadSingle());
                                    int templateIndex = m_fileReaderHandle.ReadInt32();
                                    int number = m_fileReaderHandle.ReadInt32();
                                    int mapSegmentIndex = m_fileReaderHandle.ReadInt32();
                                    // The legacy checkpoint payload orders its fields as location,
                                    // template index, number, then map segment index.
                                    Checkpoint checkpnt = new Checkpoint(map.Templates[templateIndex], number, layer);
                                    checkpnt.MapSegmentIndex = mapSegmentIndex;
                                    checkpnt.Location = location;
                                    checkpnt.SpecialSegmentIndex = sIndex;
                                    map.SpecialSegments[layerIndex].Add(checkpnt);
                                }
                                break;
                            case "RacerLevelEditor.JetEngine":
                                {
                                    Int16 sIndex = m_fileReaderHandle.ReadInt16();
                                    Vector2 location = new Vector2(m_fileReaderHandle.ReadSingle(), m_fileReaderHandle.ReadSingle());
                                    float rotationValue = m_fileReaderHandle.ReadSingle();
                                    int templateIndex = m_fileReaderHandle.ReadInt32();
                                    JetEngine jetEngine = new JetEngine(map.Templates[templateIndex], rotationValue);
                                    jetEngine.Location = location;
                                    jetEngine.Layer = layer;
                                    jetEngine.SpecialSegmentIndex = sIndex;
                                    float jetForce = m_fileReaderHandle.ReadSingle();
                                    jetEngine.Force = jetForce;
                                    int num = m_fileReaderHandle.ReadInt32();
                                    for (int locIndex = 0; locIndex < num; ++locIndex)
                                    {
                                        Vector2 gridLoc = new Vector2(m_fileReaderHandle.ReadSingle(), m_fileReaderHandle.ReadSingle());
                                        jetEngine.AddGridSquare(gridLoc);
                                        map.GridList[jetEngine.Layer].SetGridValue((int)gridLoc.X, (int)gridLoc.Y, -2);
                                    }
                                    jetEngine.JetRotation = new Vector2(m_fileReaderHandle.ReadSingle(), m_fileReaderHandle.ReadSingle());
                                    jetEngine.Center = new Vector2(m_fileReaderHandle.ReadSingle(), m_fileReaderHandle.ReadSingle());
                                    jetEngine.Offset = m_fileReaderHandle.ReadSingle();
                                    jetEngine.WidthFactor = m_fileReaderHandle.ReadSingle();
                                    jetEngine.LengthFactor = m_fileReaderHandle.ReadSingle();
                                    Vector2 pos = new Vector2(m_fileReaderHandle.ReadSingle(), m_fileReaderHandle.ReadSingle());
                                    Vector2 halfWidthAndHeight = new Vector2(m_fileReaderHandle.ReadSingle(), m_fileReaderHandle.ReadSingle());
                                    jetEngine.Polygon = new Polygon(pos, halfWidthAndHeight);
                                    jetEngine.UpdateZone(1.0f);

                                    map.SpecialSegments[layerIndex].Add(jetEngine);
                                }
                                break;
                            case "RacerLevelEditor.Corkscrew":
                                {
                                    Int16 sIndex = m_fileReaderHandle.ReadInt16();
                                    Vector2 location = new Vector2(m_fileReaderHandle.ReadSingle(), m_fileReaderHandle.ReadSingle());
                                    int tIndex = m_fileReaderHandle.ReadInt32();
                                    // Legacy corkscrews store no rotation, so 0 is passed, and
                                    // PlaceCorkscrewSegment below runs in every state.
                                    Corkscrew cork = new Corkscrew(map.Templates[tIndex], 0);
                                    cork.Layer = layer;
                                    cork.Location = location;
                                    cork.SpecialSegmentIndex = sIndex;
                                    Vector2 beginPoint = new Vector2(m_fileReaderHandle.ReadSingle(), m_fileReaderHandle.ReadSingle());
                                    cork.BeginTrackPoint = beginPoint;
                                    Vector2 endPoint = new Vector2(m_fileReaderHandle.ReadSingle(), m_fileReaderHandle.ReadSingle());
                                    cork.EndTrackPoint = endPoint;
                                    cork.BeginTrackIndex = m_fileReaderHandle.ReadInt32();
                                    cork.EndTrackIndex = m_fileReaderHandle.ReadInt32();
                                    int numOfLocs = m_fileReaderHandle.ReadInt32();
                                    for (int j = 0; j < numOfLocs; ++j)
                                    {
                                        Vector2 gridLoc = new Vector2(m_fileReaderHandle.ReadSingle(), m_fileReaderHandle.ReadSingle());
                                        cork.AddGridSquare(gridLoc);
                                        map.GridList[cork.Layer].SetGridValue((int)gridLoc.X, (int)gridLoc.Y, -2);
                                    }
                                    map.SpecialSegments[layerIndex].Add(cork);
                                    map.PlaceCorkscrewSegment(cork.SpecialSegmentIndex, cork.Layer);
                                }
                                break;
                            case "RacerLevelEditor.Trapdoor":
                                {
                                    Int16 sIndex = m_fileReaderHandle.ReadInt16();
                                    Vector2 location = new Vector2(m_fileReaderHandle.ReadSingle(), m_fileReaderHandle.ReadSingle());
                                    int templateIndex = m_fileReaderHandle.ReadInt32();
                                    Trapdoor door = new Trapdoor(map.Templates[templateIndex]);
                                    door.Location = location;
                                    door.Layer = layer;
                                    door.SpecialSegmentIndex = sIndex;
                                    int number = m_fileReaderHandle.ReadInt32();
                                    for (int j = 0; j < number; ++j)
                                    {
                                        Vector2 gridLoc = new Vector2(m_fileReaderHandle.ReadSingle(), m_fileReaderHandle.ReadSingle());
                                        door.AddGridSquare(gridLoc);
                                        map.GridList[door.Layer].SetGridValue((int)gridLoc.X, (int)gridLoc.Y, -2);
                                    }
                                    map.SpecialSegments[layerIndex].Add(door);
                                }
                                break;

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the player start into map.m_playerStartInformation. Both layouts share the track
        /// index, location, rotation, layer and the next and previous point indices; only the
        /// current layout adds the facing, stored last as an Int32.
        /// </summary>
        void LoadPlayerStartInformation(ref Map map, bool loadCurrentLevelVersion)
        {
            // The locals are filled one component at a time and then assigned as whole vectors.
            Vector2 rot = default(Vector2);
            Vector2 loc = default(Vector2);
            if (loadCurrentLevelVersion == true)
            {
                int track = m_fileReaderHandle.ReadInt32();
                loc.X = m_fileReaderHandle.ReadSingle();
                loc.Y = m_fileReaderHandle.ReadSingle();
                rot.X = m_fileReaderHandle.ReadSingle();
                rot.Y = m_fileReaderHandle.ReadSingle();
                int layer = m_fileReaderHandle.ReadInt32();
                map.m_playerStartInformation.m_nextPointIndex = m_fileReaderHandle.ReadInt32();
                map.m_playerStartInformation.m_previousPointIndex = m_fileReaderHandle.ReadInt32();
                map.m_playerStartInformation.m_startFacing = (Map.PlayerStart.Facing)m_fileReaderHandle.ReadInt32();
                map.m_playerStartInformation.m_rotation = rot;
                map.m_playerStartInformation.m_location = loc;
                map.m_playerStartInformation.m_layer = layer;
                map.m_playerStartInformation.m_trackIndex = track;
            }
            else
            {
                int track = m_fileReaderHandle.ReadInt32();
                loc.X = m_fileReaderHandle.ReadSingle();
                loc.Y = m_fileReaderHandle.ReadSingle();
                rot.X = m_fileReaderHandle.ReadSingle();
                rot.Y = m_fileReaderHandle.ReadSingle();
                int layer = m_fileReaderHandle.ReadInt32();
                map.m_playerStartInformation.m_nextPointIndex = m_fileReaderHandle.ReadInt32();
                map.m_playerStartInformation.m_previousPointIndex = m_fileReaderHandle.ReadInt32();
                // Legacy files store no facing, so m_startFacing keeps whatever value it already
                // had.
                map.m_playerStartInformation.m_rotation = rot;
                map.m_playerStartInformation.m_location = loc;
                map.m_playerStartInformation.m_layer = layer;
                map.m_playerStartInformation.m_trackIndex = track;
            }
        }
        #endregion


    }
}
