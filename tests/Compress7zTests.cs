/*
 * Checks Compress7z's folder archives and file-list archives by a round trip through a 7z.exe in
 * the test host's Bin folder. That 7z.exe is a copy of Paths.Stub, which hands its arguments to 7z
 * with backslashes turned into slashes.
 */
using System.Collections;
using System.IO;
using System.Windows.Forms;
using SuperMap.RealEstate.Launcher;
using Xunit;

namespace Tests
{
    public class Compress7zTests
    {
        [Fact]
        public void AFolderAndAFileListZippedThenUnzippedGiveTheFilesBack()
        {
            // The copy answers to Bin/7z.exe under the startup folder, and overwriting lets the
            // test run again.
            Directory.CreateDirectory(Application.StartupPath + "/Bin");
            File.Copy(Paths.Stub, Application.StartupPath + "/Bin/7z.exe", true);
            string folder = Paths.NewFolder();
            try
            {
                Directory.CreateDirectory(folder + "/Source/Data");
                File.WriteAllText(folder + "/Source/a.txt", "a");
                File.WriteAllText(folder + "/Source/Data/b.txt", "b");

                // The trailing slash on Source puts the folder's contents, not the folder itself,
                // at the archive root, as the unpacked paths show.
                Assert.True(Compress7z.Zip(folder + "/Folder.7z", folder + "/Source/"));
                // The backslash target checks that Windows-style paths still reach 7z.
                Assert.True(Compress7z.UnZip(folder + "/Folder.7z", folder + @"\Folder"));
                Assert.Equal("a", File.ReadAllText(folder + "/Folder/a.txt"));
                Assert.Equal("b", File.ReadAllText(folder + "/Folder/Data/b.txt"));

                // Listed files are stored by file name only, so b.txt comes back at the root
                // without Data.
                Assert.True(Compress7z.Zip(folder + "/List.7z", new ArrayList { folder + "/Source/a.txt", folder + "/Source/Data/b.txt" }));
                Assert.True(Compress7z.UnZip(folder + "/List.7z", folder + @"\List"));
                Assert.Equal("a", File.ReadAllText(folder + "/List/a.txt"));
                Assert.Equal("b", File.ReadAllText(folder + "/List/b.txt"));

                // A missing archive gives false instead of an exception.
                Assert.False(Compress7z.UnZip(folder + "/Missing.7z", folder + @"\Missing"));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
