using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Android.Media;
using Android.Provider;
using Newtonsoft.Json;
using Refractored.XamForms.PullToRefresh;
using Translation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZalroDex
{
	public class BranoVikUploader : INotifyPropertyChanged
	{
		public delegate void ChangedEventHandler(  bool isStarted );  // delegate
		private class Times
		{
			public DateTimeOffset LastUploadedTime { get; set; }
			public DateTimeOffset LastQueuedTime { get; set; }
		}
		
		private static BranoVikUploader singleton = null;
		private readonly IFileStorage fs;
		private readonly NetworkStatus network;
		private readonly IUploadService uploadService;
		private readonly IMediaService mediaService;
		/// <summary>
		/// Constructor
		/// Gather the services
		/// </summary>
		private BranoVikUploader()
		{
			fs = DependencyService.Get<IFileStorage>();
			network = new NetworkStatus();
			uploadService = DependencyService.Get<IUploadService>();
			uploadService.SetHandler( this );
			uploadService.AllowsCellularAccess( !BranovikApp.options.uploadOverWifiOnly );
			mediaService = DependencyService.Get<IMediaService>();
			estimatedCount = 0;

			// We should have things to upload while we are not trying to start uploading.
			LookForChanges();
		}
		/// <summary>
		/// Keep going later.
		/// </summary>
		async void LookForChanges()
		{
			await Task.Run( async () =>
			{
				while ( true )
				{
					// Polls every 15 seconds, and syncs only once the upload queue is empty; the
					// loop never ends.
					await Task.Delay( 15000 );
					if ( UploadCount() == 0 )
					{
						synchronizeMore();
					}
				}
			} );
		}
		/// <summary>
		/// When uploader has not been started, send message to start now or more or not at all. If more, DO NOT use lastUploadedTime
		/// </summary>
		/// <param name="p"></param>
		public async void DisplayFirstTimePopup( Xamarin.Forms.Page p )
		{
			if ( IsFirstLaunch() && !BranoVikClientController.GetInstance().me.IsOverloaded() )
			{
				// The popup shows again until autoUploadSet is saved; any answer, including
				// dismissing the sheet, counts as "do not save" and stops it reappearing.
				var action = await p.DisplayActionSheet( BranoVikLoc.AskSavePopupTitle, BranoVikLoc.ActionDoNotSave, null, BranoVikLoc.ActionSaveAll, BranoVikLoc.actionSaveFromNow );
				BranovikApp.options.autoUploadSet = true;
				if ( action == BranoVikLoc.ActionSaveAll )
				{
					// A null start date means every item on the device is queued.
					BranovikApp.options.uploadFromDate = null;
				}
				else if ( action == BranoVikLoc.actionSaveFromNow )
				{
					BranovikApp.options.uploadFromDate = DateTimeOffset.Now;
				}
				else
				{
					await BranovikApp.options.Save( BranoVikClientController.GetInstance().me.login );
					return;
				}
				await SettingsPage.SetWritePermissions( Xamarin.Forms.Application.Current.MainPage );
				BranovikApp.options.autoUpload = true;
				await BranovikApp.options.Save( BranoVikClientController.GetInstance().me.login );
				this.Start( BranovikApp.options.uploadFromDate );
			}
		}

		/// <summary>
		/// Synchronize a list of files and enqueue them
		/// </summary>
		/// <returns>-1 if synchro has been interrupted by the user, otherwise the number of enqueued files</returns>
		private async Task<int> Sync()
		{
			return await Task.Run( async () =>
			{
				int count = 0;
				string[] files = new string[0];
				var currentLimit = 0;
				var downloadedFiles = BranoVikDownloader.GetInstance().GetDownloadedFiles();

				// stop query if there is nothing to upload.
				do
				{
					currentLimit += limit;
					files = mediaService.GetFileFromDate( lastQueuedTime, currentLimit );
					foreach ( string file in files )
					{
						// Returns -1 when stopped mid-sync, so the caller stops the uploader.
						if ( !isStarted )
						{
							return -1;
						}
						// Skips files the downloader wrote and the last file of the previous sync,
						// so neither is sent twice.
						if ( !downloadedFiles.Contains( file ) && file != lastUploadedFile ) // avoid uploading twice
						{
							// Android generates 2 photoUploaded event back to back so, let erase the other one.
							await Task.Delay( 250 );
							// The upload is not awaited, so count is the number of uploads
							// scheduled, not finished.
							Xamarin.Forms.Device.BeginInvokeOnMainThread( async () =>
							{
								try
								{
									await this.UploadFile( file );
								}
								catch ( Exception e )
								{
									BranoVikClientController.DistantLog( e );
								}
							} );
							count++;
						}
					}
					// Widens the query by 16 each pass (16, 32, 48...) while every file returned
					// was skipped and the page was full; a short page means no files are left.
					if ( count == 0 && files.Length != currentLimit )
					{
						break;
					}
				}
				while ( count == 0 && files.Length == currentLimit );
				if ( files.Length != 0 )
				{
					// The last file of the final page is kept, so the next sync skips it.
					lastUploadedFile = files[ files.Length - 1 ];
				}
				// Example: CountFiles returns 100 and a full page of 16 came back, so the estimate
				// is 84; later syncs only subtract.
				if ( files.Length >= limit && estimatedCount == 0 )
				{
					// Compute this number once only and let app update this number from now on
					estimatedCount = mediaService.CountFiles( lastQueuedTime ) - files.Length;
				}
				else
				{
					estimatedCount = Math.Max( 0, estimatedCount - files.Length );
				}

				return count;
			} );
		}
		/// <summary>
		/// Singleton
		/// </summary>
		/// <returns></returns>
		public static BranoVikUploader GetInstance()
		{
			if ( singleton == null )
			{
				singleton = new BranoVikUploader();
			}
			return singleton;
		}
		/// <summary>
		/// Start fetching and uploading photos. This starts the firsts and will start synchro
		/// </summary>
		public void Start( DateTimeOffset? since = null )
		{
			if ( isStarted || BranoVikClientController.GetInstance().me.IsOverloaded() )
			{
				return;
			}
			// Listeners are told about the start before isStarted is set.
			this.StartStopChanged?.Invoke( true );
			isStarted = true;
			if ( since != null )
			{
				this.lastUploadedTime = since.Value;
				this.lastQueuedTime = since.Value;
			}
			else
			{
				this.lastUploadedTime = DateTimeOffset.MinValue;
				this.lastQueuedTime = DateTimeOffset.MinValue;
			}
			estimatedCount = 0;
			// If the listener cannot start, auto upload is switched off rather than retried.
			mediaService.StartUploadListener().ContinueWith( b =>
			{
				if ( b.Result )
				{
					// avoid synchronization if the service has to obtain permissions
					synchronizeMore();
				}
				else
				{
					doStop();
					BranovikApp.options.autoUpload = false;
				}
			} );
		}

		/// <summary>
		/// Synchronize more
		/// </summary>
		public void synchronizeMore()
		{
			if ( !isStarted )
			{
				return;
			}

			// Does nothing while more than 32 uploads are pending.
			if ( uploadService.UploadCount() > 2 * limit )
			{
				return;
			}
			DateTime syncTime = DateTime.Now;


			var task = this.Sync();

			task.ContinueWith( t =>
			{
				if ( t.IsFaulted )
				{
					this.Stop();
				}
				else
				{
					if ( ( t.Result == -1 ) )
					{
						this.Stop(); // This was stop from user.
					}
					else if ( t.Result < limit && mediaService.NewFileAdded == null ) // we have all files up to date
					{
						mediaService.NewFileAdded = async ( file ) =>
						{
							try
							{
								await this.UploadFile( file );
							}
							catch ( Exception e )
							{
								BranoVikClientController.DistantLog( e );
							}
						};
					}
				}

				// Nothing was enqueued, so everything up to the start of this sync counts as
				// uploaded.
				if ( !t.IsFaulted && t.Result == 0 )
				{
					this.lastUploadedTime = syncTime;
					SaveTimes();
				}
			} );
		}
		/// <summary>
		/// Stop fetching and uploading photos
		/// </summary>
		public void Stop()
		{
			if ( !isStarted )
			{
				return;
			}
			doStop();
			this.StartStopChanged?.Invoke( false );
		}
		private void doStop()
		{
			isStarted = false;
			mediaService.NewFileAdded = null;
			uploadService.Clear();
			// Rewinds the queue marker to the last confirmed upload, so queued but unsent files
			// are picked up again on the next start.
			this.lastQueuedTime = this.lastUploadedTime;
			SaveTimes();
		}
		/// <summary>
		/// Get the number of upload pending tasks to be uploaded
		/// </summary>
		/// <returns></returns>
		public int UploadCount()
		{
			return uploadService.UploadCount();
		}
		/// <summary>
		/// Get the number of upload pending tasks to be uploaded
		/// </summary>
		/// <returns></returns>
		public int EstimatedUploadCount()
		{
			return Math.Max( 0, this.estimatedCount ) + Math.Max( 0, uploadService.UploadCount() );
		}

		/// <summary>
		/// Upload a local media file
		/// </summary>
		/// <param name="localUrl"></param>
		/// <returns></returns>
		private async Task UploadFile( string localUrl )
		{
			if ( uploadService == null )
			{
				throw new Exception( "You must login the BranoVikUploader first" );
			}
			MediaFileInfo file = mediaService.GetFileInfo( localUrl );
			if ( file == null )
			{
				throw new Exception( "File not found" );
			}
			var ctrl = BranoVikClientController.GetInstance();
			// mdate is sent as seconds since the Unix epoch (UTC) of the creation time.
			string nodeHost = await ctrl.GetUploadUrl( file.Filename, ctrl.me.node );
			string key = BranoVikCrypto.GetUserKey( ctrl.me.id );
			string bearer = BranoVikClientController.GetInstance().GetOAuth2Token();
			double f_ctime = ( file.CreationDate.UtcDateTime.Subtract( new DateTime( 1970, 1, 1 ) ) ).TotalSeconds;
			UploadTask task = new UploadTask
			{
				LocalUrl = file.Url.StartsWith( "file://", StringComparison.CurrentCulture ) ? file.Url: localUrl,
				File = file,
				Progress = 0.0,
				Retry = 0,
				SessionId = string.Format( "{0}-{1:X10}", BranoVikClientController.GetInstance().me.id, new Random().Next( 0x1000000 ) ).ToLower(),
				DistantUrl = string.Format( "https:{0}{1}&mergePolicy=override&access_token={2}&b={3}&p={4}&mdate={5}", nodeHost, Uri.EscapeDataString( key ), Uri.EscapeDataString( bearer ), Uri.EscapeDataString( BranoVikLoc.UploadFolderName ), Uri.EscapeDataString( BranovikApp.DeviceName + "/" + file.CreationDate.LocalDateTime.ToString( "yyyy-MM (MMMM)" ) ), f_ctime )
			};
			// Moves the next query start half a second past this file's creation time.
			this.lastQueuedTime = file.CreationDate.AddMilliseconds( 500 );
			this.uploadService.Enqueue( task );
			SaveTimes();
		}
		/// <summary>
		/// Cancel an upload
		/// </summary>
		/// <param name="task"></param>
		public void CancelUpload( UploadTask task )
		{
			this.uploadService.Dequeue( task );
		}
		/// <summary>
		/// Set network accessibility
		/// </summary>
		/// <param name="allows"></param>
		public void AllowsCellularAccess( bool allows )
		{
			this.uploadService.AllowsCellularAccess( allows );
		}
		/// <summary>
		/// Event Handler
		/// </summary>
		/// <param name="task"></param>
		/// <param name="data"></param>
		public void OnUploadFinished( UploadTask task, string data )
		{
			if ( data == null )
			{
				this.Retry( task );
				return;
			}
			try
			{

				BranoVikError error = JsonConvert.DeserializeObject<BranoVikError>( data );
				if ( !string.IsNullOrEmpty( error.errorStr ) && !string.IsNullOrEmpty( error.scope ) )
				{
					// The storage limit stops all uploads and offers an upgrade on the top page.
					if ( error.scope == "Limit::maxStorage" )
					{
						this.doStop();
						this.PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( "CurrentUpload" ) );
						Device.BeginInvokeOnMainThread( () =>
						{
							BranovikApp.Instance.execOnMasterDetailPage( async ( obj ) =>
							 {
								 try
								 {
									 if ( obj.Detail == null || obj.Detail.Navigation.NavigationStack.Count == 0 )
									 {
										 return;
									 }
									 var nav = obj.Detail.Navigation;
									 var page = nav.NavigationStack[ nav.NavigationStack.Count - 1 ];
									 // The Cancel text is the accept button and OK is the cancel
									 // button, so choosing OK returns false and opens the purchase
									 // page.
									 if ( !await page.DisplayAlert( BranoVikLoc.NoMoreStorageSpace, BranoVikLoc.UpgradeAccount, BranoVikLoc.Cancel, BranoVikLoc.OK ) )
									 {
										 await page.Navigation.PushAsync( new BuyPage() );
									 }
								 }
								 catch ( Exception e )
								 {
									 BranoVikClientController.DistantLog( e );
								 }
							 } );
						} );
						return;
					}
					else if ( error.scope != "file::forbidden" )
					{
						this.Retry( task );
						return;
					}
				}
			}
			catch ( Exception )
			{
				// not an error data
			}
			try
			{
				// A JSON node array means the upload completed.
				BranoVikNode[] result = JsonConvert.DeserializeObject<BranoVikNode[]>( data );
				this.lastUploadedTime = task.File.CreationDate.AddMilliseconds( 500 );
				this.SaveTimes();
				// Refills the queue when it drops to 5 or empties.
				if ( uploadService.UploadCount() == 5 || uploadService.UploadCount() == 0 )
				{
					// most probable
					synchronizeMore();
				}
				this.OnUploadProgress( task, 1.0 );
				this.PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( "CurrentUpload" ) );
			}
			catch ( Exception e )
			{
				// A non-JSON reply is read as "start-end/total". Example: "0-1048575/5000000"
				// resumes from byte 1048576; a nonzero start restarts the upload.
				string[] rangeParts = data.Split( '-', '/' );
				if ( rangeParts.Length != 3 || !UInt32.TryParse( rangeParts[ 0 ], out uint start ) || !UInt32.TryParse( rangeParts[ 1 ], out uint end ) || !UInt32.TryParse( rangeParts[ 2 ], out uint total ) )
				{
					this.Retry( task );
					return;
				}
				if ( start != 0 )
				{
					this.Retry( task );
				}
				else
				{
					uploadService.Enqueue( task, end+1 );
				}
				this.PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( "CurrentUpload" ) );
			}
		}

		/// <summary>
		/// Event Handler
		/// </summary>
		/// <param name="task"></param>
		/// <param name="data"></param>
		public void OnUploadProgress( UploadTask task, double data )
		{
			this.CurrentUpload = task;
			// Progress is written onto the task, which becomes the current upload.
			this.CurrentUpload.Progress = data;
		}

		/// <summary>
		/// Retry an upload file
		/// </summary>
		/// <param name="task"></param>
		private void Retry( UploadTask task )
		{
			// Do not retry more than 3 times
			if ( task.Retry >= 3 )
			{
				return;
			}
			// A retry always restarts from byte 0 with a new session id.
			task.Start = 0;
			task.Retry++;
			task.SessionId = string.Format("{0}-{1:X10}", BranoVikClientController.GetInstance().me.id, new Random().Next( 0x1000000 ) ).ToLower();
			uploadService.Enqueue( task );
			this.PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( "CurrentUpload" ) );
		}

		/// <summary>
		/// Check if this is the first time the account has been thing to save photos
		/// </summary>
		/// <returns></returns>
		private bool IsFirstLaunch()
		{
			return !BranovikApp.options.autoUploadSet;
		}
		/// <summary>
		/// public observables for xaml bindings
		/// </summary>
		public UploadTask CurrentUpload
		{
			get
			{
				return currentUpload;
			}
			set
			{
				currentUpload = value;
				PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( "CurrentUpload" ) );
			}
		}
		[Newtonsoft.Json.JsonIgnore]
		private UploadTask currentUpload;
		public event PropertyChangedEventHandler PropertyChanged;

		public event ChangedEventHandler StartStopChanged;
		private DateTimeOffset lastUploadedTime;
		private DateTimeOffset lastQueuedTime;
		private bool isStarted;
		private int estimatedCount;
		private string lastUploadedFile;
		private static readonly int limit = 16;

		private void SaveTimes()
		{
			try
			{
				if ( BranoVikClientController.GetInstance().me == null )
				{
					return;
				}
				// Only the confirmed upload time is saved, so a restart resumes from the last
				// finished file; nothing is saved without a logged-in user.
				BranovikApp.options.uploadFromDate = this.lastUploadedTime;
				AsyncHelper.execAsync( async ( x ) =>
				 {
					 await BranovikApp.options.Save( BranoVikClientController.GetInstance().me.login );
				 }, null );
			}
			catch ( Exception e )
			{
				BranoVikClientController.DistantLog( e );
			}
		}
	}
}
