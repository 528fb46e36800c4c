/*
 * Wraps isolated-storage file operations and one application setting in static helpers. Each file
 * method opens the application's user store for its own call and disposes it afterwards, so no
 * store is shared between calls. Most failures are caught and reported through return values: null
 * streams or arrays, false, or -1. ListFiles and CreateDirectory give no sign of failure at all.
 * MergeFile uses the same store calls to append one file onto another, or to move it into place.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.IO;
using System.Windows;

namespace Galrinia.Utilities
{
    public class FileHelper
    {
        static object _sync = new object();

        /// <summary>
        /// Checks existence without opening the file; nothing is caught here, so any exception from
        /// the store reaches the caller.
        /// </summary>
        public static bool IsFileExists(string path)
        {
            using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                return isoStore.FileExists(path);
            }
        }

        /// <summary>
        /// Returns null when the store cannot open the file in the given mode, for example
        /// FileMode.Open on a missing path; otherwise the caller owns the stream and must close it.
        /// </summary>
        public static IsolatedStorageFileStream OpenFile(string filePath, FileMode mode)
        {
            IsolatedStorageFileStream fileStream = null;
            using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                try
                {
                    fileStream = isoStore.OpenFile(filePath, mode);
                }
                catch (Exception)
                {
                }
            }
            return fileStream;
        }

        /// <summary>
        /// On failure the caller's array keeps whatever it held before, because files is assigned
        /// only when GetFileNames succeeds.
        /// </summary>
        public static void ListFiles(string directoryPattern, ref string[] files)
        {
            using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                try
                {
                    files = isoStore.GetFileNames(directoryPattern);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Returns false on any exception from the store and true otherwise.
        /// </summary>
        public static bool DeleteFile(string filePath)
        {
            using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                try
                {
                    isoStore.DeleteFile(filePath);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same contract as DeleteFile: false on any store exception, true once the move has been
        /// made.
        /// </summary>
        public static bool MoveFile(string sourcePath, string destinationPath)
        {
            using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                try
                {
                    isoStore.MoveFile(sourcePath, destinationPath);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Appends the source onto the destination and deletes the source, or moves the source into
        /// place when no destination exists, then returns the destination's resulting length in
        /// bytes. Returns -1 when the source is missing or any step throws.
        /// </summary>
        public static long MergeFile(string sourcePath, string destinationPath)
        {
            long size = -1;
            using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isoStore.FileExists(sourcePath))
                {
                    if (isoStore.FileExists(destinationPath))
                    {
                        IsolatedStorageFileStream sourceStream = null;
                        IsolatedStorageFileStream destinationStream = null;
                        try
                        {
                            // FileMode.Append positions at the end, so CopyTo appends; a 10-byte
                            // destination merged with a 4-byte source becomes 14 bytes.
                            sourceStream = isoStore.OpenFile(sourcePath, FileMode.Open);
                            destinationStream = isoStore.OpenFile(destinationPath, FileMode.Append);
                            sourceStream.CopyTo(destinationStream);
                            sourceStream.Close();
                            // Length is read before Close, because a closed stream can no longer
                            // report it.
                            size = destinationStream.Length;
                            destinationStream.Close();
                            // The source is removed only after its bytes have been copied and both
                            // streams have been closed.
                            isoStore.DeleteFile(sourcePath);
                        }
                        catch (Exception)
                        {
                            if (sourceStream != null)
                                sourceStream.Close();
                            if(destinationStream != null)
                                destinationStream.Close();
                            return -1;
                        }
                    }
                    else
                    {
                        try
                        {
                            // With no destination the merge is a rename; the file is reopened only
                            // to read its length, so a 4-byte source returns 4.
                            isoStore.MoveFile(sourcePath, destinationPath);
                            using (IsolatedStorageFileStream destinationStream = isoStore.OpenFile(destinationPath, FileMode.Open))
                            {
                                size = destinationStream.Length;
                            }
                        }
                        catch (Exception)
                        {
                            return -1;
                        }
                    }
                }
            }
            return size;
        }

        /// <summary>
        /// Leaves an existing directory alone; creation errors are swallowed.
        /// </summary>
        public static void CreateDirectory(string dir)
        {
            using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                try
                {
                    if (!isoStore.DirectoryExists(dir))
                    {
                        isoStore.CreateDirectory(dir);
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Returns bare file names, not paths, or null when the directory is missing or the listing
        /// throws, so callers must check for null before iterating.
        /// </summary>
        public static string[] GetFiles(string dir)
        {
            string[] files = null;
            using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                try
                {
                    if (isoStore.DirectoryExists(dir))
                    {
                        files = isoStore.GetFileNames(dir + "/*");
                    }
                }
                catch (Exception) { }
            }
            return files;
        }

        public static bool Get3GPromptFlag()
        {
            IsolatedStorageSettings Settings = IsolatedStorageSettings.ApplicationSettings;
            return Convert.ToBoolean(Settings["3GPrompt"]);
        }

        /// <summary>
        /// Writes to the in-memory application settings under the key that Get3GPromptFlag reads;
        /// nothing here calls Save.
        /// </summary>
        public static void Set3gPromptFlag(bool flag)
        {
            IsolatedStorageSettings Settings = IsolatedStorageSettings.ApplicationSettings;
            Settings["3GPrompt"] = flag;
        }
    }
}
