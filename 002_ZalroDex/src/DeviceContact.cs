/*
 * Holds one phone contact's name, e-mail, avatar and sent flag, and raises PropertyChanged after
 * each assignment so bound views refresh.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ZalroDex
{
    /// <summary>
    /// A contact of the phone, as listed by IContactsInformation and shown on the invite pages.
    /// </summary>
    public class DeviceContact : INotifyPropertyChanged
    {
        private string name;
        private string email;
        private string avatar;
        private bool emailSent;

        public string Name { get => name; set => Set(ref name, value); }
        public string Email { get => email; set => Set(ref email, value); }
        public string Avatar { get => avatar; set => Set(ref avatar, value); }
        public bool EmailSent { get => emailSent; set => Set(ref emailSent, value); }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name. The event is raised even when the
        /// new value equals the old one.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string property = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
