// Stand-in for Plugin.Clipboard (Xam.Plugins.Clipboard): keeps the copied text in this process.
namespace Plugin.Clipboard
{
    public static class CrossClipboard
    {
        public static ClipboardImplementation Current { get; } = new ClipboardImplementation();
    }

    public class ClipboardImplementation
    {
        volatile string text;
        public void SetText(string text) => this.text = text;
    }
}
