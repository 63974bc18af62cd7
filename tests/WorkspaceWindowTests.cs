/*
 * Starts the launcher without a link and confirms its configuration window by pressing Return. It
 * then checks that the programs embedded in the launcher are written to Bin, that the register
 * program is started hidden and that a leftover Launcher_Update.exe is removed.
 */
using System.IO;
using Xunit;

namespace Tests
{
    public class WorkspaceWindowTests
    {
        [Fact]
        public void OkInstallsTheProgramsIntoBinAndStartsTheRegisterProgram()
        {
            using (var workspace = new Workspace())
            {
                // The workspace gets a Default folder and a leftover update file before the start;
                // only the removal of the update file is asserted.
                Directory.CreateDirectory(workspace["Default"]);
                File.WriteAllText(workspace["Launcher_Update.exe"], "left over");
                string output;
                using (Run launcher = workspace.Start("Launcher.exe"))
                {
                    string window = Screen.WaitForWindow("安装配置客户端扩展-星河科技 v4.0.14.67");
                    Assert.NotNull(window);
                    // Focusing the window and pressing Return confirms the dialog with its OK
                    // button.
                    new Run("/", "xdotool", "windowfocus", window, "key", "Return").Finish();
                    output = launcher.Finish();
                }

                // Launcher.Register.exe and Launcher.Loading.exe in Bin must match, byte for byte,
                // the resources embedded in the launcher's assembly.
                var resources = typeof(SuperMap.RealEstate.Launcher.LauncherInfo).Assembly;
                foreach (string name in new[] { "Launcher.Register.exe", "Launcher.Loading.exe" })
                {
                    var embedded = new MemoryStream();
                    resources.GetManifestResourceStream("SuperMap.RealEstate.Launcher.Resources." + name).CopyTo(embedded);
                    Assert.Equal(embedded.ToArray(), File.ReadAllBytes(workspace["Bin/" + name]));
                }
                // The register program is started with HideForm as its argument.
                Assert.Contains("Launcher.Register.exe arg HideForm", output);
                Assert.False(File.Exists(workspace["Launcher_Update.exe"]));
            }
        }
    }
}
