/*
 * Keeps a version file in the application's isolated storage and compares its text with
 * AppSettings.ApplicationVersion. CheckAndUpdateDatabaseVersion opens the user store and reads the
 * file through CheckVersion if it exists. If the file is missing or holds a different version, it
 * rewrites the file through WriteVersion, so the next call with the same application version
 * reports a match.
 */
using System.IO.IsolatedStorage;
using System.IO;
using Galrinia.Utilities;

namespace Galrinia.Caches
{
    public class DataBaseVersionHelper
    {
        public static bool CheckAndUpdateDatabaseVersion(string versionFilePath)
        {
            bool isVersionMatch = false;
            try
            {
                using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (!file.FileExists(versionFilePath))
                    {
                        isVersionMatch = false;
                    }
                    else
                    {
                        isVersionMatch = CheckVersion(versionFilePath, file);
                    }
                    // The file is rewritten only on a mismatch, so a true result means the file
                    // already held the current version before this call.
                    if (!isVersionMatch)
                    {
                        WriteVersion(versionFilePath, file);
                    }
                }
            }
            catch (System.Exception exception)
            {
            }
            // If an exception is thrown above, the method returns whatever isVersionMatch held at
            // that moment, so a failure before CheckVersion finishes reads as a mismatch.
            return isVersionMatch;
        }

        private static void WriteVersion(string versionFilePath, System.IO.IsolatedStorage.IsolatedStorageFile file)
        {
            // The old file is deleted first because FileMode.CreateNew throws when the file
            // already exists.
            if (file.FileExists(versionFilePath))
            {
                file.DeleteFile(versionFilePath);
            }
            using (IsolatedStorageFileStream stream = file.OpenFile(versionFilePath, FileMode.CreateNew))
            {
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    writer.Write(AppSettings.ApplicationVersion);
                }
            }
        }

        private static bool CheckVersion(string versionFilePath, System.IO.IsolatedStorage.IsolatedStorageFile file)
        {
            bool isVersionMatch = false;
            using (IsolatedStorageFileStream stream = file.OpenFile(versionFilePath, FileMode.Open))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    string version = reader.ReadToEnd();
                    isVersionMatch = (version == AppSettings.ApplicationVersion);
                }
            }
            return isVersionMatch;
        }
    }
}
