/*
 * Downloads an image and writes it, with an id and a flag, as a recent-play entry in the phone's
 * media history. One shared instance starts the request, and the callback reads the id and the
 * flag from static fields. Large images are shrunk and re-encoded on the UI dispatcher before they
 * are written; small ones are written as received.
 */
using System;
using System.IO;
using System.Net;
using Microsoft.Devices;
using Microsoft.Phone;
using Microsoft.Phone.Controls;
using System.Windows.Media.Imaging;
using Galrinia.Download;
using System.IO.IsolatedStorage;

namespace Galrinia.Utilities
{
    public class MediaHubHelper
    {
        /// <summary>
        /// Created lazily by GetInstance and reused afterwards; the private constructor blocks any
        /// other instance.
        /// </summary>
        private static MediaHubHelper mediaHubHelper = null;
        /// <summary>
        /// ResponseCallback reads Id and IsMicorV when the response arrives, so it writes whatever
        /// the most recent UpdateRecentPlay call stored.
        /// </summary>
        private static string Id = string.Empty;
        private static bool IsMicorV = false;

        //constructor
        private MediaHubHelper() { }

        //singleton pattern for this class
        public static MediaHubHelper GetInstance()
        {
            if (mediaHubHelper == null)
            {
                mediaHubHelper = new MediaHubHelper();
            }
            return mediaHubHelper;
        }
 
        /// <summary>
        /// Leaves IsMicorV as the last call set it, which is false until a three-argument call
        /// changes it.
        /// </summary>
        public void UpdateRecentPlay(string imageUri, string id)
        {
            Id = id;
            WebRequest request = WebRequest.Create(imageUri);
            request.BeginGetResponse(new AsyncCallback(ResponseCallback), request);
        }

        public void UpdateRecentPlay(string imageUri, string id, bool isMicroV)
        {
            Id = id;
            IsMicorV = isMicroV;
            WebRequest request = WebRequest.Create(imageUri);
            request.BeginGetResponse(new AsyncCallback(ResponseCallback), request);
        }

        //Response call back for BeginGetResponse
        private void ResponseCallback(IAsyncResult result)
        {
            // A new item on every response, kept by this response's own block; PlayerContext
            // starts empty so the two Add calls cannot collide on duplicate keys.
            MediaHistoryItem mediaHistoryItem = new MediaHistoryItem();
            try
            {
                // AsyncState holds the request passed to BeginGetResponse, which is needed here to
                // end the call.
                HttpWebRequest request = (HttpWebRequest)result.AsyncState;
                WebResponse response = request.EndGetResponse(result);
                if (response.GetResponseStream().Length > 76800)
                {
                    // The decode, the WriteableBitmap work and the history write all run on the
                    // root frame's dispatcher, which is the UI thread.
                    App.Instance.RootFrame.Dispatcher.BeginInvoke(() =>
                    {
                        Stream tempStream = response.GetResponseStream();
                        tempStream.Seek(0, SeekOrigin.Begin);
                        MemoryStream newStream = new MemoryStream();
                        // Decodes the image scaled to at most 173 by 173 pixels, then re-encodes
                        // it at quality 60 with no orientation change.
                        WriteableBitmap bitmap = PictureDecoder.DecodeJpeg(tempStream, 173, 173);
                        bitmap.SaveJpeg(newStream, bitmap.PixelWidth, bitmap.PixelHeight, 0, 60);
                        // Rewound so the history writer reads the JPEG from its first byte.
                        newStream.Seek(0, SeekOrigin.Begin);
                        mediaHistoryItem.ImageStream = newStream;

                        mediaHistoryItem.Title = "RecentPlay";
                        mediaHistoryItem.PlayerContext.Add("id", Id);
                        mediaHistoryItem.PlayerContext.Add("isMicroV", IsMicorV.ToString());
                        MediaHistory.Instance.WriteRecentPlay(mediaHistoryItem);
                    });
                }
                else
                {
                    mediaHistoryItem.ImageStream = response.GetResponseStream();

                    mediaHistoryItem.Title = "RecentPlay";
                    mediaHistoryItem.PlayerContext.Add("id", Id);
                    mediaHistoryItem.PlayerContext.Add("isMicroV", IsMicorV.ToString());
                    MediaHistory.Instance.WriteRecentPlay(mediaHistoryItem);
                }
            }
            catch (Exception)
            {
                
            }
        }
    }
}
