/*
 * Runs the real launcher end to end with AppRuns and Install links against a local update server
 * and checks what the programs it starts print. Each program the launcher can start is a copy of
 * Paths.Stub that echoes its name, its arguments and the lines of any file an argument names, so
 * the output shows which programs ran and with what. Each test gets its own server folder and
 * workspace, and the using blocks delete both afterwards.
 */
using System.IO;
using System.Linq;
using System.Net;
using SuperMap.RealEstate.Launcher;
using Xunit;

namespace Tests
{
    public class AppRunsTests
    {
        [Fact]
        public void TheFirstRunInstallsAndStartsTheApplicationAndTheNextFetchesOnlyAChangedDataFile()
        {
            using (var server = new UpdateServer())
            using (var workspace = new Workspace())
            {
                // The link carries the type in clear, then the encrypted host, application,
                // arguments and pipe-separated user fields, in that order.
                string link = server.Link("AppRuns", "Demo", "-demo 1", "张三|passport|module|proinst|nowact");
                // This is the first run on an empty workspace. Finish returns only after the
                // launcher and every program sharing its output have ended, so Demo.exe's lines
                // are already in the result.
                string output = workspace.Start("Launcher.exe", link).Finish();

                // The Core files that the server lists end up in Bin byte for byte as they were
                // served.
                Assert.Equal(File.ReadAllBytes(Paths.Stub), File.ReadAllBytes(workspace["Bin/7z.exe"]));
                Assert.Equal(File.ReadAllBytes(Paths.Stub), File.ReadAllBytes(workspace["Bin/Launcher.Install.exe"]));
                Assert.Equal("Demo data 1\n", File.ReadAllText(workspace["AppRuns/Demo/Data/Demo.txt"]));
                // The expected order is the host, the still-encrypted arguments, then PassportGuid
                // before UserName, which is not the order of the link's last part. The line ends
                // are single newlines because the echoing program writes with WriteLine under
                // mono.
                Assert.Contains("Demo.exe started\n"
                    + "Demo.exe arg " + server.Host + "\n"
                    + "Demo.exe arg Arguments:" + "-demo 1".ToEncrypt() + "\n"
                    + "Demo.exe arg PassportGuid:passport\n"
                    + "Demo.exe arg UserName:张三\n"
                    + "Demo.exe arg Module_ID:module\n"
                    + "Demo.exe arg ProInst_ID:proinst\n"
                    + "Demo.exe arg NowActInst_ID:nowact\n", output);

                // The new archive is built in a fresh temporary folder with 7z run there, so
                // Demo.txt sits at the archive's root. The old archive is deleted first because 7z
                // a adds to an archive that already exists.
                string data = Path.Combine(Paths.NewFolder(), "Demo.txt");
                File.WriteAllText(data, "Demo data 2\n");
                File.Delete(Path.Combine(server.Folder, "AppRuns/Demo.txt.7z"));
                new Run(Path.GetDirectoryName(data), "7z", "a", Path.Combine(server.Folder, "AppRuns/Demo.txt.7z"), "Demo.txt").Finish();
                string ini = Path.Combine(server.Folder, "AppRuns/Demo.ini");
                // Only the Demo.txt entry changes, to its path, the MD5 of the new content and the
                // archive. The hash then no longer matches the copy that the first run unpacked.
                File.WriteAllLines(ini, File.ReadAllLines(ini).Select(line => line.StartsWith(@"Demo\Data\Demo.txt:")
                    ? @"Demo\Data\Demo.txt:" + LaunchHelper.GetMD5HashFromFile(data) + ":AppRuns/Demo.txt.7z" : line));
                Directory.Delete(Path.GetDirectoryName(data), true);
                // This is a character offset into the request log, not a count. Substring from it
                // leaves just the lines served during the second run.
                int served = server.Requests.Length;

                output = workspace.Start("Launcher.exe", link).Finish();

                Assert.Equal("Demo data 2\n", File.ReadAllText(workspace["AppRuns/Demo/Data/Demo.txt"]));
                // The second run asks only for the ini and the changed archive. Core files,
                // unchanged data files and Launcher.exe are not fetched again.
                Assert.Equal(new[] { "200 /SoftWare/Launcher.aspx?Type=AppRuns&Name=Demo", "200 /SoftWare/AppRuns/Demo.txt.7z" },
                    server.Requests.Substring(served).Trim().Split('\n'));
                Assert.Contains("Demo.exe started", output);
            }
        }

