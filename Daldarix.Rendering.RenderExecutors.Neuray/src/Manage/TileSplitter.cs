/*
 * Splits an image resolution into a grid of overlapping tiles so that each unpadded tile holds
 * about MaxPixelCount pixels or fewer. SplitTiles estimates a tile count from the pixel total and
 * grows the grid along whichever axis currently has larger cells. It then emits tiles column by
 * column through CreateTile, which adds a two-pixel overlap clamped to the image bounds. Tile
 * stores inclusive bottom-left and top-right corners.
 */
using Daldarix.Common.Base.Types;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Daldarix.Rendering.RenderExecutors.Manage
{
    /// <summary>
    /// Offline rendering helper class to split a frame into tiles
    /// </summary>
    public class TileSplitter
    {
        /// <summary>
        /// Maximum number of pixels in each tile. Recommended value = 16 million
        /// </summary>
        public long MaxPixelCount { get; set; }

        /// <summary>
        /// The default limit is 16 * 1024 * 1024 = 16,777,216 pixels.
        /// </summary>
        public TileSplitter() : this(16 * 1024 * 1024)
        { }

        /// <summary>
        /// MaxPixelCount must be nonzero, because SplitTiles divides the pixel total by it.
        /// </summary>
        public TileSplitter(int maxPixelCount)
        {
            MaxPixelCount = maxPixelCount;
        }

        /// <summary>
        /// Split rectangle into tiles
        /// </summary>
        /// <param name="totalResolution">Rectagle to split. Expected to have bottom-left at [0,0]</param>
        /// <returns>List of tiles created from given resolution</returns>
        public List<Tile> SplitTiles(Int2 totalResolution, bool invertY = false)
        {
            var tiles = new List<Tile>();

            // Start with a rough estimate according to pixel count
            var numTiles = (int)((long)totalResolution.x * (long)totalResolution.y / MaxPixelCount);
            int numTilesX = 1;
            int numTilesY = 1;

            // Refine the estimate
            for (int i = 0; i < numTiles; ++i)
            {
                // Each step splits the axis whose cells are currently larger, so numTilesX +
                // numTilesY - 2 ends equal to numTiles. For 8192x4096 at the default limit,
                // numTiles is 2: first X becomes 2 (8192 > 4096), then Y becomes 2 (4096 is not >
                // 4096), giving a 2x2 grid. Below the limit, numTiles is 0 and one tile covers the
                // whole image.
                if (totalResolution.x / numTilesX > totalResolution.y / numTilesY)
                    ++numTilesX;
                else
                    ++numTilesY;
            }

            // Ceiling division keeps the grid covering every pixel: (8192-1)/2+1 = 4096 wide and
            // (4096-1)/2+1 = 2048 high.
            int tileWidth = ((totalResolution.x - 1) / numTilesX) + 1;
            int tileHeight = ((totalResolution.y - 1) / numTilesY) + 1;


            for (int i = 0; i < numTilesX; ++i)
            {
                // Tiles are emitted column by column. invertY only reverses the row order within
                // each column, so each column starts from its top row.
                if (invertY)
                {
                    for (int j = numTilesY - 1; j >= 0; j--)
                    {
                        var tile = CreateTile(i, j, tileWidth, tileHeight, 2, totalResolution);
                        tiles.Add(tile);
                    }
                }
                else
                {
                    for (int j = 0; j < numTilesY; ++j)
                    {
                        var tile = CreateTile(i, j, tileWidth, tileHeight, 2, totalResolution);
                        tiles.Add(tile);
                    }
                }
            }
            return tiles;
        }

        Tile CreateTile(int i, int j, int tileWidth, int tileHeight, int padding, Int2 totalResolution)
        {
            Tile tile = new Tile();
            // Each cell is padded 2 pixels on every side and clamped to 0 and size-1. In the 2x2
            // example, column 0 spans x 0 to 4097 and column 1 spans 4094 to 8191, so they overlap
            // by 4 pixels.
            tile.bl.x = Math.Max(i * tileWidth - padding, 0);
            tile.bl.y = Math.Max(j * tileHeight - padding, 0);
            tile.tr.x = Math.Min((i + 1) * tileWidth - 1 + padding, totalResolution.x - 1);
            tile.tr.y = Math.Min((j + 1) * tileHeight - 1 + padding, totalResolution.y - 1);
            return tile;
        }

        public class Tile
        {
            public Int2 bl = new Int2(0, 0);
            public Int2 tr = new Int2(0, 0);

            /// <summary>
            /// The corners are inclusive, hence the +1: a tile from 0 to 4097 is 4098 wide.
            /// </summary>
            public int Width { get { return tr.X - bl.X + 1; } }
            public int Height { get { return tr.Y - bl.Y + 1; } }
            public int Pixels { get { return Width * Height; } }

            public override string ToString()
            {
                return $"{bl} -> {tr}";
            }
        }
    }
}
