/*
 * Keeps a lock-guarded list of paths and deletes them on a background thread, which runs one purge
 * round at start and then one every 30 seconds until it is stopped. AddToQueue only records paths,
 * so rounds happen only after Initialize has run. A path leaves the list only once a round has
 * deleted it or found it already gone, so a file that is still locked is retried in later rounds.
 * Deinitialize signals the thread, waits up to one interval for it, then runs a last round on the
 * calling thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Zentevik.GALNENIA.SpeechExec.Common.Utility
{
    /// <summary>
    /// Deletes queued files and folders in the background, trying again later those that are still in use.
    /// </summary>
    public static class BackgroundPurgeHelper
    {
        /// <summary>
        /// Serves both as the pause between rounds and as the longest time Deinitialize waits for
        /// the thread to end.
        /// </summary>
        private const int PurgeIntervalSeconds = 30;

        /// <summary>
        /// Guards _queue, _purgeThread and _stopEvent, while the deletions run outside it, so
        /// AddToQueue is not held up by slow file work.
        /// </summary>
        private static readonly object _lock = new object();
        private static readonly List<string> _queue = new List<string>();
        private static Thread _purgeThread;
        private static ManualResetEvent _stopEvent;

        /// <summary>
        /// Starts the purge thread (once).
        /// </summary>
        public static void Initialize()
        {
            Trace.LogEnter(nameof(BackgroundPurgeHelper), nameof(Initialize));

            lock (_lock)
            {
                if (_purgeThread != null)
                {
                    return;
                }

                _stopEvent = new ManualResetEvent(false);
                // The thread keeps this local copy, so a later Initialize that replaces _stopEvent
                // cannot change the signal an older thread waits on.
                ManualResetEvent stopEvent = _stopEvent;
                _purgeThread = new Thread(() =>
                {
                    // Do-while, so the first round runs at once; after that, WaitOne returns false
                    // on each 30-second timeout and true once Deinitialize sets the event.
                    do
                    {
                        Purge();
                    }
                    while (!stopEvent.WaitOne(TimeSpan.FromSeconds(PurgeIntervalSeconds)));
                })
                { IsBackground = true, Name = nameof(BackgroundPurgeHelper) };
                _purgeThread.Start();
            }
        }

        /// <summary>
        /// Stops the purge thread after one last purge round.
        /// </summary>
        public static void Deinitialize()
        {
            Trace.LogEnter(nameof(BackgroundPurgeHelper), nameof(Deinitialize));

            Thread purgeThread;
            lock (_lock)
            {
                purgeThread = _purgeThread;
                _purgeThread = null;
                // Setting the event ends the wait early, but a round already in progress still
                // finishes.
                _stopEvent?.Set();
            }

            purgeThread?.Join(TimeSpan.FromSeconds(PurgeIntervalSeconds));
            // This last round runs even if Initialize never ran, and it runs on the caller's
            // thread.
            Purge();
        }

        /// <summary>
        /// Queues a file or folder (with its content) for deletion.
        /// </summary>
        public static void AddToQueue(string path)
        {
            Trace.LogEnter(nameof(BackgroundPurgeHelper), nameof(AddToQueue), "{0}", path);

            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            lock (_lock)
            {
                // Duplicates are kept once, but the comparison is ordinal and case-sensitive, so
                // the same path in different case is stored twice.
                if (!_queue.Contains(path))
                {
                    _queue.Add(path);
                }
            }
        }

        private static void Purge()
        {
            string[] paths;
            lock (_lock)
            {
                // Works on a snapshot, so paths added during a round wait for the next one and the
                // list never changes while it is being enumerated.
                paths = _queue.ToArray();
            }

            foreach (string path in paths)
            {
                try
                {
                    if (Directory.Exists(path))
                    {
                        Directory.Delete(path, true);
                    }
                    else if (File.Exists(path))
                    {
                        File.Delete(path);
                    }

                    lock (_lock)
                    {
                        // Also reached when the path no longer exists, so a missing path leaves
                        // the list after one round.
                        _queue.Remove(path);
                    }
                }
                catch (Exception ex)
                {
                    // Still in use: tried again in the next round.
                    Trace.LogDebug("Purge of {0} failed: {1}", path, ex.Message);
                }
            }
        }
    }
}
