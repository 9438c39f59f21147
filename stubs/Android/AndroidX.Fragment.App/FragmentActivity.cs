// Stands in for Android: androidx.fragment.app.FragmentActivity (via androidx.activity.ComponentActivity).
using Android.App;

namespace AndroidX.Fragment.App
{
    public class FragmentActivity : Activity
    {
    }
}
