/*
 * Holds one playlist entry's filename, index and volume as plain get/set properties, with no
 * checks; until set they are null, 0 and 0.
 */
using System;

using TorvoTro.OFE.Graphics;

namespace TorvoTro.OFE.Audio
{
    public class PlaylistItem
    {
        private string myFilename;
        private int myIndex;
        private float myVolume;

        public string Filename { get { return myFilename; } set { myFilename = value; } }
        public int Index { get { return myIndex; } set { myIndex = value; } }
        public float Volume { get { return myVolume; } set { myVolume = value; } }

        public PlaylistItem()
        {
        }
    }
}
