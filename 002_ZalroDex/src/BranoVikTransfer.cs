/*
 * Tracks whether any upload or download is active by polling the uploader and downloader
 * singletons every 350 ms on a background task. Each tick switches to the UI thread, raises a
 * HasTransfer change and calls every registered callback with (any, uploading, downloading).
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZalroDex
{
    public class BranoVikTransfer : INotifyPropertyChanged
    {
        /// <summary>
        /// Created on the first GetInstance call, and its constructor starts the polling loop.
        /// </summary>
        private static BranoVikTransfer singleton;

        public BranoVikUploader Uploader { get; private set; }
        public BranoVikDownloader Downloader { get; private set; }


        /// <summary>
        /// Each callback receives (any transfer, has upload, has download) and is called on the UI
        /// thread on every tick.
        /// </summary>
        List<Action<bool, bool, bool>> actions = new List<Action<bool, bool, bool>>();

        private bool hasUpload = false;
        private bool hasDownload = false;

        public event PropertyChangedEventHandler PropertyChanged;

        private BranoVikTransfer() 
        {
            Uploader = BranoVikUploader.GetInstance();
            Downloader = BranoVikDownloader.GetInstance();

            // The async void method returns at its first await, so the loop keeps running in the
            // background without being awaited.
            lookForChanges();
        }

        public static BranoVikTransfer GetInstance()
        {
            if (singleton == null) {
                singleton = new BranoVikTransfer();
            }
            return singleton;
        }

        public bool HasTransfer
        {
            get
            {
                return HasUploadOrDownload();
            }
        }

        public bool HasUploadOrDownload()
        {
            // Reads live counts rather than the polled fields, so the result is current between
            // ticks.
            return Uploader.UploadCount() > 0 || Downloader.GetDownloads().Count > 0;
        }


        async private void lookForChanges()
        {
            // The loop never exits, and it notifies on every tick even when neither flag changed.
            await Task.Run(async () => {

                while ( true )
                {
                    await Task.Delay( 350 );
                    bool newHasUpload = Uploader.UploadCount() > 0;
                    bool newHasDownload = Downloader.GetDownloads().Count > 0;

 
                    hasUpload = newHasUpload;
                    hasDownload = newHasDownload;

                    Device.BeginInvokeOnMainThread( () => {
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("HasTransfer"));
                    }

                    foreach (Action<bool, bool, bool> action in actions)
                    {
                            // A throwing callback is logged remotely and does not stop the other
                            // callbacks or the loop.
                            try
                            {
                                action(newHasUpload || newHasDownload, newHasUpload, newHasDownload);
                            }
                            catch (Exception ex)
                            {
                                BranoVikClientController.DistantLog(ex);
                            }
                    }

                    });



                }

            });
        }


        public void OnHasUploadOrDownloadsChanged(Action<bool, bool, bool> action)
        {
            actions.Add(action);

            // Runs at once with the current state on the caller's thread, so the subscriber does
            // not wait for the next tick.
            action(HasUploadOrDownload(), Uploader.UploadCount() > 0, Downloader.GetDownloads().Count > 0);
        }

        public void removeAction(Action<bool, bool, bool> action)
        {
            // Matches by delegate equality, so pass the same delegate that was registered.
            actions.Remove(action);
        }



    }
}
