/*
 * Drives a self-updating launcher: it downloads a sectioned configuration text from the server,
 * checks local files against it, fetches outdated ones into a per-run temporary folder and then
 * starts the target program. AppRuns and Installer are the entry points. Each one downloads its
 * configuration and hands it to CheckAppRuns or CheckInstall, which pass one StreamReader through
 * the section checks. The checks must therefore run in the order Launcher, Core, then AppRuns or
 * Install, each continuing where the previous one stopped. _DownLoadList is shared by the Core and
 * AppRuns checks and is cleared before each fill.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Text;
using SuperMap.RealEstate.Launcher_WinForm;

namespace SuperMap.RealEstate.Launcher
{
    /// <summary>
    /// 执行器
    /// </summary>
    public class LauncherApplication : BackgroundDownload
    {
        /// <summary>
        /// 启动器信息
        /// </summary>
        private LauncherInfo _LauncherInfo;

        /// <summary>
        /// 下载列表
        /// </summary>
        Dictionary<string, string> _DownLoadList = new Dictionary<string, string>();
        /// <summary>
        /// 约定temp下线程子文件夹
        /// </summary>;
        private string _TempGuidDirectory;

        /// <summary>
        /// 约定temp
        /// </summary>
        private string _TempDirectory;

        /// <summary>
        /// 执行器
        /// </summary>
        /// <param name="launcherInfo">执行器信息</param>
        public LauncherApplication(LauncherInfo launcherInfo)
        {
            // Temp\ under the program folder is shared by all runs; the GUID subfolder keeps this
            // instance's downloads apart and is removed in Dispose.
            _TempDirectory = AppDomain.CurrentDomain.BaseDirectory + "Temp\\";
            _TempGuidDirectory = _TempDirectory + Guid.NewGuid().ToString() + "\\";
            _LauncherInfo = launcherInfo;
            LoadingHelper.Init(_TempDirectory);
        }
        /// <summary>
        /// 校验Main版本状态
        /// </summary>
        /// <returns>失败返回真实消息</returns>
        private bool CheckMainVersionEx(StreamReader _StreamReader)
        {
            // The first line decides the outcome: "[Error]" means the server sent an error text
            // instead of a configuration, and every following line is collected into the message
            // shown.
            string _line = _StreamReader.ReadLine();
            if (_line=="[Error]")
            {
                StringBuilder _Error = new StringBuilder();
                while (!_StreamReader.EndOfStream)
                {
                    _Error.AppendLine(_StreamReader.ReadLine());
                }
                ShowError(_Error.ToString());
                return false;
            }
            if (_line!="[Launcher]")
            {
                ShowError("服务器的Launcher.ini文件首行必须为\"[Launcher]\"！"); return false;
            }

            _line = _StreamReader.ReadLine();
            // Expects "Version:<number>"; a value holding a further colon splits into more than
            // two parts and is rejected.
            string[] _groups = _line.Split(':');
            if (_groups.Length != 2 || _groups[0]!="Version")
            {
                ShowError("服务器的Launcher.ini文件[Launcher]节点异常！");return false;
            }

            //更新启动器文件
            string _LauncherVersion = GetFileVersion(Application.ExecutablePath);
            // Any difference between the server version text and this executable's file version
            // text triggers a self-update, whether the server version is higher or lower.
            if (_groups[1] != _LauncherVersion)
            {
                ProgressBarText = "更新 版本 v" + _groups[1] + "...";
                string _FilePath = string.Format("{0}/SoftWare/{1}", _LauncherInfo.HostUrl, "Launcher.exe");
                string _NewPath = _TempGuidDirectory + "Launcher_Update.exe";
                // The download followed by the wait acts as one blocking call, so the file is
                // complete before it is moved.
                this.DownloadFileAsync(_FilePath, _NewPath);
                this.WaitingForDownloadFileAsyncCompleted();//释放当前文件流
                string _NewFileName = AppDomain.CurrentDomain.BaseDirectory + "Launcher_Update.exe";
                // An older Launcher_Update.exe in the program folder is removed first because
                // File.Move fails when the destination exists; the new executable then receives
                // the source arguments this run got.
                if (File.Exists(_NewFileName)) File.Delete(_NewFileName);
                File.Move(_NewPath, _NewFileName);
                LaunchHelper.Start(_NewFileName, new string[] { _LauncherInfo.SourceArguments });

                return false;//不需要继续向配置要求下载库文件了
            }

            //时间校正检查

            _line = _StreamReader.ReadLine();
            _groups = _line.Split(':');
            if (_groups.Length != 2 || _groups[0] != "DateTime")
            {
                ShowError("服务器的Launcher.ini文件[Launcher]节点未配置DateTime！"); return false;
            }

            // The DateTime value goes to LocalTimeHelper with a threshold of 5; a false result
            // ends the whole check like any other failure here.
            return LocalTimeHelper.SetLocalTime(_groups[1], 5);
        }

        /// <summary>
        /// 校验Core
        /// </summary>
        /// <returns>失败返回真实消息</returns>
        private bool CheckCoreFileEx(StreamReader _StreamReader)
        {
            string _BaseDirectory = AppDomain.CurrentDomain.BaseDirectory;

            // Lines are skipped until one equals "[Core]", ignoring case; if the stream ends
            // first, _line holds the last line read and the test after the loop reports the
            // missing section.
            string _line = _StreamReader.ReadLine();
            while (!_StreamReader.EndOfStream)
            {
                if (_line.Equals("[Core]", StringComparison.CurrentCultureIgnoreCase))
                    break;
                else
                    _line = _StreamReader.ReadLine();
            }
            if (!_line.Equals("[Core]", StringComparison.CurrentCultureIgnoreCase))
            {
                ShowError("无法获取节点[Core]，请检查配置！"); return false;
            }
            _line = _StreamReader.ReadLine();
            _DownLoadList.Clear();
            // Each entry spans three lines, "<key>:path", "<key>:version" and "<key>:server path",
            // and the section ends at an empty line or at end of stream.
            while (!string.IsNullOrEmpty(_line))
            {
                string[] _files = _line.Split(':');
                // The local copy is looked up under Bin instead of Core, e.g. "Core\A.dll" is
                // checked as <program folder>\Bin\A.dll, while the dictionary key keeps the Core
                // path so the download lands in the temp Core folder.
                string _file = _BaseDirectory + _files[1].Replace(@"Core\", @"Bin\");
                _line = _StreamReader.ReadLine();
                // A missing file or any version text differing from the second line queues the
                // third line's server path; otherwise the third line is read and dropped so the
                // reader stays on entry boundaries.
                if (!File.Exists(_file) || GetFileVersion(_file) != _line.Split(':')[1])
                {
                    //判断小版本是否存在
                    _line = _StreamReader.ReadLine();
                    // A repeated path keeps the server path of its first entry.
                    if (!_DownLoadList.ContainsKey(_files[1]))
                        _DownLoadList.Add(_files[1], _line.Split(':')[1]);
                }
                else
                {
                    _line = _StreamReader.ReadLine();
                }
                if (!_StreamReader.EndOfStream)
                {
                    //如果没读完，则读下一行
                    _line = _StreamReader.ReadLine();
                }
                else
                {
                    //结空退出
                    _line = string.Empty;
                }
            }
            // On success, files downloaded into Temp\<guid>\Core are moved into <program
            // folder>\Bin\, matching the Core-to-Bin mapping used in the version check above.
            bool _flag = DownLoadFileFromServer(_DownLoadList);
            if (_flag)
            {
                //移动TEMP/Core目录至当前目录
                string _TempCoreDirectory = _TempGuidDirectory + "Core";
                if (Directory.Exists(_TempCoreDirectory))
                {
                    string _CoreDirectory = AppDomain.CurrentDomain.BaseDirectory + "Bin\\";
                    if (!Directory.Exists(_CoreDirectory)) Directory.CreateDirectory(_CoreDirectory);
                    string[] _files = Directory.GetFiles(_TempCoreDirectory);
                    int _ProcessId = 0;
                    foreach (string _file in _files)
                    {
                        ProgressBarText = "更新 " + Path.GetFileName(_file) + " ...";
                        // Before Launcher.Loading.exe is replaced, LoadingHelper.SaveMessage
                        // returns a process id; a positive id makes LoadMessage run after the
                        // copy, and the id stays set for the files that follow.
                        if (_file.EndsWith("Launcher.Loading.exe"))
                        {
                            _ProcessId = LoadingHelper.SaveMessage();
                        }
                        // The target is deleted, the temp file copied over it and then deleted, so
                        // each file is moved rather than duplicated.
                        if (File.Exists(_CoreDirectory + Path.GetFileName(_file))) File.Delete(_CoreDirectory + Path.GetFileName(_file));
                        File.Copy(_file, _CoreDirectory + Path.GetFileName(_file), true);
                        File.Delete(_file);
                        if (_ProcessId > 0)
                        {
                            LoadingHelper.LoadMessage(_ProcessId);
                        }
                    }
                    Directory.Delete(_TempGuidDirectory + "Core", true);

                }
            }
            return _flag;
        }

        /// <summary>
        /// 从服务器下载文件
        /// </summary>
        /// <param name="FileDictionary">服务器相对地址，本地相对地址</param>
        /// <returns></returns>
        private bool DownLoadFileFromServer(Dictionary<string, string> FileDictionary)
        {
            // Bar 2 counts finished files against the dictionary size, and bar 1 shows the current
            // file as 0 or 100; e.g. three entries give a maximum of 3 reached in three steps of
            // one.
            Progress2Value = 0;
            //初始化文件下载
            Progress1Value = 100;
            SetProgress2Maximum(FileDictionary.Count);

            // An empty list needs no download and counts as success.
            if (FileDictionary.Count == 0)
            {
                return true;
            }

            foreach (KeyValuePair<string, string> _file in FileDictionary)
            {
                Progress1Value = 0;
                string _ServerDataPath = string.Format("{0}/SoftWare/{1}", _LauncherInfo.HostUrl, _file.Value);
                // The key is the relative local path, so the file lands at the GUID folder plus
                // that path, e.g. Temp\<guid>\Core\A.dll, where the move and unzip steps look for
                // it; the value is the path below /SoftWare/ on the host.
                string _TempDataPath = _TempGuidDirectory + _file.Key;
                ProgressBarText = "下载 " + Path.GetFileName(_TempDataPath) + " ...";
                DownloadFileAsync(_ServerDataPath, _TempDataPath);
                WaitingForDownloadFileAsyncCompleted();//释放当前文件流
                Progress1Value = 100;
                Progress2Value += 1;
            }
            // Both returns yield true, so a failed download can stop the process only by an
            // exception, which CheckAppRuns and CheckInstall catch.
            return true;
        }
        /// <summary>
        /// 检查项目是否更新
        /// </summary>
        public bool CheckAppRuns(string FileName)
        {
            // One reader passes through the three checks in order; a false from any check skips
            // the rest, and any exception is shown and turned into false.
            using (StreamReader _StreamReader = File.OpenText(FileName))
            {
                try
                {
                    if (!CheckMainVersionEx(_StreamReader)) return false;
                    if (!CheckCoreFileEx(_StreamReader)) return false;
                    if (!CheckAppRunsEx(_StreamReader)) return false;
                }
                catch (Exception ex)
                {
                    ShowError(ex.Message);
                    return false;
                }
                finally
                {
                    _StreamReader.Close();
                    // The downloaded configuration is deleted whether the checks succeed, fail or
                    // throw.
                    File.Delete(FileName);
                }
            }
            return true;
        }
        /// <summary>
        /// 校验AppRuns
        /// </summary>
        /// <returns>失败返回真实消息</returns>
        private bool CheckAppRunsEx(StreamReader _StreamReader)
        {
            string _BaseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // Clearing drops the Core entries already downloaded, so they are not fetched again.
            _DownLoadList.Clear();
            string _line = _StreamReader.ReadLine();
            while (!_StreamReader.EndOfStream)
            {
                if (_line.Equals("[AppRuns]", StringComparison.CurrentCultureIgnoreCase))
                    break;
                else
                    _line = _StreamReader.ReadLine();
            }
            if (!_line.Equals("[AppRuns]", StringComparison.CurrentCultureIgnoreCase))
            {
                ShowError("无法获取节点[AppRuns]，请检查配置！"); return false;
            }
            // The line after the header must carry the launcher's AppName after its colon; a line
            // without a colon throws IndexOutOfRangeException, which the caller catches.
            _line = _StreamReader.ReadLine();
            string[] _groups = _line.Split(':');
            if (_LauncherInfo.AppName != _groups[1])
            {
                ShowError("错误的Name关键字,请检查环境配置！"); return false;
            }
            //检查文件的更新状态
            _line = _StreamReader.ReadLine();
            // The line read just before is skipped; this one's value names the folder the
            // application is unpacked to, under <program folder>\<Type>\.
            _line = _StreamReader.ReadLine();
            _BaseDirectory += _LauncherInfo.Type + "\\";
            _LauncherInfo.PathName = _BaseDirectory + _line.Split(':')[1];

            //[Project] 相对路径
            _line = _StreamReader.ReadLine();
            _groups = _line.Split(':');
            // The project file path is relative to the same Type folder, and its version decides
            // whether the application archive is fetched.
            string _FileName = _BaseDirectory + _groups[1];
            _LauncherInfo.FileName = _FileName;//赋值目标库文件,用于版本对比
            _line = _StreamReader.ReadLine();//Version

            // When the project file is missing, only the application archive is queued and the
            // data-file lines below are not read.
            if (!File.Exists(_FileName))
            {
                //下载项目文件
                _line = _StreamReader.ReadLine();
                _groups = _line.Split(':');
                // The key places the archive at Temp\<guid>\<Type>\<AppName>.7z, the path checked
                // after the download.
                _line = _LauncherInfo.Type + "\\" + _LauncherInfo.AppName + ".7z";
                if (!_DownLoadList.ContainsKey(_line))
                    _DownLoadList.Add(_line, _groups[1]);
            }
            else
            {
                // On a version mismatch the next line is taken as the archive's server path; on a
                // match it is read and dropped.
                if (GetFileVersion(_FileName) != _line.Split(':')[1])
                {
                    //下载项目文件
                    _line = _StreamReader.ReadLine();
                    _groups = _line.Split(':');
                    _line = _LauncherInfo.Type + "\\" + _LauncherInfo.AppName + ".7z";
                    if (!_DownLoadList.ContainsKey(_line))
                        _DownLoadList.Add(_line, _groups[1]);
                }
                else
                {
                    _line = _StreamReader.ReadLine();
                }

                //数据文件
                _line = _StreamReader.ReadLine();
                // _Flag numbers the archives of outdated data files from 1, e.g. the second
                // mismatch is queued as <Type>\ServerFile_2.7z.
                int _Flag = 1;
                while (!_StreamReader.EndOfStream)
                {
                    // Each data-file line reads "relative path:MD5:server path"; empty lines are
                    // skipped.
                    _line = _StreamReader.ReadLine();
                    if (string.IsNullOrEmpty(_line))
                    {//空行跳过
                        continue;
                    }
                    _groups = _line.Split(':');
                    _FileName = _BaseDirectory + _groups[0];
                    _line = string.Format("{0}{1}{2}{3}", _LauncherInfo.Type, @"\ServerFile_", _Flag, ".7z");
                    // A file is kept only if it exists and its MD5 from LaunchHelper equals the
                    // second field.
                    if ((File.Exists(_FileName)) && (_groups[1] == LaunchHelper.GetMD5HashFromFile(_FileName)))
                    {
                        continue;//继续读取文件
                    }
                    else
                    {
                        if (!_DownLoadList.ContainsKey(_line))
                        {
                            // HashDictionary links the relative path to its archive key for the
                            // unpack step below.
                            _LauncherInfo.HashDictionary.Add(_groups[0], _line);
                            _DownLoadList.Add(_line, _groups[2]);
                            _Flag++;
                        }
                    }
                }
            }

            //从服务器下载文件
            bool _flag = DownLoadFileFromServer(_DownLoadList);
            if (_flag)
            {
                //解压文件
                string _FilePath = _TempGuidDirectory + _LauncherInfo.Type + @"\" + _LauncherInfo.AppName + ".7z";
                // The archive exists only if it was queued; the old application folder is then
                // removed completely before unzipping into it.
                if (File.Exists(_FilePath))
                {
                    //更新项目文件
                    ProgressBarText = "更新 " + _LauncherInfo.AppName;
                    if (Directory.Exists(_LauncherInfo.PathName))
                    {
                        Directory.Delete(_LauncherInfo.PathName, true);
                    }
                    Compress7z.UnZip(_FilePath, _LauncherInfo.PathName);
                    File.Delete(_FilePath);
                }
                foreach (var item in _LauncherInfo.HashDictionary)
                {
                    _FilePath = _TempGuidDirectory + item.Value;
                    ProgressBarText = "更新 " + Path.GetFileName(item.Key);
                    // Each archive is unpacked into Temp\<guid>\<Type>\, and the file there named
                    // like the last part of the relative path is then copied over <program
                    // folder>\<Type>\<relative path>.
                    Compress7z.UnZip(_FilePath, Path.GetDirectoryName(_FilePath));
                    File.Delete(_FilePath);
                    _FilePath = AppDomain.CurrentDomain.BaseDirectory + _LauncherInfo.Type + "\\" + item.Key;
                    string _NewPath = _TempGuidDirectory + _LauncherInfo.Type + "\\" + Path.GetFileName(_FilePath);
                    //这里将文件复制到应用程序的文件夹内
                    File.Copy(_NewPath, _FilePath, true);
                    File.Delete(_NewPath);
                }
            }
            return _flag;
        }

        /// <summary>
        /// 安装
        /// </summary>
        /// <returns></returns>
        public bool CheckInstall(string FileName)
        {
            // Same flow as CheckAppRuns, with the Install section read after Core.
            using (StreamReader _StreamReader = File.OpenText(FileName))
            {
                try
                {
                    if (!CheckMainVersionEx(_StreamReader)) return false;
                    if (!CheckCoreFileEx(_StreamReader)) return false;
                    ProgressBarText = "加载 组件清单...";
                    if (!CheckInstallEx(_StreamReader)) return false;
                }
                catch (Exception ex)
                {
                    ShowError(ex.Message);
                    return false;
                }
                finally
                {
                    _StreamReader.Close();
                    File.Delete(FileName);
                }
            }
            return true;
        }
        /// <summary>
        /// 校验Install
        /// </summary>
        /// <returns>失败返回真实消息</returns>
        private bool CheckInstallEx(StreamReader _StreamReader)
        {
            string _BaseDirectory = AppDomain.CurrentDomain.BaseDirectory;

            bool b = false;
            StringBuilder _builder = new StringBuilder();
            // Every remaining line is scanned, and only "[Install]" starts a block, so lines of
            // blocks that were not selected are read here and ignored.
            while (!_StreamReader.EndOfStream)
            {
                string _line = _StreamReader.ReadLine();
                if (_line.Equals("[Install]", StringComparison.CurrentCultureIgnoreCase))
                {
                    b = false;//判断是否读取配置
                    StringBuilder _InstallBuilder = new StringBuilder();
                    // The two lines after the header give group name and application name after
                    // their colon and are always kept at the head of the block text.
                    _line = _StreamReader.ReadLine();//[GroupName]:
                    _InstallBuilder.AppendLine(_line);
                    string _GroupName = _line.Split(':')[1];
                    _line = _StreamReader.ReadLine();//[AppName]
                    _InstallBuilder.AppendLine(_line);
                    string _AppName = _line.Split(':')[1];
                    // A block is selected when the launcher has neither a group name nor an
                    // application name, or when either name matches, ignoring case.
                    if (string.IsNullOrEmpty(_LauncherInfo.GroupName) && string.IsNullOrEmpty(_LauncherInfo.AppName))
                    {
                        b = true;//GroupName与AppName为空时，读取Install下的所有配置
                    }
                    if (!b)
                    {
                        if (_GroupName.Equals(_LauncherInfo.GroupName, StringComparison.CurrentCultureIgnoreCase))
                        {
                            b = true;//GroupName与AppName不为空时，当name与配置一致，则读取Install下的匹配配置
                        }
                        if (_AppName.Equals(_LauncherInfo.AppName, StringComparison.CurrentCultureIgnoreCase))
                        {
                            b = true;
                        }
                    }
                    if (b)
                    {
                        while (!_StreamReader.EndOfStream)
                        {
                            _line = _StreamReader.ReadLine();
                            if (string.IsNullOrEmpty(_line)) break;
                            // A selected block runs until an empty line; Deploy entries are
                            // rewritten to full addresses, e.g. "Deploy:a.7z" becomes
                            // "Deploy:<HostUrl>/SoftWare/a.7z".
                            if (_line.StartsWith("Deploy:"))
                            {
                                _InstallBuilder.AppendLine("Deploy:" + _LauncherInfo.HostUrl + "/SoftWare/" + _line.Split(':')[1]);
                            }
                            else
                            {
                                _InstallBuilder.AppendLine(_line);
                            }
                        }
                        _builder.AppendLine(_InstallBuilder.ToString());
                    }
                }
            }

            // The selected blocks are written to CurrInstall.ini in the per-run folder; with no
            // selected block the file is empty.
            string _Temp = _TempGuidDirectory + "CurrInstall.ini";
            using (StreamWriter _Writer = File.CreateText(_Temp))
            {
                _Writer.Write(_builder.ToString());
                _Writer.Close();
            }

            // These values are set on _LauncherInfo before Installer calls ProcessStart: the path
            // of the written file and the install executable in Bin.
            _LauncherInfo.Arguments = _Temp;//设置Arguments
            _LauncherInfo.FileName = _BaseDirectory + @"Bin\Launcher.Install.exe";
            // This check has no false return; only an exception stops it.
            return true;
        }

        /// <summary>
        /// 输出错误信息
        /// </summary>
        /// <param name="message"></param>
        private void ShowError(string message)
        {
            // The loading display is ended before the message box appears.
            LoadingHelper.ForceExit();
            MessageBox.Show(message, "星河科技", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        /// <summary>
        /// 判断文件是否存在，并返回当前版本号
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private string GetFileVersion(string filePath)
        {
            if (!File.Exists(filePath)) return "不存在";
            var info = System.Diagnostics.FileVersionInfo.GetVersionInfo(filePath);
            if (string.IsNullOrEmpty(info.FileVersion)) return "无版本";
            return info.FileVersion.Split(' ')[0];
        }
        public void AppRuns()
        {
            // The query names the Type and AppName, and the response is saved as Launcher.ini in
            // the per-run folder.
            string _FilePath = string.Format("{0}/SoftWare/Launcher.aspx?Type={1}&Name={2}", _LauncherInfo.HostUrl, _LauncherInfo.Type, _LauncherInfo.AppName);
            string _TempDataPath = _TempGuidDirectory + "Launcher.ini";
            ProgressBarText = "检查 版本...";
            DownloadFileAsync(_FilePath, _TempDataPath);
            WaitingForDownloadFileAsyncCompleted();//释放当前文件流
            // The program is started and the loading display closed only when every check
            // succeeded.
            if (CheckAppRuns(_TempDataPath))
            {
                ProgressBarText = "启动 " + _LauncherInfo.AppName + "...";
                _LauncherInfo.ProcessStart();
                LoadingHelper.Close(5);
            }
        }
        public void Installer()
        {
            // Unlike AppRuns, the request carries only the Type.
            string _FilePath = string.Format("{0}/SoftWare/Launcher.aspx?Type={1}", _LauncherInfo.HostUrl, _LauncherInfo.Type);
            string _TempDataPath = _TempGuidDirectory + "InstallConfig.ini";
            ProgressBarText = "检查 版本...";
            DownloadFileAsync(_FilePath, _TempDataPath);
            WaitingForDownloadFileAsyncCompleted();//释放当前文件流
            this.Progress1Value = 100;
            if (CheckInstall(_TempDataPath))
            {
                _LauncherInfo.ProcessStart();
                // The process waits five seconds after starting the install program before
                // returning.
                System.Threading.Thread.Sleep(5000);
            }
        }

        /// <summary>
        /// Release启动时执行
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only an explicit dispose removes this run's folder; the shared Temp folder stays.
            if (disposing)
            {
                if (Directory.Exists(_TempGuidDirectory))
                    Directory.Delete(_TempGuidDirectory, true);
            }
            base.Dispose(disposing);
        }
    }
}
