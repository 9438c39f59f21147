/*
 * Models one file or folder node of a remote tree, filled by Newtonsoft.Json from keys that match
 * the property names, with children in nodes and a Parent link that is not serialized. After
 * loading, FixNodeUrls walks the subtree and turns relative image and content URLs into https URLs
 * that carry the OAuth2 token and the owner's key, choosing a local icon where no preview icon
 * exists. The Is* and preview helpers classify a node by name extension, mime type and
 * previewState bits to decide whether and how it can be opened. CloneOffline copies a whole
 * subtree as offline nodes, and CloneWithoutChildren copies one node the same way without its
 * children. Equality, hashing and ordering rely only on id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace ZalroDex
{
	/// <summary>
	/// Nodes with the same id are equal, hash alike and compare as equal, so a node can be found in
	/// lists, sets and dictionaries by id alone; id must be set before a node is compared, hashed
	/// or stored in a set.
	/// </summary>
	public class BranoVikNode : IComparable<BranoVikNode>, INotifyPropertyChanged
	{
		/// <summary>
		/// Skipped by the serializer so that writing a tree does not follow the child-to-parent
		/// back-reference, which would loop through the parent's nodes list.
		/// </summary>
		[JsonIgnore]
        public BranoVikNode Parent { get; set; }

        public string uploadUrl { get; set; }
        public string name { get; set; }
        public string parentId { get; set; }
        public List<string> ancestors { get; set; }
        public int ownerId { get; set; }
        public long size { get; set; }
        public int creationDate { get; set; }
        public int lastUpdateDate { get; set; }
        public string id { get; set; }
        public int nbChildren { get; set; }
        public int nbFiles { get; set; }
        /// <summary>
        /// Child nodes; FixNodeUrls and CloneOffline recurse through this list, and both treat a
        /// null list as having no children.
        /// </summary>
        public List<BranoVikNode> nodes { get; set; }
        public string type { get; set; }
        public string mimeType { get; set; }
        public string fid { get; set; }
        public string fkey { get; set; }
        /// <summary>
        /// Read as bits by hasPreviewIcon (bit 0) and hasPreview (bit 2), and compared whole
        /// against PreviewState.PREVIEW in getDisplayImageSrc.
        /// </summary>
        public int? previewState { get; set; }
        public string url { get; set; }
        public string icon { get; set; }
        public string square { get; set; }
        public string poster { get; set; }
        public string original { get; set; }
        public int?[] servers { get; set; }
        public string LocalFileName { get; set; }
        public long? DownloadId { get; set; }
        /// <summary>
        /// Not serialized, so this flag lives only in memory, and neither clone method copies it.
        /// </summary>
        [JsonIgnore]
        public bool dlRetried { get; set; }
        public string AlbumArt { get; set; }
        public string VideoCover { get; set; }
        /// <summary>
        /// A public field, still serialized by Newtonsoft.Json; both clone methods set it to true,
        /// and IsOpenable then judges the node by mime type alone.
        /// </summary>
        public bool offline = false;
        private double _progress = 0;
        /// <summary>
        /// Neither clone method copies this value, so a clone starts at 0.
        /// </summary>
        public double Progress
        {
            get
            {
                return _progress;
            }
            set
            {
                // Accepts only a value equal to or above the current one. A lower value is
                // dropped, so progress never moves back, and listeners are still notified when
                // the value is unchanged.
                if (_progress.CompareTo(value) <= 0)
                {
                    _progress = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("Progress"));
                    }
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Explicit implementation, so it is reached only through IComparable&lt;BranoVikNode&gt;,
        /// as List.Sort does; string.CompareTo orders ids by the current culture, not ordinally.
        /// </summary>
        int IComparable<BranoVikNode>.CompareTo(BranoVikNode value)
        {
            return id.CompareTo(value.id);
        }

		public override int GetHashCode()
		{
            return id.GetHashCode();
		}

		/// <summary>
		/// Any object that is not a BranoVikNode, null included, is unequal; two nodes with the
		/// same id are equal even if every other field differs.
		/// </summary>
		public override bool Equals(object obj)
		{
            BranoVikNode x = obj as BranoVikNode;
            if (x == null)
            {
                return false;
            }
            return id.Equals(x.id);
		}

        /// <summary>
        /// Compared against the lower-cased extension, so entries must be lower case to match.
        /// </summary>
        private static string[] comicsExtensions = {"cb7", "cba", "cbr", "cbt", "cbz"};
        private static string[] documentExtensions = {
            //Libre Ofice
            "dbf", "dif", "doc", "docx", "emf", "eps", "fodp", "fods",
            "fodt", "html", "met", "odg", "odp", "ods", "odt", "ots",
            "ott", "pdb", "pdf", "ppm", "ppt", "pps", "pptx", "psw",
            "pwp", "pxl", "ras", "rtf", "sda", "sdc", "sdd", "sdw",
            "slk", "stc", "sti", "stw", "svg", "svm", "sxc", "sxd",
            "sxi", "sxw", "tiff", "uop", "uos", "uot", "vor", "xls",
            "xlt",

            // ebook
            "mobi"
        };

        /// <summary>
        /// The extension is everything after the last dot: "Vol1.CBZ" gives "CBZ", lower-cased to
        /// "cbz", which matches. A name without a dot yields the whole name, and a name ending in a
        /// dot yields an empty string and false.
        /// </summary>
        public bool IsCBR()
        {
            string ext = name.Substring(name.LastIndexOf('.') + 1);

            if (string.IsNullOrEmpty(ext))
                return false;

            foreach (string aExt in comicsExtensions)
            {
                if (ext.ToLower().Equals(aExt))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Matches any entry of documentExtensions, so "report.DOCX" returns true as well as pdf
        /// files.
        /// </summary>
        public bool IsPDF()
		{
            string ext = name.Substring(name.LastIndexOf('.')+1);

            if (string.IsNullOrEmpty(ext))
                return false;

            foreach (string aExt in documentExtensions)
            {
                if (ext.ToLower().Equals(aExt))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Same extension rule as IsCBR with the single value "epub"; the clone methods use it to
        /// force the epub mime type.
        /// </summary>
        public bool IsEPUB()
        {
            string ext = name.Substring(name.LastIndexOf('.')+1);

            if (string.IsNullOrEmpty(ext))
                return false;
            
            if (ext.ToLower().Equals("epub"))
                return true;

            return false;
        }

        /// <summary>
        /// Case-insensitive, so "text/plain" and "Text/csv" both count; a missing mime type returns
        /// false.
        /// </summary>
        public bool IsTXT()
        {
            if (mimeType == null)
                return false;
            return mimeType.StartsWith("text", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Checked in order: size 0 rejects any node, folders included; any type other than "file"
        /// is then accepted; offline nodes follow the mime rule below; online text files are
        /// rejected; every other online file needs the preview bit tested by hasPreview.
        /// </summary>
        public bool IsOpenable()
        {
            if (size == 0)
                return false;
            
            if (type != "file")
                return true;
            // An offline copy can only be opened by its mime type, without any server preview:
            // video, audio, image or pdf. Without a mime type it cannot be opened.
            if (offline)
            {
                string mime = mimeType ?? "";
                if (mime.StartsWith("video/"))
                    return true;
                if (mime.StartsWith("audio/"))
                    return true;
                if (mime.StartsWith("image/"))
                    return true;
                if (mime == "application/pdf")
                    return true;
                return false;
			}
            if (IsTXT())
                return false;
            return hasPreview();
        }

        /// <summary>
        /// Video, audio and image mime types match case-insensitively; anything else returns false.
        /// </summary>
        public bool NeedsPreview()
		{
            if (mimeType.StartsWith("video/", StringComparison.OrdinalIgnoreCase))
                return true;
            if (mimeType.StartsWith("audio/", StringComparison.OrdinalIgnoreCase))
                return true;
            if (mimeType.StartsWith("image/", StringComparison.OrdinalIgnoreCase))
                return true;
            return false;
		}

        /// <summary>
        /// For a video whose previewState equals PreviewState.PREVIEW, the square thumbnail URL is
        /// rewritten into a video-cover URL, e.g. ".../square?abc" becomes ".../videocover?k=abc".
        /// Otherwise the original image is used, then the icon, which may be null.
        /// </summary>
        public string getDisplayImageSrc()
        {
            string img = "";
            if (previewState == (int)PreviewState.PREVIEW && square != null && mimeType != null && mimeType.StartsWith("video/", StringComparison.OrdinalIgnoreCase))
            {
                img = square.Replace("/square?", "/videocover?k=");
            }
            else if (original != null)
            {
                img = original;
            }
            else
            {
                img = icon;
            }
            return img;
        }

        /// <summary>
        /// Rewrites this node's URLs in place, then every descendant's. Folders get a local icon
        /// first, and the auto-save folder gets a distinct one; because this runs before the
        /// rewrite, a folder's icon changes again only if hasPreviewIcon is set. The rewrite needs
        /// a logged-in user, a key for ownerId and a token, otherwise URLs stay as received.
        /// Running it again swaps in the current token, since fixed URLs hold an access_token that
        /// getFixedUrl replaces.
        /// </summary>
        public void FixNodeUrls()
        {
            if (type == "folder")
            {
                icon = "folder_fit.png";
                if (id == BranoVikClientController.GetInstance().me?.autoSaveFolderId)
                {
                    icon = "blue_backup_folder.png";
                }
            }

            if (BranoVikClientController.GetInstance().me != null && BranoVikCrypto.GetUserKey(ownerId) != null && BranoVikClientController.GetInstance().GetOAuth2Token() != null)
            {
                // The token is escaped once here and passed as a ready "access_token=..." pair,
                // which getFixedUrl either appends or uses as the regex replacement.
                string token = "access_token=" + Uri.EscapeDataString(BranoVikClientController.GetInstance().GetOAuth2Token());
                // A server preview icon keeps its URL and gets only the token, with no key; a file
                // without one gets a local icon chosen from its mime type.
                if (hasPreviewIcon())
                {
                    icon = getFixedUrl(icon, token);
                }
                else if (type == "file")
                {
                    icon = GetNodeIcon();
                }
                // Unlike the icon, poster, original, square and url also get the owner's escaped
                // key, written right after the URL text and before the token.
                string key = Uri.EscapeDataString(BranoVikCrypto.GetUserKey(ownerId));
                poster = getFixedUrl(poster, token, key);
                original = getFixedUrl(original, token, key);
                square = getFixedUrl(square, token, key);
                url = getFixedUrl(url, token, key);
            }
            if (nodes != null)
            {
                foreach (BranoVikNode aNode in nodes)
                {
                    aNode.FixNodeUrls();
                }
            }
        }

        static readonly string HTTPS = "https:";

        private string getFixedUrl(string aUrl, string token = "", string key = "")
        {
            if (aUrl == null)
            {
                return null;
            }
            if (!aUrl.StartsWith("//", StringComparison.OrdinalIgnoreCase))
            {
                if (token != "" && aUrl.StartsWith("https", StringComparison.OrdinalIgnoreCase) && aUrl.Contains("access_token"))
                {
                    // Matches "access_token=" plus its value up to the next & or =, so the other
                    // query parameters survive the replacement.
                    var regex = new System.Text.RegularExpressions.Regex("access_token=[^&=]+", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    return regex.Replace(aUrl, token);
                }
                return aUrl;
            }
            // Without a current token, a relative URL is left as it is rather than made absolute.
            if (BranoVikClientController.GetInstance().GetOAuth2Token() == null)
            {
                return aUrl;
            }
            return HTTPS + aUrl + key + "&" + token;
        }

        /// <summary>
        /// Looks up the mime type as a theme name in iconByMimeType: "audio/mpeg" becomes
        /// "audio-mpeg", then "gnome-mime-audio-mpeg", and a hit gives
        /// "mimetype_&lt;value&gt;.png". If neither is found, broad mime families pick a fixed
        /// icon, and zip or older Office types are told apart by extension. Anything unmatched gets
        /// "mimetype_none.png".
        /// </summary>
        private string GetNodeIcon()
        {
            string nodeMimeType = mimeType;
            Dictionary<string, string> iconByMimeType = BranoVikData.GetInstance().iconByMimeType;
            string theme = nodeMimeType.Replace('/', '-');
            if (iconByMimeType.ContainsKey(theme) && iconByMimeType[theme] != null)
            {
                return "mimetype_" + iconByMimeType[theme] + ".png";
            }
            theme = "gnome-mime-" + theme;
            if (iconByMimeType.ContainsKey(theme) && iconByMimeType[theme] != null)
            {
                return "mimetype_" + iconByMimeType[theme] + ".png";
            }
            if (nodeMimeType.StartsWith("audio/", StringComparison.OrdinalIgnoreCase))
            {
                return "mimetype_music.png";
            }
            else if (nodeMimeType.StartsWith("video/", StringComparison.OrdinalIgnoreCase))
            {
                return "mimetype_videos.png";
            }
            else if (nodeMimeType.StartsWith("image/", StringComparison.OrdinalIgnoreCase))
            {
                return "mimetype_image.png";
            }
            else if (nodeMimeType.StartsWith("text/", StringComparison.OrdinalIgnoreCase))
            {
                return "mimetype_txt.png";
            }
            else if (nodeMimeType.Equals("application/zip"))
            {
                // After reversing, split[0] is the text after the last dot; the comparison is
                // case-sensitive, so "Book.XLSX" falls through to the default icon.
                string[] split = name.Split('.');
                split = split.Reverse().ToArray();
                if (split != null && split.Length > 0)
                {
                    string ext = split[0];
                    if (ext.Equals("xlsx") || ext.Equals("xltx"))
                    {
                        return "mimetype_spreadsheet.png";
                    }
                    else if (ext.Equals("ppsx") || ext.Equals("potx") || ext.Equals("pptx") || ext.Equals("sldx"))
                    {
                        return "mimetype_presentation.png";
                    }
                    else if (ext.Equals("docx") || ext.Equals("dotx"))
                    {
                        return "mimetype_document.png";
                    }
                }
            }
            else if (nodeMimeType.Equals("application/vnd.ms-office"))
            {
                // The same last-extension test, here for the older binary Office formats.
                string[] split = name.Split('.');
                split = split.Reverse().ToArray();
                if (split != null && split.Length > 0)
                {
                    string ext = split[0];
                    if (ext.Equals("xls") || ext.Equals("xlt"))
                    {
                        return "mimetype_spreadsheet.png";
                    }
                    else if (ext.Equals("pps") || ext.Equals("pot") || ext.Equals("ppt") || ext.Equals("sld"))
                    {
                        return "mimetype_presentation.png";
                    }
                    else if (ext.Equals("doc") || ext.Equals("dot"))
                    {
                        return "mimetype_document.png";
                    }
                }
            }
            return "mimetype_none.png";
        }

        /// <summary>
        /// Deep copy of the subtree in which every node is marked offline and each child's Parent
        /// points at its new parent clone. The ancestors and nodes lists and the servers array are
        /// copied, not shared, while Progress, dlRetried and event subscribers are not carried
        /// over. The top clone's Parent stays null unless one is passed.
        /// </summary>
        public BranoVikNode CloneOffline(BranoVikNode parent = null)
        {
            BranoVikNode clone = new BranoVikNode();
            if (parent != null)
            {
                clone.Parent = parent;
            }
            clone.uploadUrl = uploadUrl;
            clone.name = name;
            clone.parentId = parentId;
            clone.ancestors = new List<string>(ancestors);
            clone.ownerId = ownerId;
            clone.size = size;
            clone.creationDate = creationDate;
            clone.lastUpdateDate = lastUpdateDate;
            clone.id = id;
            clone.nbChildren = nbChildren;
            clone.nbFiles = nbFiles;
            clone.type = type;
            clone.mimeType = mimeType;
            clone.fid = fid;
            clone.fkey = fkey;
            clone.previewState = previewState;
            clone.url = url;
            clone.icon = icon;
            clone.square = square;
            clone.poster = poster;
            clone.original = original;
            clone.servers = null;
            if (servers != null)
                clone.servers = (int?[])servers.Clone();

            // An .epub name forces the epub mime type on the clone, whatever mime type the source
            // carries.
            if (IsEPUB())
                clone.mimeType = "application/epub+zip";

            clone.offline = true;

            clone.AlbumArt = AlbumArt;
            clone.VideoCover = VideoCover;
            clone.DownloadId = DownloadId;
            clone.LocalFileName = LocalFileName;

            // The clone always gets a list, which is empty when the source has no children.
            clone.nodes = new List<BranoVikNode>();
            if (nodes != null)
            {
                foreach (BranoVikNode aNode in nodes)
                {
                    clone.nodes.Add(aNode.CloneOffline(clone));
                }
            }
            return clone;
        }

        /// <summary>
        /// Makes the same copy as CloneOffline and also marks it offline, but leaves nodes null
        /// instead of filling it.
        /// </summary>
        public BranoVikNode CloneWithoutChildren(BranoVikNode parent = null)
        {
            BranoVikNode clone = new BranoVikNode();
            if (parent != null)
            {
                clone.Parent = parent;
            }
            clone.uploadUrl = uploadUrl;
            clone.name = name;
            clone.parentId = parentId;
            clone.ancestors = new List<string>(ancestors);
            clone.ownerId = ownerId;
            clone.size = size;
            clone.creationDate = creationDate;
            clone.lastUpdateDate = lastUpdateDate;
            clone.id = id;
            clone.nbChildren = nbChildren;
            clone.nbFiles = nbFiles;
            clone.type = type;
            clone.mimeType = mimeType;
            clone.fid = fid;
            clone.fkey = fkey;
            clone.previewState = previewState;
            clone.url = url;
            clone.icon = icon;
            clone.square = square;
            clone.poster = poster;
            clone.original = original;
            clone.servers = null;
            if (servers != null)
                clone.servers = (int?[])servers.Clone();

            if (IsEPUB())
                clone.mimeType = "application/epub+zip";

            clone.offline = true;

            clone.AlbumArt = AlbumArt;
            clone.VideoCover = VideoCover;
            clone.DownloadId = DownloadId;
            clone.LocalFileName = LocalFileName;

            return clone;
        }

        /// <summary>
        /// True when bit 2 (value 4) is set: previewState 5 makes both this and hasPreviewIcon
        /// true, while 4 makes only this true. A null previewState gives false.
        /// </summary>
        public bool hasPreview()
        {
            return previewState.HasValue && ((previewState & (1 << 2)) != 0);
        }

        /// <summary>
        /// Bit 0 (value 1); FixNodeUrls uses it to keep the server icon URL instead of a local mime
        /// icon.
        /// </summary>
        public bool hasPreviewIcon()
        {
            return previewState.HasValue && ((previewState & (1 << 0)) != 0);
        }
    }
}
