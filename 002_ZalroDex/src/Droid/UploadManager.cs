/*
 * Runs uploads as an Android IntentService, which handles one start intent at a time on a worker
 * thread. UploadService_Droid starts it with a serialized UploadTask, and doUploadTask then loops:
 * it checks for cancel, clear or pause, copies the next 61440 bytes into a chunk via
 * IMediaService, POSTs it with a Content-Range header, and reads the reply to learn whether the
 * server has the whole file or where to resume. Progress, completion and errors go out as local
 * broadcasts for UploadBroadcastReceiver. The static count, flags and cancel list are shared with
 * UploadService_Droid and read or written under a lock on the canceled list.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Collections.Generic;
using Android.Content;
using Android.Database;
using System.Linq;
using Environment = Android.OS.Environment;
using Android.OS;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using ExoPlayer.Core.Offline;
using static ZalroDex.Droid.UploadManager;
using Newtonsoft.Json;
using Android.Provider;
using Java.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using AndroidX.LocalBroadcastManager.Content;
using Android.App;

namespace ZalroDex.Droid
{
    [Service]
    public class UploadManager : IntentService
    {
        /// <summary>
        /// Number of started tasks not yet finished; UploadService_Droid.Enqueue raises it and
        /// OnHandleIntent lowers it after each task.
        /// </summary>
        public static int UploadCount { get; set; } = 0;

        /// <summary>
        /// Session ids of tasks to drop; this list instance is also the lock for all the shared
        /// static state here.
        /// </summary>
        public static readonly List<string> canceled = new List<string>();

        /// <summary>
        /// Set by Clear to drop every queued task; doUploadTask decides when it resets.
        /// </summary>
        private static bool clear = false;
        private static bool isPaused = false;
        private static HttpClient httpClient = new HttpClient();
        private static BranoVikUploader Uploader = null;

        /// <summary>
        /// Must run before any upload, since MakeUploadRequest reports progress through Uploader;
        /// removing User-Agent first keeps repeated calls from adding the value twice.
        /// </summary>
        public static void init(BranoVikUploader u)
        {
            UploadManager.Uploader = u;
            httpClient.DefaultRequestHeaders.Remove("User-Agent");
            httpClient.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", BranovikHttpClient.USER_AGENT);
        }

        public static void Clear()
        {
            lock (UploadManager.canceled)
            {
                // With nothing counted the flag stays unset, so a later upload is not dropped by a
                // leftover clear.
                if (UploadManager.UploadCount > 0)
                {
                    UploadManager.clear = true;
                }
            }

        }

        /// <summary>
        /// Running tasks see this flag only between chunks, so a chunk already being sent finishes
        /// first.
        /// </summary>
        public static void Pause()
        {
            lock (UploadManager.canceled)
            {
                isPaused = true;
            }

        }

        public static void Resume()
        {
            lock (UploadManager.canceled)
            {
                isPaused = false;
            }

        }
        /// <summary>
        /// The first task that finds an id removes it, so one entry cancels one task.
        /// </summary>
        public static void Dequeue(UploadTask task)
        {
            lock (UploadManager.canceled)
            {
                UploadManager.canceled.Add(task.SessionId);
            }

        }
        //// Upload service started
        protected override void OnHandleIntent(Intent intent)
        {
            string serializedTask = intent.GetStringExtra("task");

            // The count drops below however the task ended, cancel included, because doUploadTask
            // catches its own exceptions.
            var task = JsonConvert.DeserializeObject<UploadTask>(serializedTask);
            doUploadTask(task);
            lock (UploadManager.canceled)
            {
                UploadCount--;
            }
        }

        private void doUploadTask(UploadTask task)
        {
            try
            {
                // Local copy of the pause flag, so the wait loop below can poll without holding
                // the lock.
                bool isPaused = false;
                while (true)
                {
                    lock (UploadManager.canceled)
                    {
                        var canceledSessionId = UploadManager.canceled.Find(t => task.SessionId == t);
                        if (canceledSessionId != null)
                        {
                            UploadManager.canceled.Remove(canceledSessionId);
                            break;
                        }
                        else
                            if (UploadManager.clear)
                        {
                            // The last task to see the flag (it still counts itself) resets it;
                            // earlier tasks leave it set so remaining queued tasks are also dropped.
                            if (UploadManager.UploadCount <= 1)
                            {
                                UploadManager.clear = false;
                            }
                            break;
                        }
                        else
                        {
                            isPaused = UploadManager.isPaused;
                        }
                    }
                    // Polls every 500 ms while paused, blocking this worker thread, so tasks
                    // queued behind this one wait as well.
                    while (isPaused)
                    {
                        System.Threading.Tasks.Task.Delay(500).Wait();
                        lock (UploadManager.canceled)
                        {
                            isPaused = UploadManager.isPaused;
                        }
                    }
                    // Each pass sends at most 61440 bytes starting at task.Start; the last chunk
                    // of a file is shorter.
                    var chunk = DependencyService.Get<IMediaService>().CreateChunk(task.LocalUrl, task.Start, 1024 * 60);
                    if (chunk == null)
                    {
                        throw new Exception("chunk should not be null");
                    }
                    task.ChunkFilePath = chunk.Path;
                    string data = MakeUploadRequest(UploadManager.httpClient, task, chunk.Size);
                    var status = ParseUploadResult(data);
                    // All zeros means the server replied with the stored node, so the upload is
                    // complete.
                    if (status.Item1 == 0 && status.Item2 == 0 && status.Item3 == 0)
                    {
                        SendBroadcast(task, 1, data, false);
                        break;
                    }
                    else
                    {
                        // Progress counts the bytes sent so far, e.g. start 61440 plus 61440 of
                        // 150000 gives 0.8192; the next chunk starts at the end value the server
                        // returned.
                        SendBroadcast(task, (double)(task.Start + chunk.Size) / (double)task.File.Size, null, false);
                        task.Start = status.Item2;
                    }


                };
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Upload: {0} completed with error: {1}", httpClient, ex);
                // Any failure while reading the file, sending the request or parsing the reply
                // ends the task with an error broadcast.
                SendBroadcast(task, 1, null, true);
            }
        }

        /// <summary>
        /// Goes through LocalBroadcastManager, so only receivers in this process get it; null data
        /// is sent as an empty string, which the receiver reads as a progress update.
        /// </summary>
        private void SendBroadcast(UploadTask task, double progress, string data, bool isError)
        {
            var intent = new Intent("message.upload.branovik.gg");
            intent.PutExtra("progress", progress);
            intent.PutExtra("data", data ?? "");
            intent.PutExtra("task", JsonConvert.SerializeObject(task));
            intent.PutExtra("isError", isError);
            LocalBroadcastManager.GetInstance(this).SendBroadcast(intent);
        }

        /// <summary>
        /// A body that parses as a JSON array of nodes means the file is complete and gives (0, 0,
        /// 0). Otherwise the body must read start-end/length, e.g. "0-122879/150000" gives (0,
        /// 122879, 150000); a reply that does not split into three parts, or has a non-zero start,
        /// throws.
        /// </summary>
        private Tuple<UInt32, UInt32, UInt32> ParseUploadResult(string data)
        {
            try
            {
                var node = JsonConvert.DeserializeObject<BranoVikNode[]>(data);
                return Tuple.Create<UInt32, UInt32, UInt32>(0, 0, 0);
            }
            catch (Exception e)
            {
                var r = data.Split('-', '/');
                if (r.Length != 3)
                {
                    throw new Exception("Request response parsing error (length != 3)");
                }
                var start = UInt32.Parse(r[0]);
                var end = UInt32.Parse(r[1]);
                var length = UInt32.Parse(r[2]);
                if (start != 0)
                {
                    throw new Exception("Request response parsing error (start != 0)");
                }
                return Tuple.Create<UInt32, UInt32, UInt32>(start, end, length);
            }
        }

        // Invoked from service
        private string MakeUploadRequest(HttpClient http, UploadTask task, UInt64 chunkSize)
        {
            using (var file = new FileStream(task.ChunkFilePath, FileMode.Open, FileAccess.Read))
            using (var fileContent = new StreamContent(file))
            {
                fileContent.Headers.ContentType = new MediaTypeHeaderValue(String.IsNullOrEmpty(task.File.MimeType) ? "application/octet-stream" : task.File.MimeType);
                string contentDisposition = System.String.Format("attachment, filename=\"{0}\"", Uri.EscapeDataString(task.File.Filename));
                fileContent.Headers.TryAddWithoutValidation("Content-Disposition", contentDisposition);

                // A chunk size of 0 means the whole file is sent as one range.
                UInt64 rangeSizeRequest = chunkSize == 0 ? task.File.Size : chunkSize;
                fileContent.Headers.Add("Content-Length", rangeSizeRequest.ToString());

                // The range end is inclusive and capped at the file size; e.g. start 122880 with a
                // 27120-byte chunk of a 150000-byte file gives "bytes 122880-149999/150000".
                var contentRange = String.Format("bytes {0}-{1}/{2}", task.Start, Math.Min(task.Start + rangeSizeRequest, task.File.Size) - 1, task.File.Size);
                fileContent.Headers.Add("Content-Range", contentRange);

                fileContent.Headers.Add("Session-Id", task.SessionId);

                // Reports progress up to task.Start straight to the uploader before sending, in
                // addition to the broadcasts.
                Uploader.OnUploadProgress(task, (double)task.Start / (double)task.File.Size);
                HttpResponseMessage r = null;
                // Wait blocks this worker thread; the body is returned for any status code, and
                // ParseUploadResult decides what it means.
                var request = http.PostAsync(task.DistantUrl, fileContent);
                request.Wait();
                r = request.Result;
                var response = r.Content.ReadAsStringAsync();
                response.Wait();
                return response.Result;
            }
        }
    }
}
