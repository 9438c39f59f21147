// Android's part only: the main thread's looper, and the launcher starting the app's MainLauncher activity.
using Android.App;
using Android.Content;
using Android.OS;

Looper.PrepareMainLooper();
Context context = Application.Context;
context.StartActivity(context.PackageManager.GetLaunchIntentForPackage(context.PackageName));
Looper.Loop();
