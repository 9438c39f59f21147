/*
 * Holds one menu entry's display state and its navigation target. The setters of IconSource,
 * IsIconRound, TextColor and BackgroundColor raise PropertyChanged so that bound views refresh.
 * Title, the two icon sources, TargetType and TargetArgs are plain properties that raise nothing.
 * SetColors switches the entry between its selected and unselected looks.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace ZalroDex
{
    public class MenuItem : INotifyPropertyChanged
    {
        bool _IsIconRound;
        string _IconSource;
        Color _TextColor;
        Color _BackgroundColor;
        public string Title { get; set; }
        /// <summary>
        /// The icon path that SetColors copies into IconSource for the unselected look;
        /// IconSourceOn below is used for the selected one.
        /// </summary>
        public string IconSourceOff { get; set; }
        public string IconSourceOn { get; set; }
        public Type TargetType { get; set; }
        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged; the null check
        /// skips raising when there are no subscribers.
        /// </summary>
        public string IconSource
        {
            get { return _IconSource; }
            set
            {
                _IconSource = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IconSource"));
                }
            }
        }

        public bool IsIconRound
        {
            get { return _IsIconRound; }
            set
            {
                _IsIconRound = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsIconRound"));
                }
            }
        }
        /// <summary>
        /// Defaults to a function that returns a new empty array on each call, so callers get an
        /// empty array unless it is replaced.
        /// </summary>
        public Func<object[]> TargetArgs { get; set; } = () => new object[] { };

        public Color TextColor
        {
            get { return _TextColor; }
            set
            {
                _TextColor = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("TextColor"));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Color BackgroundColor
        {
            get { return _BackgroundColor; }
            set
            {
                _BackgroundColor = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("BackgroundColor"));
                }
            }
        }

        /// <summary>
        /// Sets three notifying properties in turn, so a bound cell receives three PropertyChanged
        /// events. The selected look uses fixed hex colours and IconSourceOn; the unselected look
        /// uses a transparent background, white text and IconSourceOff. If the chosen icon source
        /// was never set, IconSource becomes null.
        /// </summary>
        public void SetColors(bool isSelected)
        {
            if (isSelected)
            {
                BackgroundColor = Color.FromHex("0e2036");
                TextColor = Color.FromHex("f28900");
                IconSource = IconSourceOn;
            }
            else
            {
                BackgroundColor = Color.Transparent;
                TextColor = Color.White;
                IconSource = IconSourceOff;
            }
        }
    }
}
