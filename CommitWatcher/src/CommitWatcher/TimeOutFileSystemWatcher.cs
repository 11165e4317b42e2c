/*
 * Extends FileSystemWatcher with a repeating timer that checks whether the watched directory still
 * exists and raises the watcher's Error event when it vanishes. The constructor starts the timer,
 * and each tick builds a DirectoryInfo from Path. A flag makes one error stand for a whole outage
 * and is cleared once the directory reappears. Dispose ends the polling along with the watcher.
 */
using System;
using System.IO;
using System.Timers;

namespace CommitWatcher.CommitWatcher
{
    public class TimeOutFileSystemWatcher : FileSystemWatcher
    {
        private Timer timeOutTimer;

        /// <summary>
        /// True once an outage has been reported, so later ticks stay quiet until the directory
        /// exists again.
        /// </summary>
        private bool isNetworkUnavailable = false;

        public TimeOutFileSystemWatcher(int timeOutInMilisec = 1000)
        {
            // Interval in milliseconds, 1000 by default; a System.Timers.Timer repeats unless
            // AutoReset is turned off.
            timeOutTimer = new Timer(timeOutInMilisec);
            timeOutTimer.Elapsed += new ElapsedEventHandler(timeOutTimer_Elapsed);            
            timeOutTimer.Start();
        }

        protected override void Dispose(bool disposing)
        {
            // Polling ends with the watcher.
            if (disposing)
                timeOutTimer.Dispose();
            base.Dispose(disposing);
        }
       

        private void timeOutTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Doing this to avoid these checks in 
                // every case of FileSystemWatcher Event triggers.

                DirectoryInfo dirInfo = new DirectoryInfo(this.Path.ToString());

                if (!isNetworkUnavailable)
                {
                    if (!dirInfo.Exists)
                    {
                        // Set before OnError runs, so a handler that takes longer than one tick
                        // does not get a second error for the same outage.
                        isNetworkUnavailable = true;
                        this.OnError(new ErrorEventArgs(
                            new Exception("The location " + this.Path +
                                " is not available")));
                    }
                }
                else
                {
                    if (dirInfo.Exists)
                    {
                        // Network become available
                        isNetworkUnavailable = false;
                    }
                }               
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
