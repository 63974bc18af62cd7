/*
 * Covers both halves of self-update. A launcher whose version differs from the server's
 * Launcher.exe fetches that file as Launcher_Update.exe and hands it the link. A launcher run as
 * Launcher_Update.exe copies itself over Launcher.exe and the restart runs the link.
 */
using System.IO;
using Xunit;

namespace Tests
{
    public class SelfUpdateTests
    {
        [Fact]
        public void ALauncherOfAnotherVersionIsFetchedAndStartedAndKeepsItsFile()
        {
            using (var server = new UpdateServer())
            using (var workspace = new Workspace())
            {
                // The server's Launcher.exe becomes the echoing program, whose version differs
                // from the real launcher's.
                File.Copy(Paths.Stub, Path.Combine(server.Folder, "Launcher.exe"), true);
                string link = server.Link("AppRuns", "Demo", "", "u|p|m|pi|n");

                string output = workspace.Start("Launcher.exe", link).Finish();

                // The fetched program prints the link it was started with, which shows that it was
                // started in place of the application.
                Assert.Contains("Launcher_Update.exe arg " + link, output);
                // The fetched file stays in the workspace after it has run.
                Assert.Equal(File.ReadAllBytes(Paths.Stub), File.ReadAllBytes(workspace["Launcher_Update.exe"]));
                Assert.DoesNotContain("Demo.exe started", output);
            }
        }

        [Fact]
        public void TheUpdaterReplacesLauncherAndItsRestartRunsTheLink()
        {
            using (var server = new UpdateServer())
            using (var workspace = new Workspace())
            {
                // The real launcher plays the updater and another program occupies Launcher.exe,
                // so a byte match afterwards shows that Launcher.exe was replaced.
                File.Copy(Paths.Launcher, workspace["Launcher_Update.exe"]);
                File.Copy(Paths.Stub, workspace["Launcher.exe"], true);

                string output = workspace.Start("Launcher_Update.exe", server.Link("AppRuns", "Demo", "", "u|p|m|pi|n")).Finish();

                Assert.Equal(File.ReadAllBytes(Paths.Launcher), File.ReadAllBytes(workspace["Launcher.exe"]));
                Assert.Contains("Demo.exe started", output);
                // The restarted Launcher.exe removes the updater's file.
                Assert.False(File.Exists(workspace["Launcher_Update.exe"]));
            }
        }
    }
}
