using System.Drawing;

namespace telmeren.Ikelo
{
    /// <summary>
    /// Utilities for some basic Geometric calculations
    /// </summary>
    public class Geometry
    {
        #region Static
        /// <summary>
        /// Calculate distance between 2 points
        /// </summary>
        /// <param name="a">1st point</param>
        /// <param name="b">2nd point</param>
        /// <returns>distance</returns>
        public static double Distance(Point a, Point b)
        {
            // Integer coordinates are squared before the root, so (0,0) to (3,4) gives 5.0.
            return System.Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));
        }
        #endregion
    }
}
