using System;
using System.Linq;
using System.IO;
using System.Timers;

namespace rage.ToolLib.FileSystem
{
    /// <summary>
    /// Inherits from the filesystem watcher and tries to raise an event when a network drive is unavailable.
    /// </summary>
    public class TimeOutFileSystemWatcher : System.IO.FileSystemWatcher
    {
        private Timer timeOutTimer;
        private bool isNetworkUnavailable;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="timeOutInMilisec">Time out in milliseconds</param>
        public TimeOutFileSystemWatcher(int timeOutInMilisec = 1000)
        {
            // The check starts in the constructor, so Path may still be unset on the first ticks.
            timeOutTimer = new Timer(timeOutInMilisec);
            timeOutTimer.Elapsed += timeOutTimer_Elapsed;
            timeOutTimer.Start();
        }

        /// <summary>
        /// The timer is disposed with the watcher, so no check runs and no error is raised afterwards.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                timeOutTimer.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// After the <see cref="TimeOutFileSystemWatcher.timeOutTimer"/> has elapsed, check if files can still be accessed.
        /// Raise an error event if files can't be access anymore.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void timeOutTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Runs on a timer thread, so OnError and the Error event are raised on that thread.
            try
            {
                DirectoryInfo dirInfo = new DirectoryInfo(this.Path.ToString());
                // The error is raised once when the folder disappears and is raised again only
                // after the folder has come back and then gone again.
                if (!isNetworkUnavailable)
                {
                    if (!dirInfo.Exists)
                    {
                        isNetworkUnavailable = true;
                        OnError(new ErrorEventArgs(new Exception(String.Format("The location {0} is not available", this.Path))));
                    }
                }
                else if (dirInfo.Exists)
                {
                    // Coming back online raises no event; this only re-arms the offline report.
                    isNetworkUnavailable = false;
                }
            }
            catch (Exception err)
            {
                throw err;
            }
        }
    }
}
