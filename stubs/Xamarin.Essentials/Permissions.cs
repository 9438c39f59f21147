// Stand-in for Xamarin.Essentials' Permissions: answers as a user who allows every request.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }

    public static class Permissions
    {
        public abstract class BasePermission { }
        public class StorageRead : BasePermission { }
        public class StorageWrite : BasePermission { }

        /// <summary>
        /// Both methods answer Granted without asking the user, unlike the library, which reports
        /// the real permission state.
        /// </summary>
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() => Task.FromResult(PermissionStatus.Granted);

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() => Task.FromResult(PermissionStatus.Granted);
    }
}
