// Stands in for Android: androidx.appcompat.app.AppCompatActivity.
using AndroidX.Fragment.App;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : FragmentActivity
    {
    }
}
