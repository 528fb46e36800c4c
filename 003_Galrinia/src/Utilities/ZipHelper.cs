/*
 * Compresses one file into a single-entry zip archive, extracts the first entry of an archive back
 * to a file, and checks an archive's integrity, all with SharpZipLib. The caller chooses the copy
 * buffer size. Compressing opens both files through FileHelper, while Decompressing opens plain
 * FileStreams on the given paths. The using blocks close every stream, even when an exception
 * interrupts the copy.
 */
using ICSharpCode.SharpZipLib.Zip;
using System.IO;
using System.IO.IsolatedStorage;

namespace Galrinia.Utilities
{
    public static class ZipHelper
    {
        public static void Compressing(string srcFile, string zipFile, int bufferSize)
        {
            using (IsolatedStorageFileStream isfs = FileHelper.OpenFile(srcFile, FileMode.Open))
            using (FileStream fileStreamOut = FileHelper.OpenFile(zipFile, FileMode.Create))
            {
                using (ZipOutputStream zipOut = new ZipOutputStream(fileStreamOut))
                {
                    byte[] buffer = new byte[bufferSize];
                    // The entry is named after the source file's name without its directory part.
                    zipOut.PutNextEntry(new ZipEntry(Path.GetFileName(srcFile)));
                    int sizeRead = 0;
                    do
                    {
                        // The loop runs until Read returns 0; that last pass writes zero bytes and
                        // adds nothing to the entry.
                        sizeRead = isfs.Read(buffer, 0, buffer.Length);
                        zipOut.Write(buffer, 0, sizeRead);
                    } while (sizeRead > 0);
                    zipOut.Flush();
                }
            }
        }

        public static void Decompressing(string zipfile, string srcFile, int bufferSize)
        {
            using (FileStream fileStreamIn = new FileStream(zipfile, FileMode.Open, FileAccess.Read))
            using (FileStream fileStreamOut = new FileStream(srcFile, FileMode.Create, FileAccess.Write))
            {
                using (ZipInputStream zipIn = new ZipInputStream(fileStreamIn))
                {
                    byte[] buffer = new byte[bufferSize];
                    int sizeRead = 0;
                    // Only the first entry is extracted. If the archive has no entries, the output
                    // file is still created and left empty.
                    if (zipIn.GetNextEntry() != null)
                    {
                        do
                        {
                            sizeRead = zipIn.Read(buffer, 0, buffer.Length);
                            fileStreamOut.Write(buffer, 0, sizeRead);
                        } while (sizeRead > 0);
                    }
                    fileStreamOut.Flush();
                }
            }
        }

        public static bool Test(string srcFile)
        {
            bool result = false;
            using (ZipFile zf = new ZipFile(srcFile))
            {
                // Passing true makes TestArchive check each entry's data as well as the archive
                // structure, and it returns true only when the archive passes.
                result = zf.TestArchive(true);
            }
            return result;
        }
    }
}
