/*
 * Attaches to an existing memory-mapped file, polls it on a timer, deserializes its contents into
 * a list of MceSession objects and raises OnMceStateChange for each session written since the last
 * successful poll. The constructor throws if the file cannot be opened. StartCollecting starts or
 * restarts polling, StopCollecting pauses it, and Dispose releases the timer and the file.
 */
using System;
using System.Collections;
using System.Threading;
using Microsoft.MediaCenter.Samples.MemoryMappedFile;
using zaltaNia.MediaCenter.MceState.MceStateInterfaces;

namespace zaltaNia.MediaCenter.MceState.MceStateConsumer
{
    public class MceStateChangeEventArgs : System.EventArgs
    {
        private MceSession session;
        public MceSession Session { get { return session; } }
        public MceStateChangeEventArgs(MceSession session)
        {
            this.session = session;
        }
    }
    public class MceState : IDisposable
    {
        public delegate void MceStateChangeEventHandler(object sender, MceStateChangeEventArgs e);
        public event MceStateChangeEventHandler OnMceStateChange;

        /// <summary>
        /// Polling period in milliseconds, passed to the timer as its period.
        /// </summary>
        private long pollTime = 500;
        Timer monitorTimer;
        bool disposed;
        MemoryFile mmf;
        /// <summary>
        /// Ticks taken at the start of the last successful poll; only sessions whose LastWrite is
        /// greater than this are reported.
        /// </summary>
        long lastRead;
        public MceState()
        {
            try
            {
                if (mmf == null)
                {//we don't create this...
                    mmf = new MemoryFile();
                    // If the named file cannot be opened, mmf is cleared and construction fails,
                    // so an instance always holds an open file.
                    if (!mmf.Open("MceStateFile"))
                    {//nothing to attach (yet)
                        mmf = null;
                        throw new Exception("Could not initialize MceState");
                    }
                }

            }
            catch (Exception e)
            {
                mmf = null;
                throw e;
            }
        }
        public bool StartCollecting()
        {
            // Resetting to zero makes the first poll report every session in the file, and due
            // time 0 runs that poll at once.
            lastRead = 0;
            if (monitorTimer == null)
                monitorTimer = new Timer(this.ReadState, null, 0, pollTime);
            else
                monitorTimer.Change(0, pollTime);

            return true;
        }
        public void StopCollecting()
        {
            if (monitorTimer != null)
                monitorTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }
        protected void ReadState(object ignored)
        {
            ArrayList lst = null;
            // Captured before reading, so a session written while this poll runs still compares as
            // newer on the next poll.
            long now = DateTime.Now.Ticks;
            try
            {
                byte[] bytes = mmf.Read();
                if (bytes != null)
                {
                    lst = (ArrayList)Microsoft.MediaCenter.Samples.MemoryMappedFile.SharedData.Serializer.BytesToObj(bytes);

                    foreach (MceSession session in lst)
                    {
                        if (session.LastWrite > lastRead && OnMceStateChange != null)
                            OnMceStateChange.Invoke(this, new MceStateChangeEventArgs(session));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                // Returning here leaves lastRead unchanged, so the next poll reports the same
                // sessions again.
                return;
            }
            lastRead = now;
        }
        #region IDisposable Members
        // Dispose() calls Dispose(true)
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // The bulk of the clean-up code is implemented in Dispose(bool)
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (monitorTimer != null)
                        monitorTimer.Dispose();
                    if (mmf != null)
                        mmf.Dispose();
                }
            }
            // Set even when disposing is false, where nothing is released.
            disposed = true;
        }
        #endregion

    }
}
