/*
 * Cross-platform view that holds the media URL and title to cast, and passes PerformClick on to an
 * attached handler.
 */
using Xamarin.Forms;

namespace ZalroDex {
    public class CastButton:View {

        public delegate void ClickDelegate();

        public ClickDelegate OnOpenSourceSelector;

        public string MediaUrl="";
        public string Title = "";

        public CastButton() {
        }

        public void PerformClick() {
            if (OnOpenSourceSelector != null)
                OnOpenSourceSelector();
        }
    }
}
