// Stands in for Android: Android.Runtime.ResourceIdManager.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        // Android's hook that rewrites a library's resource ids to the app's at start; here the ids are the app's from the start, so there is nothing to rewrite.
        public static void UpdateIdValues() { }
    }
}
