/*
 * Declares the platform service contracts that the shared code calls into: contacts, device info,
 * downloads, file storage, logging, in-app purchases, image loading, media library access, stored
 * accounts, system UI and uploads, plus a three-value node view mode. Only signatures are here;
 * SystemUI in the Android project implements ISystemUI.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Linq.Expressions;
using Newtonsoft.Json;
using Plugin.Connectivity;
using FFImageLoading;

namespace ZalroDex
{
    public enum BranoVikNodeViewMode
    {
        /// <summary>
        /// The three modes a node can be viewed in: online, offline and download.
        /// </summary>
        BranoVikNodeOnline, BranoVikNodeOffline, BranoVikNodeDownload
    }
    public interface IContactsInformation
    {
        Task<List<DeviceContact>> GetContacts();
    }

    public interface IDevice
    {
        bool CheckVersion(int major, int minor);
        void OpenMarketForRating();
        string GetName();
        string CurrentAppVersion();
    }

    /// <summary>
    /// Download queue that takes tasks and removes them by node, can pause and resume, and reports
    /// to the downloader passed to SetHandler.
    /// </summary>
    public interface IDownloadService
    {
        void Enqueue(DownloadTask task);
        void Dequeue(BranoVikNode node);
        void Pause();
        void Resume();
        void SetHandler(BranoVikDownloader dl);
    }

    public interface IFileStorage
    {
        string GetStoragePath();
        string GetHomePath();
        List<string> GetFilesList();
        ulong GetStorageFreeSpace();
        string ReadTextFile(string path);
        void WriteTextFile(string path, string contents);
        System.IO.Stream OpenReadBinaryFile(string path);
        System.IO.Stream OpenWriteBinaryFile(string path);
        void DeleteFile(string path);
        bool FileExists(string path);
        long GetFileSize(string path);
        Task AskPermission();
    }

    public interface IBranovikLog
    {
        void debug(string data);
    }

    public interface IIAP
    {
        void BuyOneWeek();
        void BuyOneMonth();
        void CancelSubscription();
        void Restore();
        void QueryInventory();
        /// <summary>
        /// Subscribers learn through these events when a purchase action completes or products are
        /// found.
        /// </summary>
        event EventHandler OnEventComplete;
        event EventHandler OnProductsFound;
        Task<List<Product>> ListProduct();
    }

    public interface IImageResizer
    {
        Task<string> LoadImage(string url);
    }

    public interface IMediaService
    {
        bool IsAuthorized { get; }
        bool IsExternalStorageManager();
        bool SetExternalStorageManager();
        Task<bool> RequestAuthorization();
        Task<bool> StartUploadListener();
        /// <summary>
        /// limit defaults to 100 when a caller omits it.
        /// </summary>
        string[] GetFileFromDate(DateTimeOffset fromDate, int limit = 100);
        int CountFiles(DateTimeOffset fromDate);
        MediaFileInfo GetFileInfo(string localUrl);
        /// <summary>
        /// length defaults to ulong.MaxValue when a caller passes only a URL and start offset.
        /// </summary>
        MediaChunk CreateChunk(string url, ulong start, ulong length = ulong.MaxValue);
        /// <summary>
        /// Callback that receives a string for each newly added file.
        /// </summary>
        Action<string> NewFileAdded { get; set; }
    }

    public interface IStoredAccount
    {
        Dictionary<string, string> GetStoredAccount();
        void StoreAccount(string login, string password, string me);
        void DeleteAccount(string login);
        void SaveJson(string login, string key, string data);
        string LoadJson(string login, string key);
        void SaveOptions(string login, string options);
    }
    public interface ISystemUI
    {
        void ShowSystemUI();
        void HideSystemUI();
    }
    public interface IUploadService
    {
        /// <summary>
        /// start defaults to 0 when a caller omits it.
        /// </summary>
        void Enqueue(UploadTask task, ulong start = 0);
        void Dequeue(UploadTask task);
        void SetHandler(BranoVikUploader upl);
        void AllowsCellularAccess(bool allows);
        int UploadCount();
        void Clear();
    }
}
