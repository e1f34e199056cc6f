/*
 * Holds a character definition for the editor and saves or loads it as a binary .zmx file under
 * data/. A CharDef owns fixed-size arrays of 64 Animation slots and 512 Frame slots. Each
 * Animation holds 64 KeyFrames that point at frames by index, and each Frame holds four Parts that
 * each place one sprite. The constructor leaves the slots null, so Initialize must run before
 * Write. Write and Read walk the same field order, so a change to one must be matched in the
 * other.
 */
using Microsoft.Xna.Framework;
using RacerCustomPipelineRuntime;
using System.IO;

namespace RacerCharacterEditor
{
    /// <summary>
    /// This Part of the game inside a frame
    /// </summary>
    public class Part
    {
        /// <summary>
        /// Position of the part within its frame; public so Read and Write can reach X and Y on the
        /// field directly.
        /// </summary>
        public Vector2 m_location;
        float m_rotation;
        public Vector2 m_scaling;
        string m_spriteSheet;
        string m_spriteName;
        int m_flip;

        /// <summary>
        /// Scaling starts at one so a new part is unscaled; location, rotation and flip stay at
        /// zero.
        /// </summary>
        public Part()
        {
            m_spriteName = "";
            m_scaling = Vector2.One;
            m_spriteSheet = "";
        }

        public float Rotation
        {
            get {return m_rotation; }
            set {m_rotation=value; }
        }
        public string SpriteSheet
        {
            get {return m_spriteSheet; }
            set {m_spriteSheet=value; }
        }
        public string SpriteName
        {
            get {return m_spriteName; }
            set {m_spriteName=value; }
        }
        public int Flip
        {
            get { return m_flip; }
            set {m_flip=value; }
        }
    }

    /// <summary>
    /// A KeyFrame is one time slot, with one frame definition that needs to be drawn
    /// </summary>
    public class KeyFrame
    {
        int m_frameReference;
        int m_duration;

        /// <summary>
        /// Four script slots per keyframe, each filled with an empty string so a fresh keyframe
        /// writes four empty strings rather than nulls.
        /// </summary>
        string[] m_scripts;

        public KeyFrame()
        {
            // Starts at -1, which lies outside the frame indices 0 to 511.
            m_frameReference = -1;
            m_duration = 0;

            m_scripts=new string[4];

            for(int i=0;i<m_scripts.Length;i++)
            {
                m_scripts[i] = string.Empty;
            }
        }

        public int FrameReference
        {
            get {return m_frameReference;}
            set { m_frameReference=value;}
        }
        public int Duration
        {
            get { return m_duration; }
            set {m_duration=value; }
        }

        /// <summary>
        /// There is no setter, but the returned array is the live one, so Read fills its entries in
        /// place.
        /// </summary>
        public string[] Scripts
        {
            get { return m_scripts; }
        }

    }

    /// <summary>
    /// A character definition
    /// </summary>
    public class CharDef
    {
        const int MAX_ANIMATIONS = 64;
        const int MAX_FRAMES = 512;
        /// <summary>
        /// Default wheel and body sizes, replaced by the values stored in the file when Read runs.
        /// </summary>
        int m_wheelHeight = 64;
        int m_wheelWidth = 64;
        int m_bodyHeight = 128;
        int m_bodyWidth = 128;
        string m_spriteSheet;
        /// <summary>
        /// List of sprite sheet names, kept apart from the single name in m_spriteSheet; both are
        /// written to the file.
        /// </summary>
        System.Collections.Generic.List<string> m_spriteSheets;

        Animation[] m_animations;
        Frame[] m_frames;

        string m_path;

        public int WheelWidth
        {
            get { return m_wheelWidth; }
            set { m_wheelWidth = value; }
        }

        public int WheelHeight
        {
            get { return m_wheelHeight; }
            set { m_wheelHeight = value; }
        }

        public int BodyWidth
        {
            get { return m_bodyWidth; }
            set { m_bodyWidth = value; }
        }

        public int BodyHeight
        {
            get { return m_bodyHeight; }
            set { m_bodyHeight = value; }
        }

        public Frame[] Frames
        {
            get { return m_frames; }
            set { m_frames = value; }
        }

        public Animation[] Animations
        {
            get { return m_animations; }
            set { m_animations = value; }
        }

        public string Path 
        {
            get { return m_path; }
            set { m_path = value; }
        }

        public string SpriteSheetName
        {
            get { return m_spriteSheet; }
            set { m_spriteSheet = value; }
        }

        public System.Collections.Generic.List<string> SpriteSheetNames
        {
            get { return m_spriteSheets; }
        }

