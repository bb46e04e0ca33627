using TorvoTro.OFE.Graphics.OFE2D;

namespace TorvoTro.OFE.Graphics.OFE2D
{
    public class TileMapTile
    {
        /// <summary>
        /// The location of this Tile in its TileMap.
        /// </summary>
        public CoordInt Tile;
        /// <summary>
        /// The orientation of this Tile.
        /// </summary>
        public Flip Flip;
        /// <summary>
        /// The depth of this Tile.
        /// </summary>
        public float Z;
    }
}
