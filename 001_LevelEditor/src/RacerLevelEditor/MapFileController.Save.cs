/*
 * Writes a Map in the binary level format that the load half of MapFileController reads, always in
 * the current layout headed by map.CurrentLevelVersion. OpenFileHandle must have opened the writer
 * with FileMode.Create or CreateNew before SaveLevel runs, and CloseFileHandle closes it
 * afterwards. SaveLevel emits the sections in exactly the order the loader consumes them.
 * Templates, map segments, special segments and props are identified by template name, with the
 * text "null" for a missing one, so the loader can match them against its own templates by name.
 */
using System;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;

namespace RacerLevelEditor
{
    public partial class MapFileController
    {
        #region Public Methods

        /// <summary>
        /// Writes the whole level in the order LoadLevel reads it. map.Path must already be set,
        /// because this "maps" test has to agree with the one the loader makes on its name
        /// argument.
        /// </summary>
        public void SaveLevel(Map map)
        {
            SaveInitialInformation(map);
            if (map.Path.Contains("maps"))
            {
                SaveTemplateInformation(map);
            }
            SaveMapSegmentInformation(map);
            // Special segments precede props and tracks, matching the loader, which needs them
            // before it resolves track corkscrews.
            SaveSpecialSegmentInformation(map);
            SavePropSegmentInformation(map);
            SaveTrackInformation(map);
            SavePlayerStartInformation(map);
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Writes the player start in the current layout, with the facing last as an Int32.
        /// m_location and m_rotation are read through .Value, so both must hold a value.
        /// </summary>
        void SavePlayerStartInformation(Map map)
        {
            m_fileHandle.Write(map.PlayerStartInformation.m_trackIndex);
            m_fileHandle.Write(map.PlayerStartInformation.m_location.Value.X);
            m_fileHandle.Write(map.PlayerStartInformation.m_location.Value.Y);
            m_fileHandle.Write(map.PlayerStartInformation.m_rotation.Value.X);
            m_fileHandle.Write(map.PlayerStartInformation.m_rotation.Value.Y);
            m_fileHandle.Write(map.PlayerStartInformation.m_layer);
            m_fileHandle.Write(map.PlayerStartInformation.m_nextPointIndex);
            m_fileHandle.Write(map.PlayerStartInformation.m_previousPointIndex);
            m_fileHandle.Write((int)map.PlayerStartInformation.m_startFacing);
        }

        /// <summary>
        /// Writes a track count, then for each track its header fields followed by four
        /// count-prefixed lists: points, flags, layers and rotation vectors. An empty list is
        /// written as a count of 0 with no elements.
        /// </summary>
        void SaveTrackInformation(Map map)
        {
            m_fileHandle.Write(map.TrackList.Count);
            //Save the Tracks
            foreach (Track tempTrack in map.TrackList)
            {
                m_fileHandle.Write((int)tempTrack.CurrentTrackDirection);
                m_fileHandle.Write(tempTrack.BeginCorkScrewIndex);
                m_fileHandle.Write(tempTrack.EndCorkScrewIndex);
                // The corkscrew layers let the loader find each end corkscrew on its own layer
                // instead of only on layer 0.
                m_fileHandle.Write(tempTrack.BeginCorkscrewLayer);
                m_fileHandle.Write(tempTrack.EndCorkscrewLayer);
                m_fileHandle.Write(tempTrack.IsLoop);
                m_fileHandle.Write(tempTrack.NormalDirection);
                m_fileHandle.Write(tempTrack.Points.Count);
                foreach (Vector2 point in tempTrack.Points)
                {
                    m_fileHandle.Write(point.X);
                    m_fileHandle.Write(point.Y);
                }
                m_fileHandle.Write(tempTrack.TrackType.Count);
                foreach(Template.Flags flags in tempTrack.TrackType)
                {
                    m_fileHandle.Write((int)flags);
                }
                m_fileHandle.Write(tempTrack.TrackLayers.Count);
                foreach(int layers in tempTrack.TrackLayers)
                {
                    m_fileHandle.Write(layers);
                }
                m_fileHandle.Write(tempTrack.RotationVector.Count);
                foreach(Vector2 rotationVector in tempTrack.RotationVector)
                {
                    m_fileHandle.Write(rotationVector.X);
                    m_fileHandle.Write(rotationVector.Y);
                }
            }
        }

        /// <summary>
        /// For each layer, writes the segment count and then each segment as its type name, its
        /// template name or "null", and a type-specific payload. Every payload starts with Layer
        /// and then SpecialSegmentIndex.
        /// </summary>
        void SaveSpecialSegmentInformation(Map map)
        {
            for (int i = 0; i < map.NumberOfLayers; ++i)
            {
                m_fileHandle.Write(map.SpecialSegments[i].Count);
                foreach (SpecialSegment segment in map.SpecialSegments[i])
                {
                    // GetType().ToString() gives the namespace-qualified name, such as
                    // "RacerLevelEditor.WarpZone", which is what both this switch and the loader's
                    // switch compare against. A segment of any other runtime type, including a
                    // subclass, gets its two header strings and no payload.
                    String segType = segment.GetType().ToString();
                    m_fileHandle.Write(segType);
                    if (segment.Template == null)
                    {
                        m_fileHandle.Write("null");
                    }
                    else
                    {
                        m_fileHandle.Write(segment.Template.Name);
                    }

                    switch (segType)
                    {

                        case "RacerLevelEditor.WarpZone":
                            {
                                WarpZone warpZone = (WarpZone)(segment);
                                m_fileHandle.Write(warpZone.Layer);
                                // The loader reads this value with ReadInt16, so
                                // SpecialSegmentIndex must stay a 16-bit type for the stream to
                                // stay aligned.
                                m_fileHandle.Write(warpZone.SpecialSegmentIndex);
                                m_fileHandle.Write(warpZone.UpperLeftCorner.X);
                                m_fileHandle.Write(warpZone.UpperLeftCorner.Y);
                                m_fileHandle.Write(warpZone.LowerRightCorner.X);
                                m_fileHandle.Write(warpZone.LowerRightCorner.Y);
                                m_fileHandle.Write(warpZone.WarpToLocation.X);
                                m_fileHandle.Write(warpZone.WarpToLocation.Y);
                                m_fileHandle.Write(warpZone.GridLocations.Count);
                                foreach (Vector2 grid in warpZone.GridLocations)
                                {
                                    m_fileHandle.Write(grid.X);
                                    m_fileHandle.Write(grid.Y);
                                }

                            }
                            break;
                        case "RacerLevelEditor.JetEngine":
                            {
                                JetEngine tempEngine = (JetEngine)(segment);
                                m_fileHandle.Write(tempEngine.Layer);
                                m_fileHandle.Write(tempEngine.SpecialSegmentIndex);
                                m_fileHandle.Write(tempEngine.Location.X);
                                m_fileHandle.Write(tempEngine.Location.Y);
                                m_fileHandle.Write(tempEngine.RotationValue);
                                m_fileHandle.Write(tempEngine.Force);
                                m_fileHandle.Write(tempEngine.GridLocations.Count);
                                foreach (Vector2 grid in tempEngine.GridLocations)
                                {
                                    m_fileHandle.Write(grid.X);
                                    m_fileHandle.Write(grid.Y);
                                }
                                m_fileHandle.Write(tempEngine.JetRotation.X);
                                m_fileHandle.Write(tempEngine.JetRotation.Y);
                                m_fileHandle.Write(tempEngine.Center.X);
                                m_fileHandle.Write(tempEngine.Center.Y);
                                m_fileHandle.Write(tempEngine.Offset);
                                m_fileHandle.Write(tempEngine.WidthFactor);
                                m_fileHandle.Write(tempEngine.LengthFactor);

                                // Only vertices 0 and 2 are stored, and the loader rebuilds the
                                // polygon from these two vectors.
                                Polygon tempPoly = tempEngine.Polygon;
                                m_fileHandle.Write(tempPoly.Vertices[0].X);
                                m_fileHandle.Write(tempPoly.Vertices[0].Y);
                                m_fileHandle.Write(tempPoly.Vertices[2].X);
                                m_fileHandle.Write(tempPoly.Vertices[2].Y);
                            }
                            break;
                        case "RacerLevelEditor.Checkpoint":
                            {
                                Checkpoint tempCP = (Checkpoint)(segment);
                                m_fileHandle.Write(tempCP.Layer);
                                m_fileHandle.Write(tempCP.SpecialSegmentIndex);
                                m_fileHandle.Write(tempCP.Location.X);
                                m_fileHandle.Write(tempCP.Location.Y);
                                m_fileHandle.Write(tempCP.CheckPointNumber);

                                m_fileHandle.Write(tempCP.MapSegmentIndex);
                            }
                            break;
                        case "RacerLevelEditor.Corkscrew":
                            {
                                Corkscrew tempCork = (Corkscrew)(segment);
                                m_fileHandle.Write(tempCork.Layer);
                                m_fileHandle.Write(tempCork.SpecialSegmentIndex);
                                m_fileHandle.Write(tempCork.Location.X);
                                m_fileHandle.Write(tempCork.Location.Y);
                                // Stored as an int and cast back to MapSegment.Rotation by the
                                // loader.
                                m_fileHandle.Write((int)tempCork.CurrentRotation);
                                m_fileHandle.Write(tempCork.BeginTrackPoint.X);
                                m_fileHandle.Write(tempCork.BeginTrackPoint.Y);
                                m_fileHandle.Write(tempCork.EndTrackPoint.X);
                                m_fileHandle.Write(tempCork.EndTrackPoint.Y);
                                m_fileHandle.Write(tempCork.BeginTrackIndex);
                                m_fileHandle.Write(tempCork.EndTrackIndex);
                                m_fileHandle.Write(tempCork.ActiveTrackSegmentIndex);
                                m_fileHandle.Write(tempCork.GridLocations.Count);

                                foreach (Vector2 grid in tempCork.GridLocations)
                                {
                                    m_fileHandle.Write(grid.X);
                                    m_fileHandle.Write(grid.Y);
                                }

                            }
                            break;
                        case "RacerLevelEditor.Trapdoor":
                            {
                                Trapdoor tempDoor = (Trapdoor)(segment);
                                m_fileHandle.Write(tempDoor.Layer);
                                m_fileHandle.Write(tempDoor.SpecialSegmentIndex);
                                m_fileHandle.Write(tempDoor.Location.X);
                                m_fileHandle.Write(tempDoor.Location.Y);
                                m_fileHandle.Write(tempDoor.GridLocations.Count);
                                foreach (Vector2 grid in tempDoor.GridLocations)
                                {
                                    m_fileHandle.Write(grid.X);
                                    m_fileHandle.Write(grid.Y);
                                }
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// For each layer, writes the prop count and then each prop as template name or "null",
        /// layer, special index, location, rotation, count-prefixed grid cells, end point, speed
        /// factor and velocity.
        /// </summary>
        void SavePropSegmentInformation(Map map)
        {
            for (int layer = 0; layer < map.NumberOfLayers; ++layer)
            {
                m_fileHandle.Write(map.PropSegments[layer].Count);
                foreach (Prop tempProp in map.PropSegments[layer])
                {
                    if (tempProp.Template == null)
                    {
                        m_fileHandle.Write("null");
                    }
                    else
                    {
                        m_fileHandle.Write(tempProp.Template.Name);
                    }
                    m_fileHandle.Write(tempProp.Layer);
                    m_fileHandle.Write(tempProp.SpecialSegmentIndex);
                    m_fileHandle.Write(tempProp.Location.X);
                    m_fileHandle.Write(tempProp.Location.Y);
                    m_fileHandle.Write(tempProp.RotationValue);
                    m_fileHandle.Write(tempProp.GridLocations.Count);
                    foreach (Vector2 grid in tempProp.GridLocations)
                    {
                        m_fileHandle.Write(grid.X);
                        m_fileHandle.Write(grid.Y);
                    }
                    m_fileHandle.Write(tempProp.EndPoint.X);
                    m_fileHandle.Write(tempProp.EndPoint.Y);
                    m_fileHandle.Write(tempProp.SpeedFactor);
                    m_fileHandle.Write(tempProp.Velocity.X);
                    m_fileHandle.Write(tempProp.Velocity.Y);
                }
            }
        }

        /// <summary>
        /// Writes every slot of the layers-by-segments array, with empty ones as "null", so the
        /// loader can read NumberOfLayers × NumberOfSegments entries without a stored count. The
        /// Template of a non-null slot must be set, because its name is written.
        /// </summary>
        void SaveMapSegmentInformation(Map map)
        {
            for (int layerIndex = 0; layerIndex < map.NumberOfLayers; ++layerIndex)
            {
                for (int mapSegmentIndex = 0; mapSegmentIndex < map.NumberOfSegments; ++mapSegmentIndex)
                {
                    if (map.MapSegments[layerIndex, mapSegmentIndex] == null)
                    {
                        m_fileHandle.Write("null");
                    }
                    else
                    {
                        m_fileHandle.Write(map.MapSegments[layerIndex, mapSegmentIndex].Template.Name);
                        m_fileHandle.Write((int)map.MapSegments[layerIndex, mapSegmentIndex].CurrentRotation);
                        m_fileHandle.Write((int)map.MapSegments[layerIndex, mapSegmentIndex].CurrentFlip);
                        m_fileHandle.Write(map.MapSegments[layerIndex, mapSegmentIndex].TrackFlipped);
                        m_fileHandle.Write(map.MapSegments[layerIndex, mapSegmentIndex].TrackIndex);
                        m_fileHandle.Write(map.MapSegments[layerIndex, mapSegmentIndex].m_location.X);
                        m_fileHandle.Write(map.MapSegments[layerIndex, mapSegmentIndex].m_location.Y);
                        m_fileHandle.Write(map.MapSegments[layerIndex, mapSegmentIndex].Layer);
                        m_fileHandle.Write(map.MapSegments[layerIndex, mapSegmentIndex].ActiveTrackSegmentIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Writes Template.Count entries from map.Templates, so the array needs at least that many
        /// non-null templates. Each entry is the name, then each track segment as point count, left
        /// and right snap style and points, then the flag. A final -1 Int32 tells the loader the
        /// list has ended.
        /// </summary>
        void SaveTemplateInformation(Map map)
        {
            for (int templateIndex = 0; templateIndex < Template.Count; ++templateIndex)
            {
                m_fileHandle.Write(map.Templates[templateIndex].Name);
                foreach(TrackSegment segment in map.Templates[templateIndex].TrackSegments)
                {
                    m_fileHandle.Write(segment.Points.Count);
                    int leftFlag = (int)segment.LeftMostSnapStyle;
                    int rightFlag = (int)segment.RightMostSnapStyle;
                    m_fileHandle.Write(leftFlag);
                    m_fileHandle.Write(rightFlag);
                    for (int pointIndex = 0; pointIndex < segment.Points.Count; ++pointIndex)
                    {
                        m_fileHandle.Write(segment.Points[pointIndex].X);
                        m_fileHandle.Write(segment.Points[pointIndex].Y);
                    }
                }
                m_fileHandle.Write((int)map.Templates[templateIndex].Flag);
            }
            // The terminator: before each entry the loader peeks an Int32 and stops when it reads
            // -1.
            m_fileHandle.Write(-1);
        }

        /// <summary>
        /// Writes the header. The grid width and height come from layer 0's grid only, and the
        /// loader builds every layer's grid from them. Template.Count is written last; the loader
        /// consumes it in the header or in the template section, depending on the path.
        /// </summary>
        void SaveInitialInformation(Map map)
        {
            // The loader compares this string with CurrentLevelVersion to choose its layout, so
            // changing any section's format without changing the version string makes the loader
            // misread files it treats as current.
            m_fileHandle.Write(map.CurrentLevelVersion);
            //Save initial level info
            m_fileHandle.Write(map.StuntTime);
            // The lap count exists only in the current layout; the legacy reader goes from stunt
            // time straight to the background name.
            m_fileHandle.Write(map.NumberOfLaps);
            m_fileHandle.Write(map.BackgroundName);

            m_fileHandle.Write(map.NumberOfSegments);
            m_fileHandle.Write(map.NumberOfLayers);
            m_fileHandle.Write(map.GridSize);
            m_fileHandle.Write(map.GridList[0].Width);
            m_fileHandle.Write(map.GridList[0].Height);
            m_fileHandle.Write(Template.Count);
        }
        #endregion
    }
}
