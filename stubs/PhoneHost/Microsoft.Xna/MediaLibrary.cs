// Stand-in for XNA's media library (Microsoft.Xna.Framework.Media), as the picture browser uses it: plain
// declarations; the phone's picture library is empty and SavePicture keeps nothing.
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Xna.Framework.Media
{
    public sealed class Picture
    {
        public string Name { get; internal set; }
    }

    public sealed class PictureCollection : IEnumerable<Picture>
    {
        private readonly List<Picture> _pictures = new List<Picture>();

        public IEnumerator<Picture> GetEnumerator()
        {
            return _pictures.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class MediaLibrary
    {
        public MediaLibrary()
        {
            Pictures = new PictureCollection();
        }

        public PictureCollection Pictures { get; private set; }

        public Picture SavePicture(string name, Stream source)
        {
            return new Picture { Name = name };
        }
    }
}
