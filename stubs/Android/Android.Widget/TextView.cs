// Stands in for Android: android.widget.TextView and Button.
using Android.Content;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        public enum BufferType { Normal = 0, Spannable = 1, Editable = 2 }

        public TextView(Context context) : base(context) { }

        public string Text { get; set; } = "";

        /// <summary>
        /// Ignores the type, unlike Android.
        /// </summary>
        public void SetText(string text, BufferType type) => Text = text ?? "";
    }
}
