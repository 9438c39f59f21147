/*
 * Holds one shared lookup table from icon-style type names to a short icon category such as "pdf",
 * "archive" or "music". The table is filled once, in the private constructor, on the first call to
 * GetInstance, and every later call returns that same instance and dictionary. Keys write a MIME
 * type with a hyphen where the slash would be, alongside prefixed variants such as
 * "gnome-mime-..." and bare words like "zip". A caller holding "application/pdf" therefore has to
 * rewrite it as "application-pdf" before looking it up. Many keys share one value, and the values
 * are category names rather than file names.
 */
using System.Collections.Generic;
using Translation;

namespace ZalroDex
{
    public class BranoVikData
    {
        /// <summary>
        /// Created by GetInstance on first use and null until then.
        /// </summary>
        private static BranoVikData singleton = null;
        /// <summary>
        /// Uses a plain null check: the first call runs the constructor and fills the table, and
        /// later calls return the stored object. If the constructor throws, the assignment never
        /// happens, so singleton stays null and the next call builds the table again from scratch.
        /// </summary>
        public static BranoVikData GetInstance()
        {
            if(singleton == null)
            {
                singleton = new BranoVikData();
            }
            return singleton;
        }

        /// <summary>
        /// Public, mutable and shared by everyone who calls GetInstance, so an entry added or
        /// removed by one caller is seen by all of them. Lookups use the default ordinal,
        /// case-sensitive comparer, so "Application-pdf" does not match "application-pdf". Indexing
        /// with a missing key throws KeyNotFoundException, so unknown types need TryGetValue or
        /// ContainsKey.
        /// </summary>
        public Dictionary<string, string> iconByMimeType = new Dictionary<string, string>();

