/*
 * Holds one picture for binding: the raw result item plus the small and large picture URLs that
 * PictureContentSource.Convert copies out of it.
 */
using System.Collections.Generic;
using Galrinia.WebInterface;

namespace Galrinia.Contents
{
    public class MediaPictureViewModel
    {
        public object Source
        {
            get;
            set;
        }
        public string SmallPic
        {
            get;
            set;
        }
        public string LargePic
        {
            get;
            set;
        }
        public List<MediaPictureResultItem> Content { get; set; }
    }
}
