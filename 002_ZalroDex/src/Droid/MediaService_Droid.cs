/*
 * Queries Android's MediaStore files table for images and videos, turns rows into MediaFileInfo
 * records, copies byte ranges of files into temporary chunk files, and checks or requests storage
 * permissions, all behind IMediaService registered with the Xamarin.Forms DependencyService.
 * Counting and date-based listing share the static Selection filter plus a date_modified bound.
 * GetFileInfo looks up a single path and builds the record through FromCursor. CreateChunk is
 * called by the upload service for each piece it sends. Every query opens a cursor on the
 * application context's ContentResolver and closes it before returning.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Collections.Generic;
using Android.Content;
using Android.Database;
using System.Linq;
using Environment = Android.OS.Environment;
using Android.OS;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using ExoPlayer.Core.Offline;
using static ZalroDex.Droid.UploadManager;
using Newtonsoft.Json;
using Android.Provider;
using Java.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using Android.Webkit;

[assembly: Xamarin.Forms.Dependency(typeof(ZalroDex.Droid.MediaService_Droid))]

namespace ZalroDex.Droid
{
    public class MediaService_Droid : IMediaService
    {
        /// <summary>
        /// The "external" files table spans all media types; MediaTypeSelection narrows queries to
        /// images and videos.
        /// </summary>
        private static Android.Net.Uri StorageUri = MediaStore.Files.GetContentUri("external");
        // Projection and where clause for querying the content resolver or cursor.
        private static readonly string[] ProjectionData =
            {
                Android.Provider.MediaStore.Files.FileColumns.Data
            };

        /// <summary>
        /// Columns FromCursor reads: path, size and the two timestamps, though FromCursor takes the
        /// size from the file on disk instead of this column.
        /// </summary>
        private static readonly string[] ProjectionAll =
        {

                Android.Provider.MediaStore.Files.FileColumns.Data,

                Android.Provider.MediaStore.Files.FileColumns.Size,

                Android.Provider.MediaStore.Files.FileColumns.DateAdded,

                Android.Provider.MediaStore.Files.FileColumns.DateModified
        };

        private bool isAuthorized;

        public bool IsAuthorized { get => this.isAuthorized; }

        /// <summary>
        /// Root that FromCursor strips from the front of each path.
        /// </summary>
        private static readonly string StoragePath = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
        /// <summary>
        /// Matches rows whose media_type is image or video, with the enum values written as
        /// integers into the SQL.
        /// </summary>
        private static readonly string MediaTypeSelection = String.Format("{0} = {1} or {2} = {3}", MediaStore.Files.FileColumns.MediaType, (int)MediaType.Image, MediaStore.Files.FileColumns.MediaType, (int)MediaType.Video);
        private static readonly string CameraPathSelection = string.Format("{0} like {1}", MediaStore.Files.FileColumns.Data, DatabaseUtils.SqlEscapeString(System.IO.Path.Combine(StoragePath, Android.OS.Environment.DirectoryDcim) + "%"));
        private static readonly string MediaPathSelectionFormat = "{0} like {1}";

        /// <summary>
        /// The second clause is always true, so Selection filters on media type alone; callers
        /// append further "and" conditions to it.
        /// </summary>
        private static readonly string Selection = string.Format("({0}) and ({1})", MediaTypeSelection, "1=1");
        private static readonly string[] SelectionArgs = null;
        /// <summary>
        /// Date added is the sort column; each query sets ascending order itself.
        /// </summary>
        private static readonly string SortOrder = MediaStore.Files.FileColumns.DateAdded;

        /// <summary>
        /// Counts matching images and videos by stepping through every row of the cursor; a null
        /// cursor counts as zero.
        /// </summary>
        public int CountFiles(DateTimeOffset fromDate)
        {
            ContentResolver cr = Android.App.Application.Context.ContentResolver;
            // date_modified is compared in whole Unix seconds and strictly, so a fromDate at Unix
            // second 5000 admits rows modified at 5001 and later, not at 5000.
            string selection = Selection + String.Format(" and {0} > {1}", MediaStore.Files.FileColumns.DateModified, fromDate.ToUnixTimeSeconds());
            ICursor cursor = cr.Query(StorageUri, ProjectionData, selection, SelectionArgs, "");
            if (cursor == null)
                return 0;
            int counter = 0;
            while (cursor.MoveToNext())
            {
                counter++;
            }
            cursor.Close();
            return counter;
        }

        /// <summary>
        /// Returns paths of images and videos modified after fromDate, oldest added first, or null
        /// when the query yields no cursor.
        /// </summary>
        public string[] GetFileFromDate(DateTimeOffset fromDate, int limit = 100)
        {
            ContentResolver cr = Android.App.Application.Context.ContentResolver;
            string selection = Selection + String.Format(" and {0} > {1}", MediaStore.Files.FileColumns.DateModified, fromDate.ToUnixTimeSeconds());
            ICursor cursor;
            // From API 26 the limit, sort and selection go in a query Bundle, where direction 0 is
            // ascending. Older versions use the plain query, which sorts ascending but applies no
            // limit, so every matching row is returned.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                Bundle queryArgs = new Bundle();
                queryArgs.PutInt(ContentResolver.QueryArgLimit, limit);
                queryArgs.PutInt(ContentResolver.QueryArgSortDirection, 0);
                queryArgs.PutStringArray(ContentResolver.QueryArgSortColumns, new string[] { SortOrder });
                queryArgs.PutString(ContentResolver.QueryArgSqlSelection, selection);
                queryArgs.PutStringArray(ContentResolver.QueryArgSqlSelectionArgs, SelectionArgs);
                cursor = cr.Query(StorageUri, ProjectionData, queryArgs, null);
            }
            else
            {
                cursor = cr.Query(StorageUri, ProjectionData, selection, SelectionArgs, SortOrder + " ASC");
            }
            if (cursor == null)
                return null;

            var data = new List<string>();
            while (cursor.MoveToNext())
            {
                // Only the data column is projected, so this index points at the path column on
                // every row.
                var colindex = cursor.GetColumnIndex(MediaStore.Images.ImageColumns.Data);
                var path = cursor.GetString(colindex);
                data.Add(path);
            }
            cursor.Close();

            return data.ToArray();
        }

        /// <summary>
        /// Expects a cursor already positioned on a row that holds ProjectionAll's columns.
        /// </summary>
        private static MediaFileInfo FromCursor(ICursor cursor)
        {
            string data = cursor.GetString(cursor.GetColumnIndex(Android.Provider.MediaStore.Files.FileColumns.Data));
            // Drops StoragePath and the following separator; for example
            // "/storage/emulated/0/DCIM/a.jpg" with root "/storage/emulated/0" gives "DCIM/a.jpg".
            // The path is assumed to start with StoragePath.
            string url = data.Substring(StoragePath.Length + 1);
            long dateAdded = cursor.GetLong(cursor.GetColumnIndex(MediaStore.Files.FileColumns.DateAdded));
            long dateModified = cursor.GetLong(cursor.GetColumnIndex(MediaStore.Files.FileColumns.DateModified));
            // Filename prefixes the base name with the local date-added time, as in "yyyy-MM-dd
            // HH:mm:ss-a.jpg", so files sharing a name but added at different times get distinct
            // names; Size reads the file on disk, which must still exist.
            return new MediaFileInfo
            {
                Url = data,
                Filename = DateTimeOffset.FromUnixTimeSeconds(dateAdded).LocalDateTime.ToString("yyyy-MM-dd HH:mm:ss-") + System.IO.Path.GetFileName(url),
                MimeType = GetMimeType(url),
                Size = (ulong)new FileInfo(data).Length,
                CreationDate = DateTimeOffset.FromUnixTimeSeconds(dateAdded),
                ModificationDate = DateTimeOffset.FromUnixTimeSeconds(dateModified)
            };
        }

        /// <summary>
        /// Lower-cases the name so the extension lookup also matches suffixes such as .JPG; an
        /// unknown extension yields null, which MakeUploadRequest replaces with
        /// application/octet-stream.
        /// </summary>
        private static string GetMimeType(string fileName)
        {
            return MimeTypeMap.Singleton.GetMimeTypeFromExtension(MimeTypeMap.GetFileExtensionFromUrl(fileName.ToLower()));
        }

        /// <summary>
        /// Looks up one file by its full path, quoted by SqlEscapeString for the LIKE clause;
        /// returns null when there is no cursor or no row.
        /// </summary>
        public MediaFileInfo GetFileInfo(string localUrl)
        {
            ContentResolver cr = Android.App.Application.Context.ContentResolver;
            string selection = string.Format(MediaPathSelectionFormat, MediaStore.Files.FileColumns.Data, DatabaseUtils.SqlEscapeString(localUrl));
            ICursor cursor = cr.Query(StorageUri, ProjectionAll, selection, null, null);
            if (cursor == null)
                return null;
            // A path with no row in the media table gives null, as a null cursor does.
            if (!cursor.MoveToFirst())
            {
                cursor.Close();
                return null;
            }
            MediaFileInfo info = FromCursor(cursor);
            cursor.Close();
            return info;
        }

        public async Task<bool> StartUploadListener()
        {
            return true;
        }

        /// <summary>
        /// Copies length bytes from start into a new temp file; the default length copies the rest
        /// of the file.
        /// </summary>
        public MediaChunk CreateChunk(string url, ulong start, ulong length = ulong.MaxValue)
        {
            // The GUID name together with FileMode.CreateNew gives each chunk its own temp file;
            // the path is returned to the caller, who owns the file from then on.
            var tempFilename = Guid.NewGuid().ToString();
            var destFilePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), tempFilename);
            using (var src = new System.IO.FileStream(url, System.IO.FileMode.Open))
            using (var dst = new System.IO.FileStream(destFilePath, System.IO.FileMode.CreateNew))
            {
                // Clamps the length to the bytes left after start; for example a 150000-byte file
                // with start 122880 and length 61440 gives min(61440, 27120) = 27120. The whole
                // chunk is held in one buffer of that size.
                length = Math.Min(length, (ulong)(src.Length - (long)start));
                var buffer = new byte[length];
                src.Seek((long)start, SeekOrigin.Begin);
                // Read may return fewer bytes than requested, so length becomes the count actually
                // read, and that count is what Size reports.
                length = (ulong)src.Read(buffer, 0, (int)length);
                dst.Write(buffer, 0, (int)length);
            }

            return new MediaChunk
            {
                Path = destFilePath,
                Size = length
            };
        }

        /// <summary>
        /// Reports all-files access; below API 23, and whenever the check throws, it reports true.
        /// </summary>
        public bool IsExternalStorageManager()
        {
            try
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                {
                    return Android.OS.Environment.IsExternalStorageManager;
                }
            }
            catch (Exception ex)
            {

            }
            return true;
        }

        public bool SetExternalStorageManager()
        {
            // Opens the system settings screen where the user grants all-files access.
            var intent = new Android.Content.Intent("android.settings.MANAGE_ALL_FILES_ACCESS_PERMISSION");

            Xamarin.Essentials.Platform.CurrentActivity.StartActivityForResult(intent, 3);

            // StartActivityForResult returns at once, so this reflects the status before the user
            // acts on the screen; request code 3 goes to the current activity's result callback.
            return IsExternalStorageManager();
        }

        /// <summary>
        /// Runtime permissions start at API 23, so older versions return true at once. Otherwise
        /// read and write are each requested only when not already granted.
        /// </summary>
        public async Task<bool> RequestAuthorization()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.M)
            {
                return true;
            }

            var statusR = await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.StorageRead>();
            var statusW = await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.StorageWrite>();
            if (statusR != Xamarin.Essentials.PermissionStatus.Granted)
            {
                statusR = await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.StorageRead>();

            }
            if (statusW != Xamarin.Essentials.PermissionStatus.Granted)
            {
                statusW = await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.StorageWrite>();
            }

            // Returns true only when both read and write are granted.
            if (statusR == Xamarin.Essentials.PermissionStatus.Granted && statusW == Xamarin.Essentials.PermissionStatus.Granted)
            {
                return true;
            }
            return false;
        }

        public Action<string> NewFileAdded { get; set; }

    }
}
