// Stands in for Android: android.os.AsyncTask (background work on a worker thread, result delivered on the main looper).
using System.Threading.Tasks;

namespace Android.OS
{
    public abstract class AsyncTask<TParams, TProgress, TResult> : Java.Lang.Object
    {
        protected abstract TResult RunInBackground(params TParams[] @params);
        protected virtual void OnPostExecute(TResult result) { }

        public AsyncTask<TParams, TProgress, TResult> Execute(params TParams[] @params)
        {
            var handler = new Handler(Looper.MainLooper);
            Task.Run(() =>
            {
                TResult result = RunInBackground(@params);
                handler.Post(() => OnPostExecute(result));
            });
            return this;
        }
    }
}
