/*
 * Downloads queued DownloadTasks one at a time on a single background worker thread that Enqueue
 * starts on first use. All queue and state changes happen under one lock. Run takes tasks in order
 * and streams each one to the path that the BranoVikDownloader handler names. It reports progress
 * and completion back to that handler. Pause, Resume and Dequeue work on the shared queue and
 * cancel the running download through its token source. SetHandler must come before the first
 * Enqueue, because Run calls the handler directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;

[assembly: Xamarin.Forms.Dependency(typeof(ZalroDex.Droid.Downloader.DownloadService_Droid))]

namespace ZalroDex.Droid.Downloader
{
    /// <summary>
    /// Progress of one node's download; PercentComplete is a fraction from 0 to 1.
    /// </summary>
    public class DownloadNodeProgress : EventArgs
    {
        public DownloadNodeProgress(BranoVikNode node, double percentComplete)
        {
            Node = node;
            PercentComplete = percentComplete;
        }

        public BranoVikNode Node { get; }
        public double PercentComplete { get; }
    }

    /// <summary>
    /// Downloads queued nodes one at a time on a worker thread into the file the downloader names
    /// for each node. A failed download is retried once; after that the downloader is told it
    /// finished and drops it, since its file is missing.
    /// </summary>
    public class DownloadService_Droid : IDownloadService
    {
        /// <summary>
        /// One HttpClient is shared by every instance and reused for every download.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();
        /// <summary>
        /// The queue, current, cts, paused and worker fields are accessed under sync. current is
        /// the task being downloaded, or null between tasks.
        /// </summary>
        private readonly List<DownloadTask> queue = new List<DownloadTask>();
        private readonly object sync = new object();
        private BranoVikDownloader handler;
        private DownloadTask current;
        private CancellationTokenSource cts;
        private bool paused;
        private Thread worker;

        public void SetHandler(BranoVikDownloader dl)
        {
            handler = dl;
        }

        public void Enqueue(DownloadTask task)
        {
            lock (sync)
            {
                // Nodes are compared with Equals, so a node that is already queued or downloading
                // is ignored and enqueuing it twice gives one download.
                if ((current != null && current.node.Equals(task.node)) || queue.Exists(t => t.node.Equals(task.node)))
                    return;
                queue.Add(task);
                // The worker thread is created once and its loop never exits. It is a background
                // thread, so it does not keep the process alive.
                if (worker == null)
                {
                    worker = new Thread(Run) { IsBackground = true, Name = "DownloadService" };
                    worker.Start();
                }
                // Wakes the worker if it is waiting in Run for a task.
                Monitor.PulseAll(sync);
            }
        }

        /// <summary>
        /// Drops the node's queued task; a running download is stopped and its partial file removed.
        /// </summary>
        public void Dequeue(BranoVikNode node)
        {
            lock (sync)
            {
                queue.RemoveAll(t => t.node.Equals(node));
                // Cancelling makes Run delete the partial file and skip both the retry and
                // OnDownloadFinished.
                if (current != null && current.node.Equals(node))
                    cts.Cancel();
            }
        }

        /// <summary>
        /// Stops the running download and puts it back first in the queue; it restarts on Resume.
        /// </summary>
        public void Pause()
        {
            lock (sync)
            {
                paused = true;
                if (current != null)
                {
                    // The task goes back to the front, so it is taken first after Resume. The
                    // cancel deletes the partial file, so the download starts again from zero.
                    queue.Insert(0, current);
                    cts.Cancel();
                }
            }
        }

        public void Resume()
        {
            lock (sync)
            {
                paused = false;
                // Wakes the worker, which may be blocked because paused was true.
                Monitor.PulseAll(sync);
            }
        }

        private void Run()
        {
            while (true)
            {
                DownloadTask task;
                CancellationToken token;
                lock (sync)
                {
                    // Both conditions are checked again after every wake-up, so a pulse while
                    // still paused or empty puts the worker back to sleep.
                    while (paused || queue.Count == 0)
                        Monitor.Wait(sync);
                    task = queue[0];
                    queue.RemoveAt(0);
                    current = task;
                    // Each task gets a new token source, so a cancel aimed at one download does
                    // not affect the next.
                    cts = new CancellationTokenSource();
                    token = cts.Token;
                }
                BranoVikNode node = task.node;
                string path = null;
                bool ok = false;
                // Any failure, including a cancellation, leaves ok false. The code below decides
                // what happens from ok and the token state.
                try
                {
                    path = handler.GetNodeLocalFilename(node);
                    node.LocalFileName = path;
                    Download(task, path, token);
                    ok = true;
                }
                catch (Exception)
                {
                }
                bool cancelled, retry = false;
                lock (sync)
                {
                    current = null;
                    // Example: a first failure that was not cancelled sets dlRetried and appends
                    // the task to the end of the queue. A second failure of the same node finds
                    // dlRetried set and goes on to OnDownloadFinished.
                    cancelled = token.IsCancellationRequested;
                    if (!ok && !cancelled && !node.dlRetried)
                    {
                        node.dlRetried = true;
                        queue.Add(task);
                        retry = true;
                    }
                }
                if (!ok || cancelled)
                {
                    try { if (path != null) File.Delete(path); } catch (Exception) { }
                }
                // The handler is told once the download succeeds or fails for the last time, and a
                // cancelled node gets no notice. Handler exceptions are swallowed so the worker
                // loop keeps running.
                if (!retry && !cancelled)
                {
                    try { handler.OnDownloadFinished(node); } catch (Exception) { }
                }
            }
        }

        private void Download(DownloadTask task, string path, CancellationToken token)
        {
            using (var request = new HttpRequestMessage(HttpMethod.Get, task.url))
            {
                request.Headers.TryAddWithoutValidation("User-Agent", BranovikHttpClient.USER_AGENT);
                // ResponseHeadersRead returns once the headers arrive, so the body is streamed
                // rather than buffered. Disposing the response on cancel stops a read that is
                // blocked.
                using (var response = client.Send(request, HttpCompletionOption.ResponseHeadersRead, token))
                using (token.Register(response.Dispose))
                {
                    response.EnsureSuccessStatusCode();
                    // When there is no Content-Length header, the node's recorded size serves as
                    // the total.
                    long total = response.Content.Headers.ContentLength ?? task.node.size;
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    using (var input = response.Content.ReadAsStream(token))
                    using (var output = File.Create(path))
                    {
                        byte[] buffer = new byte[81920];
                        long done = 0;
                        double reported = 0;
                        int n;
                        while ((n = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            token.ThrowIfCancellationRequested();
                            output.Write(buffer, 0, n);
                            done += n;
                            // Example: with a total of 1,000,000 and 20,480 bytes done, the
                            // fraction is 0.0205. That is at least 0.01 above the last report, so
                            // it is sent, which gives events at roughly one-percent steps. A total
                            // of 0 or less keeps the fraction at 0.
                            double fraction = total > 0 ? Math.Min(1.0, (double)done / total) : 0;
                            if (fraction - reported >= 0.01)
                            {
                                reported = fraction;
                                handler.OnDownloadProgress(this, new DownloadNodeProgress(task.node, fraction));
                            }
                        }
                        // A cancel that arrives after the last read still throws here, before the
                        // final 1.0 report.
                        token.ThrowIfCancellationRequested();
                    }
                    // The final 1.0 is sent even if the last step-based report stopped below it.
                    handler.OnDownloadProgress(this, new DownloadNodeProgress(task.node, 1.0));
                }
            }
        }
    }
}
