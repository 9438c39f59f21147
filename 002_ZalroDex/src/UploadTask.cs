/*
 * Holds the state of one file upload, including local and distant URLs, session id, start offset,
 * retry count and chunk path, for Json.NET serialization, and raises change notifications when
 * progress is set.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;

namespace ZalroDex
{
    public class UploadTask : INotifyPropertyChanged
    {
        public MediaFileInfo File { get; set; }
        public string LocalUrl { get; set; } 
        public string DistantUrl { get; set; }

        [JsonIgnore]
        private double progress = 0;
        public double Progress { 
            get
            {
                return this.progress;
            }
            set
            {
                this.progress = value;
                // Raises the notification on every assignment, even when the value is unchanged.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Progress)));
            }
        }
        public string SessionId { get; set; }
        public ulong Start { get; set; } = 0;
        public uint Retry { get; set; } = 0;
        public string ChunkFilePath { get; set; }

        /// <summary>
        /// Excluded from JSON, so it is null after deserialization.
        /// </summary>
        [JsonIgnore]
        public object Handle { get; set; }

        public T GetHandleAs<T>() where T: class
        {

            if (Handle != null)
            {
                // The as cast yields null when Handle is not a T.
                return Handle as T;
            }

            return null;
            
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
