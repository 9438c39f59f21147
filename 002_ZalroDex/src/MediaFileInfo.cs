/*
 * Plain data holder describing one media file: its URL, file name, MIME type, unsigned size, and
 * creation and modification times with offsets.
 */
using System;

namespace ZalroDex
{
    public class MediaFileInfo
    {
        public string Url { get; set; }
        public string Filename { get; set; }
        public string MimeType { get; set; }
        public UInt64 Size { get; set; }
        public DateTimeOffset CreationDate { get; set; }
        public DateTimeOffset ModificationDate { get; set; }
    }
}
