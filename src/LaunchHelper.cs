/*
 * Holds the file names, URL templates and protocol name shared across the launcher, plus two
 * helpers: one starts an external process and one hashes a file with MD5.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace SuperMap.RealEstate.Launcher
{
    public abstract class LaunchHelper
    {
        /// <summary>
        /// Application Data\SuperMap\RealEstate\
        /// </summary>
        public const String Folder_DefaultPath = @"SuperMap\RealEstate\";
        public const String Launcher_FileName = "Launcher.exe";
        public const String Launcher_IniFileName = "Launcher.ini";
        public const String Launcher_UpdateFileName = "Launcher_Update.exe";
        public const String Launcher_RegisterName = "Launcher.Register.exe";
        /// <summary>
        /// The placeholders are host, request type and name. Formatting with "host", "AppRuns" and
        /// "X" gives "host/SoftWare/Launcher.aspx?Type=AppRuns&amp;Name=X".
        /// </summary>
        public const String Launcher_RequestUrl = "{0}/SoftWare/Launcher.aspx?Type={1}&Name={2}";
        public const String Launcher_DownLoadUrl = "{0}/SoftWare/{1}";

        public const String Installer_RequestUrl = "{0}/SoftWare/Launcher.aspx?Type={1}";
        public const String Installer_IniFileName = "InstallConfig.ini";
        public const String Installer_FileName = "Launcher.Install.exe";

        public const String Loading_FileName = "Launcher.Loading.exe";

        public const String Register_Arguments = "HideForm";

        public const String Launcher_ProtocolName = "smre";

        public static void Start(String FileName, params String[] Arguments)
        {
            System.Diagnostics.ProcessStartInfo spinfo = new System.Diagnostics.ProcessStartInfo();

            spinfo.FileName = FileName;
            // The working directory is the executable's own folder. A bare name such as
            // Launcher.exe gives an empty directory, which leaves the child in the current
            // directory.
            spinfo.WorkingDirectory = System.IO.Path.GetDirectoryName(spinfo.FileName);

            // Arguments are joined with single spaces and are not quoted here, so callers must
            // quote any value that contains spaces.
            spinfo.Arguments = string.Join(" ", Arguments);
            System.Diagnostics.Process process = new System.Diagnostics.Process();
            process.StartInfo = spinfo; process.Start();
        }

        public static String GetMD5HashFromFile(string fileName)
        {
            try
            {
                System.IO.FileStream file = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                byte[] retVal = md5.ComputeHash(file);
                file.Close();

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < retVal.Length; i++)
                {
                    // Each of the 16 hash bytes becomes two lowercase hex digits, which gives a
                    // 32-character string.
                    sb.Append(retVal[i].ToString("x2"));
                }
                return sb.ToString();
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing or locked file, is rethrown as a new exception
                // with the original message appended.
                throw new Exception("GetMD5HashFromFile() fail,error:" + ex.Message);
            }
        }
    }
}
