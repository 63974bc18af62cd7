/*
 * Downloads a file asynchronously through a WebClient and copies its percentage onto the first bar
 * of the external loading window, using the Progress1Value setter from BackgroundProgressBarEx.
 * DownloadFileAsync starts the transfer, and WaitingForDownloadFileAsyncCompleted blocks while
 * pumping window messages until the transfer ends. An abort from the progress bar, or disposal,
 * cancels any transfer still running before the base class does its own handling.
 */
using System;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Threading;

namespace SuperMap.RealEstate.Launcher
{
    /// <summary>
    /// 异步下载进度条辅助帮助类
    /// </summary>
    public class BackgroundDownload : BackgroundProgressBarEx
    {
        private WebClient _WebClient;
        public BackgroundDownload()
            : base()
        {
            _WebClient = new WebClient();
            _WebClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(WebClient_DownloadProgressChanged);//进度条显示(自动)
        }

        void WebClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Progress callbacks that arrive after the transfer has stopped are ignored, so a late
            // event cannot move the bar.
            if (_WebClient.IsBusy)
            {
                this.Progress1Value = e.ProgressPercentage;
            }
        }

        /// <summary>
        /// 是否正在下载
        /// </summary>
        public virtual bool IsBusy
        {
            get { return _WebClient.IsBusy; }
        }

        /// <summary>
        /// 开始下载文件
        /// </summary>
        /// <param name="url"></param>
        /// <param name="fileName"></param>
        public void DownloadFileAsync(string url, string fileName)
        {
            // fileName must contain a directory part, because the folder is taken from it and
            // created before the download starts writing there.
            String DirectoryName = Path.GetDirectoryName(fileName);
            if (!Directory.Exists(DirectoryName))
            {
                Directory.CreateDirectory(DirectoryName);
            }

            // The target path is also passed as the user state, and DownloadCopletedEventArgs
            // later reads it back as FileName.
            _WebClient.DownloadFileAsync(new Uri(url), fileName, fileName);
        }

        /// <summary>
        /// 等待异步加载文件完成
        /// </summary>
        public virtual void WaitingForDownloadFileAsyncCompleted()
        {
            Thread.Sleep(1000);
            while (IsBusy)
            {
                // DoEvents keeps the message loop running, so WebClient can deliver its progress
                // and completion callbacks while this method blocks.
                Application.DoEvents();
            }
        }

        ///中断进度条回调函数
        public override void OnProgressBarAbort(EventArgs e)
        {
            CancelAsyncWebClient();

            base.OnProgressBarAbort(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_WebClient != null)
                {
                    CancelAsyncWebClient();

                    _WebClient.Dispose();
                    _WebClient = null;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// 取消异步下载
        /// </summary>
        public void CancelAsyncWebClient()
        {
            if (_WebClient.IsBusy) _WebClient.CancelAsync();
        }
    }
}
