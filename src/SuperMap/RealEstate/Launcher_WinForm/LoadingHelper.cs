/*
 * Drives a separate Launcher.Loading progress window by sending numbered window messages to its
 * main window handle. Init has to run first: it fixes a random wParam that goes with every
 * message, finds or starts the loading process, and prepares a Message folder under the temp path.
 * Numbers travel directly in lParam, while text is written to a numbered file whose number is what
 * gets sent. GethWnd looks the process up on each call and restarts it when it has gone, unless
 * the caller is closing it.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace SuperMap.RealEstate.Launcher_WinForm
{
    public class LoadingHelper
    {
        /// <summary>
        /// Message ids are fixed offsets from this base, grouped by purpose: 11 for text, the 20s
        /// for the first bar, the 30s for the second bar, the 90s for the window lifecycle and the
        /// 100s for saving and loading.
        /// </summary>
        private const int hWnd_User_Defined = 1024 + 256;

        private static IntPtr Default_wParam = IntPtr.Zero;
        private static IntPtr Default_lParam = IntPtr.Zero;

        private const int hWnd_ProcessText = hWnd_User_Defined + 11;
        private const int hWnd_Progress1Visible = hWnd_User_Defined + 20;
        private const int hWnd_Progress1Value = hWnd_User_Defined + 21;
        private const int hWnd_Progress2Visible = hWnd_User_Defined + 30;
        private const int hWnd_Progress2Value = hWnd_User_Defined + 31;
        private const int hWnd_Progress2Maximum = hWnd_User_Defined + 32;
        private const int hWnd_Form_Abort = hWnd_User_Defined + 90;
        private const int hWnd_Form_Closing = hWnd_User_Defined + 91;
        private const int hWnd_Form_ForceExit = hWnd_User_Defined + 92;
        private const int hWnd_MessageLoad = hWnd_User_Defined + 101;
        private const int hWnd_MessageSave = hWnd_User_Defined + 102;

        const String _ApplicationName = "Launcher.Loading";
        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        static extern int SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);
        private static String _MessagePath;
        private static int _ProcessID;

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="tempPath">临时文件存放路径</param>
        public static void Init(String tempPath)
        {
            //随机生成消息Wparam
            if (Default_wParam == IntPtr.Zero)
            {
                // The wParam is drawn once per process, from 1000 to 9998, and later Init calls
                // keep it.
                Default_wParam = (IntPtr)new Random().Next(1000, 9999);
            }

            _MessagePath = tempPath;
            // A trailing backslash is added, so "C:\Temp" and "C:\Temp\" both lead to
            // C:\Temp\Message\.
            if (!_MessagePath.EndsWith("\\"))
            {
                _MessagePath += "\\";
            }

            _ProcessID = Init_hWnd();

            _MessagePath += @"Message\";
            if (!Directory.Exists(_MessagePath))
            {
                Directory.CreateDirectory(_MessagePath);
            }
        }

        /// <summary>
        /// 强制退出进度条
        /// </summary>
        public static void ForceExit()
        {
            SendMessage(GethWnd(true), hWnd_Form_ForceExit, Default_wParam, Default_lParam);
        }

        /// <summary>
        /// 保存临时信息
        /// </summary>
        public static int SaveMessage()
        {
            // The number runs from 10000 to 19999. The window is told to save under it and then to
            // exit, and the caller keeps the returned number for LoadMessage.
            int _FileNumber = new Random().Next(10000, 20000);
            SendMessage(GethWnd(true), hWnd_MessageSave, Default_wParam, (IntPtr)_FileNumber);
            SendMessage(GethWnd(true), hWnd_Form_ForceExit, Default_wParam, Default_lParam);
            Thread.Sleep(1000);
            return _FileNumber;
        }

        /// <summary>
        /// 还原临时保存的信息
        /// </summary>
        /// <param name="_FileNumber"></param>
        public static void LoadMessage(int _FileNumber)
        {
            SendMessage(GethWnd(true), hWnd_MessageLoad, Default_wParam, (IntPtr)_FileNumber);
        }

        /// <summary>
        /// 关闭进度条
        /// </summary>
        public static void Close(int WaitingSecond = 5)
        {
            // The wait is sent in lParam, and ProgressBarHide passes 1. With isClosing set, a
            // window that has already gone is not restarted only to be closed.
            SendMessage(GethWnd(true), hWnd_Form_Closing, Default_wParam, (IntPtr)WaitingSecond);
        }

        /// <summary>
        /// 设置进度说明
        /// </summary>
        /// <param name="value"></param>
        public static void SetMessageValue(String value)
        {
            // Text goes through a file because lParam carries only a number. For example, number
            // 12345 writes Message\12345.txt and sends 12345, and a repeated number rewrites the
            // same file.
            int _FileNumber = new Random().Next(10000, 20000);
            var _text = _MessagePath + _FileNumber.ToString() + ".txt";
            using (StreamWriter sw = File.CreateText(_text))
            {
                sw.Write(value);
                sw.Close();
            }
            SendMessage(GethWnd(), hWnd_ProcessText, Default_wParam, (IntPtr)_FileNumber);
        }

        /// <summary>
        /// 设置第一进度值
        /// </summary>
        /// <param name="value"></param>
        public static void SetProgress1Value(int value)
        {
            SendMessage(GethWnd(), hWnd_Progress1Value, Default_wParam, (IntPtr)value);
        }
        /// <summary>
        /// 设置第二进度值
        /// </summary>
        /// <param name="value"></param>
        public static void SetProgress2Value(int value)
        {
            SendMessage(GethWnd(), hWnd_Progress2Value, Default_wParam, (IntPtr)value);
        }
        /// <summary>
        /// 设置第二进度最大值
        /// </summary>
        /// <param name="value"></param>
        public static void SetProgress2Maximum(int value)
        {
            SendMessage(GethWnd(), hWnd_Progress2Maximum, Default_wParam, (IntPtr)value);
        }

        /// <summary>
        /// 获取进度条窗体句柄
        /// </summary>
        /// <param name="isClosing">是否正在关闭程序</param>
        public static IntPtr GethWnd(bool isClosing = false)
        {
            try
            {
                Process process;
                try
                {
                    // GetProcessById throws when no process has the stored id. When closing, the
                    // method then returns a zero handle instead of starting a new window.
                    process = Process.GetProcessById(_ProcessID);
                }
                catch
                {
                    if (isClosing)
                    {
                        return IntPtr.Zero;
                    }

                    // Otherwise the process is found or started again, and its id replaces the
                    // stored one.
                    _ProcessID = Init_hWnd();
                    process = Process.GetProcessById(_ProcessID);
                }
                return process.MainWindowHandle;
            }
            catch(Exception ex)
            {
                // Lookup errors are shown to the user only when not closing, and a zero handle is
                // returned in both cases.
                if (!isClosing)
                {
                    MessageBox.Show(ex.Message, "提示信息异常");
                }
                return IntPtr.Zero;
            }
        }

        private static int Init_hWnd()
        {
            //判断是否正在运行
            Process[] processes = Process.GetProcesses();
            foreach (Process item in processes)
            {
                // ProcessName has no .exe extension, so it is compared with Launcher.Loading, and
                // the first match is reused.
                if (item.ProcessName == _ApplicationName)
                {
                    return item.Id;
                }
            }

            //启动程序
            const String _FileName = "Launcher.Loading.exe";
            String _Application = AppDomain.CurrentDomain.BaseDirectory;
            // The executable is looked for in the application folder first and then in its Bin
            // subfolder, where Program.WriteResouceFile places it.
            if (!File.Exists(_Application + _FileName))
            {
                _Application += "Bin\\";
            }
            if (!File.Exists(_Application + _FileName))
            {
                throw new Exception(_FileName + "不存在！");
            }

            Process pw = Process.Start(_Application + _FileName);

            // The short pause gives the new process time to start before its window handle is
            // first requested.
            Thread.Sleep(200);

            return pw.Id;
        }
    }
}
