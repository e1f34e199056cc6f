#region Using Statements...
using Microsoft.Xna.Framework;
#endregion

namespace RacerLevelEditor
{
    /// <summary>
    /// A four sided area: a box that can be turned and moved
    /// </summary>
    public class Polygon
    {
        #region Private Variables...
        private Vector2[] m_vertices;
        #endregion

        #region Accessors...
        /// <summary>
        /// The corners, going round the box from the upper left one
        /// </summary>
        public Vector2[] Vertices
        {
            get { return m_vertices; }
        }
        #endregion

        #region Constructors...
        public Polygon(Vector2 upperLeft, Vector2 lowerRight)
        {
            // Corners go upper left, upper right, lower right, lower left. The box is only upright
            // when upperLeft really has the smaller X and Y.
            m_vertices = new Vector2[] { upperLeft, new Vector2(lowerRight.X, upperLeft.Y),
                lowerRight, new Vector2(upperLeft.X, lowerRight.Y) };
        }
        #endregion

        #region Public Methods...
        /// <summary>
        /// Turns the vertices about the origin by rotation (radians), then moves them by translation
        /// </summary>
        public void Transform(Vector2 translation, float rotation)
        {
            // XNA multiplies row vectors, so rotation is applied before translation. The box turns
            // about the world origin, not its own centre. Turning (1,0) by pi/2 and then moving it
            // by (5,0) gives (5,1).
            Matrix transform = Matrix.CreateRotationZ(rotation) * Matrix.CreateTranslation(translation.X, translation.Y, 0);

            for (int i = 0; i < m_vertices.Length; i++)
            {
                // The stored corners are overwritten, so repeated calls add up.
                m_vertices[i] = Vector2.Transform(m_vertices[i], transform);
            }
        }
        #endregion
    }
}
