// Stand-in for Xamarin.Essentials' Launcher and Share: records what was opened or shared and answers as Android does when an app takes it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public abstract class FileBase
    {
        protected FileBase(string fullPath, string contentType = null)
        {
            FullPath = fullPath ?? throw new ArgumentNullException(nameof(fullPath));
            ContentType = contentType;
        }

        public string FullPath { get; }
        public string ContentType { get; }
    }

    public class ReadOnlyFile : FileBase
    {
        public ReadOnlyFile(string fullPath) : base(fullPath) { }
    }

    public class ShareFile : FileBase
    {
        public ShareFile(string fullPath, string contentType) : base(fullPath, contentType) { }
    }

    public class OpenFileRequest
    {
        public ReadOnlyFile File { get; set; }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }
        public ShareFile File { get; set; }
        public System.Drawing.Rectangle PresentationSourceBounds { get; set; }
    }

    public static class Launcher
    {
        // URIs as strings, files as full paths, in call order.
        public static readonly List<string> Opened = new List<string>();

        /// <summary>
        /// This stub always answers true and only records the URI. The library hands the URI to the
        /// system and answers false when no app can open it.
        /// </summary>
        public static Task<bool> TryOpenAsync(Uri uri)
        {
            if (uri == null) throw new ArgumentNullException(nameof(uri));
            lock (Opened) Opened.Add(uri.OriginalString);
            return Task.FromResult(true);
        }

        public static Task OpenAsync(OpenFileRequest request)
        {
            string path = request?.File?.FullPath ?? throw new ArgumentNullException(nameof(request));
            if (!System.IO.File.Exists(path)) throw new FileNotFoundException("File not found.", path);
            lock (Opened) Opened.Add(path);
            return Task.CompletedTask;
        }
    }

    public static class Share
    {
        public static readonly List<ShareFileRequest> Shared = new List<ShareFileRequest>();

        public static Task RequestAsync(ShareFileRequest request)
        {
            string path = request?.File?.FullPath ?? throw new ArgumentNullException(nameof(request));
            if (!System.IO.File.Exists(path)) throw new FileNotFoundException("File not found.", path);
            // No share sheet is shown here; the request is only recorded and the task completes at
            // once.
            lock (Shared) Shared.Add(request);
            return Task.CompletedTask;
        }
    }
}
