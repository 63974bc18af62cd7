/*
 * Wraps an asynchronous completion result. FileName is taken from UserState, which
 * BackgroundDownload sets to the target path, so a null state throws.
 */
using System;
using System.ComponentModel;

namespace SuperMap.RealEstate.Launcher
{
    public class DownloadCopletedEventArgs: EventArgs
    {
        public DownloadCopletedEventArgs(System.ComponentModel.AsyncCompletedEventArgs e)
        {
            FileName = e.UserState.ToString();
            Source = e;
        }

        public AsyncCompletedEventArgs Source { get; internal set; }

        public string FileName { get; set; }
    }
}
