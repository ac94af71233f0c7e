/*
 * Splits a render resolution into a grid of rectangular tiles, each holding about as many pixels
 * as the chosen strategy allows. SplitTiles divides the scaled pixel count by MaxSize to get a
 * number of splits and adds one column or row per split. It then builds each grid cell with
 * CreateTile, optionally walking columns or rows in reverse. Tile holds inclusive bottom-left and
 * top-right pixel corners and compares by those corners.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.System;
using System;
using System.Collections.Generic;

namespace Daldarix.Common.Interfaces.Raytrace
{
    public abstract class ATileSplitter : ITileSplitter
    {
        /// <summary>
        /// Added on every side of each tile before clamping, so neighbouring tiles overlap by up to
        /// twice this.
        /// </summary>
        private readonly int _padding;
        /// <summary>
        /// Reverses the order in which columns are emitted; the set of tiles is unchanged.
        /// </summary>
        private readonly bool _invertX;
        private readonly bool _invertY;

        protected ATileSplitter(int padding, bool invertX, bool invertY)
        {
            _padding = padding;
            _invertX = invertX;
            _invertY = invertY;
        }

        /// <summary>
        /// Pixel budget per tile; Disable makes the split count zero, giving one tile over the
        /// whole image.
        /// </summary>
        protected virtual long MaxSize(TilingStrategy strategy)
        {
            switch (strategy)
            {
                case TilingStrategy.Disable:
                    return long.MaxValue;
                case TilingStrategy.Optimistic:
                    return 1920 * 1080 * 16;
                case TilingStrategy.Default:
                    return 1920 * 1080 * 4;
                case TilingStrategy.Conservative:
                    return 1920 * 1080;
                default:
                    throw new ArgumentOutOfRangeException(nameof(strategy));
            }
        }

        /// <summary>
        /// Clamping trims padding at the image edges and cuts the last column or row, which
        /// ceiling-sized tiles can push past resolution-1.
        /// </summary>
        protected Tile CreateTile(int i, int j, int tileWidth, int tileHeight, int padding, Int2 resolution)
        {
            return new Tile
            {
                BL = new Int2
                {
                    X = Math.Max(i * tileWidth - padding, 0),
                    Y = Math.Max(j * tileHeight - padding, 0)
                },
                TR = new Int2
                {
                    X = Math.Min((i + 1) * tileWidth - 1 + padding, resolution.x - 1),
                    Y = Math.Min((j + 1) * tileHeight - 1 + padding, resolution.y - 1)
                }
            };
        }

        public virtual List<Tile> SplitTiles(TilingStrategy strategy, Int2 resolution, float resolutionMultiplier = 1.0f)
        {
            var tiles = new List<Tile>();

            // The count is truncated, so below budget there are no splits; 3840x2160 under Default
            // gives 8294400/8294400 = 1.
            int numSplits = (int)((long)resolution.x * resolution.y * resolutionMultiplier / MaxSize(strategy));

            var numTilesX = 1;
            var numTilesY = 1;
            for (int i = 0; i < numSplits; i++)
            {
                // Each split goes to the axis with the larger per-tile extent: for 3840x2160 with
                // one split, 3840 > 2160 gives two columns.
                if (resolution.x / numTilesX > resolution.y / numTilesY)
                {
                    numTilesX++;
                }
                else
                {
                    numTilesY++;
                }
            }

            // Ceiling division so the tiles cover every pixel: (3840-1)/2+1 = 1920.
            var width = (resolution.x - 1) / numTilesX + 1;
            var height = (resolution.y - 1) / numTilesY + 1;

            for (int i = 0; i < numTilesX; i++)
            {
                for (int j = 0; j < numTilesY; j++)
                {
                    var tile = CreateTile(_invertX ? (numTilesX - 1 - i) : i, _invertY ? (numTilesY - 1 - j) : j, width, height, _padding, resolution);
                    tiles.Add(tile);
                }
            }

            return tiles;
        }
    }

    public class Tile
    {
        public Int2 BL { get; set; } = new Int2(0, 0);
        public Int2 TR { get; set; } = new Int2(0, 0);

        public override string ToString() => BL.ToString() + " -> " + TR.ToString();

        /// <summary>
        /// Corners are inclusive, hence the +1.
        /// </summary>
        public int Width => TR.X - BL.X + 1;
        public int Height => TR.Y - BL.Y + 1;
        public int Pixels => Width * Height;

        public override bool Equals(object obj)
        {
            if (obj is Tile tile &&
                tile.TR == TR &&
                tile.BL == BL)
                return true;
            return false;
        }

        public override int GetHashCode()
        {
            return TR.GetHashCode() * 17 + BL.GetHashCode();
        }
    }
}
