/*
 * Caches downloaded images as JPEG files in the application's isolated storage and maps each
 * picture URL to its file through a LINQ to SQL table row. CreateImageTable gives a new row a
 * GUID-named path under the cache directory and writes the stream there through SaveImage, so a
 * row is returned only once its file exists. GetImageStream reads that file back into memory, and
 * DeleteImageFile removes it. Both hold the row's lock, so a read and a delete on the same object
 * do not overlap. GetNeedDeleteFiles lists every file in the cache directory, whether or not a row
 * refers to it. The property setters raise PropertyChanging before the field changes, which LINQ
 * to SQL change tracking relies on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows.Media.Imaging;
using System.Data.Linq.Mapping;
using Microsoft.Phone.Info;

namespace Galrinia.Caches
{
    [Table]
    public class ImageTable : INotifyPropertyChanging
    {
        /// <summary>
        /// Relative directory inside the isolated store. Every ImagePath starts with this prefix.
        /// </summary>
        private static string _directory = "ImageCaches";
        /// <summary>
        /// The lock is per instance, so only calls made on the same ImageTable object exclude each
        /// other.
        /// </summary>
        private object _lock = new object();

        /// <summary>
        /// Returns null when the url is null or empty, when the stream is null or has length 0, or
        /// when saving fails. Callers must check for null. Reading Length requires a seekable
        /// stream.
        /// </summary>
        public static ImageTable CreateImageTable(string url, Stream stream)
        {
            if (String.IsNullOrEmpty(url) || null == stream || stream.Length <= 0)
            {
                return null;
            }

            ImageTable table = new ImageTable();
            table.PicureUrl = url;
            // Gives a path of the form ImageCaches/<guid>.jpg. A fresh GUID makes a clash with an
            // existing file unlikely, and SaveImage still refuses a path that is already taken.
            table.ImagePath = _directory + "/" + Guid.NewGuid().ToString() + ".jpg";
            if (!table.SaveImage(stream))
            {
                return null;
            }
            else
            {
                return table;
            }
        }

        /// <summary>
        /// Returns paths prefixed with the directory, in the same form as ImagePath. For example,
        /// the file a.jpg becomes ImageCaches/a.jpg. Returns null, not an empty array, when the
        /// directory is missing or empty.
        /// </summary>
        public static string[] GetNeedDeleteFiles()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.DirectoryExists(_directory))
                {
                    string[] files = store.GetFileNames(_directory + "/*");
                    if (null != files && files.Length > 0)
                    {
                        string[] fullNames = new string[files.Length];
                        for (int i = 0; i < files.Length; i++)
                        {
                            fullNames[i] = _directory + "/" + files[i];
                        }
                        return fullNames;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Copies the whole file into memory, so the isolated storage file is closed before the
        /// caller reads anything. Returns null when the file is missing or any exception occurs.
        /// The caller owns the returned MemoryStream.
        /// </summary>
        public Stream GetImageStream()
        {
            MemoryStream bitmapStream = new MemoryStream();
            IsolatedStorageFile store = null;
            IsolatedStorageFileStream fs = null;
            // Enter comes before the try and Exit sits in finally, so every early return inside
            // the try still releases the lock.
            System.Threading.Monitor.Enter(_lock);
            try
            {
                store = IsolatedStorageFile.GetUserStoreForApplication();
                if (!store.FileExists(ImagePath))
                {
                    return null;
                }
                fs = store.OpenFile(ImagePath, FileMode.Open);
                fs.CopyTo(bitmapStream);
                // Rewinds the stream so the consumer reads from the first byte rather than from
                // the end of the copied data.
                bitmapStream.Seek(0, SeekOrigin.Begin);
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                if (null != store)
                {
                    store.Dispose();
                }
                if (null != fs)
                {
                    fs.Dispose();
                }
                System.Threading.Monitor.Exit(_lock);
            }
            return bitmapStream;
        }

        /// <summary>
        /// Takes the same lock as GetImageStream. If the file is already gone, it does nothing.
        /// </summary>
        public void DeleteImageFile()
        {
            lock(_lock)
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (store.FileExists(ImagePath))
                    {
                        store.DeleteFile(ImagePath);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the cache directory on first use. Returns false if the file already exists or if
        /// any step throws. CreateNew also throws when the file appears between the check and the
        /// open, and the catch turns that into false.
        /// </summary>
        private bool SaveImage(Stream stream)
        {
            string filename = ImagePath;

            IsolatedStorageFile store = null;
            IsolatedStorageFileStream fs = null;
            try
            { 
                store = IsolatedStorageFile.GetUserStoreForApplication();
                if (!store.DirectoryExists(_directory))
                {
                    store.CreateDirectory(_directory);
                }

                if (store.FileExists(filename))
                {
                    // file exists. do notning
                    return false;
                }

                fs = store.OpenFile(filename, FileMode.CreateNew);

                // Rewinds first, so a stream that has already been read is still copied in full.
                stream.Seek(0, SeekOrigin.Begin);
                stream.CopyTo(fs);

            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (null != fs)
                {
                    fs.Dispose();
                }

                if (null != store)
                {
                    store.Dispose();
                }
            }
            return true;
        }

        /// <summary>
        /// Re-encodes the bitmap as JPEG and returns the bytes. A null image gives an empty array.
        /// </summary>
        private static byte[] GetBitmapBits(BitmapImage image)
        {
            if (null == image)
            {
                return new byte[0];
            }

            MemoryStream stream = new MemoryStream();
            WriteableBitmap bitmap = new WriteableBitmap(image);
            // The arguments are target width, height, orientation 0 and quality 100, so the image
            // keeps its pixel size.
            bitmap.SaveJpeg(stream, bitmap.PixelWidth, bitmap.PixelHeight, 0, 100);
            return stream.GetBuffer();
        }

        #region INotifyPropertyChanging Members

        public event PropertyChangingEventHandler PropertyChanging;

        /// <summary>
        /// Raised before the field is assigned, as INotifyPropertyChanging requires.
        /// </summary>
        private void OnPropertyChanging(string propertyName)
        {
            if (PropertyChanging != null)
            {
                PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
            }
        }

        #endregion

        private string _pictureUrl;

        /// <summary>
        /// Primary key, so there is one row per picture URL.
        /// </summary>
        [Column(IsPrimaryKey = true)]
        public string PicureUrl
        {
            get { return _pictureUrl; }
            set
            {
                // Assigning the same value raises no event.
                if (_pictureUrl != value)
                {
                    OnPropertyChanging("PicureUrl");
                    _pictureUrl = value;
                }
            }
        }

        private string _imagePath;

        [Column]
        public string ImagePath
        {
            get { return _imagePath; }
            set
            {
                if (_imagePath != value)
                {
                    OnPropertyChanging("ImagePath");
                    _imagePath = value;
                }
            }
        }
    }
}
