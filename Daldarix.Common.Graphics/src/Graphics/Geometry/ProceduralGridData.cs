/*
 * Holds the settings for a procedural grid: the width of one cell and the number of cells along
 * two axes. The parameterless constructor keeps the defaults, a width of 1 and 100 by 100 cells.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Geometry;

namespace Daldarix.Common.Graphics.Geometry
{
    [System.Serializable]
    public class ProceduralGridData : ProceduralMeshData
    {
        private float cellWidth = 1f;
        private Int2 cells = new Int2(100,100);

        public ProceduralGridData()
        {}

        public ProceduralGridData(float cellWidth, Int2 cells)
        {
            this.cellWidth = cellWidth;
            this.cells = cells;
        }

        public float CellWidth
        {
            get { return this.cellWidth; }
            set { this.cellWidth = value; }
        }

        public Int2 Cells
        {
            get { return this.cells; }
            set { this.cells = value; }
        }
    }
}
