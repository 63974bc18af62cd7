using System;
using System.Windows.Forms;
using SuperMap.RealEstate.Launcher_WinForm;

namespace SuperMap.RealEstate.Launcher
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            try
            {
                if (args.Length == 0)
                {
                    if (Application.ExecutablePath.EndsWith("Launcher_Update.exe"))
                    {
                        Run_Update();
                    }
                    else
                    {
                        Run_Register();
                    }
                }
                else if (args.Length == 1)
                {
                    if (Application.ExecutablePath.EndsWith("Launcher_Update.exe"))
                    {
                        Run_Update(new LauncherInfo(args[0]));
                    }
                    else
                    {
                        Run_Open(new LauncherInfo(args[0]));
                    }
                }
                else
                {
                    Run_Error();
                }
            }
            catch (Exception ex)
            {
                Run_Error(ex);
            }
        }
        static void Run_Error(Exception ex = null)
        {
            String message = "错误的参数！";
            if (ex != null)
            {
                message = ex.Message;
            }
            LoadingHelper.ForceExit();
            MessageBox.Show(message, "启明科技", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        static void Run_Register()
        {
            Application.Run(new frmRegister());
            // This cleanup runs after Application.Run returns, which is once the registration form
            // has closed.
            DeleteUpdateFile();
        }
        static void Run_Update(LauncherInfo launcherInfo = null)
        {
            // Copies the running executable over Launcher.exe in the same folder, and the copy is
            // retried while it keeps failing, for example while Launcher.exe is still running.
            String launcherFileName = AppDomain.CurrentDomain.BaseDirectory + "Launcher.exe";
            // With a count of 10, silent retries run for counts 10 down to 0. That makes 11
            // one-second waits, or 12 attempts, before the user is asked to retry or cancel. Each
            // Retry makes one more attempt and returns to the prompt if it fails.
            int RetryCount = 10;
            while (true)
            {
                try
                {
                    System.IO.File.Copy(Application.ExecutablePath, launcherFileName, true);
                }
                catch
                {
                    if (RetryCount >= 0)
                    {
                        System.Threading.Thread.Sleep(1000);
                        RetryCount--;
                        continue;
                    }
                    if (MessageBox.Show("无法替换文件，请确认程序已关闭！", "启明科技", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.Retry)
                    {
                        continue;
                    }
                    else
                    {
                        return;
                    }
                }
                break;
            }
            // Only an update started with an smre string relaunches Launcher.exe; Cancel returns
            // before reaching this point.
            if (launcherInfo != null)
            {
                launcherInfo.ProcessRestart();
            }
        }
        static void Run_Open(LauncherInfo launcherInfo)
        {
            // An empty launch string that LauncherInfo stored as Error is thrown here, so it ends
            // in Run_Error's dialog.
            if (launcherInfo.Error != null) throw launcherInfo.Error;
            DeleteUpdateFile();

            //释放基础文件
            WriteResouceFile();

            // Type is compared ignoring case. AppRuns and Install each get a LauncherApplication
            // that is closed after its call returns, and any other type is reported as
            // unsupported.
            if (launcherInfo.Type.Equals("AppRuns", StringComparison.CurrentCultureIgnoreCase))
            {
                LauncherApplication app = new LauncherApplication(launcherInfo);
                app.AppRuns();
                app.Close();
            }
            else if (launcherInfo.Type.Equals("Install", StringComparison.CurrentCultureIgnoreCase))
            {
                LauncherApplication app = new LauncherApplication(launcherInfo);
                app.Installer();
                app.Close();
            }
            else
            {
                MessageBox.Show(launcherInfo.Type + "暂不支持！");
            }
        }

        static void WriteResouceFile()
        {
            String[] Collection = { "Launcher.Register.exe", "Launcher.Loading.exe" };
            foreach (String FileName in Collection)
            {
                // Each helper executable missing from the Bin folder is written there by
                // frmRegister.WriteResouceFile, and copies already present are left alone.
                if (!System.IO.File.Exists(AppDomain.CurrentDomain.BaseDirectory + "Bin\\" + FileName))
                {
                    frmRegister.WriteResouceFile(AppDomain.CurrentDomain.BaseDirectory + "Bin\\", FileName);
                }
            }
        }
        static void DeleteUpdateFile()
        {
            try
            {
                if (System.IO.File.Exists(AppDomain.CurrentDomain.BaseDirectory + "Launcher_Update.exe"))
                {
                    // Failures are swallowed, so a locked update copy does not block startup and
                    // is deleted on a later run.
                    System.IO.File.Delete(AppDomain.CurrentDomain.BaseDirectory + "Launcher_Update.exe");
                }
            }
            catch { }
        }
    }
}