        /// <summary>
        /// Add throws ArgumentException on a repeated key, so each key may appear only once in this
        /// list; a duplicate would make the first GetInstance call fail. The order of the Add calls
        /// has no effect on lookups, and the grouping below only helps readers.
        /// </summary>
        private BranoVikData()
        {
            // Database files map to "database", covering Access, OpenDocument and SQLite
            // databases, the openofficeorg3 database names and SQL text.
            iconByMimeType.Add("application-vnd.ms-access", "database");
            iconByMimeType.Add("application-vnd.oasis.opendocument.database", "database");
            iconByMimeType.Add("application-x-sqlite2", "database");
            iconByMimeType.Add("application-x-sqlite3", "database");
            iconByMimeType.Add("openofficeorg3-database", "database");
            iconByMimeType.Add("openofficeorg3-oasis-database", "database");
            iconByMimeType.Add("text-x-sql", "database");
            // Plain tar maps to its own "tar" category. Compressed tar variants further down, such
            // as gzip, bzip or compress tar, go to "archive" instead.
            iconByMimeType.Add("application-x-tar", "tar");
            iconByMimeType.Add("folder_tar", "tar");
            iconByMimeType.Add("gnome-mime-application-x-tar", "tar");
            iconByMimeType.Add("tar", "tar");
            // Windows and DOS executables and their thumbnailer names map to "exe". Other
            // executables use the separate "exec" category further down.
            iconByMimeType.Add("application-x-msdownload", "exe");
            iconByMimeType.Add("gnome-exe-thumbnailer-generic", "exe");
            iconByMimeType.Add("gnome-exe-thumbnailer-template", "exe");
            iconByMimeType.Add("application-x-ms-dos-executable", "exe");
            iconByMimeType.Add("application-x-dosexec", "exe");
            iconByMimeType.Add("gnome-exe-thumbnailer-generic-x", "exe");
            iconByMimeType.Add("gnome-mime-application-x-ms-dos-executable", "exe");
            // Vector drawings map to "vectoriel", covering SVG, Illustrator, OpenDocument and
            // StarOffice drawings and the office drawing aliases.
            iconByMimeType.Add("application-illustrator", "vectoriel");
            iconByMimeType.Add("application-vnd.oasis.opendocument.graphics", "vectoriel");
            iconByMimeType.Add("application-vnd.sun.xml.draw", "vectoriel");
            iconByMimeType.Add("gnome-mime-application-vnd.oasis.opendocument.graphics", "vectoriel");
            iconByMimeType.Add("gnome-mime-application-vnd.oasis.opendocument.image", "vectoriel");
            iconByMimeType.Add("gnome-mime-application-vnd.sun.xml.draw", "vectoriel");
            iconByMimeType.Add("image-svg+xml", "vectoriel");
            iconByMimeType.Add("image-x-svg+xml", "vectoriel");
            iconByMimeType.Add("office-illustration", "vectoriel");
            iconByMimeType.Add("openofficeorg3-drawing", "vectoriel");
            iconByMimeType.Add("svg", "vectoriel");
            iconByMimeType.Add("vnd.oasis.opendocument.drawing", "vectoriel");
            iconByMimeType.Add("x-office-drawing", "vectoriel");
            // Documents
            iconByMimeType.Add("application-pdf", "pdf");
            // PDF entries map to "pdf", and DjVu documents share that category.
            iconByMimeType.Add("gnome-mime-application-pdf", "pdf");
            iconByMimeType.Add("image-vnd.djvu", "pdf");
            iconByMimeType.Add("pdf", "pdf");
            // Flash video and Shockwave Flash share the "flash" category.
            iconByMimeType.Add("application-x-flash-video", "flash");
            iconByMimeType.Add("application-x-shockwave-flash", "flash");
            iconByMimeType.Add("gnome-mime-application-x-shockwave-flash", "flash");
            // RPM packages map to "rpm"; Debian packages have their own "deb" category below.
            iconByMimeType.Add("application-x-rpm", "rpm");
            iconByMimeType.Add("gnome-mime-application-x-rpm", "rpm");
            iconByMimeType.Add("rpm", "rpm");
            // Mailbox files, RFC 822 messages and the bare "message" key share the "message"
            // category.
            iconByMimeType.Add("application-mbox", "message");
            iconByMimeType.Add("message", "message");
            iconByMimeType.Add("message-rfc822", "message");
            // Font entries map to "font". These include bare theme names and the gnome-mime font
            // types such as AFM, BDF, PSF, PCF and TTF.
            iconByMimeType.Add("font", "font");
            iconByMimeType.Add("font_bitmap", "font");
            iconByMimeType.Add("font_truetype", "font");
            iconByMimeType.Add("font_type1", "font");
            iconByMimeType.Add("font-x-generic", "font");
            iconByMimeType.Add("gnome-mime-application-x-font-afm", "font");
            iconByMimeType.Add("gnome-mime-application-x-font-bdf", "font");
            iconByMimeType.Add("gnome-mime-application-x-font-linux-psf", "font");
            iconByMimeType.Add("gnome-mime-application-x-font-pcf", "font");
            iconByMimeType.Add("gnome-mime-application-x-font-sunos-news", "font");
            iconByMimeType.Add("gnome-mime-application-x-font-ttf", "font");
            iconByMimeType.Add("gnome-mime-x-font-afm", "font");
            // Archives
            iconByMimeType.Add("application-x-arc", "archive");
            // General compressed archives map to "archive": arc, ar, compress, LHA, ARJ, bzip,
            // cpio, StuffIt, 7-Zip, gzip, ACE, RAR and compressed tar. Zip and Java archives are
            // not here, because they have their own "zip" and "jar" categories.
            iconByMimeType.Add("application-x-archive", "archive");
            iconByMimeType.Add("application-x-compress", "archive");
            iconByMimeType.Add("application-x-lha", "archive");
            iconByMimeType.Add("application-x-lhz", "archive");
            iconByMimeType.Add("gnome-mime-application-x-archive", "archive");
            iconByMimeType.Add("gnome-mime-application-x-arj", "archive");
            iconByMimeType.Add("gnome-mime-application-x-bzip", "archive");
            iconByMimeType.Add("gnome-mime-application-x-bzip-compressed", "archive");
            iconByMimeType.Add("gnome-mime-application-x-bzip-compressed-tar", "archive");
            iconByMimeType.Add("gnome-mime-application-x-compress", "archive");
            iconByMimeType.Add("gnome-mime-application-x-cpio", "archive");
            iconByMimeType.Add("gnome-mime-application-x-cpio-compressed", "archive");
            iconByMimeType.Add("gnome-mime-application-x-lha", "archive");
            iconByMimeType.Add("gnome-mime-application-x-lhz", "archive");
            iconByMimeType.Add("gnome-mime-application-x-stuffit", "archive");
            iconByMimeType.Add("gnome-mime-application-x-tarz", "archive");
            iconByMimeType.Add("application-7zip", "archive");
            iconByMimeType.Add("application-x-7z-compressed", "archive");
            iconByMimeType.Add("application-x-7zip", "archive");
            iconByMimeType.Add("gnome-mime-application-x-7z-compressed", "archive");
            iconByMimeType.Add("gnome-mime-application-x-7zip", "archive");
            iconByMimeType.Add("application-x-compressed-tar", "archive");
            iconByMimeType.Add("application-x-gzip", "archive");
            iconByMimeType.Add("gnome-mime-application-x-compressed-tar", "archive");
            iconByMimeType.Add("gnome-mime-application-x-gzip", "archive");
            iconByMimeType.Add("application-x-ace", "archive");
            iconByMimeType.Add("gnome-mime-application-x-ace", "archive");
            iconByMimeType.Add("application-x-rar", "archive");
            iconByMimeType.Add("gnome-mime-application-x-rar", "archive");
            // Debian packages map to "deb".
            iconByMimeType.Add("application-x-deb", "deb");
            iconByMimeType.Add("deb", "deb");
            iconByMimeType.Add("gnome-mime-application-x-deb", "deb");
            // BitTorrent files map to "torrent".
            iconByMimeType.Add("application-x-bittorrent", "torrent");
            iconByMimeType.Add("gnome-mime-application-x-bittorrent", "torrent");
            // Scribus documents, in both the vnd and x- spellings, map to "scribus".
            iconByMimeType.Add("application-vnd.scribus", "scribus");
            iconByMimeType.Add("application-x-scribus", "scribus");
            iconByMimeType.Add("gnome-mime-application-vnd.scribus", "scribus");
            iconByMimeType.Add("gnome-mime-application-x-scribus", "scribus");
            // Video types map to "videos", in the plural. These include RealMedia, Matroska, ASF,
            // WMV and the generic video names. application-ogg is not here; it is listed under
            // "music".
            iconByMimeType.Add("application-vnd.rn-realmedia", "videos");
            iconByMimeType.Add("application-x-matroska", "videos");
            iconByMimeType.Add("gnome-mime-application-vnd.rn-realmedia", "videos");
            iconByMimeType.Add("gnome-mime-application-vnd.rn-realmedia-secure", "videos");
            iconByMimeType.Add("gnome-mime-application-vnd.rn-realmedia-vbr", "videos");
            iconByMimeType.Add("gnome-mime-video", "videos");
            iconByMimeType.Add("gnome-mime-video-x-ms-asf", "videos");
            iconByMimeType.Add("gnome-mime-video-x-ms-wmv", "videos");
            iconByMimeType.Add("media-video", "videos");
            iconByMimeType.Add("video", "videos");
            iconByMimeType.Add("video-x-generic", "videos");
            // Java archives map to "jar", kept apart from both "zip" and the "java" source and
            // class category.
            iconByMimeType.Add("application-x-jar", "jar");
            iconByMimeType.Add("application-x-java-archive", "jar");
            iconByMimeType.Add("gnome-mime-application-x-jar", "jar");
            iconByMimeType.Add("gnome-mime-application-x-java-archive", "jar");
            // Disc images and CUE sheets map to "cdimage".
            iconByMimeType.Add("application-x-cd-image", "cdimage");
            iconByMimeType.Add("application-x-iso9660-image", "cdimage");
            iconByMimeType.Add("application-x-cue", "cdimage");
            // Audio files and playlists map to "music". This covers WMA, MP3 and MPEG audio, WAV,
            // ADPCM and the Ogg family (FLAC, Speex, Vorbis), with "sound" and "playlist" as bare
            // aliases.
            iconByMimeType.Add("audio-x-generic", "music");
            iconByMimeType.Add("gnome-mime-audio", "music");
            iconByMimeType.Add("media-audio", "music");
            iconByMimeType.Add("sound", "music");
            iconByMimeType.Add("audio-x-ms-wma", "music");
            iconByMimeType.Add("audio-x-mp3-playlist", "music");
            iconByMimeType.Add("audio-x-mpegurl", "music");
            iconByMimeType.Add("audio-x-scpls", "music");
            iconByMimeType.Add("playlist", "music");
            iconByMimeType.Add("source-playlist", "music");
            iconByMimeType.Add("audio-x-adpcm", "music");
            iconByMimeType.Add("audio-x-wav", "music");
            iconByMimeType.Add("audio-mpeg", "music");
            iconByMimeType.Add("audio-x-mpeg", "music");
            iconByMimeType.Add("application-ogg", "music");
            iconByMimeType.Add("audio-x-flac+ogg", "music");
            iconByMimeType.Add("audio-x-speex+ogg", "music");
            iconByMimeType.Add("audio-x-vorbis+ogg", "music");
            iconByMimeType.Add("gnome-mime-application-ogg", "music");
            // Photoshop images map to "psd" rather than to the generic "image" category.
            iconByMimeType.Add("gnome-mime-image-vnd.adobe.photoshop", "psd");
            iconByMimeType.Add("gnome-mime-image-x-psd", "psd");
            iconByMimeType.Add("image-x-psd", "psd");
            iconByMimeType.Add("image-x-psdimage-x-psd", "psd");
            // Java source and class files map to "java".
            iconByMimeType.Add("application-x-class-file", "java");
            iconByMimeType.Add("application-x-java", "java");
            iconByMimeType.Add("gnome-mime-application-x-class-file", "java");
            iconByMimeType.Add("gnome-mime-application-x-java", "java");
            iconByMimeType.Add("gnome-mime-text-x-java", "java");
            iconByMimeType.Add("gnome-mime-text-x-java-source", "java");
            iconByMimeType.Add("text-x-java", "java");
            iconByMimeType.Add("text-x-java-source", "java");
            // Zip archives map to "zip", separate from the general "archive" category.
            iconByMimeType.Add("application-x-zip", "zip");
            iconByMimeType.Add("application-zip", "zip");
            iconByMimeType.Add("gnome-mime-application-x-zip", "zip");
            iconByMimeType.Add("gnome-mime-application-zip", "zip");
            iconByMimeType.Add("zip", "zip");
            // Fichiers image
            iconByMimeType.Add("gnome-mime-application-x-killustrator", "image");
            // Generic and less common raster images map to "image", and the KIllustrator
            // application type is filed here too. TIFF, GIF, PNG and JPEG each get their own
            // category below.
            iconByMimeType.Add("gnome-mime-image", "image");
            iconByMimeType.Add("gnome-mime-image-x-cmu-raster", "image");
            iconByMimeType.Add("gnome-mime-image-x-xpixmap", "image");
            iconByMimeType.Add("image", "image");
            iconByMimeType.Add("image-x-generic", "image");
            iconByMimeType.Add("image-x-tga", "image");
            iconByMimeType.Add("media-image", "image");
            // TIFF, GIF and PNG each map to a category named after the format: "tiff", "gif" and
            // "png".
            iconByMimeType.Add("gnome-mime-image-tiff", "tiff");
            iconByMimeType.Add("image-tiff", "tiff");
            iconByMimeType.Add("gnome-mime-image-gif", "gif");
            iconByMimeType.Add("image-gif", "gif");
            iconByMimeType.Add("gnome-mime-image-png", "png");
            iconByMimeType.Add("image-png", "png");
            // JPEG and JPEG 2000 both map to "jpg", and so do the bare keys "jpeg" and "jpg".
            iconByMimeType.Add("gnome-mime-image-jpeg", "jpg");
            iconByMimeType.Add("image-jpeg", "jpg");
            iconByMimeType.Add("image-jpeg2000", "jpg");
            iconByMimeType.Add("jpeg", "jpg");
            iconByMimeType.Add("jpg", "jpg");
            // Fichiers tableur
            iconByMimeType.Add("application-vnd.oasis.opendocument.spreadsheet", "spreadsheet");
            // Spreadsheets map to "spreadsheet", covering OpenDocument, StarOffice, Gnumeric,
            // Lotus 1-2-3, Applix, KSpread and Excel in both its older and OOXML formats.
            iconByMimeType.Add("application-vnd.sun.xml.calc", "spreadsheet");
            iconByMimeType.Add("application-x-gnumeric", "spreadsheet");
            iconByMimeType.Add("gnome-mime-application-vnd.lotus-1-2-3", "spreadsheet");
            iconByMimeType.Add("gnome-mime-application-vnd.oasis.opendocument.spreadsheet", "spreadsheet");
            iconByMimeType.Add("gnome-mime-application-vnd.stardivision.calc", "spreadsheet");
            iconByMimeType.Add("gnome-mime-application-vnd.sun.xml.calc", "spreadsheet");
            iconByMimeType.Add("gnome-mime-application-x-applix-spreadsheet", "spreadsheet");
            iconByMimeType.Add("gnome-mime-application-x-gnumeric", "spreadsheet");
            iconByMimeType.Add("gnome-mime-application-x-kspread", "spreadsheet");
            iconByMimeType.Add("office-spreadsheet", "spreadsheet");
            iconByMimeType.Add("openofficeorg3-oasis-spreadsheet", "spreadsheet");
            iconByMimeType.Add("spreadsheet", "spreadsheet");
            iconByMimeType.Add("text-spreadsheet", "spreadsheet");
            iconByMimeType.Add("x-office-spreadsheet", "spreadsheet");
            iconByMimeType.Add("application-vnd.ms-excel", "spreadsheet");
            iconByMimeType.Add("application-vnd.openxmlformats-officedocument.spreadsheetml.sheet", "spreadsheet");
            iconByMimeType.Add("gnome-mime-application-vnd.ms-excel", "spreadsheet");
            iconByMimeType.Add("gnome-mime-application-vnd.openxmlformats-officedocument.spreadsheetml.sheet", "spreadsheet");
            // Opaque binary data, OLE storage and encrypted multipart messages fall into "octet".
            iconByMimeType.Add("application-octet-stream", "octet");
            iconByMimeType.Add("application-x-ole-storage", "octet");
            iconByMimeType.Add("multipart-encrypted", "octet");
            // Generic executables, including "binary", map to "exec". This is a different category
            // from the "exe" used for Windows and DOS programs.
            iconByMimeType.Add("application-x-executable", "exec");
            iconByMimeType.Add("binary", "exec");
            iconByMimeType.Add("exec", "exec");
            iconByMimeType.Add("gnome-fs-executable", "exec");
            iconByMimeType.Add("gnome-mime-application-x-executable", "exec");
            // Presentations map to "presentation", covering MagicPoint, OpenDocument, StarOffice,
            // KPresenter and PowerPoint, including OOXML presentations and slideshows.
            iconByMimeType.Add("gnome-mime-application-magicpoint", "presentation");
            iconByMimeType.Add("gnome-mime-application-vnd.oasis.opendocument.presentation", "presentation");
            iconByMimeType.Add("gnome-mime-application-vnd.stardivision.impress", "presentation");
            iconByMimeType.Add("gnome-mime-application-vnd.sun.xml.impress", "presentation");
            iconByMimeType.Add("gnome-mime-application-x-kpresenter", "presentation");
            iconByMimeType.Add("kpresenter_kpr", "presentation");
            iconByMimeType.Add("x-office-presentation", "presentation");
            iconByMimeType.Add("application-vnd.ms-powerpoint", "presentation");
            iconByMimeType.Add("application-vnd.openxmlformats-officedocument.presentationml.presentation", "presentation");
            iconByMimeType.Add("application-vnd.openxmlformats-officedocument.presentationml.slideshow", "presentation");
            iconByMimeType.Add("gnome-mime-application-vnd.openxmlformats-officedocument.presentationml.presentation", "presentation");
            iconByMimeType.Add("gnome-mime-application-vnd.openxmlformats-officedocument.presentationml.slideshow", "presentation");
            // Plain text entries map to "txt", with "misc" and "package_editors" as bare aliases
            // in the same category.
            iconByMimeType.Add("application-text", "txt");
            iconByMimeType.Add("gnome-mime-text", "txt");
            iconByMimeType.Add("gnome-mime-text-plain", "txt");
            iconByMimeType.Add("misc", "txt");
            iconByMimeType.Add("package_editors", "txt");
            iconByMimeType.Add("text-plain", "txt");
            iconByMimeType.Add("text-x-generic", "txt");
            iconByMimeType.Add("txt", "txt");
            iconByMimeType.Add("txt2", "txt");
            // Fichiers document
            iconByMimeType.Add("application-rtf", "txt");
            // RTF, m4, PostScript, gzipped PostScript, enriched text and richtext map to "txt",
            // not to "document". The key "document" also maps to "txt", even though "document" is
            // the value used by the next group.
            iconByMimeType.Add("application-x-m4", "txt");
            iconByMimeType.Add("document", "txt");
            iconByMimeType.Add("gnome-mime-application-postscript", "txt");
            iconByMimeType.Add("gnome-mime-application-rtf", "txt");
            iconByMimeType.Add("gnome-mime-application-x-gzpostscript", "txt");
            iconByMimeType.Add("text-enriched", "txt");
            iconByMimeType.Add("text-richtext", "txt");
            // Word-processor files map to "document": Word and its OOXML form, OpenDocument text,
            // StarOffice, WordPerfect, AbiWord, Applix, KWord and DVI.
            iconByMimeType.Add("application-msword", "document");
            iconByMimeType.Add("application-vnd.openxmlformats-officedocument.wordprocessingml.document", "document");
            iconByMimeType.Add("gnome-mime-application-msword", "document");
            iconByMimeType.Add("gnome-mime-application-vnd.openxmlformats-officedocument.wordprocessingml.document", "document");
            iconByMimeType.Add("application-vnd.oasis.opendocument.text", "document");
            iconByMimeType.Add("application-vnd.sun.xml.writer", "document");
            iconByMimeType.Add("application-vnd.wordperfect", "document");
            iconByMimeType.Add("gnome-mime-application-vnd.oasis.opendocument.text", "document");
            iconByMimeType.Add("gnome-mime-application-vnd.stardivision.writer", "document");
            iconByMimeType.Add("gnome-mime-application-vnd.sun.xml.writer", "document");
            iconByMimeType.Add("gnome-mime-application-wordperfect", "document");
            iconByMimeType.Add("gnome-mime-application-x-abiword", "document");
            iconByMimeType.Add("gnome-mime-application-x-applix-word", "document");
            iconByMimeType.Add("gnome-mime-application-x-dvi", "document");
            iconByMimeType.Add("gnome-mime-application-x-kword", "document");
            iconByMimeType.Add("office-document", "document");
            iconByMimeType.Add("package_wordprocessing", "document");
            iconByMimeType.Add("wordprocessing", "document");
            iconByMimeType.Add("x-office-document", "document");
        }
    }
}
