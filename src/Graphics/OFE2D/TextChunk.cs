/*
 * Holds one run of text with its content, color, line number, position and scale, plus beat and
 * skew values. Position is kept in one Coord, which X and Y read and write through. A new chunk
 * starts at scale Coord.One.
 */
namespace TorvoTro.OFE.Graphics.OFE2D
{
    class TextChunk
    {
        public Coord Location;
        public Coord Scale;

        public TextChunk(string content, int line, Color color, float x, float y)
        {
            Content = content;
            Color = color;
            Line = line;

            Location = new Coord(x, y);
            Scale = Coord.One;
        }

        string chunkContent;
        public string Content { get { return chunkContent; } set { chunkContent = value; } }
        /// <summary>
        /// Counts the characters of Content as it is now, so it throws NullReferenceException while
        /// Content is null.
        /// </summary>
        public int Length { get { return Content.Length; } }

        float chunkBeat;
        public float Beat { get { return chunkBeat; } set { chunkBeat = value; } }

        Color chunkColor;
        public Color Color { get { return chunkColor; } set { chunkColor = value; } }

        int chunkLine;
        public int Line { get { return chunkLine; } set { chunkLine = value; } }

        public float X { get { return Location.X; } set { Location.X = value; } }
        public float Y { get { return Location.Y; } set { Location.Y = value; } }

        float chunkSkew;
        public float Skew { get { return chunkSkew; } set { chunkSkew = value; } }
    }
}
