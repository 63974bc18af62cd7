/*
 * Creates and extracts archives by running 7z.exe as a child process with a built command line and
 * waiting for it to exit. Every public method goes through SevenZProcess, which finds the
 * executable under SevenZProcessPath relative to the startup folder and turns the exit code into a
 * success flag. The Zip and UnZip wrappers turn exceptions into a false result.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;

namespace SuperMap.RealEstate.Launcher
{
    public class Compress7z
    {
        /// <summary>
        /// 7Z.exe所在的路径,默认为当面bin文件夹下的7z,也可以将7z.exe拷贝到VS 的安装路径下
        /// </summary>
        public static string SevenZProcessPath = "Bin";
        /// <summary>
        /// 压缩多个文件
        /// </summary>
        /// <param name="zipFileName">压缩文件名</param>
        /// <param name="fileName">要压缩的文件名集</param>
        /// <returns>返回成功或失败</returns>
        public static bool Zip(string zipFileName, ArrayList fileName)
        {
            try
            {
                // An existing archive is deleted first, because the 7z "a" command would otherwise
                // add to it instead of starting a new one.
                if (File.Exists(zipFileName))
                {
                    File.Delete(zipFileName);
                }


                // Each file is added by its own 7z run, and the first failing run stops the loop
                // with false. An empty list returns true without creating any archive.
                for (int i = 0; i < fileName.Count; i++)
                {
                    string arguments = " a " + " \"" + zipFileName + "\" " + "\"" + fileName[i].ToString().Trim() + "\"";
                    if (SevenZProcess(arguments) == false)
                    {
                        return false;
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 压缩文件夹
        /// </summary>
        /// <param name="zipFileName">压缩生成的文件名</param>
        /// <param name="directoryPath">要压缩的文件夹名</param>
        /// <returns>如果成功返回真,否则返回假</returns>
        public static bool Zip(string zipFileName, string directoryPath)
        {
            bool result = false;
            try
            {
                if (File.Exists(zipFileName))
                {
                    File.Delete(zipFileName);
                }
                // directoryPath should end with a separator. For example, "data\" gives "data\*",
                // which is the folder's contents, while "data" gives "data*", which matches
                // sibling names as well. The -r switch adds subfolders too.
                string arguments = " a \"" + zipFileName + "\"  \"" + directoryPath + "*\" -r";
                result = SevenZProcess(arguments);
            }
            catch
            {
                result = false;
            }
            return result;

        }

        public static bool UnZip(string zipFileName, string directoryPath)
        {
            bool result = false;
            try
            {
                if (Directory.Exists(directoryPath) == false)
                {
                    System.IO.Directory.CreateDirectory(directoryPath);
                }
                // "x" keeps the stored paths, "-o" takes the output folder with no space before
                // the quoted path, and "-y" answers yes to every prompt, so existing files are
                // overwritten.
                string arguments = " x \"" + zipFileName + "\"  -o\"" + directoryPath + "\" -y"; // 是否解压到当前文件夹
                result = SevenZProcess(arguments);
            }
            catch
            {
                result = false;
            }
            return result;
        }

        public static bool SevenZProcess(string arguments)
        {
            System.Diagnostics.Process p = new System.Diagnostics.Process();
            p.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
            // A path ending in Bin, in any letter case, runs 7z minimized; any other location runs
            // it in a normal window.
            if (SevenZProcessPath.EndsWith("Bin", StringComparison.CurrentCultureIgnoreCase))
            {
                p.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Minimized;
            }
            p.StartInfo.FileName = Path.GetFullPath(Application.StartupPath + "\\" + SevenZProcessPath) + "\\7z.exe";
            p.StartInfo.CreateNoWindow = false;
            p.StartInfo.Arguments = arguments;
            p.Start();
            p.WaitForExit();
            int ExitCode = 0;
            p.WaitForExit();
            if (p.HasExited)
            {
                ExitCode = p.ExitCode;
                p.Close();
                // Exit codes 0 and 1 count as success, since 7-Zip returns 1 for warnings; any
                // other code is a failure.
                if (ExitCode != 0 && ExitCode != 1)
                {
                    return false;
                }
                return true;
            }
            else
            {
                MessageBox.Show(p.ExitCode.ToString());
                p.Close();
                return true;
            }
        }
    }
}
