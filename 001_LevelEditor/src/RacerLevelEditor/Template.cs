/*
 * Describes one placeable tile taken from a sprite sheet: its name, size, sheet number and index,
 * two track segments and a set of behaviour flags. The constructor stores the data, creates both
 * track segments and then derives exactly one flag from the name, so Flag is never zero after
 * construction unless a caller changes it. Point edits are passed through to the chosen
 * TrackSegment. The static Count goes up by one for every Template built and is shared across all
 * instances.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace RacerLevelEditor
{
    public class Template
    {
        #region Enums

        /// <summary>
        /// Each value is a distinct bit, so several can be combined in Flag.
        /// </summary>
        [Flags]
        public enum Flags
        {
            Regular = 1,
            Ramp = 2,
            FastRight = 4,
            Corkscrew = 8,
            Trapdoor = 16,
            Warp = 32,
            MagicSauce = 64,
            Kryptonite = 128,
            JetEngine = 256,
            BarberFlag = 512,
            CheckerFlag = 1024,
            Glow = 2048,
            Caps = 4096,
            ReverseRight = 8192,
            Loop = 16384,
            Prop = 32768,
        }

        public enum SpecialSegmentType
        {
            Checkpoint,
            Corkscrew,
            JetEngine,
            Trapdoor,
            Warpzone,
            Prop,
        }

        public enum SnapStyle
        {
            Grid,
            Wall,
            None,
        }


        #endregion

        #region Declarations
        /// <summary>
        /// Shared by all templates and incremented in the constructor; it only goes down if a
        /// caller sets Count.
        /// </summary>
        static int m_count;

        string m_name;
        int m_height;
        int m_width;
        int m_spriteSheetIndex;
        int m_spriteSheetNumber;

        
        TrackSegment[] m_trackSegments;
        /// <summary>
        /// Fixed at two, so the valid track segment indices are 0 and 1.
        /// </summary>
        public static int MaximumTrackSegments
        {
            get { return 2; }
        }
        
        #endregion

        #region Properties

        public string Name
        {
            get { return m_name; }
        }

        public int Height
        {
            get { return m_height; }
        }

        public int Width
        {
            get { return m_width; }
        }

        public int SpriteSheetNumber
        {
            get { return m_spriteSheetNumber; }
        }

        public int SpriteSheetIndex
        {
            get { return m_spriteSheetIndex; }
        }

        public static int Count
        {
            get { return m_count; }
            set { m_count = value; }
        }

        public Flags Flag { get; set; }

        public TrackSegment[] TrackSegments
        {
            get { return m_trackSegments; }
        }

        #endregion

        #region Methods

        public Template(int spriteSheetNumber, int spriteSheetIndex, string name, int width, int height)
        {
            m_name = name;

            // Every slot is filled here, so TrackSegments holds no nulls after construction.
            m_trackSegments = new TrackSegment[MaximumTrackSegments];

            for (int i = 0; i < MaximumTrackSegments; i++)
            {
                m_trackSegments[i] = new TrackSegment();
            }

            m_count++;
            m_spriteSheetIndex = spriteSheetIndex;
            m_spriteSheetNumber = spriteSheetNumber;

            m_width = width;
            m_height = height;

            // Runs last, starting from Flag's default of zero, so the parsed flag is the only one
            // set.
            ParseName(m_name);
        }

        //Call AddPoint in TrackSegment
        public void AddPoint(int trackSegmentIndex, Vector2 point, int gridSize, SnapStyle snapStyle, bool sort, bool cleanup)
        {
            // Out-of-range indices throw, since the array has exactly MaximumTrackSegments
            // entries.
            m_trackSegments[trackSegmentIndex].AddPoint(point, gridSize, snapStyle, sort, cleanup);
        }

        //Call RemovePoint in TrackSegment
        public void RemovePoint(int trackSegmentIndex, Vector2 point, int gridSize, SnapStyle snapStyle, bool sort, bool cleanup)
        {
            m_trackSegments[trackSegmentIndex].RemovePoint(point, gridSize, snapStyle, sort, cleanup);
        }

        //Sets a flag
        public void SetFlagOn(Flags flag)
        {
            Flag |= flag;
        }

        //Sets a flag off
        public void SetFlagOff(Flags flag)
        {
            Flag &= ~flag;
        }

        //Checks if a flag is on
        public bool IsFlagOn(Flags flag)
        {
            // True only when every bit of the argument is set, so passing a combined value
            // requires all of its flags.
            return (Flag & flag) == flag;
        }

        //Parses a name for a special flag or no flag
        void ParseName(string name)
        {
            // Matches substrings of the lowercased text before the first underscore, and the first
            // test that matches wins, so order matters. For example, 'trapwarp_2' gets Trapdoor
            // only. 'gooramp' and 'goo2' get Regular while other goo names get MagicSauce, and
            // 'goalline' gets Regular while other goal names get BarberFlag. A name matching
            // nothing gets Regular.
            char[] cutter = { '_' };
            string[] nameSplit = name.Split(cutter);

            string templateName = nameSplit[0].ToLower();

            if(templateName.Contains("checkpoint"))
            {
                SetFlagOn(Flags.CheckerFlag);
            }
            else if(templateName.Contains("fastright"))
            {
                SetFlagOn(Flags.FastRight);
            }
            else if (templateName.Contains("trap"))
            {
                SetFlagOn(Flags.Trapdoor);
            }
            else if (templateName.Contains("warp"))
            {
                SetFlagOn(Flags.Warp);
            }
            else if (templateName.Contains("goo"))
            {
                if(templateName.Contains("gooramp") || templateName.Contains("goo2"))
                {
                    SetFlagOn(Flags.Regular);
                }
                else
                {
                    SetFlagOn(Flags.MagicSauce);
                }
            }
            else if (templateName.Contains("jet"))
            {
                SetFlagOn(Flags.JetEngine);
            }
            else if (templateName.Contains("reverse"))
            {
                SetFlagOn(Flags.ReverseRight);
            }
            else if (templateName.Contains("goal"))
            {
                if(!templateName.Contains("goalline"))
                {
                    SetFlagOn(Flags.BarberFlag);
                }
                else
                {
                    SetFlagOn(Flags.Regular);
                }
            }
            else if(templateName.Contains("caps"))
            {
                SetFlagOn(Flags.Caps);
            }
            else if (templateName.Contains("loop"))
            {
                SetFlagOn(Flags.Loop);
            }
            else if (templateName.Contains("corkscrew"))
            {
                SetFlagOn(Flags.Corkscrew);
            }
            else if (templateName.Contains("prop"))
            {
                SetFlagOn(Flags.Prop);
            }
            else
            {
                SetFlagOn(Flags.Regular);
            }
        }
        #endregion
    }
}
