// Stands in for the Xamarin.Forms Android platform: the activity hosting a Forms application.
using System;
using Android.OS;
using ARelativeLayout = Android.Widget.RelativeLayout;
using AndroidX.AppCompat.App;
using FormsApplication = Xamarin.Forms.Application;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : AppCompatActivity
    {
        FormsApplication application;
        ARelativeLayout layout;
        Platform platform;
        bool started;

        protected void LoadApplication(FormsApplication application)
        {
            if (!Forms.IsInitialized) throw new InvalidOperationException("Call Forms.Init (Activity, Bundle) before this");
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            FormsApplication.SetCurrentApplication(application);
            platform?.Dispose();
            platform = new Platform(this, layout, application);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            layout = new ARelativeLayout(this);
            SetContentView(layout);
            FormsApplication.ClearCurrent();
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (application == null) return;
            if (!started) application.SendStart();
            else application.SendResume();
            started = true;
        }

        protected override void OnStop()
        {
            base.OnStop();
            application?.SendSleep();
        }

        protected override void OnDestroy()
        {
            platform?.Dispose();
            base.OnDestroy();
        }
    }
}
