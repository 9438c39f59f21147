using System;
using Android.OS;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(ZalroDex.Droid.Device_Droid))]

namespace ZalroDex.Droid
{
    public class Device_Droid : IDevice
    {
        /// <summary>
        /// True when the running Android release is major.minor or newer.
        /// </summary>
        public bool CheckVersion(int major, int minor)
        {
            string[] parts = (Build.VERSION.Release ?? "0").Split('.');
            int.TryParse(parts[0], out int ma);
            int mi = 0;
            if (parts.Length > 1) int.TryParse(parts[1], out mi);
            return ma > major || (ma == major && mi >= minor);
        }

        /// <summary>
        /// Opens the store app on the app's page, or the store's web page when no store app takes it.
        /// </summary>
        public async void OpenMarketForRating()
        {
            string id = Android.App.Application.Context.PackageName;
            try
            {
                if (!await Launcher.TryOpenAsync(new Uri("market://details?id=" + id)))
                    await Launcher.TryOpenAsync(new Uri("https://play.google.com/store/apps/details?id=" + id));
            }
            catch (Exception)
            {
            }
        }

        public string GetName()
        {
            return DeviceInfo.Name;
        }

        public string CurrentAppVersion()
        {
            return typeof(Device_Droid).Assembly.GetName().Version.ToString(3);
        }
    }
}
