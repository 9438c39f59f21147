// Stands in for Android: android.widget.Toast; a shown toast is printed to the console.
using System;
using Android.Content;

namespace Android.Widget
{
    public class Toast : Java.Lang.Object
    {
        readonly string text;

        Toast(string text, ToastLength duration) { this.text = text; Duration = duration; }

        public ToastLength Duration { get; }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text, duration);

        public void Show() => Console.WriteLine("Toast: " + text);
    }

    public enum ToastLength { Short = 0, Long = 1 }
}
