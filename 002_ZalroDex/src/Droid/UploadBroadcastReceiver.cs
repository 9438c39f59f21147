/*
 * Turns upload broadcasts from UploadManager into calls on the BranoVikUploader singleton. An
 * error flag ends the task with null data. An empty data extra means a progress update. Non-empty
 * data with progress above 0.999 reports the progress and then finishes the task with the server
 * response, while non-empty data at lower progress is ignored.
 */
using System;
using Xamarin.Forms;
using Android.Content;
using Android.Database;
using Environment = Android.OS.Environment;
using Android.OS;
using System.Security.Cryptography.X509Certificates;
using ExoPlayer.Core.Offline;
using Newtonsoft.Json;

namespace ZalroDex.Droid
{
    public class UploadBroadcastReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            var progress = intent.GetDoubleExtra("progress", 0.0);
            var data = intent.GetStringExtra("data");
            var task = JsonConvert.DeserializeObject<UploadTask>(intent.GetStringExtra("task"));
            var isError = intent.GetBooleanExtra("isError", false);
            BranoVikUploader u = BranoVikUploader.GetInstance();
            if (isError)
            {
                u.OnUploadFinished(task, null);
            }
            else if (String.IsNullOrEmpty(data))
            {
                u.OnUploadProgress(task, progress);
            }
            else if (progress > 0.999)
            {
                u.OnUploadProgress(task, progress);
                u.OnUploadFinished(task, data);
            }
        }
    }
}
