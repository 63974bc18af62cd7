/*
 * Compares the local clock with a time value from the server, and when they are too far apart it
 * sets the Windows local time through the native SetLocalTime call and measures again.
 */
using SuperMap.RealEstate.Launcher_WinForm;
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SuperMap.RealEstate.Launcher
{
    public abstract class LocalTimeHelper
    {
        [DllImport("Kernel32.dll")]
        private static extern bool SetLocalTime(ref SYSTEMTIME lpSystemTime);
        public static bool SetLocalTime(string value,double seconds=5)
        {
            // The value first passes through the ToDecrypt extension; an empty result skips the
            // check and counts as success.
            string _Result = value.ToDecrypt();
            if (string.IsNullOrEmpty(_Result)) 
                return true;
            // DateTime.Parse throws on text it cannot read, and the exception reaches the caller's
            // catch.
            DateTime _date = DateTime.Parse(_Result);
            TimeSpan _Span = _date - DateTime.Now;
            // The difference is measured in minutes against the threshold, 5 from
            // CheckMainVersionEx; e.g. a clock 7 minutes behind is reset.
            if (Math.Abs(_Span.TotalMinutes) > seconds)
            {
                SetLocalTime(_date);
                System.Threading.Thread.Sleep(200);
                Application.DoEvents();
            }
            // The native call's result is not checked; this second measurement decides, and it
            // still fails if the clock could not be changed.
            _Span = _date - DateTime.Now;
            if (Math.Abs(_Span.TotalMinutes) > seconds)
            {
                LoadingHelper.ForceExit();
                MessageBox.Show("请确保本地时间与服务器时间的差异在3分钟之内。\r\n目前与服务器时间差异："+ Math.Abs(_Span.TotalMinutes).ToString("F0") +" 分钟。\r\n服务器时间：" + _Result, "星河科技", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        private static void SetLocalTime(DateTime date)
        {
            SYSTEMTIME _systime = new SYSTEMTIME();
            _systime.wYear = Convert.ToUInt16(date.Year);
            _systime.wMonth = Convert.ToUInt16(date.Month);
            // DayOfWeek numbers Sunday as 0, as wDayOfWeek does.
            _systime.wDayOfWeek = Convert.ToUInt16(date.DayOfWeek);
            _systime.wDay = Convert.ToUInt16(date.Day);
            _systime.wHour = Convert.ToUInt16(date.Hour);
            _systime.wMinute = Convert.ToUInt16(date.Minute);
            _systime.wSecond = Convert.ToUInt16(date.Second);
            _systime.wMilliseconds = Convert.ToUInt16(date.Millisecond);
            SetLocalTime(ref _systime);
        }
        
        /// <summary>
        /// Field order and ushort sizes follow the Win32 SYSTEMTIME layout that the native call
        /// reads.
        /// </summary>
        private struct SYSTEMTIME
        {
            public ushort wYear;
            public ushort wMonth;
            public ushort wDayOfWeek;
            public ushort wDay;
            public ushort wHour;
            public ushort wMinute;
            public ushort wSecond;
            public ushort wMilliseconds;
        }

    }
}
