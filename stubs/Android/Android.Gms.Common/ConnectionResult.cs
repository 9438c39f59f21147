// Stands in for Android: Google Play services' ConnectionResult (the app only imports this namespace).
namespace Android.Gms.Common
{
    public sealed class ConnectionResult : Java.Lang.Object
    {
        public const int Success = 0;
    }
}