        /// <summary>
        /// Allocates the slot arrays but leaves every entry null, so Initialize must run before any
        /// slot is used or Write is called.
        /// </summary>
        public CharDef()
        {
            m_animations = new Animation[MAX_ANIMATIONS];
            m_frames = new Frame[MAX_FRAMES];
            m_path = "CHAR";
            m_spriteSheet = "";
            m_spriteSheets = new System.Collections.Generic.List<string>();
        }

        /// <summary>
        /// Fills every animation and frame slot with a new blank object and empties the sheet list,
        /// resetting the definition.
        /// </summary>
        public void Initialize()
        {
            for (int i=0; i<MAX_ANIMATIONS;i++)
            {
               m_animations[i]=new Animation();
            }

            for (int i=0; i<MAX_FRAMES;i++)
            {
                m_frames[i] = new Frame();
            }
            m_spriteSheets.Clear();
        }

        /// <summary>
        /// Throws IndexOutOfRangeException for any idx outside 0 to 63.
        /// </summary>
        public Animation GetAnimation(int idx)
        {
            return m_animations[idx];
        }

        /// <summary>
        /// File layout: the sheet count and names, the default sheet, the four size ints, the path,
        /// then every animation slot, then every frame slot.
        /// </summary>
        public void Write(Microsoft.Xna.Framework.Content.ContentManager contentManager)
        {
            // FileMode.Create replaces any existing file; with Path "CHAR" this writes
            // data/CHAR.zmx.
            BinaryWriter writer = new BinaryWriter(File.Open("data/" + Path+".zmx",FileMode.Create));
            writer.Write(m_spriteSheets.Count);

            for (int s = 0; s < m_spriteSheets.Count; s++)
                {
                    writer.Write(m_spriteSheets[s]);
                }
            writer.Write(m_spriteSheet);
            writer.Write(m_wheelWidth);
            writer.Write(m_wheelHeight);
            writer.Write(m_bodyWidth);
            writer.Write(m_bodyHeight);
            writer.Write(Path);

            // All 64 slots are written, unnamed ones included. Each slot is its name, looping flag
            // and two loop indices, then 64 keyframes of frame reference, duration and four
            // scripts.
            for (int i = 0; i < m_animations.Length;i++)
            {
                writer.Write(m_animations[i].Name);
                writer.Write(m_animations[i].IsLooping);
                writer.Write(m_animations[i].KeyFrameLoopA);
                writer.Write(m_animations[i].KeyFrameLoopB);

                for (int f = 0; f < m_animations[i].KeyFrames.Length; f++)
                {
                    KeyFrame keyFrame = m_animations[i].KeyFrames[f];
                    writer.Write(keyFrame.FrameReference);
                    writer.Write(keyFrame.Duration);

                    string[] scripts=keyFrame.Scripts;
                    for (int s = 0; s < scripts.Length; s++)
                    {
                        writer.Write(scripts[s]);
                    }
                }
            }

            // All 512 frames follow, each as its name and then four parts of position, rotation,
            // scale, flip and two strings.
            for (int i=0;i<m_frames.Length;i++)
            {
                writer.Write(m_frames[i].m_name);
                for (int p = 0; p < m_frames[i].ArrayPart.Length; p++)
                {
                    Part part = m_frames[i].ArrayPart[p];
                    writer.Write(part.m_location.X);
                    writer.Write(part.m_location.Y);
                    writer.Write(part.Rotation);
                    writer.Write(part.m_scaling.X);
                    writer.Write(part.m_scaling.Y);
                    writer.Write(part.Flip);
                    writer.Write(part.SpriteSheet);
                    writer.Write(part.SpriteName);
                }
            }

            writer.Close();
        }


