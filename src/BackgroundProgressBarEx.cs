/*
 * Caches the text and the two progress values of the external loading window and forwards every
 * assignment to LoadingHelper, which sends it on as window messages. An abort is raised as the
 * ProgressBarAbort event through the overridable OnProgressBarAbort. Subclasses release their own
 * resources by overriding Dispose(bool), and Close, Dispose and the finalizer all go through that
 * method.
 */
using System;
using SuperMap.RealEstate.Launcher_WinForm;

namespace SuperMap.RealEstate.Launcher
{
    public class BackgroundProgressBarEx : IDisposable
    {
        #region 变量
        private string _ProgressBarText = "";
        private int _ProgressBar1Value;
        private int _Progress2Value;
        #endregion

        public BackgroundProgressBarEx()
        {
        }

        private void _ProgressBarAbort()
        {
            this.OnProgressBarAbort(new EventArgs());
        }

        /// <summary>
        /// 进度条中断
        /// </summary>
        public event EventHandler<EventArgs> ProgressBarAbort;
        /// <summary>
        /// 进度条中断通知函数
        /// </summary>
        /// <param name="e"></param>
        public virtual void OnProgressBarAbort(EventArgs e)
        {
            if (ProgressBarAbort != null)
                ProgressBarAbort(this, e);
        }

        /// <summary>
        /// 显示信息
        /// </summary>
        public string ProgressBarText
        {
            get { return _ProgressBarText; }
            set
            {
                // Every assignment, even of an unchanged value, writes a new message file through
                // LoadingHelper.SetMessageValue.
                _ProgressBarText = value;
                LoadingHelper.SetMessageValue(_ProgressBarText);
            }
        }

        /// <summary>
        /// 第一进度条
        /// </summary>
        public int Progress1Value
        {
            get { return _ProgressBar1Value; }
            set
            {
                _ProgressBar1Value = value;
                LoadingHelper.SetProgress1Value(_ProgressBar1Value);
            }
        }

        /// <summary>
        /// 第二进度条
        /// </summary>
        public int Progress2Value
        {
            get { return _Progress2Value; }
            set
            {
                _Progress2Value = value;
                LoadingHelper.SetProgress2Value(_Progress2Value);
            }
        }
        public void SetProgress2Maximum(int value)
        {
            LoadingHelper.SetProgress2Maximum(value);
        }

        /// <summary>
        /// Asks the loading window to close after a one-second wait instead of the five seconds
        /// that LoadingHelper.Close defaults to.
        /// </summary>
        public void ProgressBarHide()
        {
            LoadingHelper.Close(1);
        }

        public void Close()
        {
            this.Dispose();
        }

        #region IDisposable 成员
        ~BackgroundProgressBarEx()
        {
            // Passing false tells overrides to skip managed cleanup, because other objects may
            // already have been finalized.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization after an explicit dispose stops the finalizer from running
            // the cleanup a second time.
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        #endregion
    }
}
