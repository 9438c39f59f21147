using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Environment = System.Environment;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalroDex.Tests
{
    // Runs the app as on the phone: one main-looper thread per test process, started as the launcher does (examples/AndroidHost).
    public static class AppHost
    {
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);
        public static string DeviceDir { get; private set; }
        static readonly Lazy<Handler> main = new Lazy<Handler>(StartMainThread);
        static readonly List<object> answerers = new List<object>(); // MessagingCenter holds subscribers weakly

        // A fresh device folder for the run, set before the Android stand-in reads it.
        [ModuleInitializer]
        internal static void PrepareDevice()
        {
            DeviceDir = Environment.GetEnvironmentVariable("ZALRODEX_DEVICE_DIR");
            if (string.IsNullOrEmpty(DeviceDir))
            {
                DeviceDir = Path.Combine(Path.GetTempPath(), "zalrodex-device-" + Guid.NewGuid().ToString("N"));
                Environment.SetEnvironmentVariable("ZALRODEX_DEVICE_DIR", DeviceDir);
                AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { Directory.Delete(DeviceDir, true); } catch (IOException) { } };
            }
            ResetDevice();
        }

        // Empties the device folder (no account, no files, no contacts).
        public static void ResetDevice()
        {
            Directory.CreateDirectory(DeviceDir);
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    foreach (string d in Directory.GetDirectories(DeviceDir)) Directory.Delete(d, true);
                    foreach (string f in Directory.GetFiles(DeviceDir)) File.Delete(f);
                    return;
                }
                catch (IOException) when (attempt < 20) { Thread.Sleep(50); } // the earlier session may still be writing a file
            }
        }

        static Handler StartMainThread()
        {
            using var ready = new ManualResetEventSlim();
            new Thread(() => { Looper.PrepareMainLooper(); ready.Set(); Looper.Loop(); }) { IsBackground = true, Name = "main" }.Start();
            ready.Wait();
            return new Handler(Looper.MainLooper);
        }

        // Starts the MainLauncher activity as the launcher does and waits for the new BranovikApp.
        public static BranovikApp Launch()
        {
            RunOnMain(() =>
            {
                BranovikApp.Instance = null;
                Context context = Android.App.Application.Context;
                context.StartActivity(context.PackageManager.GetLaunchIntentForPackage(context.PackageName));
            });
            WaitFor(() => BranovikApp.Instance != null, "BranovikApp");
            return BranovikApp.Instance;
        }

        // Runs the action on the main thread and waits for it (and the task it returns); its exception is rethrown here.
        public static void RunOnMain(Func<Task> action)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            main.Value.Post(async () =>
            {
                try { await action(); done.SetResult(true); }
                catch (Exception e) { done.SetException(e); }
            });
            if (Task.WhenAny(done.Task, Task.Delay(Timeout)).Result != done.Task) throw new TimeoutException("The main thread did not finish in " + Timeout);
            done.Task.GetAwaiter().GetResult();
        }

        public static T RunOnMain<T>(Func<T> func)
        {
            T result = default;
            RunOnMain(() => { result = func(); return Task.CompletedTask; });
            return result;
        }

        public static void RunOnMain(Action action) => RunOnMain(() => { action(); return Task.CompletedTask; });

        // Polls the condition on the main thread until it holds.
        public static void WaitFor(Func<bool> condition, string what, TimeSpan? timeout = null)
        {
            DateTime end = DateTime.UtcNow + (timeout ?? Timeout);
            while (!RunOnMain(condition))
            {
                if (DateTime.UtcNow > end) throw new TimeoutException("Timed out waiting for " + what);
                Thread.Sleep(50);
            }
        }

        // Answers the next alert (true: its accept button); the task gives the alert once it was shown.
        public static Task<AlertArguments> AnswerNextAlert(bool accept) => AnswerNext<AlertArguments>(Page.AlertSignalName, a => a.SetResult(accept));

        // Answers the next action sheet with the button of that text; the task gives the sheet once it was shown.
        public static Task<ActionSheetArguments> AnswerNextActionSheet(string button) => AnswerNext<ActionSheetArguments>(Page.ActionSheetSignalName, a => a.SetResult(button));

        static Task<TArgs> AnswerNext<TArgs>(string signal, Action<TArgs> answer) where TArgs : class
        {
            var shown = new TaskCompletionSource<TArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
            var subscriber = new object();
            lock (answerers) answerers.Add(subscriber);
            RunOnMain(() => MessagingCenter.Subscribe<Page, TArgs>(subscriber, signal, (page, args) =>
            {
                MessagingCenter.Unsubscribe<Page, TArgs>(subscriber, signal);
                lock (answerers) answerers.Remove(subscriber);
                answer(args);
                shown.TrySetResult(args);
            }));
            return shown.Task;
        }
    }
}
