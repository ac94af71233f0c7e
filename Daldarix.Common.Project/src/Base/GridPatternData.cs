namespace Daldarix.Common.Project.Base
{
    using System;

    /// <summary>
    /// Pattern data for grid arrays.
    /// </summary>
    [Serializable]
    public class GridPatternData : ARelativePatternData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GridPatternData"/> class.
        /// </summary>
        public GridPatternData()
        {
        }
    }
}