        /// <summary>
        /// Reads data/&lt;Path&gt;.zmx in the order Write uses. Sheet names are appended to the
        /// existing list, so a new or Initialized object ends up with just the file's names.
        /// </summary>
        public void Read(bool readForGame)
        {
            BinaryReader reader = new BinaryReader(File.Open("data/"+Path+".zmx", FileMode.Open, FileAccess.Read));

            int spriteSheetsCount = reader.ReadInt32();
            for(int s=0;s<spriteSheetsCount;s++)
            {
                SpriteSheetNames.Add(reader.ReadString());
            }

            m_spriteSheet = reader.ReadString();
            m_wheelWidth = reader.ReadInt32();
            m_wheelHeight = reader.ReadInt32();
            m_bodyWidth = reader.ReadInt32();
            m_bodyHeight = reader.ReadInt32();
            // The path stored in the file replaces Path only after the file has been opened under
            // the old value.
            Path = reader.ReadString();

            for (int i = 0; i < m_animations.Length; i++)
            {
                string name = reader.ReadString();
                // A named slot is replaced by a new Animation, whose keyframes are then filled
                // from the stream.
                if (name.Length > 0)
                {
                    m_animations[i] = new Animation();
                    m_animations[i].Name = name;
                    m_animations[i].IsLooping = reader.ReadBoolean();
                    m_animations[i].KeyFrameLoopA= reader.ReadInt32();
                    m_animations[i].KeyFrameLoopB = reader.ReadInt32();

                    for (int f = 0; f < m_animations[i].KeyFrames.Length; f++)
                    {
                        KeyFrame keyFrame = m_animations[i].KeyFrames[f];
                        keyFrame.FrameReference = reader.ReadInt32();
                        keyFrame.Duration = reader.ReadInt32();

                        string[] scripts = keyFrame.Scripts;
                        for (int s = 0; s < scripts.Length; s++)
                        {
                            scripts[s] = reader.ReadString();
                        }
                    }

                }
                else
                {
                    // skip the rest
                    long bytesToSkip = ((MAX_ANIMATIONS - i) * 778) - 1;
                    // At the first unnamed slot the stream seeks forward by a fixed byte count for
                    // each remaining slot and animation reading stops. This slot and the ones
                    // after it keep their earlier contents.
                    reader.BaseStream.Seek(bytesToSkip, SeekOrigin.Current);
                    break;
                }
            }

            for (int i = 0; i < m_frames.Length; i++)
            {

                string frameName = reader.ReadString();
                // Frames load only when readForGame is true. Otherwise, or at the first empty
                // name, reading stops and the remaining frame slots keep their earlier contents.
                if (frameName.Length == 0 || !readForGame)
                {
                    break;
                }
                else
                {
                    // Each loaded frame is a new object, so frames read earlier are not shared
                    // with this one.
                    m_frames[i] = new Frame();
                    m_frames[i].m_name = frameName;

                    // Fields are read in the exact order Write wrote them: two floats for
                    // location, one for rotation, two for scale, an int flip, then the sheet and
                    // sprite names.
                    for (int p = 0; p < m_frames[i].ArrayPart.Length; p++)
                    {
                        Part part = m_frames[i].ArrayPart[p];
                        
                        part.m_location.X=reader.ReadSingle();
                        part.m_location.Y=reader.ReadSingle();
                        part.Rotation =reader.ReadSingle();
                        part.m_scaling.X=reader.ReadSingle();
                        part.m_scaling.Y=reader.ReadSingle();
                        part.Flip=reader.ReadInt32();
                        part.SpriteSheet=reader.ReadString();
                        part.SpriteName = reader.ReadString();
                    }
                }
            }

            reader.Close();

        }
    }

    /// <summary>
    /// A named sequence of 64 keyframes; looping is on by default and both loop indices start at
    /// -1.
    /// </summary>
    public class Animation
    {
        const int MAX_KEYFRAMES = 64;
        string m_name;
        KeyFrame[] m_keyFrames;
        bool m_isLooping;

        public Animation()
        {
            m_name = string.Empty;
            // Each keyframe slot is filled at once, so Read and Write can index any of the 64
            // without a null check.
            m_keyFrames = new KeyFrame[MAX_KEYFRAMES];
            m_isLooping = true;
            for (int i = 0; i < MAX_KEYFRAMES; i++)
            {
                m_keyFrames[i] = new KeyFrame();
            }
            KeyFrameLoopA = -1;
            KeyFrameLoopB = -1;
        }

        public int KeyFrameLoopA
        {
            get;
            set;
        }

        public int KeyFrameLoopB
        { 
            get;
            set;
        }

        public bool IsLooping
        {
            get {return m_isLooping; }
            set {m_isLooping = value; }
        }

        public string Name
        { 
            get {return m_name;}
            set {m_name=value; }
        }

        public KeyFrame[] KeyFrames
        {
            get {return m_keyFrames;}
            set {m_keyFrames=value;}
        }

        public KeyFrame GetKeyFrame(int idx)
        {
            return m_keyFrames[idx];
        }

    }

    /// <summary>
    /// One drawable pose made of four parts, identified by its name.
    /// </summary>
    public class Frame
    {
        const int NUMBER_OF_PARTS = 4;
        Part[] m_arrayPart;

        public string m_name;

        public Frame()
        {
            m_arrayPart =new Part[NUMBER_OF_PARTS];

            for(int i=0;i<NUMBER_OF_PARTS;i++)
            {
                m_arrayPart[i] = new Part();
            }
            m_name = string.Empty;
        }

        public Part[] ArrayPart
        {
           get {return m_arrayPart;}
           set {m_arrayPart=value;}
        }
    }
}