        [Fact]
        public void TheInstallerGetsTheEntriesOfTheGroupOrApplicationWithFullDeployAddresses()
        {
            using (var server = new UpdateServer())
            using (var workspace = new Workspace())
            {
                // Install links fill in either the group or the application, and leave the other
                // empty; leaving both empty asks for every entry.
                string tools = Installer(workspace, server.Link("Install", "", "", "Tools"));
                string demo = Installer(workspace, server.Link("Install", "Demo", "", ""));
                string all = Installer(workspace, server.Link("Install", "", "", ""));

                // Each entry must reach the installer with its Deploy given as a full address
                // under the server's host.
                string viewerEntry = "GroupName:Tools\nAppName:Viewer\nTitle:查看器\nDeploy:" + server.Host + "/SoftWare/Install/Viewer.7z\n\n";
                string demoEntry = "GroupName:Office\nAppName:Demo\nTitle:演示程序\nDeploy:" + server.Host + "/SoftWare/Install/Demo.7z\n\n";
                Assert.Equal(viewerEntry, tools);
                Assert.Equal(demoEntry, demo);
                // With no filter both entries come through, Demo's first.
                Assert.Equal(demoEntry + viewerEntry, all);
            }
        }

        /// <summary>The lines of the file that Launcher.Install.exe was handed.</summary>
        static string Installer(Workspace workspace, string link)
        {
            string output = workspace.Start("Launcher.exe", link).Finish();
            Assert.Contains("Launcher.Install.exe started", output);
            // The offset 26 is the length of the "Launcher.Install.exe line " prefix that the
            // echoing program puts before each line of a file it was handed.
            return string.Concat(output.Split('\n').Where(l => l.StartsWith("Launcher.Install.exe line ")).Select(l => l.Substring(26) + "\n"));
        }

        [Fact]
        public void AnApplicationTheServerDoesNotKnowIsShownAsItsErrorAndNothingStarts()
        {
            using (var server = new UpdateServer())
            using (var workspace = new Workspace())
            {
                // For a name it has no entry for, Launcher.aspx answers with an [Error] section
                // instead of a [Launcher] one.
                Assert.StartsWith("[Error]\r\n", new WebClient().DownloadString(server.Host + "/SoftWare/Launcher.aspx?Type=AppRuns&Name=Nothing"));

                AssertRefused(workspace, server.Link("AppRuns", "Nothing", "", "u|p|m|pi|n"));
            }
        }

        [Fact]
        public void AServerClockTenMinutesOffIsRefusedAndNothingStarts()
        {
            // The DateTime the server writes is ten minutes ahead of the local clock.
            using (var server = new UpdateServer(10))
            using (var workspace = new Workspace())
            {
                string output = AssertRefused(workspace, server.Link("AppRuns", "Demo", "", "u|p|m|pi|n"));

                // Run preloads libSetLocalTime.so into every process it starts, and the output
                // must report a refused SetLocalTime.
                Assert.Contains("SetLocalTime refused", output);
            }
        }

        static string AssertRefused(Workspace workspace, string link)
        {
            using (Run launcher = workspace.Start("Launcher.exe", link))
            {
                // The trailing quote makes the match end with the title, because xwininfo prints
                // titles inside quotes.
                Assert.NotNull(Screen.WaitForWindow("星河科技\""));
                // The message box waits for a user, so the launcher is killed here rather than
                // left for Finish to wait its full minute. The using block's second Dispose finds
                // nothing to kill and ignores the error.
                launcher.Dispose();
                string output = launcher.Finish();
                // Every program the launcher could start prints its name followed by "started", so
                // the absence of that line means none ran.
                Assert.DoesNotContain(" started", output);
                return output;
            }
        }
    }
}
