/*
 * Implements IUploadService on Android by starting UploadManager once per task and forwarding
 * pause, resume, clear and cancel to its shared static state. The constructor hooks connectivity
 * changes, so uploads pause when the network drops and resume only on WiFi unless cellular use is
 * allowed.
 */
using System;
using Xamarin.Forms;
using Newtonsoft.Json;

using AndroidApp = Android.App;
using AndroidCont = Android.Content;

using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using System.Linq;

[assembly: Xamarin.Forms.Dependency(typeof(ZalroDex.Droid.UploadService_Droid))]

namespace ZalroDex.Droid
{
    public class UploadService_Droid : IUploadService
    {
        /// <summary>
        /// Read only when connectivity changes, so setting it does not by itself pause or resume
        /// uploads.
        /// </summary>
        private bool allowCellular = false;
        public UploadService_Droid()
        {
            CrossConnectivity.Current.ConnectivityChanged += (sender, e) =>
            {
                if (!e.IsConnected)
                {
                    Pause();
                }
                else
                {
                    // Resumes if cellular is allowed or any current connection is WiFi; otherwise,
                    // for example with only a cellular connection and the default false, uploads
                    // pause.
                    if (allowCellular || CrossConnectivity.Current.ConnectionTypes.Count(t => t == ConnectionType.WiFi) > 0)
                    {
                        Resume();
                    }
                    else
                    {
                        Pause();
                    }
                }

            };
        }

        public void SetHandler(BranoVikUploader upl)
        {
            UploadManager.init(upl);
        }

        public void AllowsCellularAccess(bool allows)
        {
            this.allowCellular = allows;
        }

        /// <summary>
        /// Read under the same lock UploadManager uses, so it sees the latest count.
        /// </summary>
        public int UploadCount()
        {
            lock (UploadManager.canceled)
            {
                return UploadManager.UploadCount;
            }
        }

        public void Enqueue(UploadTask task, UInt64 start = 0)
        {
            // The service is started before the count rises, so a fast task's decrement can
            // briefly precede the increment. A task whose service did not start is not counted.
            if (!Upload(CreateNodeUploadTask(task, start)))
            {
                return;
            }
            lock (UploadManager.canceled)
            {
                UploadManager.UploadCount++;
            }
        }

        public void Pause()
        {
            UploadManager.Pause();
        }

        public void Resume()
        {
            UploadManager.Resume();
        }

        public void Clear()
        {
            UploadManager.Clear();
        }

        /// <summary>
        /// Sets the start offset on the given task and returns that same object.
        /// </summary>
        private UploadTask CreateNodeUploadTask(UploadTask task, UInt64 start = 0)
        {
            task.Start = start;
            return task;
        }

        public void Dequeue(UploadTask task)
        {
            // A task with no session id cannot be matched by UploadManager, so nothing is added.
            if (task.SessionId != null)
            {
                lock (UploadManager.canceled)
                {
                    UploadManager.canceled.Add(task.SessionId);
                }
            }
        }

        private bool Upload(UploadTask t)
        {
            try
            {
                var intent = new AndroidCont::Intent(AndroidApp::Application.Context, typeof(UploadManager));
                // UploadManager.OnHandleIntent reads this "task" extra back and deserializes it.
                string serializedTask = JsonConvert.SerializeObject(t);

                intent.PutExtra("task", serializedTask);

                AndroidApp::Application.Context.StartService(intent);
                return true;
            }
            catch (Exception)
            {
                // The uploader takes a service that did not start as a failed upload.
                BranoVikUploader.GetInstance().OnUploadFinished(t, null);
                return false;
            }
        }
    }
}
