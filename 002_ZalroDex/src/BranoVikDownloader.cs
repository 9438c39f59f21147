/*
 * Keeps the current user's offline library and download queue for this singleton. Finished
 * downloads live in lstFiles, a tree of folder and file nodes saved as JSON in a home-path file
 * named after the user id. Pending downloads live in lstDownloads, saved in a second file with the
 * "_dlQueue" suffix. Login must run first: it loads the library, re-enqueues the saved queue,
 * drops files that are missing or the wrong size, and rebuilds parent links. DownloadFile enqueues
 * work with the download service, and OnDownloadFinished moves a node from the queue into the
 * library. dlLock guards the library and loadSaveLock guards the queue.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Xamarin.Forms;

using ZalroDex.Droid;
using Translation;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ZalroDex.Droid.Downloader;

namespace ZalroDex {
    /// <summary>
    /// Pairs a node with the URL it is fetched from; the constructor only stores both arguments in
    /// the public fields.
    /// </summary>
    public class DownloadTask {
        public BranoVikNode node;
        public string url;
        public DownloadTask(BranoVikNode node, string url) {
            this.node = node;
            this.url = url;
        }
    }

    public class BranoVikDownloader {
        /// <summary>
        /// Appended to the user id to name the queue file, so user id 42 gives "42_dlQueue" under
        /// the home path.
        /// </summary>
        readonly string QUEUE_FILE_SUFFIX = "_dlQueue";
        /// <summary>
        /// Created on the first GetInstance call and returned by every later call.
        /// </summary>
        private static BranoVikDownloader singleton;
        /// <summary>
        /// Readonly, so it is never replaced. LoadQueue clears and refills it in place, and any
        /// holder of GetDownloads keeps seeing the live queue.
        /// </summary>
        private readonly ObservableCollection<BranoVikNode> lstDownloads;       // List of on-going downloads
        /// <summary>
        /// Holds only top-level library entries; deeper ones hang off each folder's nodes list.
        /// Login may replace the whole collection, so callers of GetOfflineFiles can hold an older
        /// instance.
        /// </summary>
        private ObservableCollection<BranoVikNode> lstFiles;        // List of already downloaded files
        private IFileStorage fs;
        private NetworkStatus network;
        private IDownloadService downloader;
        /// <summary>
        /// CancelDownload takes this lock before loadSaveLock; other code that needs both should
        /// keep the same order.
        /// </summary>
        public object dlLock;       // Blocking access to downloader
        public object loadSaveLock; // Blocking access to load/save database
        /// <summary>
        /// Set only when Login catches UnauthorizedAccessException; relogin checks it to decide
        /// whether to retry.
        /// </summary>
        private bool loginAbortedOnUnauthorizedError;

        #region Login / Logout
        /// <summary>
        /// Clears the in-memory lists only. The saved library and queue files stay on disk, so the
        /// next Login reloads them.
        /// </summary>
        public void Logout() {
            if (lstDownloads != null)
                lstDownloads.Clear();
            if (lstFiles != null)
                lstFiles.Clear();
        }

        /// <summary>
        /// Writes the whole queue under loadSaveLock. The file name comes from the controller's
        /// current user, so that user must be set.
        /// </summary>
        public void SaveQueue() {
            var queueFileName = BranoVikClientController.GetInstance().me.id + QUEUE_FILE_SUFFIX;
            string path = Path.Combine(fs.GetHomePath(), queueFileName);
            lock (loadSaveLock) {
                string json = JsonConvert.SerializeObject(lstDownloads);
                fs.WriteTextFile(path, json);
            }
        }

        /// <summary>
        /// Replaces the queue only when the file has text; a missing or empty file leaves the
        /// current entries in place. The copy is taken inside the lock so re-enqueueing works on a
        /// stable list.
        /// </summary>
        public void LoadQueue() {
            if (downloader == null)
                throw new Exception("You must login the BranoVikDownloader first");
            var queueFileName = BranoVikClientController.GetInstance().me.id + QUEUE_FILE_SUFFIX;
            string path = Path.Combine(fs.GetHomePath(), queueFileName);
            List<BranoVikNode> downloadsCopy;
            lock (loadSaveLock) {
                string json = fs.ReadTextFile(path);
                if (!String.IsNullOrEmpty(json)) {
                    lstDownloads.Clear();
                    var lst = JsonConvert.DeserializeObject<ObservableCollection<BranoVikNode>>(json);
                    foreach (var node in lst) {
                        lstDownloads.Add(node);
                    }
                }
                downloadsCopy = new List<BranoVikNode>(lstDownloads);
            }
            // Enqueueing runs on the main thread. If DownloadNode or Enqueue throws, the loop ends
            // silently: later nodes stay listed in lstDownloads but are not handed to the service.
            if (downloadsCopy.Count > 0)
                Device.BeginInvokeOnMainThread(() => {
                    try {
                        foreach (var node in downloadsCopy) {
                            var dlTask = BranoVikClientController.GetInstance().DownloadNode(node);
                            downloader.Enqueue(dlTask);
                        }
                    } catch (Exception) {
                    }
                });
        }

        #endregion

        /// <summary>
        /// Gets the platform file storage and download service through DependencyService, then
        /// registers this instance with the service through SetHandler.
        /// </summary>
        private BranoVikDownloader() {
            this.dlLock = new object();
            this.loadSaveLock = new object();
            fs = DependencyService.Get<IFileStorage>();
            network = new NetworkStatus();
            lstDownloads = new ObservableCollection<BranoVikNode>();
            lstFiles = new ObservableCollection<BranoVikNode>();
            downloader = DependencyService.Get<IDownloadService>();
            downloader.SetHandler(this);
        }

        /***********************
         *** About singletons ***
         ***********************/

        public static BranoVikDownloader GetInstance() {
            // Lazily creates the single instance; the constructor is private, so this is the only
            // way to get one.
            if (singleton == null) {
                singleton = new BranoVikDownloader();
            }
            return singleton;
        }

        public IFileStorage GetFs() {
            return fs;
        }

        /************************
         *** About Downloader ***
         ************************/

        public ObservableCollection<BranoVikNode> GetDownloads() {
            // Returns the live collection, not a copy.
            return lstDownloads;
        }

        public ObservableCollection<BranoVikNode> GetOfflineFiles() {
            return lstFiles;
        }

        /// <summary>
        /// Checks top-level entries first, then searches depth-first through the children; returns
        /// null when no node has the id.
        /// </summary>
        public BranoVikNode GetOfflineFile(string nodeId) {
            foreach (var node in lstFiles)
                if (node.id == nodeId)
                    return node;
            return FindChildNode(lstFiles.ToList(), nodeId);
        }

        /// <summary>
        /// Pre-order search, so a parent is matched before its children and earlier siblings before
        /// later ones; a null list yields null.
        /// </summary>
        private BranoVikNode FindChildNode(List<BranoVikNode> nodes, string nodeId) {
            if (nodes == null)
                return null;
            foreach (BranoVikNode node in nodes) {
                if (node.id == nodeId)
                    return node;
                BranoVikNode res = FindChildNode(node.nodes, nodeId);
                if (res != null)
                    return res;
            }
            return null;
        }

        /// <summary>
        /// A stored LocalFileName always wins. On Android the path is always built from the cleaned
        /// name. Elsewhere an existing id-based file is preferred: for id "abc" and name "a/b" with
        /// a video type, it returns storage/abc.mp4 if that exists, else storage/a_b.mp4.
        /// </summary>
        public string GetNodeLocalFilename(BranoVikNode node) {
            if (node.LocalFileName != null)
                return node.LocalFileName;

            // nodename is not a valid file name on Android
            if (Device.RuntimePlatform == Device.Android) {
                return Path.Combine(fs.GetStoragePath(), cleanFileName(node.name) + getExtension(node));
            } else {
                string f = Path.Combine(fs.GetStoragePath(), node.id + getExtension(node));
                if (File.Exists(f))
                    return f;
                return Path.Combine(fs.GetStoragePath(), cleanFileName(node.name) + getExtension(node));
            }
        }
        /// <summary>
        /// Each character that Path.GetInvalidFileNameChars reports for the running platform
        /// becomes '_'.
        /// </summary>
        private string cleanFileName(string name) {
            foreach (char c in System.IO.Path.GetInvalidFileNameChars()) {
                name = name.Replace(c, '_');
            }
            return name;
        }
        /// <summary>
        /// Maps video and audio types the same way getExtension does, so the stored file and its
        /// reported type agree. For example, "audio/flac" gives "audio/ogg" on Android and
        /// "audio/mpeg" on iOS.
        /// </summary>
        public string GetMimeType(BranoVikNode node) {
            if (node.mimeType == null)
                return "application/octet-stream";
            if (node.mimeType.StartsWith("video/"))    // Always use mp4
                return "video/mp4";
            if (node.mimeType.StartsWith("audio/")) {
                // On iOS, the mime type mp3 is required for downloading
                if (Device.RuntimePlatform == "iOS")
                    return "audio/mpeg";
                return "audio/ogg";    // Use ogg by default
            }
            return node.mimeType;
        }

        /// <summary>
        /// The checks run in order, and the first match wins: "image/gif" is tested before the
        /// general image rule, so GIFs keep ".gif" while "image/png" becomes ".jpg". A null or
        /// unmatched type gives no extension.
        /// </summary>
        private string getExtension(BranoVikNode node) {
            if (node.mimeType == null)
                return "";
            if (node.mimeType.StartsWith("video/"))    // Always use mp4
                return ".mp4";
            if (node.mimeType.StartsWith("audio/")) {
                // On iOS, the extension mp3 is required for file sharing
                if (Device.RuntimePlatform == "iOS")
                    return ".mp3";
                return ".ogg";    // Use ogg by default
            }
            if (node.mimeType.StartsWith("image/gif"))
                return ".gif";
            if (node.mimeType.StartsWith("image/"))    // Always use jpg
                return ".jpg";
            if (node.IsEPUB())
                return ".epub";
            if(node.IsPDF())
                return ".pdf";
            if (node.IsCBR()) {
                return ".cbr";
            }
            return "";
        }



        /// <summary>
        /// Both checks are strict. A 100 MB download on iOS needs more than 200 MB free, and on
        /// Android more than 100 MB.
        /// </summary>
        public bool CheckDeviceHasEnoughSpace(long size) {
            // Si on est sur iOS, il faut a priori 2x l'expace diponible pour faire le téléchargement.
            if (Device.RuntimePlatform == "iOS")
                return fs.GetStorageFreeSpace() > (ulong)size * 2;

            // Sur Android, il faut avoir au moins la même espace libre que la taille du fichier.
            return fs.GetStorageFreeSpace() > (ulong)size;

        }
        /// <summary>
        /// Fetches a fresh tree for the folder from the controller. Only the outer call adds an
        /// offline clone to the library, with its direct file children stripped out; those files
        /// appear as their downloads finish and UpdateTree hangs them under the folder. Files are
        /// requested with confirm false, so no per-file dialogs appear and skipped files pass
        /// silently. Subfolders recurse with recursion true, so they are not added as top-level
        /// entries.
        /// </summary>
        public async Task DownloadFolder(Page page, BranoVikNode node, bool recursion = false) {
            BranoVikNode rootNode = await BranoVikClientController.GetInstance().GetNodeById(page, node.id, false);
            if (!recursion) {
                BranoVikNode offlineRoot = rootNode.CloneOffline(null);
                if (offlineRoot.nodes != null) {
                    var lst = new List<BranoVikNode>(offlineRoot.nodes);
                    foreach (BranoVikNode child in lst) {
                        if (child.type == "file")
                            offlineRoot.nodes.Remove(child);
                    }
                }
                AddOffline(offlineRoot);
            }

            // Parent is set before each child is handled, so the child node carries its link to
            // rootNode into DownloadFile or the nested call.
            foreach (BranoVikNode child in rootNode.nodes) {
                child.Parent = rootNode;
                if (child.type == "file")
                    await DownloadFile(page, child,false);
                else
                    await DownloadFolder(page, child, true);
            }
        }

        /// <summary>
        /// Flattens the tree in pre-order and skips null entries. The outer call copies lstFiles
        /// under dlLock; recursive calls walk node.nodes directly. The Contains test skips a node
        /// already collected, but descendants added through AddRange are not checked.
        /// </summary>
        public List<BranoVikNode> GetListLocalNodes(List<BranoVikNode> nodes = null) {
            List<BranoVikNode> localNodes = new List<BranoVikNode>();
            List<BranoVikNode> lst;

            if (nodes == null) {
                lock (dlLock) {
                    lst = new List<BranoVikNode>(lstFiles);
                }
            } else {
                lst = nodes;
            }
            foreach (BranoVikNode node in lst) {
                if (node != null) {
                    if (!localNodes.Contains(node)) {
                        localNodes.Add(node);
                    }
                    if (node.nodes != null && node.nodes.Count > 0) {
                        List<BranoVikNode> nl = GetListLocalNodes(node.nodes);
                        if (nl != null && nl.Count > 0)
                            localNodes.AddRange(nl);
                    }
                }
            }
            return localNodes;
        }
        /// <summary>
        /// Works on a copy because removing from the list being enumerated would throw; Remove
        /// drops the first equal occurrence.
        /// </summary>
        public List<BranoVikNode> GetListFolderNodes() {
            List<BranoVikNode> folderNodes = GetListLocalNodes();
            List<BranoVikNode> lst = new List<BranoVikNode>(folderNodes);

            foreach (BranoVikNode node in lst) {
                if (node.type != "folder") {
                    folderNodes.Remove(node);
                }
            }
            return folderNodes;
        }

        /// <summary>
        /// Every file node whose local file is missing, or whose size on disk differs from
        /// node.size, goes through DeleteFile. Each such call also rewrites the saved library.
        /// </summary>
        private void CheckLocalFilesOkay() {
            List<BranoVikNode> lst = GetListLocalNodes();
            //  On vérifi pour chaque fichiers si il sont bien téléchargés
            foreach (BranoVikNode node in lst) {
                if (node.type == "file") {
                    string path = GetNodeLocalFilename(node);
                    if (path != null && !fs.FileExists(path)) {
                        DeleteFile(node);
                    } else {
                        if (fs.GetFileSize(path) != node.size) {
                            DeleteFile(node);
                        }
                            
                    }
                }
            }
        }

        /// <summary>
        /// Links and fixes the URLs of descendants only; the caller handles the node itself.
        /// </summary>
        private void setParent(BranoVikNode node) {
            if (node.nodes == null)
                return;
            foreach (BranoVikNode n in node.nodes) {
                n.Parent = node;
                setParent(n);
                n.FixNodeUrls();
            }
        }

        /// <summary>
        /// Does nothing unless the last Login stopped on an unauthorized error.
        /// </summary>
        public void relogin() {
            if (loginAbortedOnUnauthorizedError)
                Login();
        }
        /// <summary>
        /// The order matters: load the library, attach the change handler, reload the queue, verify
        /// the files on disk, then rebuild parent links. Folders sort before files by name because
        /// the key prefixes "A" or "Z": folder "photos" sorts as "Aphotos" and file "doc.pdf" as
        /// "Zdoc.pdf". When no saved data exists, the previous lstFiles is kept. Exceptions other
        /// than UnauthorizedAccessException propagate to the caller.
        /// </summary>
        public void Login() {
            loginAbortedOnUnauthorizedError = false;     // Reset unauthorized error
            try {
                lock (dlLock) {
                    var userId = BranoVikClientController.GetInstance().me.id;
                    string path = Path.Combine(fs.GetHomePath(), userId.ToString());
                    string data = fs.ReadTextFile(path);
                    if (data != null) {
                        var nodes = JsonConvert.DeserializeObject<List<BranoVikNode>>(data);
                        lstFiles = new ObservableCollection<BranoVikNode>(
                            from n in nodes
                            orderby ((n.type != "file" ? "A" : "Z") + n.name)
                            select n
                        );
                    }
                    if (lstFiles == null)
                        lstFiles = new ObservableCollection<BranoVikNode>();

                    // The handler is attached to the collection just built, because the assignment
                    // above replaces lstFiles and a handler on the old collection would no longer
                    // fire. A collection kept from an earlier login already has it, so it is not
                    // attached twice.
                    lstFiles.CollectionChanged -= OnFilesListUpdated;
                    lstFiles.CollectionChanged += OnFilesListUpdated;
                }

                // Takes only loadSaveLock; dlLock has already been released here.
                LoadQueue();

                //  On vérifi que les fichiers sont bien présent et de la bonne taille
                CheckLocalFilesOkay();

                //  On set les parents des fichiers
                foreach (BranoVikNode node in lstFiles) {
                    // setParent covers descendants only, so the top-level node's URLs are fixed on
                    // the next line.
                    setParent(node);
                    node.FixNodeUrls();
                }
            } catch (System.UnauthorizedAccessException ) {
                loginAbortedOnUnauthorizedError = true;
                // Do not login. Maybe retry later
            }
        }

        /*
         *   Download
         */
        public async Task DownloadFile(Page page, BranoVikNode node, bool confirm = true) {
            // Guards run in order, and the method returns at the first one that fails: storage
            // permission, free space, network, already queued by id, already in the library, then
            // user confirmation. With confirm false, every alert except the permission one is
            // suppressed. The node is then enqueued on the main thread and the queue is saved.
            if (downloader == null)
                throw new Exception("You must login the BranoVikDownloader first");

            try {
                // This local shadows the field of the same name; both are obtained from
                // DependencyService.
                var fs = DependencyService.Get<IFileStorage>();
                await fs.AskPermission();
                // Check if we previously logged-out due to error
                BranoVikDownloader.GetInstance().relogin();
            } catch (PermException) {
                await page.DisplayAlert("", BranoVikLoc.StorageAccessError, BranoVikLoc.OK);
                return;
            }

            // Key is the size in bytes used by the space check; Value is the URL. Both are passed
            // on to DownloadNode.
            KeyValuePair<long,string> sizeUrl = await BranoVikClientController.GetInstance().CalculateDownloadSizeAndUrl(node);

            if (!CheckDeviceHasEnoughSpace(sizeUrl.Key)) {
                if (confirm) {
                    await page.DisplayAlert(BranoVikLoc.Error, BranoVikLoc.NotEnoughFreeSpace, BranoVikLoc.OK);
                }
                return;
            }

            if (!network.IsNetworkAvailable()) {
                if (confirm) {
                    await page.DisplayAlert(BranoVikLoc.NetworkError, BranoVikLoc.NoNetwork, BranoVikLoc.OK);
                }
                return;
            }

            bool found = false;
            lock (loadSaveLock) {
                foreach (BranoVikNode dNode in lstDownloads) {
                    if (dNode.id == node.id) {
                        found = true;
                        break;
                    }
                }
            }
            if (found) {
                if (confirm) {
                    await page.DisplayAlert(BranoVikLoc.Error, BranoVikLoc.AlreadyDownloading, BranoVikLoc.OK);
                }
                return;
            }

            // On vérifi si le téléchargment n'est pas déjà effectué
            List <BranoVikNode> tmplist = GetListLocalNodes();
            // Finished downloads are matched with Contains over the flattened library, which uses
            // BranoVikNode equality, not the id comparison used for the queue.
            if (tmplist.Contains(node)) {
                if (confirm) {
                    await page.DisplayAlert(BranoVikLoc.Error, BranoVikLoc.AlreadyDownloaded, BranoVikLoc.OK);
                }
                return;
            }


            if (confirm) {
                string msg = String.Format(BranoVikLoc.DoYouWantToDownload, node.name);
                // The cellular warning is added only when that app option is on and the device is
                // not on Wi-Fi.
                if (BranovikApp.options.cellular) {
                    var nw = new NetworkStatus();
                    if(!nw.IsConnectedToWifi()) {
                        msg += "\n" + BranoVikLoc.WarningYouAreUsingCellular;
                    }
                }
                bool dl = await page.DisplayAlert(BranoVikLoc.ConfirmDownload, msg, BranoVikLoc.OK, BranoVikLoc.Cancel);
                // Attention : cette ligne doit se trouver en dehors du verrou de synchro,
                // sinon ça fait des blocage : ce n'est pas prévu pour êtr bloquant
                if (!dl) {
                    return;
                }
            }
            node.FixNodeUrls();
            // Any exception here is swallowed. If DownloadNode or Enqueue throws, nothing is added
            // to lstDownloads and the queue file is not rewritten.
            Device.BeginInvokeOnMainThread(() => {
                try {
                    var dlTask = BranoVikClientController.GetInstance().DownloadNode(node, sizeUrl.Value, sizeUrl.Key);
                    downloader.Enqueue(dlTask);
                    lock (loadSaveLock) {
                        lstDownloads.Add(dlTask.node);
                    }
                    SaveQueue();
                } catch (Exception ex) {
                }
            });
        }

        /// <summary>
        /// Compares the whole path string with each node's LocalFileName, over folders as well as
        /// files.
        /// </summary>
        public bool HasBeenDownloaded(string file) {
            List<BranoVikNode> tmplist = GetListLocalNodes();
            BranoVikNode t = tmplist.Find((BranoVikNode n) => {
                return (n.LocalFileName == file);
            });
            return (t != null);
        }

        /// <summary>
        /// Includes folder nodes and nodes without a LocalFileName, whose entries are null.
        /// </summary>
        public List<string> GetDownloadedFiles() {
            return GetListLocalNodes().Select((BranoVikNode n) => { return n.LocalFileName; }).ToList();
        }

        /// <summary>
        /// Removes and dequeues only when the node is in the queue by equality; the queue file is
        /// rewritten either way.
        /// </summary>
        public void CancelDownload(BranoVikNode node) {
            if (downloader == null)
                throw new Exception("You must login the BranoVikDownloader first");
            lock (dlLock) {
                lock (loadSaveLock) {
                    if (lstDownloads.Contains(node)) {
                        lstDownloads.Remove(node);
                        downloader.Dequeue(node);
                    }
                }
            }
            SaveQueue();
        }

        /// <summary>
        /// Removes at most one match per list and returns at once, so the enumerated list is never
        /// modified mid-loop. A match inside one branch does not stop the search of later siblings.
        /// </summary>
        public void RemoveNode(BranoVikNode node, List<BranoVikNode> root) {
            foreach (BranoVikNode n in root) {
                if (n.Equals(node)) {
                    root.Remove(n);
                    return;
                }
                if (n.nodes != null && n.nodes.Count > 0) {
                    RemoveNode(node, n.nodes);
                }
            }
        }
        /// <summary>
        /// Entry point for the top-level ObservableCollection; nested nodes lists go through the
        /// List overload.
        /// </summary>
        public void RemoveNode(BranoVikNode node, ObservableCollection<BranoVikNode> root) {
            foreach (BranoVikNode n in root) {
                if (n.Equals(node)) {
                    root.Remove(n);
                    return;
                }
                if (n.nodes != null && n.nodes.Count > 0) {
                    RemoveNode(node, n.nodes);
                }
            }
        }
        /// <summary>
        /// Takes the folder out of the library, subtracts its totals from its ancestors, detaches
        /// it, then deletes its children. The children are deleted from a copy because DeleteFile
        /// and DeleteFolder change the lists. The folder itself has no disk delete or save here;
        /// each DeleteFile call saves the library.
        /// </summary>
        public void DeleteFolder(BranoVikNode node) {
            if (node == null) {
                return;
            }
            RemoveNode(node, lstFiles);
            incSizes(node.Parent, -node.size, -node.nbFiles, -1);
            // On supprime la ressource enfant du parent
            if (node.Parent != null && node.Parent.nodes != null)
                node.Parent.nodes.Remove(node);
            // Detached, so deleting the children below does not take their sizes off the
            // ancestors a second time.
            node.Parent = null;

            //  Supprime les sous ressources
            if (node.nodes != null && node.nodes.Count > 0) {
                foreach (BranoVikNode n in new List<BranoVikNode>(node.nodes)) {
                    if (n.type == "file")
                        DeleteFile(n);
                    else if (n.type == "folder")
                        DeleteFolder(n);
                }
            }
        }

        /// <summary>
        /// nbChildren changes only at the first level, because the recursion passes 0. Removing a
        /// 30 MB file from P inside G gives P.size -30 MB and P.nbChildren -1, while G gets size
        /// -30 MB and an unchanged nbChildren.
        /// </summary>
        public void incSizes(BranoVikNode node, long size, int nbFiles, int nbChildren = -1) {
            if (node != null) {
                node.size += size;
                node.nbFiles += nbFiles;
                node.nbChildren += nbChildren;
                incSizes(node.Parent, size, nbFiles, 0);
            }
        }

        /// <summary>
        /// The library update and the disk delete happen together under dlLock. SaveDb runs after
        /// the lock is released and takes dlLock again itself.
        /// </summary>
        public void DeleteFile(BranoVikNode node) {
            if (node == null) {
                return;
            }

            lock (dlLock) {
                RemoveNode(node, lstFiles);
                //  On met à jour la taille et le nb de fichiers pour tous les parents
                incSizes(node.Parent, -node.size, -node.nbFiles, -1);

                // Le chemin du fichier
                string file = GetNodeLocalFilename(node);
                fs.DeleteFile(file);

            }

            SaveDb();
        }

        /// <summary>
        /// Inserts before the first entry whose key sorts after the new one. With keys "Aphotos"
        /// and "Zb.pdf", file "a.pdf" has key "Za.pdf" and goes to index 1. The insert raises
        /// CollectionChanged, which rebuilds parent links when the handler is attached.
        /// </summary>
        public void AddOffline(BranoVikNode node) {
            //  Ajoute le dossier ou fichier downloader dans la liste lstFiles
            lock (dlLock) {
                // Contains uses BranoVikNode equality, so a node already in the library is not
                // inserted twice.
                if (!lstFiles.Contains(node)) {
                    // On trie les fichiers par ordre alphabetique
                    int i = 0;
                    foreach (BranoVikNode n in lstFiles) {
                        var nname = ((node.type != "file" ? "A" : "Z") + node.name);
                        var aname = ((n.type != "file" ? "A" : "Z") + n.name);
                        if (nname.CompareTo(aname) < 0) {
                            break;
                        }
                        ++i;
                    }
                    lstFiles.Insert(i, node);
                }
            }
        }

        /// <summary>
        /// Moves each library node whose parentId matches a library folder into that folder's
        /// nodes, and drops it from the top level. This is how a finished file first added at the
        /// top level ends up under its folder.
        /// </summary>
        public void UpdateTree() {
            List<BranoVikNode> nodes = GetListLocalNodes();
            List<BranoVikNode> folders = GetListFolderNodes();

            foreach (BranoVikNode n in nodes) {
                foreach (BranoVikNode f in folders) {
                    if (n.parentId == f.id) {
                        if (!f.nodes.Contains(n)) {
                            f.nodes.Add(n);
                            n.Parent = f;
                            lock (dlLock) {
                                if (lstFiles.Contains(n)) {
                                    lstFiles.Remove(n);
                                }
                            }
                        }
                    }
                }
            }
        }
                
        /// <summary>
        /// Saves only lstFiles. Login reads the library back from this same path, named by the user
        /// id.
        /// </summary>
        public void SaveDb() {
            lock (dlLock) {
                string data = JsonConvert.SerializeObject(lstFiles);
                var userId = BranoVikClientController.GetInstance().me.id;
                string path = Path.Combine(fs.GetHomePath(), userId.ToString());
                fs.WriteTextFile(path, data);
            }
        }

        /// <summary>
        /// Only files are added to the library here. The check that follows can delete even the
        /// download that just finished if its size does not match. After that the tree is rebuilt
        /// and saved, and the node leaves the service and the queue file.
        /// </summary>
        public void OnDownloadFinished(BranoVikNode dlNode) {
            if (dlNode.type == "file") {
                AddOffline(dlNode);
            }
            dlNode.FixNodeUrls();
            CheckLocalFilesOkay();
            UpdateTree();
            SaveDb();
            downloader.Dequeue(dlNode);
            lock(loadSaveLock) {
                lstDownloads.Remove(dlNode);
            }
            SaveQueue();
        }

        /// <summary>
        /// Relinks parents and fixes URLs for the whole library after any change to the top-level
        /// collection.
        /// </summary>
        public void OnFilesListUpdated(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs eventArgs) {
            foreach (BranoVikNode node in lstFiles) {
                setParent(node);
            }
        }

        /// <summary>
        /// Copies the reported percentage onto the node; null event args are ignored.
        /// </summary>
        public void OnDownloadProgress(object sender, DownloadNodeProgress e) {
            if (e != null) {
                BranoVikNode node = e.Node;
                node.Progress = e.PercentComplete;
            }
        }
    }
}
