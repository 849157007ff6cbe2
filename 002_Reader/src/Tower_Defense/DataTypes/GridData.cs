using Microsoft.Xna.Framework;

namespace Tower_Defense.DataTypes
{
    public class GridData
    {
        #region Variables

        
        public Vector3[] points;
        public int[]     indicies;
        public bool[]    cellMask;

        public Vector3 position;

        #endregion

        #region Constructors
        
        public GridData()
        {
            // Empty arrays rather than null let callers read Length without null checks.
            this.points = new Vector3[0];
            this.indicies = new int[0];

            this.position = new Vector3();
            this.cellMask = new bool[0];

        }
        #endregion

        /// <summary>
        /// Merges another griddata into this one. Actually it just takes
        /// the points and indicies you pass and uses those; this instance
        /// keeps its own position and cell mask
        /// </summary>
        /// <param name="data"></param>
        public void MergeData(GridData data)
        {
            // The arrays are shared by reference, not copied, so a change made through either
            // instance is seen by both.
            this.points = data.points;
            this.indicies = data.indicies;
        }

    }
}
