// Stands in for Android: android.provider.MediaStore; its files table lists the images and videos under <device>/sdcard/DCIM.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Webkit;

namespace Android.Provider
{
    public static class MediaStore
    {
        public static class MediaColumns
        {
            public const string Id = "_id";
            public const string Data = "_data";
            public const string DisplayName = "_display_name";
            public const string Size = "_size";
            public const string MimeType = "mime_type";
            public const string DateAdded = "date_added";
            public const string DateModified = "date_modified";
            public const string DateTaken = "datetaken";
        }

        public static class Files
        {
            public static class FileColumns
            {
                public const string Id = MediaColumns.Id;
                public const string Data = MediaColumns.Data;
                public const string Size = MediaColumns.Size;
                public const string DateAdded = MediaColumns.DateAdded;
                public const string DateModified = MediaColumns.DateModified;
                public const string MediaType = "media_type";
            }

            public static Android.Net.Uri GetContentUri(string volumeName) => Android.Net.Uri.Parse("content://media/" + volumeName + "/file");

            static readonly string[] columns = { MediaColumns.Id, MediaColumns.Data, MediaColumns.DisplayName, MediaColumns.Size, MediaColumns.MimeType, FileColumns.MediaType, MediaColumns.DateAdded, MediaColumns.DateModified, MediaColumns.DateTaken };

            // The media scanner's view: one row per image or video file found under DCIM; dates in Unix seconds (date taken in ms).
            internal static (string[], IEnumerable<Dictionary<string, object>>) Rows()
            {
                var rows = new List<Dictionary<string, object>>();
                string dcim = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, Android.OS.Environment.DirectoryDcim);
                if (Directory.Exists(dcim))
                    foreach (string path in Directory.EnumerateFiles(dcim, "*", SearchOption.AllDirectories).OrderBy(p => p, StringComparer.Ordinal))
                    {
                        string mime = MimeTypeMap.Singleton.GetMimeTypeFromExtension(Path.GetExtension(path).TrimStart('.').ToLowerInvariant());
                        MediaType type = mime == null ? MediaType.None : mime.StartsWith("image/") ? MediaType.Image : mime.StartsWith("video/") ? MediaType.Video : MediaType.None;
                        // Audio and all other files get no row here, while Android's files table
                        // lists them with their own media type.
                        if (type == MediaType.None) continue;
                        var info = new FileInfo(path);
                        // Date added is the earlier of creation and last write, and date taken is
                        // the last write in ms; Android's scanner takes date taken from the file's
                        // own metadata.
                        DateTimeOffset modified = info.LastWriteTimeUtc, added = info.CreationTimeUtc < info.LastWriteTimeUtc ? info.CreationTimeUtc : info.LastWriteTimeUtc;
                        rows.Add(new Dictionary<string, object>
                        {
                            [MediaColumns.Id] = (long)rows.Count + 1,
                            [MediaColumns.Data] = path,
                            [MediaColumns.DisplayName] = info.Name,
                            [MediaColumns.Size] = info.Length,
                            [MediaColumns.MimeType] = mime,
                            [FileColumns.MediaType] = (int)type,
                            [MediaColumns.DateAdded] = added.ToUnixTimeSeconds(),
                            [MediaColumns.DateModified] = modified.ToUnixTimeSeconds(),
                            [MediaColumns.DateTaken] = modified.ToUnixTimeMilliseconds(),
                        });
                    }
                return (columns, rows);
            }
        }

        public static class Images
        {
            public static class ImageColumns
            {
                public const string Data = MediaColumns.Data;
            }
        }
    }

    public enum MediaType { None = 0, Image = 1, Audio = 2, Video = 3 }
}
