using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace RacerLevelEditor
{
    public static class DrawCull
    {
		/// <summary>
		/// Checks if a point is within the screen boundaries
		/// Culling will instead perform an IntersectRect instead of a ContainsRect to
		/// make sure that if something is perhaps cut in the middle it will still render
		/// </summary>
		/// <param name="checkPoint"></param>
		/// <returns></returns>
		public static bool CheckCull(int checkPointX, int checkPointY)
        {
            // The right and bottom edges are exclusive, so X = 2150 counts as outside.
            if (s_screen.Contains(new Point(checkPointX, checkPointY)))
            {
                return true;
            }

            return false;
        }
			
		public static bool CheckCull(Rectangle checkRect)
        {
            // True only if the whole rectangle lies inside, so one crossing an edge is culled.
            if (s_screen.Contains(checkRect))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tests against the given bounds instead of the fixed s_screen area.
        /// </summary>
        public static bool CheckCullIntersect(Rectangle checkRect, Rectangle screen)
        {
            if (screen.Intersects(checkRect))
            {
                return true;
            }

            return false;
        }

        public static bool CheckCullIntersect(Rectangle checkRect)
        {
            if (s_screen.Intersects(checkRect))
            {
                return true;
            }

            return false;
        }
        
        private static short s_cullScreenWidth = 3400;

        private static short s_cullScreenHeight = 3250;

        private static short s_screenDisplacementX = 1250;

        private static short s_screenDisplacementY = 1250;


        /// <summary>
        /// Must stay declared after the fields it reads: static initializers run in text order, so
        /// moving it up would build it from zeros. Covers X from -1250 up to 2150 and Y from -1250
        /// up to 2000.
        /// </summary>
        private static Rectangle s_screen = new Rectangle(-s_screenDisplacementX, -s_screenDisplacementY, s_cullScreenWidth, s_cullScreenHeight);
    }
}
