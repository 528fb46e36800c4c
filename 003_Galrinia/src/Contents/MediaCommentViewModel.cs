/*
 * Plain data holder that CommentContentSource.Convert fills from one comment result item, with no
 * change notification.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using Newtonsoft.Json;

namespace Galrinia.Contents
{
    public class MediaCommentViewModel
    {
        /// <summary>
        /// Keeps the result item it was built from, and is null when Convert received another type.
        /// </summary>
        public Object Source
        {
            get;
            set;
        }
        public String UHpic
        {
            get;
            set;
        }
        public String UName
        {
            get;
            set;
        }
        public String CTime
        {
            get;
            set;
        }
        public String Stars
        {
            get;
            set;
        }
        public String Content
        {
            get;
            set;
        }
    }
}
